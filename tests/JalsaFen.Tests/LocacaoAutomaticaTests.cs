/*
 * Runs the automatic tower placement on a flat 1 km profile between two fixed points with a single
 * 20 m candidate. It checks the spans, the numbering and the projected UTM, and the errors
 * returned for a clearance that cannot be met, a weightless cable, and an end point that is not
 * ahead of the start.
 */
namespace JalsaFen.Tests;

public class LocacaoAutomaticaTests
{
    /// <summary>
    /// This is the only candidate and also sits at both fixed ends; its height of 20 m is what the
    /// clearance cases compare against.
    /// </summary>
    private static readonly CandidatoEstrutura N20 = new("N1", 20, 0.8, 0.8, 1, 0);

    /// <summary>
    /// The axis runs east from (0,0) to (1000,0) with ground points every 10 m at the same
    /// elevation, so progressive equals X and the terrain limits no span.
    /// </summary>
    private static PerfilData PerfilPlano() => new()
    {
        Vertices = [new() { Nome = "V0", X = 0, Y = 0 }, new() { Nome = "V1", X = 1000, Y = 0, Progressiva = 1000 }],
        Pontos = Enumerable.Range(0, 101).Select(i => new PontoTerrenoPerfil { Progressiva = i * 10, Cota = 100 }).ToList(),
    };

    /// <summary>
    /// The largest span is 400 m and the smallest 100 m, and numbering starts at 7, so the returned
    /// numbers count up from 7.
    /// </summary>
    private static LocacaoAutoResultado Executar(double distCaboSolo, CaboModel cabo = null, double progFinal = 1000) =>
        LocacaoAutomaticaService.Executar(PerfilPlano(), ProjetoTemporario.Criterio, cabo ?? ProjetoTemporario.Cabo,
            distCaboSolo, maiorVao: 400, menorVao: 100, vaoBasicoEstimado: 400,
            new PontoFixoAuto(new PontoPickadoPerfil(0, 100, 0, 0), N20), numeroInicial: 7,
            new PontoFixoAuto(new PontoPickadoPerfil(progFinal, 100, progFinal, 0), N20), [N20]);

    [Fact]
    public void TerrenoPlanoRecebeVaosMaximosENumeracaoAPartirDaInicial()
    {
        // c = H/w ≈ 2000 m: flecha de 400 m ≈ 10 m, folga ≈ 10 m > 6 m.
        var r = Executar(distCaboSolo: 6);

        Assert.True(r.Sucesso);
        Assert.Null(r.Aviso);
        Assert.Equal(new[] { 0.0, 400, 800, 1000 }, r.Estruturas.Select(e => e.Progressiva));
        Assert.Equal(new[] { 7, 8, 9, 10 }, r.Estruturas.Select(e => e.Numero));
        // Because the axis runs along X from the origin, the tower at progressive 400 gets UtmX
        // 400.
        Assert.Equal(400, r.Estruturas[1].UtmX, 9);

        // Com 850 m a última torre recua para deixar ao menos o Menor Vão (100 m) até o ponto final.
        Assert.Equal(new[] { 0.0, 400, 750, 850 }, Executar(distCaboSolo: 6, progFinal: 850).Estruturas.Select(e => e.Progressiva));
    }

    [Fact]
    public void FalhaQuandoNenhumVaoAtendeOuOsDadosSaoInvalidos()
    {
        // 25 m de distância cabo-solo com estruturas de 20 m: nenhum vão atende.
        Assert.StartsWith("Não foi possível locar o tramo", Executar(distCaboSolo: 25).Erro);

        var semPeso = ProjetoTemporario.Cabo;
        semPeso.Peso = 0;
        // A cable weight of zero is returned as an error message rather than as a placement.
        Assert.Contains("peso unitário zero", Executar(6, semPeso).Erro);
        // An end progressive of 0 equals the start, which counts as not ahead of it.
        Assert.Contains("à vante do ponto inicial", Executar(6, progFinal: 0).Erro);
    }
}
