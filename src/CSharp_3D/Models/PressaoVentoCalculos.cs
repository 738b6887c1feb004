/*
 * Computes wind speeds, air density and wind pressures from fourteen numeric inputs, and keeps
 * those inputs in one text file of key|value lines. A window fills PressaoVentoInput, Calcular
 * returns a rounded PressaoVentoResultado, and Salvar and Carregar write and read the same keys,
 * so saved inputs reload field for field.
 */
using System;
using System.Globalization;
using System.IO;

namespace JalsaFen
{
    /// <summary>
    /// Entrada dos cálculos de pressão de vento.
    /// </summary>
    public sealed class PressaoVentoInput
    {
        /// <summary>
        /// Every field starts at 0. Carregar leaves any key missing from the file at 0, and Salvar
        /// writes all fields in this order.
        /// </summary>
        public double Kr;
        public double N30;
        public double Kd30;
        public double N2;
        public double Kd2;
        public double A;
        public double B;
        public double Hm;
        public double Tc;
        public double Alt;
        public double TRetMax;
        public double TRetRed;
        public double TMin;
        public double TMedEds;
    }

    public sealed class PressaoVentoResultado
    {
        public double VpMax;
        public double VpRed;
        public double Rho;
        public double QoMax;
        public double QoRed;
        public double QoEstr;
    }

    public static class PressaoVentoService
    {
        /// <summary>
        /// Recomputed on each access, so a change to Globais.CaminhoConfigGlobal applies to the
        /// next load or save.
        /// </summary>
        private static string CaminhoArquivo =>
            Path.Combine(Globais.CaminhoConfigGlobal, "PressaoVento.cal");

        public static PressaoVentoResultado Calcular(PressaoVentoInput e)
        {
            // VELOCIDADE DO VENTO NO TERRENO TIPO: considerado constante por 30 s
            double VpVma = e.B - (Math.Log(-Math.Log(1 - 1 / e.TRetMax)) / e.A);
            // Both speeds use B - ln(-ln(1 - 1/T))/A for return period T. Example: T = 50 gives
            // -ln(0.98) ≈ 0.0202 and ln(0.0202) ≈ -3.90, so the speed is B + 3.90/A. T must exceed
            // 1, because at T = 1 the result is infinite.
            double VpVmi = e.B - (Math.Log(-Math.Log(1 - 1 / e.TRetRed)) / e.A);

            // NA REGIÃO, CORRIGIDA PARA ALTURA:
            double Vp30sVma = VpVma * e.Kr * e.Kd30 * Math.Pow(e.Hm / 10.0, 1.0 / e.N30);
            double Vp30sVmi = VpVmi * e.Kr * e.Kd30 * Math.Pow(e.Hm / 10.0, 1.0 / e.N30);
            // Only the maximum-wind speed gets the 2 s factors Kd2 and N2, and this speed feeds
            // QoEstr.
            double Vp2sEdsVma = VpVma * e.Kr * e.Kd2 * Math.Pow(e.Hm / 10.0, 1.0 / e.N2);

            // MASSA ESPECÍFICA APARENTE DO AR
            double Rho = (1.293 / (1 + 0.00367 * e.Tc)) * ((16000 + 64 * e.Tc - e.Alt) / (16000 + 64 * e.Tc + e.Alt));

            // PRESSÕES DE VENTO:
            double VoVma = 0.5 * Rho * Vp30sVma * Vp30sVma * 0.10197162;
            // Each pressure is 0.5·Rho·V² times the same constant, so doubling a speed quadruples
            // its pressure. Rho above is 1.293 at Tc = 0 and Alt = 0, and it falls as Alt rises.
            double VoVmi = 0.5 * Rho * Vp30sVmi * Vp30sVmi * 0.10197162;
            double VoVmaEdsEst = 0.5 * Rho * Vp2sEdsVma * Vp2sEdsVma * 0.10197162;

            // Every result is rounded here, so callers that format with F2 only pad digits. For
            // example, a Rho of 1.293 is stored as 1.29.
            return new PressaoVentoResultado
            {
                VpMax = Math.Round(VpVma, 2),
                VpRed = Math.Round(VpVmi, 2),
                Rho = Math.Round(Rho, 2),
                QoMax = Math.Round(VoVma, 2),
                QoRed = Math.Round(VoVmi, 2),
                QoEstr = Math.Round(VoVmaEdsEst, 2)
            };
        }

        /// <summary>Carrega do arquivo .cal em formato texto (chave|valor por linha).</summary>
        public static PressaoVentoInput Carregar()
        {
            // A missing file yields null, which the windows treat as nothing to load.
            if (!File.Exists(CaminhoArquivo))
            {
                return null;
            }

            var entrada = new PressaoVentoInput();
            foreach (var linha in File.ReadAllLines(CaminhoArquivo))
            {
                int sep = linha.IndexOf('|');
                if (sep < 0)
                {
                    continue;
                }

                // Text before the first '|' is the key, matched exactly with no trimming. Lines
                // without '|' are skipped, unknown keys are ignored, and a repeated key keeps its
                // last value.
                string chave = linha.Substring(0, sep);
                double valor = ParseDouble(linha.Substring(sep + 1));

                switch (chave)
                {
                    case "Kr": entrada.Kr = valor; break;
                    case "N30": entrada.N30 = valor; break;
                    case "Kd30": entrada.Kd30 = valor; break;
                    case "N2": entrada.N2 = valor; break;
                    case "Kd2": entrada.Kd2 = valor; break;
                    case "A": entrada.A = valor; break;
                    case "B": entrada.B = valor; break;
                    case "Hm": entrada.Hm = valor; break;
                    case "Tc": entrada.Tc = valor; break;
                    case "Alt": entrada.Alt = valor; break;
                    case "TRetMax": entrada.TRetMax = valor; break;
                    case "TRetRed": entrada.TRetRed = valor; break;
                    case "TMin": entrada.TMin = valor; break;
                    case "TMedEds": entrada.TMedEds = valor; break;
                }
            }

            return entrada;
        }

        /// <summary>Salva em formato texto (chave|valor por linha).</summary>
        public static void Salvar(PressaoVentoInput e)
        {
            // Creates the folder if needed before the write, and WriteAllLines then replaces any
            // existing file.
            Directory.CreateDirectory(Globais.CaminhoConfigGlobal);
            string[] linhas =
            {
                $"Kr|{FormatDouble(e.Kr)}",
                $"N30|{FormatDouble(e.N30)}",
                $"Kd30|{FormatDouble(e.Kd30)}",
                $"N2|{FormatDouble(e.N2)}",
                $"Kd2|{FormatDouble(e.Kd2)}",
                $"A|{FormatDouble(e.A)}",
                $"B|{FormatDouble(e.B)}",
                $"Hm|{FormatDouble(e.Hm)}",
                $"Tc|{FormatDouble(e.Tc)}",
                $"Alt|{FormatDouble(e.Alt)}",
                $"TRetMax|{FormatDouble(e.TRetMax)}",
                $"TRetRed|{FormatDouble(e.TRetRed)}",
                $"TMin|{FormatDouble(e.TMin)}",
                $"TMedEds|{FormatDouble(e.TMedEds)}"
            };

            File.WriteAllLines(CaminhoArquivo, linhas);
        }

        private static double ParseDouble(string valor)
        {
            // Unparsable text becomes 0 rather than an error. The invariant culture fixes '.' as
            // the decimal mark whatever the system settings are.
            return double.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out double v)
                ? v
                : 0.0;
        }

        private static string FormatDouble(double valor)
        {
            return valor.ToString(CultureInfo.InvariantCulture);
        }
    }
}
