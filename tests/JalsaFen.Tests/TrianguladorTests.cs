/*
 * Triangulates a square's four corners plus its centre, then checks that interpolation reproduces
 * each triangle's plane and gives NaN outside the cloud.
 */
namespace JalsaFen.Tests;

public class TrianguladorTests
{
    [Fact]
    public void QuatroCantosEUmCentroDaoQuatroTriangulosQueInterpolamOPlano()
    {
        var pasta = Directory.CreateTempSubdirectory().FullName;
        var arquivo = Path.Combine(pasta, "nuvem.xyz");
        File.WriteAllText(arquivo, "X,Y,Z\n0,0,10\n100,0,20\n100,100,30\n0,100,40\n50,50,25\n");

        var pontos = Triangulador.CarregarArquivoXYZ(arquivo);
        var triangulos = Triangulador.GerarTriangulos(pontos);

        // The header line is not counted as a point.
        Assert.Equal(5, pontos.Count);
        Assert.Equal(4, triangulos.Count);
        var centro = pontos[4];
        foreach (var (a, b, c) in triangulos)
        {
            var cantos = new[] { a, b, c }.Where(p => p != centro).ToList();
            // Each triangle holds the centre and two corners; a Manhattan distance of 100 between
            // those corners rules out the diagonal, which would give 200.
            Assert.Equal(2, cantos.Count);
            // os dois cantos de cada triângulo são vizinhos: um lado do quadrado
            Assert.Equal(100, Math.Abs(cantos[0].X - cantos[1].X) + Math.Abs(cantos[0].Y - cantos[1].Y), 9);
        }

        // Triângulo de baixo (0,0,10)-(100,0,20)-(50,50,25): z = 10 + 0,1x + 0,2y
        Assert.Equal(20, InterpoladorTIN.InterpolarZ(50, 25, triangulos), 9);
        // Triângulo da direita (100,0,20)-(100,100,30)-(50,50,25): z = 20 + 0,1y
        Assert.Equal(22, InterpoladorTIN.InterpolarZ(90, 20, triangulos), 9);
        // Fora da nuvem
        Assert.True(double.IsNaN(InterpoladorTIN.InterpolarZ(150, 50, triangulos)));
        Directory.Delete(pasta, true);
    }
}
