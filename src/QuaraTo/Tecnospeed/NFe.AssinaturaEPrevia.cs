/*
 * Serves two request actions that turn the request's invoice data into a dataset and pass its
 * batch to the spdNFe component. One returns the component's signed-XML string and the other only
 * previews it. Both log start and end, proceed only when Factory.Valid accepts
 * request.data.nfcab.tipo_nota, and otherwise answer 404. Factory.Create must run before LoteNFe
 * is read.
 */
using QuaraTo.Tecnospeed.DataSets;
using QuaraTo.Utils;
using NFeDataSetX;
using NFeX;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void GerarXMLAssinado(spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");

            // On failure no dataset is built, and the 404 reply is sent without the request's
            // binary flag.
            if (Factory.Valid((string)request.data.nfcab.tipo_nota))
            {
                ProgramLog.Create("Creating the DataSet object...");
                spdNFeDataSetX dataSet = Factory.Create(spdNFe, request);

                ProgramLog.Create("Executing the 'AssinarNota' method...");
                string result = spdNFe.AssinarNota(dataSet.LoteNFe);

                ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

                dynamic response = Program.PrepareResponse(200, "Documento XML Assinado gerado com sucesso.");
                // The string from AssinarNota goes into the response unchanged as xmlAssinado.
                response.xmlAssinado = result;
                Program.SendResponse(response, (bool)request.binary);
            }
            else
            {
                dynamic response = Program.PrepareResponse(404, "Modelo de Nota Fiscal não encontrado.");
                Program.SendResponse(response);
            }
        }

        public static void PreverDanfe(spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            if (Factory.Valid((string)request.data.nfcab.tipo_nota))
            {
                ProgramLog.Create("Creating the DataSet object...");
                spdNFeDataSetX dataSet = Factory.Create(spdNFe, request);

                ProgramLog.Create("Executing the 'PreverDanfe' method...");
                // The template path is fixed and relative, the same for every request.
                spdNFe.PreverDanfe(dataSet.LoteNFe, "Files\\templates\\vm60\\Danfe\\retrato.rtm");
                ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

                dynamic response = Program.PrepareResponse(200, "DANFE visualizada com sucesso.");
                // No preview output is attached, so the reply carries only status and message.
                Program.SendResponse(response, (bool)request.binary);
            }
            else
            {
                dynamic response = Program.PrepareResponse(404, "Modelo de Nota Fiscal não encontrado.");
                Program.SendResponse(response);
            }
        }
    }
}
