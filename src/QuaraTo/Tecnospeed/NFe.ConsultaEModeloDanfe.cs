/*
 * Handles two NF-e requests by passing fields of a dynamic request to the spdNFeX component,
 * logging each stage and replying through Program.SendResponse with request.binary as its flag.
 * The consult returns the component's result on the response, while the DANFE edit only reports
 * success.
 */
using System.IO;
using Newtonsoft.Json;
using QuaraTo.Utils;
using Newtonsoft.Json.Linq;

namespace QuaraTo.Tecnospeed
{
    // Class responsible for making Tecnospeed NF-e and NFC-e obligation methods
    partial class NFe
    {

        // Method responsible for consulting NF
        public static void ConsultarNF(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)(request.nativeAction) + "' action is being performed.");
            dynamic response = Program.PrepareResponse(200, "Solicitação de consulta NF-e realizado com sucesso.");

            ProgramLog.Create("Executing the 'ConsultarNF' method...");
            // The status 200 response already exists, so the component's return for the access key
            // is set on it as xmlRecebido before sending.
            response.xmlRecebido = spdNFe.ConsultarNF((string)request.data.chave_acesso);

            ProgramLog.Create("The '" + (string)(request.nativeAction) + "' action was performed.");
            Program.SendResponse(response, (bool)request.binary);
        }

        // Method responsible for editing DANFE model
        public static void EditarModeloDanf(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("Executing the 'EditarModeloDanfe' method...");
            // Only the authorized XML comes from the request; the first argument "1" and the
            // template path are fixed.
            spdNFe.EditarModeloDanfe("1", (string)request.data.nfcab.xml_autorizado, "Files\\templates\\vm60\\Danfe\\retrato.rtm");

            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");
            // Built only after EditarModeloDanfe returns, so an exception from the component
            // leaves this method before any response is sent.
            dynamic response = Program.PrepareResponse(200, "DANFE editada com sucesso.");

            Program.SendResponse(response, (bool)request.binary);
        }
    }
}
