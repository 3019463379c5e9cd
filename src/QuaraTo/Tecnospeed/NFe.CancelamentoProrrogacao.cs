/*
 * Sends a request to cancel an extension request (prorrogação) for an NFe key to the spdNFeX
 * component, and replies with the XML the component returns under a success status.
 */
using Newtonsoft.Json;

using NFeX;


namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void CancelarPedidoProrrogacao(spdNFeX spdNFe, dynamic request)
        {
            string aIdLote = (string)request.data.aIdLote;
            string aChaveNFe = (string)request.data.aChaveNFe;
            string aNumProtocolo = (string)request.data.aNumProtocolo;
            string aDataHoraEvento = (string)request.data.aDataHoraEvento;
            // The cancellation type is always tECPP1, because the request has no field for it.
            TipoCancelamentoPedidoProrrogacao aTipoCancelamentoProrrogacao = TipoCancelamentoPedidoProrrogacao.tECPP1;
            int aSequenciaEvento = (int)request.data.aSequenciaEvento;
            string aFusoHorario = (string)request.data.aFusoHorario;
            // The 200 success response is built before the component call, so its status does not
            // depend on the returned XML.
            dynamic response = Program.PrepareResponse(200, "Solicitação de cancelamento do pedido de prorrogação realizado com sucesso.");

            response.xmlRecebido = spdNFe.CancelarPedidoProrrogacao(aIdLote, aChaveNFe, aNumProtocolo, aDataHoraEvento, aTipoCancelamentoProrrogacao, aSequenciaEvento, aFusoHorario);
            // The request's binary flag is passed on to SendResponse.
            Program.SendResponse(response, (bool)request.binary);
        }
    }
}
