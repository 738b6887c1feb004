using ClosedXML.Excel;

namespace JalsaFen.Tests;

public class EsforcoPosteCalculoServiceTests
{
    [Fact]
    public void EsforcoDeUmPosteDeAnguloEPlanilha()
    {
        using var p = CaboDeTeste.Projeto(c => c.TempInicial = 20);   // sem vento, tração máxima = EDS = 1000 kgf
        var crit = CriterioService.Carregar(p.Caminho, "CRI-A");
        var cabo = CaboCatalogo.Carregar().Single(k => k.Nome == crit.CaboSelecionado);
        var pv = new ParametrosVentoModel
        {
            Kr = 1, Kd = 1, Hm = 10, N = 10, Vb = 30, Tc = 15, Fe = 1, Cxc = 1, Cxi = 1.2, Ks = 1.1,
            AnguloIncidenciaVento = 90, NumCabosFase = 1, AreaIsolador = 0.1, NumCircuitos = 1,
        };
        // Poste de 12 m engastado 1,8 m, seção de 0,3 m; fases a 8; 8,5 e 9 m; vão médio 100 m; deflexão 30°.
        var linha = new EsforcoPosteLinha
        {
            Numero = 7, Tipo = "N1", AlturaTotal = 12, Engastamento = 1.8, TopoFaceA = 0.3, BaseFaceA = 0.3, TopoFaceB = 0.3,
            BaseFaceB = 0.3, VaoMedio = 100, Angulo = 30, AlturaUtil = 8, DistF1F2 = 0.5, DistF2F3 = 0.5, CargaPosteCatalogo = 600,
        };

        // The wind base is computed once from pv and passed to Calcular, which fills linha in
        // place.
        var vento = EsforcoPosteCalculoService.CalcularVentoBase(pv);
        EsforcoPosteCalculoService.Calcular(pv, vento, linha, crit, cabo, null, null);

        // Vp = Kr·Kd·(Hm/10)^(1/n)·Vb = 30 m/s; qo = ½·ρ(15 °C, nível do mar)·Vp²·0,101972.
        double qo = 0.5 * (1.293 / (1 + 0.00367 * 15)) * 30 * 30 * 0.101972;
        Assert.Equal(qo, vento.PressaoDinamicaQo, 1e-9);
        Assert.Equal(1000, linha.TracaoMaximaCondutor, 0.002);
        // Momentos ÷ altura livre 12 − 1,8 − 0,2 = 10 m; fases somam 25,5 m. Terços de 4 m com centro a 10, 6 e 2 m: cada um
        // 0,101972·qo·1,85·área (0,3 × 4 = 1,2 m²), braço alt − 1,8 (Σ área·braço = 1,2 · 12,6 = 15,12); por fase, cabo
        // qo·100·0,02, isolador 1,2·0,1·qo e deflexão 2·1000·sen 15°. Vezes Ks = 1,1.
        double m = (0.101972 * qo * 1.85 * 15.12 + 2.12 * qo * 25.5 + 2000 * Math.Sin(Math.PI / 12) * 25.5) / 10;
        // Here 2.12 is the cable term 100·0.02 plus the insulator term 1.2·0.1, both per unit of
        // qo. The Math.Round shows EsforcoCalculado is a whole number.
        Assert.Equal(Math.Round(1.1 * m), linha.EsforcoCalculado);
        // Locação 1: capacidade = limite elástico (1) · carga do catálogo / 2.
        Assert.Equal((300.0, true), (linha.CapacidadeEfetiva.Value, linha.Sobrecarregado));
        // The percentage is effort/300·100, written here as effort/3.
        Assert.Equal(linha.EsforcoCalculado / 3, linha.PercentualAplicacao.Value, 1e-9);

        string arq = Path.Combine(p.Raiz, "esforcos.xlsx");
        EsforcoPosteExcelService.Gerar(arq, [linha], "PROJ1");
        using var wb = new XLWorkbook(arq);
        var ws = wb.Worksheet("LISTA");
        // Row 4 is the first data row. Columns 11, 12, 13, 15 and 16 hold tension, effort,
        // catalogue load, capacity and the percentage rounded to one decimal.
        Assert.Equal((7, "N1", 1000.0, linha.EsforcoCalculado, 600.0, 300.0, Math.Round(linha.PercentualAplicacao.Value, 1)),
            (ws.Cell(4, 1).GetValue<int>(), ws.Cell(4, 2).GetString(), ws.Cell(4, 11).GetDouble(), ws.Cell(4, 12).GetDouble(),
             ws.Cell(4, 13).GetDouble(), ws.Cell(4, 15).GetDouble(), ws.Cell(4, 16).GetDouble()));
        Assert.True(ws.Cell(4, 10).IsEmpty());   // sem segundo para-raios
        // An overloaded post gets a text starting with VERIFICAR in column 17.
        Assert.StartsWith("VERIFICAR", ws.Cell(4, 17).GetString());
        // An empty list throws instead of producing an empty sheet.
        Assert.Throws<InvalidOperationException>(() => EsforcoPosteExcelService.Gerar(arq, [], "PROJ1"));
    }

    [Fact]
    public void CapacidadeNaLocacao2ESemCargaNominal()
    {
        var l = new EsforcoPosteLinha { LocacaoPoste = 2, EsforcoCalculado = 400, CargaNominalDimensionada = 600, LimiteElastico = 0.8 };
        EsforcoPosteCalculoService.CalcularCapacidade(l);
        Assert.Equal((480.0, false), (l.CapacidadeEfetiva.Value, l.Sobrecarregado));   // 0,8·600, sem ÷ 2
        l.CargaNominalDimensionada = 0;
        EsforcoPosteCalculoService.CalcularCapacidade(l);
        // A zero nominal load leaves the percentage null rather than dividing by zero.
        Assert.Null(l.PercentualAplicacao);
    }
}
