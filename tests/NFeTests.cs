/*
 * Runs the NF-e handlers of NFe end to end against the spdNFeX and spdNFeDataSetX in stubs. These
 * keep what SEFAZ answered and authorized as files, so later calls see the results of earlier
 * ones. Each test gets a fresh instance: the field initializer installs a signing certificate, the
 * constructor stores its subject and a storage folder for Cnpj through DataFile, and Dispose
 * removes the certificate. The main test walks one note from sending through consultation,
 * archiving, CC-e, extension requests and download to cancellation. Other tests cover unknown
 * models, empty archives, preview, audit, number disabling and output encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using NFeX;
using QuaraTo.Tecnospeed;
using QuaraTo.Utils;
using Xunit;

namespace QuaraTo.Tests
{
    public class NFeTests : IDisposable
    {
        private const string Cnpj = "22222222000122";
        private readonly X509Certificate2 certificado = Native.Instalar("NFeTecnospeed Emitente", DateTimeOffset.Now.AddYears(1));
        /// <summary>
        /// Storage folder for archived copies; the archive assertions look for files here by access
        /// key.
        /// </summary>
        private readonly string armazenamento = Path.Combine(Native.Pasta, "armazenamento");

        public NFeTests()
        {
            JObject request = Native.Request("CFG", Cnpj, new { });
            DataFile.Guardar(typeof(DataFile), "cert_nome", certificado.Subject, request);
            DataFile.Guardar(typeof(DataFile), "armazenamento", armazenamento, request);
        }

        public void Dispose()
        {
            Native.Remover(certificado);
        }

        private static JObject Nota(string action, string tipo_nota, string nNF)
        {
            // These fields feed the access key built by the spdNFeDataSetX in stubs. For nNF 1001
            // the 43 digits before the check digit are 35, 2612, 22222222000122, 55, 001,
            // 000001001, 1 (the default tpEmis) and 12345678.
            var nfcab = new { tipo_nota, cUF = "35", natOp = "Venda", serie = "1", nNF, dhEmi = "2026-12-10T10:00:00-03:00", cNF = "12345678" };
            var nfitens = new[] { new { cProd = "1", xProd = "Café" }, new { cProd = "2", xProd = "Açúcar" } };
            return Native.Request(action, Cnpj, new { nfcab, nfitens });
        }

        private static string Valor(string xml, string tag)
        {
            // Returns the text of the first <tag>…</tag> that has no attributes or child elements,
            // or an empty string when there is none.
            return Regex.Match(xml, "<" + tag + ">([^<]*)</" + tag + ">").Groups[1].Value;
        }

        private static JObject Call(Action<spdNFeX, object> handler, string action, object data)
        {
            return Native.Call(handler, Native.Request(action, Cnpj, data));
        }

        private static void AssertPdf(JToken binaryDanfe)
        {
            // binaryDanfe is expected as a JSON array of byte values; Latin1 maps each byte to one
            // character, so the first four must read %PDF.
            Assert.StartsWith("%PDF", Encoding.Latin1.GetString(binaryDanfe.Select(b => (byte)(int)b).ToArray()));
        }

        [Fact]
        public void NFe_life_from_sending_to_the_archived_cancellation()
        {
            JObject enviada = Native.Call(NFe.EnviarNFe, Nota("NFE_enviarNFe", "normal", "1001"));
            string xmlRecebido = (string)enviada["xmlRecebido"];
            Assert.Contains("<Signature", (string)enviada["xmlAssinado"]);
            Assert.Contains("<cStat>100</cStat>", xmlRecebido);
            string chave = Valor(xmlRecebido, "chNFe"), nProt = Valor(xmlRecebido, "nProt");
            // In the spdNFeX in stubs the protocol is tpAmb (1 digit), cUF (2), the two-digit year
            // (2) and the last 10 digits of the key, 15 in all.
            Assert.Equal(15, nProt.Length);

            // The retEnviNFe stored under the receipt number is expected back unchanged.
            Assert.Equal(xmlRecebido, (string)Call(NFe.ConsultarRecibo, "NFE_consultarRecibo", new { num_recibo = Valor(xmlRecebido, "nRec") })["xmlRecebido"]);
            Assert.Contains("<cStat>100</cStat>", (string)Call(NFe.ConsultarNF, "NFE_consultarNF", new { chave_acesso = chave })["xmlRecebido"]);

            JObject arquivada = Call(NFe.ArquivarNFe, "NFE_arquivarNFe", new { chave_acesso = chave });
            Assert.Contains(nProt, Conversions.BinaryToString((string)arquivada["xmlAutorizado"]));
            AssertPdf(arquivada["binaryDanfe"]);
            // Archiving also writes a copy, named by key, into the folder stored by the
            // constructor.
            Assert.True(File.Exists(Path.Combine(armazenamento, chave + "-nfe.xml")));

            JObject cce = Call(NFe.EnviarCCe, "NFE_enviarCCe", new { chave_acesso = chave, texto_correcao = "Endereço corrigido", codigo_uf = "35", sequencia_evento = 1 });
            Assert.Contains("<cStat>135</cStat>", (string)cce["xmlRecebido"]);
            JObject cceArquivada = Call(NFe.ArquivarCCe, "NFE_arquivarCCe", new { chave_acesso = chave, sequencia_evento = 1 });
            Assert.Contains("Endereço corrigido", Conversions.BinaryToString((string)cceArquivada["xmlCartaCorrecao"]));
            AssertPdf(cceArquivada["binaryDanfe"]);
            // The archived CC-e copy carries the event sequence 1 in its name.
            Assert.True(File.Exists(Path.Combine(armazenamento, chave + "-1-cce.xml")));

            // The same object is sent as the extension request and as its cancellation. Both are
            // expected to be registered (135) because the note is authorized, not yet cancelled,
            // and nProt matches.
            var prorrogacao = new { aIdLote = "1", aChaveNFe = chave, aNumProtocolo = nProt, aDataHoraEvento = "2026-12-10T11:00:00", aOrgao = "35", aSequenciaEvento = 1, aFusoHorario = "-03:00", aDelimiter = "|" };
            Assert.Contains("<cStat>135</cStat>", (string)Call(NFe.EnviarPedidoProrrogacao, "NFE_enviarPedidoProrrogacao", prorrogacao)["xmlRecebido"]);
            Assert.Contains("<cStat>135</cStat>", (string)Call(NFe.CancelarPedidoProrrogacao, "NFE_cancelarPedidoProrrogacao", prorrogacao)["xmlRecebido"]);

            // Downloading the key is expected to return 140 with the stored nfeProc, which carries
            // nProt.
            string download = (string)Call(NFe.DownloadNFe, "NFE_downloadNFe", new { aChaves = chave, aCOrgao = "91" })["xmlRecebido"];
            Assert.Contains("<cStat>140</cStat>", download);
            Assert.Contains(nProt, download);

            var cancelamento = new { chave_acesso = chave, nro_protocolo = "135260000000000", motivo_cancelamento = "Nota emitida em duplicidade" };
            // A protocol that differs from the stored one is rejected with 222 and leaves the note
            // uncancelled. The retry with the real nProt then succeeds, and consultation reports
            // 101.
            Assert.Contains("<cStat>222</cStat>", (string)Call(NFe.CancelarNFeEvento, "NFE_cancelarNFeEvento", cancelamento)["xmlRecebido"]);
            cancelamento = cancelamento with { nro_protocolo = nProt };
            Assert.Contains("<cStat>135</cStat>", (string)Call(NFe.CancelarNFeEvento, "NFE_cancelarNFeEvento", cancelamento)["xmlRecebido"]);
            Assert.Contains("<cStat>101</cStat>", (string)Call(NFe.ConsultarNF, "NFE_consultarNF", new { chave_acesso = chave })["xmlRecebido"]);

            JObject cancelada = Call(NFe.ArquivarNFeCancelada, "NFE_arquivarNFeCancelada", new { chave_acesso = chave });
            Assert.Contains("Nota emitida em duplicidade", Conversions.BinaryToString((string)cancelada["xmlCancelado"]));
            AssertPdf(cancelada["binaryDanfe"]);
            // Unlike the CC-e copy, the cancellation copy has no sequence in its name.
            Assert.True(File.Exists(Path.Combine(armazenamento, chave + "-caneve.xml")));

            // A company with no storage folder configured still gets its note
            DataFile.Guardar(typeof(DataFile), "armazenamento", null, Native.Request("CFG", Cnpj, new { }));
            Assert.Contains(nProt, Conversions.BinaryToString((string)Call(NFe.ArquivarNFe, "NFE_arquivarNFe", new { chave_acesso = chave })["xmlAutorizado"]));
        }

        [Fact]
        public void Archiving_a_key_without_kept_XML_answers_empty_fields()
        {
            // A well-formed key (nNF 9999) for which nothing was ever sent or stored.
            var chave = new { chave_acesso = "35261222222222000122550010000099991123456780", sequencia_evento = 1 };
            JObject nfe = Call(NFe.ArquivarNFe, "NFE_arquivarNFe", chave);
            JObject cancelada = Call(NFe.ArquivarNFeCancelada, "NFE_arquivarNFeCancelada", chave);
            JObject cce = Call(NFe.ArquivarCCe, "NFE_arquivarCCe", chave);
            // Each archive call is expected to succeed with 200 and return empty XML and PDF
            // fields rather than fail.
            Assert.Equal(new[] { 200, 200, 200 }, new[] { nfe, cancelada, cce }.Select(r => (int)r["code"]));
            Assert.Equal("", (string)nfe["xmlAutorizado"] + cancelada["xmlCancelado"] + cce["xmlCartaCorrecao"]);
            Assert.Equal("", (string)nfe["binaryDanfe"] + cancelada["binaryDanfe"] + cce["binaryDanfe"]);
        }

        [Theory]
        [InlineData("consumidor", "65", "1")]
        [InlineData("devolucao", "55", "4")]
        public void Signed_XML_carries_the_model_of_the_note(string tipo_nota, string mod, string finNFe)
        {
            string xml = (string)Native.Call(NFe.GerarXMLAssinado, Nota("NFE_gerarXMLAssinado", tipo_nota, "2002"))["xmlAssinado"];
            // tpNF is 1 in both cases because only tipo_nota "entrada" gives 0. The signed XML
            // must keep the items in nfitens order, with nItem counted from 1.
            Assert.Equal((mod, finNFe, "1"), (Valor(xml, "mod"), Valor(xml, "finNFe"), Valor(xml, "tpNF")));
            Assert.Contains("<det nItem=\"1\"><cProd>1</cProd><xProd>Café</xProd></det><det nItem=\"2\"><cProd>2</cProd>", xml);
            Assert.Contains("<SignatureValue>", xml);
        }

        [Fact]
        public void Unknown_note_model_is_not_found()
        {
            foreach (Action<spdNFeX, object> handler in new Action<spdNFeX, object>[] { NFe.EnviarNFe, NFe.GerarXMLAssinado, NFe.PreverDanfe, NFe.AuditarXml })
            {
                // Model.Create on its own would map "orcamento" to mod 55 and finNFe 1, yet each
                // of these handlers is expected to answer 404 for it.
                JObject response = Native.Call(handler, Nota("NFE", "orcamento", "3003"));
                Assert.Equal((404, "Modelo de Nota Fiscal não encontrado."), ((int)response["code"], (string)response["message"]));
            }
        }

        [Fact]
        public void Note_is_previewed_and_audited()
        {
            // The spdNFeX in stubs renders the preview to this path; deleting the file first makes
            // the later read prove that this run wrote it.
            File.Delete(Path.Combine(Path.GetTempPath(), "PreverDanfe.pdf"));
            Assert.Equal(200, (int)Native.Call(NFe.PreverDanfe, Nota("NFE_preverDanfe", "normal", "4004"))["code"]);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Path.GetTempPath(), "PreverDanfe.pdf")));
            // In the spdNFeX in stubs, OK means the audit found no element without content.
            Assert.Equal("OK", (string)Native.Call(NFe.AuditarXml, Nota("NFE_auditarXml", "normal", "4004"))["resultadoAuditor"]);
        }

        [Fact]
        public void Numbers_are_disabled_and_DANFE_model_is_edited()
        {
            var inutilizacao = new { modelo = "55", serie = "1", nro_inicial = "10", nro_final = "20", texto_justificativa = "Falha no sistema emissor" };
            string xml = (string)Call(NFe.InutilizarNF, "NFE_inutilizarNF", inutilizacao)["xmlRecebido"];
            // The answer is expected to echo the range 10 to 20 and the company's Cnpj with status
            // 102.
            Assert.Equal(("102", "10", "20", Cnpj), (Valor(xml, "cStat"), Valor(xml, "nNFIni"), Valor(xml, "nNFFin"), Valor(xml, "CNPJ")));

            // The spdNFeX in stubs only parses xml_autorizado, so a minimal well-formed document
            // such as <nfeProc/> is expected to give 200.
            Assert.Equal(200, (int)Call(NFe.EditarModeloDanf, "NFE_editarModeloDanf", new { nfcab = new { xml_autorizado = "<nfeProc/>" } })["code"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Service_status_reaches_the_reader_whole(bool binary)
        {
            // A Latin1 console output must not alter the reply. The accented text of xMotivo is
            // expected intact both with and without the binary flag of the request.
            Console.OutputEncoding = Encoding.Latin1;
            JObject response = Native.Call(NFe.StatusDoServico, Native.Request("NFE_statusDoServico", Cnpj, new { }, binary));
            Assert.Contains("<cStat>107</cStat><xMotivo>Serviço em Operação</xMotivo>", (string)response["xmlRecebido"]);
        }
    }
}
