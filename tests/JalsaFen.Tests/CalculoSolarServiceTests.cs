namespace JalsaFen.Tests;

public class CalculoSolarServiceTests
{
    [Fact]
    public void DeNoiteNaoHaRadiacao()
    {
        // 22 h: ângulo horário 150°; sen Hc = cos 30°·cos 23°·cos 150° + sen 30°·sen 23° = −0,49.
        var r = CalculoSolarService.Calcular(new DadosLocalizacaoSolar { Latitude = 30, DiaDoAno = 161, HoraSolar = 22, AzimuteLinha = 90 });
        Assert.Equal(150, r.AnguloHorario);
        // asin(−0,49) gives about −29,65°, so the sun is below the horizon and both radiations
        // must be zero.
        Assert.Equal(-29.65, r.AltitudeSolar, 0.05);
        Assert.Equal((0.0, 0.0), (r.RadiacaoSuperficie, r.RadiacaoEquivalente));
    }
}
