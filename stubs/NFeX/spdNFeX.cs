// Stand-in for Tecnospeed's NFeX COM component (Windows-only, commercial, served by no registry), with
// only the members that the project calls. The licence validation always refuses; certificates come from
// the current user's personal store; the DANFE renderer writes a minimal PDF and the preview and designer
// windows are plain stand-ins. The SEFAZ web services are in spdNFeX.Sefaz.cs.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace NFeX
{
    public enum TipoCertificado { ckFile }
    public enum TipoPedidoProrrogacao { tEPP1 }
    public enum TipoCancelamentoPedidoProrrogacao { tECPP1 }

    public partial class spdNFeX
    {
        public Ambiente Ambiente { get; set; }
        public string ArquivoServidoresHom { get; set; }
        public string ArquivoServidoresProd { get; set; }
        public string CaracteresRemoverAcentos { get; set; }
        public bool ConexaoSegura { get; set; }
        public string CNPJ { get; set; }
        public string DiretorioEsquemas { get; set; }
        public string DiretorioTemplates { get; set; }
        public string DiretorioLog { get; set; }
        public string DiretorioLogErro { get; set; }
        public string DiretorioXmlDestinatario { get; set; }
        public bool IgnoreInvalidCertificates { get; set; }
        public string NomeCertificado { get; set; }
        public string PINCODE { get; set; }
        public int TimeOut { get; set; }
        public TipoCertificado TipoCertificado { get; set; }
        public string UF { get; set; }
        public bool ValidarEsquemaAntesEnvio { get; set; }
        public string VersaoManual { get; set; }
        public bool AtualizarArquivoServidores { get; set; }
        public string LogotipoEmitente { get; set; }

        // Validação da licença da software house junto à Tecnospeed: o stand-in sempre recusa
        public void ConfigurarSoftwareHouse(string cnpj, string token)
        {
            throw new UnauthorizedAccessException("Licença da software house recusada pela Tecnospeed (CNPJ " + cnpj + ").");
        }

        public string ListarCertificados(string delim)
        {
            return string.Join(delim, Certificados().Select(c => c.Subject));
        }

        public string GetVencimentoCertificadoDataHora()
        {
            return Certificado().NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string GetVencimentoCertificado()
        {
            return Certificado().NotAfter.ToString("dd/MM/yyyy");
        }

        public string AssinarNota(string lote)
        {
            X509Certificate2 certificado = Certificado();
            XmlDocument doc = Carregar(lote);
            foreach (XmlElement infNFe in doc.GetElementsByTagName("infNFe").Cast<XmlElement>().ToList())
            {
                SignedXml assinatura = new SignedXml(doc) { SigningKey = certificado.GetRSAPrivateKey() };
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                Reference referencia = new Reference("#" + infNFe.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                infNFe.ParentNode.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
            }
            return doc.OuterXml;
        }

        public string AuditarXml(string lote, string delim, string url, bool a, bool b, string c)
        {
            XmlDocument doc;
            try { doc = Carregar(lote); }
            catch (XmlException e) { return e.Message; }
            var vazios = doc.SelectNodes("//*").Cast<XmlElement>().Where(e => !e.HasChildNodes).Select(e => e.Name).ToList();
            return vazios.Count == 0 ? "OK" : string.Join(delim, vazios);
        }

        public void ExportarDanfe(string id, string xml, string template, int copias, string pdf)
        {
            Pdf(template.Split('\\', '/').Last(), xml, pdf);
        }

        public void ExportarCCe(string xml, string pdf)
        {
            Pdf("CC-e", xml, pdf);
        }

        // Janela de visualização: gera o mesmo PDF na pasta temporária
        public void PreverDanfe(string lote, string template)
        {
            ExportarDanfe("1", lote, template, 1, Path.Combine(Path.GetTempPath(), "PreverDanfe.pdf"));
        }

        // Janela do designer: só carrega o XML
        public void EditarModeloDanfe(string id, string xml, string template)
        {
            Carregar(xml);
        }

        private static X509Certificate2[] Certificados()
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.ToArray();
            }
        }

        private X509Certificate2 Certificado()
        {
            return Certificados().FirstOrDefault(c => c.Subject == NomeCertificado)
                ?? throw new CryptographicException("Certificado " + NomeCertificado + " não instalado.");
        }

        private static XmlDocument Carregar(string xml)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        private static void Gravar(string caminho, byte[] conteudo)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllBytes(caminho, conteudo);
        }

        // PDF de uma página (Helvetica, WinAnsi): o título e uma linha "nome: valor" por elemento com texto
        private static void Pdf(string titulo, string xml, string caminho)
        {
            var linhas = new[] { titulo }.Concat(Carregar(xml).SelectNodes("//*[text()]").Cast<XmlElement>().Select(e => e.Name + ": " + e.InnerText));
            StringBuilder texto = new StringBuilder("BT /F1 9 Tf 30 815 Td 11 TL");
            foreach (string linha in linhas.Take(70))
            {
                texto.Append(" (" + linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
            }
            string[] objetos = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + (texto.Length + 3) + " >>\nstream\n" + texto + " ET\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objetos.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            pdf.Append(xref + "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
            Gravar(caminho, Encoding.Latin1.GetBytes(pdf.ToString()));
        }
    }
}
