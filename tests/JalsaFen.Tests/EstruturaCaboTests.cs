/*
 * Saves a structure record into a project folder and reads it back, checks the face widths,
 * embedment and useful height the pole calculator derives from total height and load, and checks
 * that out-of-range loads are refused. It also checks that the cable catalog keeps each cable's
 * material and drops lines with too few fields.
 */
namespace JalsaFen.Tests;

public class EstruturaCaboTests
{
    [Fact]
    public void EstruturaSalvaNaPastaDoProjetoComExtensaoDaAlturaUtil()
    {
        using var p = new ProjetoTemporario();
        EstruturaService.Salvar(p.Caminho, new EstruturaModel
        {
            Tipo = "N1", AlturaUtil = "12,5", CargaPoste = "600", CircuitoDuplo = "SIM", CustoEstrutura = "1500",
        });

        var arquivo = Assert.Single(EstruturaService.ListarArquivos(p.Caminho));
        // The file name is the type, with the useful height as the extension and its decimal comma
        // removed: "12,5" gives "N1.125".
        Assert.Equal("N1.125", Path.GetFileName(arquivo));
        var e = EstruturaService.Carregar(arquivo);
        Assert.Equal(("N1", "12,5", "600", "1500"), (e.Tipo, e.AlturaUtil, e.CargaPoste, e.CustoEstrutura));
    }

    [Fact]
    public void FacesEngastamentoEAlturaUtilDoPoste()
    {
        // Carga 1000 daN → fator 2; altura total 11 m.
        var f = PosteCalculoService.Calcular(11, 1000);
        // Each face width is a base value plus the load factor times a per-metre step, divided by
        // 1000; the base faces use factor plus total height (2 + 11 = 13) instead of the factor
        // alone.
        Assert.Equal(0.196, f.TopoFaceA, 6);   // (140 + 2·28)/1000
        Assert.Equal(0.504, f.BaseFaceA, 6);   // (140 + (2+11)·28)/1000
        Assert.Equal(0.150, f.TopoFaceB, 6);   // (110 + 2·20)/1000
        Assert.Equal(0.370, f.BaseFaceB, 6);   // (110 + (2+11)·20)/1000

        double eng = PosteCalculoService.CalcularEngastamento(11);
        // For 11 m total height the embedment is 1.7 m, and the useful height subtracts it and the
        // three other lengths passed in: 11 − 1.7 − 0.8 − 0.8 − 1.0 = 6.7 m.
        Assert.Equal(1.7, eng, 6);
        Assert.Equal(11 - 1.7 - 0.8 - 0.8 - 1.0, PosteCalculoService.CalcularAlturaUtil(11, eng, 0.8, 0.8, 1.0), 6);
    }

    [Theory]
    [InlineData(299)]
    [InlineData(3001)]
    public void CargaForaDaFaixaEhRecusada(double carga)
    {
        // Both 299 and 3001 must raise ArgumentException, one just below and one just above the
        // loads the calculator accepts.
        Assert.Throws<ArgumentException>(() => PosteCalculoService.Calcular(11, carga));
    }

    [Fact]
    public void CatalogoDeCabosGuardaOMaterialEIgnoraLinhasIncompletas()
    {
        using var p = new ProjetoTemporario();
        var cabo = ProjetoTemporario.Cabo;
        cabo.Material = MaterialCondutorEletrico.LigaAluminio;
        CaboCatalogo.Salvar([cabo]);
        // These lines are appended after Salvar has written the catalog file. The first has too
        // few fields and is dropped; the second has a full field set and a material text the code
        // does not recognise.
        File.AppendAllLines(Path.Combine(Globais.CaminhoConfigGlobal, "BDCabos.txt"),
            ["INCOMPLETO|1|2", "ANTIGO|100|0.01|0.3|3000|6000|6000|0.00002|0.00002|0|Desconhecido"]);

        var lista = CaboCatalogo.Carregar();

        // The order follows the file: first the cable written by Salvar, then the complete
        // appended line.
        Assert.Equal(new[] { "CABO-T", "ANTIGO" }, lista.Select(c => c.Nome));
        Assert.Equal((200, 0.5, 5000, MaterialCondutorEletrico.LigaAluminio),
            (lista[0].Area, lista[0].Peso, lista[0].Ruptura, lista[0].Material));
        // The material text the code does not recognise falls back to Aluminio.
        Assert.Equal(MaterialCondutorEletrico.Aluminio, lista[1].Material);
    }
}
