// Stand-in for Tecnospeed's NFeDataSetX COM component (Windows-only, commercial): builds the
// NF-e lote XML from fields, with the 44-digit access key and its check digit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace NFeDataSetX
{
    public class spdNFeDataSetX
    {
        private readonly Dictionary<string, string> campos = new Dictionary<string, string>();
        private readonly List<Dictionary<string, string>> itens = new List<Dictionary<string, string>>();

        public void SetCampo(string nome, string valor)
        {
            (itens.Count > 0 ? itens[itens.Count - 1] : campos)[nome] = valor;
        }

        public void IncluirItem()
        {
            itens.Add(new Dictionary<string, string>());
        }

        public string LoteNFe
        {
            get
            {
                string chave = Numero("cUF", 2) + DateTimeOffset.Parse(campos["dhEmi"]).ToString("yyMM") + Numero("CNPJ", 14)
                    + Numero("mod", 2) + Numero("serie", 3) + Numero("nNF", 9) + (campos.GetValueOrDefault("tpEmis") ?? "1") + Numero("cNF", 8);
                int resto = chave.Reverse().Select((c, i) => (c - '0') * (i % 8 + 2)).Sum() % 11;
                int cDV = resto < 2 ? 0 : 11 - resto;
                var xml = new StringBuilder("<enviNFe versao=\"4.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\"><idLote>1</idLote><indSinc>1</indSinc>");
                xml.Append("<NFe><infNFe Id=\"NFe" + chave + cDV + "\" versao=\"4.00\">" + Campos(campos) + "<cDV>" + cDV + "</cDV>");
                for (int i = 0; i < itens.Count; i++) xml.Append("<det nItem=\"" + (i + 1) + "\">" + Campos(itens[i]) + "</det>");
                return xml.Append("</infNFe></NFe></enviNFe>").ToString();
            }
        }

        private string Numero(string nome, int tamanho)
        {
            return (campos.GetValueOrDefault(nome) ?? "").PadLeft(tamanho, '0');
        }

        private static string Campos(Dictionary<string, string> valores)
        {
            return string.Concat(valores.Select(c => "<" + c.Key + ">" + SecurityElement.Escape(c.Value) + "</" + c.Key + ">"));
        }
    }
}
