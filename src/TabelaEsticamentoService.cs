/*
 * Computes an esticamento table for one cable type, either the conductor or one of the two shield
 * wires, and exports it as an .xlsx workbook. Calcular merges the structures of every tramo by
 * progressive and drops near-duplicate positions. For each consecutive pair it finds the owning
 * tramo, loads that tramo's criterion and cable, and gets a reference tension from GetCarga2. It
 * then runs that tension through the Mudest cubic solver at each requested temperature. Gerar
 * takes the rows Calcular produced, with the same temperature array, and writes the esticamento
 * sheet followed by a technical summary sheet built from the criterion and cable carried on each
 * row. All members are static, and the only shared state is the read-only constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JalsaFen
{
    // ============================================================================
    // TabelaEsticamentoService — cálculo da tabela de esticamento
    // ============================================================================
    // Calcula, vão a vão, as trações e flechas de cada temperatura e exporta a
    // tabela em .xlsx (aba de esticamento + aba de resumo técnico).
    //
    // A grade é DINÂMICA: as colunas de flecha se ajustam exatamente ao número
    // de temperaturas selecionadas.
    // ============================================================================
    public static class TabelaEsticamentoService
    {
        /// <summary>
        /// Tolerance in progressive units, used in three places: deciding that two structures are
        /// the same position, matching a span's ends to a tramo's consecutive structures, and
        /// widening the window that collects marker spheres onto a span.
        /// </summary>
        private const double TolProg = 0.5;
        private static readonly CultureInfo BR = CultureInfo.GetCultureInfo("pt-BR");

        /// <summary>
        /// Returns one row per consecutive pair of distinct structures for which a criterion, a
        /// cable with positive weight and a positive reference tension can all be found. Pairs
        /// failing any of these are skipped silently, so the result can have gaps. Each row's
        /// per-temperature arrays have exactly temps.Length entries, in the order of temps.
        /// </summary>
        public static List<LinhaEsticamento> Calcular(
            List<TramoLocado> tramos, double[] temps, TipoCabo tipoCabo,
            string caminhoProjeto)
        {
            // Nothing to compute without structures or temperatures. An empty list is returned
            // instead of throwing, and Gerar then rejects it.
            if (tramos.Count == 0 || temps.Length == 0)
                return new List<LinhaEsticamento>();

            // Coleta todas as estruturas de todos os tramos e ordena por progressiva.
            var allEstruturas = tramos
                .SelectMany(t => t.Estruturas.Select(e => (e, t)))
                .OrderBy(x => x.e.Progressiva)
                .ToList();

            // Remove progressivas duplicadas (mesma torre nova em locações de tramos adjacentes).
            var unique = new List<(EstruturaLocada e, TramoLocado t)>();
            // Each item is compared only with the last kept item, so a run like 1000.0, 1000.4,
            // 1000.8 keeps 1000.0 and 1000.8. LINQ OrderBy is stable, so when two tramos share a
            // tower, the copy from the earlier tramo in the list is the one kept.
            foreach (var item in allEstruturas)
            {
                if (unique.Count == 0
                    || Math.Abs(unique[unique.Count - 1].e.Progressiva - item.e.Progressiva) >= TolProg)
                    unique.Add(item);
            }

            int n = unique.Count;
            // A span needs two distinct structures; a single tower, or several within tolerance of
            // each other, yields no rows.
            if (n < 2) return new List<LinhaEsticamento>();

            // The catalog is loaded once per call and searched by cable name for each span.
            var catalogo = CaboCatalogo.Carregar();
            int nT = temps.Length;

            var resultado = new List<LinhaEsticamento>();
            // Span i runs from unique[i] to unique[i + 1], so n structures give at most n - 1
            // rows.
            for (int i = 0; i < n - 1; i++)
            {
                // The tramo for the span is looked up by matching both end progressives. If no
                // tramo has those two structures as neighbours, the tramo stored with the first
                // end is used.
                var (e1, _) = unique[i];
                var (e2, _) = unique[i + 1];

                // Descobre o tramo correto usando progressivas (mais confiável que índices).
                TramoLocado tramo = EncontrarTramoDoVao(tramos, e1.Progressiva, e2.Progressiva) ?? unique[i].t;

                // Critério e cabo do tramo (selecionados no diálogo de critérios)
                string critName = tipoCabo switch
                {
                    TipoCabo.Condutor => tramo.Criterio,
                    TipoCabo.PR1 => tramo.CriterioPR1,
                    TipoCabo.PR2 => tramo.CriterioPR2,
                    _ => tramo.Criterio,
                } ?? "";
                // A null criterion name was coalesced to an empty string above, so a tramo with no
                // criterion for this cable type is skipped here.
                if (string.IsNullOrEmpty(critName)) continue;

                // The criterion is loaded by name from the project path for every span. A null
                // result skips the span.
                var crit = CriterioService.Carregar(caminhoProjeto, critName);
                if (crit == null) continue;

                var cabo = catalogo.FirstOrDefault(c => c.Nome == crit.CaboSelecionado);
                // A zero or negative unit weight would make the catenary parameter below
                // undefined, so such spans are skipped.
                if (cabo == null || cabo.Peso <= 0) continue;

                // Shield wires use their own stored attachment heights. The conductor height is
                // terrain elevation plus the structure's useful height. Only the difference
                // between the two ends, the desnivel, is used later.
                double h1, h2;
                if (tipoCabo == TipoCabo.PR1)
                { h1 = e1.AlturaCaboPR1; h2 = e2.AlturaCaboPR1; }
                else if (tipoCabo == TipoCabo.PR2)
                { h1 = e1.AlturaCaboPR2; h2 = e2.AlturaCaboPR2; }
                else
                { h1 = e1.CotaTerreno + e1.AlturaUtil; h2 = e2.CotaTerreno + e2.AlturaUtil; }

                // The span is the horizontal progressive difference, while vb is the ruling span
                // of the whole tramo. When the tramo has fewer than two structures, vb is 0 and
                // the span itself is used instead.
                double vao = e2.Progressiva - e1.Progressiva;
                double desnivel = h2 - h1;
                double vb = CalcularVaoBasicoTramo(tramo);
                if (vb <= 0) vb = vao;

                // Esferas de sinalização do para-raios em cima deste vão
                double pesoPorM = 0;
                // Both extra loads stay 0 for the conductor, so for it the effective weight is the
                // bare cable weight.
                double ventoPorM = 0;
                if (tipoCabo != TipoCabo.Condutor)
                {
                    // A sphere counts when its progressive lies within TolProg of the span ends. A
                    // sphere sitting exactly on a shared tower is therefore added to both adjacent
                    // spans.
                    var esferas = (tipoCabo == TipoCabo.PR1 ? tramo.EsferasPR1 : tramo.EsferasPR2)
                        .Where(x => x.Progressiva >= e1.Progressiva - TolProg
                                 && x.Progressiva <= e2.Progressiva + TolProg)
                        .ToList();
                    if (esferas.Count > 0 && vao > 0)
                    {
                        // Sphere weight is spread uniformly over the span. For example, two 7 kgf
                        // spheres on a 350 m span add 14 / 350 = 0.04 per metre.
                        pesoPorM = esferas.Sum(x => x.Peso) / vao;
                        // Each sphere's wind term is crit.VentoMax times 0.4 times the area of a
                        // disk of its diameter. The sum is spread over the span the same way as
                        // the weight.
                        ventoPorM = esferas.Sum(x => crit.VentoMax * 0.4 * Math.PI
                            * Math.Pow(x.Diametro / 2.0, 2)) / vao;
                    }
                }

                // Reference tension at the criterion's EDS temperature, with the sphere loads
                // included. All the temperature cases below start from this value.
                double tracaoEds = GetCarga2(crit, cabo, vb, pesoPorM, ventoPorM);
                if (tracaoEds <= 0) continue;

                // The same weight is passed as both the initial and the final load, so each
                // temperature case changes only temperature, not loading.
                double wvaoCabo = cabo.Peso + pesoPorM;
                var tracaoVao = new double[nT];
                var tracaoTang = new double[nT];
                var flecha45m = new double[nT];

                // For each temperature, the tension is found first, then a sag is derived from it,
                // then that sag is adjusted for the inclined span.
                for (int j = 0; j < nT; j++)
                {
                    // Moves the tension from crit.TempEDS to temps[j] over the ruling span, using
                    // the cable's initial modulus and expansion coefficient.
                    double tt = MudestI(wvaoCabo, wvaoCabo,
                        crit.TempEDS, temps[j],
                        tracaoEds, cabo.ModElastInicial, cabo.Area, vb, cabo.CoefDilInicial, cabo.Ruptura);
                    tracaoVao[j] = Math.Round(tt, 2);

                    // Catenary sag at mid ruling span: x is half of vb divided by the parameter tt
                    // / w, and cs is cosh(x) written out with exponentials, so fv = (tt /
                    // w)(cosh(x) - 1).
                    double x = vb / (2 * tt / wvaoCabo);
                    double cs = (Math.Exp(x) + Math.Exp(-x)) / 2;
                    double fv = tt / wvaoCabo * (cs - 1);

                    // Subtracting weight times sag gives the tangential tension. The sag is then
                    // recomputed with that tension as the parameter, which gives a slightly larger
                    // fTang.
                    double tTang = tt - wvaoCabo * fv;
                    tracaoTang[j] = Math.Round(tTang, 2);

                    double x2 = vb / (2 * tTang / wvaoCabo);
                    double cs2 = (Math.Exp(x2) + Math.Exp(-x2)) / 2;
                    double fTang = tTang / wvaoCabo * (cs2 - 1);

                    // The ruling-span sag is scaled by (L / vb)² times L / vao, where L is the
                    // inclined length. For vao = 400, desnivel = 30 and vb = 400: L² = 160900, L ≈
                    // 401.12, and the factor ≈ 1.005625 × 1.0028 ≈ 1.0085.
                    double l2 = vao * vao + desnivel * desnivel;
                    double f45 = fTang * l2 / (vb * vb) * (Math.Sqrt(l2) / vao);
                    flecha45m[j] = Math.Round(f45, 2);
                }

                // Variação de flecha: positiva = flecha aumenta quando temp sobe
                double variacaoGrau = nT >= 2 && temps[nT - 1] - temps[0] != 0
                    ? Math.Round((flecha45m[nT - 1] - flecha45m[0]) / (temps[nT - 1] - temps[0]) * 100, 2)
                    : 0;

                // The variation just above uses only the first and last entries of temps, not the
                // extremes. Sags 10.00 at 10 °C and 11.20 at 40 °C give 1.2 / 30 × 100 = 4.0, and
                // it is 0 when there is one temperature or both ends are equal. The sphere count
                // below is the tramo's whole list, not the spheres on this span.
                int numEsferasTramo = tipoCabo switch
                {
                    TipoCabo.PR1 => tramo.EsferasPR1.Count,
                    TipoCabo.PR2 => tramo.EsferasPR2.Count,
                    _ => 0,
                };

                // Span, desnivel and vb are rounded here for display; the unrounded values were
                // already used in the sag calculation.
                resultado.Add(new LinhaEsticamento(
                    e1.Numero, e2.Numero, tramo.NomeTramo,
                    Math.Round(vao, 1), Math.Round(desnivel, 2), Math.Round(vb, 1),
                    tracaoVao, tracaoTang, flecha45m, variacaoGrau,
                    critName, crit, cabo, numEsferasTramo));
            }

            return resultado;
        }

        // ----------------------------------------------------------------------
        // Exporta a tabela de esticamento em .xlsx formatado
        // ----------------------------------------------------------------------
        public static void Gerar(string caminhoSaida, List<LinhaEsticamento> linhas,
                                 double[] temps, string nomeProjeto, TipoCabo tipoCabo)
        {
            // An empty result would produce sheets with headers only, so export is refused.
            if (linhas.Count == 0)
                throw new InvalidOperationException("Nenhuma linha calculada para exportar.");

            // Every value other than PR1 and PR2 is titled as the conductor.
            string tituloCabo = tipoCabo switch
            {
                TipoCabo.PR1 => "PARA-RAIOS 01",
                TipoCabo.PR2 => "PARA-RAIOS 02",
                _ => "CABO CONDUTOR",
            };

            int nT = temps.Length;
            // Four fixed columns, one sag column per temperature and a final variation column; for
            // example, 3 temperatures give 8 columns. Each row's FlechaVao and TracaoTang must
            // have at least temps.Length entries, because both sheets index them by temperature
            // position.
            int totalCols = 4 + nT + 1;   // T1,T2,Vão,Desnivel + flechas + Variação

            // The workbook is disposed at the end of the method, after SaveAs has written it.
            using var wb = new ClosedXML.Excel.XLWorkbook();

            // Sheets are added in call order, so the esticamento sheet comes first and the summary
            // second.
            GerarAbaEsticamento(wb, linhas, temps, nomeProjeto, tituloCabo, nT, totalCols);
            GerarAbaResumo(wb, linhas, nomeProjeto, tituloCabo);

            wb.SaveAs(caminhoSaida);
        }

        // ----------------------------------------------------------------------
        // Aba principal: tabela de esticamento
        // ----------------------------------------------------------------------
        private static void GerarAbaEsticamento(
            ClosedXML.Excel.XLWorkbook wb,
            List<LinhaEsticamento> linhas,
            double[] temps, string nomeProjeto, string tituloCabo,
            int nT, int totalCols)
        {
            // Layout: rows 1 to 3 are title, project/date and temperature banner, row 4 holds
            // column headers, and data starts at row 5. Column 5 + j corresponds to temps[j].
            var ws = wb.AddWorksheet("Esticamento");

            // ── Paleta de cores (azul claro, clean, profissional) ──────────
            var corPreto = ClosedXML.Excel.XLColor.Black;
            var corTitulo = ClosedXML.Excel.XLColor.FromHtml("#9DC3E6");
            var corProj = ClosedXML.Excel.XLColor.FromHtml("#BDD7EE");
            var corTemps = ClosedXML.Excel.XLColor.FromHtml("#BDD7EE");
            var corHdr = ClosedXML.Excel.XLColor.FromHtml("#FFF2CC");
            var corCriHdr = ClosedXML.Excel.XLColor.FromHtml("#DAEEF3");
            var corCriVals = ClosedXML.Excel.XLColor.FromHtml("#EBF3FF");
            var corZebra = ClosedXML.Excel.XLColor.FromHtml("#F2F7FC");
            var corZebraOff = ClosedXML.Excel.XLColor.White;
            var corBrd = ClosedXML.Excel.XLColor.FromHtml("#BBCCDD");

            // Local helper that always writes to header row 4.
            void SetHdr(int col, string txt)
            {
                var c = ws.Cell(4, col);
                c.Value = txt;
                c.Style.Font.Bold = true;
                c.Style.Font.FontColor = corPreto;
                c.Style.Fill.BackgroundColor = corHdr;
                c.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                c.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                c.Style.Alignment.WrapText = true;
                c.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                c.Style.Border.OutsideBorderColor = corBrd;
            }

            // ── Título (linha 1) ───────────────────────────────────────────
            ws.Range(1, 1, 1, totalCols).Merge();
            // The title row was merged across all totalCols columns just above, so styling cell
            // (1,1) styles the whole banner.
            var titC = ws.Cell(1, 1);
            titC.Value = $"TABELA DE ESTICAMENTO — {tituloCabo}";
            titC.Style.Font.Bold = true;
            titC.Style.Font.FontSize = 14;
            titC.Style.Font.FontColor = corPreto;
            titC.Style.Fill.BackgroundColor = corTitulo;
            titC.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            titC.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            ws.Row(1).Height = 22;

            // ── Projeto e Data (linha 2) ───────────────────────────────────
            int mid = Math.Max(1, totalCols / 2);
            // The row is split at half the column count: with 8 columns, the project takes columns
            // 1 to 4 and the date takes 5 to 8.
            ws.Range(2, 1, 2, mid).Merge();
            var projC = ws.Cell(2, 1);
            projC.Value = $"Projeto: {nomeProjeto}";
            projC.Style.Font.Bold = true;
            projC.Style.Font.FontColor = corPreto;
            projC.Style.Fill.BackgroundColor = corProj;

            ws.Range(2, mid + 1, 2, totalCols).Merge();
            var dataC = ws.Cell(2, mid + 1);
            dataC.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
            dataC.Style.Font.FontColor = corPreto;
            dataC.Style.Fill.BackgroundColor = corProj;
            dataC.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
            ws.Row(2).Height = 16;

            // ── Temperaturas (linha 3) ─────────────────────────────────────
            ws.Range(3, 1, 3, totalCols).Merge();
            // Merged across the full width so it sits over the sag columns as a banner.
            var tempsC = ws.Cell(3, 1);
            tempsC.Value = "TEMPERATURAS DE SAÍDA (°C)";
            tempsC.Style.Font.Bold = true;
            tempsC.Style.Font.FontColor = corPreto;
            tempsC.Style.Fill.BackgroundColor = corTemps;
            tempsC.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            tempsC.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            ws.Row(3).Height = 16;

            // ── Cabeçalhos colunas (linha 4) ───────────────────────────────
            SetHdr(1, "T1");
            // Headers must stay in the same column positions as the data written in the loop
            // below.
            SetHdr(2, "T2");
            SetHdr(3, "Vão (m)");
            SetHdr(4, "Desn. (m)");
            // Temperatures are printed with no decimals, so 22.5 and 23 would both show as 23.
            for (int j = 0; j < nT; j++)
                SetHdr(5 + j, $"Flecha\n{temps[j]:0}°C (m)");
            SetHdr(5 + nT, "Var.\n(m/°C×100)");

            ws.Row(4).Height = 32;

            // ── Dados ──────────────────────────────────────────────────────
            int row = 5;
            // Tracks the tramo of the previous row. A new block starts whenever the name differs,
            // so a tramo that reappears after another tramo gets a second block.
            string? prevTramo = null;

            foreach (var l in linhas)
            {
                // A new block writes two extra rows before the span row: a title row with the
                // tramo's ruling span and criterion, and a row with the tangential tensions of
                // that block's first row.
                if (l.NomeTramo != prevTramo)
                {
                    prevTramo = l.NomeTramo;

                    // Título do tramo
                    ws.Range(row, 1, row, totalCols).Merge();
                    // VaoBasico and NomeCriterio come from the first row of the block; Calcular
                    // sets both per tramo.
                    var tcC = ws.Cell(row, 1);
                    tcC.Value = $"TRAMO: {prevTramo}   |   VB = {l.VaoBasico:0.0} m   |   CRI = {l.NomeCriterio}";
                    tcC.Style.Font.Bold = true;
                    tcC.Style.Font.FontColor = corPreto;
                    tcC.Style.Fill.BackgroundColor = corProj;
                    tcC.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    tcC.Style.Border.OutsideBorderColor = corBrd;
                    ws.Row(row).Height = 16;
                    row++;

                    // Pré-pinta linha de cargas (cor de fundo, bordas laterais)
                    for (int col = 1; col <= totalCols; col++)
                    {
                        // The loads row is filled and bordered first, and its label cell is merged
                        // over the four fixed columns afterwards.
                        ws.Cell(row, col).Style.Fill.BackgroundColor = corCriVals;
                        ws.Cell(row, col).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                        ws.Cell(row, col).Style.Border.OutsideBorderColor = corBrd;
                    }
                    ws.Range(row, 1, row, 4).Merge();
                    ws.Cell(row, 1).Value = "Tensões Tang. no VB (kgf):";
                    ws.Cell(row, 1).Style.Font.Italic = true;
                    ws.Cell(row, 1).Style.Font.FontColor = corPreto;

                    for (int j = 0; j < nT; j++)
                    {
                        var c = ws.Cell(row, 5 + j);
                        // Tensions are written as pre-formatted text in the current culture, so
                        // the numeric column formats applied later do not change them.
                        c.Value = $"{l.TracaoTang[j]:0.0}";
                        c.Style.Font.FontColor = corPreto;
                        c.Style.Font.FontSize = 8;
                        c.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    }
                    ws.Row(row).Height = 14;
                    row++;
                }

                // Banding follows the sheet row number, not the data index, so the two extra rows
                // of each tramo block can shift the pattern.
                var bg = (row % 2 == 0) ? corZebra : corZebraOff;
                for (int col = 1; col <= totalCols; col++)
                {
                    var c = ws.Cell(row, col);
                    c.Style.Fill.BackgroundColor = bg;
                    c.Style.Font.FontColor = corPreto;
                    c.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    c.Style.Border.OutsideBorderColor = corBrd;
                }

                // Column order must match the headers at row 4: T1, T2, span, desnivel, one sag
                // per temperature, then variation.
                ws.Cell(row, 1).Value = l.Torre1;
                ws.Cell(row, 2).Value = l.Torre2;
                ws.Cell(row, 3).Value = l.Vao;
                ws.Cell(row, 4).Value = l.Desnivel;
                for (int j = 0; j < nT; j++) ws.Cell(row, 5 + j).Value = l.FlechaVao[j];
                ws.Cell(row, 5 + nT).Value = l.VariacaoGrau;

                row++;
            }

            // Formata números
            ws.Column(3).Style.NumberFormat.Format = "#,##0.0";
            // Formats are set on whole columns after the data, so they also reach the numeric
            // cells of the header rows.
            ws.Column(4).Style.NumberFormat.Format = "#,##0.00";
            for (int j = 0; j < nT; j++)
                ws.Column(5 + j).Style.NumberFormat.Format = "#,##0.00";
            ws.Column(5 + nT).Style.NumberFormat.Format = "#,##0.00";

            // Fixed widths; sag columns are all 10 regardless of the number of temperatures.
            ws.Column(1).Width = 6;
            ws.Column(2).Width = 6;
            ws.Column(3).Width = 9;
            ws.Column(4).Width = 9;
            for (int j = 0; j < nT; j++) ws.Column(5 + j).Width = 10;
            ws.Column(5 + nT).Width = 11;

            // Rows 1 to 4 stay visible while the data rows scroll.
            ws.SheetView.FreezeRows(4);
        }

        // ----------------------------------------------------------------------
        // Aba secundária: resumo técnico
        // ----------------------------------------------------------------------
        private static void GerarAbaResumo(
            ClosedXML.Excel.XLWorkbook wb,
            List<LinhaEsticamento> linhas,
            string nomeProjeto, string tituloCabo)
        {
            // Row positions here are not fixed. The local row counter advances as each section is
            // written, and the header helpers below read it when they are called.
            var ws = wb.AddWorksheet("Resumo Técnico");

            // ── Paleta ─────────────────────────────────────────────────────
            var corPreto = ClosedXML.Excel.XLColor.Black;
            var corTitulo = ClosedXML.Excel.XLColor.FromHtml("#9DC3E6");
            var corProj = ClosedXML.Excel.XLColor.FromHtml("#BDD7EE");
            var corSecao = ClosedXML.Excel.XLColor.FromHtml("#FFF2CC");
            var corSubHdr = ClosedXML.Excel.XLColor.FromHtml("#DAEEF3");
            var corCriVals = ClosedXML.Excel.XLColor.White;
            var corZebra = ClosedXML.Excel.XLColor.FromHtml("#F2F7FC");
            var corBrd = ClosedXML.Excel.XLColor.FromHtml("#BBCCDD");

            // One entry per distinct cable name, keeping the first row's cable object for that
            // name.
            var cabos = linhas.Select(l => l.Cabo).GroupBy(c => c.Nome)
                              .Select(g => g.First()).ToList();

            // Groups rows by criterion name and keeps the first row's criterion and cable objects.
            // Within each group it lists each tramo once, with the ruling span and sphere count
            // taken from that tramo's first row.
            var criterios = linhas
                .GroupBy(l => l.NomeCriterio)
                .Select(g => new
                {
                    Nome = g.Key,
                    Criterio = g.First().Criterio,
                    Cabo = g.First().Cabo,
                    TramoVbs = g.GroupBy(l => l.NomeTramo)
                                .Select(tg => new
                                {
                                    Tramo = tg.Key,
                                    VaoBasico = tg.First().VaoBasico,
                                    NumEsferas = tg.First().NumEsferasTramo
                                })
                                .OrderBy(x => x.Tramo)
                                .ToList()
                })
                .OrderBy(c => c.Nome)
                .ToList();

            // Shared by the local helpers through closure; each helper writes at whatever row
            // holds when it is invoked.
            int row = 1;
            // Writes a sub-header cell at the current row without advancing it.
            void SetCaboHdr(int col, string txt)
            {
                var c = ws.Cell(row, col);
                c.Value = txt;
                c.Style.Font.Bold = true;
                c.Style.Font.FontColor = corPreto;
                c.Style.Fill.BackgroundColor = corSubHdr;
                c.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                c.Style.Alignment.WrapText = true;
                c.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                c.Style.Border.OutsideBorderColor = corBrd;
            }

            // ── Título ─────────────────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            // Title and section banners merge six columns whatever the number of cable columns.
            var titC = ws.Cell(row, 1);
            titC.Value = $"RESUMO TÉCNICO — {tituloCabo}";
            titC.Style.Font.Bold = true;
            titC.Style.Font.FontSize = 14;
            titC.Style.Font.FontColor = corPreto;
            titC.Style.Fill.BackgroundColor = corTitulo;
            titC.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            titC.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            ws.Row(row).Height = 22;
            row++;

            // Projeto + Data
            ws.Range(row, 1, row, 3).Merge();
            var projC = ws.Cell(row, 1);
            projC.Value = $"Projeto: {nomeProjeto}";
            projC.Style.Font.Bold = true;
            projC.Style.Font.FontColor = corPreto;
            projC.Style.Fill.BackgroundColor = corProj;

            ws.Range(row, 4, row, 6).Merge();
            var dataC = ws.Cell(row, 4);
            dataC.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
            dataC.Style.Font.FontColor = corPreto;
            dataC.Style.Fill.BackgroundColor = corProj;
            dataC.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
            ws.Row(row).Height = 16;
            row++;
            row++;

            // ── Seção: Cabos ───────────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            var cabSecao = ws.Cell(row, 1);
            cabSecao.Value = "DADOS DO CABO";
            cabSecao.Style.Font.Bold = true;
            cabSecao.Style.Font.FontSize = 12;
            cabSecao.Style.Font.FontColor = corPreto;
            cabSecao.Style.Fill.BackgroundColor = corSecao;
            cabSecao.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            ws.Row(row).Height = 18;
            row++;

            int nCabos = cabos.Count;
            // The cable table uses column 1 for parameter names, columns 2 to nCabos + 1 for
            // values and the last column for units; with two cables that is 4 columns.
            int cabTotalCols = 2 + nCabos;
            SetCaboHdr(1, "Parâmetro");
            for (int ci = 0; ci < nCabos; ci++)
                SetCaboHdr(2 + ci, cabos[ci].Nome);
            SetCaboHdr(cabTotalCols, "Unidade");
            ws.Row(row).Height = 18;
            row++;

            // The cast on the first lambda fixes the tuple's element type, so the remaining
            // lambdas are typed as Func<CaboModel, double> without casts.
            var cabParams = new[]
            {
                ("Área da Seção",            (Func<CaboModel, double>)(c => c.Area),            "mm²"),
                ("Diâmetro",                 c => c.Diametro,                                     "mm"),
                ("Peso",                     c => c.Peso,                                         "kgf/m"),
                ("Carga de Ruptura",         c => c.Ruptura,                                      "kgf"),
                ("Módulo Elástico Inicial",  c => c.ModElastInicial,                              "kgf/mm²"),
                ("Módulo Elástico Final",    c => c.ModElastFinal,                                "kgf/mm²"),
                ("Coef. Dilatação Inicial",  c => c.CoefDilInicial,                               "1/°C"),
                ("Coef. Dilatação Final",    c => c.CoefDilFinal,                                 "1/°C"),
                ("Creep",                    c => c.Creep,                                        "°C"),
            };

            // Banding here alternates by parameter index, starting with the white fill.
            bool cabAlt = false;
            // Every parameter row writes one value per cable column, so all cable columns have the
            // same parameter rows.
            foreach (var (nome, getVal, unidade) in cabParams)
            {
                var bg = cabAlt ? corZebra : corCriVals;
                ws.Cell(row, 1).Value = nome;
                ws.Cell(row, 1).Style.Fill.BackgroundColor = bg;
                ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                ws.Cell(row, 1).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBrd;
                for (int ci = 0; ci < nCabos; ci++)
                {
                    var vc = ws.Cell(row, 2 + ci);
                    vc.Value = getVal(cabos[ci]);
                    vc.Style.Fill.BackgroundColor = bg;
                    vc.Style.Font.FontColor = corPreto;
                    vc.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    vc.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    vc.Style.Border.OutsideBorderColor = corBrd;
                    vc.Style.NumberFormat.Format = "#,##0.######";
                }
                ws.Cell(row, cabTotalCols).Value = unidade;
                ws.Cell(row, cabTotalCols).Style.Fill.BackgroundColor = bg;
                ws.Cell(row, cabTotalCols).Style.Font.FontColor = corPreto;
                ws.Cell(row, cabTotalCols).Style.Font.Italic = true;
                ws.Cell(row, cabTotalCols).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                ws.Cell(row, cabTotalCols).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                ws.Cell(row, cabTotalCols).Style.Border.OutsideBorderColor = corBrd;
                ws.Row(row).Height = 15;
                row++;
                cabAlt = !cabAlt;
            }
            // One blank row separates the cable section from the criteria section.
            row++;

            // ── Seção: Critérios ───────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            var criSecao = ws.Cell(row, 1);
            criSecao.Value = "CRITÉRIOS DE CÁLCULO";
            criSecao.Style.Font.Bold = true;
            criSecao.Style.Font.FontSize = 12;
            criSecao.Style.Font.FontColor = corPreto;
            criSecao.Style.Fill.BackgroundColor = corSecao;
            criSecao.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            ws.Row(row).Height = 18;
            row++;

            // Same pattern as SetCaboHdr: it writes at the current row, so row must be advanced
            // before each use.
            void SetCriHdr(int col, string txt)
            {
                var c = ws.Cell(row, col);
                c.Value = txt;
                c.Style.Font.Bold = true;
                c.Style.Font.FontColor = corPreto;
                c.Style.Fill.BackgroundColor = corSubHdr;
                c.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                c.Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                c.Style.Border.OutsideBorderColor = corBrd;
            }

            // Each criterion block is a name row, a header row, nine parameter rows, a blank row,
            // a tramo banner, a tramo header, one row per tramo, and then two blank rows.
            foreach (var cri in criterios)
            {
                ws.Range(row, 1, row, 6).Merge();
                var nomeCell = ws.Cell(row, 1);
                nomeCell.Value = $"CRITÉRIO: {cri.Nome}   |   CABO: {cri.Cabo.Nome}";
                nomeCell.Style.Font.Bold = true;
                nomeCell.Style.Font.FontColor = corPreto;
                nomeCell.Style.Fill.BackgroundColor = corProj;
                nomeCell.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Left;
                nomeCell.Style.Alignment.Indent = 1;
                ws.Row(row).Height = 16;
                row++;

                SetCriHdr(1, "Parâmetro");
                SetCriHdr(2, "Valor");
                SetCriHdr(3, "Unidade");
                ws.Row(row).Height = 15;
                row++;

                // Values come from the criterion object carried on the group's first row, not from
                // a fresh load.
                var c = cri.Criterio;
                var criParams = new (string nome, double valor, string unidade)[]
                {
                    ("Temperatura Inicial",      c.TempInicial,    "°C"),
                    ("Temperatura Máxima",       c.TempMaxima,     "°C"),
                    ("Temperatura EDS",          c.TempEDS,        "°C"),
                    ("Temperatura de Plotação",  c.TempPlotacao,   "°C"),
                    ("Carga Limite Inicial",     c.CargaLimInicial,"kgf"),
                    ("Carga Máxima Admissível",  c.CargaMaxAdm,   "kgf"),
                    ("Tração EDS",               c.TracaoEDS,     "kgf"),
                    ("Vento Máximo",             c.VentoMax,      "kgf/m²"),
                    ("Vento Reduzido",           c.VentoRed,      "kgf/m²"),
                };

                bool criAlt = false;
                foreach (var (pn, pv, punit) in criParams)
                {
                    var bg = criAlt ? corZebra : corCriVals;
                    ws.Cell(row, 1).Value = pn;
                    ws.Cell(row, 1).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 1).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBrd;

                    ws.Cell(row, 2).Value = pv;
                    ws.Cell(row, 2).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 2).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 2).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, 2).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 2).Style.Border.OutsideBorderColor = corBrd;
                    ws.Cell(row, 2).Style.NumberFormat.Format = "#,##0.##";

                    ws.Cell(row, 3).Value = punit;
                    ws.Cell(row, 3).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 3).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 3).Style.Font.Italic = true;
                    ws.Cell(row, 3).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, 3).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 3).Style.Border.OutsideBorderColor = corBrd;

                    ws.Row(row).Height = 15;
                    row++;
                    criAlt = !criAlt;
                }
                // Blank row between the parameter table and the list of tramos.
                row++;

                ws.Range(row, 1, row, 3).Merge();
                var tramAssoc = ws.Cell(row, 1);
                tramAssoc.Value = "Tramos que utilizam este critério:";
                tramAssoc.Style.Font.Bold = true;
                tramAssoc.Style.Font.Italic = true;
                tramAssoc.Style.Font.FontColor = corPreto;
                tramAssoc.Style.Fill.BackgroundColor = corSecao;
                ws.Row(row).Height = 14;
                row++;

                // This header row is styled inline over the three columns rather than through
                // SetCriHdr.
                ws.Cell(row, 1).Value = "Tramo";
                ws.Cell(row, 2).Value = "VB Calculado (m)";
                ws.Cell(row, 3).Value = "Nº Esferas";
                foreach (int worksheetColumn in new[] { 1, 2, 3 })
                {
                    ws.Cell(row, worksheetColumn).Style.Font.Bold = true;
                    ws.Cell(row, worksheetColumn).Style.Font.FontColor = corPreto;
                    ws.Cell(row, worksheetColumn).Style.Fill.BackgroundColor = corSubHdr;
                    ws.Cell(row, worksheetColumn).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, worksheetColumn).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    ws.Cell(row, worksheetColumn).Style.Border.OutsideBorderColor = corBrd;
                }
                ws.Row(row).Height = 14;
                row++;

                // VaoBasico here is the value Calcular already rounded to one decimal.
                foreach (var tv in cri.TramoVbs)
                {
                    var bg = corProj;
                    ws.Cell(row, 1).Value = tv.Tramo;
                    ws.Cell(row, 1).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 1).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBrd;

                    ws.Cell(row, 2).Value = tv.VaoBasico;
                    ws.Cell(row, 2).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 2).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 2).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, 2).Style.NumberFormat.Format = "#,##0.0";
                    ws.Cell(row, 2).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 2).Style.Border.OutsideBorderColor = corBrd;

                    ws.Cell(row, 3).Value = tv.NumEsferas;
                    ws.Cell(row, 3).Style.Fill.BackgroundColor = bg;
                    ws.Cell(row, 3).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 3).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, 3).Style.Border.OutsideBorder = ClosedXML.Excel.XLBorderStyleValues.Hair;
                    ws.Cell(row, 3).Style.Border.OutsideBorderColor = corBrd;

                    ws.Row(row).Height = 14;
                    row++;
                }

                // Two blank rows before the next criterion block.
                row += 2;
            }

            // Column 3 starts at 12 wide. The loop then sets columns 3 onward to 18, one fewer
            // column than the number of cables, so with one cable nothing changes and with two
            // cables column 3 becomes 18.
            ws.Column(1).Width = 30;
            ws.Column(2).Width = 18;
            ws.Column(3).Width = 12;
            // Width changes are applied last, so they override the widths set just above for the
            // same columns.
            for (int ci = 0; ci < nCabos - 1; ci++)
                ws.Column(3 + ci).Width = 18;
        }

        // ======================================================================
        // GetCarga2 — tração EDS do critério (com peso + vento das esferas,
        // se informados)
        // ======================================================================
        private static double GetCarga2(CriterioModel crit, CaboModel cabo, double vb,
            double pesoExtraPorMetro = 0, double ventoExtraPorMetro = 0)
        {
            // Tension limits and temperatures come from the criterion. Physical constants come
            // from the cable, with the extra per-metre sphere weight already added to the cable
            // weight.
            double cli = crit.CargaLimInicial;
            double cma = crit.CargaMaxAdm;
            double eds = crit.TracaoEDS;
            double vMax = crit.VentoMax;
            double tEds = crit.TempEDS;
            double tIni = crit.TempInicial;
            double tMax = crit.TempMaxima;
            double creep = cabo.Creep;
            double pesoCabo = cabo.Peso + pesoExtraPorMetro;
            double diametro = cabo.Diametro;
            double eCabo = cabo.ModElastInicial;
            double eFinal = cabo.ModElastFinal;
            double S = cabo.Area;
            double aCabo = cabo.CoefDilInicial;
            double aFinal = cabo.CoefDilFinal;
            double ruptura = cabo.Ruptura;

            // The EDS tension is moved from TempEDS to TempEDS minus creep using the final modulus
            // and expansion coefficient. This gives the starting tension for the checks below.
            double hv2 = MudestF(pesoCabo, pesoCabo, tEds, tEds - creep,
                eds, eFinal, S, vb, aFinal, ruptura);

            // Vão com vento
            double cargaVentoPorM = vMax * diametro + ventoExtraPorMetro;
            // The wind load per metre is VentoMax times the cable diameter plus the sphere wind.
            // The loaded weight is the resultant of that and the vertical weight, e.g. weight 3
            // and wind 4 give 5.
            double vws = Math.Sqrt(pesoCabo * pesoCabo + cargaVentoPorM * cargaVentoPorM);

            // Opção: reduz a tração para caber em CMA (clima mais pesado, t=tMax e c=vws)
            // ou usa as outras variantes.
            double retorno;
            // First check: starting from hv2 at TempEDS, the tension at TempMaxima under the
            // wind-loaded weight is compared with CargaMaxAdm.
            if (MudestI(pesoCabo, vws, tEds, tMax, hv2, eCabo, S, vb, aCabo, ruptura) > cma)
            {
                // When that limit is exceeded, the CargaMaxAdm state is carried back to
                // TempInicial without wind and compared with CargaLimInicial. The limit that
                // governs is then carried to TempEDS as the result.
                if (MudestI(vws, pesoCabo, tMax, tIni, cma, eCabo, S, vb, aCabo, ruptura) > cli)
                    retorno = MudestI(pesoCabo, pesoCabo, tIni, tEds, cli, eCabo, S, vb, aCabo, ruptura);
                else
                    retorno = MudestI(vws, pesoCabo, tMax, tEds, cma, eCabo, S, vb, aCabo, ruptura);
            }
            else if (MudestI(pesoCabo, pesoCabo, tEds, tIni, hv2, eCabo, S, vb, aCabo, ruptura) > cli)
            {
                // Second check: when hv2 carried to TempInicial exceeds CargaLimInicial, the
                // result is the CargaLimInicial state carried back to TempEDS.
                retorno = MudestI(pesoCabo, pesoCabo, tIni, tEds, cli, eCabo, S, vb, aCabo, ruptura);
            }
            else
            {
                // When neither limit is exceeded, this repeats the call that produced hv2, so the
                // result equals hv2.
                retorno = MudestF(pesoCabo, pesoCabo, tEds, tEds - creep, eds, eFinal, S, vb, aFinal, ruptura);
            }

            // The returned value is the tension at TempEDS that Calcular uses as the start for
            // every requested temperature.
            return retorno;
        }

        /// <summary>Mudança de estado inicial: parte de 30% da ruptura como chute para H2.</summary>
        private static double MudestI(double w1, double w2, double t1, double t2,
            double H1, double E, double S, double V, double C, double rup)
            => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.3);

        /// <summary>Mudança de estado final: parte de 20% da ruptura como chute para H2.</summary>
        private static double MudestF(double w1, double w2, double t1, double t2,
            double H1, double E, double S, double V, double C, double rup)
            => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.2);

        /// <summary>
        /// H2^3 + H2^2 * (E*S*w1^2*V^2/(24*H1^2) + E*S*C*(t2-t1) - H1) = E*S*w2^2*V^2/24
        /// Resolve via varredura coarse (passo 0,5) + refinamento (passo 0,001),
        /// partindo do valor inicial H2 informado.
        /// </summary>
        private static double Mudest(
            double w1, double w2, double t1, double t2, double H1,
            double E, double S, double V, double C, double H2)
        {
            // The equation is rewritten as f(H2) = H2³ + a·H2² − b = 0. When b > 0, the
            // coefficient signs (+, a, −) change exactly once, so the cubic has a single positive
            // root.
            double a = E * S * w1 * w1 * V * V / (24 * H1 * H1) + E * S * C * (t2 - t1) - H1;
            double b = E * S * w2 * w2 * V * V / 24;

            // These two flags record whether the search has stepped down and whether it has
            // stepped up. Having done both means the sign change lies within the last step.
            bool phu = false, pnu = false;

            // Coarse search (step 0.5)
            for (int h = 0; h < 50000; h++)
            {
                // f is positive above the positive root and negative below it, so the sign of f
                // tells which direction to step.
                double f = H2 * H2 * H2 + H2 * H2 * a - b;
                // An exact enough hit returns at once at either step size.
                if (Math.Abs(f) <= 0.000001) return H2;
                // Starting from the guess passed in by MudestI or MudestF, H2 moves 0.5 per step
                // toward the sign change. For example, if f > 0 at 3000 and f < 0 at 2999.5, the
                // search goes back to 3000 and both flags are set.
                if (f > 0)
                {
                    phu = true;
                    H2 -= 0.5;
                }
                else
                {
                    pnu = true;
                    H2 += 0.5;
                }
                // The fine search starts from the coarse point with cleared flags and steps 0.001
                // until it reverses. It may need up to about 500 steps to cross one coarse
                // interval, well inside the 50000 limit.
                if (phu && pnu)
                {
                    // Fine search (step 0.001)
                    phu = false; pnu = false;
                    for (int h1 = 0; h1 < 50000; h1++)
                    {
                        double fine = H2 * H2 * H2 + H2 * H2 * a - b;
                        if (Math.Abs(fine) <= 0.000001) return H2;
                        if (fine > 0) { phu = true; H2 -= 0.001; }
                        else { pnu = true; H2 += 0.001; }
                        // The value returned is within about 0.001 of the sign change.
                        if (phu && pnu) return H2;
                    }
                    // Reached only if the fine loop runs out of iterations; the current estimate
                    // is returned as is.
                    return H2;
                }
            }

            // When the coarse search never brackets the root within 50000 half-unit steps, the
            // last point reached is returned.
            return H2;
        }

        // ======================================================================
        // Vão básico: VB = Sqrt(Soma(l_i^3) / Soma(l_i))
        // ======================================================================
        private static double CalcularVaoBasicoTramo(TramoLocado tramo)
        {
            // Uses all of the tramo's own structures, sorted, without the cross-tramo duplicate
            // removal done in Calcular.
            var ests = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            // Fewer than two structures give 0, which Calcular replaces with the span length.
            if (ests.Count < 2) return 0;

            double somaCubos = 0, somaVaos = 0;
            // Spans of 300 and 400 give (27e6 + 64e6) / 700 = 130000, and the square root is about
            // 360.6.
            for (int i = 0; i < ests.Count - 1; i++)
            {
                double d = ests[i + 1].Progressiva - ests[i].Progressiva;
                somaCubos += d * d * d;
                somaVaos += d;
            }

            // A zero sum, e.g. when all structures share one progressive, returns 0 instead of
            // dividing by zero.
            if (somaVaos <= 0) return 0;
            return Math.Sqrt(somaCubos / somaVaos);
        }

        // ----------------------------------------------------------------------
        // Encontra o TramoLocado que contém o vão definido pelas progressivas
        // informadas. Usa progressivas porque é a fonte mais confiável.
        // ----------------------------------------------------------------------
        private static TramoLocado? EncontrarTramoDoVao(
            List<TramoLocado> tramos, double p1, double p2)
        {
            // Tramos are tried in list order and the first match wins.
            foreach (var t in tramos)
            {
                // Each tramo is sorted again on every call, so the result does not depend on the
                // stored order of its structures.
                var ests = t.Estruturas.OrderBy(e => e.Progressiva).ToList();
                for (int j = 0; j < ests.Count - 1; j++)
                {
                    // Both ends must match one pair of consecutive structures. A span whose ends
                    // are neighbours only after merging two tramos finds no match here.
                    if (Math.Abs(ests[j].Progressiva - p1) < TolProg
                        && Math.Abs(ests[j + 1].Progressiva - p2) < TolProg)
                        return t;
                }
            }
            // Null sends the caller to the tramo recorded with the span's first structure.
            return null;
        }
    }
}
