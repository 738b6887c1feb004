using static JalsaFen.Tests.CaboDeTeste;

namespace JalsaFen.Tests;

public class TracoesFlechasTests
{
    [Fact]
    public void TracoesEFlechasPorTemperaturaEComVento()
    {
        // Criterio builds a new object on each access, so this change stays local to this test.
        var crit = ProjetoTemporario.Criterio;
        crit.VentoMax = 50;   // 50 kgf/m² · 0,02 m = 1 kgf/m: peso virtual √(0,5² + 1²)

        // Only the first two temperatures are checked below.
        var r = TracoesFlechasService.Calcular(crit, ProjetoTemporario.Cabo, [20, 50, 0, 35], 20, 20);

        Assert.Equal(1, r.Base.Cri);
        // Na temperatura do EDS a tração é a do EDS; a 50 °C vem da equação de mudança de estado.
        foreach (var (linha, t) in new[] { (r.Linhas[0], 1000.0), (r.Linhas[1], MudancaDeEstado(1000, 30, 300)) })
        {
            Assert.Equal(t, linha.TangencialInicial, 0.01);
            Assert.Equal(t - 0.5 * Flecha(t, 300), linha.HorizontalInicial, 0.01);
            Assert.Equal(Flecha(t - 0.5 * Flecha(t, 300), 300), linha.FlechaInicial, 0.01);
            Assert.Equal(t, linha.TangencialFinal, 0.01);   // sem creep, o estado final é o inicial
        }
        // Same temperature as the EDS (Δt = 0); only the weight changes, from 0.5 to √1.25 ≈ 1.118
        // kgf/m.
        double pv = Math.Sqrt(1.25), tv = MudancaDeEstado(1000, 0, 300, 0.5, pv);
        Assert.Equal(pv, r.VentoInicial.PesoVirtual, 9);
        Assert.Equal(Flecha(tv, 300, pv), r.VentoInicial.Flecha, 0.01);
        Assert.Equal(tv - pv * Flecha(tv, 300, pv), r.VentoInicial.TracaoHorizontal, 0.01);   // com vento desconta o peso virtual
    }
}
