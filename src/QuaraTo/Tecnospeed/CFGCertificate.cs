/*
 * Handles certificate requests for an spdNFeX component: it lists the certificates the component
 * reports, reads back the stored certificate name with its expiry, stores a chosen certificate
 * with its type, password and storage setting, and checks that the stored certificate is installed
 * and not expired. Listing and configuring both split the pipe-delimited result of
 * ListarCertificados and number the non-empty entries from zero. That number is the cert_id a
 * client sends back to select a certificate. Each method ends by building a response with
 * Program.PrepareResponse and sending it through Program.SendResponse, using request.binary.
 */
using QuaraTo.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NFeX;
using System;
using System.Net;

namespace QuaraTo.Tecnospeed
{
    class CFGCertificate
    {
        public static void ListarCertificados(spdNFeX spdNFe, dynamic request)
        {
            JArray certificados = new JArray();
            var lista = spdNFe.ListarCertificados("|");
            if (lista != null)
            {
                // Only non-empty entries are counted, so "A||B" yields A as 0 and B as 1, the same
                // numbering ConfigurarCertificado matches against.
                int nSerial = 0;
                var _arr = lista.Split('|');
                // Declared outside the loop, so every entry keeps the empty string when
                // cert_vencimento is false; when it is true, each entry overwrites the value with
                // its own expiry.
                string vencimentoCertificado = "";
                foreach (var _item in _arr)
                {
                    if (_item != null && _item != "")
                    {
                        // The name is set on a fresh instance built from the request rather than
                        // on spdNFe, so each expiry is read for that entry's certificate.
                        spdNFeX _spdNFe = CFGProperties.Create(request);
                        _spdNFe.NomeCertificado = _item;
                        if ((bool)request.cert_vencimento)
                        {
                            vencimentoCertificado = _spdNFe.GetVencimentoCertificadoDataHora();
                        }
                        JObject cert = new JObject(
                            new JProperty("cert_id", nSerial),
                            new JProperty("cert_nome", _spdNFe.NomeCertificado.Replace("\r\n", string.Empty)),
                            new JProperty("cert_vencimento", vencimentoCertificado)
                        );
                        certificados.Add(cert);
                        nSerial++;
                    }
                }
            }
            dynamic response = Program.PrepareResponse((int)HttpStatusCode.OK, "Lista de certificados gerado com sucesso.");
            response.certificados = certificados;
            Program.SendResponse(response, (bool)request.binary);
        }

        public static void DadosCertificado(spdNFeX spdNFe, dynamic request)
        {
            // A null name means no certificate has been stored, and the expiry then stays "NaN".
            string nomeCertificado = DataFile.Capturar(typeof(DataFile), "cert_nome", request);
            string vencimentoCertificado = "NaN";
            if (nomeCertificado != null)
            {
                try
                {
                    // The expiry is read from the passed-in spdNFe, and any exception is reported
                    // as "NÃO LOCALIZADO" instead of failing the request.
                    vencimentoCertificado = spdNFe.GetVencimentoCertificado();
                }
                catch
                {
                    vencimentoCertificado = "NÃO LOCALIZADO";
                }
            }

            dynamic response = Program.PrepareResponse((int)HttpStatusCode.OK, "Nome do certificado capturado com sucesso.");
            response.nome_certificado = nomeCertificado;
            response.cert_vencimento = vencimentoCertificado;
            response.machine_ip = LocalMachine.GetIPAddress();
            response.machine_name = Environment.MachineName;
            Program.SendResponse(response, (bool)request.binary);
        }

        public static void ConfigurarCertificado(spdNFeX spdNFe, dynamic request)
        {
            // This default is stored when the list is null or no entry's number equals cert_id.
            string nomeCertificado = "SEM CERTIFICADO";
            var lista = spdNFe.ListarCertificados("|");
            if (lista != null)
            {
                int nSerial = 0;
                var _arr = lista.Split('|');
                foreach (var _item in _arr)
                {
                    if (_item != null && _item != "")
                    {
                        // For example, cert_id 1 with "A||B" skips the empty entry and selects B,
                        // with its "\r\n" removed.
                        if (nSerial == (int)request.data.cert_id)
                        {
                            nomeCertificado = _item.Replace("\r\n", string.Empty);
                            break;
                        }
                        nSerial++;
                    }
                }
            }
            string nomeGravado;
            // All four settings are written again until cert_nome reads back non-empty, so the
            // response is only built after the name can be read from storage.
            do
            {
                DataFile.Guardar(typeof(DataFile), "cert_nome", nomeCertificado, request);
                DataFile.Guardar(typeof(DataFile), "cert_tipo", (string)request.data.cert_tipo, request);
                DataFile.Guardar(typeof(DataFile), "cert_senha", (string)request.data.cert_senha, request);
                DataFile.Guardar(typeof(DataFile), "armazenamento", (string)request.data.armazenamento, request);
                nomeGravado = DataFile.Capturar(typeof(DataFile), "cert_nome", request);
            } while (nomeGravado == "" || nomeGravado == null);

            dynamic response = Program.PrepareResponse((int)HttpStatusCode.OK, "Certificado configurado com sucesso.");
            // The response reports the values read back from storage, and the password is not
            // included.
            response.cert_nome = DataFile.Capturar(typeof(DataFile), "cert_nome", request);
            response.cert_tipo = DataFile.Capturar(typeof(DataFile), "cert_tipo", request);
            response.armazenamento = DataFile.Capturar(typeof(DataFile), "armazenamento", request);
            response.machine_ip = LocalMachine.GetIPAddress();
            response.machine_name = Environment.MachineName;
            Program.SendResponse(response, (bool)request.binary);
        }

        public static void ValidarCertificado(spdNFeX spdNFe, dynamic request)
        {
            bool certificadoValido = false;
            // This message is replaced at each check the stored name passes, so the reply names
            // the last check reached.
            string erroCertificado = "Certificado Digital não configurado.";

            string nomeCertificado = DataFile.Capturar(typeof(DataFile), "cert_nome", request);
            if (nomeCertificado != null)
            {
                erroCertificado = "Nenhum Certificado Digital instalado no Repositório de Certificados do Windows.";
                var lista = spdNFe.ListarCertificados("|");
                if (lista != null)
                {
                    erroCertificado = "Certificado Digital não localizado no Repositório de Certificados do Windows.";
                    var arrCertificados = lista.Split('|');
                    foreach (var certificado in arrCertificados)
                    {
                        // Entries are compared unmodified, without the "\r\n" removal used when
                        // listing and configuring.
                        if (certificado == nomeCertificado)
                        {
                            erroCertificado = "Certificado Digital expirado.";
                            // The expiry string is parsed with DateTime.Parse under the current
                            // culture and compared with the local time.
                            if (DateTime.Now < DateTime.Parse(spdNFe.GetVencimentoCertificadoDataHora()))
                            {
                                certificadoValido = true;

                                dynamic response = Program.PrepareResponse((int)HttpStatusCode.OK, "Certificado válido");
                                Program.SendResponse(response, (bool)request.binary);
                                // After the success reply is sent, certificadoValido stays true,
                                // so the NotFound reply below is skipped.
                                break;
                            }
                        }
                    }
                }
            }

            if (!certificadoValido)
            {
                dynamic response = Program.PrepareResponse((int)HttpStatusCode.NotFound, "Certificado inválido");
                response.messageError = erroCertificado;
                Program.SendResponse(response, (bool)request.binary);
            }
        }
    }
}
