/*
 * Sends a correction letter through the spdNFeX component, using the access key, text, state code
 * and sequence number from the request, and returns the component's XML reply in a 200 response.
 */
using QuaraTo.Utils;
using NFeX;
using System;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        /// <summary>
        /// Envia uma carta de correção
        /// </summary>
        public static void EnviarCCe(spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");

            ProgramLog.Create("Declaring the correction letter variables...");
            var chave = (string)request.data.chave_acesso;
            var textoCorrecao = (string)request.data.texto_correcao;
            // Local time without offset; the offset goes separately as zFuso.
            var dtHoraEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var cUF = (string)request.data.codigo_uf;
            var nSeqEvento = (int)request.data.sequencia_evento;
            // "zzz" yields the signed hours:minutes offset, e.g. "-03:00".
            var zFuso = DateTime.Now.ToString("zzz");

            // The success response is built before the call; if EnviarCCe throws, nothing below
            // runs.
            dynamic oResponse = Program.PrepareResponse(200, "Solicitação de carta de correção realizado com sucesso.");

            ProgramLog.Create("Executing the 'EnviarCCe' method...");
            oResponse.xmlRecebido = spdNFe.EnviarCCe(chave, textoCorrecao, dtHoraEvento, cUF, "1", nSeqEvento, zFuso);

            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");
            // request.binary selects how SendResponse delivers the reply.
            Program.SendResponse(oResponse, (bool)request.binary);
        }
    }
}
