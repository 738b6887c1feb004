namespace JalsaFen.Tests;

public class CalculoTracaoVaoServiceTests
{
    [Fact]
    public void TracaoEComprimentoDeUmaCatenariaConhecida()
    {
        // Catenária c = 1000 m pelos topos (1000; 130) e (1400; 150): vértice em x_v = a/2 − c·asinh(h/(2c·sinh(a/2c)));
        // a 100 m do apoio esquerdo o cabo está c·(cosh((100 − x_v)/c) − cosh(x_v/c)) = −10,056 m abaixo.
        double c = 1000, a = 400, h = 20;
        // Vertex abscissa is measured from the left support; with level supports (h = 0) it would
        // be the midspan, a/2.
        double xv = a / 2 - c * Math.Asinh(h / (2 * c * Math.Sinh(a / (2 * c))));
        double y = c * (Math.Cosh((100 - xv) / c) - Math.Cosh(xv / c));

        // Clicadas na ordem inversa: a direita primeiro.
        var r = CalculoTracaoVaoService.Calcular(new(1400, 150, 0, 0), new(1000, 130, 0, 0),
            new(1100, 130 + y, 0, 0), ProjetoTemporario.Cabo);

        // The span is the horizontal 1400 − 1000 whatever the click order, and the weight comes
        // from the catalog cable.
        Assert.Equal(("CABO-T", 400.0, 0.5), (r.NomeCabo, r.Vao, r.Peso));
        Assert.Equal(0.5 * c, r.Tracao, 1.0);   // T = w·c
        // Comprimento do arco: √(h² + (2c·sinh(a/2c))²) = 403,17 m.
        Assert.Equal(Math.Sqrt(h * h + Math.Pow(2 * c * Math.Sinh(a / (2 * c)), 2)), r.ComprimentoCabo, 0.02);
    }

    /// <summary>
    /// The first top stays at (1000; 130) in every case; only the second top and the cable point
    /// vary.
    /// </summary>
    [Theory]
    [InlineData(1000, 130, 1100, 100)]   // as duas estruturas na mesma progressiva
    [InlineData(1400, 150, 1450, 120)]   // ponto do cabo fora do vão
    [InlineData(1400, 150, 1100, 140)]   // ponto acima da reta entre os topos (135 m ali)
    public void PontosInvalidosSaoRecusados(double prog2, double cota2, double progCabo, double cotaCabo)
    {
        Assert.Throws<CalculoTracaoVaoService.PontosInvalidosException>(() => CalculoTracaoVaoService.Calcular(
            new(1000, 130, 0, 0), new(prog2, cota2, 0, 0), new(progCabo, cotaCabo, 0, 0), ProjetoTemporario.Cabo));
    }
}
