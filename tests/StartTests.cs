/*
 * Starts the built program as a child process, sends one length-prefixed message on standard
 * input, and checks that the reply reports the licence refusal with code 500.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuaraTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void Browser_request_is_answered_with_the_licence_refusal()
        {
            string request = "{\"nativeAction\": \"version\", \"binary\": true, \"data\": {\"cnpj\": \"11111111000111\", \"uf\": \"SP\", \"ambiente\": \"2\"}}";
            // The request is sent as text inside a JSON envelope marked notBinary.
            byte[] message = Encoding.UTF8.GetBytes(new JObject(new JProperty("notBinary", true), new JProperty("data", request)).ToString());
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NFeTecnospeed.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using Process program = Process.Start(start);
            // The message is framed with a four-byte length in machine byte order, followed by the
            // UTF-8 bytes.
            program.StandardInput.BaseStream.Write(BitConverter.GetBytes(message.Length));
            program.StandardInput.BaseStream.Write(message);
            // Closing stdin ends the input, and stdout is read to its end before WaitForExit, so a
            // full pipe cannot block the child.
            program.StandardInput.Close();
            MemoryStream output = new MemoryStream();
            program.StandardOutput.BaseStream.CopyTo(output);
            program.WaitForExit();

            byte[] bytes = output.ToArray();
            JObject answer = JObject.Parse(Encoding.UTF8.GetString(bytes, 4, BitConverter.ToInt32(bytes, 0)));
            // The reply's data is Base64 text that decodes to the response JSON.
            JObject response = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["data"])));
            Assert.Equal(500, (int)response["code"]);
            Assert.Equal("Licença da software house recusada pela Tecnospeed (CNPJ <SOFTWARE_HOUSE_CNPJ>).", (string)response["messageError"]);
        }
    }
}
