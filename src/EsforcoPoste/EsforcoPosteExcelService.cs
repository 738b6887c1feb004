/*
 * Builds a one-sheet Excel workbook with one row per calculated structure and saves it to the
 * given path. Rows 1 and 2 hold a merged title band, the project name and the current date. Row 3
 * holds the 17 styled column headers, written through the local hdr helper. Each EsforcoPosteLinha
 * then fills one row from row 4 on, with optional values left blank when absent. A row whose
 * application percentage exceeds 100 gets an alert, and column formats, widths and frozen rows are
 * set once all data is written.
 */
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace JalsaFen;

/// <summary>
/// Port de Lista_Est_e_Cabo_e_PrinCabo.xlsx (SyriNix).
/// Folha LISTA com uma linha por estrutura calculada.
/// </summary>
public static class EsforcoPosteExcelService
{
    /// <summary>Gera workbook com a folha LISTA das estruturas calculadas.</summary>
    public static void Gerar(
        string caminhoSaida,
        List<EsforcoPosteLinha> linhas,
        string nomeProjeto = "")
    {
        // An empty list is rejected before any workbook is created, so no file is written; a null
        // list fails here on Count.
        if (linhas.Count == 0) throw new InvalidOperationException("Nenhuma estrutura calculada.");

        // The using declaration disposes the workbook when the method returns, after SaveAs has
        // run or after an exception.
        using var wb = new XLWorkbook();

        // ── Folha LISTA ──────────────────────────────────────────────────────
        var ws = wb.AddWorksheet("LISTA");

        var corEscuro = XLColor.FromHtml("#0D1A2E");
        var corOuro = XLColor.FromHtml("#CDBC2C");
        // Always writes to row 3 and reuses the two colours declared just above, so every header
        // cell gets the same bold, wrapped, bordered style.
        void hdr(int col, string txt)
        {
            var c = ws.Cell(3, col);
            c.Value = txt;
            c.Style.Font.Bold = true;
            c.Style.Font.FontColor = corEscuro;
            c.Style.Fill.BackgroundColor = corOuro;
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            c.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            c.Style.Alignment.WrapText = true;
            c.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            c.Style.Border.OutsideBorderColor = corEscuro;
        }

        // Linha de título branding
        ws.Range(1, 1, 1, 17).Merge();
        // The title spans columns 1 to 17, the same width as the table below.
        var tc = ws.Cell(1, 1);
        tc.Value = "CÁLCULO DE ESFORÇOS DOS POSTES DT — NBR 5422";
        tc.Style.Font.Bold = true;
        tc.Style.Font.FontSize = 14;
        tc.Style.Font.FontColor = XLColor.White;
        tc.Style.Fill.BackgroundColor = corEscuro;
        tc.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        tc.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        ws.Row(1).Height = 22;

        ws.Range(2, 1, 2, 8).Merge();
        var pc = ws.Cell(2, 1);
        // A null, empty or whitespace-only name shows a dash instead of a blank name.
        pc.Value = string.IsNullOrWhiteSpace(nomeProjeto) ? "Projeto: —" : $"Projeto: {nomeProjeto}";
        pc.Style.Font.Bold = true;
        pc.Style.Font.FontColor = corOuro;
        pc.Style.Fill.BackgroundColor = corEscuro;

        ws.Range(2, 9, 2, 17).Merge();
        var dc = ws.Cell(2, 9);
        // The date is written as text in day/month/year order from local time, not as an Excel
        // date value.
        dc.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
        dc.Style.Font.FontColor = XLColor.FromHtml("#B0BEC5");
        dc.Style.Fill.BackgroundColor = corEscuro;
        dc.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        ws.Row(2).Height = 16;

        // Cabeçalho da tabela (linha 3)
        hdr(1, "Número da Estrutura");
        hdr(2, "Tipo");
        hdr(3, "Altura Total (m)");
        hdr(4, "Vão à Vante (m)");
        hdr(5, "Vão Médio (m)");
        hdr(6, "Vão Regulador (m)");
        hdr(7, "Ângulo (°)");
        hdr(8, "Locação 1 ou 2");
        hdr(9, "Tração Máxima Para-raios (kgf)");
        hdr(10, "Tração Máxima Para-raios 2 (kgf)");
        hdr(11, "Tração Máxima Condutor (kgf)");
        hdr(12, "Carga Nominal Calculada (daN)");
        hdr(13, "Carga Nominal Dimensionada (daN)");
        hdr(14, "Limite Elástico");
        hdr(15, "Capacidade Efetiva (daN)");
        hdr(16, "Percentual de Aplicação");
        hdr(17, "Observações");
        ws.Row(3).Height = 32;

        // Linhas de dados (a partir da linha 4)
        int r = 4;
        var corAlt = XLColor.FromHtml("#EBF3FF");
        var corBorda = XLColor.FromHtml("#BBCCDD");
        var corAlerta = XLColor.FromHtml("#C0392B");

        foreach (var l in linhas)
        {
            // Data starts at row 4, so rows 4, 6, 8… get the alternate fill and rows 5, 7… stay
            // white.
            var bg = r % 2 == 0 ? corAlt : XLColor.White;
            // All 17 cells are styled before values are set, so cells left blank for missing
            // optional values still get fill and border.
            for (int c = 1; c <= 17; c++)
            {
                var cell = ws.Cell(r, c);
                cell.Style.Fill.BackgroundColor = bg;
                cell.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                cell.Style.Border.OutsideBorderColor = corBorda;
            }
            ws.Cell(r, 1).Value = l.Numero;
            ws.Cell(r, 2).Value = l.Tipo;
            ws.Cell(r, 3).Value = Math.Round(l.AlturaTotal, 2);
            ws.Cell(r, 4).Value = Math.Round(l.VaoVante, 2);
            ws.Cell(r, 5).Value = Math.Round(l.VaoMedio, 2);
            // The column headed as the ruling span is filled from VaoBasico.
            ws.Cell(r, 6).Value = Math.Round(l.VaoBasico, 2);
            ws.Cell(r, 7).Value = Math.Round(l.Angulo, 2);
            ws.Cell(r, 8).Value = l.LocacaoPoste;
            ws.Cell(r, 9).Value = Math.Round(l.TracaoMaximaParaRaios, 3);
            // Zero or negative values leave the cell empty rather than showing 0.
            if (l.TracaoMaximaParaRaios2 > 0)
                ws.Cell(r, 10).Value = Math.Round(l.TracaoMaximaParaRaios2, 3);
            ws.Cell(r, 11).Value = Math.Round(l.TracaoMaximaCondutor, 3);
            // Rounded to whole units to match the integer format set for column 12 further down.
            ws.Cell(r, 12).Value = Math.Round(l.EsforcoCalculado, 0);
            if (l.CargaNominalDimensionada > 0)
                ws.Cell(r, 13).Value = Math.Round(l.CargaNominalDimensionada, 2);
            ws.Cell(r, 14).Value = Math.Round(l.LimiteElastico, 2);
            if (l.CapacidadeEfetiva.HasValue)
                ws.Cell(r, 15).Value = Math.Round(l.CapacidadeEfetiva.Value, 2);
            bool sobrecarregado = false;
            if (l.PercentualAplicacao.HasValue)
            {
                var pcell = ws.Cell(r, 16);
                pcell.Value = Math.Round(l.PercentualAplicacao.Value, 1);
                // The test uses the unrounded value and is strictly greater than 100: 100.04
                // displays as 100.0 but is flagged, while exactly 100 is not.
                sobrecarregado = l.PercentualAplicacao.Value > 100;
                if (sobrecarregado)
                {
                    pcell.Style.Font.Bold = true;
                    pcell.Style.Font.FontColor = corAlerta;
                }
            }
            // The alert text in column 17 appears only for flagged rows; all other rows leave
            // column 17 empty.
            if (sobrecarregado)
            {
                var oc = ws.Cell(r, 17);
                oc.Value = "VERIFICAR — carga acima da capacidade dimensionada";
                oc.Style.Font.Bold = true;
                oc.Style.Font.FontColor = corAlerta;
            }
            r++;
        }

        // Numeric formatting
        var fmtDec = "#,##0.00";
        // These formats are applied per column after the data, so they cover every row, including
        // cells filled later by hand.
        foreach (var col in new[] { 3, 4, 5, 6, 7, 9, 10, 11, 13, 14, 15 })
            ws.Column(col).Style.NumberFormat.Format = fmtDec;
        ws.Column(12).Style.NumberFormat.Format = "#,##0";
        // The format adds a literal percent sign without multiplying by 100, so a stored 87.5
        // displays as 87.5%.
        ws.Column(16).Style.NumberFormat.Format = "0.0\"%\"";

        // Column widths
        ws.Column(1).Width = 8;
        ws.Column(2).Width = 10;
        ws.Column(3).Width = 11;
        ws.Column(4).Width = 10;
        ws.Column(5).Width = 10;
        ws.Column(6).Width = 11;
        ws.Column(7).Width = 9;
        ws.Column(8).Width = 9;
        ws.Column(9).Width = 12;
        ws.Column(10).Width = 12;
        ws.Column(11).Width = 12;
        ws.Column(12).Width = 12;
        ws.Column(13).Width = 12;
        ws.Column(14).Width = 10;
        ws.Column(15).Width = 13;
        ws.Column(16).Width = 12;
        ws.Column(17).Width = 30;
        // Freezing three rows keeps the title, project/date band and headers visible while
        // scrolling.
        ws.SheetView.FreezeRows(3);

        // The file is written only here, after all styling; an invalid or locked path throws from
        // this call.
        wb.SaveAs(caminhoSaida);
    }
}
