/*
 * Checks a type string against eight accepted names and passes dataset creation straight to
 * Model.Create.
 */
using System;
using NFeX;
using NFeDataSetX;

namespace QuaraTo.Tecnospeed.DataSets
{
    class Factory
    {
        public static bool Valid(string tipo_nota)
        {
            string[] types = { "normal", "consumidor", "servico", "remessa", "devolucao", "entrada", "complementar", "ajuste" };
            // Matching is exact and case-sensitive, and null gives false.
            if (Array.IndexOf(types, tipo_nota) > -1) return true;
            return false;
        }
        public static spdNFeDataSetX Create(spdNFeX spdNFe, dynamic request)
        {
            return Model.Create(spdNFe, request);
        }
    }
}
