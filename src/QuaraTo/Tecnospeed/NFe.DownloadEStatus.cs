/*
 * Two request handlers share one pattern: log the requested nativeAction, build a 200 success
 * response, call the spdNFeX component, store its result in response.xmlRecebido and send it.
 */
using System.IO;
using Newtonsoft.Json;
using QuaraTo.Utils;
using NFeX;

namespace QuaraTo.Tecnospeed {
    partial class NFe {
        public static void DownloadNFe(spdNFeX spdNFe, dynamic request) {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            // The success response is built before the component call, so if DownloadNFe throws,
            // SendResponse is never reached and nothing is sent from here.
            dynamic response = Program.PrepareResponse(200, "Solicitação de download NF-e realizado com sucesso.");

            ProgramLog.Create("Executing the 'DownloadNFe' method...");
            // Both arguments come from request.data, cast to string.
            response.xmlRecebido = spdNFe.DownloadNFe((string)request.data.aChaves, (string)request.data.aCOrgao);
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

            // The request's binary flag selects how SendResponse sends the response.
            Program.SendResponse(response, (bool)request.binary);
        }

        public static void StatusDoServico(spdNFeX spdNFe, dynamic request) {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            dynamic response = Program.PrepareResponse(200, "Solicitação de status do serviço realizado com sucesso.");

            ProgramLog.Create("Executing the 'StatusDoServico' method...");
            // This call takes no arguments, so this handler reads only nativeAction and binary
            // from the request.
            response.xmlRecebido = spdNFe.StatusDoServico();
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");

            Program.SendResponse(response, (bool)request.binary);
        }
    }
}
