/*
 * Keeps a plain-text log file in the program's directory, which callers can empty and then append
 * timestamped lines to.
 */
using System;
using System.IO;

namespace QuaraTo.Utils
{
    class ProgramLog
    {
        private static readonly string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramLog.txt");

        public static void CleanFile()
        {
            File.WriteAllText(arquivo, "");
        }

        public static void Create(string message)
        {
            // The timestamp uses 24-hour local time.
            File.AppendAllText(arquivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
