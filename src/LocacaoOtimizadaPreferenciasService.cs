/*
 * Saves and restores one project's Locação Otimizada form values as a UTF-8 text file inside the
 * project folder, one "Key=value" line per field. Salvar always writes the same ten keys in a
 * fixed order and replaces the whole file. Carregar starts from an all-empty model and fills in
 * only the keys it recognises, so a missing file, a missing key or an extra line leaves the
 * defaults in place. The candidate list is stored on a single line with its names joined by '|'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace JalsaFen
{
    /// <summary>
    /// Modelo plano das preferências da Locação Otimizada por projeto (.dat).
    /// </summary>
    public class LocacaoOtimizadaPreferenciasModel
    {
        public string Criterio { get; set; } = "";
        public string NomeTramo { get; set; } = "";
        public string MaiorVao { get; set; } = "";
        public string MenorVao { get; set; } = "";
        public string VaoBasicoEstimado { get; set; } = "";
        public string DistCaboSolo { get; set; } = "";

        // Estrutura inicial
        public string EstruturaInicial { get; set; } = "";
        public string NumeroInicial { get; set; } = "";

        // Estrutura final
        public string EstruturaFinal { get; set; } = "";

        // Estruturas candidatas para torres intermediárias
        public List<string> Candidatas { get; set; } = new List<string>();
    }

    public static class LocacaoOtimizadaPreferenciasService
    {
        /// <summary>
        /// One fixed file name, so each project folder holds at most one preferences file.
        /// </summary>
        private const string NomeArquivo = "LocacaoOtimizadaPreferencias.dat";

        public static string CaminhoArquivo(string caminhoProjeto) =>
            Path.Combine(caminhoProjeto, NomeArquivo);

        public static void Salvar(string caminhoProjeto, LocacaoOtimizadaPreferenciasModel p)
        {
            // Values are written as they are; candidate names must not contain '|', because
            // Carregar splits that line on it.
            var linhas = new[]
            {
                "Criterio=" + p.Criterio,
                "NomeTramo=" + p.NomeTramo,
                "MaiorVao=" + p.MaiorVao,
                "MenorVao=" + p.MenorVao,
                "VaoBasicoEstimado=" + p.VaoBasicoEstimado,
                "DistCaboSolo=" + p.DistCaboSolo,
                "EstruturaInicial=" + p.EstruturaInicial,
                "NumeroInicial=" + p.NumeroInicial,
                "EstruturaFinal=" + p.EstruturaFinal,
                "Candidatas=" + string.Join("|", p.Candidatas)
            };

            // WriteAllLines overwrites any earlier file completely.
            File.WriteAllLines(CaminhoArquivo(caminhoProjeto), linhas, Encoding.UTF8);
        }

        public static LocacaoOtimizadaPreferenciasModel Carregar(string caminhoProjeto)
        {
            var p = new LocacaoOtimizadaPreferenciasModel();
            var caminho = CaminhoArquivo(caminhoProjeto);
            // With no file yet, every field stays "" and Candidatas stays an empty list.
            if (!File.Exists(caminho)) return p;

            var linhas = File.ReadAllLines(caminho, Encoding.UTF8);
            foreach (var linha in linhas)
            {
                // Only the first '=' separates key from value, so "NomeTramo=A=B" loads the name
                // "A=B".
                var idx = linha.IndexOf('=');
                // Lines without '=' are skipped instead of failing the load.
                if (idx < 0) continue;
                var chave = linha.Substring(0, idx).Trim();
                // Trimming means any leading or trailing spaces in a saved value are lost on
                // reload.
                var valor = linha.Substring(idx + 1).Trim();
                // Unknown keys match no case and are ignored; if a key appears twice, the later
                // line wins.
                switch (chave)
                {
                    case "Criterio": p.Criterio = valor; break;
                    case "NomeTramo": p.NomeTramo = valor; break;
                    case "MaiorVao": p.MaiorVao = valor; break;
                    case "MenorVao": p.MenorVao = valor; break;
                    case "VaoBasicoEstimado": p.VaoBasicoEstimado = valor; break;
                    case "DistCaboSolo": p.DistCaboSolo = valor; break;
                    case "EstruturaInicial": p.EstruturaInicial = valor; break;
                    case "NumeroInicial": p.NumeroInicial = valor; break;
                    case "EstruturaFinal": p.EstruturaFinal = valor; break;
                    case "Candidatas":
                        // An empty value is special-cased because "".Split('|') would give one
                        // empty name rather than an empty list.
                        p.Candidatas = valor.Length == 0
                            ? new List<string>()
                            : valor.Split('|').ToList();
                        break;
                }
            }
            return p;
        }
    }
}
