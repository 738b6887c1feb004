namespace JalsaFen.Tests;

public class LocacaoAutomaticaAvancadaServiceTests
{
    // Cabo de 1 kgf/m, EDS 1000 kgf e temperaturas iguais: parâmetro c ≈ 1000 m, flecha ≈ vão²/8000
    // (1,25 m no vão de 100 m, 5 m no de 200 m). Estruturas de 10 m e distância cabo-solo 8 m:
    // vãos de 100 m passam (folga 8,75 m), de 200 m não (folga 5 m).
    private static readonly CaboModel Cabo = new()
    { Nome = "C", Area = 100, Diametro = 0.02, Peso = 1, Ruptura = 10000, ModElastInicial = 5000, ModElastFinal = 5000 };
    private static readonly CriterioModel Criterio = new()
    { TempInicial = 20, TempMaxima = 20, TempEDS = 20, TempPlotacao = 20, CargaLimInicial = 1e5, CargaMaxAdm = 1e5, TracaoEDS = 1000 };

    /// <summary>
    /// Defaults fix height, span limits and angles, so each test varies only the parameter it
    /// names.
    /// </summary>
    private static CandidatoAvancado Estr(string tipo, string custo, string hu = "10", string isolador = "0",
                                          string maiorAngulo = "0", string vgMinimo = "0") =>
        LocacaoAutomaticaAvancadaService.ParaCandidatoAvancado(new EstruturaModel
        {
            Tipo = tipo, AlturaUtil = hu, ComprimentoIsolador = isolador, CustoEstrutura = custo, MaiorAngulo = maiorAngulo,
            VaoMedioMenorAngulo = "150", VaoMedioMaiorAngulo = "150", VaoGravanteMenorAngulo = "300",
            VaoGravanteMaiorAngulo = "300", VaoGravanteMinimo = vgMinimo
        });

    private static PerfilData Perfil(double extensao, Func<double, double> cota, double verticeDeflexao = 0)
    {
        var perfil = new PerfilData();
        // Terrain points are placed every 10 m, and the last one is included when extensao is a
        // multiple of 10.
        for (double x = 0; x <= extensao; x += 10)
            perfil.Pontos.Add(new PontoTerrenoPerfil { Progressiva = x, Cota = cota(x) });
        // There are three vertices: start, a middle one with the given deflection, and the end.
        foreach (var (prog, angulo) in new[] { (0.0, 0.0), (extensao / 2, verticeDeflexao), (extensao, 0.0) })
            perfil.Vertices.Add(new VerticeAlinhamento { Nome = "V", X = prog, Progressiva = prog, AnguloDeflexao = angulo });
        return perfil;
    }

    private static LocacaoAvancadaResultado Locar(PerfilData perfil, List<CandidatoAvancado> suspensao,
        List<CandidatoAvancado> ancoragem, ParametrosVentoBalancoModel vento = null)
    {
        // Both fixed ends use FIM at cost 500, which appears twice in the expected total.
        var fim = Estr("FIM", "500", maiorAngulo: "90");
        double extensao = perfil.Pontos[^1].Progressiva;
        // The value 8 is the cable-to-ground distance, and numbering starts at 5.
        return LocacaoAutomaticaAvancadaService.LocarLinhaInteira(perfil, Criterio, Cabo, vento ?? new(), 8, 100,
            new PontoFixoAvancado(new PontoPickadoPerfil(0, perfil.Pontos[0].Cota, 0, 0), fim), 5,
            new PontoFixoAvancado(new PontoPickadoPerfil(extensao, perfil.Pontos[^1].Cota, extensao, 0), fim),
            suspensao, ancoragem, 100, new List<CorObstaculo>(), true, new Progress<double>());
    }

    [Fact]
    public void LinhaMaisBarata_AncoraNoVerticeENumeraAPartirDoInicial()
    {
        // Vértice de 30° na prog. 200: só a ancoragem A60 cobre; vãos de 200 m não atendem → suspensão em 100 e 300.
        var r = Locar(Perfil(400, _ => 0, verticeDeflexao: 30),
            new() { Estr("S-CARA", "2000", hu: "12", isolador: "0.5"), Estr("S-BARATA", "1000", isolador: "0.5") },
            new() { Estr("A10", "1500", maiorAngulo: "10"), Estr("A60", "3000", maiorAngulo: "60") });

        Assert.True(r.Sucesso);
        // Numbers 5 to 9 follow on from the initial number 5.
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, r.Estruturas.Select(e => e.Numero));
        Assert.Equal(new[] { "FIM", "S-BARATA", "A60", "S-BARATA", "FIM" }, r.Estruturas.Select(e => e.Tipo));
        Assert.Equal(new[] { 0.0, 100, 200, 300, 400 }, r.Estruturas.Select(e => e.Progressiva));
        // The mandatory points are the two fixed ends and the anchorage placed on the vertex.
        Assert.Equal(new[] { 5, 7, 9 }, r.NumerosPontosObrigatorios);
        Assert.Equal(500 + 1000 + 3000 + 1000 + 500, r.CustoTotal);
        Assert.Equal(3000, r.CustoPorNumero[7]);
        // Swing results are listed only for suspension structures.
        Assert.Equal(new[] { 6, 8 }, r.Balancos.Select(b => b.Numero));
        Assert.NotEmpty(r.LogLinhas);
    }

    [Fact]
    public void DistanciaCaboSoloImpossivel_DevolveFalhaComMotivo()
    {
        // Morro de 20 m entre as progs. 60 e 140: do início, o cabo passa a 0,8 m do morro (prog. 60) com
        // suspensão em cima dele (prog. 100, topo 30 m) e abaixo do morro no vão direto.
        var r = Locar(Perfil(200, x => x >= 60 && x <= 140 ? 20 : 0), new() { Estr("S", "1000", isolador: "0.5") }, new());

        // A failure returns no partial list of structures.
        Assert.False(r.Sucesso);
        Assert.Empty(r.Estruturas);
        Assert.Contains("distância cabo-solo insuficiente na prog. 60", r.Erro);
    }

    [Fact]
    public void LimiteDoAnguloDeBalanco_RejeitaSuspensaoMaisBarata()
    {
        // Na prog. 100, VM = VG = 100 m (terreno plano). S-LEVE admite, no máximo, o balanço de VM 150 / VG 160:
        // tg θ ∝ VM/VG = 0,94 < 1, logo é rejeitada quando há vento; sem vento o balanço é nulo e ela vence.
        var suspensao = new List<CandidatoAvancado> { Estr("S-LEVE", "1000", isolador: "0.5", vgMinimo: "160"),
                                                      Estr("S-PESADA", "2000", isolador: "0.5") };
        // With the default wind model the swing is zero, so the cheaper S-LEVE wins.
        Assert.Equal("S-LEVE", Locar(Perfil(200, _ => 0), suspensao, new()).Estruturas[1].Tipo);

        // Vp = 10 m/s, q0 = 0,5·1,293·10²·0,101972 = 6,5925 kgf/m²; tg θ = 6,5925·0,02·100/(1·100) → θ = 7,51°.
        var vento = new ParametrosVentoBalancoModel { Kr = 1, Kd = 1, N = 1, Hm = 10, Vb = 10, Fe = 1 };
        var r = Locar(Perfil(200, _ => 0), suspensao, new(), vento);

        Assert.Equal("S-PESADA", r.Estruturas[1].Tipo);
        // ThetaMedio is in degrees: atan(0.13185) ≈ 7.51°.
        Assert.Equal(7.51, r.Balancos.Single().ThetaMedio, 2);
    }
}
