/*
 * Cancels an electronic invoice by sending a cancellation event through the spdNFeX component,
 * using the access key, protocol number and reason read from the dynamic request, then returns the
 * component's XML reply inside a success response.
 */
using QuaraTo.Utils;
using Newtonsoft.Json.Linq;
using NFeX;
using System;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void CancelarNFeEvento( spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            ProgramLog.Create("Declaring the cancel variables...");
            // The event time is local clock time without an offset; the offset, such as -03:00, is
            // passed separately as timeZone.
            string chaveAcesso = (string)request.data.chave_acesso,
                nroProtocolo = (string)request.data.nro_protocolo, motivo = (string)request.data.motivo_cancelamento,
                dataEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), timeZone = DateTime.Now.ToString("zzz");
            var output = Program.PrepareResponse(200, "Solicitação de cancelamento realizado com sucesso.");
            ProgramLog.Create("Executing the 'CancelarNFeEvento' method...");

            // The returned XML is stored as-is, and the success status set earlier stays
            // unchanged.
            output.xmlRecebido = spdNFe.CancelarNFeEvento(chaveAcesso, nroProtocolo, motivo, dataEvento, 1, timeZone);
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");
            Program.SendResponse(output, (bool)request.binary);
        }
    }
}
