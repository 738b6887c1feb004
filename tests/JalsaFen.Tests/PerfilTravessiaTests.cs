/*
 * Builds a plane terrain and a two-segment alignment that turns 90° left at V1. It then checks how
 * the profile is sampled, the lateral offsets and how obstacles are projected. It also checks that
 * a crossing saved with its profile and tramo reloads, then disappears after deletion. GerarPerfil
 * is the shared setup for both tests: it writes the CSVs, triangulates the cloud and fills
 * Obstaculos once the profile exists.
 */
namespace JalsaFen.Tests;

public class PerfilTravessiaTests
{
    // Terreno plano z = 100 + 0,1x + 0,2y, triangulado a partir de uma nuvem XYZ.
    private static List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> Terreno(string pasta)
    {
        var xyz = Path.Combine(pasta, "nuvem.xyz");
        // The corners reach 10 m beyond the alignment box (0–100 by 0–50), so the ±5 m laterals
        // and the obstacles near the axis fall inside the TIN.
        File.WriteAllLines(xyz, new[] { (-10, -10), (110, -10), (110, 60), (-10, 60), (50, 20) }
            .Select(p => $"{p.Item1},{p.Item2},{100 + 0.1 * p.Item1 + 0.2 * p.Item2}"));
        return Triangulador.GerarTriangulos(Triangulador.CarregarArquivoXYZ(xyz));
    }

    private static PerfilData GerarPerfil(string pasta)
    {
        var csv = Path.Combine(pasta, "vertices.csv");
        File.WriteAllLines(csv, ["Nome,X,Y", "V0,0,0", "V1,100,0", "V2,100,50"]);
        var tin = Terreno(pasta);
        var vertices = PerfilService.CarregarVertices(csv);
        // The 5 is the lateral offset checked below, which puts the laterals at y = ±5 along the
        // first segment.
        var perfil = PerfilService.GerarPerfil(vertices, tin, 5);
        var obst = Path.Combine(pasta, "obstaculos.csv");
        File.WriteAllLines(obst, ["50,3,0,2,8,Cerca", "50,30,0,4,12,Longe"]);
        // Obstacles are kept only within a 10 m band of the axis, so the one at y = 30 is dropped;
        // fields four and five come back as Codigo 2 and Altura 8.
        perfil.Obstaculos = PerfilService.ProjetarObstaculos(PerfilService.CarregarObstaculosRaw(obst), vertices, 10, tin);
        return perfil;
    }

    [Fact]
    public void PerfilAmostraOTerrenoACadaMetroComLateraisEObstaculos()
    {
        using var p = new ProjetoTemporario();
        var perfil = GerarPerfil(p.Raiz);

        Assert.Equal(new[] { 0.0, 100, 150 }, perfil.Vertices.Select(v => v.Progressiva));
        Assert.Equal(90, perfil.Vertices[1].AnguloDeflexao, 9);   // virada à esquerda (+)
        Assert.Equal(150, perfil.ExtensaoTotal);
        // Sampling every metre from 0 to 150 inclusive gives 151 points.
        Assert.Equal(151, perfil.Pontos.Count);
        Assert.Equal(105, perfil.Pontos.Single(q => q.Progressiva == 50).Cota, 9);
        Assert.Equal(114, perfil.Pontos.Single(q => q.Progressiva == 120).Cota, 9);   // (100, 20)
        // 5 m à esquerda do primeiro segmento é y = +5: +1 m; à direita, −1 m.
        Assert.Equal(106, perfil.PontosLateralEsq.Single(q => q.Progressiva == 50).Cota, 9);
        Assert.Equal(104, perfil.PontosLateralDir.Single(q => q.Progressiva == 50).Cota, 9);

        var o = Assert.Single(perfil.Obstaculos);   // o de 30 m do eixo fica fora da faixa de 10 m
        // Cota 105 is the terrain on the axis at (50, 0), not at the obstacle itself (105.6); the
        // point at y = +3, on the left, is expected with DistEixo −3.
        Assert.Equal((50, 105, 8, 2, "Cerca", -3), (o.Progressiva, Math.Round(o.Cota, 9), o.Altura, o.Codigo, o.Descricao, o.DistEixo));

        // Na virada em V1, o obstáculo por dentro entra uma só vez e o de fora também entra, na progressiva do vértice.
        var curva = PerfilService.ProjetarObstaculos([new() { X = 95, Y = 5, Descricao = "Dentro" }, new() { X = 105, Y = -5, Descricao = "Fora" }],
            perfil.Vertices, 10, Terreno(p.Raiz));
        // (95, 5) is within reach of both segments, at 95 and at 105, yet is kept once at 95;
        // (105, −5) lies past the first segment's end and before the second's start, so it takes
        // the vertex progressive 100.
        Assert.Equal([("Dentro", 95.0), ("Fora", 100.0)], curva.Select(c => (c.Descricao, Math.Round(c.Progressiva, 9))));
    }

    [Fact]
    public void TravessiaGuardaPerfilETramoNaPropriaPasta()
    {
        using var p = new ProjetoTemporario();
        var perfil = GerarPerfil(p.Raiz);
        TravessiaService.SalvarPerfil(p.Caminho, "RODOVIA", perfil);
        var pasta = TravessiaService.CaminhoTravessia(p.Caminho, "RODOVIA");
        // The tramo is saved inside the crossing's own folder, which is where CarregarTodas finds
        // it as t.Tramo.
        PlotacaoService.Salvar(pasta, "RODOVIA", "CRI-A",
            [new EstruturaLocada { Numero = 1, Progressiva = 0 }, new EstruturaLocada { Numero = 2, Progressiva = 150 }]);

        var t = Assert.Single(TravessiaService.CarregarTodas(p.Caminho));

        Assert.Equal("RODOVIA", t.Nome);
        Assert.Equal(perfil.Pontos.Count, t.Perfil.Pontos.Count);
        Assert.Equal(("V1", 90.0), (t.Perfil.Vertices[1].Nome, Math.Round(t.Perfil.Vertices[1].AnguloDeflexao, 9)));
        Assert.Equal(-3, Assert.Single(t.Perfil.Obstaculos).DistEixo);
        Assert.Equal(new[] { 1, 2 }, t.Tramo.Estruturas.Select(e => e.Numero));

        TravessiaService.Excluir(p.Caminho, "RODOVIA");
        Assert.Empty(TravessiaService.ListarNomes(p.Caminho));
        // After Excluir, Carregar returns null rather than throwing.
        Assert.Null(TravessiaService.Carregar(p.Caminho, "RODOVIA"));
    }
}
