/*
 * Handles an NF-e send request. If the request's note type passes Factory.Valid, it builds a
 * dataset, signs its LoteNFe batch, submits the signed XML synchronously, and replies 200 with
 * both the signed and the returned XML. Otherwise it replies 404 without calling spdNFe.
 */
using QuaraTo.Tecnospeed.DataSets;
using QuaraTo.Utils;

namespace QuaraTo.Tecnospeed
{
    internal partial class NFe
    {
        public static void EnviarNFe(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");

            if (Factory.Valid((string)request.data.nfcab.tipo_nota))
            {
                ProgramLog.Create("Creating the DataSet object...");

                NFeDataSetX.spdNFeDataSetX dataSet = Factory.Create(spdNFe, request);

                ProgramLog.Create("Executing the 'AssinarNota' method...");

                // Signing must come before sending, because the signed string is both what gets
                // submitted and what is echoed back in the response.
                string xmlSigned = spdNFe.AssinarNota(dataSet.LoteNFe);

                ProgramLog.Create("Executing the 'EnviarNF' method...");

                string nfeResult = spdNFe.EnviarNFSincrono("1", xmlSigned, false);

                ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

                dynamic response = Program.PrepareResponse(200, "A nota fiscal foi enviada com sucesso.");

                response.xmlAssinado = xmlSigned;
                response.xmlRecebido = nfeResult;

                Program.SendResponse(response, (bool)request.binary);
            }
            else
            {
                dynamic response = Program.PrepareResponse(404, "Modelo de Nota Fiscal não encontrado.");

                // Unlike the success path, this call does not pass the request's binary flag.
                Program.SendResponse(response);
            }
        }
    }
}
