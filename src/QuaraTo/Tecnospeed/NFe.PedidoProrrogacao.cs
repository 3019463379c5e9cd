/*
 * Sends an extension-request event through the spdNFeX component: fields read from request.data
 * are passed in order, and the result is returned as xmlRecebido in a 200 response.
 */
using NFeX;
using Newtonsoft.Json;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void EnviarPedidoProrrogacao(spdNFeX spdNFe, dynamic request)
        {

            // Each field is cast from the dynamic request, so a wrongly typed value fails at
            // runtime before anything is sent.
            string strIdLote = (string)request.data.aIdLote;
            string strChaveNFe = (string)request.data.aChaveNFe;
            string strNumProtocolo = (string)request.data.aNumProtocolo;
            string strDataHoraEvento = (string)request.data.aDataHoraEvento;
            string strOrgao = (string)request.data.aOrgao;
            // The request type is fixed here rather than read from the request.
            TipoPedidoProrrogacao enumTpPedProrrog = TipoPedidoProrrogacao.tEPP1;
            int intSeqEvento = (int)request.data.aSequenciaEvento;
            string strFusoHorario = (string)request.data.aFusoHorario;
            string strDelimiter = (string)request.data.aDelimiter;

            // The success status is set before the call; if the call throws, SendResponse is never
            // reached.
            var output = Program.PrepareResponse(200, "Solicitação de pedido de prorrogação realizado com sucesso.");
            output.xmlRecebido = spdNFe.EnviarPedidoProrrogacao(
                strIdLote,
                strChaveNFe,
                strNumProtocolo,
                strDataHoraEvento,
                strOrgao,
                enumTpPedProrrog,
                intSeqEvento,
                strFusoHorario,
                strDelimiter
            );
            Program.SendResponse(output, (bool)request.binary);
        }
    }
}
