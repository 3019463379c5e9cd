/*
 * Checks the certificate handlers of CFGCertificate through Native.Call. A certificate from
 * Native.Instalar is configured for one CNPJ, then validated, described and found again by the
 * component built for that CNPJ, while another CNPJ stays unconfigured. Further cases cover expiry
 * and listing. Each test removes its certificate in a finally block, so a failed assertion does
 * not leave it installed.
 */
using System;
using Newtonsoft.Json.Linq;
using QuaraTo.Tecnospeed;
using Xunit;

namespace QuaraTo.Tests
{
    public class CFGCertificateTests
    {
        private static JObject Call(Action<NFeX.spdNFeX, object> handler, string cnpj, object data)
        {
            return Native.Call(handler, Native.Request("CFG", cnpj, data));
        }

        private static JObject Configurar(string cnpj)
        {
            // Configures certificate index 0 as type A1 with an empty password and Native.Pasta as
            // storage; the response is expected to carry the chosen subject as cert_nome.
            return Call(CFGCertificate.ConfigurarCertificado, cnpj, new { cert_id = 0, cert_tipo = "A1", cert_senha = "", armazenamento = Native.Pasta });
        }

        [Fact]
        public void Configured_certificate_is_read_back_for_its_company_only()
        {
            var certificado = Native.Instalar("NFeTecnospeed Configurado", DateTimeOffset.Now.AddYears(1));
            try
            {
                Assert.Equal(certificado.Subject, (string)Configurar("33333333000133")["cert_nome"]);
                Assert.Equal(certificado.Subject, Native.Componente(Native.Request("CFG", "33333333000133", new { })).NomeCertificado);
                JObject valido = Call(CFGCertificate.ValidarCertificado, "33333333000133", new { });
                Assert.Equal((200, "Certificado válido"), ((int)valido["code"], (string)valido["message"]));
                JObject dados = Call(CFGCertificate.DadosCertificado, "33333333000133", new { });
                Assert.Equal((certificado.Subject, certificado.NotAfter.ToString("dd/MM/yyyy")), ((string)dados["nome_certificado"], (string)dados["cert_vencimento"]));

                // Nothing was configured for this CNPJ, so validation is expected to answer 404
                // even though the certificate is installed.
                JObject outraEmpresa = Call(CFGCertificate.ValidarCertificado, "44444444000144", new { });
                Assert.Equal((404, "Certificado Digital não configurado."), ((int)outraEmpresa["code"], (string)outraEmpresa["messageError"]));
            }
            finally
            {
                Native.Remover(certificado);
            }

            // The test does not reconfigure after removal, yet validation is expected to report
            // the certificate missing from the store, and DadosCertificado to give NÃO LOCALIZADO
            // as the expiry.
            JObject removido = Call(CFGCertificate.ValidarCertificado, "33333333000133", new { });
            Assert.Equal("Certificado Digital não localizado no Repositório de Certificados do Windows.", (string)removido["messageError"]);
            Assert.Equal("NÃO LOCALIZADO", (string)Call(CFGCertificate.DadosCertificado, "33333333000133", new { })["cert_vencimento"]);
        }

        [Fact]
        public void Expired_certificate_is_not_valid()
        {
            // Expires one day before now; configuring still runs, and validation is expected to
            // answer 404 with the expired message.
            var certificado = Native.Instalar("NFeTecnospeed Expirado", DateTimeOffset.Now.AddDays(-1));
            try
            {
                Configurar("55555555000155");
                JObject expirado = Call(CFGCertificate.ValidarCertificado, "55555555000155", new { });
                Assert.Equal((404, "Certificado Digital expirado."), ((int)expirado["code"], (string)expirado["messageError"]));
            }
            finally
            {
                Native.Remover(certificado);
            }
        }

        [Fact]
        public void Listed_certificates_each_pass_the_licence_check()
        {
            JObject request = Native.Request("CFG_listarCertificados", "66666666000166", new { });
            // cert_vencimento is set on the request itself, beside data, not inside the data
            // object.
            request["cert_vencimento"] = true;
            // With none of the test's certificates installed, the listing is expected to come back
            // empty without throwing.
            Assert.Empty((JArray)Native.Call(CFGCertificate.ListarCertificados, request)["certificados"]);

            var certificado = Native.Instalar("NFeTecnospeed Listado", DateTimeOffset.Now.AddYears(1));
            try
            {
                // Once a certificate is listed, the call is expected to fail with the refusal that
                // ConfigurarSoftwareHouse in stubs always throws, so the licence check is reached
                // only when there is something to list.
                Exception recusa = Assert.ThrowsAny<Exception>(() => Native.Call(CFGCertificate.ListarCertificados, request));
                Assert.StartsWith("Licença da software house recusada", recusa.Message);
            }
            finally
            {
                Native.Remover(certificado);
            }
        }
    }
}
