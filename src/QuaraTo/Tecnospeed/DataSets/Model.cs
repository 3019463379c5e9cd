/*
 * Turns the JSON request of an NF-e into a filled spdNFeDataSetX. Header fields come first: CNPJ
 * and tpAmb from the component, then mod, tpNF and finNFe from tipo_nota, then every nfcab
 * property except tipo_nota. After that, each nfitens object gets one IncluirItem followed by its
 * properties. With the spdNFeDataSetX in stubs, SetCampo fills the last included item once one
 * exists, so the header must be complete before the item loop starts.
 */
using Newtonsoft.Json.Linq;
using NFeX;
using NFeDataSetX;

namespace QuaraTo.Tecnospeed.DataSets
{
    class Model
    {
        // Monta a NF-e com os campos de nfcab e um item para cada objeto de nfitens
        public static spdNFeDataSetX Create(spdNFeX spdNFe, dynamic request)
        {
            string tipo_nota = (string)request.data.nfcab.tipo_nota;
            spdNFeDataSetX dataSet = new spdNFeDataSetX();
            dataSet.SetCampo("CNPJ", spdNFe.CNPJ);
            dataSet.SetCampo("tpAmb", ((int)spdNFe.Ambiente).ToString());
            dataSet.SetCampo("mod", tipo_nota == "consumidor" ? "65" : "55");
            dataSet.SetCampo("tpNF", tipo_nota == "entrada" ? "0" : "1");
            // Examples: "consumidor" gives mod 65, tpNF 1, finNFe 1; "entrada" gives 55, 0, 1;
            // "devolucao" gives 55, 1, 4; any other or missing tipo_nota gives 55, 1, 1.
            dataSet.SetCampo("finNFe", tipo_nota == "complementar" ? "2" : tipo_nota == "ajuste" ? "3" : tipo_nota == "devolucao" ? "4" : "1");

            JObject nfcab = request.data.nfcab;
            foreach (JProperty campo in nfcab.Properties())
            {
                if (campo.Name != "tipo_nota") dataSet.SetCampo(campo.Name, (string)campo.Value);
            }

            foreach (JObject item in request.data.nfitens)
            {
                dataSet.IncluirItem();
                foreach (JProperty campo in item.Properties())
                {
                    dataSet.SetCampo(campo.Name, (string)campo.Value);
                }
            }
            return dataSet;
        }
    }
}
