/*
 * Loads and saves the cable catalogue as a pipe-separated text file, BDCabos.txt in the global
 * config folder, one CaboModel per line. Carregar reads fields in the order Salvar writes them:
 * the name, nine numbers in invariant culture, then the material name. A missing file gives an
 * empty list.
 */
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace JalsaFen
{
    public static class CaboCatalogo
    {
        /// <summary>
        /// Computed again on every access, so a change to Globais.CaminhoConfigGlobal takes effect
        /// on the next load or save.
        /// </summary>
        private static string CaminhoArquivo =>
            Path.Combine(Globais.CaminhoConfigGlobal, "BDCabos.txt");

        public static List<CaboModel> Carregar()
        {
            var lista = new List<CaboModel>();
            if (!File.Exists(CaminhoArquivo)) return lista;

            foreach (var linha in File.ReadAllLines(CaminhoArquivo))
            {
                // Blank lines and lines with fewer than 10 fields are skipped without notice; the
                // eleventh field is optional.
                if (string.IsNullOrWhiteSpace(linha)) continue;
                var partes = linha.Split('|');
                if (partes.Length < 10) continue;

                // A line with exactly ten fields gets Aluminio as material; fields after the
                // eleventh are ignored.
                lista.Add(new CaboModel
                {
                    Nome          = partes[0],
                    Area          = ParseDouble(partes[1]),
                    Diametro      = ParseDouble(partes[2]),
                    Peso          = ParseDouble(partes[3]),
                    Ruptura       = ParseDouble(partes[4]),
                    ModElastInicial = ParseDouble(partes[5]),
                    ModElastFinal   = ParseDouble(partes[6]),
                    CoefDilInicial  = ParseDouble(partes[7]),
                    CoefDilFinal    = ParseDouble(partes[8]),
                    Creep           = ParseDouble(partes[9]),
                    Material        = partes.Length > 10 ? ParseMaterial(partes[10]) : MaterialCondutorEletrico.Aluminio,
                });
            }

            return lista;
        }

        public static void Salvar(List<CaboModel> cabos)
        {
            // Creates the folder when needed and overwrites the whole file with the given list, so
            // an empty list leaves an empty file.
            Directory.CreateDirectory(Globais.CaminhoConfigGlobal);
            var linhas = cabos.Select(c => string.Join("|",
                c.Nome,
                FormatDouble(c.Area),
                FormatDouble(c.Diametro),
                FormatDouble(c.Peso),
                FormatDouble(c.Ruptura),
                FormatDouble(c.ModElastInicial),
                FormatDouble(c.ModElastFinal),
                FormatDouble(c.CoefDilInicial),
                FormatDouble(c.CoefDilFinal),
                FormatDouble(c.Creep),
                c.Material.ToString()));
            File.WriteAllLines(CaminhoArquivo, linhas);
        }

        /// <summary>
        /// A value that does not parse becomes 0 instead of failing the load; an empty field, for
        /// example, yields 0.
        /// </summary>
        private static double ParseDouble(string valor) =>
            double.TryParse(valor, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;

        /// <summary>
        /// The default TryParse is case-sensitive and matches the names Salvar writes; an unknown
        /// name falls back to Aluminio.
        /// </summary>
        private static MaterialCondutorEletrico ParseMaterial(string valor) =>
            System.Enum.TryParse<MaterialCondutorEletrico>(valor, out var v) ? v : MaterialCondutorEletrico.Aluminio;

        /// <summary>
        /// Invariant culture keeps the dot as decimal separator, so ParseDouble reads the value
        /// back whatever the system locale.
        /// </summary>
        private static string FormatDouble(double valor) =>
            valor.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One catalogue row; Carregar and Salvar map its properties to fields in declaration order.
    /// </summary>
    public class CaboModel
    {
        public string Nome             { get; set; } = string.Empty;
        public double Area             { get; set; }
        public double Diametro         { get; set; }
        public double Peso             { get; set; }
        public double Ruptura          { get; set; }
        public double ModElastInicial  { get; set; }
        public double ModElastFinal    { get; set; }
        public double CoefDilInicial   { get; set; }
        public double CoefDilFinal     { get; set; }
        public double Creep            { get; set; }
        public MaterialCondutorEletrico Material { get; set; }
    }
}
