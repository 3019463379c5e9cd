/*
 * Archives a cancelled NF-e: it reads the cancellation XML named after the access key, renders a
 * cancellation DANFE PDF from it, sends the XML to ArchiveXML, and replies with both. If the key
 * fails the file-name check or the XML is missing, it still replies with status 200 and empty
 * fields.
 */
using System.Linq;
using System.Linq.Expressions;
using QuaraTo.Utils;
using System.IO;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {

        #region .: GERENCIAMENTO DE NF-e :.

        public static void ArquivarNFeCancelada(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create($"The '{(string)request.nativeAction}' action is being performed.");
            ProgramLog.Create("Capturing the XML file...");
            string cancelXmlPath = $"{spdNFe.DiretorioXmlDestinatario}\\{(string)request.data.chave_acesso}-caneve.xml";
            // A key with invalid file-name characters gives null, so it never reaches
            // File.ReadAllText.
            string cancelXml = IsPlainFileName((string)request.data.chave_acesso) && File.Exists(cancelXmlPath) ? File.ReadAllText(cancelXmlPath) : null;

            dynamic response;
            dynamic binaryResponse = "";

            if (cancelXml != null)
            {
                ProgramLog.Create("Declaring the file varibles...");
                string cancelPdfPath = $"{spdNFe.DiretorioXmlDestinatario}\\DANFEs\\{(string)request.data.chave_acesso}-caneve.pdf";

                ProgramLog.Create("Executing the 'ExportarDanfe' method...");
                // The PDF is read back from cancelPdfPath on the next step, so this export must
                // write it there first.
                spdNFe.ExportarDanfe("1", cancelXml, "Files\\templates\\vm60\\Danfe\\RetratoCanc.rtm",1, cancelPdfPath);

                ProgramLog.Create("Reading the binary of the file...");
                byte[] bin = File.ReadAllBytes(cancelPdfPath);
                // Each byte widens to an int from 0 to 255.
                binaryResponse = bin.Select(b => (int)b).ToArray();

                ProgramLog.Create("Executing the 'Send' method from AchiveXML class...");
                ArchiveXML.Send($"{(string)request.data.chave_acesso}-caneve.xml", cancelXml, request);
            }

            ProgramLog.Create($"The '{(string)request.nativeAction}' action was performed.");
            response = Program.PrepareResponse(200, "Evento Capturar Arquivo executado com sucesso.");
            response.xmlCancelado = cancelXml != null ? Conversions.StringToBinary(cancelXml) : "";
            response.binaryDanfe = binaryResponse;
            Program.SendResponse(response, (bool)request.binary);
        }

        private static bool IsPlainFileName(string name)
        {
            // A null name counts as plain.
            return name == null || name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        #endregion

    }
}
