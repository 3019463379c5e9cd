/*
 * Two request handlers each log the action, call the component passed in, and send its returned
 * text back in a 200 response. Auditing first checks the note type, then builds a data set from
 * the request and sends its batch text to a remote validator.
 */
using System.IO;
using QuaraTo.Utils;

namespace QuaraTo.Tecnospeed
{
    partial class NFe
    {
        public static void AuditarXml(NFeX.spdNFeX spdNFe, dynamic request)
        {
            #region Auditar Xml da Nota
            ProgramLog.Create($"The '{(string)request.nativeAction}' action is being performed.");
            // Only note types accepted by Factory.Valid reach Create; any other type gets a 404
            // response instead.
            if (DataSets.Factory.Valid((string)request.data.nfcab.tipo_nota))
            {
                ProgramLog.Create("Creating the DataSet object...");
                NFeDataSetX.spdNFeDataSetX objNFDados = DataSets.Factory.Create(spdNFe, request);

                ProgramLog.Create("Creating the LoteNFe text...");
                string strLoteRetorno = objNFDados.LoteNFe;

                ProgramLog.Create("Executing the 'AuditarXml' method...");
                // The batch text goes out with "|" as the separator, and the validator's answer is
                // sent back unchanged.
                string resultadoAuditor = spdNFe.AuditarXml(strLoteRetorno, "|", "http://validadornfe.tecnospeed.com.br:8181/validadorgui/validar", true, false, "");
                
                ProgramLog.Create($"The '{(string)request.nativeAction}' action was performed.");
                var response = Program.PrepareResponse(200, "Nota Fiscal auditada com sucesso.");
                response.resultadoAuditor = resultadoAuditor;
                Program.SendResponse(response, (bool)request.binary);
            }
            else
            {
                // Unlike the success path, this call omits request.binary, so SendResponse's
                // default applies.
                var response = Program.PrepareResponse(404, "Modelo de Nota Fiscal não encontrado.");
                Program.SendResponse(response);
            }
            #endregion
        }
        public static void ConsultarRecibo(NFeX.spdNFeX spdNFe, dynamic request)
        {
            #region Consultar Recibo da Nota
            ProgramLog.Create($"The '{(string)request.nativeAction}' action is being performed.");
            var response = Program.PrepareResponse(200, "Consulta do recibo realizado com sucesso.");
            ProgramLog.Create("Executing the 'ConsultarRecibo' method...");
            // The receipt number is cast to string, and the returned text is stored as
            // xmlRecebido.
            response.xmlRecebido = spdNFe.ConsultarRecibo((string)request.data.num_recibo);
            ProgramLog.Create($"The '{(string)request.nativeAction}' action was performed.");
            Program.SendResponse(response, (bool)request.binary);
            #endregion
        }
    }

}
