/*
 * Gives each cable construction type a display name and builds a list of value and name pairs for
 * binding.
 */
using System.Collections.Generic;

namespace JalsaFen
{
    public static class TipoConstrutivoInfo
    {
        /// <summary>
        /// Any other enum value falls back to its ToString text.
        /// </summary>
        public static string NomeExibicao(TipoConstrutivoCabo tipo) => tipo switch
        {
            TipoConstrutivoCabo.CA_AAC  => "CA / AAC — 100% alumínio, sem alma de aço",
            TipoConstrutivoCabo.CAL_AAAC => "CAL / AAAC — liga de alumínio 6201, sem alma de aço",
            TipoConstrutivoCabo.CAA_ACSR => "CAA / ACSR — alumínio com alma de aço",
            _ => tipo.ToString()
        };
    }

    public class TipoConstrutivoItem
    {
        public TipoConstrutivoCabo Valor { get; set; }
        public string Nome { get; set; } = string.Empty;

        /// <summary>
        /// Builds a new list on each call, in fixed order, holding only the three named types.
        /// </summary>
        public static List<TipoConstrutivoItem> Todos() => new List<TipoConstrutivoItem>
        {
            new TipoConstrutivoItem { Valor = TipoConstrutivoCabo.CA_AAC, Nome = TipoConstrutivoInfo.NomeExibicao(TipoConstrutivoCabo.CA_AAC) },
            new TipoConstrutivoItem { Valor = TipoConstrutivoCabo.CAL_AAAC, Nome = TipoConstrutivoInfo.NomeExibicao(TipoConstrutivoCabo.CAL_AAAC) },
            new TipoConstrutivoItem { Valor = TipoConstrutivoCabo.CAA_ACSR, Nome = TipoConstrutivoInfo.NomeExibicao(TipoConstrutivoCabo.CAA_ACSR) }
        };
    }
}
