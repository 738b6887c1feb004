/*
 * Saves and loads the advanced automatic placement preferences as a UTF-8 text file of key=value
 * lines in the project folder. Salvar writes each field on its own line, with the two candidate
 * lists joined by '|'. Carregar reads the lines back into a new model, keeping every value as a
 * string and splitting the lists again on '|'.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace JalsaFen
{
    public static class LocacaoAutomaticaAvancadaPreferenciasService
    {
        /// <summary>
        /// The fixed file name gives each project folder a single preferences file.
        /// </summary>
        private const string NomeArquivo = "LocacaoAutomaticaAvancadaPreferencias.dat";
        public static string CaminhoArquivo(string caminhoProjeto) =>
            Path.Combine(caminhoProjeto, NomeArquivo);

        public static void Salvar(string caminhoProjeto, LocacaoAutomaticaAvancadaPreferenciasModel p)
        {
            var linhas = new[]
            {
                "Criterio=" + p.Criterio,
                "NomeTramo=" + p.NomeTramo,
                "VaoBasicoEstimado=" + p.VaoBasicoEstimado,
                "DistCaboSolo=" + p.DistCaboSolo,
                "PassoBusca=" + p.PassoBusca,
                "EstruturaInicial=" + p.EstruturaInicial,
                "NumeroInicial=" + p.NumeroInicial,
                "EstruturaFinal=" + p.EstruturaFinal,
                "CandidatasSuspensao=" + string.Join("|", p.CandidatasSuspensao),
                "CandidatasAncoragem=" + string.Join("|", p.CandidatasAncoragem)
            };
            // WriteAllLines replaces any existing file, so earlier content is overwritten.
            File.WriteAllLines(CaminhoArquivo(caminhoProjeto), linhas, Encoding.UTF8);
        }

        public static LocacaoAutomaticaAvancadaPreferenciasModel Carregar(string caminhoProjeto)
        {
            var p = new LocacaoAutomaticaAvancadaPreferenciasModel();
            var caminho = CaminhoArquivo(caminhoProjeto);
            // Without a file, the model's default values are returned unchanged.
            if (!File.Exists(caminho)) return p;

            foreach (var linha in File.ReadAllLines(caminho, Encoding.UTF8))
            {
                // Only the first '=' splits the line, so "NomeTramo=A=B" yields key NomeTramo and
                // value "A=B"; lines with no '=' are skipped.
                var idx = linha.IndexOf('=');
                if (idx < 0) continue;
                var chave = linha[..idx].Trim();
                var valor = linha[(idx + 1)..].Trim();
                // Unknown keys match no case and are ignored, and when a key repeats, its last
                // line wins.
                switch (chave)
                {
                    case "Criterio": p.Criterio = valor; break;
                    case "NomeTramo": p.NomeTramo = valor; break;
                    case "VaoBasicoEstimado": p.VaoBasicoEstimado = valor; break;
                    case "DistCaboSolo": p.DistCaboSolo = valor; break;
                    case "PassoBusca": p.PassoBusca = valor; break;
                    case "EstruturaInicial": p.EstruturaInicial = valor; break;
                    case "NumeroInicial": p.NumeroInicial = valor; break;
                    case "EstruturaFinal": p.EstruturaFinal = valor; break;
                    case "CandidatasSuspensao":
                        // An empty value gives an empty list, since splitting "" would give one
                        // empty entry; "E1|E2" gives ["E1","E2"].
                        p.CandidatasSuspensao = valor.Length == 0 ? [] : valor.Split('|').ToList();
                        break;
                    case "CandidatasAncoragem":
                        p.CandidatasAncoragem = valor.Length == 0 ? [] : valor.Split('|').ToList();
                        break;
                }
            }
            return p;
        }
    }
}
