/*
 * Persists a set of wind-related numeric parameters as plain "key=value" text lines in a fixed
 * file inside a project folder, and reads them back into a model. Salvar writes every field, and
 * Carregar starts from a fresh model and fills in only the keys it recognises. Both sides format
 * and parse with the invariant culture, so the file reads the same on any machine locale. The
 * private helpers F and D are the only conversion points between doubles and text.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace JalsaFen
{
    public static class ParametrosVentoService
    {
        private const string NomeArquivo = "ParametrosVento.dat";

        public static string CaminhoArquivo(string caminhoProjeto) =>
            Path.Combine(caminhoProjeto, NomeArquivo);

        /// <summary>
        /// Writes fifteen lines, one per field, replacing any existing file; each key must match a
        /// case label in Carregar or that value is lost on reload.
        /// </summary>
        public static void Salvar(string caminhoProjeto, ParametrosVentoModel p)
        {
            string[] linhas =
            [
                $"Kr={F(p.Kr)}",
                $"N={F(p.N)}",
                $"Kd={F(p.Kd)}",
                $"Vb={F(p.Vb)}",
                $"Fe={F(p.Fe)}",
                $"Hm={F(p.Hm)}",
                $"Tc={F(p.Tc)}",
                $"Alt={F(p.Alt)}",
                $"Ks={F(p.Ks)}",
                $"Cxc={F(p.Cxc)}",
                $"Cxi={F(p.Cxi)}",
                $"NumCabosFase={F(p.NumCabosFase)}",
                $"AnguloIncidenciaVento={F(p.AnguloIncidenciaVento)}",
                $"AreaIsolador={F(p.AreaIsolador)}",
                $"NumCircuitos={F(p.NumCircuitos)}",
            ];
            File.WriteAllLines(CaminhoArquivo(caminhoProjeto), linhas, Encoding.UTF8);
        }

        public static ParametrosVentoModel Carregar(string caminhoProjeto)
        {
            var p = new ParametrosVentoModel();
            string caminho = CaminhoArquivo(caminhoProjeto);
            // With no file, the caller gets the model's default values rather than an exception.
            if (!File.Exists(caminho)) return p;

            foreach (string linha in File.ReadAllLines(caminho, Encoding.UTF8))
            {
                // Splits at the first '=' only, so "Vb = 1.5" gives key "Vb" and value "1.5" after
                // trimming.
                int sep = linha.IndexOf('=');
                if (sep < 0) continue;
                string chave = linha[..sep].Trim();
                string valor = linha[(sep + 1)..].Trim();
                // Unknown keys are ignored, absent keys keep the model defaults, and a repeated
                // key ends with its last value.
                switch (chave)
                {
                    case "Kr":                    p.Kr                    = D(valor); break;
                    case "N":                     p.N                     = D(valor); break;
                    case "Kd":                    p.Kd                    = D(valor); break;
                    case "Vb":                    p.Vb                    = D(valor); break;
                    case "Fe":                    p.Fe                    = D(valor); break;
                    case "Hm":                    p.Hm                    = D(valor); break;
                    case "Tc":                    p.Tc                    = D(valor); break;
                    case "Alt":                   p.Alt                   = D(valor); break;
                    case "Ks":                    p.Ks                    = D(valor); break;
                    case "Cxc":                   p.Cxc                   = D(valor); break;
                    case "Cxi":                   p.Cxi                   = D(valor); break;
                    case "NumCabosFase":           p.NumCabosFase           = D(valor); break;
                    case "AnguloIncidenciaVento":  p.AnguloIncidenciaVento  = D(valor); break;
                    case "AreaIsolador":           p.AreaIsolador           = D(valor); break;
                    case "NumCircuitos":           p.NumCircuitos           = D(valor); break;
                }
            }
            return p;
        }

        /// <summary>
        /// Invariant formatting writes "1.5" even where the local decimal separator is a comma.
        /// </summary>
        private static string F(double v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Unparseable text becomes 0, overwriting the default for that field rather than keeping
        /// it.
        /// </summary>
        private static double D(string s) =>
            double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : 0;
    }
}
