// Stand-in for the SEFAZ web services that Tecnospeed's NFeX component calls (not reachable here): each
// answer is computed from the input, and the documents that the component gets back are kept in
// DiretorioXmlDestinatario, where the SEFAZ part also reads what it has authorized.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX
    {
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";

        private static readonly Dictionary<string, string> Motivos = new Dictionary<string, string>
        {
            ["100"] = "Autorizado o uso da NF-e",
            ["101"] = "Cancelamento de NF-e homologado",
            ["102"] = "Inutilização de número homologado",
            ["104"] = "Lote processado",
            ["106"] = "Lote não localizado",
            ["107"] = "Serviço em Operação",
            ["128"] = "Lote de Evento Processado",
            ["135"] = "Evento registrado e vinculado a NF-e",
            ["139"] = "Pedido de Download processado",
            ["140"] = "Download disponibilizado",
            ["217"] = "Rejeição: NF-e não consta na base de dados da SEFAZ",
            ["218"] = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ",
            ["222"] = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado",
            ["297"] = "Rejeição: Assinatura difere do calculado",
        };

        public string EnviarNFSincrono(string idLote, string lote, bool compactar)
        {
            XmlDocument doc = Carregar(lote);
            string nRec = TpAmb + DateTime.Now.ToString("yyMMddHHmmssff");
            StringBuilder protocolos = new StringBuilder();
            foreach (XmlElement nfe in doc.GetElementsByTagName("NFe"))
            {
                string chave = ((XmlElement)nfe["infNFe"]).GetAttribute("Id").Substring(3);
                SignedXml assinatura = new SignedXml(doc);
                bool valida = nfe["Signature"] != null;
                if (valida)
                {
                    assinatura.LoadXml(nfe["Signature"]);
                    valida = assinatura.CheckSignature();
                }
                string protNFe = "<protNFe versao=\"4.00\"><infProt>" + Tag("tpAmb", TpAmb) + Tag("chNFe", chave) + Tag("dhRecbto", Agora)
                    + (valida ? Tag("nProt", Protocolo(chave.Substring(0, 2), chave.Substring(34))) : "")
                    + Situacao(valida ? "100" : "297") + "</infProt></protNFe>";
                if (valida) Guardar(chave + "-nfe.xml", "<nfeProc versao=\"4.00\" xmlns=\"" + Ns + "\">" + nfe.OuterXml + protNFe + "</nfeProc>");
                protocolos.Append(protNFe);
            }
            string retorno = Retorno("retEnviNFe", "104", Tag("nRec", nRec) + protocolos);
            Guardar(nRec + "-rec.xml", retorno);
            return retorno;
        }

        public string ConsultarRecibo(string nRec)
        {
            return Lido(nRec + "-rec.xml") ?? Retorno("retConsReciNFe", "106", Tag("nRec", nRec));
        }

        public string ConsultarNF(string chave)
        {
            string nfe = Lido(chave + "-nfe.xml");
            if (nfe == null) return Retorno("retConsSitNFe", "217", Tag("chNFe", chave));
            return Retorno("retConsSitNFe", Lido(chave + "-caneve.xml") != null ? "101" : "100",
                Tag("chNFe", chave) + Carregar(nfe).GetElementsByTagName("protNFe")[0].OuterXml);
        }

        public string CancelarNFeEvento(string chave, string nProt, string xJust, string dhEvento, int nSeqEvento, string fuso)
        {
            return Evento("1", "110111", "Cancelamento", chave, nProt, dhEvento + fuso, nSeqEvento, Tag("nProt", nProt) + Tag("xJust", xJust), "-caneve.xml");
        }

        public string EnviarCCe(string chave, string xCorrecao, string dhEvento, string cUF, string idLote, int nSeqEvento, string fuso)
        {
            return Evento(idLote, "110110", "Carta de Correção", chave, null, dhEvento + fuso, nSeqEvento, Tag("xCorrecao", xCorrecao), "-cce.xml");
        }

        public string EnviarPedidoProrrogacao(string idLote, string chave, string nProt, string dhEvento, string cOrgao,
            TipoPedidoProrrogacao tipo, int nSeqEvento, string fuso, string delim)
        {
            return Evento(idLote, "111500", "Pedido de Prorrogação", chave, nProt, dhEvento + fuso, nSeqEvento, "", null);
        }

        public string CancelarPedidoProrrogacao(string idLote, string chave, string nProt, string dhEvento,
            TipoCancelamentoPedidoProrrogacao tipo, int nSeqEvento, string fuso)
        {
            return Evento(idLote, "111502", "Cancelamento de Pedido de Prorrogação", chave, nProt, dhEvento + fuso, nSeqEvento, "", null);
        }

        public string InutilizarNF(string id, string ano, string cnpj, string mod, string serie, string nIni, string nFin, string xJust)
        {
            return Retorno("retInutNFe", "102", Tag("ano", ano) + Tag("CNPJ", cnpj) + Tag("mod", mod) + Tag("serie", serie) + Tag("nNFIni", nIni)
                + Tag("nNFFin", nFin) + Tag("dhRecbto", Agora) + Tag("nProt", Protocolo(ano, mod + nIni.PadLeft(8, '0'))));
        }

        public string DownloadNFe(string chaves, string cOrgao)
        {
            return Retorno("retDownloadNFe", "139", string.Concat(Regex.Matches(chaves, @"\d{44}").Select(m => "<retNFe>" + Tag("chNFe", m.Value)
                + (Lido(m.Value + "-nfe.xml") is string nfe ? Situacao("140") + "<procNFe>" + nfe + "</procNFe>" : Situacao("217")) + "</retNFe>")));
        }

        public string StatusDoServico()
        {
            return Retorno("retConsStatServ", "107", Tag("cUF", UF) + Tag("dhRecbto", Agora));
        }

        // Evento de uma NF-e autorizada e não cancelada; com nProt, ele deve ser o protocolo da autorização
        private string Evento(string idLote, string tpEvento, string descEvento, string chave, string nProt, string dhEvento, int nSeqEvento, string detalhe, string guardarComo)
        {
            string nfe = Lido(chave + "-nfe.xml");
            string cStat = nfe == null ? "217" : Lido(chave + "-caneve.xml") != null ? "218"
                : nProt != null && nProt != Carregar(nfe).GetElementsByTagName("nProt")[0].InnerText ? "222" : "135";
            string infEvento = Tag("tpAmb", TpAmb) + Tag("chNFe", chave) + Tag("tpEvento", tpEvento) + Tag("nSeqEvento", nSeqEvento.ToString());
            string retEvento = "<retEvento versao=\"1.00\"><infEvento>" + infEvento + Situacao(cStat)
                + (cStat == "135" ? Tag("nProt", Protocolo(chave.Substring(0, 2), tpEvento.Substring(3) + nSeqEvento.ToString("D2") + chave.Substring(39))) : "")
                + "</infEvento></retEvento>";
            if (cStat == "135" && guardarComo != null)
            {
                Guardar(chave + guardarComo, "<procEventoNFe versao=\"1.00\" xmlns=\"" + Ns + "\"><evento versao=\"1.00\"><infEvento>" + infEvento
                    + Tag("dhEvento", dhEvento) + "<detEvento versao=\"1.00\">" + Tag("descEvento", descEvento) + detalhe + "</detEvento></infEvento></evento>"
                    + retEvento + "</procEventoNFe>");
            }
            return Retorno("retEnvEvento", "128", Tag("idLote", idLote) + retEvento);
        }

        private string TpAmb => ((int)Ambiente).ToString();

        private static string Agora => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

        private string Protocolo(string cUF, string sequencia)
        {
            return TpAmb + cUF + DateTime.Now.ToString("yy") + sequencia;
        }

        private string Retorno(string tag, string cStat, string conteudo)
        {
            return "<" + tag + " versao=\"4.00\" xmlns=\"" + Ns + "\">" + Tag("tpAmb", TpAmb) + Situacao(cStat) + conteudo + "</" + tag + ">";
        }

        private static string Situacao(string cStat)
        {
            return Tag("cStat", cStat) + Tag("xMotivo", Motivos[cStat]);
        }

        private static string Tag(string nome, string valor)
        {
            return "<" + nome + ">" + SecurityElement.Escape(valor) + "</" + nome + ">";
        }

        private string Lido(string nome)
        {
            string caminho = DiretorioXmlDestinatario + "\\" + nome;
            return File.Exists(caminho) ? File.ReadAllText(caminho) : null;
        }

        private void Guardar(string nome, string xml)
        {
            Gravar(DiretorioXmlDestinatario + "\\" + nome, Encoding.UTF8.GetBytes(xml));
        }
    }
}
