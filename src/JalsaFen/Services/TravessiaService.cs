/*
 * Keeps each crossing as a subfolder of the project's Travessias folder, passing profile storage
 * to PerfilService and plotted sections to PlotacaoService. SalvarPerfil creates the folder before
 * writing the profile. CarregarTodas loads every sorted folder name through Carregar and skips
 * folders whose profile does not load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalsaFen;

/// <summary>
/// Travessia = perfil + plotação (TramoLocado).
/// Cada travessia vive em <c>Travessias/&lt;nome&gt;/</c>.
/// </summary>
public static class TravessiaService
{
    private const string PastaTravessias = "Travessias";

    public static string CaminhoTravessia(string caminhoProjeto, string nome)
        => Path.Combine(caminhoProjeto, PastaTravessias, nome);

    public static List<string> ListarNomes(string caminhoProjeto)
    {
        string pasta = Path.Combine(caminhoProjeto, PastaTravessias);
        if (!Directory.Exists(pasta)) return new List<string>();
        // Path.GetFileName keeps only the last path segment, which is the crossing name. Empty
        // results are dropped, and the names are sorted with the default string comparer.
        return Directory.GetDirectories(pasta)
            .Select(Path.GetFileName)
            .Where(n => !string.IsNullOrEmpty(n))
            .Select(n => n!)
            .OrderBy(n => n)
            .ToList();
    }

    public static void SalvarPerfil(string caminhoProjeto, string nome, PerfilData perfil)
    {
        string pasta = CaminhoTravessia(caminhoProjeto, nome);
        // This creates the folder and any missing parents, and does nothing if the folder already
        // exists.
        Directory.CreateDirectory(pasta);
        PerfilService.Salvar(pasta, perfil);
    }

    public static TravessiaData? Carregar(string caminhoProjeto, string nome)
    {
        string pasta = CaminhoTravessia(caminhoProjeto, nome);
        var perfil = PerfilService.Carregar(pasta);
        // A folder without a loadable profile counts as no crossing.
        if (perfil == null) return null;

        var tramos = PlotacaoService.CarregarTodos(pasta);
        // Only the first plotted section is kept. If there is none, Tramo stays null.
        TramoLocado? tramo = tramos.FirstOrDefault();

        return new TravessiaData
        {
            Nome = nome,
            Perfil = perfil,
            Tramo = tramo
        };
    }

    public static List<TravessiaData> CarregarTodas(string? caminhoProjeto)
    {
        var result = new List<TravessiaData>();
        // A null or empty project path returns an empty list before any path is built.
        if (string.IsNullOrEmpty(caminhoProjeto)) return result;

        foreach (var nome in ListarNomes(caminhoProjeto))
        {
            var t = Carregar(caminhoProjeto, nome);
            if (t != null) result.Add(t);
        }
        return result;
    }

    public static void Excluir(string caminhoProjeto, string nome)
    {
        string pasta = CaminhoTravessia(caminhoProjeto, nome);
        // The recursive delete removes the profile and plot files together. A missing folder is
        // left alone.
        if (Directory.Exists(pasta)) Directory.Delete(pasta, recursive: true);
    }
}

/// <summary>
/// Travessia agregada: nome + perfil + tramo plotado (estruturas + esferas PR).
/// </summary>
public class TravessiaData
{
    public string Nome { get; set; } = "";
    public PerfilData? Perfil { get; set; }
    public TramoLocado? Tramo { get; set; }
}
