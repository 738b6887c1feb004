namespace JalsaFen.Tests;

public class PressaoVento2024ServiceTests
{
    /// <summary>
    /// Speeds and temperature are fixed, so only region, category, span, diameter and height change
    /// the factors.
    /// </summary>
    private static PressaoVento2024Resultado Calcular(RegiaoVento2024 regiao, CategoriaTerreno2024 cat, double vao, double d, double h) =>
        PressaoVento2024Service.Calcular(new()
        {
            Regiao = regiao, CategoriaTerreno = cat, VRMax = 30, VRRed = 20, AlturaCabo = h, Vao = vao, DiametroCaboMm = d, Temperatura = 15,
        });

    [Fact]
    public void VentoNoCaboPelaNbr5422De2024()
    {
        // VP = 30·1.08; VP30s = 32.4·1.22 = 39.528 → 39.53. VentoMax = Q0Max·GC·GL·Cx =
        // 97.59·2.0945·0.9429 ≈ 192.73. VentoRed uses VRRed 20 the same way.
        var r = Calcular(RegiaoVento2024.Sul, CategoriaTerreno2024.B, 400, 20, 20);

        // Ktur 1,08 → VP = 32,4 m/s; Kint 1,22 → VP30s = 39,53 m/s; μ = 1,225 (15 °C, altitude 0); q0 = ½·μ·VP30s²·0,101972;
        // GC = 0,3733·ln 20 + 0,9762; GL = 1,693e-10·400³ − 1,093e-7·400² − 0,0002686·400 + 1,057; Cx = 1 (d ≥ 15 mm).
        Assert.Equal((32.4, 39.53, 1.225, 1.0, 2.0945, 0.9429, 97.59, 43.37, 192.73, 85.66),
            (r.VPMax, r.VP30sMax, r.Mu, r.Cx, r.GC, r.GL, r.Q0Max, r.Q0Red, r.VentoMax, r.VentoRed));
    }

    [Theory]
    // GL 1 (vão < 200 m); Cx 1,2 (d < 15 mm); h < 10 m conta 10 m: GC = 0,6153·ln 10 + 0,8144
    [InlineData(RegiaoVento2024.NorteNordeste, CategoriaTerreno2024.D, 150, 14.9, 5, 1.16, 1.48, 1.2, 2.2312, 1.0)]
    // GL 0,858 (vão ≥ 800 m); GC = 0,4936·ln 10 + 0,9124
    [InlineData(RegiaoVento2024.SudesteCentroOeste, CategoriaTerreno2024.C, 800, 15, 10, 1.12, 1.30, 1.0, 2.049, 0.858)]
    // GC = 0,2914·ln 30 + 1,0468
    [InlineData(RegiaoVento2024.Sul, CategoriaTerreno2024.A, 1000, 30, 30, 1.08, 1.17, 1.0, 2.0379, 0.858)]
    public void FatoresPorRegiaoCategoriaVaoEDiametro(RegiaoVento2024 regiao, CategoriaTerreno2024 cat,
        double vao, double d, double h, double ktur, double kint, double cx, double gc, double gl)
    {
        var r = Calcular(regiao, cat, vao, d, h);
        // Tuple equality compares the doubles exactly, so the service has to return values already
        // rounded to these digits.
        Assert.Equal((ktur, kint, cx, gc, gl), (r.Ktur, r.Kint, r.Cx, r.GC, r.GL));
    }
}
