/*
 * Tests saving and loading a plotted section together with its spheres, criteria and manual
 * tension. It also merges sections that share a structure into per-structure mean span, weight
 * span and forward span, and checks that the merged locacao.dat is not listed as a section. The
 * last test checks weight spans that follow the catenary low point when a criterion file is
 * present.
 */
namespace JalsaFen.Tests;

public class LocacaoTests
{
    /// <summary>
    /// Every structure lies on an east-running line with UtmX = 1000 + progressive, so UtmX also
    /// shows which copy of a structure was kept.
    /// </summary>
    private static EstruturaLocada Est(int n, double prog, double cota) =>
        new() { Numero = n, Tipo = "N1", Progressiva = prog, CotaTerreno = cota, AlturaUtil = 10, UtmX = 1000 + prog, UtmY = 2000 };

    [Fact]
    public void TramoPlotadoVoltaComEstruturasEsferasECriterios()
    {
        using var p = new ProjetoTemporario();
        PlotacaoService.Salvar(p.Caminho, "T1", "CRI-A", [Est(1, 0, 100), Est(2, 250.5, 102)],
            criterioPR1: "CRI-PR", tracaoManual: 850.25,
            esferasPR1: [new EsferaSinalizacao { Progressiva = 120, Peso = 5, Diametro = 0.6 }]);

        var t = PlotacaoService.Carregar(p.Caminho, "T1");

        // Criteria not given on save come back as empty strings, not null.
        Assert.Equal(("T1", "CRI-A", "CRI-PR", ""), (t.NomeTramo, t.Criterio, t.CriterioPR1, t.CriterioPR2));
        Assert.Equal(850.25, t.TracaoManualOverride);
        // Only the main manual tension was saved, so the first ground-wire override stays null.
        Assert.Null(t.TracaoManualOverridePR1);
        Assert.Equal(new[] { 0, 250.5 }, t.Estruturas.Select(e => e.Progressiva));
        Assert.Equal(1250.5, t.Estruturas[1].UtmX);
        Assert.Equal(120, Assert.Single(t.EsferasPR1).Progressiva);
        Assert.Empty(t.EsferasPR2);
        Assert.Equal(new[] { "T1" }, PlotacaoService.ListarNomes(p.Caminho));
        // Loading an unknown section name returns null instead of throwing.
        Assert.Null(PlotacaoService.Carregar(p.Caminho, "T2"));
    }

    [Fact]
    public void TramosMescladosDaoVaoMedioEGravanteSemCriterio()
    {
        using var p = new ProjetoTemporario();
        // A estrutura 2 aparece nos dois tramos (±0,5 m) e conta uma vez só.
        var t1 = new TramoLocado { NomeTramo = "T1", Estruturas = [Est(1, 0, 100), Est(2, 200, 100)] };
        var t2 = new TramoLocado { NomeTramo = "T2", Estruturas = [Est(2, 200.3, 100), Est(3, 500, 100)] };

        var loc = LocacaoService.Mesclar([t1, t2], p.Caminho);

        Assert.Equal(new[] { 1, 2, 3 }, loc.Select(e => e.Estrutura.Numero));
        // VM is half the sum of the two adjacent spans: 200/2 = 100, (200 + 300)/2 = 250 and 300/2
        // = 150. Vao is the span ahead of each structure, so it is 0 at the last one.
        Assert.Equal(new[] { 100.0, 250, 150 }, loc.Select(e => e.VM));
        // Sem critério o peso fica no meio do vão: VG = VM.
        Assert.Equal(new[] { 100.0, 250, 150 }, loc.Select(e => e.VG));
        Assert.Equal(new[] { 200.0, 300, 0 }, loc.Select(e => e.Vao));

        LocacaoService.Salvar(p.Caminho, loc);
        var lida = LocacaoService.Carregar(p.Caminho, [t1, t2]);
        // After Salvar and Carregar, the values for structure 2 come back unchanged.
        Assert.Equal(new[] { 250.0, 250 }, new[] { lida[1].VM, lida[1].VG });
        // Structure 3 is matched back to section T2 and keeps UtmX = 1000 + 500.
        Assert.Equal(("T2", 1500.0), (lida[2].NomeTramo, lida[2].Estrutura.UtmX));
    }

    [Fact]
    public void LocacaoDatNaPastaDosTramosNaoVoltaComoTramo()
    {
        using var p = new ProjetoTemporario();
        PlotacaoService.Salvar(p.Caminho, "A1", "", [Est(1, 0, 100), Est(2, 200, 100)]);
        PlotacaoService.Salvar(p.Caminho, "B2", "", [Est(2, 200, 100), Est(3, 500, 100)]);
        // Two sections sharing structure 2 are saved, and their merged placement is then written
        // into the same Tramos folder.
        LocacaoService.Salvar(p.Caminho, LocacaoService.Mesclar(PlotacaoService.CarregarTodos(p.Caminho), p.Caminho));

        Assert.True(File.Exists(Path.Combine(p.Caminho, "Tramos", "locacao.dat")));
        // CarregarTodos must skip locacao.dat and return only the two saved sections.
        Assert.Equal(new[] { "A1", "B2" }, PlotacaoService.CarregarTodos(p.Caminho).Select(t => t.NomeTramo));
    }

    [Fact]
    public void VaoGravanteSegueOPontoBaixoDaCatenariaDoCriterio()
    {
        using var p = new ProjetoTemporario();
        CaboCatalogo.Salvar([ProjetoTemporario.Cabo]);
        CriterioService.Salvar(p.Caminho, "CRI-A", ProjetoTemporario.Criterio);
        var t = new TramoLocado { NomeTramo = "T1", Criterio = "CRI-A", Estruturas = [Est(1, 0, 100), Est(2, 300, 130), Est(3, 600, 100)] };

        var loc = LocacaoService.Mesclar([t], p.Caminho);

        // Ponto baixo do vão com desnível dh: XK = P1 + d/2 − c·asinh(dh / (2c·sinh(d/2c))), c = H/w.
        double c = CalculoTracao.Calcular(ProjetoTemporario.Criterio, ProjetoTemporario.Cabo).HFinal / 0.5;
        // The first span rises 30 m (100 → 130), so its low point moves from the midpoint 150
        // toward structure 1. The second span falls 30 m and mirrors it around 450.
        double xk1 = 150 - c * Math.Asinh(30 / (2 * c * Math.Sinh(300 / (2 * c))));
        double xk2 = 450 - c * Math.Asinh(-30 / (2 * c * Math.Sinh(300 / (2 * c))));
        // Each VG is the distance between the low points on either side of the structure, with the
        // line ends at 0 and 600 taking their place at the first and last structures.
        Assert.Equal(new[] { xk1, xk2 - xk1, 600 - xk2 }, loc.Select(e => e.VG), new ToleranciaDouble(1e-6));
        // Structure 2 stands 30 m higher, so it carries cable from beyond both span midpoints.
        Assert.True(loc[1].VG > loc[1].VM);   // a estrutura alta carrega mais que o vão médio
    }
}

/// <summary>
/// Compares doubles within an absolute tolerance. GetHashCode returns a constant, so every value
/// shares one bucket and only Equals decides.
/// </summary>
internal sealed class ToleranciaDouble(double tol) : IEqualityComparer<double>
{
    public bool Equals(double a, double b) => Math.Abs(a - b) <= tol;
    public int GetHashCode(double v) => 0;
}
