/*
 * Persists design criteria as one text file per criterion in the project's "Criterio" folder, one
 * Key=value pair per line. Salvar writes the ten numeric fields and the selected cable name.
 * Carregar reads any subset of those keys back into a new CriterioModel. ListarNomes and Excluir
 * work with file names without the extension, so a name given to Salvar comes back unchanged from
 * ListarNomes.
 */
using System.Globalization;

namespace JalsaFen;

/// <summary>
/// Critérios de projeto (<see cref="CriterioModel"/>) guardados na pasta "Criterio" do projeto,
/// um arquivo chave=valor por critério, como o <see cref="EstruturaService"/> guarda as estruturas.
/// </summary>
public static class CriterioService
{
    private const string Extensao = ".cri";
    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator whatever the regional settings, so a
    /// file written on one machine reads back the same on another.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static string PastaCriterios(string caminhoProjeto)
        => Path.Combine(caminhoProjeto, "Criterio");

    private static string CaminhoArquivo(string caminhoProjeto, string nome)
        => Path.Combine(PastaCriterios(caminhoProjeto), nome + Extensao);

    public static List<string> ListarNomes(string caminhoProjeto)
    {
        string pasta = PastaCriterios(caminhoProjeto);
        // A project with no saved criterion has no folder yet, so an empty list is returned
        // instead of calling GetFiles on a missing directory.
        if (!Directory.Exists(pasta)) return [];
        return Directory.GetFiles(pasta, "*" + Extensao)
            .Select(Path.GetFileNameWithoutExtension)
            .OrderBy(n => n)
            .ToList();
    }

    public static void Salvar(string caminhoProjeto, string nome, CriterioModel c)
    {
        Directory.CreateDirectory(PastaCriterios(caminhoProjeto));
        // The "R" format writes enough digits for the double to parse back to exactly the same
        // value.
        string F(double v) => v.ToString("R", Inv);
        string[] linhas = [
            $"VaoBasico={F(c.VaoBasico)}",
            $"TempInicial={F(c.TempInicial)}",
            $"TempMaxima={F(c.TempMaxima)}",
            $"TempEDS={F(c.TempEDS)}",
            $"TempPlotacao={F(c.TempPlotacao)}",
            $"CargaLimInicial={F(c.CargaLimInicial)}",
            $"CargaMaxAdm={F(c.CargaMaxAdm)}",
            $"TracaoEDS={F(c.TracaoEDS)}",
            $"VentoMax={F(c.VentoMax)}",
            $"VentoRed={F(c.VentoRed)}",
            $"CaboSelecionado={c.CaboSelecionado}"
        ];
        File.WriteAllLines(CaminhoArquivo(caminhoProjeto, nome), linhas);
    }

    public static CriterioModel? Carregar(string caminhoProjeto, string nome)
    {
        if (string.IsNullOrEmpty(nome)) return null;
        string caminho = CaminhoArquivo(caminhoProjeto, nome);
        if (!File.Exists(caminho)) return null;
        var c = new CriterioModel();
        foreach (string linha in File.ReadAllLines(caminho))
        {
            // Only the first '=' splits the line, so a cable name containing '=' keeps the rest of
            // the line; lines without '=' are skipped.
            int sep = linha.IndexOf('=');
            if (sep < 0) continue;
            var key = linha[..sep];
            var val = linha[(sep + 1)..];
            // When parsing fails d is 0, so a non-numeric value under a numeric key loads as 0;
            // CaboSelecionado takes the raw text instead.
            double.TryParse(val, NumberStyles.Float, Inv, out double d);
            // Unknown keys are ignored, and keys missing from the file leave the CriterioModel
            // defaults.
            switch (key)
            {
                case "VaoBasico":       c.VaoBasico       = d; break;
                case "TempInicial":     c.TempInicial     = d; break;
                case "TempMaxima":      c.TempMaxima      = d; break;
                case "TempEDS":         c.TempEDS         = d; break;
                case "TempPlotacao":    c.TempPlotacao    = d; break;
                case "CargaLimInicial": c.CargaLimInicial = d; break;
                case "CargaMaxAdm":     c.CargaMaxAdm     = d; break;
                case "TracaoEDS":       c.TracaoEDS       = d; break;
                case "VentoMax":        c.VentoMax        = d; break;
                case "VentoRed":        c.VentoRed        = d; break;
                case "CaboSelecionado": c.CaboSelecionado = val; break;
            }
        }
        return c;
    }

    public static void Excluir(string caminhoProjeto, string nome)
    {
        string caminho = CaminhoArquivo(caminhoProjeto, nome);
        if (File.Exists(caminho)) File.Delete(caminho);
    }
}
