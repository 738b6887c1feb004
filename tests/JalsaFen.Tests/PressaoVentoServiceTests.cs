namespace JalsaFen.Tests;

public class PressaoVentoServiceTests
{
    [Fact]
    public void PressoesDeVentoPelaNbr5422De1985()
    {
        // The tuple is compared exactly, so the results come back rounded: ρ = 1.155 is returned
        // as 1.16.
        var r = PressaoVentoService.Calcular(new PressaoVentoInput
        {
            Kr = 1, Kd30 = 1, Kd2 = 1.3, N30 = 10, N2 = 12, A = 0.2, B = 20, Hm = 20,
            Tc = 15, Alt = 500, TRetMax = 50, TRetRed = 2,
        });

        // Gumbel: Vp = b − ln(−ln(1 − 1/T))/a = 39,51 m/s (50 anos) e 21,83 m/s (2 anos).
        // ρ = 1,293/(1 + 0,00367·15) · (16000 + 960 − 500)/(16000 + 960 + 500) = 1,155 kg/m³.
        // qo = ½·ρ·(Vp·Kd·(20/10)^(1/n))²·0,10197162: 105,63 e 32,25 (30 s, Kd 1, n 10);
        // 174,43 para as estruturas (2 s, Kd 1,3, n 12).
        Assert.Equal((39.51, 21.83, 1.16, 105.63, 32.25, 174.43),
            (r.VpMax, r.VpRed, r.Rho, r.QoMax, r.QoRed, r.QoEstr));
    }
}
