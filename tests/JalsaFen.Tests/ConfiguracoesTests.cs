/*
 * Checks that ConfiguracoesService.Salvar and Carregar keep project settings unchanged through a
 * save and load. It also checks that a file holding only the older CorEstrutura and CorCondutor
 * keys is loaded with those colours carried into the newer phase and text colour fields.
 */
namespace JalsaFen.Tests;

public class ConfiguracoesTests
{
    [Fact]
    public void ConfiguracoesDoProjetoVoltamComoForamSalvas()
    {
        using var p = new ProjetoTemporario();
        ConfiguracoesService.Salvar(p.Caminho, new ConfiguracoesProjeto
        {
            CorTextos = "Amarelo", CorFase2 = "Vermelho", DistCaboSolo = "7,5", MostrarNumero = false, MostrarCota = true,
        });

        var cfg = ConfiguracoesService.Carregar(p.Caminho);

        Assert.Equal(("Amarelo", "Vermelho", "7,5"), (cfg.CorTextos, cfg.CorFase2, cfg.DistCaboSolo));
        Assert.False(cfg.MostrarNumero);
        Assert.True(cfg.MostrarCota);
    }

    [Fact]
    public void ArquivoAntigoHerdaCoresDasFasesDoCondutorEDosTextosDaEstrutura()
    {
        using var p = new ProjetoTemporario();
        // The file is written directly, without Salvar, so Carregar sees only these two older
        // keys.
        File.WriteAllLines(ConfiguracoesService.CaminhoArquivo(p.Caminho), ["CorEstrutura=Verde", "CorCondutor=Azul"]);

        var cfg = ConfiguracoesService.Carregar(p.Caminho);

        // The single conductor colour is expected in each of the three phase fields.
        Assert.Equal(new[] { "Azul", "Azul", "Azul" }, new[] { cfg.CorFase1, cfg.CorFase2, cfg.CorFase3 });
        Assert.Equal("Verde", cfg.CorTextos);
    }
}
