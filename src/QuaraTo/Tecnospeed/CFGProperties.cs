/*
 * Builds and returns a configured spdNFeX component from a dynamic request. It first saves two
 * software-house values under the keys aCNPJSH and aKey through DataFile.Guardar, then sets
 * environment, folders, certificate and state from request.data and from values read through
 * DataFile.Capturar. It ends by reading the two saved keys back into ConfigurarSoftwareHouse, so
 * the Guardar calls must come before that read.
 */
using System;
using NFeX;
using QuaraTo.Utils;

namespace QuaraTo.Tecnospeed
{
    class CFGProperties
    {
        public static spdNFeX Create(dynamic request)
        {
            DataFile.Guardar(typeof(DataFile), "aCNPJSH", "<SOFTWARE_HOUSE_CNPJ>", request);
            DataFile.Guardar(typeof(DataFile), "aKey", "<SOFTWARE_HOUSE_KEY>", request);
            


            NFeX.spdNFeX spd = new NFeX.spdNFeX();


            // Only the exact string "1" selects production; any other value, null included,
            // selects homologation.
            spd.Ambiente = (string)request.data.ambiente == "1" ? Ambiente.akProducao : Ambiente.akHomologacao;
            spd.ArquivoServidoresHom = AppDomain.CurrentDomain.BaseDirectory + "Files\\nfeServidoresHom.ini";
            spd.ArquivoServidoresProd = AppDomain.CurrentDomain.BaseDirectory + "Files\\nfeServidoresProd.ini";
            spd.CaracteresRemoverAcentos = "áéíóúàèìòùâêîôûäëïöüãõñçÁÉÍÓÚÀÈÌÒÙÂÊÎÔÛÄËÏÖÜÃÕÑÇ";
            spd.ConexaoSegura = true;
            spd.CNPJ = (string)request.data.cnpj;
            spd.DiretorioEsquemas = AppDomain.CurrentDomain.BaseDirectory + "Files\\Esquemas";
            spd.DiretorioTemplates = AppDomain.CurrentDomain.BaseDirectory + "Files\\Templates";
            spd.DiretorioLog = @"C:\\log\\tecnospeed";
            spd.DiretorioLogErro = @"C:\\log\\tecnospeed";
            spd.DiretorioXmlDestinatario = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\halkitec\XmlDestinatario";
            spd.IgnoreInvalidCertificates = false;
            spd.NomeCertificado = (string)DataFile.Capturar(typeof(DataFile), "cert_nome", request);
            // PINCODE is assigned only when cert_tipo equals exactly "A3"; for any other value it
            // is left unset.
            if ((string)DataFile.Capturar(typeof(DataFile), "cert_tipo", request) == "A3")
            {
                spd.PINCODE = (string)DataFile.Capturar(typeof(DataFile), "cert_senha", request);
            }
            spd.TimeOut = 90000;
            spd.TipoCertificado = NFeX.TipoCertificado.ckFile;
            spd.UF = (string)request.data.uf;
            spd.ValidarEsquemaAntesEnvio = true;
            spd.VersaoManual = "6.0";
            spd.AtualizarArquivoServidores = true;
            spd.LogotipoEmitente = AppDomain.CurrentDomain.BaseDirectory + "\\logotipo.jpg";


            // Reads back the values saved by the two Guardar calls at the top, using the same
            // keys.
            spd.ConfigurarSoftwareHouse(DataFile.Capturar(typeof(DataFile), "aCNPJSH", request),
                                        DataFile.Capturar(typeof(DataFile), "aKey", request));

            return spd;
        }





    }
}
