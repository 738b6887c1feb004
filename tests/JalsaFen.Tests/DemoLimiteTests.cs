/*
 * Checks that Triangulador.CarregarArquivoXYZ throws DemoLimiteException for a file with one point
 * more than DemoLimiteService.MaxPontosArquivo, and that the message states that limit.
 */
namespace JalsaFen.Tests;

public class DemoLimiteTests
{
    [Fact]
    public void ArquivoDePontosAlemDoLimiteDaDemonstracaoEhRecusado()
    {
        using var p = new ProjetoTemporario();
        var arquivo = Path.Combine(p.Raiz, "grande.xyz");
        File.WriteAllLines(arquivo, Enumerable.Range(0, DemoLimiteService.MaxPontosArquivo + 1).Select(i => $"{i},{i % 7},100"));

        var ex = Assert.Throws<DemoLimiteException>(() => Triangulador.CarregarArquivoXYZ(arquivo));

        Assert.Contains(DemoLimiteService.MaxPontosArquivo.ToString(), ex.Message);
    }
}
