/*
 * Checks the UTM conversion on zone 23's central meridian and on a round trip. Then checks that
 * the sections table saves and reloads under the active project set by ProjetoTemporario.
 */
namespace JalsaFen.Tests;

public class UtmSecoesTests
{
    [Fact]
    public void UtmNoMeridianoCentralDaZona23Sul()
    {
        // Meridiano central da zona 23 = −45°; N = 10 000 000 + k0·M(−23°), M pela série do arco de meridiano.
        var (e, n) = UtmConverter.ToUtm(-45, -23, 23);
        Assert.Equal(500000, e, 3);
        Assert.Equal(7456480.24, n, 1);

        var (lon, lat) = UtmConverter.FromUtm(650000, 7400000, 23);
        var (e2, n2) = UtmConverter.ToUtm(lon, lat, 23);
        // Converting back and forth must return the same coordinates to the centimetre.
        Assert.Equal((650000, 7400000), (Math.Round(e2, 2), Math.Round(n2, 2)));
    }

    [Fact]
    public void TabelaDeLocacaoDasSecoesVoltaComCamposVazios()
    {
        using var p = new ProjetoTemporario();
        // Salvar and Carregar take no path; the file location comes from the active project, as
        // the last assertion checks.
        SecoesLocacaoService.Salvar([new Estruturas { TorreN = "T01", Tipo = "AUT", Altura = 30.5, PeRef = "A", CTD = 1.25 }]);

        var e = Assert.Single(SecoesLocacaoService.Carregar());

        Assert.Equal(("T01", "AUT", "A"), (e.TorreN, e.Tipo, e.PeRef));
        Assert.Equal((30.5, 1.25), (e.Altura.Value, e.CTD.Value));
        // Fields that were never set, such as CoordenadaX, come back null.
        Assert.Null(e.CoordenadaX);
        Assert.StartsWith(p.Caminho, SecoesLocacaoService.CaminhoArquivo);
    }
}
