/*
 * Reads one JSON request from standard input, unwraps its "data" payload (plain text or converted
 * from binary text) and builds a configured spdNFeX instance from it. It then routes on
 * nativeAction to an NFe or CFGCertificate handler. Replies go through PrepareResponse and
 * SendResponse, which write a JSON envelope to standard output. Any exception escaping the flow
 * becomes a code-500 reply followed by a log entry.
 */
using System;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using NFeX;
using QuaraTo.Tecnospeed;
using QuaraTo.Utils;

namespace QuaraTo
{
    class Program
    {

		/*
		 * Tecnospeed .NET v3.00
		 *
		 * Este programa recebe direcionando para nativeAction
		 * Os dados da NF-e devem ser passados em "data"
		 * A resposta virá encodada em (b64)
		 */

        public static void Main()
        {
			try
			{
				ProgramLog.CleanFile();

				ProcessRequest();
			}
			catch (Exception e)
			{
				dynamic response = Program.PrepareResponse(500, "Error:");
				// Exception does not override GetHashCode, so codeError is an identity hash that
				// differs on every run rather than a stable error code.
				response.codeError = e.GetHashCode();
				response.messageError = e.Message;
				Program.SendResponse(response);

				ProgramLog.Create("ERROR: " + e.Message);
			}
		}

		public static void ProcessRequest()
		{
			ProgramLog.Create("START Process Request - before treat request response");
			dynamic input = JObject.Parse(RequestResponse.OpenStandardStreamIn());

			dynamic request;
			// A missing or non-boolean notBinary makes this cast throw, and Main turns that into a
			// 500 reply.
			if ((bool)input.notBinary)
			{
				request = JObject.Parse((string)input.data);
			}
			else
			{
				// Here data holds the JSON in the binary text form that Conversions.BinaryToString
				// reverses before parsing.
				request = JObject.Parse(Conversions.BinaryToString((string)input.data));
			}

			ProgramLog.Create("Tecnospeed - set initial configuration");
			// Configuration is built before the switch, so even "version" and unknown actions need
			// a request that CFGProperties.Create accepts.
			spdNFeX spdNFeInit = CFGProperties.Create(request);

            ProgramLog.Create("Direction - set direction of action '" + (string)request.nativeAction + "'");
            switch ((string)request.nativeAction)
            {
				case "NFE_enviarNFe":
					NFe.EnviarNFe(spdNFeInit, request);
					break;

				case "NFE_gerarXMLAssinado":
					NFe.GerarXMLAssinado(spdNFeInit, request);
					break;

				case "NFE_preverDanfe":
					NFe.PreverDanfe(spdNFeInit, request);
					break;

				case "NFE_auditarXml":
					NFe.AuditarXml(spdNFeInit, request);
					break;

				case "NFE_consultarRecibo":
					NFe.ConsultarRecibo(spdNFeInit, request);
					break;

				case "NFE_arquivarNFe":
					NFe.ArquivarNFe(spdNFeInit, request);
					break;

				case "NFE_cancelarNFeEvento":
					NFe.CancelarNFeEvento(spdNFeInit, request);
					break;

				case "NFE_arquivarNFeCancelada":
					NFe.ArquivarNFeCancelada(spdNFeInit, request);
					break;

				case "NFE_enviarCCe":
					NFe.EnviarCCe(spdNFeInit, request);
					break;

				case "NFE_arquivarCCe":
					NFe.ArquivarCCe(spdNFeInit, request);
					break;

				case "NFE_enviarPedidoProrrogacao":
					NFe.EnviarPedidoProrrogacao(spdNFeInit, request);
					break;

				case "NFE_cancelarPedidoProrrogacao":
					NFe.CancelarPedidoProrrogacao(spdNFeInit, request);
					break;

				case "NFE_inutilizarNF":
					NFe.InutilizarNF(spdNFeInit, request);
					break;

				case "NFE_downloadNFe":
					NFe.DownloadNFe(spdNFeInit, request);
					break;

				case "NFE_consultarNF":
					NFe.ConsultarNF(spdNFeInit, request);
					break;

				case "NFE_editarModeloDanf":
					NFe.EditarModeloDanf(spdNFeInit, request);
					break;

				case "NFE_statusDoServico":
					NFe.StatusDoServico(spdNFeInit, request);
					break;

				case "CFG_listarCertificados":
					CFGCertificate.ListarCertificados(spdNFeInit, request);
					break;

				case "CFG_dadosCertificado":
					CFGCertificate.DadosCertificado(spdNFeInit, request);
					break;

				case "CFG_configurarCertificado":
					CFGCertificate.ConfigurarCertificado(spdNFeInit, request);
					break;

				case "CFG_validarCertificado":
					CFGCertificate.ValidarCertificado(spdNFeInit, request);
					break;

				case "version":
					var responseVersion = Program.PrepareResponse(200, "4.08");
					Program.SendResponse(responseVersion);
					break;

				// An unmatched action gives a 404 reply instead of an exception.
				default:
					var response = Program.PrepareResponse(404, "Action request not found");
					Program.SendResponse(response);
					break;
	
            }
        }

		/// <summary>
		/// Callers may add fields to the returned ExpandoObject before sending it, as Main does
		/// with codeError and messageError.
		/// </summary>
		public static dynamic PrepareResponse(int code, string message)
		{
			dynamic response = new ExpandoObject();
			response.code = code;
			response.message = message;
			response.origin = "[NATIVE]";

			return response;
		}

		/// <summary>
		/// The response is serialized to JSON text and, by default, passed through
		/// Conversions.StringToBinary. It is then placed in data beside isBinary, and the envelope
		/// is written as JSON to standard output. Note that isBinary has the opposite sense of the
		/// request's notBinary flag.
		/// </summary>
		public static void SendResponse(dynamic response, bool convertBinary = true)
		{
			JObject responseObj = JObject.FromObject(response);
            dynamic nativeResponse = new ExpandoObject();
			
			nativeResponse.isBinary = convertBinary;

			if (convertBinary == true)
			{
				nativeResponse.data = Conversions.StringToBinary(responseObj.ToString());
			}
			else
			{
				nativeResponse.data = responseObj.ToString();
			}

			JObject responseObjNative = JObject.FromObject(nativeResponse);

			RequestResponse.OpenStandardStreamOut(responseObjNative.ToString());
		}

	}
}
