using static JalsaFen.Tests.CaboDeTeste;

namespace JalsaFen.Tests;

// Dois vãos nivelados de 400 m, topos a 120 m; tração de projeto H = 1000 − w·f(1000). Rompido um vão, a cadeia do
// meio (vão de peso 400 m) gira para o outro.
public class RompimentoServiceTests
{
    /// <summary>
    /// Design horizontal tension: tangential 1000 kgf minus w·f, with w = 0.5 kgf/m over 400 m.
    /// </summary>
    private static readonly double H = 1000 - 0.5 * Flecha(1000, 400);

    /// <summary>
    /// Ground at 100 plus useful height 20 puts every top at 120.
    /// </summary>
    private static TramoLocado Tramo(string criterio) => new()
    {
        Criterio = criterio,
        Estruturas = [.. new[] { 0.0, 400, 800 }.Select((x, i) => new EstruturaLocada { Numero = i + 1, Progressiva = x, CotaTerreno = 100, AlturaUtil = 20 })],
    };

    [Fact]
    public void TracaoCaiEOCaboBaixaSobreOObstaculo()
    {
        using var p = Projeto();

        // Progressive 200 is the middle of the first span; 105 is the obstacle level.
        var r = RompimentoService.Calcular(Tramo("CRI-A"), 200, 105, 1.5, 50, p.Caminho);

        Assert.Equal((0.0, 120.0, 400.0, 120.0), (r.Prog1, r.H1, r.Prog2, r.H2));
        Assert.InRange(r.TracaoRomp, 1, H);
        // No meio do vão nivelado o cabo fica uma flecha (com a tração após o rompimento) abaixo dos topos.
        Assert.Equal(120 - Flecha(r.TracaoRomp, 400), r.CotaCaboObst, 1e-6);
        Assert.Equal(r.CotaCaboObst - 105, r.Distancia, 1e-9);
    }

    [Fact]
    public void SemCriterioOuForaDoTramoNaoHaCalculo()
    {
        using var p = Projeto();
        Assert.Null(RompimentoService.Calcular(Tramo("NAO-HA"), 200, 105, 1.5, 50, p.Caminho));
        // Progressives outside 0–800 return null, as does a tramo without structures.
        Assert.Null(RompimentoService.Calcular(Tramo("CRI-A"), -5, 105, 1.5, 50, p.Caminho));
        Assert.Null(RompimentoService.Calcular(Tramo("CRI-A"), 900, 105, 1.5, 50, p.Caminho));
        Assert.Null(RompimentoService.Calcular(new TramoLocado { Criterio = "CRI-A" }, 200, 105, 1.5, 50, p.Caminho));
    }

    [Fact]
    public void VaosSimetricosDaoAMesmaTracao()
    {
        using var p = Projeto();
        var r1 = RompimentoService.Calcular(Tramo("CRI-A"), 200, 105, 3, 50, p.Caminho);
        // 200 and 600 mirror each other across the middle structure.
        var r2 = RompimentoService.Calcular(Tramo("CRI-A"), 600, 105, 3, 50, p.Caminho);

        Assert.Equal(r1.TracaoRomp, r2.TracaoRomp, 0.01);
    }
}
