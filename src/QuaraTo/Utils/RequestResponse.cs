/*
 * Reads one request from standard input and writes one reply to standard output. Each is framed as
 * a 4-byte length in the machine's byte order, followed by that many UTF-8 bytes. ReadExactly
 * throws if the input ends early, and the reply is flushed so the reader receives it whole.
 */
using System;
using System.IO;
using System.Text;

namespace QuaraTo.Utils
{
    class RequestResponse
    {
        public static string OpenStandardStreamIn()
        {
            Stream stdin = Console.OpenStandardInput();
            byte[] bytes = new byte[4];
            stdin.ReadExactly(bytes, 0, 4);
            bytes = new byte[BitConverter.ToInt32(bytes, 0)];
            stdin.ReadExactly(bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }

        public static void OpenStandardStreamOut(string text)
        {
            Stream stdout = Console.OpenStandardOutput();
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stdout.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            stdout.Write(bytes, 0, bytes.Length);
            stdout.Flush();
        }
    }
}
