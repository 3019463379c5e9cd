using System.IO;

namespace QuaraTo.Utils
{
    class ArchiveXML
    {
        // Guarda uma cópia do XML na pasta de armazenamento configurada da empresa
        public static void Send(string fileName, string xml, dynamic request)
        {
            string pasta = DataFile.Capturar(typeof(DataFile), "armazenamento", request);
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, fileName), xml);
        }
    }
}
