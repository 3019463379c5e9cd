/*
 * Reads a stored correction-letter XML for an access key, renders it to PDF, archives the XML and
 * sends both back. The response carries status 200 even when the XML is missing, with empty fields
 * then.
 */
using QuaraTo.Utils;
using System;
using System.IO;
using System.Linq;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void ArquivarCCe(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");

            ProgramLog.Create("Capturing the XML file...");
            // Stays an empty string when no XML is found, so binaryDanfe is sent as "" then.
            dynamic danfe = "";
            string fullPathXML = spdNFe.DiretorioXmlDestinatario + "\\" + (string)request.data.chave_acesso + "-cce.xml";
            // A null key, or one with invalid file name characters such as path separators, yields
            // null without touching the disk.
            string xmlContent = IsFileName((string)request.data.chave_acesso) && File.Exists(fullPathXML) ? File.ReadAllText(fullPathXML) : null;

            if (xmlContent != null)
            {
                ProgramLog.Create("Declaring the file varibles...");
                string pathPDF = "{0}\\DANFEs\\{1}-{2}-cce.pdf";

                // Example: directory C:\x, key K and sequence 2 give C:\x\DANFEs\K-2-cce.pdf; the
                // sequence appears here but not in the XML name read above.
                string outPathDanfe = String.Format(pathPDF, spdNFe.DiretorioXmlDestinatario, (string)request.data.chave_acesso, (int)request.data.sequencia_evento);

                ProgramLog.Create("Executing the 'ExportarDanfe' method...");
                spdNFe.ExportarCCe(xmlContent, outPathDanfe);

                ProgramLog.Create("Reading the binary of the file...");
                byte[] bytes = File.ReadAllBytes(outPathDanfe);
                // Each byte becomes an int from 0 to 255.
                danfe = bytes.Select(b => (int)b).ToArray();

                ProgramLog.Create("Executing the 'Send' method from AchiveXML class...");
                ArchiveXML.Send(String.Format("{0}-{1}-cce.xml", (string)request.data.chave_acesso, (int)request.data.sequencia_evento), xmlContent, request);
            }

            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

            dynamic response = Program.PrepareResponse(200, "Evento Capturar Arquivo executado com sucesso.");
            response.xmlCartaCorrecao = xmlContent != null ? Conversions.StringToBinary(xmlContent) : "";
            response.binaryDanfe = danfe;

            Program.SendResponse(response, (bool)request.binary);
        }

        private static bool IsFileName(string name)
        {
            return name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
