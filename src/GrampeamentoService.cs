/*
 * Turns located line sections into per-span offset clamping (grampeamento deslocado) results and
 * writes them to an Excel workbook. Calcular is the entry point: for each section it loads the
 * criterion and cable, derives the ruling span and a governing tension through GetCarga2 and the
 * Mudest state-change solver, and for suspension sections runs CalculoGramp at three temperatures
 * around each of five reference temperatures. Gerar then takes those rows in the order Calcular
 * produced them and builds three sheets: instructions with embedded images, the per-span table,
 * and a summary of cables and criteria. The two calls share no state, so Gerar needs only
 * Calcular's list and the same temperature array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace JalsaFen
{
    // =========================================================================
    //  GrampeamentoService
    //  Calcula correções de grampeamento deslocado do cabo para cada vão
    //  e gera planilha Excel com três abas: Instruções, Grampeamento e Resumo Técnico
    // =========================================================================

    public static class GrampeamentoService
    {
        // -----------------------------------------------------------------------
        //  CONSTANTES
        // -----------------------------------------------------------------------
        private const double DeltaT  = 2.0;   // ±2°C para derivada por diferenças centradas
        private const double TolProg = 0.5;   // tolerância em metros

        // =====================================================================
        //  Calcular()
        //  Recebe tramos locados, calcula correções para cada tramo
        //  e retorna lista de linhas por vão/temperatura
        // =====================================================================
        public static List<LinhaGrampeamento> Calcular(
            List<TramoLocado> tramos,
            Dictionary<string, bool> tramosEhSuspensao,
            double[] temps,
            string caminhoProjeto)
        {
            // Rows are appended section by section and span by span, so all rows of one section
            // stay contiguous; Gerar relies on that to print one header per section group.
            var resultado = new List<LinhaGrampeamento>();
            // The cable catalogue is loaded once and then searched by name for every section's
            // criterion.
            var cabos     = CaboCatalogo.Carregar();

            foreach (var tramo in tramos)
            {
                // ── Carrega critério do tramo ──────────────────────────────
                string nomeCrit = tramo.Criterio ?? "";
                // A section is skipped silently and yields no rows if it has a null or empty
                // criterion name, an unloadable criterion, an unknown cable, a non-positive cable
                // weight, fewer than two structures, a non-positive ruling span or a non-positive
                // governing tension.
                if (string.IsNullOrEmpty(nomeCrit)) continue;

                var crit = CriterioService.Carregar(caminhoProjeto, nomeCrit);
                if (crit == null) continue;

                var cabo = cabos.FirstOrDefault(c => c.Nome == crit.CaboSelecionado);
                if (cabo == null || cabo.Peso <= 0) continue;

                // Structures are sorted by chainage so consecutive differences give the spans in
                // order; e.g. chainages 0, 400 and 850 give spans 400 and 450.
                var ests = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
                if (ests.Count < 2) continue;

                // VB calculado a partir das estruturas locadas
                double VB = CalcularVaoBasicoTramo(tramo);
                // CalcularVaoBasicoTramo sorts the structures on its own, so its result is based
                // on the same spans built below.
                if (VB <= 0) continue;

                // Carga 2 (pior condição para este cabo/critério)
                double w2 = GetCarga2(crit, cabo, VB);
                // w2 holds a horizontal tension, the governing value at crit.TempEDS from
                // GetCarga2, and not a weight; it is passed below to MudestI as the starting
                // tension H1.
                if (w2 <= 0) continue;

                // A section missing from the dictionary counts as anchoring, so it gets rows
                // without sag data.
                bool ehSusp = tramosEhSuspensao.TryGetValue(tramo.NomeTramo, out bool s) && s;

                // N is the span count; span i runs from ests[i] to ests[i+1], and V and DN are
                // indexed by span.
                int N = ests.Count - 1;
                var V  = new double[N];
                var DN = new double[N];

                for (int i = 0; i < N; i++)
                {
                    V[i]  = ests[i + 1].Progressiva - ests[i].Progressiva;
                    // Each attachment height is terrain elevation plus useful height, so DN is
                    // positive when the next structure is higher; e.g. 100 + 30 and 105 + 30 give
                    // DN = 5.
                    double y1 = ests[i].CotaTerreno + ests[i].AlturaUtil;
                    double y2 = ests[i + 1].CotaTerreno + ests[i + 1].AlturaUtil;
                    DN[i] = y2 - y1;
                }

                if (!ehSusp)
                {
                    // Ancoragem — sem calculo
                    for (int i = 0; i < N; i++)
                    {
                        // Anchoring rows carry geometry only; the seven null arguments make Gerar
                        // print one descriptive line for the span instead of five temperature
                        // rows.
                        resultado.Add(new LinhaGrampeamento(
                            ests[i].Numero, ests[i+1].Numero,
                            tramo.NomeTramo, Math.Round(V[i],1), Math.Round(DN[i],2),
                            Math.Round(VB,1), cabo.Nome, false,
                            nomeCrit, crit, cabo,
                            null, null, null, null, null, null, null));
                    }
                    continue;
                }

                // ── Suspensão — calcula para cada temperatura ──────────────
                var FV = new double[5][];
                // Each of these six jagged arrays is indexed [temperature][span or structure]; the
                // fixed size 5 means temps must hold at least five values, otherwise temps[t]
                // throws.
                var VV = new double[5][];
                var FH = new double[5][];
                var VH = new double[5][];
                var CG = new double[5][];
                var VG = new double[5][];

                for (int t = 0; t < 5; t++)
                {
                    double T0 = temps[t];
                    // Each reference temperature T0 is bracketed by T0 − DeltaT and T0 + DeltaT so
                    // CalculoGramp can take a centred difference; TP[1] is always the reference
                    // temperature itself.
                    var TP = new[] { T0 - DeltaT, T0, T0 + DeltaT };
                    var Ttang = new double[3];
                    var Fvb   = new double[3];

                    for (int k = 0; k < 3; k++)
                    {
                        // The ruling-span horizontal tension at TP[k] comes from a state change
                        // starting at the governing tension w2 at crit.TempEDS, with the bare
                        // cable weight in both states and the initial modulus and expansion
                        // coefficient.
                        double Hm = MudestI(cabo.Peso, cabo.Peso, crit.TempEDS, TP[k],
                                            w2, cabo.ModElastInicial, cabo.Area,
                                            VB, cabo.CoefDilInicial, cabo.Ruptura);
                        double ha    = VB / (2.0 * Hm / cabo.Peso);
                        Ttang[k] = Hm;
                        // ha = VB·w/(2H) and Fvb is the ruling-span catenary sag H/w·(cosh ha −
                        // 1); e.g. H = 2000, w = 1 and VB = 400 give ha = 0.1 and Fvb ≈ 10.008 m.
                        Fvb[k]   = Hm / cabo.Peso * ((Math.Exp(ha) + Math.Exp(-ha)) / 2.0 - 1.0);
                    }

                    // All three temperature states go in together, so the outputs are already the
                    // values at TP[1] plus their per-degree rates.
                    CalculoGramp(
                        V, DN, Ttang, Fvb, TP, cabo.Area, cabo.Peso, cabo.ModElastInicial,
                        out var fa, out var fb, out var va, out var vc, out var ma, out var oa);

                    // Each output pair is a value and its rate, stored under temperature index t.
                    FV[t] = fa; VV[t] = fb;
                    FH[t] = va; VH[t] = vc;
                    CG[t] = ma; VG[t] = oa;
                }

                // Results are transposed from per-temperature arrays to per-span arrays; sags and
                // corrections are rounded to 3 decimals and their rates to 4.
                for (int i = 0; i < N; i++)
                {
                    var FV_t = new double[5]; var VV_t = new double[5];
                    var FH_t = new double[5]; var VH_t = new double[5];
                    var CG_t = new double[5]; var VG_t = new double[5];
                    for (int t = 0; t < 5; t++)
                    {
                        FV_t[t] = Math.Round(FV[t][i],3);
                        VV_t[t] = Math.Round(VV[t][i],4);
                        FH_t[t] = Math.Round(FH[t][i],3);
                        VH_t[t] = Math.Round(VH[t][i],4);
                        // CG and VG have N + 1 entries, one per structure; span i takes the entry
                        // of its first structure ests[i], so the last structure's entry is not
                        // placed in any row.
                        CG_t[t] = Math.Round(CG[t][i],3);
                        VG_t[t] = Math.Round(VG[t][i],4);
                    }

                    resultado.Add(new LinhaGrampeamento(
                        ests[i].Numero, ests[i+1].Numero,
                        tramo.NomeTramo, Math.Round(V[i],1), Math.Round(DN[i],2),
                        Math.Round(VB,1), cabo.Nome, true,
                        nomeCrit, crit, cabo, temps, FV_t, VV_t, FH_t, VH_t, CG_t, VG_t));
                }
            }

            return resultado;
        }

        // =====================================================================
        //  CalculoGramp() — flechas, correções e variações por temperatura
        // =====================================================================
        private static void CalculoGramp(
            double[] V, double[] DN,
            double[] Ttang, double[] Fvb, double[] TP,
            double SC, double PP, double E1,
            out double[] FA, out double[] FB,
            out double[] VA, out double[] VC,
            out double[] MA, out double[] OA)
        {
            // Solves one section's spans at three temperatures, with IC = 0, 1, 2 matching TP, and
            // then reports the values at TP[1] with their temperature rates. For each temperature
            // it walks the spans as catenaries, carries the horizontal tension from span to span,
            // shifts it to the ruling tension and refines it three times. It then turns tension
            // differences into per-span length corrections and accumulates them structure by
            // structure. FA and FB are chord-view sags and rates, VA and VC horizontal-view sags
            // and rates, and MA and OA the cumulative corrections per structure and their rates.
            int N = V.Length;
            var F0   = new double[3];
            var FLU  = new double[N, 3];
            var FLG  = new double[N, 3];
            // The [span, IC] tables keep all three temperature states for the rate step at the
            // end; YY has N + 1 rows because it stores one cumulative correction per structure.
            var YY   = new double[N + 1, 3];
            var FLU0 = new double[N];
            var FLG0 = new double[N];
            var H0   = new double[N];
            var YY0  = new double[N + 1];
            var WW   = new double[N];
            var YU   = new double[N];
            var YV   = new double[N];
            var AA   = new double[N];
            var P1   = new double[N];
            var P2   = new double[N];
            var S1   = new double[N];
            var S2   = new double[N];
            var CD   = new double[N];
            var CR   = new double[N];
            var CT   = new double[N];
            var FLUV = new double[N];
            var FLGV = new double[N];
            var X4   = new double[N];

            for (int IC = 0; IC < 3; IC++)
            {
                // F0 is the ruling tension minus weight times ruling-span sag; with H = 2000, w =
                // 1 and Fvb ≈ 10.008 it is about 1989.99. Every span tension is later shifted
                // towards this reference.
                F0[IC] = Ttang[IC] - PP * Fvb[IC];
                double F0ic = F0[IC];

                for (int i = 0; i < N; i++)
                {
                    // FLU0 is the chord length between attachment points; e.g. V = 400 and DN = 30
                    // give √160900 ≈ 401.12 m.
                    FLU0[i] = Math.Sqrt(V[i] * V[i] + DN[i] * DN[i]);
                    double x1  = PP * V[i] / (2.0 * F0ic);
                    double s1v = (Math.Exp(x1) - Math.Exp(-x1)) / 2.0;
                    double x2  = PP * DN[i] / (2.0 * F0ic * s1v);
                    // With c = F0/w, x3·c is the horizontal position of the span midpoint measured
                    // from the catenary's lowest point, x4 is the distance from that lowest point
                    // back to structure i, and YU is the distance forward to structure i+1; for a
                    // level span both equal V/2.
                    double x3  = Math.Log(x2 + Math.Sqrt(x2 * x2 + 1.0));
                    double x4  = V[i] / 2.0 - F0ic / PP * x3;
                    YU[i]      = V[i] - x4;
                    double x5  = YU[i] * PP / F0ic;
                    // WW is the rise from the lowest point to structure i+1, negated when the
                    // lowest point falls beyond that end; e.g. V = 400, DN = 0, F0 = 2000 and w =
                    // 1 give YU = 200 and WW ≈ 10.008 m.
                    WW[i]      = F0ic / PP * ((Math.Exp(x5) + Math.Exp(-x5)) / 2.0 - 1.0);
                    if (YU[i] < 0) WW[i] = -WW[i];
                }

                YY0[0] = F0ic;
                double s11 = 0.0, s12 = 0.0;

                for (int i = 0; i < N; i++)
                {
                    int j = i + 1;
                    // For each inner structure, the next span's rise on that side (H0, from YV =
                    // V[j] − YU[j]) is compared with this span's rise WW. The next span's tension
                    // is this one plus w·(WW − H0), so WW = 10, H0 = 8 and w = 1 add 2. Because
                    // the last span has no successor, YY0[N] just copies YY0[N−1].
                    if (j < N)
                    {
                        YV[i]       = V[j] - YU[j];
                        double y2v  = YV[i] * PP / F0ic;
                        H0[i]       = F0ic / PP * ((Math.Exp(y2v) + Math.Exp(-y2v)) / 2.0 - 1.0);
                        if (YV[i] < 0) H0[i] = -H0[i];
                        YY0[j]      = YY0[i] + (WW[i] - H0[i]) * PP;
                    }
                    else YY0[j] = YY0[i];

                    // FLG0 = V⁴/(L·1e6) and P1 are accumulated in the same pass; FLG0 is reused
                    // later as the basis of P2.
                    FLG0[i] = Math.Pow(V[i], 4.0) / (FLU0[i] * 1e6);
                    s11    += FLG0[i];
                    P1[i]   = FLG0[i] * 1e6 / (YY0[i] * YY0[i]);
                    s12    += P1[i];
                }

                // The quotient gives a weighted mean of the span tensions, √(ΣV⁴/L ÷
                // ΣV⁴/(L·YY0²)), and the 1e6 and 1000 factors cancel; if every YY0 is 2000, FLG0_1
                // is 2000.
                double FLG0_1 = Math.Sqrt(s11 / s12) * 1000.0;

                // Every span tension is shifted by the same amount so that the weighted mean
                // becomes F0; e.g. tensions 1990 and 2010 with mean 2001 become 1989 and 2009 when
                // F0 = 2000.
                for (int i = 0; i < N; i++) AA[i] = YY0[i] + (F0ic - FLG0_1);

                // Three fixed passes refine the span tensions. Each pass redoes the catenary
                // geometry with the current AA and rebuilds the chain from AA[0], which keeps the
                // value set by the shift above.
                for (int IT = 0; IT < 3; IT++)
                {
                    for (int I = 0; I < N; I++)
                    {
                        // FLU0 depends only on V and DN, so recomputing it here leaves the chord
                        // length unchanged.
                        FLU0[I] = Math.Sqrt(V[I] * V[I] + DN[I] * DN[I]);
                        double x1 = PP * V[I] / (2.0 * AA[I]);
                        double s1 = (Math.Exp(x1) - Math.Exp(-x1)) / 2.0;
                        double x2 = PP * DN[I] / (2.0 * AA[I] * s1);
                        double x3 = Math.Log(x2 + Math.Sqrt(x2 * x2 + 1.0));
                        double x4 = V[I] / 2.0 - AA[I] / PP * x3;
                        YU[I]     = V[I] - x4;
                        double x5 = YU[I] * PP / AA[I];
                        WW[I]     = AA[I] / PP * ((Math.Exp(x5) + Math.Exp(-x5)) / 2.0 - 1.0);
                        if (YU[I] < 0) WW[I] = -WW[I];
                        // FLGV takes the rise on the side nearer the lowest point. That is WW when
                        // YU is shorter than x4, otherwise the catenary height at x4, and either
                        // is negated when its distance is negative.
                        if (YU[I] < x4) FLGV[I] = WW[I];
                        else
                        {
                            X4[I] = x4;
                            double x6 = X4[I] * PP / AA[I];
                            FLGV[I] = AA[I] / PP * ((Math.Exp(x6) + Math.Exp(-x6)) / 2.0 - 1.0);
                            if (X4[I] < 0) FLGV[I] = -FLGV[I];
                        }
                    }

                    YY0[0] = AA[0];
                    // Unlike the first chain, H0 here uses the next span's own tension AA[j]. The
                    // loop stops at N − 2, so YY0[N] keeps its earlier value and only the first N
                    // entries are copied back to AA.
                    for (int i = 0; i < N - 1; i++)
                    {
                        int j = i + 1;
                        YV[i] = V[j] - YU[j];
                        double y2v = YV[i] * PP / AA[j];
                        H0[i] = AA[j] / PP * ((Math.Exp(y2v) + Math.Exp(-y2v)) / 2.0 - 1.0);
                        if (YV[i] < 0) H0[i] = -H0[i];
                        YY0[j] = YY0[i] + (WW[i] - H0[i]) * PP;
                    }
                    for (int m = 0; m < N; m++) AA[m] = YY0[m];
                }

                // Only the horizontal-view sag from the last refinement pass is kept for this
                // temperature.
                for (int i = 0; i < N; i++) FLG[i, IC] = FLGV[i];

                double X2 = 0.0, X3 = 0.0;
                for (int i = 0; i < N; i++)
                {
                    P2[i]   = PP * PP * 100.0 / 24.0 * FLG0[i];
                    X2     += P2[i];
                    // P2 = 100·w²·V⁴/(24·L·1e6) weights each span. CD = P2·S1 is
                    // 100·w²·V⁴/(24·L)·(1/AA² − 1/F0²), the slack-length change between the span
                    // tension and F0. S2 is the elastic length change 100·L·(F0 − AA)/(S·E). X3
                    // totals both.
                    S1[i]   = 1e6 / (AA[i] * AA[i]) - 1e6 / (F0ic * F0ic);
                    CD[i]   = P2[i] * S1[i];
                    S2[i]   = 100.0 * FLU0[i] * (F0ic - AA[i]) / (SC * E1);
                    X3     += CD[i] + S2[i];
                }

                for (int i = 0; i < N; i++)
                {
                    // CR spreads −X3 over the spans in proportion to P2, so ΣCT = X3 − X3 = 0 and
                    // the corrections of a section always sum to zero; e.g. X3 = 3 with P2 = 1 and
                    // 2 gives CR = −1 and −2.
                    CR[i] = -(X3 / X2) * P2[i];
                    CT[i] = CD[i] + S2[i] + CR[i];
                }

                var YYG = new double[N + 1];
                YYG[0] = 0; YY[0, IC] = 0;
                // YY accumulates CT from the first structure, so YY[0] is zero and YY[N] equals
                // ΣCT, which is zero up to rounding; e.g. CT = 1.5 and −1.5 give 0, 1.5, 0.
                if (N > 0) { YYG[1] = CT[0]; YY[1, IC] = YYG[1]; }
                for (int i = 2; i <= N; i++)
                {
                    YYG[i] = YYG[i-1] + CT[i-1];
                    YY[i, IC] = YYG[i];
                }

                for (int i = 0; i < N; i++)
                {
                    // Chord-view sag uses the parabolic term w·L·V/(8H) plus w³V⁴/(384H³); w = 1,
                    // L = V = 400 and H = 2000 give 10 + 0.0083 ≈ 10.008 m, close to the catenary
                    // value.
                    FLUV[i] = PP * FLU0[i] * V[i] / (8.0 * AA[i])
                            + Math.Pow(PP, 3.0) * Math.Pow(V[i], 4.0) / (384.0 * Math.Pow(AA[i], 3.0));
                    FLU[i, IC] = FLUV[i];
                }
            }

            FA = new double[N]; FB = new double[N];
            VA = new double[N]; VC = new double[N];

            for (int i = 0; i < N; i++)
            {
                FA[i] = FLU[i, 1]; VA[i] = FLG[i, 1];
                // Each rate is the mean of the two one-sided slopes, which for the evenly spaced
                // TP equals (value at TP[2] − value at TP[0]) / 4. The factor 100 turns metres
                // into cm per °C, so sags of 9.90, 10.00 and 10.10 m give 5 cm/°C.
                double d1 = (FLU[i,1] - FLU[i,0]) / (TP[1] - TP[0]);
                double d2 = (FLU[i,2] - FLU[i,1]) / (TP[2] - TP[1]);
                FB[i] = (d1 + d2) * 100.0 / 2.0;
                double dv1 = (FLG[i,1] - FLG[i,0]) / (TP[1] - TP[0]);
                double dv2 = (FLG[i,2] - FLG[i,1]) / (TP[2] - TP[1]);
                VC[i] = (dv1 + dv2) * 100.0 / 2.0;
            }

            // MA and OA hold one entry per structure, N + 1 in all, taken from the middle
            // temperature column of YY.
            MA = new double[N+1]; OA = new double[N+1];
            for (int i = 0; i <= N; i++)
            {
                MA[i] = YY[i,1];
                double dg1 = (YY[i,1] - YY[i,0]) / (TP[1] - TP[0]);
                double dg2 = (YY[i,2] - YY[i,1]) / (TP[2] - TP[1]);
                // The correction rate is not multiplied by 100, since CT already carries that
                // factor from P2 and S2.
                OA[i] = (dg1 + dg2) / 2.0;
            }
        }

        // =====================================================================
        //  GERAR EXCEL
        // =====================================================================
        public static void Gerar(
            string caminhoSaida,
            List<LinhaGrampeamento> linhas,
            double[] temps,
            string nomeProjeto)
        {
            // Builds the whole workbook in memory and writes it once at the end. An empty list
            // throws before anything is created. temps only feeds the header text; each row prints
            // the temperatures stored with it.
            if (linhas.Count == 0) throw new InvalidOperationException("Nenhuma linha calculada.");

            // The using declaration disposes the workbook when Gerar returns, after SaveAs.
            using var wb = new XLWorkbook();

            // ── Aba 1: Instruções ─────────────────────────────────────────
            GerarAbaInstrucoes(wb);

            // ── Aba 2: Grampeamento ───────────────────────────────────────
            var ws = wb.AddWorksheet("Grampeamento");

            // Paleta de cores (tema azul)
            var corPreto    = XLColor.Black;    // título principal e texto padrão
            var corTitulo   = XLColor.FromHtml("#9DC3E6"); // azul médio — fundo título grampeamento
            var corFundo    = XLColor.FromHtml("#BDD7EE"); // azul claro — fundo info e abas tramo
            var corHdr      = XLColor.FromHtml("#FFF2CC"); // amarelo claro — header colunas
            var corSubhdr   = XLColor.FromHtml("#F2F7FC"); // azul muito claro — header ancoragem
            var corLinhaA   = XLColor.White;
            var corLinhaB   = XLColor.FromHtml("#EBF3FF"); // azul imperceptível — zebra rows
            var corBorda    = XLColor.FromHtml("#BBCCDD");

            // Linha 1 — título
            ws.Range(1, 1, 1, 11).Merge();
            var tit = ws.Cell(1, 1);
            tit.Value = "GRAMPEAMENTO DESLOCADO DO CABO";
            tit.Style.Font.Bold = true; tit.Style.Font.FontSize = 14;
            tit.Style.Font.FontColor = corPreto;
            tit.Style.Fill.BackgroundColor = corTitulo;
            tit.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(1).Height = 22;

            // Linha 2 — data e projeto
            ws.Range(2, 1, 2, 6).Merge();
            var linfo = ws.Cell(2, 1);
            linfo.Value = "Projeto: " + nomeProjeto;
            linfo.Style.Font.Bold = true;
            linfo.Style.Font.FontColor = corPreto;
            linfo.Style.Fill.BackgroundColor = corFundo;
            ws.Range(2, 7, 2, 11).Merge();
            var ldata = ws.Cell(2, 7);
            ldata.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
            ldata.Style.Font.FontColor = corPreto;
            ldata.Style.Fill.BackgroundColor = corFundo;
            ldata.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            ws.Row(2).Height = 16;

            // Linha 3 — temperaturas
            ws.Range(3, 1, 3, 11).Merge();
            var ltemps = ws.Cell(3, 1);
            // Each temperature is rounded to a whole degree on this line, e.g. 15.6 is shown as
            // 16°C.
            ltemps.Value = "Temperaturas: " + string.Join("  |  ", temps.Select(t => $"{t:0}°C"));
            ltemps.Style.Font.Bold = true;
            ltemps.Style.Font.FontColor = corPreto;
            ltemps.Style.Fill.BackgroundColor = corFundo;
            ltemps.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(3).Height = 15;

            // Header das colunas — amarelo claro, texto preto
            void SetHdr(int row, int col, string txt)
            {
                // The local function captures ws and the palette, so it styles cells of this sheet
                // only.
                var c = ws.Cell(row, col);
                c.Value = txt;
                c.Style.Font.Bold = true;
                c.Style.Font.FontColor = corPreto;
                c.Style.Fill.BackgroundColor = corHdr;
                c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                c.Style.Alignment.Vertical   = XLAlignmentVerticalValues.Center;
                c.Style.Alignment.WrapText   = true;
                c.Style.Border.OutsideBorder      = XLBorderStyleValues.Thin;
                c.Style.Border.OutsideBorderColor = corBorda;
            }

            // The column order here must match the order of values written in the data loop:
            // towers, span, height difference, temperature, then three pairs of value and rate.
            SetHdr(4, 1, "T1");             SetHdr(4, 2, "T2");
            SetHdr(4, 3, "Vão\n(m)");       SetHdr(4, 4, "Desn.\n(m)");
            SetHdr(4, 5, "Temp.\n(°C)");
            SetHdr(4, 6, "Fl.Visada\nDireta (m)");  SetHdr(4, 7, "Var.VD\n(cm/°C)");
            SetHdr(4, 8, "Fl.Visada\nHoriz. (m)");  SetHdr(4, 9, "Var.VH\n(cm/°C)");
            SetHdr(4, 10, "Correção\nGramp. (cm)"); SetHdr(4, 11, "Var.\nGramp (cm/°C)");
            ws.Row(4).Height = 32;

            // Data starts right below header row 4, and FreezeRows(4) keeps rows 1 to 4 visible.
            int rw = 5;
            string lastTramo = null;

            foreach (var l in linhas)
            {
                // Cabeçalho do tramo
                if (l.NomeTramo != lastTramo)
                {
                    // A section header is written whenever the section name differs from the
                    // previous row's, so it appears once per contiguous group as Calcular emits
                    // them.
                    lastTramo = l.NomeTramo;
                    ws.Range(rw, 1, rw, 11).Merge();
                    var ct = ws.Cell(rw, 1);
                    ct.Value = $"TRAMO: {lastTramo}   |   Cabo: {l.CaboUsado}   |   VB = {l.VaoBasico:0.0} m"
                              + (l.EhSuspensao ? "   [SUSPENSÃO]" : "   [ANCORAGEM]");
                    ct.Style.Font.Bold = true;
                    ct.Style.Font.FontColor = corPreto;
                    ct.Style.Fill.BackgroundColor = corFundo;
                    ct.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    ct.Style.Border.OutsideBorderColor = corBorda;
                    ws.Row(rw).Height = 16;
                    rw++;
                }

                // Anchoring spans get one merged italic line and skip the table columns, since
                // they hold no temperature data.
                if (!l.EhSuspensao)
                {
                    ws.Range(rw, 1, rw, 11).Merge();
                    var ca = ws.Cell(rw, 1);
                    ca.Value = $"  Ancoragem — T{l.Torre1} → T{l.Torre2}   Vão: {l.Vao:0.0} m   Desnível: {l.Desnivel:0.00} m";
                    ca.Style.Font.Italic = true;
                    ca.Style.Font.FontColor = corPreto;
                    ca.Style.Fill.BackgroundColor = corSubhdr;
                    ca.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    ca.Style.Border.OutsideBorderColor = corBorda;
                    ws.Row(rw).Height = 14;
                    rw++;
                    continue;
                }

                // 5 linhas de temperatura — zebra pattern
                for (int t = 0; t < 5; t++)
                {
                    // Each suspension span takes five rows, one per stored temperature, with fills
                    // alternating and starting with white; every per-temperature array must
                    // therefore hold at least five entries.
                    var fill = (t % 2 == 0) ? corLinhaA : corLinhaB;
                    // Texto preto em todas as células
                    for (int c2 = 1; c2 <= 11; c2++)
                    {
                        ws.Cell(rw, c2).Style.Fill.BackgroundColor = fill;
                        ws.Cell(rw, c2).Style.Font.FontColor = corPreto;
                        ws.Cell(rw, c2).Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                        ws.Cell(rw, c2).Style.Border.OutsideBorderColor = corBorda;
                        ws.Cell(rw, c2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    }
                    ws.Cell(rw, 1).Value = l.Torre1;
                    ws.Cell(rw, 2).Value = l.Torre2;
                    ws.Cell(rw, 3).Value = l.Vao;
                    ws.Cell(rw, 4).Value = l.Desnivel;
                    ws.Cell(rw, 5).Value = l.Temperaturas[t];
                    ws.Cell(rw, 6).Value = l.FlechaVD[t];
                    ws.Cell(rw, 7).Value = l.VarVD[t];
                    ws.Cell(rw, 8).Value = l.FlechaVH[t];
                    ws.Cell(rw, 9).Value = l.VarVH[t];
                    ws.Cell(rw, 10).Value = l.CorrecaoGramp[t];
                    ws.Cell(rw, 11).Value = l.VarGramp[t];
                    ws.Row(rw).Height = 14;
                    rw++;
                }
            }

            // Formatos
            ws.Column(3).Style.NumberFormat.Format = "#,##0.0";
            // Number formats are set per column after the data is written and follow the rounding
            // in Calcular: 3 decimals for sags and corrections, 4 for rates.
            ws.Column(4).Style.NumberFormat.Format = "#,##0.00";
            ws.Column(6).Style.NumberFormat.Format = "#,##0.000";
            ws.Column(7).Style.NumberFormat.Format = "#,##0.0000";
            ws.Column(8).Style.NumberFormat.Format = "#,##0.000";
            ws.Column(9).Style.NumberFormat.Format = "#,##0.0000";
            ws.Column(10).Style.NumberFormat.Format = "#,##0.000";
            ws.Column(11).Style.NumberFormat.Format = "#,##0.0000";
            ws.Column(1).Width = 6; ws.Column(2).Width = 6; ws.Column(3).Width = 9;
            ws.Column(4).Width = 9; ws.Column(5).Width = 8; ws.Column(6).Width = 12;
            ws.Column(7).Width = 11; ws.Column(8).Width = 12; ws.Column(9).Width = 11;
            ws.Column(10).Width = 13; ws.Column(11).Width = 13;
            ws.SheetView.FreezeRows(4);

            // ── Aba 3: Resumo Técnico ────────────────────────────────────
            GerarAbaResumo(wb, linhas, nomeProjeto);

            // Nothing is written to caminhoSaida until all three sheets exist.
            wb.SaveAs(caminhoSaida);
        }

        // -------------------------------------------------------------------
        //  GerarAbaInstrucoes — aba 1, antes de Grampeamento
        // -------------------------------------------------------------------
        private static void GerarAbaInstrucoes(XLWorkbook wb)
        {
            // Inserting at position 1 makes this the first sheet even though Gerar adds the other
            // sheets after it.
            var ws = wb.Worksheets.Add("Instruções", 1);

            var pt  = XLColor.Black;
            var hdr = XLColor.FromHtml("#9DC3E6");
            var info= XLColor.FromHtml("#F2F7FC");
            var brd = XLColor.FromHtml("#BBCCDD");

            int row = 1;

            // Título
            ws.Range(row, 1, row, 11).Merge();
            var tit = ws.Cell(row, 1);
            tit.Value = "INSTRUÇÕES — GRAMPEAMENTO DESLOCADO DO CABO";
            tit.Style.Font.Bold = true; tit.Style.Font.FontSize = 14;
            tit.Style.Font.FontColor = pt;
            tit.Style.Fill.BackgroundColor = hdr;
            tit.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(row).Height = 22;
            // Adding 2 leaves one blank row below the title.
            row += 2;

            // Parágrafos de instrução
            string[] instrucoes = {
                "A passagem dos cabos para as flechas sobre grampos, após ajustados nas flechas sobre roldanas, é feita executando-se o grampeamento deslocado do prumo da cadeia, " +
                "considerando-se os valores das correções calculados para cada vão, conforme mostra a figura 1.",

                "Foram determinadas as flechas para a visada direta (figura 2) e a visada horizontal (figura 3), desconsiderando a presença de vento, utilizando a condição de governo " +
                "associada a cada tramo. As flechas na visada direta e horizontal apresentadas nesta tabela foram calculadas para a temperatura de referência indicada.",

                "Para cada vão e visada, é apresentada a flecha dos cabos sobre roldanas e a respectiva variação da flecha por graus Celsius (ºC).",
            };
            foreach (var instr in instrucoes)
            {
                ws.Range(row, 1, row, 11).Merge();
                var cell = ws.Cell(row, 1);
                cell.Value = instr;
                cell.Style.Font.FontColor = pt;
                cell.Style.Fill.BackgroundColor = info;
                cell.Style.Alignment.WrapText = true;
                cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                cell.Style.Border.OutsideBorderColor = brd;
                // Each paragraph row gets a fixed 48-point height instead of one fitted to its
                // text.
                ws.Row(row).Height = 48;
                row++;
            }

            row += 1;

            // Figura 1
            row = InserirImagemRecurso(ws, "Offset01.jpg", row,
                "Figura 1 — Sentido do lançamento e Offset do grampo em relação ao prumo da cadeia");
            // Each call returns the row after its caption, so the figures stack; a missing image
            // leaves row unchanged and its caption is not written.
            row += 1;

            // Figura 2 + 3
            row = InserirImagemRecurso(ws, "Offset02.jpg", row,
                "Figuras 2 e 3 — Flecha na visada direta e na visada horizontal");

            // Largura das colunas
            for (int c = 1; c <= 11; c++) ws.Column(c).Width = 11;
        }

        // -------------------------------------------------------------------
        //  InserirImagemRecurso — carrega recurso embutido e insere na planilha
        // -------------------------------------------------------------------
        private static int InserirImagemRecurso(
            IXLWorksheet ws, string nomeArquivo, int row, string legenda)
        {
            // The using declaration disposes the stream from AbrirImagemEmbutida when this method
            // returns.
            using var stream = AbrirImagemEmbutida(nomeArquivo);
            if (stream == null) return row;

            var pic = ws.AddPicture(stream, nomeArquivo).MoveTo(ws.Cell(row, 1));
            // Calcula altura em linhas (aprox 20px por linha)
            int linhasDaImg = (int)Math.Ceiling(pic.Height / 20.0);
            row += linhasDaImg + 1;

            ws.Range(row, 1, row, 11).Merge();
            var leg = ws.Cell(row, 1);
            leg.Value = legenda;
            leg.Style.Font.Italic = true;
            leg.Style.Font.FontColor = XLColor.Black;
            leg.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            row += 2;

            return row;
        }

        // -------------------------------------------------------------------
        //  AbrirImagemEmbutida — lê a imagem do .g.resources e retorna MemoryStream
        //  Chave do recurso: "imgs/<arquivo>"
        // -------------------------------------------------------------------
        private static MemoryStream AbrirImagemEmbutida(string nomeArquivo)
        {
            var asm      = typeof(GrampeamentoService).Assembly;
            string recurso = asm.GetName().Name + ".g.resources";
            using var rs = asm.GetManifestResourceStream(recurso);
            if (rs == null) return null;

            using var reader = new System.Resources.ResourceReader(rs);
            string chave = $"imgs/{nomeArquivo}".ToLowerInvariant();
            foreach (System.Collections.DictionaryEntry entry in reader)
            {
                if (!string.Equals((string)entry.Key, chave,
                        StringComparison.OrdinalIgnoreCase)) continue;
                // A matching entry whose value is not a Stream ends the search with null instead
                // of going on to later entries.
                if (!(entry.Value is Stream imgStream)) return null;
                // The bytes are copied to a MemoryStream because the reader and the manifest
                // stream are disposed on return; Position is reset so the caller reads from the
                // start.
                var ms = new MemoryStream();
                imgStream.CopyTo(ms);
                ms.Position = 0;
                return ms;
            }
            // No manifest resource or no matching key returns null, and InserirImagemRecurso then
            // skips the figure.
            return null;
        }

        // ===================================================================
        //  GerarAbaResumo — aba final com dados técnicos do cabo e critérios
        // ===================================================================
        private static void GerarAbaResumo(
            XLWorkbook wb, List<LinhaGrampeamento> linhas, string nomeProjeto)
        {
            // Builds the summary sheet from the rows alone, since every row, anchoring or
            // suspension, carries its criterion and cable. Cables are grouped by name in order of
            // first appearance. Criteria are grouped by name and sorted, and each gets a parameter
            // table and the list of sections that use it.
            var ws = wb.AddWorksheet("Resumo Técnico");

            // Paleta (mesma do grampeamento)
            var corPreto  = XLColor.Black;    // título principal e texto padrão
            var corTitulo = XLColor.FromHtml("#9DC3E6"); // azul médio — título
            var corFundo  = XLColor.FromHtml("#BDD7EE"); // azul claro — info/tramo
            var corHdr    = XLColor.FromHtml("#FFF2CC"); // amarelo claro — seção dados cabo
            var corSubHdr = XLColor.FromHtml("#DAEEF3"); // ciano claro — subheader tabela
            var corLinhaA = XLColor.White;
            var corLinhaB = XLColor.FromHtml("#F2F7FC");
            var corBorda  = XLColor.FromHtml("#BBCCDD");

            // ── Coleta cabos únicos (preserva ordem de aparição) ─────────
            var cabosUnicos = linhas
                .GroupBy(l => l.Cabo.Nome)
                .Select(g => g.First().Cabo)
                .ToList();

            // ── Coleta critérios únicos com seus tramos e VBs ────────────
            // (nome, crit, cabo, List<(tramo, vb)>)
            var criterios = linhas
                .GroupBy(l => l.NomeCriterio)
                .Select(g => {
                    // Within a criterion, sections are deduplicated and sorted by name; each keeps
                    // the ruling span of its first row, which Calcular sets alike for every row of
                    // a section.
                    var tramos = g.GroupBy(l => l.NomeTramo)
                                  .Select(tg => (tramo: tg.Key, vb: tg.First().VaoBasico))
                                  .OrderBy(x => x.tramo)
                                  .ToList();
                    // The criterion and cable shown for the group come from its first row.
                    return (nome: g.Key,
                            crit: g.First().Criterio,
                            cabo: g.First().Cabo,
                            tramoVbs: tramos);
                })
                .OrderBy(c => c.nome)
                .ToList();

            int row = 1;

            // ── TÍTULO PRINCIPAL ─────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            var tit = ws.Cell(row, 1);
            tit.Value = "RESUMO TÉCNICO — GRAMPEAMENTO DESLOCADO";
            tit.Style.Font.Bold = true; tit.Style.Font.FontSize = 14;
            tit.Style.Font.FontColor = corPreto;
            tit.Style.Fill.BackgroundColor = corTitulo;
            tit.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            tit.Style.Alignment.Vertical   = XLAlignmentVerticalValues.Center;
            ws.Row(row).Height = 22;
            row++;

            // ── Linha de informação (projeto + data) ──────────────────────
            ws.Range(row, 1, row, 3).Merge();
            var li = ws.Cell(row, 1);
            li.Value = "Projeto: " + nomeProjeto;
            li.Style.Font.Bold = true; li.Style.Font.FontColor = corPreto;
            li.Style.Fill.BackgroundColor = corFundo;

            ws.Range(row, 4, row, 6).Merge();
            var ld = ws.Cell(row, 4);
            ld.Value = $"Data: {DateTime.Now:dd/MM/yyyy}";
            ld.Style.Font.FontColor = corPreto; ld.Style.Fill.BackgroundColor = corFundo;
            ld.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            ws.Row(row).Height = 16;
            row += 2;

            // ── SEÇÃO CABO ────────────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            var secCabo = ws.Cell(row, 1);
            secCabo.Value = "DADOS DO CABO";
            secCabo.Style.Font.Bold = true; secCabo.Style.Font.FontSize = 12;
            secCabo.Style.Font.FontColor = corPreto;
            secCabo.Style.Fill.BackgroundColor = corHdr;
            secCabo.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(row).Height = 18;
            row++;

            // Tabela de cabos — quando mais de 1 cabo, cada um ocupa uma coluna B, C, ...
            int nCabos = cabosUnicos.Count;
            // Values go in columns 2 to 1 + nCabos and units in the next column; e.g. two cables
            // use B and C, with units in D.
            int ultCol = 2 + nCabos; // coluna onde fica a Unid (última)
            // header
            void SetCaboHdr(int col, string txt)
            {
                // row is captured by the local function, so each call writes on whatever row holds
                // at that moment; all header calls must come before row advances.
                var c = ws.Cell(row, col);
                c.Value = txt;
                c.Style.Font.Bold = true; c.Style.Font.FontColor = corPreto;
                c.Style.Fill.BackgroundColor = corSubHdr;
                c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                c.Style.Alignment.WrapText = true;
                c.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                c.Style.Border.OutsideBorderColor = corBorda;
            }
            SetCaboHdr(1, "Parâmetro");
            for (int c = 0; c < nCabos; c++) SetCaboHdr(2 + c, cabosUnicos[c].Nome);
            SetCaboHdr(ultCol, "Unidade");
            ws.Row(row).Height = 18;
            row++;

            // Linhas de parâmetros do cabo
            var camposCabo = new (string label, Func<CaboModel, double> val, string unid)[] {
                ("Área da Seção",           c => c.Area,          "mm²"),
                ("Diâmetro",                c => c.Diametro,       "mm"),
                ("Peso",                    c => c.Peso,           "kgf/m"),
                ("Carga de Ruptura",        c => c.Ruptura,        "kgf"),
                ("Módulo Elástico Inicial", c => c.ModElastInicial,"kgf/mm²"),
                ("Módulo Elástico Final",   c => c.ModElastFinal,  "kgf/mm²"),
                ("Coef. Dilatação Inicial", c => c.CoefDilInicial, "1/°C"),
                ("Coef. Dilatação Final",   c => c.CoefDilFinal,   "1/°C"),
                ("Creep",                   c => c.Creep,          "°C"),
            };

            bool zebra = false;
            foreach (var (label, getter, unid) in camposCabo)
            {
                // Fill alternates row by row, starting with white.
                var fill = zebra ? corLinhaB : corLinhaA;
                ws.Cell(row, 1).Value = label;
                ws.Cell(row, 1).Style.Fill.BackgroundColor = fill;
                ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                ws.Cell(row, 1).Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBorda;

                for (int c = 0; c < nCabos; c++)
                {
                    var cv = ws.Cell(row, 2 + c);
                    // The getter reads one property for each cable, so every parameter row lists
                    // all cables side by side; the format shows up to six decimals for small
                    // values such as expansion coefficients.
                    cv.Value = getter(cabosUnicos[c]);
                    cv.Style.Fill.BackgroundColor = fill;
                    cv.Style.Font.FontColor = corPreto;
                    cv.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    cv.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    cv.Style.Border.OutsideBorderColor = corBorda;
                    cv.Style.NumberFormat.Format = "#,##0.######";
                }
                // unidade — última coluna, igual para todos os cabos
                var cu = ws.Cell(row, ultCol);
                cu.Value = unid;
                cu.Style.Fill.BackgroundColor = fill;
                cu.Style.Font.FontColor = corPreto;
                cu.Style.Font.Italic = true;
                cu.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                cu.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                cu.Style.Border.OutsideBorderColor = corBorda;
                ws.Row(row).Height = 15;
                row++;
                zebra = !zebra;
            }
            row++;

            // ── SEÇÃO CRITÉRIOS ───────────────────────────────────────────
            ws.Range(row, 1, row, 6).Merge();
            var secCrit = ws.Cell(row, 1);
            secCrit.Value = "CRITÉRIOS DE CÁLCULO";
            secCrit.Style.Font.Bold = true; secCrit.Style.Font.FontSize = 12;
            secCrit.Style.Font.FontColor = corPreto;
            secCrit.Style.Fill.BackgroundColor = corHdr;
            secCrit.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(row).Height = 18;
            row++;

            // Para cada critério: título + tabela de parâmetros + tramos associados
            foreach (var (nome, crit, cabo, tramoVbs) in criterios)
            {
                // Título do critério
                ws.Range(row, 1, row, 6).Merge();
                var titCrit = ws.Cell(row, 1);
                // The cable named here is the one from the first row grouped under this criterion
                // name.
                titCrit.Value = $"CRITÉRIO: {nome}" + $"   |   CABO: {cabo.Nome}";
                titCrit.Style.Font.Bold = true; titCrit.Style.Font.FontColor = corPreto;
                titCrit.Style.Fill.BackgroundColor = corFundo;
                titCrit.Style.Alignment.Indent = 1;
                ws.Row(row).Height = 16;
                row++;

                // Header da tabela
                void SetCriHdr(int col, string txt)
                {
                    var c = ws.Cell(row, col);
                    c.Value = txt;
                    c.Style.Font.Bold = true; c.Style.Font.FontColor = corPreto;
                    c.Style.Fill.BackgroundColor = corSubHdr;
                    c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    c.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    c.Style.Border.OutsideBorderColor = corBorda;
                }
                // SetCriHdr reads the current row, so all three headers land on the same row
                // before it advances.
                SetCriHdr(1, "Parâmetro"); SetCriHdr(2, "Valor"); SetCriHdr(3, "Unidade");
                ws.Row(row).Height = 15;
                row++;

                // Parâmetros do critério
                var camposC = new (string label, double val, string unid)[] {
                    ("Temperatura Inicial",       crit.TempInicial,      "°C"),
                    ("Temperatura Máxima",        crit.TempMaxima,       "°C"),
                    ("Temperatura EDS",           crit.TempEDS,          "°C"),
                    ("Temperatura de Plotação",   crit.TempPlotacao,     "°C"),
                    ("Carga Limite Inicial",      crit.CargaLimInicial,  "kgf"),
                    ("Carga Máxima Admissível",   crit.CargaMaxAdm,      "kgf"),
                    ("Tração EDS",                crit.TracaoEDS,        "kgf"),
                    ("Vento Máximo",              crit.VentoMax,         "kgf/m²"),
                    ("Vento Reduzido",            crit.VentoRed,         "kgf/m²"),
                };
                bool zb = false;
                foreach (var (lbl, val, unit) in camposC)
                {
                    var fill = zb ? corLinhaB : corLinhaA;
                    ws.Cell(row, 1).Value = lbl;
                    ws.Cell(row, 1).Style.Fill.BackgroundColor = fill;
                    ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 1).Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBorda;
                    var cv = ws.Cell(row, 2);
                    cv.Value = val;
                    cv.Style.Fill.BackgroundColor = fill;
                    cv.Style.Font.FontColor = corPreto;
                    cv.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    cv.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    cv.Style.Border.OutsideBorderColor = corBorda;
                    // Criterion values are shown with at most two decimals.
                    cv.Style.NumberFormat.Format = "#,##0.##";
                    var cu = ws.Cell(row, 3);
                    cu.Value = unit;
                    cu.Style.Fill.BackgroundColor = fill;
                    cu.Style.Font.FontColor = corPreto;
                    cu.Style.Font.Italic = true;
                    cu.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    cu.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    cu.Style.Border.OutsideBorderColor = corBorda;
                    ws.Row(row).Height = 15;
                    row++;
                    zb = !zb;
                }

                // Tramos que usam este critério
                row++;
                // A blank row separates the parameter table from the list of sections.
                ws.Range(row, 1, row, 3).Merge();
                var tramosInfo = ws.Cell(row, 1);
                tramosInfo.Value = "Tramos que utilizam este critério:";
                tramosInfo.Style.Font.Bold = true; tramosInfo.Style.Font.Italic = true;
                tramosInfo.Style.Font.FontColor = corPreto;
                tramosInfo.Style.Fill.BackgroundColor = corHdr;
                ws.Row(row).Height = 14;
                row++;
                // Sub-header tramos
                ws.Cell(row, 1).Value = "Tramo";
                ws.Cell(row, 2).Value = "VB Calculado (m)";
                foreach (int c in new[] { 1, 2 })
                {
                    ws.Cell(row, c).Style.Font.Bold = true;
                    ws.Cell(row, c).Style.Font.FontColor = corPreto;
                    ws.Cell(row, c).Style.Fill.BackgroundColor = corSubHdr;
                    ws.Cell(row, c).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    ws.Cell(row, c).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    ws.Cell(row, c).Style.Border.OutsideBorderColor = corBorda;
                }
                ws.Row(row).Height = 14;
                row++;
                // One row for each section using this criterion, in name order, with its ruling
                // span shown to one decimal.
                foreach (var (tn, vb) in tramoVbs)
                {
                    ws.Cell(row, 1).Value = tn;
                    ws.Cell(row, 1).Style.Fill.BackgroundColor = corFundo;
                    ws.Cell(row, 1).Style.Font.FontColor = corPreto;
                    ws.Cell(row, 1).Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    ws.Cell(row, 1).Style.Border.OutsideBorderColor = corBorda;
                    var cv = ws.Cell(row, 2);
                    cv.Value = vb;
                    cv.Style.Fill.BackgroundColor = corFundo;
                    cv.Style.Font.FontColor = corPreto;
                    cv.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    cv.Style.NumberFormat.Format = "#,##0.0";
                    cv.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    cv.Style.Border.OutsideBorderColor = corBorda;
                    ws.Row(row).Height = 14;
                    row++;
                }
                // Two blank rows separate consecutive criteria.
                row += 2;
            }

            // Larguras
            ws.Column(1).Width = 30;
            ws.Column(2).Width = 18;
            ws.Column(3).Width = 12;
            // Columns from 3 onward are widened to 18 for each cable beyond the first; with one
            // cable the loop does nothing and column 3 keeps width 12.
            for (int c = 0; c < cabosUnicos.Count - 1; c++) ws.Column(3 + c).Width = 18;
        }

        // -----------------------------------------------------------------------
        //  GetCarga2 — carga 2 (pior condição)
        // -----------------------------------------------------------------------
        /// <summary>
        /// Calcula a carga 2 (= w2) para um tramo dado o cabo, critério e VB.
        /// </summary>
        private static double GetCarga2(CriterioModel crit, CaboModel cabo, double vb)
        {
            // Picks the governing tension at TempEDS for the bare cable by checking limits in
            // turn, with every state change run on the ruling span vb. w1 first moves the EDS
            // tension TracaoEDS from TempEDS to TempEDS − Creep with the final modulus and
            // expansion coefficient; the later checks use the initial ones.
            double CargaLimInicial = crit.CargaLimInicial;
            double CargaMaxAdm     = crit.CargaMaxAdm;
            double TracaoEDS       = crit.TracaoEDS;
            double VentoMax        = crit.VentoMax;
            double TempEDS         = crit.TempEDS;
            double TempInicial     = crit.TempInicial;
            double TempMaxima      = crit.TempMaxima;

            double PP   = cabo.Peso;
            double DD   = cabo.Diametro;
            double E1   = cabo.ModElastInicial;
            double E2   = cabo.ModElastFinal;
            double AC   = cabo.Area;
            double AL1  = cabo.CoefDilInicial;
            double AL2  = cabo.CoefDilFinal;
            double RUP  = cabo.Ruptura;

            double w1   = MudestF(PP, PP, TempEDS, TempEDS - cabo.Creep,
                                  TracaoEDS, E2, AC, vb, AL2, RUP);
            // pt is the resultant of weight and the wind force per metre VentoMax·DD; e.g. PP =
            // 1.0 and VentoMax·DD = 0.75 give pt = 1.25.
            double pt   = Math.Sqrt(PP * PP + VentoMax * DD * VentoMax * DD);
            double Hz;

            // If loading the cable with wind at TempMaxima, starting from w1, exceeds CargaMaxAdm,
            // the maximum-load state governs. That holds unless going from it to TempInicial
            // exceeds CargaLimInicial, in which case the initial-load state governs. Either way
            // the chosen state is brought back to TempEDS with bare weight.
            if (MudestI(PP, pt, TempEDS, TempMaxima, w1, E1, AC, vb, AL1, RUP) > CargaMaxAdm)
            {
                if (MudestI(pt, PP, TempMaxima, TempInicial, CargaMaxAdm, E1, AC, vb, AL1, RUP) > CargaLimInicial)
                    Hz = MudestI(PP, PP, TempInicial, TempEDS, CargaLimInicial, E1, AC, vb, AL1, RUP);
                else
                    Hz = MudestI(pt, PP, TempMaxima, TempEDS, CargaMaxAdm, E1, AC, vb, AL1, RUP);
            }
            else
            {
                // When the wind case stays within CargaMaxAdm, only the initial-temperature limit
                // is checked; if that also holds, the result repeats the w1 computation.
                if (MudestI(PP, PP, TempEDS, TempInicial, w1, E1, AC, vb, AL1, RUP) > CargaLimInicial)
                    Hz = MudestI(PP, PP, TempInicial, TempEDS, CargaLimInicial, E1, AC, vb, AL1, RUP);
                else
                    Hz = MudestF(PP, PP, TempEDS, TempEDS - cabo.Creep, TracaoEDS,
                                 E2, AC, vb, AL2, RUP);
            }
            // Hz is a horizontal tension at TempEDS under bare weight, which Calcular uses as the
            // starting state for each temperature.
            return Hz;
        }

        /// <summary>Mudança de estado com valor inicial rup * 0.3.</summary>
        private static double MudestI(double w1, double w2, double t1, double t2,
                                       double H1, double E, double S, double V, double C,
                                       double rup) => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.3);

        /// <summary>Mudança de estado com valor inicial rup * 0.2.</summary>
        private static double MudestF(double w1, double w2, double t1, double t2,
                                       double H1, double E, double S, double V, double C,
                                       double rup) => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.2);

        /// <summary>
        /// Resolve a equação de mudança de estado H2³ + a·H2² − b = 0 por iteração,
        /// partindo do valor inicial H2.
        /// </summary>
        private static double Mudest(double w1, double w2, double t1, double t2,
                                      double H1, double E, double S, double V, double C,
                                      double H2)
        {
            // a and b come from the change-of-state equation for span V with section S, modulus E
            // and expansion coefficient C: state 1 has load w1, temperature t1 and tension H1, and
            // state 2 has load w2 and temperature t2. The H2 argument is only the starting guess,
            // 0.3 or 0.2 times rupture, e.g. 3000 or 2000 for 10000.
            double a  = E * S * w1 * w1 * V * V / (24.0 * H1 * H1) + E * S * C * (t2 - t1) - H1;
            double b  = E * S * w2 * w2 * V * V / 24.0;
            // a1 and a2 record whether a step has gone down or up; once both are set, the sign of
            // the cubic has flipped and the root is bracketed.
            double a1 = 0.0;  // if funcao > 0
            double a2 = 0.0;  // if funcao < 0

            // Coarse search in steps of 0.5 until the sign flips, then a fine search in steps of
            // 0.001 that returns at the next flip, so the result lies within about 0.001 of a sign
            // change; |f| ≤ 1e-6 returns at once.
            for (int Contador = 0; Contador < 50000; Contador++)
            {
                double funcao = H2 * H2 * H2 + H2 * H2 * a - b;
                if (Math.Abs(funcao) <= 0.000001) return H2;

                if (funcao > 0.0) { a1 = 1; H2 -= 0.5; }
                else               { a2 = 1; H2 += 0.5; }

                if (a1 == 1 && a2 == 1)
                {
                    a1 = 0; a2 = 0;
                    for (int s = 0; s < 50000; s++)
                    {
                        double funcao2 = H2 * H2 * H2 + H2 * H2 * a - b;
                        if (Math.Abs(funcao2) <= 0.000001) return H2;
                        if (funcao2 > 0.0) { a1 = 1; H2 -= 0.001; }
                        else                { a2 = 1; H2 += 0.001; }
                        if (a1 == 1 && a2 == 1) return H2;
                    }
                    return H2;
                }
            }
            // If 50000 coarse steps never bracket a root, the last H2 is returned as it stands;
            // those steps reach at most 25000 units from the start.
            return H2;
        }

        /// <summary>
        /// Calcula o vão regulador (VB) do tramo.
        /// VB = SQRT( SOMA(l³) / SOMA(l) )
        /// </summary>
        private static double CalcularVaoBasicoTramo(TramoLocado tramo)
        {
            // Ruling span from sorted chainages: spans 400 and 450 give √((400³ + 450³)/850) =
            // √182500 ≈ 427.2 m, and equal spans give that span itself. Fewer than two structures
            // or a non-positive total length return 0, which Calcular treats as a reason to skip
            // the section.
            var ests = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            if (ests.Count < 2) return 0;

            double num = 0.0, den = 0.0;
            for (int i = 0; i < ests.Count - 1; i++)
            {
                double v = ests[i+1].Progressiva - ests[i].Progressiva;
                num += v * v * v;
                den += v;
            }
            return den > 0 ? Math.Sqrt(num / den) : 0;
        }
    }
}
