using System.IO;

namespace QuaraTo.Utils
{
    class ArchiveXML
    {
        // Guarda uma cópia do XML na pasta de armazenamento configurada da empresa; sem pasta configurada, não há cópia
        public static void Send(string fileName, string xml, dynamic request)
        {
            string pasta = DataFile.Capturar(typeof(DataFile), "armazenamento", request);
            if (string.IsNullOrEmpty(pasta)) return;
            // CreateDirectory does nothing if the folder exists. An existing file of the same name
            // is overwritten.
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, fileName), xml);
        }
    }
}
