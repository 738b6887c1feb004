/*
 * Tests CriterioService saving, loading, listing and deleting named criteria in a project folder.
 * It also tests CalculoTracao choosing the governing condition for ProjetoTemporario's cable. With
 * default values EDS governs. With strong wind and a lower maximum admissible load, Cri 3 and that
 * load become the reference tension.
 */
namespace JalsaFen.Tests;

public class CriterioTracaoTests
{
    // Flecha da catenária: f = H/w · (cosh(w·V / 2H) − 1)
    private static double Flecha(double h, double w, double v) => h / w * (Math.Cosh(w * v / (2 * h)) - 1);

    [Fact]
    public void CriterioSalvoECarregadoDaATracaoDeProjetoComEdsGovernando()
    {
        using var p = new ProjetoTemporario();
        CriterioService.Salvar(p.Caminho, "CRI-A", ProjetoTemporario.Criterio);

        var crit = CriterioService.Carregar(p.Caminho, "CRI-A");
        var r = CalculoTracao.Calcular(crit, ProjetoTemporario.Cabo);

        Assert.Equal(1, r.Cri);
        Assert.Equal("EDS governa", r.CondicaoGoverna);
        // With a 300 m span, w·V/2H = 0.5·300/2000 = 0.075, cosh − 1 ≈ 0.0028138 and the sag is
        // about 5.628 m, so HFinal is about 1000 − 2.814 = 997.19.
        Assert.Equal(1000, r.Href);
        // Plotação na temperatura do EDS: H final = EDS; o menor valor é H − w·f.
        Assert.Equal(1000 - 0.5 * Flecha(1000, 0.5, 300), r.HFinal, 2);
    }

    [Fact]
    public void CargaMaximaAdmissivelGovernaQuandoOVentoExcedeALimitada()
    {
        // No project folder is used here: the criterion goes straight to CalculoTracao without
        // passing through CriterioService.
        var crit = ProjetoTemporario.Criterio;
        crit.VentoMax = 100;      // 100 kgf/m² · 0,02 m = 2 kgf/m de vento
        crit.CargaMaxAdm = 1500;

        var r = CalculoTracao.Calcular(crit, ProjetoTemporario.Cabo);

        Assert.Equal(3, r.Cri);
        Assert.Equal(1500, r.Href);
    }

    [Fact]
    public void CriteriosSaoListadosEmOrdemEExcluidos()
    {
        using var p = new ProjetoTemporario();
        CriterioService.Salvar(p.Caminho, "B", ProjetoTemporario.Criterio);
        CriterioService.Salvar(p.Caminho, "A", ProjetoTemporario.Criterio);
        // B is saved before A and then deleted, so the listing checks both order and removal; a
        // deleted name and a name never saved both load as null.
        CriterioService.Excluir(p.Caminho, "B");

        Assert.Equal(new[] { "A" }, CriterioService.ListarNomes(p.Caminho));
        Assert.Null(CriterioService.Carregar(p.Caminho, "B"));
        Assert.Null(CriterioService.Carregar(p.Caminho, "NAO-EXISTE"));
    }
}
