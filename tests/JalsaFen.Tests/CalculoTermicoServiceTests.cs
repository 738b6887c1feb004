namespace JalsaFen.Tests;

// Caso conhecido, IEEE Std 738-2012, Anexo B: Drake (28,14 mm, ε = α = 0,8, R25 = 7,283e-5 e R75 = 8,688e-5 Ω/m), ar a
// 40 °C, vento 0,61 m/s perpendicular, nível do mar, 30° N, 10/jun às 11 h, linha leste-oeste, céu limpo. A norma dá
// Hc 74,8°, Zc 114°, θ 76,2°, Qs 1027 W/m², qc 81,93, qr 39,1 e qs 22,44 W/m, R100 9,390e-5 Ω/m e 1025 A a 100 °C.
public class CalculoTermicoServiceTests
{
    /// <summary>
    /// Resistances are in Ω/km: the standard's 7,283e-5 Ω/m is 0,07283 here, and ResistenciaCA is
    /// checked in the same unit.
    /// </summary>
    private static DadosCondutorTermico Drake => new()
    {
        Diametro = 28.14, ModoResistencia = ModoResistenciaCA.PorDatasheet, ResistenciaT1 = 0.07283,
        ResistenciaT2 = 0.08688, Emissividade = 0.8, AbsortividadeSolar = 0.8,
    };

    /// <summary>
    /// The sun counts only for positive radiation, so Clima(0) is a night case.
    /// </summary>
    private static DadosClimaTermico Clima(double radiacao) =>
        new() { TemperaturaAmbiente = 40, VelocidadeVento = 0.61, ConsiderarSol = radiacao > 0, RadiacaoSolar = radiacao };

    [Fact]
    public void CorrenteAdmissivelDoExemploDaIeee738()
    {
        var sol = CalculoSolarService.Calcular(new DadosLocalizacaoSolar { Latitude = 30, DiaDoAno = 161, HoraSolar = 11, AzimuteLinha = 90 });
        Assert.Equal(74.8, sol.AltitudeSolar, 0.15);
        Assert.Equal(114, sol.AzimuteSolar, 0.1);
        Assert.Equal(76.2, sol.AnguloIncidencia, 0.05);
        Assert.Equal(1027, sol.RadiacaoSuperficie, 1.0);

        // The projected (equivalent) radiation, not the surface value, is what the thermal
        // calculation takes.
        var r = CalculoTermicoService.CalcularCorrentePorTemperatura(Drake, Clima(sol.RadiacaoEquivalente), 100);

        Assert.True(r.Sucesso);
        Assert.Equal(81.93, r.Qc, 0.3);
        Assert.Equal(39.1, r.Qr, 0.05);
        Assert.Equal(22.44, r.Qs, 0.05);
        // Linear extrapolation from R25 and R75 gives this: 0,08688 + 25·(0,08688 − 0,07283)/50 =
        // 0,09390 Ω/km.
        Assert.Equal(0.09390, r.ResistenciaCA, 1e-5);
        // Heat balance: I = √((qc + qr − qs)/R) = √(98,59 / 9,390e-5 Ω/m) ≈ 1025 A.
        Assert.Equal(1025, r.Corrente, 1.0);
    }

    [Fact]
    public void TemperaturaPelaCorrenteVoltaAoExemplo()
    {
        // Radiação projetada do exemplo: 1027 · sen 76,2° = 997,7 W/m².
        Assert.Equal(100, CalculoTermicoService.CalcularTemperaturaPorCorrente(Drake, Clima(997.7), 1025).TemperaturaConductor, 0.2);
        // Sem corrente e sem sol o condutor fica na temperatura do ar.
        Assert.Equal(40, CalculoTermicoService.CalcularTemperaturaPorCorrente(Drake, Clima(0), 0).TemperaturaConductor);
    }

    [Fact]
    public void SemEquilibrioTermicoNaoHaResultado()
    {
        // 5000 A não se equilibram nem a 340 °C; no limite igual ao ar o sol já aquece.
        Assert.False(CalculoTermicoService.CalcularTemperaturaPorCorrente(Drake, Clima(1000), 5000).Sucesso);
        Assert.False(CalculoTermicoService.CalcularCorrentePorTemperatura(Drake, Clima(1000), 40).Sucesso);
    }
}
