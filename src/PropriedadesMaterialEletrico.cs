/*
 * Supplies electrical constants and display names for conductor materials, plus a list of
 * value–name pairs built from those names for selection lists.
 */
using System.Collections.Generic;

namespace JalsaFen
{
    /// <summary>
    /// Any material not matched falls back to the aluminium values. With ρ in Ω·mm²/m, 1000 m of a
    /// 100 mm² aluminium conductor has 0.028264 × 1000 / 100 ≈ 0.283 Ω at 20 °C.
    /// </summary>
    public static class PropriedadesMaterialEletrico
    {
        /// <summary>Resistividade a 20 °C em Ω·mm²/m.</summary>
        public static double Resistividade20(MaterialCondutorEletrico material) => material switch
        {
            MaterialCondutorEletrico.Aluminio => 0.028264,
            MaterialCondutorEletrico.LigaAluminio => 0.03284,
            MaterialCondutorEletrico.Cobre => 0.017241,
            _ => 0.028264,
        };

        /// <summary>Coeficiente de temperatura α20 (1/°C).</summary>
        public static double CoeficienteTemperatura(MaterialCondutorEletrico material) => material switch
        {
            MaterialCondutorEletrico.Aluminio => 0.00403,
            MaterialCondutorEletrico.LigaAluminio => 0.0036,
            MaterialCondutorEletrico.Cobre => 0.00393,
            _ => 0.00403,
        };

        /// <summary>
        /// Unmatched values show the enum member name.
        /// </summary>
        public static string NomeExibicao(MaterialCondutorEletrico material) => material switch
        {
            MaterialCondutorEletrico.Aluminio => "Alumínio (CA / ACSR)",
            MaterialCondutorEletrico.LigaAluminio => "Liga de Alumínio (CAL / AAAC)",
            MaterialCondutorEletrico.Cobre => "Cobre",
            _ => material.ToString()
        };
    }

    /// <summary>
    /// Pairs a material with its display text so a list can show the name and return the value.
    /// </summary>
    public class MaterialCondutorItem
    {
        public MaterialCondutorEletrico Valor { get; set; }
        public string Nome { get; set; } = string.Empty;

        /// <summary>
        /// Returns a new list on each call, with the three materials in a fixed order and their
        /// names taken from NomeExibicao.
        /// </summary>
        public static List<MaterialCondutorItem> Todos() => new()
        {
            new MaterialCondutorItem { Valor = MaterialCondutorEletrico.Aluminio,     Nome = PropriedadesMaterialEletrico.NomeExibicao(MaterialCondutorEletrico.Aluminio) },
            new MaterialCondutorItem { Valor = MaterialCondutorEletrico.LigaAluminio, Nome = PropriedadesMaterialEletrico.NomeExibicao(MaterialCondutorEletrico.LigaAluminio) },
            new MaterialCondutorItem { Valor = MaterialCondutorEletrico.Cobre,        Nome = PropriedadesMaterialEletrico.NomeExibicao(MaterialCondutorEletrico.Cobre) },
        };
    }

}
