/*
 * Checks a list of located structures for problems and writes them to a styled, single-sheet Excel
 * report. Validar only inspects the inputs and returns counts with warnings and errors. Gerar
 * writes a title, a subtitle and a header in rows 1 to 3, then one 18-column row per
 * EstruturaGlobal from row 4. For each row it finds the nearest alignment vertex by progressive.
 * When a project path is given, it also reads catalog models from the project's structure files
 * through two caches that live only for that call. The catalog's angle and span limits feed the
 * percentage columns, and number formats, widths and the frozen header are applied once after all
 * rows exist.
 */
using System.Globalization;
using System.IO;
using ClosedXML.Excel;

namespace JalsaFen;

// ---------------------------------------------------------------------------
// E2 — Relatório de Locação Excel
// ---------------------------------------------------------------------------

public sealed record ValidacaoResumo(
    int TotalTramos,
    int TotalEstruturas,
    List<string> Avisos,
    List<string> Erros)
{
}

public static class ResumoLocacaoService
{
    /// <summary>
    /// A structure is treated as standing on a vertex only when their progressives differ by at
    /// most this many metres. With a vertex at 1234.50, a structure at 1234.58 (distance 0.08)
    /// matches, while one at 1234.65 (distance 0.15) gets no vertex.
    /// </summary>
    private const double TolerenciaVerticeM = 0.1; // 10 cm

    private static readonly CultureInfo BR = CultureInfo.GetCultureInfo("pt-BR");

    // ------------------------------------------------------------------
    // Validação pré-geração
    // ------------------------------------------------------------------

    public static ValidacaoResumo Validar(
        List<TramoLocado> tramos,
        List<EstruturaGlobal> locacao)
    {
        // Errors are produced only for an empty location list; every other check adds a warning
        // and lets generation go on.
        var avisos = new List<string>();
        var erros  = new List<string>();

        // Returns at once with zero structures, so none of the warning checks run; TotalTramos
        // still reports the full tramo count.
        if (locacao.Count == 0)
        {
            erros.Add("Nenhuma estrutura encontrada nos tramos.");
            return new ValidacaoResumo(tramos.Count, 0, avisos, erros);
        }

        // Tramos sem critério
        var semCriterio = tramos
            .Where(t => string.IsNullOrEmpty(t.Criterio))
            .Select(t => t.NomeTramo)
            .ToList();
        if (semCriterio.Count > 0)
            avisos.Add($"Tramo(s) sem critério (VM/VG estarão vazios): {string.Join(", ", semCriterio)}");

        // Estruturas sem UTM
        int semUtm = locacao.Count(g => g.Estrutura.UtmX == 0 && g.Estrutura.UtmY == 0);
        // A structure counts as lacking UTM only when both X and Y are exactly zero, whereas Gerar
        // blanks each coordinate on its own when that one is zero.
        if (semUtm > 0)
            avisos.Add($"{semUtm} estrutura(s) sem coordenadas UTM (colunas UTM-X/Y ficarão em branco).");

        // Estruturas sem VM/VG
        int semVm = locacao.Count(g => double.IsNaN(g.VM));
        int semVg = locacao.Count(g => double.IsNaN(g.VG));
        if (semVm > 0) avisos.Add($"{semVm} estrutura(s) sem VM calculado.");
        if (semVg > 0) avisos.Add($"{semVg} estrutura(s) sem VG calculado.");

        // Progressivas duplicadas
        var progressivas = locacao
            .GroupBy(g => (long)Math.Round(g.Estrutura.Progressiva * 10)) // granularidade 0,1 m
            .Where(gr => gr.Count() > 1)
            .Select(gr => gr.First().Estrutura.Progressiva.ToString("F1", CultureInfo.InvariantCulture))
            .ToList();
        // Progressives are grouped after rounding to tenths of a metre, so 100.02 and 100.04 both
        // land in group 1000 and are reported once as "100.0", taken from the group's first
        // member.
        if (progressivas.Count > 0)
            avisos.Add($"Progressivas duplicadas detectadas: {string.Join(", ", progressivas)} m");

        // Tramos sem estruturas
        var tramoSemEstr = tramos.Where(t => t.Estruturas.Count == 0).Select(t => t.NomeTramo).ToList();
        // An empty tramo only yields a warning here; it adds nothing to the structure count, which
        // comes from locacao.
        if (tramoSemEstr.Count > 0)
            avisos.Add($"Tramo(s) sem estruturas (ignorados): {string.Join(", ", tramoSemEstr)}");

        return new ValidacaoResumo(tramos.Count, locacao.Count, avisos, erros);
    }

    // ------------------------------------------------------------------
    // Geração do arquivo Excel
    // ------------------------------------------------------------------

    public static void Gerar(
        string caminhoSaida,
        List<EstruturaGlobal> locacao,
        string nomeProjeto = "",
        List<VerticeAlinhamento>? vertices = null,
        string? caminhoProjeto = null)
    {
        // Rejects the same empty case that Validar reports as an error, so an empty report file is
        // never written.
        if (locacao.Count == 0)
            throw new InvalidOperationException("Nenhuma estrutura na locação.");

        // Null results are cached as well, so each type, and each type plus rounded height, scans
        // the project's structure files at most once per report, even when nothing matches.
        var cacheCatalogo = new Dictionary<string, EstruturaModel?>();
        var cacheCatalogoPorAltura = new Dictionary<(string, double), EstruturaModel?>();

        // The workbook is disposed when the method ends, which is why SaveAs is the last step
        // inside it.
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Locação");

        var corEscuro = XLColor.FromHtml("#0D1A2E");
        var corOuro   = XLColor.FromHtml("#CDBC2C");

        // Título
        ws.Range(1, 1, 1, 18).Merge();
        // The merge spans columns 1 to 18, the same width as the header and data rows.
        var cellTitle = ws.Cell(1, 1);
        cellTitle.Value = "RESUMO DA LOCAÇÃO";
        cellTitle.Style.Font.Bold     = true;
        cellTitle.Style.Font.FontSize = 14;
        cellTitle.Style.Font.FontColor = XLColor.White;
        cellTitle.Style.Fill.BackgroundColor = corEscuro;
        cellTitle.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        cellTitle.Style.Alignment.Vertical   = XLAlignmentVerticalValues.Center;
        ws.Row(1).Height = 22;

        // Subtítulo
        ws.Range(2, 1, 2, 9).Merge();
        // The subtitle band is split, with the project across columns 1 to 9 and the date across
        // 10 to 18. A blank or whitespace-only name shows a dash.
        var cellSub = ws.Cell(2, 1);
        cellSub.Value = string.IsNullOrWhiteSpace(nomeProjeto)
            ? "Projeto: —"
            : $"Projeto: {nomeProjeto}";
        cellSub.Style.Font.Bold      = true;
        cellSub.Style.Font.FontColor = corOuro;
        cellSub.Style.Fill.BackgroundColor = corEscuro;

        ws.Range(2, 10, 2, 18).Merge();
        var cellData = ws.Cell(2, 10);
        // Uses the machine's current local date in day/month/year form.
        cellData.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
        cellData.Style.Font.FontColor = XLColor.FromHtml("#B0BEC5");
        cellData.Style.Fill.BackgroundColor = corEscuro;
        cellData.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        ws.Row(2).Height = 16;

        // Cabeçalho de colunas
        void SetHdr(int col, string txt)
        {
            var c = ws.Cell(3, col);
            c.Value = txt;
            c.Style.Font.Bold      = true;
            c.Style.Font.FontColor = corEscuro;
            c.Style.Fill.BackgroundColor = corOuro;
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            c.Style.Alignment.Vertical   = XLAlignmentVerticalValues.Center;
            c.Style.Alignment.WrapText   = true;
            c.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            c.Style.Border.OutsideBorderColor = corEscuro;
        }

        // The data loop writes cells by these column indexes. Columns 12, 14 and 17 hold the VM,
        // VG and angle percentages, so any change to the header text must be matched there and in
        // the format list below.
        SetHdr(1,  "Nº");
        SetHdr(2,  "Tipo");
        SetHdr(3,  "Hu (m)");
        SetHdr(4,  "Altura Total (m)");
        SetHdr(5,  "Carga Poste (daN)");
        SetHdr(6,  "Vão Vante (m)");
        SetHdr(7,  "Cota (m)");
        SetHdr(8,  "UTM-X");
        SetHdr(9,  "UTM-Y");
        SetHdr(10, "Progressiva (m)");
        SetHdr(11, "VM (m)");
        SetHdr(12, "Aplicação");
        SetHdr(13, "VG (m)");
        SetHdr(14, "Aplicação");
        SetHdr(15, "Vértice");
        SetHdr(16, "Ângulo");
        SetHdr(17, "Aplicação");
        SetHdr(18, "Custo (R$)");
        ws.Row(3).Height = 28;

        // Dados
        int row = 4;
        var corAlt   = XLColor.FromHtml("#EBF3FF");
        var corBorda = XLColor.FromHtml("#BBCCDD");

        foreach (var g in locacao)
        {
            var e = g.Estrutura;
            // Parity of the sheet row drives the banding: the first data row is 4, which is even,
            // so it gets the light blue, row 5 is white, and so on.
            var bg = row % 2 == 0 ? corAlt : XLColor.White;

            // Aplica fundo e borda em todas as 18 colunas desta linha de uma vez
            for (int c2 = 1; c2 <= 18; c2++)
            {
                // Every column is styled even when its value stays empty, so blank cells keep the
                // band colour and border.
                var cell2 = ws.Cell(row, c2);
                cell2.Style.Fill.BackgroundColor = bg;
                cell2.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                cell2.Style.Border.OutsideBorderColor = corBorda;
            }

            // Preenchimento dos valores
            ws.Cell(row, 1).Value  = e.Numero;
            ws.Cell(row, 2).Value  = e.Tipo;
            ws.Cell(row, 3).Value  = Math.Round(e.AlturaUtil,      2);

            // Height, load and span are written only when they are positive; zero or negative
            // leaves the cell blank rather than showing 0.
            if (e.AlturaTotalPoste > 0)
                ws.Cell(row, 4).Value = Math.Round(e.AlturaTotalPoste, 2);

            if (e.CargaPoste > 0)
                ws.Cell(row, 5).Value = Math.Round(e.CargaPoste, 2);

            if (g.Vao > 0)
                ws.Cell(row, 6).Value = Math.Round(g.Vao, 2);

            ws.Cell(row, 7).Value  = Math.Round(e.CotaTerreno,      2);

            // Each coordinate is checked on its own, so a structure with only UTM-Y set still
            // shows its Y.
            if (e.UtmX != 0) ws.Cell(row, 8).Value  = Math.Round(e.UtmX, 2);
            if (e.UtmY != 0) ws.Cell(row, 9).Value  = Math.Round(e.UtmY, 2);

            ws.Cell(row, 10).Value = Math.Round(e.Progressiva,      2);

            // ------ Cálculo de ângulo de vértice ------
            // Encontra o vértice mais próximo pela progressiva da estrutura
            var verticeProximo = ResumoLocacaoService.EncontrarVertice(vertices, e.Progressiva);
            // Only the magnitude of the deflection enters the percentages, so a left and a right
            // vertex of equal size give the same application. With no vertex within tolerance, the
            // angle used is 0.
            double anguloVertice = verticeProximo != null ? Math.Abs(verticeProximo.AnguloDeflexao) : 0.0;

            // Lê o catálogo em cache (uma leitura por tipo, não por árvore)
            EstruturaModel? catalogoModel = string.IsNullOrEmpty(caminhoProjeto)
                ? null
                : ResumoLocacaoService.BuscarCatalogo(caminhoProjeto, e.Tipo, cacheCatalogo);

            // VM + aplicação VM
            if (!double.IsNaN(g.VM))
            {
                // VM is written whenever it was computed. Its percentage appears only when a
                // catalog model for the type exists and the limits service returns a value; a null
                // result leaves column 12 blank.
                ws.Cell(row, 11).Value = Math.Round(g.VM, 2);

                if (catalogoModel != null)
                {
                    // Baseado no ângulo
                    var appAngloVM = ResumoLocacaoService.CalcularPercentualAplicacao(
                        anguloVertice, g.VM,
                        catalogoModel.MenorAngulo, catalogoModel.MaiorAngulo,
                        catalogoModel.VaoMedioMenorAngulo, catalogoModel.VaoMedioMaiorAngulo);
                    if (appAngloVM.HasValue)
                        ResumoLocacaoService.EscreverAplicacao(ws.Cell(row, 12), appAngloVM.Value);
                }
            }

            // VG + aplicação VG
            if (!double.IsNaN(g.VG))
            {
                ws.Cell(row, 13).Value = Math.Round(g.VG, 2);

                if (catalogoModel != null)
                {
                    // Same path as VM, but the span limits passed are the catalog's gravante
                    // values, and the result goes to column 14.
                    var appAngloVG = ResumoLocacaoService.CalcularPercentualAplicacao(
                        anguloVertice, g.VG,
                        catalogoModel.MenorAngulo, catalogoModel.MaiorAngulo,
                        catalogoModel.VaoGravanteMenorAngulo, catalogoModel.VaoGravanteMaiorAngulo);
                    if (appAngloVG.HasValue)
                        ResumoLocacaoService.EscreverAplicacao(ws.Cell(row, 14), appAngloVG.Value);
                }
            }

            // Vértice + ângulo + aplicação de ângulo
            if (verticeProximo != null)
            {
                // Name and signed angle are shown for any vertex within tolerance, even when no
                // catalog model was found; only the percentage in column 17 needs the catalog.
                ws.Cell(row, 15).Value = verticeProximo.Nome;
                ws.Cell(row, 16).Value = ResumoLocacaoService.FormatarAngulo(verticeProximo.AnguloDeflexao);

                if (catalogoModel != null)
                {
                    // Rates the absolute deflection against the catalog's smallest and largest
                    // angle.
                    var appAng = ResumoLocacaoService.CalcularPercentualAngulo(
                        anguloVertice, catalogoModel.MenorAngulo, catalogoModel.MaiorAngulo);
                    if (appAng.HasValue)
                        ResumoLocacaoService.EscreverAplicacao(ws.Cell(row, 17), appAng.Value);
                }
            }

            // ------ Custo da estrutura -----
            // Custo do catálogo por tipo e altura útil; vazio se sem custo
            var catModelPorAltura = string.IsNullOrEmpty(caminhoProjeto)
                ? null
                : ResumoLocacaoService.BuscarCatalogoPorAltura(caminhoProjeto, e.Tipo, e.AlturaUtil, cacheCatalogoPorAltura);

            // The cost comes from a separate lookup that needs a catalog file of the same type
            // whose AlturaUtil is within 0.01 of the structure's. Its CustoEstrutura must parse
            // and be positive; otherwise column 18 stays blank.
            if (catModelPorAltura != null
                && LimitesEstruturaService.TryParseNum(catModelPorAltura.CustoEstrutura, out double precoUnit)
                && precoUnit > 0)
            {
                ws.Cell(row, 18).Value = Math.Round(precoUnit, 2);
            }

            // Rows advance one per structure, with no gaps, in the order of locacao.
            row++;
        }

        // Formatação de números por coluna inteira (aplica a todos os cells da coluna)
        const string fmtDec = "#,##0.00";
        const string fmtUtm = "#,##0.000";
        // Formats are set on whole columns after the loop, so they cover every data row; the title
        // and header rows hold text, which these formats leave unchanged.
        foreach (var col in new int[] { 3, 4, 5, 6, 7, 10, 11, 13 })
            ws.Column(col).Style.NumberFormat.Format = fmtDec;
        ws.Column(8).Style.NumberFormat.Format = fmtUtm;
        ws.Column(9).Style.NumberFormat.Format = fmtUtm;
        // Percentages are stored as plain numbers such as 85.3, not 0.853, so the % is a literal
        // suffix; Excel's own percent format would multiply the value by 100.
        ws.Column(12).Style.NumberFormat.Format = "0.0\"%\"";
        ws.Column(14).Style.NumberFormat.Format = "0.0\"%\"";
        ws.Column(17).Style.NumberFormat.Format = "0.0\"%\"";
        ws.Column(18).Style.NumberFormat.Format = "\"R$\" #,##0.00";

        // Largura de colunas
        ws.Column(1).Width  = 6;
        ws.Column(2).Width  = 8;
        ws.Column(3).Width  = 9;
        ws.Column(4).Width  = 12;
        ws.Column(5).Width  = 13;
        ws.Column(6).Width  = 13;
        ws.Column(7).Width  = 10;
        ws.Column(8).Width  = 14;
        ws.Column(9).Width  = 14;
        ws.Column(10).Width = 14;
        ws.Column(11).Width = 9;
        ws.Column(12).Width = 11;
        ws.Column(13).Width = 9;
        ws.Column(14).Width = 11;
        ws.Column(15).Width = 10;
        ws.Column(16).Width = 10;
        ws.Column(17).Width = 11;
        ws.Column(18).Width = 13;

        // Congela cabeçalho
        ws.SheetView.FreezeRows(3);

        // Saving happens only after every row and format is in place, so an exception earlier in
        // the method leaves no file behind.
        wb.SaveAs(caminhoSaida);
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// Busca o modelo de catálogo pelo tipo (case-insensitive) em todos os arquivos
    /// da pasta Estrutura/. Resultado é cacheado num Dictionary para evitar N leituras.
    /// </summary>
    private static EstruturaModel? BuscarCatalogo(
        string caminhoProjeto,
        string tipo,
        Dictionary<string, EstruturaModel?> cache)
    {
        // The cache key is the type string exactly as given, while file matching ignores case.
        // "ES1" and "es1" therefore share the same file but get separate cache entries.
        if (cache.TryGetValue(tipo, out var cached)) return cached;

        EstruturaModel? result = null;
        foreach (var arquivo in EstruturaService.ListarArquivos(caminhoProjeto))
        {
            // A file matches when its name without extension equals the type, ignoring case, so a
            // type "es1" matches a file named ES1 with any extension.
            if (!Path.GetFileNameWithoutExtension(arquivo)
                    .Equals(tipo, StringComparison.OrdinalIgnoreCase))
                continue;

            result = EstruturaService.Carregar(arquivo);
            // If a matching file fails to load, the search moves on to the next match; the first
            // one that loads wins.
            if (result != null) break;
        }

        cache[tipo] = result;
        return result;
    }

    /// <summary>
    /// Busca o modelo de catálogo por Tipo + AlturaUtil exatos.
    /// Chave de cache: (tipo, altura arredondada a 2 casas).
    /// </summary>
    private static EstruturaModel? BuscarCatalogoPorAltura(
        string caminhoProjeto,
        string tipo,
        double alturaUtil,
        Dictionary<(string, double), EstruturaModel?> cache)
    {
        // The key rounds the height to two decimals, while the match below accepts any difference
        // under 0.01. A structure height of 12.004 uses key (tipo, 12.0) and matches a catalog
        // height of "12", since the difference is 0.004.
        var chave = (tipo, Math.Round(alturaUtil, 2));
        if (cache.TryGetValue(chave, out var cached)) return cached;

        EstruturaModel? result = null;
        foreach (var arquivo in EstruturaService.ListarArquivos(caminhoProjeto))
        {
            if (!Path.GetFileNameWithoutExtension(arquivo)
                    .Equals(tipo, StringComparison.OrdinalIgnoreCase))
                continue;

            var model = EstruturaService.Carregar(arquivo);
            // Files whose AlturaUtil does not parse or differs by 0.01 or more are skipped, and
            // the scan continues with the next file of the same name.
            if (model != null
                && LimitesEstruturaService.TryParseNum(model.AlturaUtil, out double altCat)
                && Math.Abs(altCat - alturaUtil) < 0.01)
            {
                result = model;
                break;
            }
        }

        cache[chave] = result;
        return result;
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// Retorna o percentual de aplicação (valor_projeto / limite × 100).
    /// </summary>
    private static double? CalcularPercentualAplicacao(
        double anguloAtual,
        double valorAtual,
        string menorAnguloStr,
        string maiorAnguloStr,
        string limiteMenorStr,
        string limiteMaiorStr)
    {
        // Passes straight through to LimitesEstruturaService; a null result means Gerar writes no
        // percentage.
        return LimitesEstruturaService.PercentualAplicacao(
            anguloAtual, valorAtual,
            menorAnguloStr, maiorAnguloStr,
            limiteMenorStr, limiteMaiorStr);
    }

    /// <summary>
    /// Retorna o percentual do ângulo do vértice dentro do intervalo do catálogo.
    /// </summary>
    private static double? CalcularPercentualAngulo(
        double anguloAtual,
        string menorAnguloStr,
        string maiorAnguloStr)
    {
        // Also a direct pass-through; a null result leaves the angle application column blank.
        return LimitesEstruturaService.PercentualAngulo(
            anguloAtual, menorAnguloStr, maiorAnguloStr);
    }

    /// <summary>
    /// Escreve o percentual em uma célula e destaca o texto em vermelho
    /// se o valor ultrapassar 100%.
    /// </summary>
    private static void EscreverAplicacao(IXLCell celula, double percentual)
    {
        // The cell keeps one decimal, but the highlight tests the unrounded value, so 100.04 shows
        // as 100.0 yet is still drawn in bold red.
        celula.Value = Math.Round(percentual, 1);
        if (percentual > 100.0)
        {
            celula.Style.Font.Bold      = true;
            celula.Style.Font.FontColor = XLColor.FromHtml("#C0392B");
        }
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// Localiza o vértice mais próximo (por progressiva) da estrutura informada,
    /// dentro de uma tolerância de <see cref="TolerenciaVerticeM"/> metros.
    /// Retorna null se nenhum vértice estiver dentro da tolerância.
    /// </summary>
    public static VerticeAlinhamento? EncontrarVertice(
        List<VerticeAlinhamento>? vertices,
        double progressivaEstrutura)
    {
        // A missing or empty vertex list means no structure is ever matched to a vertex.
        if (vertices is null || vertices.Count == 0) return null;

        VerticeAlinhamento? best = null;
        double bestDist = double.MaxValue;
        foreach (var v in vertices)
        {
            // A linear scan over all vertices; the strict < keeps the earlier vertex when two are
            // equally distant.
            double d = Math.Abs(v.Progressiva - progressivaEstrutura);
            if (d < bestDist) { bestDist = d; best = v; }
        }
        // The tolerance is checked only against the closest vertex, after the scan.
        return bestDist <= TolerenciaVerticeM ? best : null;
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// Converte graus decimais em string sexagesimal com sinal:
    /// Positivo = Esquerda (E), Negativo = Direita (D). Ex: "48°32'15" E" ou "48°32'15" D".
    /// </summary>
    private static string FormatarAngulo(double anguloDeflexao)
    {
        // Deflections smaller than 0.001 degrees in magnitude print as zero with no side letter.
        if (Math.Abs(anguloDeflexao) < 0.001)
            return "0°00'00\"";

        bool esquerda       = anguloDeflexao > 0;
        double absVal       = Math.Abs(anguloDeflexao);
        // Degrees and minutes are truncated and seconds rounded. For 48.5375: degrees 48, 0.5375 ×
        // 60 = 32.25 gives minutes 32, and 0.25 × 60 = 15 gives seconds, so the result is
        // 48°32'15" E.
        int graus    = (int)absVal;
        int minutos  = (int)((absVal - graus) * 60);
        double segundos = Math.Round(((absVal - graus) * 60 - minutos) * 60, 0);
        return $"{graus}°{minutos:D2}'{segundos:F0}\" {(esquerda ? "E" : "D")}";
    }
}
