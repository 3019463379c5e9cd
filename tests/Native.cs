/*
 * Builds requests shaped like the ones the program receives, runs a handler against a configured
 * spdNFeX component and reads back the reply it writes to standard output, and adds or removes
 * self-signed certificates in the current user's personal store. Call uses Componente to build the
 * component, then decodes a four-byte length prefix and the JSON that follows it. Pasta is shared
 * by every method that writes files: the captured output and the XmlDestinatario directory both go
 * under it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using NFeX;
using QuaraTo.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaraTo.Tests
{
    // Calls a job's handler as ProcessRequest does, behind the licence check: the component is set as
    // CFGProperties.Create sets it, without ConfigurarSoftwareHouse, and the answer is read
    // from the standard output's descriptor, pointed at a file while the handler runs.
    static class Native
    {
        /// <summary>
        /// The temporary directory is created once, when the class is first used, and the tests
        /// reuse it.
        /// </summary>
        public static readonly string Pasta = Directory.CreateTempSubdirectory("nfetecnospeed").FullName;

        /// <summary>
        /// Fields of data are copied first, so cnpj, uf "SP" and ambiente "2" overwrite any
        /// same-named fields it carries.
        /// </summary>
        public static JObject Request(string action, string cnpj, object data, bool binary = true)
        {
            JObject campos = JObject.FromObject(data);
            campos["cnpj"] = cnpj;
            campos["uf"] = "SP";
            campos["ambiente"] = "2";
            return new JObject(new JProperty("nativeAction", action), new JProperty("binary", binary), new JProperty("data", campos));
        }

        public static spdNFeX Componente(JObject request)
        {
            // NFeX.Ambiente is an embedded interop type, which another assembly can't name: akHomologacao is 2
            spdNFeX spd = new spdNFeX
            {
                CNPJ = (string)request["data"]["cnpj"],
                UF = (string)request["data"]["uf"],
                NomeCertificado = DataFile.Capturar(typeof(DataFile), "cert_nome", request),
                DiretorioXmlDestinatario = Path.Combine(Pasta, "XmlDestinatario"),
            };
            typeof(spdNFeX).GetProperty("Ambiente").SetValue(spd, 2);
            return spd;
        }

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        private static extern int close(int fd);

        public static JObject Call(Action<spdNFeX, object> handler, JObject request)
        {
            string saida = Path.Combine(Pasta, "saida");
            // A copy of the real stdout descriptor is kept here so it can be put back after the
            // handler runs.
            int console = dup(1);
            using (FileStream arquivo = File.Create(saida))
            {
                // Pointing descriptor 1 at the file captures native writes to stdout as well as
                // managed ones.
                dup2((int)arquivo.SafeFileHandle.DangerousGetHandle(), 1);
                // The finally block restores stdout even if the handler throws; the using block
                // closes the file before it is read.
                try { handler(Componente(request), request); }
                finally { dup2(console, 1); close(console); }
            }
            byte[] bytes = File.ReadAllBytes(saida);
            // The first four bytes hold the JSON length in machine byte order; for example, a
            // prefix of 20 reads bytes 4 to 23.
            JObject answer = JObject.Parse(Encoding.UTF8.GetString(bytes, 4, BitConverter.ToInt32(bytes, 0)));
            // The inner data must itself be JSON, converted through BinaryToString only when
            // isBinary is true.
            return JObject.Parse((bool)answer["isBinary"] ? Conversions.BinaryToString((string)answer["data"]) : (string)answer["data"]);
        }

        public static X509Certificate2 Instalar(string nome, DateTimeOffset vencimento)
        {
            using RSA rsa = RSA.Create(2048);
            // The certificate is RSA 2048 with SHA-256, self-signed, and valid from one year
            // before vencimento until vencimento.
            CertificateRequest pedido = new CertificateRequest("CN=" + nome, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 certificado = pedido.CreateSelfSigned(vencimento.AddYears(-1), vencimento);
            Store(store => store.Add(certificado));
            return certificado;
        }

        public static void Remover(X509Certificate2 certificado)
        {
            Store(store => store.Remove(certificado));
        }

        private static void Store(Action<X509Store> action)
        {
            using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            action(store);
        }
    }
}
