using System.Globalization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalsaFen.Tests;

/// <summary>
/// Pasta de projeto sob um diretório temporário. O catálogo de cabos fica em
/// Globais.CaminhoConfigGlobal, um caminho do Windows que aqui é relativo ao diretório atual,
/// por isso o diretório atual passa a ser a pasta temporária enquanto o teste roda.
/// </summary>
public sealed class ProjetoTemporario : IDisposable
{
    /// <summary>
    /// Captured before the constructor changes the current directory, so Dispose can put it back.
    /// </summary>
    private readonly string _dirAnterior = Environment.CurrentDirectory;
    public string Raiz { get; } = Directory.CreateTempSubdirectory("jalsafen").FullName;
    public string Caminho => Path.Combine(Raiz, "PROJ1");

    public ProjetoTemporario()
    {
        // pt-BR makes comma the decimal separator, so "1500,50" reads as 1500.5 and "0.0" formats
        // with a comma. This culture is not restored in Dispose.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pt-BR");
        Directory.CreateDirectory(Caminho);
        Environment.CurrentDirectory = Raiz;
        // Globais is shared static state, which is why test parallelization is disabled for the
        // assembly.
        Globais.NomeProjetoAtivo = "PROJ1";
        Globais.CaminhoProjetoAtivo = Caminho;
    }

    /// <summary>Cabo de alumínio de teste: 0,5 kgf/m, 20 mm, ruptura 5000 kgf.</summary>
    public static CaboModel Cabo => new()
    {
        Nome = "CABO-T", Area = 200, Diametro = 0.02, Peso = 0.5, Ruptura = 5000,
        ModElastInicial = 7000, ModElastFinal = 7000, CoefDilInicial = 2.0e-5, CoefDilFinal = 2.0e-5, Creep = 0,
    };

    /// <summary>Critério em que o EDS governa (cargas admissíveis folgadas), plotado na temperatura do EDS.</summary>
    public static CriterioModel Criterio => new()
    {
        VaoBasico = 300, TempInicial = 10, TempMaxima = 50, TempEDS = 20, TempPlotacao = 20,
        CargaLimInicial = 4000, CargaMaxAdm = 4000, TracaoEDS = 1000, VentoMax = 0, VentoRed = 0,
        CaboSelecionado = "CABO-T",
    };

    public void Dispose()
    {
        Environment.CurrentDirectory = _dirAnterior;
        // A folder still in use is left behind rather than failing the test.
        try { Directory.Delete(Raiz, true); } catch (IOException) { }
    }
}
