/*
 * Keeps a colour table for obstacle codes in a pipe-separated text file and answers colour and
 * distance lookups from it. Carregar reads the project's copy when a project folder is given and
 * that file exists, otherwise the global copy. Salvar and SincronizarCodigos write to the project
 * file whenever a folder is given, so after one write the project file takes over from the global
 * one. SincronizarCodigos appends a palette colour for each code the table lacks, and the Resolver
 * methods fall back to fixed defaults when a code is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace JalsaFen
{
    public static class CoresObstaculosService
    {
        private const string NomeArquivo = "CoresObstaculos.txt";

        private static string CaminhoGlobal =>
            Path.Combine(Globais.CaminhoConfigGlobal, NomeArquivo);

        private static string CaminhoProjeto(string caminhoProjeto) =>
            Path.Combine(caminhoProjeto, NomeArquivo);

        public static List<CorObstaculo> Carregar(string caminhoProjeto)
        {
            var caminho = !string.IsNullOrEmpty(caminhoProjeto) &&
                          File.Exists(CaminhoProjeto(caminhoProjeto))
                ? CaminhoProjeto(caminhoProjeto)
                : CaminhoGlobal;

            return CarregarDe(caminho);
        }

        /// <summary>
        /// Skips lines starting with "#", blank lines, lines with fewer than two fields, and lines
        /// whose first field is not an integer. A missing third field becomes "0" and a missing
        /// fourth "10", so "5|#FF0000" gives code 5 with distances "0" and "10". Colours and
        /// distances are kept as unchecked text, and repeated codes are all kept.
        /// </summary>
        private static List<CorObstaculo> CarregarDe(string caminhoArquivo)
        {
            if (!File.Exists(caminhoArquivo)) return new List<CorObstaculo>();

            var lista = new List<CorObstaculo>();
            foreach (var linha in File.ReadLines(caminhoArquivo))
            {
                if (linha.StartsWith("#") || string.IsNullOrWhiteSpace(linha)) continue;
                var partes = linha.Split('|');
                if (partes.Length >= 2 && int.TryParse(partes[0].Trim(), out int codigo))
                {
                    string distObs = partes.Length >= 3 ? partes[2].Trim() : "0";
                    string distEst = partes.Length >= 4 ? partes[3].Trim() : "10";
                    lista.Add(new CorObstaculo
                    {
                        Codigo = codigo,
                        CorHex = partes[1].Trim(),
                        DistanciaObstaculo = distObs,
                        DistanciaEstrutura = distEst
                    });
                }
            }
            return lista;
        }

        public static void Salvar(IEnumerable<CorObstaculo> lista, string caminhoProjeto)
        {
            var caminho = string.IsNullOrEmpty(caminhoProjeto) ? CaminhoGlobal : CaminhoProjeto(caminhoProjeto);
            SalvarInterno(lista, caminho);
        }

        private static void SalvarInterno(IEnumerable<CorObstaculo> lista, string caminhoArquivo)
        {
            // Creating the folder first means a folder that does not exist yet cannot make the
            // write fail. The header starts with "#", so CarregarDe skips it on the next load.
            Directory.CreateDirectory(Path.GetDirectoryName(caminhoArquivo)!);
            var linhas = new List<string>
            {
                "# Cores de obstáculos — formato: codigo|#RRGGBB|distancia_cabo_m|distancia_estrutura_m"
            };
            linhas.AddRange(lista.Select(c => $"{c.Codigo}|{c.CorHex}|{c.DistanciaObstaculo}|{c.DistanciaEstrutura}"));
            File.WriteAllLines(caminhoArquivo, linhas);
        }

        /// <summary>
        /// Twelve colours, shared by new entries in SincronizarCodigos and the fallback in
        /// ResolverCor.
        /// </summary>
        private static readonly string[] PaletaAuto =
        {
            "#00E040", "#FFFF00", "#00FFFF", "#FFA500",
            "#FF4040", "#C040FF", "#FF80C0", "#40FF80",
            "#FF8000", "#FF00FF", "#80FFFF", "#FF6060"
        };

        public static void SincronizarCodigos(IEnumerable<int> codigos, string caminhoProjeto)
        {
            var tabela = Carregar(caminhoProjeto);
            var existentes = new HashSet<int>(tabela.Select(c => c.Codigo));
            bool alterou = false;
            // Codes are deduplicated and sorted, and each new one takes the palette slot after the
            // current row count. With 3 rows and new codes 7 and 2, code 2 gets index 3 and code 7
            // gets index 4, and both keep CorObstaculo's default distances "0" and "10".
            foreach (var codigo in codigos.Distinct().OrderBy(c => c))
            {
                if (!existentes.Contains(codigo))
                {
                    int idx = tabela.Count % PaletaAuto.Length;
                    tabela.Add(new CorObstaculo { Codigo = codigo, CorHex = PaletaAuto[idx] });
                    existentes.Add(codigo);
                    alterou = true;
                }
            }
            // The file is written only when a code was added. It goes to the project path whenever
            // one is given, even if the table was read from the global file.
            if (alterou)
                SalvarInterno(tabela, string.IsNullOrEmpty(caminhoProjeto) ? CaminhoGlobal : CaminhoProjeto(caminhoProjeto));
        }

        public static Color ResolverCor(int codigo, List<CorObstaculo> tabela)
        {
            // When codes repeat, the first row wins. An unknown code or an unparseable colour
            // falls back to the palette by code, so code 14 gives index 2.
            var entrada = tabela.FirstOrDefault(c => c.Codigo == codigo);
            if (entrada != null && TentarParseHex(entrada.CorHex, out Color c))
                return c;
            int idx = Math.Abs(codigo) % PaletaAuto.Length;
            TentarParseHex(PaletaAuto[idx], out Color fallback);
            return fallback;
        }

        public static double ResolverDistancia(int codigo, List<CorObstaculo> tabela)
        {
            var entrada = tabela.FirstOrDefault(c => c.Codigo == codigo);
            if (entrada != null &&
                LimitesEstruturaService.TryParseNum(entrada.DistanciaObstaculo, out double dist))
                return dist;
            // Returns 0 when the code is missing or its text does not parse, matching the loader's
            // default for the third field.
            return 0.0;
        }

        public static double ResolverDistanciaEstrutura(int codigo, List<CorObstaculo> tabela)
        {
            var entrada = tabela.FirstOrDefault(c => c.Codigo == codigo);
            if (entrada != null &&
                LimitesEstruturaService.TryParseNum(entrada.DistanciaEstrutura, out double dist))
                return dist;
            // Returns 10 on the same failures, matching the loader's default for the fourth field.
            return 10.0;
        }

        public static bool TentarParseHex(string hex, out Color cor)
        {
            // Any exception during conversion is caught and gives White and false. ColorConverter
            // also accepts colour names besides #RRGGBB text.
            try
            {
                cor = (Color)ColorConverter.ConvertFromString(hex);
                return true;
            }
            catch
            {
                cor = Colors.White;
                return false;
            }
        }
    }

    public class CorObstaculo : System.ComponentModel.INotifyPropertyChanged
    {
        private int _codigo;
        public int Codigo
        {
            get => _codigo;
            // Every set raises PropertyChanged, even when the value does not change.
            set { _codigo = value; OnPropertyChanged(nameof(Codigo)); }
        }

        private string _corHex = "#FFFF00";
        public string CorHex
        {
            get => _corHex;
            set { _corHex = value; OnPropertyChanged(nameof(CorHex)); }
        }

        private string _distanciaObstaculo = "0";
        public string DistanciaObstaculo
        {
            get => _distanciaObstaculo;
            set { _distanciaObstaculo = value; OnPropertyChanged(nameof(DistanciaObstaculo)); }
        }

        private string _distanciaEstrutura = "10";
        public string DistanciaEstrutura
        {
            get => _distanciaEstrutura;
            set { _distanciaEstrutura = value; OnPropertyChanged(nameof(DistanciaEstrutura)); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string nome) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nome));
    }
}
