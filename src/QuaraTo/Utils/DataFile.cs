/*
 * Stores string settings as keys of one JSON object per type and company, re-reading the whole
 * file on each read and write.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace QuaraTo.Utils
{
    // Configurações da empresa da requisição (data.cnpj), guardadas em um arquivo JSON na pasta do programa
    class DataFile
    {
        public static void Guardar(Type type, string key, string value, dynamic request)
        {
            string arquivo = Arquivo(type, request);
            // A missing file starts as an empty object; the key is overwritten and other keys are
            // kept.
            JObject dados = File.Exists(arquivo) ? JObject.Parse(File.ReadAllText(arquivo)) : new JObject();
            dados[key] = value;
            File.WriteAllText(arquivo, dados.ToString());
        }

        public static string Capturar(Type type, string key, dynamic request)
        {
            string arquivo = Arquivo(type, request);
            // Returns null when the file or key is absent.
            return File.Exists(arquivo) ? (string)JObject.Parse(File.ReadAllText(arquivo))[key] : null;
        }

        private static string Arquivo(Type type, dynamic request)
        {
            // For example, type Foo with cnpj 123 gives Foo_123.json.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, type.Name + "_" + (string)request.data.cnpj + ".json");
        }
    }
}
