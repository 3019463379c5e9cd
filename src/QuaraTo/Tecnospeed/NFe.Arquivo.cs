/*
 * Looks up the authorized invoice XML for the request's access key in the recipient XML directory
 * and, if it exists, renders a DANFE PDF from it, reads the PDF back and archives the XML. A 200
 * response is then always sent with the XML and PDF contents, or empty strings when the XML is
 * absent.
 */
using QuaraTo.Utils;
using NFeX;
using System.IO;
using System.Linq;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void ArquivarNFe(spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            
            ProgramLog.Create("Capturing the XML file...");
            // Stays an empty string when no XML is found.
            object danfe = "";
            string xmlFile = spdNFe.DiretorioXmlDestinatario + "\\" + (string)request.data.chave_acesso + "-nfe.xml";
            // Null here skips PDF export and archiving below.
            string xmlAutorizado = File.Exists(xmlFile) ? File.ReadAllText(xmlFile) : null;

            if (xmlAutorizado != null)
            {
                ProgramLog.Create("Declaring the file varibles...");
                string danfeFile = spdNFe.DiretorioXmlDestinatario + "\\DANFEs\\" + (string)request.data.chave_acesso + "-nfe.pdf";

                ProgramLog.Create("Executing the 'ExportarDanfe' method...");
                // The PDF is written to danfeFile and read back next, so ReadAllBytes throws if
                // export produced no file.
                spdNFe.ExportarDanfe("1", xmlAutorizado, @"Files\templates\vm60\Danfe\retrato.rtm", 1, danfeFile);

                ProgramLog.Create("Reading the binary of the file...");
                byte[] bytes = File.ReadAllBytes(danfeFile);
                // Each byte becomes an int, so 0xFF is sent as 255.
                danfe = bytes.Select(b => (int)b).ToArray();

                ProgramLog.Create("Executing the 'Send' method from AchiveXML class...");
                ArchiveXML.Send((string)request.data.chave_acesso + "-nfe.xml", xmlAutorizado, request);
            }

            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

            // Status 200 is used even when no XML existed.
            dynamic response = Program.PrepareResponse(200, "Evento Capturar Arquivo executado com sucesso.");
            response.xmlAutorizado = xmlAutorizado != null ? Conversions.StringToBinary(xmlAutorizado) : "";
            response.binaryDanfe = danfe;

            Program.SendResponse(response, (bool)request.binary);
        }
    }
}
