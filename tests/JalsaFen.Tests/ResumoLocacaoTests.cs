/*
 * Checks the location summary spreadsheet and the validation that runs before export. The first
 * test stores an N1 catalog entry in the temporary project so that Gerar can look up limits and
 * cost by type and height. The second test gives Validar tramos and structures that each lack
 * something.
 */
using ClosedXML.Excel;

namespace JalsaFen.Tests;

public class ResumoLocacaoTests
{
    /// <summary>
    /// UTM X and Y both take utm, so the default 0 stands for a structure without coordinates; VM
    /// and VG share one value.
    /// </summary>
    private static EstruturaGlobal Global(int n, double prog, double vm, double utm = 0) => new()
    {
        Estrutura = new EstruturaLocada { Numero = n, Tipo = "N1", AlturaUtil = 10, Progressiva = prog, CotaTerreno = 100, UtmX = utm, UtmY = utm },
        NomeTramo = "T1", VM = vm, VG = vm, Vao = 150,
    };

    [Fact]
    public void ResumoMostraAplicacaoDoVaoEDoAnguloPeloCatalogoECusto()
    {
        using var p = new ProjetoTemporario();
        EstruturaService.Salvar(p.Caminho, new EstruturaModel
        {
            Tipo = "N1", AlturaUtil = "10", MenorAngulo = "0", MaiorAngulo = "30",
            VaoMedioMenorAngulo = "400", VaoMedioMaiorAngulo = "200",
            VaoGravanteMenorAngulo = "600", VaoGravanteMaiorAngulo = "300", CustoEstrutura = "1500,50",
        });
        // The vertex sits at progressive 150, like structure 2, so V1 appears on row 5 and not on
        // row 4.
        var vertices = new List<VerticeAlinhamento> { new() { Nome = "V1", Progressiva = 150, AnguloDeflexao = -15 } };
        var saida = Path.Combine(p.Raiz, "resumo.xlsx");

        ResumoLocacaoService.Gerar(saida, [Global(1, 0, 75, 1), Global(2, 150, 150, 1)], "PROJ1", vertices, p.Caminho);

        using var wb = new XLWorkbook(saida);
        var ws = wb.Worksheet(1);
        Assert.Equal("Projeto: PROJ1", ws.Cell(2, 1).GetString());
        Assert.Equal(2, ws.Cell(5, 1).GetDouble());
        // 15° no meio de 0–30°: limite do VM = 300 m e do VG = 450 m; 150 m → 50 % e 33,3 %.
        Assert.Equal(50, ws.Cell(5, 12).GetDouble());
        Assert.Equal(33.3, ws.Cell(5, 14).GetDouble());
        Assert.Equal("V1", ws.Cell(5, 15).GetString());
        Assert.EndsWith("D", ws.Cell(5, 16).GetString());       // negativo = direita
        // 15° against the 30° upper angle gives the 50 in this column.
        Assert.Equal(50, ws.Cell(5, 17).GetDouble());
        // The cost "1500,50" is read under the pt-BR culture set by ProjetoTemporario, which gives
        // 1500.5.
        Assert.Equal(1500.5, ws.Cell(5, 18).GetDouble());
        Assert.True(ws.Cell(4, 15).IsEmpty());                  // estrutura 1 não está num vértice
    }

    [Fact]
    public void ValidacaoApontaOQueFaltaNaLocacao()
    {
        var tramos = new List<TramoLocado> { new() { NomeTramo = "T1", Estruturas = [new()] }, new() { NomeTramo = "T2", Criterio = "C" } };

        // Structure 1 has a NaN VM and no UTM; progressives 0 and 0.02 m already count as
        // duplicates.
        var v = ResumoLocacaoService.Validar(tramos, [Global(1, 0, double.NaN), Global(2, 0.02, 150, 1)]);

        Assert.Empty(v.Erros);
        Assert.Contains(v.Avisos, a => a.Contains("sem critério") && a.Contains("T1"));
        Assert.Contains(v.Avisos, a => a.StartsWith("1 estrutura(s) sem coordenadas UTM"));
        Assert.Contains(v.Avisos, a => a.StartsWith("1 estrutura(s) sem VM"));
        Assert.Contains(v.Avisos, a => a.StartsWith("Progressivas duplicadas"));
        Assert.Contains(v.Avisos, a => a.Contains("sem estruturas") && a.Contains("T2"));

        // With no structures at all, Validar reports exactly one error, and Gerar rejects an empty
        // list.
        Assert.Single(ResumoLocacaoService.Validar(tramos, []).Erros);
        Assert.Throws<InvalidOperationException>(() => ResumoLocacaoService.Gerar("x.xlsx", []));
    }
}
