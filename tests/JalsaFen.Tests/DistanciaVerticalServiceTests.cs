namespace JalsaFen.Tests;

public class DistanciaVerticalServiceTests
{
    // Rodovias: kg 1,18, PbV 5,9 m. Pe = 2,174·(e^(KCS·√2·U·sobretensão/√3 ÷ (1080·FCA·0,922·kg)) − 1).
    private static DistanciaVerticalLinha Rodovia() =>
        DistanciaVerticalService.CriarLinha(DistanciaVerticalService.Catalogo.Single(o => o.Nome == "Rodovias, ruas e avenidas"));

    [Fact]
    public void DistanciasSobreRodoviaComTensaoNeutraEA500kV()
    {
        // Rodovia builds a new line on every call, so the recomputation below cannot leak into the
        // other test.
        var l = Rodovia();
        // Tensão 0 → Pe = 0: DVlim,n = PbV + 0,6; DVtip,n = max(PbV + 0,9; DVlim,n + 0,9); DVtip,s = PbV + 0,6; DVlim,s = PbV.
        Assert.Equal((5.9, 0.0, 0.0, 6.5, 7.4, 6.5, 5.9), (l.PbV, l.PeTip, l.PeLim, l.DVlimN, l.DVtipN, l.DVtipS, l.DVlimS));

        // 500 kV, 2,5 p.u., FCA 1: expoentes 1377,8/1175,0 (KCS 1,35) e 1275,8/1175,0 (KCS 1,25) → Petip 4,85 m,
        // Pelim 4,26 m; DVtip,n = DVlim,n + 0,9 = 11,66 m ganha de PbV + 0,9 + Petip = 11,65 m.
        DistanciaVerticalService.RecomputarParcelas(l, 500, 2.5, 1);
        // Exact tuple equality means the service must round each distance to two decimals, as in
        // 4.85 and 11.66.
        Assert.Equal((4.85, 4.26, 10.76, 11.66, 11.35, 10.16), (l.PeTip, l.PeLim, l.DVlimN, l.DVtipN, l.DVtipS, l.DVlimS));
        Assert.Contains("DVtip,n = maior valor entre os dois = 11,66m", DistanciaVerticalService.GerarTextoDescritivo(l, 500, 2.5, 1));
    }

    [Fact]
    public void SemParaRaiosSomaAsParcelasDaLinhaAtravessada()
    {
        var propria = Rodovia();
        // The crossed line's parcels are added to these recomputed values, giving 4.85 + 1.5544 ≈
        // 6.40. Without this call the sums would start from the zero-voltage parcels.
        DistanciaVerticalService.RecomputarParcelas(propria, 500, 2.5, 1);

        // Linha de 230 kV atravessada: Petip 1,5544 e Pelim 1,4084 m somam-se às da própria (4,85 e 4,26).
        var l = DistanciaVerticalService.CalcularLinhaSemPararaios(propria, 230, 2.5, 1);

        Assert.Equal((5.9, 6.40, 5.67, 12.17, 13.20, 12.90, 11.57), (l.PbV, l.PeTip, l.PeLim, l.DVlimN, l.DVtipN, l.DVtipS, l.DVlimS));
    }
}
