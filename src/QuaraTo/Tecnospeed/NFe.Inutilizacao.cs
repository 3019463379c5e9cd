/*
 * Reads the disable parameters from a dynamic request, passes them with the current year to the
 * component's InutilizarNF call, and sends back a success response carrying the returned XML.
 */
using QuaraTo.Utils;
using Newtonsoft.Json;
using System;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void InutilizarNF(NFeX.spdNFeX spdNFe, dynamic request)
        {
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action is being performed.");
            ProgramLog.Create("Declaring the disable variables...");
            // Two-digit year from the local clock, not taken from the request.
            var ano = DateTime.Now.ToString("yy");
            var nro_doc = (string)request.data.cnpj;
            var modelo = (string)request.data.modelo;
            var serie = (string)request.data.serie;
            var nro_inicial = (string)request.data.nro_inicial;
            var nro_final = (string)request.data.nro_final;
            var texto_justificativa = (string)request.data.texto_justificativa;

            // The 200 response is built before the call, so it is sent only if InutilizarNF
            // returns without throwing.
            var response = Program.PrepareResponse(200, "Solicitação de inutilização realizado com sucesso.");
            ProgramLog.Create("Executing the 'InutilizarNF' method...");
            response.xmlRecebido = spdNFe.InutilizarNF("", ano, nro_doc, modelo, serie, nro_inicial, nro_final, texto_justificativa);
            ProgramLog.Create("The '" + (string)request.nativeAction + "' action was performed.");
            // The request's binary flag selects how SendResponse delivers the response.
            Program.SendResponse(response, (bool)request.binary);
        }
    }
}
