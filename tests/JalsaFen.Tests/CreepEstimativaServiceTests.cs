namespace JalsaFen.Tests;

/// <summary>
/// The cases show the tables interpolated linearly in the EDS percentage and held at their end
/// values outside it.
/// </summary>
public class CreepEstimativaServiceTests
{
    [Fact]
    public void CaboDeAluminioA22PorCentoDoEds()
    {
        // Entre 20 % (0,00035) e 25 % (0,0005): 0,00035 + 0,4·0,00015 = 0,00041;
        // temperatura equivalente = 0,00041 ÷ 2,3e-5/°C = 17,83 °C.
        Assert.Equal(0.00041, CreepEstimativaService.EstimarDeformacao(TipoConstrutivoCabo.CA_AAC, 22), 1e-12);
        Assert.Equal(17.826, CreepEstimativaService.EstimarTemperaturaEquivalente(TipoConstrutivoCabo.CA_AAC, 22, 2.3e-5), 0.001);
        // Sem coeficiente de dilatação final não há estimativa.
        Assert.Equal(0, CreepEstimativaService.EstimarTemperaturaEquivalente(TipoConstrutivoCabo.CA_AAC, 22, 0));
    }

    /// <summary>
    /// Areas are zero where they play no part; only the ACSR case splits the load by aluminium and
    /// steel areas.
    /// </summary>
    [Theory]
    [InlineData(TipoConstrutivoCabo.CAL_AAAC, 12, 0, 0, 0.00012)]         // tabela da liga: 0,0001 + 0,4·0,00005
    [InlineData(TipoConstrutivoCabo.CAA_ACSR, 20, 240, 40, 0.00026460674)] // alumínio fica com 280/(240 + 2,9·40) dos 20 % = 15,73 %
    [InlineData(TipoConstrutivoCabo.CA_AAC, 5, 0, 0, 0.00015)]            // abaixo da tabela: o primeiro valor
    [InlineData(TipoConstrutivoCabo.CA_AAC, 40, 0, 0, 0.00065)]           // acima: o último
    public void DeformacaoPorTipoConstrutivo(TipoConstrutivoCabo tipo, double pct, double areaAl, double areaAco, double esperada)
    {
        Assert.Equal(esperada, CreepEstimativaService.EstimarDeformacao(tipo, pct, areaAl, areaAco), 1e-10);
    }
}
