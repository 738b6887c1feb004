using ClosedXML.Excel;
using static JalsaFen.Tests.CaboDeTeste;

namespace JalsaFen.Tests;

// Cabo e critério de ProjetoTemporario: w = 0,5 kgf/m, E·S = 7000·200, α = 2e-5/°C; EDS de 1000 kgf a 20 °C governa.
public class TabelaEsticamentoServiceTests
{
    // Mudança de estado (comentário de Mudest): H³ + H²·(E·S·w²·V²/(24·H1²) + E·S·α·Δt − H1) = E·S·w²·V²/24, por Newton.
    private static EstruturaLocada Est(int n, double prog, double cota, double distPR1 = 1) =>
        new() { Numero = n, Progressiva = prog, CotaTerreno = cota, AlturaUtil = 20, DistF3PR1 = distPR1 };

    [Fact]
    public void TabelaDoCondutorCalculadaEExportada()
    {
        using var p = Projeto();
        // T2 repete a estrutura 3 (a 0,2 m) e não tem critério: o vão 3–4 fica de fora.
        TramoLocado[] tramos =
        [
            new() { NomeTramo = "T1", Criterio = "CRI-A", Estruturas = [Est(1, 0, 100), Est(2, 300, 110), Est(3, 700, 100)] },
            new() { NomeTramo = "T2", Estruturas = [Est(3, 700.2, 100), Est(4, 1000, 100)] },
        ];
        double[] temps = [20, 50];

        var linhas = TabelaEsticamentoService.Calcular([.. tramos], temps, TipoCabo.Condutor, p.Caminho);

        // Desnível is the second cota minus the first: 110 − 100 = 10, then −10. Span 3–4 is
        // missing because T2 has no criterion.
        Assert.Equal(new[] { (1, 2, 300.0, 10.0), (2, 3, 400.0, -10.0) }, linhas.Select(l => (l.Torre1, l.Torre2, l.Vao, l.Desnivel)));
        var l = linhas[0];
        // (27 000 000 + 64 000 000)/700 = 130 000, and √130 000 ≈ 360.555, shown as 360.6.
        double vb = Math.Sqrt((300.0 * 300 * 300 + 400.0 * 400 * 400) / 700);   // √(Σl³/Σl) = 360,6 m
        Assert.Equal((360.6, "CRI-A"), (l.VaoBasico, l.NomeCriterio));
        // T = 1000 kgf a 20 °C, mudança de estado a 50 °C. Tabela: T − w·f(T) no VB; flecha do vão = a do VB com
        // essa tração · (L/VB)² · L/vão, L o comprimento inclinado.
        double l2 = 300 * 300 + 10 * 10;
        for (int j = 0; j < 2; j++)
        {
            // Column 0 is 20 °C, the EDS state. Column 1 is 50 °C, Δt = 30.
            double t = j == 0 ? 1000 : MudancaDeEstado(1000, 30, vb), h = t - 0.5 * Flecha(t, vb);
            Assert.Equal(h, l.TracaoTang[j], 0.01);
            Assert.Equal(Flecha(h, vb) * l2 / (vb * vb) * Math.Sqrt(l2) / 300, l.FlechaVao[j], 0.01);
        }

        string arq = Path.Combine(p.Raiz, "esticamento.xlsx");
        TabelaEsticamentoService.Gerar(arq, linhas, temps, "PROJ1", TipoCabo.Condutor);
        using var wb = new XLWorkbook(arq);
        var ws = wb.Worksheet("Esticamento");
        Assert.Equal("TABELA DE ESTICAMENTO — CABO CONDUTOR", ws.Cell(1, 1).GetString());
        Assert.StartsWith("TRAMO: T1", ws.Cell(5, 1).GetString());
        // Both strings are formatted under the current culture, so the comparison holds only if
        // the export uses the same culture.
        Assert.Equal(l.TracaoTang[1].ToString("0.0"), ws.Cell(6, 6).GetString());   // trações do tramo por temperatura
        Assert.Equal((2, 400.0, -10.0), (ws.Cell(8, 1).GetValue<int>(), ws.Cell(8, 3).GetDouble(), ws.Cell(8, 4).GetDouble()));
        Assert.Equal(linhas[1].FlechaVao[0], ws.Cell(8, 5).GetDouble());   // coluna da flecha em metros
        // An empty table is rejected instead of producing an empty sheet.
        Assert.Throws<InvalidOperationException>(() => TabelaEsticamentoService.Gerar(arq, [], temps, "PROJ1", TipoCabo.Condutor));
    }

    [Fact]
    public void ParaRaiosSomaOPesoDasEsferasDoVao()
    {
        using var p = Projeto();
        // Para-raios 1 e 2 m acima da fase: desnível 1 m. Esfera de 8 kgf no vão de 400 m: +0,02 kgf/m.
        var tramo = new TramoLocado
        {
            CriterioPR1 = "CRI-A", Estruturas = [Est(1, 0, 100), Est(2, 400, 100, distPR1: 2)],
            EsferasPR1 = [new EsferaSinalizacao { Progressiva = 200, Peso = 8, Diametro = 0.6 }],
        };

        var l = Assert.Single(TabelaEsticamentoService.Calcular([tramo], [20], TipoCabo.PR1, p.Caminho));

        // Desnível comes from the PR1 distances: 2 − 1 = 1 m.
        Assert.Equal((1.0, 1), (l.Desnivel, l.NumEsferasTramo));
        // Weight per metre with the sphere: 0.5 + 8/400 = 0.52 kgf/m.
        Assert.Equal(1000 - 0.52 * Flecha(1000, 400, 0.52), l.TracaoTang[0], 0.01);
        Assert.Empty(TabelaEsticamentoService.Calcular([tramo], [20], TipoCabo.Condutor, p.Caminho));   // condutor sem critério
    }
}
