using System;
using System.Collections.Generic;

namespace JalsaFen
{
    /// <summary>Item de atmosfera solar para exibição em listas de seleção.</summary>
    public class AtmosferaItem
    {
        public AtmosferaSolar Valor { get; set; }
        public string Nome { get; set; } = string.Empty;
        public static List<AtmosferaItem> Todos()
        {
            return new List<AtmosferaItem>
            {
                new() { Valor = AtmosferaSolar.Clara, Nome = "Céu limpo (Clear)" },
                new() { Valor = AtmosferaSolar.Industrial, Nome = "Atmosfera industrial/poluída" }
            };
        }
    }

    /// <summary>Entrada do cálculo da altitude solar e da radiação sobre o condutor.</summary>
    public class DadosLocalizacaoSolar
    {
        /// <summary>Latitude (norte positiva), em graus.</summary>
        public double Latitude { get; set; }
        /// <summary>Dia corrido do ano (1 a 365).</summary>
        public int DiaDoAno { get; set; }
        /// <summary>Hora solar (0 a 24).</summary>
        public double HoraSolar { get; set; }
        /// <summary>Azimute da linha, em graus.</summary>
        public double AzimuteLinha { get; set; }
        /// <summary>Altitude do condutor acima do nível do mar, em metros.</summary>
        public double Elevacao { get; set; }
        public AtmosferaSolar Atmosfera { get; set; }
    }

    /// <summary>Resultado do cálculo dos ângulos solar e incidente e das radiações.</summary>
    public class ResultadoSolar
    {
        /// <summary>Declinação do Sol, em graus.</summary>
        public double Declinacao { get; set; }
        /// <summary>Ângulo horário do Sol, em graus.</summary>
        public double AnguloHorario { get; set; }
        public double AltitudeSolar { get; set; }
        public double AzimuteSolar { get; set; }
        public double AnguloIncidencia { get; set; }
        /// <summary>Radiação solar na superfície do condutor, em W/m².</summary>
        public double RadiacaoSuperficie { get; set; }
        /// <summary>Radiação equivalente, em W/m² (radiação na superfície x seno da incidência).</summary>
        public double RadiacaoEquivalente { get; set; }
    }

    /// <summary>
    /// Cálculo da posição do sol e da radiação por ele incidente.
    /// </summary>
    public static class CalculoSolarService
    {
        /// <summary>
        /// Computes sun position, incidence on the line and radiation; all angles are in degrees.
        /// When the sun is at or below the horizon, only the declination, hour angle and altitude
        /// are filled and the other fields stay 0.
        /// </summary>
        public static ResultadoSolar Calcular(DadosLocalizacaoSolar loc)
        {
            // Declination from the day of the year. For example, day 172 gives sin(449.75°) ≈ 1,
            // so about 23.46°.
            double declinacao = 23.46 * SenoGraus((284.0 + loc.DiaDoAno) * 360.0 / 365.0);
            // The sun moves 15° per hour from solar noon: 10 h gives -30° and 14 h gives +30°.
            double anguloHorario = 15.0 * (loc.HoraSolar - 12.0);

            // Clamped because rounding can push the sum just past ±1, and Asin would then return
            // NaN.
            double seno = Math.Clamp(
                CosGraus(loc.Latitude) * CosGraus(declinacao) * CosGraus(anguloHorario)
                + SenoGraus(loc.Latitude) * SenoGraus(declinacao), -1.0, 1.0);
            double altitudeSolar = ArcSenoGraus(seno);

            var result = new ResultadoSolar
            {
                Declinacao = declinacao,
                AnguloHorario = anguloHorario,
                AltitudeSolar = altitudeSolar
            };

            if (altitudeSolar <= 0)
                return result; // sol abaixo do horizonte, sem radiação

            double tanAzimute = SenoGraus(anguloHorario)
                / (SenoGraus(loc.Latitude) * CosGraus(anguloHorario)
                   - CosGraus(loc.Latitude) * TangenteGraus(declinacao));
            // Atan only returns -90° to 90°. The offset puts the azimuth in the right quadrant,
            // using morning (negative hour angle) versus afternoon and the sign of the tangent.
            double azimuteSolar = (anguloHorario >= -180 && anguloHorario < 0 ? (tanAzimute >= 0 ? 0 : 180) : (tanAzimute >= 0 ? 180 : 360))
                                  + ArcoTangenteGraus(tanAzimute);
            result.AzimuteSolar = azimuteSolar;

            // Clamped for the same reason as the altitude: Acos of a value past ±1 is NaN.
            double cosIncidencia = Math.Clamp(CosGraus(altitudeSolar) * CosGraus(azimuteSolar - loc.AzimuteLinha), -1.0, 1.0);
            double anguloIncidencia = ArcCosGraus(cosIncidencia);
            result.AnguloIncidencia = anguloIncidencia;

            // Ir (radiação bruta na atmosfera), conforme o tipo de atmosfera
            double ir = (int)loc.Atmosfera == 0
                ? Polinomio(altitudeSolar, -42.2391, 63.8044, -1.922, 0.0346921, -0.000361118, 0.00000194318, -0.00000000407608)
                : Polinomio(altitudeSolar, 53.1821, 14.211, 0.66138, -0.031658, 0.00054654, -4.3446E-06, 1.3236E-08);
            // The polynomials can go negative near the horizon (the first gives -42.24 at altitude
            // 0), so radiation is floored at zero.
            ir = Math.Max(ir, 0);

            // Elevation correction. At 1000 m the factor is 1 + 0.1148 - 0.01108 ≈ 1.104.
            double radiacao = (1.0 + 0.0001148 * loc.Elevacao - 1.108E-08 * loc.Elevacao * loc.Elevacao) * ir;
            result.RadiacaoSuperficie = radiacao;

            // Acos returns 0° to 180°, so the sine is already non-negative. The floor only guards
            // against rounding.
            double scincidencia = Math.Max(SenoGraus(anguloIncidencia), 0.0);
            result.RadiacaoEquivalente = radiacao * scincidencia;

            return result;
        }

        // ---- auxiliares em graus ----
        private static double Polinomio(double x, double a, double b, double c, double d, double e, double f, double g)
        {
            return a + b * x + c * x * x + d * Math.Pow(x, 3) + e * Math.Pow(x, 4) + f * Math.Pow(x, 5) + g * Math.Pow(x, 6);
        }

        private static double SenoGraus(double graus) { return Math.Sin(graus * Math.PI / 180.0); }
        private static double CosGraus(double graus) { return Math.Cos(graus * Math.PI / 180.0); }
        private static double TangenteGraus(double graus) { return Math.Tan(graus * Math.PI / 180.0); }
        private static double ArcSenoGraus(double v) { return Math.Asin(v) * 180.0 / Math.PI; }
        private static double ArcCosGraus(double v) { return Math.Acos(v) * 180.0 / Math.PI; }
        private static double ArcoTangenteGraus(double v) { return Math.Atan(v) * 180.0 / Math.PI; }
    }
}
