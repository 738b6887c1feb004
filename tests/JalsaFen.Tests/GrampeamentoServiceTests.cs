/*
 * Runs the clamping calculation over a suspension section with three equal, level spans and over a
 * dead-end section with one span. It checks the sag values at the 20 °C reference and then writes
 * the workbook and inspects its sheets and cells. The dictionary passed to Calcular marks which
 * sections are suspension, and the temperature array fixes the index used in every per-temperature
 * array.
 */
using ClosedXML.Excel;
using static JalsaFen.Tests.CaboDeTeste;

namespace JalsaFen.Tests;

public class GrampeamentoServiceTests
{
    /// <summary>
    /// Structures are numbered from 1 in the order of the given progressives, all at elevation 100
    /// with the same useful height, so every span is level.
    /// </summary>
    private static TramoLocado Tramo(string nome, params double[] progs) => new()
    {
        NomeTramo = nome, Criterio = "CRI-A",
        Estruturas = [.. progs.Select((x, i) => new EstruturaLocada { Numero = i + 1, Progressiva = x, CotaTerreno = 100, AlturaUtil = 20 })],
    };

    [Fact]
    public void VaosIguaisENiveladosNaoDeslocamOGrampo()
    {
        using var p = Projeto();
        double[] temps = [20, 0, 10, 30, 40];

        var linhas = GrampeamentoService.Calcular([Tramo("S", 0, 300, 600, 900), Tramo("A", 900, 1150)],
            new() { ["S"] = true, ["A"] = false }, temps, p.Caminho);

        Assert.Equal(4, linhas.Count);
        // Suspensão com vãos iguais e nivelados: nenhuma correção, a nenhuma temperatura.
        Assert.All(linhas.Take(3), l => Assert.All(l.CorrecaoGramp.Concat(l.VarGramp), c => Assert.Equal(0, c)));
        // A 20 °C (EDS, 1000 kgf no VB de 300 m) H = 1000 − w·f. Visada direta: w·V²/(8H) + w³·V⁴/(384·H³); horizontal: catenária.
        double h = 1000 - 0.5 * Flecha(1000, 300);
        // FlechaVD and FlechaVH follow the order of temps, so index 0 is the 20 °C case.
        var l0 = linhas[0];
        Assert.Equal(0.5 * 300 * 300 / (8 * h) + Math.Pow(0.5, 3) * Math.Pow(300, 4) / (384 * Math.Pow(h, 3)), l0.FlechaVD[0], 0.001);
        Assert.Equal(Flecha(h, 300), l0.FlechaVH[0], 0.001);
        // The dead-end row keeps its structure numbers and the span 1150 − 900 = 250 m, and it has
        // no sag array because it is not suspension.
        Assert.Equal((1, 2, 250.0, false, null), (linhas[3].Torre1, linhas[3].Torre2, linhas[3].Vao, linhas[3].EhSuspensao, linhas[3].FlechaVD));

        string arq = Path.Combine(p.Raiz, "grampeamento.xlsx");
        GrampeamentoService.Gerar(arq, linhas, temps, "PROJ1");
        using var wb = new XLWorkbook(arq);
        // Sheet order is fixed: instructions first, then the data sheet, then the summary.
        Assert.Equal(new[] { "Instruções", "Grampeamento", "Resumo Técnico" }, wb.Worksheets.Select(w => w.Name));
        var ws = wb.Worksheet("Grampeamento");
        // Linha 5: tramo S; 6–20: três vãos × cinco temperaturas; 21: tramo A; 22: a ancoragem.
        Assert.Equal((1, 2, 20.0, l0.FlechaVD[0], 0.0), (ws.Cell(6, 1).GetValue<int>(), ws.Cell(6, 2).GetValue<int>(),
            ws.Cell(6, 5).GetDouble(), ws.Cell(6, 6).GetDouble(), ws.Cell(6, 10).GetDouble()));
        // The dead-end row's label is indented by two spaces and names its towers with a T prefix
        // and an arrow.
        Assert.StartsWith("  Ancoragem — T1 → T2", ws.Cell(22, 1).GetString());
    }
}
