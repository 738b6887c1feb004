/*
 * Writes a profile drawing to a DXF file from located structures, terrain profile data and project
 * settings, using only geometry and no raster images. Exportar creates a scale context and the
 * layers, then calls the drawing routines in a fixed order. Each routine adds entities to the one
 * shared DxfDocument in drawing units: X is progressive times the horizontal scale and Y is
 * elevation times the vertical scale. For each tramo, conductor spans are drawn as catenaries
 * whose parameter comes from a tension-and-weight pair loaded by criterion name. The station bars
 * and the plan strip are stacked below the lowest terrain point, and each one takes its top Y from
 * the one drawn before it.
 */
using System.Globalization;
using System.Windows.Media;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace JalsaFen;

/// <summary>
/// Exporta o perfil longitudinal e a planta rebatida como arquivo DXF (AutoCAD).
/// Geometrico puro: sem GDI+/Bitmap.
/// </summary>
public static class DxfExportService
{
    /// <summary>
    /// Number of straight segments each catenary polyline in Cat is split into; this gives 81
    /// vertices per curve, so a 100 m span gets a vertex every 1.25 m.
    /// </summary>
    private const int NSegmentos = 80;

    /// <summary>
    /// Parses a configured size with the invariant culture; text that does not parse, zero or a
    /// negative value falls back to padrao, so "10" gives 10 while "" or "-2" gives padrao.
    /// </summary>
    private static double ParsearFonteConfig(string texto, double padrao)
        => double.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) && v > 0 ? v : padrao;

    /// <summary>
    /// Exporta para DXF. Se <paramref name="locacao"/> != null, usa cotas de locação.
    /// Se <paramref name="rompimento"/> != null, desenha o cálculo de rompimento do cabo.
    /// </summary>
    public static void Exportar(string caminhoSaida, List<TramoLocado> tramos, PerfilData? perfil,
                                string caminhoProjeto, double distCaboSolo, double distCaboMata,
                                double escalaH = 1.0, double escalaV = 10.0,
                                double altTexto = 8.0, DxfCores? cores = null,
                                List<EstruturaGlobal>? locacao = null,
                                RompimentoDxfInfo? rompimento = null,
                                List<PolilinhaDxf>? interferenciasDxf = null,
                                List<TextoDxf>? interferenciasTextos = null,
                                List<TravessiaData>? travessias = null)
    {
        // A null colour set is replaced by the default DxfCores so that every later Aci(cores.X)
        // call has a value.
        cores ??= new DxfCores();
        // The project settings are loaded once and held by Ctx, which carries the label toggles,
        // font sizes and the VG(X) temperature to every drawing routine.
        ConfiguracoesProjeto cfgTexto = ConfiguracoesService.Carregar(caminhoProjeto);
        var ctx = new Ctx(escalaH, escalaV, altTexto, cores, cfgTexto);

        var doc = new DxfDocument();
        // Every Text entity below uses the default Standard style, so this one assignment sets the
        // font for all labels in the file.
        doc.TextStyles["Standard"].FontFamilyName = "Arial";

        // Each Lay call creates and registers a layer before anything is drawn, so all these
        // layers exist in the file even when no entity lands on some of them.
        Layer layGrade   = Lay(doc, "GRADE",               new AciColor(96,  96,  96));
        Layer layEixo    = Lay(doc, "TERRENO-EIXO",        Aci(cores.Terreno));
        Layer layEsq     = Lay(doc, "TERRENO-LAT-ESQ",     Aci(cores.LatEsq));
        Layer layDir     = Lay(doc, "TERRENO-LAT-DIR",     Aci(cores.LatDir));
        Layer layObs     = Lay(doc, "OBSTACULOS",          AciColor.Yellow);
        Layer layEstr    = Lay(doc, "ESTRUTURAS",          Aci(cores.Estrutura));
        Layer layCond    = Lay(doc, "CONDUTOR",            Aci(cores.Condutor));
        Layer layF1      = Lay(doc, "CONDUTOR-FASE-1",     Aci(cores.Fase1));
        Layer layF2      = Lay(doc, "CONDUTOR-FASE-2",     Aci(cores.Fase2));
        Layer layF3      = Lay(doc, "CONDUTOR-FASE-3",     Aci(cores.Fase3));
        Layer laySolo    = Lay(doc, "CABO-SOLO",           Aci(cores.Solo));
        // The ground-clearance curves get their dashed look from the layer linetype, not from a
        // per-entity setting.
        laySolo.Linetype = doc.Linetypes.Add(Linetype.Dashed);
        Layer layMata    = Lay(doc, "CABO-MATA",           Aci(cores.Mata));
        Layer layPR1     = Lay(doc, "PARARAIOS-1",         Aci(cores.Pararraios1));
        Layer layPR2     = Lay(doc, "PARARAIOS-2",         Aci(cores.Pararraios2));
        Layer layEsferas = Lay(doc, "ESFERAS-SINALIZACAO", new AciColor(255, 165, 0));
        Layer layText    = Lay(doc, "ANOTACOES",           Aci(cores.Estrutura));
        Layer layBarra   = Lay(doc, "BARRA-PROGRESSIVA",   Aci(cores.Estrutura));
        Layer layRompim  = Lay(doc, "ROMPIMENTO",          new AciColor(0, 212, 255));
        Layer layVert    = Lay(doc, "VERTICES-PERFIL",     new AciColor(255, 165, 0));
        Layer layFaixa   = Lay(doc, "FAIXA-PLANTA-EIXO",   new AciColor(0, 200, 200));
        Layer layInterf  = Lay(doc, "FAIXA-PLANTA-INTERFERENCIAS", new AciColor(255, 255, 255));
        Layer layTravMarca = Lay(doc, "TRAVESSIAS-MARCADORES", new AciColor((short)30)); // Laranja
        Layer layTravAltura = Lay(doc, "TRAVESSIAS-ALTURAS",   AciColor.Yellow);      // Amarelo
        // The dashed linetype marks the terrain-to-cable height lines drawn for crossings.
        layTravAltura.Linetype = doc.Linetypes.Add(Linetype.Dashed);

        // VG global (consecutivo entre tramos) para overlay "VG (X°C)": mapa progressiva key → (VM, VG, VGX).
        var vmvgMap = BuildVmVgMap(locacao);

        // Null when there is no structure, terrain point or obstacle at all; in that case the grid
        // and the vertex indicator lines are both skipped.
        DrawBounds? b = ComputarBounds(tramos, perfil, locacao);

        // The grid is added first so that it comes before the profile and the conductors in the
        // entity list.
        if (b.HasValue)
            ExportarGrade(doc, ctx, b.Value, layGrade, layText);

        // The terrain axis, the lateral lines and the vertical obstacle marks come from the
        // profile data alone and do not depend on any structure.
        if (perfil is not null)
            ExportarPerfil(doc, ctx, perfil, layEixo, layEsq, layDir, layObs);

        // Desenhar linhas de indicação dos vértices por cima (em laranja)
        if (perfil is not null && b.HasValue)
            ExportarVerticesPerfil(doc, ctx, perfil, b.Value, layVert, layText);

        // Marcadores das travessias (em laranja/amarelo)
        if (perfil is not null && travessias is not null)
            ExportarMarcadoresTravessias(doc, ctx, perfil, travessias, caminhoProjeto,
                                         layTravMarca, layTravAltura, layText);

        // Groups the column layer and the three phase layers so that the structure and conductor
        // routines can pick a layer by phase number.
        var layersCondutor = new LayersCondutor(layCond, layF1, layF2, layF3);
        // Each tramo is drawn on its own, with its own sorted structures, catenary parameter and
        // span labels; only the global VM/VG map is shared between tramos.
        foreach (TramoLocado t in tramos)
            ExportarTramo(doc, ctx, t, caminhoProjeto, distCaboSolo, distCaboMata,
                          layEstr, layersCondutor, laySolo,
                          layMata, layPR1, layPR2, layEsferas, layText, vmvgMap);

        // Holds the Y of the last line of the locação bar, so that the plan strip can start below
        // it; it stays null when that bar is not drawn.
        double? yConteudoFinal = null;

        // The bar needs at least two located structures; a null locacao makes the comparison false
        // and skips the bar.
        if (locacao?.Count >= 2)
        {
            // The lowest terrain elevation, scaled to drawing Y, is the reference from which all
            // bands below the profile are measured.
            double yMinDxf = ComputarYMin(tramos, perfil, locacao, ctx);
            yConteudoFinal = ExportarBarraProgressiva(doc, ctx, locacao, perfil, yMinDxf, layBarra, layText);
        }

        // The rupture catenary and its clearance annotations are drawn over the profile using the
        // same scale context.
        if (rompimento != null)
            ExportarRompimento(doc, ctx, rompimento, layRompim, layText);

        // Planta rebatida — faixa do eixo ± distLateral abaixo da barra de locação.
        if (perfil is not null && perfil.Vertices.Count >= 2)
        {
            // Same reference as the bar uses, computed again because this branch can also run when
            // the bar was not drawn.
            double yMinDxf = ComputarYMin(tramos, perfil, locacao, ctx);
            const double gapAcimaBarra = 15;
            // The bar bottom is used when there is one; otherwise the same 15-text-height gap is
            // applied. Either way the strip starts 10 text heights lower: with TxtH 8 and a bar
            // ending at -500, yTopo is -580.
            double yTopoProjeto = (yConteudoFinal ?? yMinDxf - gapAcimaBarra * ctx.TxtH) - 10 * ctx.TxtH;
            // Located structures come from locacao when it is given and otherwise from every
            // tramo, the same source ComputarBounds uses.
            IEnumerable<EstruturaLocada> estruturasLocadas = locacao?.Select(g => g.Estrutura)
                                                               ?? tramos.SelectMany(t => t.Estruturas);
            ExportarFaixaPlantaRebatida(doc, ctx, perfil, estruturasLocadas,
                                        interferenciasDxf, interferenciasTextos,
                                        yTopoProjeto, layFaixa, layEsq, layDir, layObs,
                                        layEstr, layInterf, layText);
        }

        // The file is written only after every step has finished, so an exception in any earlier
        // step leaves no output file.
        doc.Save(caminhoSaida);
    }

    // =========================================================================
    // VM/VG global (consecutivo entre tramos) — usado pelo overlay "VG (X°C)"
    // =========================================================================
    private sealed record LayersCondutor(
        Layer Coluna, Layer F1, Layer F2, Layer F3)
    {
        /// <summary>
        /// Phase 1 and 2 map to their own layers; any other number, including 0, falls through to
        /// phase 3.
        /// </summary>
        public Layer DaFase(int fase) => fase switch { 1 => F1, 2 => F2, _ => F3 };
    }

    /// <summary>
    /// Maps each located structure, keyed by its rounded progressive, to the VM, VG and VGX values
    /// already held in locacao, so that ExportarTramo can use these instead of values computed
    /// inside one tramo.
    /// </summary>
    private static Dictionary<long, (double VM, double VG, double VGX)>? BuildVmVgMap(List<EstruturaGlobal>? locacao)
    {
        // Returns null rather than an empty map; ExportarTramo treats null as "no global values"
        // and computes local ones.
        if (locacao == null || locacao.Count == 0) return null;
        var map = new Dictionary<long, (double, double, double)>(locacao.Count);
        foreach (EstruturaGlobal g in locacao)
            map[ProgKey(g.Estrutura.Progressiva)] = (g.VM, g.VG, g.VGX);
        return map;
    }

    /// <summary>
    /// Rounds a progressive to whole centimetres so that floating values from different sources
    /// still match: 1234.567 gives 123457, and so does 1234.5671.
    /// </summary>
    private static long ProgKey(double p) => (long)Math.Round(p * 100.0);

    // =========================================================================
    // CONTEXTO DE ESCALA E Y MÍNIMO DO DESENHO
    // =========================================================================
    private sealed class Ctx
    {
        /// <summary>
        /// Horizontal multiplier applied by SX to progressives, in drawing units per metre.
        /// </summary>
        public double H { get; }
        /// <summary>
        /// Vertical multiplier applied by SY to elevations; with V = 10 an elevation of 850 m
        /// becomes Y 8500, which exaggerates relief against the horizontal.
        /// </summary>
        public double V { get; }
        public double TxtH { get; }
        /// <summary>
        /// Half-length of the short horizontal ticks at phase heights and the height of the
        /// sag-point mark, set to 0.6 of the text height.
        /// </summary>
        public double Tick { get; }
        /// <summary>
        /// Default distance between stacked label lines, one unit more than the text height.
        /// </summary>
        public double TxtSpc { get; }
        public DxfCores Cores { get; }
        public ConfiguracoesProjeto CfgTexto { get; }
        public double FonteEstrutura { get; }
        public double FonteVao { get; }
        public double FonteVerticeNome { get; }
        public double FonteVerticeAngulo { get; }
        public double EspacamentoLinhasEstrutura { get; }
        public Ctx(double h, double v, double txtH, DxfCores cores, ConfiguracoesProjeto cfgTexto)
        {
            H           = h;
            V           = v;
            TxtH        = txtH;
            Tick        = txtH * 0.6;
            TxtSpc      = txtH + 1;
            Cores       = cores;
            CfgTexto    = cfgTexto;
            // Each configured font size falls back to the base text height when its setting is
            // missing or invalid; the line spacing falls back to TxtSpc.
            FonteEstrutura = ParsearFonteConfig(cfgTexto.TamanhoFontePerfil, TxtH);
            FonteVao       = ParsearFonteConfig(cfgTexto.TamanhoFonteVao, TxtH);
            FonteVerticeNome  = ParsearFonteConfig(cfgTexto.TamanhoFonteVerticeNome, TxtH);
            FonteVerticeAngulo = ParsearFonteConfig(cfgTexto.TamanhoFonteVerticeAngulo, TxtH);
            EspacamentoLinhasEstrutura = ParsearFonteConfig(cfgTexto.EspacamentoLinhasPerfil, TxtSpc);
        }
        /// <summary>
        /// Scaling is a plain multiplication with no offset, so progressive 0 and elevation 0 both
        /// map to drawing coordinate 0.
        /// </summary>
        public double SX(double real) => real * H;
        public double SY(double real) => real * V;
    }

    /// <summary>
    /// Finds the lowest ground elevation among the located structures (or the tramo structures when
    /// locacao is null) and the profile terrain points, and returns it already scaled to drawing Y.
    /// </summary>
    private static double ComputarYMin(List<TramoLocado> tramos, PerfilData? perfil,
                                       List<EstruturaGlobal>? locacao, Ctx ctx)
    {
        double minCota = 0;
        bool found = false;
        // The found flag lets the first value seed the minimum; when nothing is checked the result
        // stays 0, so the bands are placed relative to Y 0.
        void Check(double k) { if (!found || k < minCota) { minCota = k; found = true; } }

        if (locacao != null)
            foreach (EstruturaGlobal g in locacao) Check(g.Estrutura.CotaTerreno);
        else
            foreach (TramoLocado t in tramos)
                foreach (EstruturaLocada e in t.Estruturas) Check(e.CotaTerreno);

        if (perfil != null)
            foreach (PontoTerrenoPerfil p in perfil.Pontos) Check(p.Cota);

        return ctx.SY(minCota);
    }

    // =========================================================================
    // BOUNDS — envelope X (progressiva) e Y (cota) de todos os elementos
    // =========================================================================
    private readonly struct DrawBounds
    {
        /// <summary>
        /// Envelope of all drawn content in real units (progressive in metres, elevation in
        /// metres); it is scaled only when used.
        /// </summary>
        public double ProgMin { get; init; }
        public double ProgMax { get; init; }
        public double CotaMin { get; init; }
        public double CotaMax { get; init; }
    }

    /// <summary>
    /// Collects the progressive range and the elevation range over the structures, the terrain
    /// points and the obstacle tops, so that the grid covers everything drawn.
    /// </summary>
    private static DrawBounds? ComputarBounds(List<TramoLocado> tramos, PerfilData? perfil,
                                              List<EstruturaGlobal>? locacao)
    {
        // Seeded with the opposite extremes, so the first value checked sets both the minimum and
        // the maximum.
        double progMin = double.MaxValue, progMax = double.MinValue;
        double cotaMin = double.MaxValue, cotaMax = double.MinValue;

        void ChkX(double v) { if (v < progMin) progMin = v; if (v > progMax) progMax = v; }
        void ChkY(double v) { if (v < cotaMin) cotaMin = v; if (v > cotaMax) cotaMax = v; }

        // Uses the same structure source as the plan strip: locacao when given, otherwise every
        // tramo's structures.
        foreach (EstruturaLocada e in locacao?.Select(g => g.Estrutura) ?? tramos.SelectMany(t => t.Estruturas))
        {
            ChkX(e.Progressiva);
            ChkY(e.CotaTerreno);
            // Top of a structure is terrain plus useful height plus both phase gaps plus the
            // larger of the two shield-wire offsets, matching the heights drawn in
            // ExportarEstrutura.
            ChkY(e.CotaTerreno + e.AlturaUtil + e.DistF1F2 + e.DistF2F3
                 + Math.Max(e.OffsetPR1DoCaboF3, e.OffsetPR2DoCaboF3));
        }
        if (perfil != null)
        {
            foreach (PontoTerrenoPerfil p in perfil.Pontos)
            {
                ChkX(p.Progressiva);
                ChkY(p.Cota);
            }
            foreach (ObstaculoPerfil o in perfil.Obstaculos)
            {
                ChkX(o.Progressiva);
                ChkY(o.Cota + o.Altura);
            }
        }

        // If nothing was checked, progMin is still MaxValue and larger than progMax, which signals
        // an empty drawing through null.
        return progMin <= progMax
            ? new DrawBounds { ProgMin = progMin, ProgMax = progMax, CotaMin = cotaMin, CotaMax = cotaMax }
            : (DrawBounds?)null;
    }

    // =========================================================================
    // GRADE — linhas de cota a cada 25 m, de progressiva a cada 500 m, com rótulos
    // =========================================================================
    private static void ExportarGrade(DxfDocument doc, Ctx ctx, DrawBounds b, Layer layGrade, Layer layText)
    {
        // The horizontal lines run exactly across the content range, while the vertical lines use
        // rounded 500 m steps clipped to that range.
        double x0 = ctx.SX(b.ProgMin), x1 = ctx.SX(b.ProgMax);
        double yBot = ctx.SY(b.CotaMin);                          // menor cota = Y mais baixo
        // Rounds both elevation limits up to a multiple of 25: with limits 812 and 861 the lines
        // fall at 825, 850 and 875, so the top line can sit above the content.
        double cot0 = Math.Ceiling(b.CotaMin  / 25.0) * 25;
        double cot1 = Math.Ceiling(b.CotaMax  / 25.0) * 25;
        // With a progressive range 120 to 1730 the candidates run from 0 to 2000 in 500 m steps;
        // the check in the loop keeps only 500, 1000 and 1500.
        double prog0 = Math.Floor (b.ProgMin  / 500.0) * 500;
        double prog1 = Math.Ceiling(b.ProgMax / 500.0) * 500;
        double yTop  = ctx.SY(cot1);                              // maior cota = Y mais alto
        double gTxtH = ctx.TxtH * 0.75;
        var  inv     = CultureInfo.InvariantCulture;

        // Linhas horizontais de cota
        for (double cot = cot0; cot <= cot1 + 1e-6; cot += 25)
        {
            // The 1e-6 margin in the loop bound keeps the last multiple of 25 despite floating
            // error from repeated addition.
            double y = ctx.SY(cot);
            doc.Entities.Add(Ln(x0, y, x1, y, layGrade));
            // Elevation labels sit just left of the grid, right-aligned so that their ends line up
            // against x0.
            doc.Entities.Add(new Text(cot.ToString("F0", inv), new Vector2(x0 - gTxtH * 0.4, y + gTxtH * 0.15), gTxtH) { Layer = layText, Alignment = TextAlignment.BottomRight });
        }

        // Linhas verticais de progressiva
        for (double p = prog0; p <= prog1 + 1e-6; p += 500)
        {
            // Skips lines more than 1 m outside the content so that the rounded start and end do
            // not draw lines beyond the terrain.
            if (p < b.ProgMin - 1 || p > b.ProgMax + 1) continue;
            double x = ctx.SX(p);
            doc.Entities.Add(Ln(x, yBot, x, yTop, layGrade));
            // Progressive labels are placed above the top grid line.
            doc.Entities.Add(new Text(p.ToString("F0", inv), new Vector2(x + gTxtH * 0.3, yTop + gTxtH * 0.3), gTxtH) { Layer = layText });
        }
    }

    // =========================================================================
    // PERFIL — terreno (eixo + laterais), obstáculos
    // =========================================================================
    private static void ExportarPerfil(DxfDocument doc, Ctx ctx, PerfilData perfil,
                                       Layer layEixo, Layer layEsq, Layer layDir, Layer layObs)
    {
        // Linha do eixo — Polyline2D apenas para múltiplos vértices
        if (perfil.Pontos.Count >= 2)
        {
            // A single terrain point is not drawn because a polyline needs at least two vertices.
            var vs = perfil.Pontos.Select(p => new Polyline2DVertex(ctx.SX(p.Progressiva), ctx.SY(p.Cota))).ToList();
            doc.Entities.Add(new Polyline2D(vs) { Layer = layEixo });
        }

        // Linhas laterais
        ExportarPerfilLateral(doc, ctx, perfil.PontosLateralEsq, layEsq);
        // Both lateral lines go through the same gap-splitting routine, each on its own colour
        // layer.
        ExportarPerfilLateral(doc, ctx, perfil.PontosLateralDir, layDir);

        // Obstáculos — linha vertical + texto vertical
        foreach (ObstaculoPerfil o in perfil.Obstaculos)
        {
            // A zero or negative obstacle height is raised to 0.1 m so that the vertical mark
            // always has a visible length.
            double alt    = Math.Max(o.Altura, 0.1);
            double x      = ctx.SX(o.Progressiva);
            double yIni   = ctx.SY(o.Cota);
            double yFim   = ctx.SY(o.Cota + alt);
            // Colour is looked up from the obstacle code in the configured table and set on the
            // entity, overriding the OBSTACULOS layer colour.
            var    color  = Aci(CoresObstaculosService.ResolverCor(o.Codigo, ctx.Cores.TabelaObstaculos));
            doc.Entities.Add(new Line(new Vector3(x, yIni, 0), new Vector3(x, yFim, 0)) { Layer = layObs, Color = color });
            // The description is rotated 90 degrees and placed 1.2 text heights to the left of the
            // mark, reading upward from the obstacle base.
            if (!string.IsNullOrEmpty(o.Descricao))
                doc.Entities.Add(new Text(o.Descricao, new Vector2(x - ctx.TxtH * 1.2, yIni), ctx.TxtH * 0.7) { Layer = layObs, Color = color, Rotation = 90 });
        }
    }

    /// <summary>
    /// Draws lateral terrain points as separate polylines, breaking the line wherever two
    /// consecutive points are more than 3 m apart in progressive.
    /// </summary>
    private static void ExportarPerfilLateral(DxfDocument doc, Ctx ctx,
                                               List<PontoTerrenoPerfil> pontos, Layer layer)
    {
        if (pontos.Count < 2) return;
        var vs = new List<Polyline2DVertex>();
        for (int i = 0; i < pontos.Count; i++)
        {
            // For progressives 0, 1, 2, 10 and 11 the jump from 2 to 10 is a gap, so one polyline
            // covers 0 to 2 and a second covers 10 to 11.
            bool gap = i > 0 && pontos[i].Progressiva - pontos[i - 1].Progressiva > 3.0;
            if (gap)
            {
                if (vs.Count >= 2)
                    doc.Entities.Add(new Polyline2D(new List<Polyline2DVertex>(vs)) { Layer = layer });
                vs.Clear();
            }
            // After a gap the list has just been cleared, so the current point always starts the
            // next run; a run left with a single point is dropped.
            if (!gap || vs.Count == 0)
                vs.Add(new Polyline2DVertex(ctx.SX(pontos[i].Progressiva), ctx.SY(pontos[i].Cota)));
        }
        // Flushes the last run, which the loop never reaches a gap for.
        if (vs.Count >= 2)
            doc.Entities.Add(new Polyline2D(new List<Polyline2DVertex>(vs)) { Layer = layer });
    }

    // Exporta as linhas de indicação dos vértices e o texto vertical
    private static void ExportarVerticesPerfil(DxfDocument doc, Ctx ctx, PerfilData perfil,
                                              DrawBounds b, Layer layVert, Layer layText)
    {
        // Vertex lines need terrain interpolation, which needs at least two profile points.
        if (perfil.Vertices.Count == 0 || perfil.Pontos.Count < 2) return;

        // Despite its name this is the bottom of the bounds (lowest elevation), where each vertex
        // line starts and where its labels begin.
        double yMax = ctx.SY(b.CotaMin);
        var culture = CultureInfo.GetCultureInfo("pt-BR");

        foreach (VerticeAlinhamento v in perfil.Vertices)
        {
            // The line runs from the bottom of the grid up to the terrain at the vertex
            // progressive.
            double cota = InterpolarCotaPerfil(perfil.Pontos, v.Progressiva);
            double x    = ctx.SX(v.Progressiva);
            double yBot = ctx.SY(cota);

            doc.Entities.Add(Ln(x, yMax, x, yBot, layVert));

            // Prepara os strings para vértice
            double deflex = v.AnguloDeflexao;
            // Deflections under 0.01 are printed as zero; otherwise the absolute value gets "E"
            // when positive and "D" when negative, so -12.5 becomes "12,50°D" in pt-BR format.
            string txtDefl = Math.Abs(deflex) < 0.01 ? "0.00°" : $"{Math.Abs(deflex).ToString("F2", culture)}°{(deflex > 0 ? "E" : "D")}";

            // Both labels are rotated 90 degrees and start a little above the bottom line.
            double yText = yMax + ctx.TxtH * 0.3;

            // Desenha linha 1: Nome
            doc.Entities.Add(new Text(v.Nome,
                new Vector2(x + ctx.Tick * 0.3, yText), ctx.FonteVerticeNome)
            { Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft });

            // Desenha linha 2: Deflexão e Progressiva
            string linhaInfo = $"{txtDefl}  Prog={v.Progressiva.ToString("F2", culture)}";
            // With rotated text, a shift in X places the info line beside the name; the 1.3 factor
            // on the name font size keeps the two columns from overlapping.
            doc.Entities.Add(new Text(linhaInfo,
                new Vector2(x + ctx.Tick * 0.3 + ctx.FonteVerticeNome * 1.3, yText), ctx.FonteVerticeAngulo)
            { Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft });
        }
    }

    /// <summary>
    /// Linear interpolation of terrain elevation at a progressive; it expects points in ascending
    /// progressive order and at least one point, and clamps to the end elevations outside the
    /// range.
    /// </summary>
    private static double InterpolarCotaPerfil(List<PontoTerrenoPerfil> pontos, double prog)
    {
        // With points (100, 50) and (200, 70), any progressive below 100 returns 50, and
        // progressive 150 returns 60.
        if (prog <= pontos[0].Progressiva) return pontos[0].Cota;
        if (prog >= pontos[pontos.Count - 1].Progressiva) return pontos[pontos.Count - 1].Cota;
        for (int i = 0; i < pontos.Count - 1; i++)
        {
            var p1 = pontos[i]; var p2 = pontos[i + 1];
            // The first segment that contains the progressive wins, so at a shared point the
            // earlier segment is used.
            if (prog >= p1.Progressiva && prog <= p2.Progressiva)
            {
                double l = p2.Progressiva - p1.Progressiva;
                // Two points with the same progressive would divide by zero; t = 0 returns the
                // first point's elevation instead.
                double t = l > 1e-9 ? (prog - p1.Progressiva) / l : 0;
                return p1.Cota + t * (p2.Cota - p1.Cota);
            }
        }
        return pontos[pontos.Count - 1].Cota;
    }

    /// <summary>
    /// For each crossing line, finds where its alignment crosses the main one, and marks on the
    /// profile the crossing cable heights with their clearance above the terrain, plus the crossing
    /// name.
    /// </summary>
    private static void ExportarMarcadoresTravessias(DxfDocument doc, Ctx ctx, PerfilData perfil,
        List<TravessiaData> travessias, string caminhoProjeto, Layer layMarca, Layer layAltura, Layer layText)
    {
        // Both the main alignment and the terrain need at least two entries for a crossing point
        // and elevation to exist.
        if (perfil.Vertices.Count < 2 || perfil.Pontos.Count < 2) return;
        var culture = CultureInfo.GetCultureInfo("pt-BR");

        foreach (TravessiaData t in travessias)
        {
            // Crossings without their own profile or with fewer than two vertices cannot be
            // intersected and are skipped without a mark.
            if (t.Perfil is null || t.Perfil.Vertices.Count < 2) continue;
            // When the alignments do not cross, the crossing is skipped; otherwise the call gives
            // the progressive on each line and both direction vectors.
            if (!Plano3DGeometriaService.EncontrarCruzamentoAlinhamentos(
                    perfil.Vertices, t.Perfil.Vertices,
                    out double progMain, out double progTravessia,
                    out double tanPrincipalX, out double tanPrincipalY, out double tanTravessiaX, out double tanTravessiaY))
                continue;

            double xMarca = ctx.SX(progMain);
            double cotaEixo = InterpolarCotaPerfil(perfil.Pontos, progMain);

            // Each entry pairs a cable elevation with its lateral offset; the crossing's own
            // progressive at the crossing point is passed in.
            var alturas = CatenariaService.CalcularAlturasCabosTravessia(caminhoProjeto, t, progTravessia);

            double raio = ctx.TxtH * 0.4;
            double cotaNome;

            // With no cable heights, only a circle on the main terrain at the crossing point is
            // drawn, and the name is placed above that point.
            if (alturas.Count == 0)
            {
                cotaNome = cotaEixo;
                doc.Entities.Add(new Circle(new Vector2(xMarca, ctx.SY(cotaNome)), raio) { Layer = layMarca });
            }
            else
            {
                // Cota mais alta entre os cabos — base para o nome da travessia
                cotaNome = alturas.Max(a => a.Item1);

                // Each cable sits at a lateral offset from the crossing axis, which moves where it
                // meets the main line; it is marked at that shifted progressive and measured
                // against the terrain there.
                foreach ((double cotaCab, double afastamento) in alturas)
                {
                    double desvio  = Plano3DGeometriaService.DesvioProgressivaPorAfastamentoLateral(
                                         tanPrincipalX, tanPrincipalY, tanTravessiaX, tanTravessiaY, afastamento);
                    double progCab = progMain + desvio;
                    double cotaTer = InterpolarCotaPerfil(perfil.Pontos, progCab);
                    double xCab = ctx.SX(progCab);
                    double yCab = ctx.SY(cotaCab);
                    double yBot = ctx.SY(cotaTer);

                    // Marca circular
                    doc.Entities.Add(new Circle(new Vector2(xCab, yCab), raio) { Layer = layMarca });

                    // Linha pontilhada vertical do terreno até o cabo, com a altura
                    doc.Entities.Add(Ln(xCab, yBot, xCab, yCab, layAltura));
                    // The label gives the absolute vertical distance, so a cable below the terrain
                    // line still shows a positive number.
                    double altDiff = Math.Abs(cotaCab - cotaTer);
                    TxtAdd(doc, altDiff.ToString("F2", culture) + " m",
                           xCab + ctx.TxtH * 0.3, (yBot + yCab) / 2.0, ctx.TxtH * 0.7, layAltura);
                }

                // Anotação na base da marca
                TxtAdd(doc, "Projeção no Eixo",
                       xMarca - ctx.TxtH * 0.5, ctx.SY(cotaEixo) - ctx.TxtH * 1.2,
                       ctx.TxtH * 0.6, layAltura);
            }

            // The name is placed 1.5 text heights above the highest cable, or above the terrain
            // when there are no cables.
            TxtAdd(doc, t.Nome, xMarca - ctx.TxtH * 0.5, ctx.SY(cotaNome) + ctx.TxtH * 1.5, ctx.TxtH, layText);
        }
    }

    // =========================================================================
    // TRAMO — condutores F1/F2/F3, solo, mata, pararraios, esferas, rótulos
    // =========================================================================
    private static void ExportarTramo(DxfDocument doc, Ctx ctx, TramoLocado tramo,
                                      string caminhoProjeto, double distCaboSolo, double distCaboMata,
                                      Layer layEstr, LayersCondutor layCond,
                                      Layer laySolo, Layer layMata,
                                      Layer layPR1, Layer layPR2, Layer layEsferas, Layer layText,
                                      Dictionary<long, (double VM, double VG, double VGX)>? vmvgMap)
    {
        // A tramo with no structures draws nothing, not even its info text.
        if (tramo.Estruturas.Count == 0) return;

        // Sorting by progressive makes each pair sorted[i], sorted[i+1] a span, which every span
        // routine below relies on.
        var sorted = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
        // Tr and pc are the tension and cable weight loaded for the tramo's criterion; both are 0
        // when the criterion, the project path or the cable is missing.
        var (Tr, pc) = CarregarCatenaria(sorted, tramo.Criterio, caminhoProjeto);
        // Without a valid pair no conductors or clearance curves are drawn, but structures, labels
        // and shield wires still are.
        bool temCurva = Tr > 0 && pc > 0;
        // One lowest-point progressive per span; without a curve the array is sized the same but
        // holds zeros.
        double[] xk   = temCurva ? ComputarVertices(sorted, Tr, pc) : new double[Math.Max(0, sorted.Count - 1)];
        double[] vgL  = ComputarVG(sorted, xk);
        // Catenary parameter, tension divided by weight per metre, in metres; Cat and
        // ComputarVertices take it as the c in y = c·cosh(x/c).
        double   Hx   = temCurva ? Tr / pc : 0;

        // VGX (cenário com a temperatura cfg.TemperaturaVaoGravante), calculado apenas
        // quando o "VG (X°C)" está ativo.
        double[] vgxL = new double[sorted.Count];
        // VGX needs a second catenary at the configured temperature; when this option is off, vgxL
        // stays all zeros, which is harmless because the VG(X) line is printed only under the same
        // option.
        if (ctx.CfgTexto.MostrarVaoGravanteTemp)
        {
            // Same criterion and ruling span, but with the temperature replaced by TempVgX.
            var (TrX, pcX) = CarregarCatenaria(sorted, tramo.Criterio, caminhoProjeto, TempVgX(ctx));
            double[] xkX = TrX > 0 && pcX > 0 ? ComputarVertices(sorted, TrX, pcX) : new double[Math.Max(0, sorted.Count - 1)];
            vgxL = ComputarVG(sorted, xkX);
        }

        for (int i = 0; i < sorted.Count; i++)
        {
            // The structure's centimetre key is looked up in the global map so that values that
            // span several tramos take priority.
            long   key = ProgKey(sorted[i].Progressiva);
            double vm, vg, vgx;
            // Without a global entry, the tramo's own values are used; end structures get NaN for
            // VM, which prints as "---".
            if (vmvgMap != null && vmvgMap.TryGetValue(key, out var entry)) { (vm, vg, vgx) = entry; }
            else { vm = i == 0 || i == sorted.Count - 1 ? double.NaN : VMLocal(sorted, i); vg = vgL[i]; vgx = vgxL[i]; }
            ExportarEstrutura(doc, ctx, sorted[i], vm, vg, vgx, layEstr, layCond, layText);
        }

        // Phase conductors and the ground and vegetation clearance curves share the same catenary
        // parameter.
        if (temCurva)
        {
            ExportarCondutores(doc, ctx, sorted, Hx, layCond);
            ExportarVerificacao(doc, ctx, sorted, Hx, distCaboSolo, distCaboMata, laySolo, layMata);
        }

        // Condutores vão e vem (circuito 2) — desenhados pela catenária do critério secundário,
        // trecho a trecho EXCLUSIVAMENTE quando AMBAS as estruturas têm CircuitoDuplo = TRUE marcado.
        if (!string.IsNullOrEmpty(tramo.CriterioCirc2))
        {
            // The second circuit uses its own criterion and parameter, and is drawn only on spans
            // where both ends are marked CircuitoDuplo.
            var (TrC2, pcC2) = CarregarCatenaria(sorted, tramo.CriterioCirc2, caminhoProjeto);
            if (TrC2 > 0 && pcC2 > 0)
            {
                double HxC2 = TrC2 / pcC2;
                // Reuses the phase layers, so second-circuit conductors look the same as the first
                // circuit's.
                ExportarCondutores(doc, ctx, sorted, HxC2, layCond, somenteCircuitoDuplo: true);
                ExportarVerificacao(doc, ctx, sorted, HxC2, distCaboSolo, distCaboMata, laySolo, layMata, somenteCircuitoDuplo: true);
            }
        }

        // Each shield wire is drawn only when its criterion is named; the boolean picks which
        // offset sets its height.
        if (!string.IsNullOrEmpty(tramo.CriterioPR1))
            ExportarPararaios(doc, ctx, sorted, tramo.CriterioPR1, true,  caminhoProjeto, layPR1, tramo.EsferasPR1, layEsferas);
        if (!string.IsNullOrEmpty(tramo.CriterioPR2))
            ExportarPararaios(doc, ctx, sorted, tramo.CriterioPR2, false, caminhoProjeto, layPR2, tramo.EsferasPR2, layEsferas);

        // Span lengths, then the tramo name and ruling span below the first structure.
        ExportarRotulosVao(doc, ctx, sorted, layText);
        // Same ruling span formula that CarregarCatenaria writes into the criterion.
        double vaoBasico = CalcularVaoBasico(sorted);
        ExportarInfoTramo(doc, ctx, sorted[0], tramo.NomeTramo, vaoBasico, layText);
    }

    /// <summary>
    /// Draws one structure as vertical segments with ticks at the three phase heights and a
    /// configurable block of labels next to it.
    /// </summary>
    private static void ExportarEstrutura(DxfDocument doc, Ctx ctx, EstruturaLocada est,
                                          double vm, double vg, double vgx,
                                          Layer layEstr, LayersCondutor layCond, Layer layText)
    {
        double x      = ctx.SX(est.Progressiva);
        double yTerr  = ctx.SY(est.CotaTerreno);
        // Phase 1 hangs at the useful height, phase 2 DistF1F2 above it and phase 3 DistF2F3 above
        // that; the shield-wire heights add their offsets to the phase-3 level.
        double yHu    = ctx.SY(est.CotaTerreno + est.AlturaUtil);
        double yF1    = ctx.SY(est.CotaTerreno + est.AlturaUtil + est.DistF1F2);
        double yF2    = ctx.SY(est.CotaTerreno + est.AlturaUtil + est.DistF1F2 + est.DistF2F3);
        double yPR1   = ctx.SY(est.CotaTerreno + est.AlturaUtil + est.DistF1F2 + est.DistF2F3 + est.OffsetPR1DoCaboF3);
        double yPR2   = ctx.SY(est.CotaTerreno + est.AlturaUtil + est.DistF1F2 + est.DistF2F3 + est.OffsetPR2DoCaboF3);

        doc.Entities.Add(Ln(x, yTerr, x, yHu, layEstr));
        // The part between phase 1 and phase 3 is drawn on the column layer instead of the
        // structure layer.
        doc.Entities.Add(Ln(x, yHu, x, yF2, layCond.Coluna));
        // Shield-wire extensions are drawn only when the matching DistF3PR value is positive, up
        // to the height given by the offset field.
        if (est.DistF3PR1 > 0) doc.Entities.Add(Ln(x, yF2, x, yPR1, layEstr));
        if (est.DistF3PR2 > 0) doc.Entities.Add(Ln(x, yF2, x, yPR2, layEstr));

        double tick = ctx.Tick;
        // Ticks at the three phase heights take their phase colours in order: phase 1 at Hu, phase
        // 2 above it, phase 3 at the top.
        double[] ysF = [yHu, yF1, yF2];
        for (int f = 0; f < ysF.Length; f++)
            doc.Entities.Add(Ln(x - tick, ysF[f], x + tick, ysF[f], layCond.DaFase(f + 1)));

        // Labels start 1.2 text heights above the highest drawn point among phase 3 and the two
        // shield-wire tops.
        double yBase = Math.Max(Math.Max(yPR1, yPR2), yF2) + ctx.TxtH * 1.2;
        var    culture = CultureInfo.GetCultureInfo("pt-BR");
        var    cfgTxt  = ctx.CfgTexto;

        // The first label line joins number and type with a space, then the useful and total
        // heights with " - ", then adds the load after " / ", for example "12 SU - Hu=15 - 18 /
        // 600".
        var rotLines = new List<string>();
        var partA    = new List<string>();
        if (cfgTxt.MostrarNumero) partA.Add(est.Numero.ToString());
        if (cfgTxt.MostrarTipo)   partA.Add(est.Tipo);
        string discA = string.Join(" ", partA);
        if (!string.IsNullOrEmpty(discA)) rotLines.Add(discA);
        if (cfgTxt.MostrarAlturaUtil)        rotLines.Add("Hu=" + est.AlturaUtil.ToString("0.##", culture));
        if (cfgTxt.MostrarAlturaTotalPoste)  rotLines.Add(est.AlturaTotalPoste.ToString("0.##", culture));
        // Each piece appears only when its setting is on; an empty result adds no line.
        string rotStr = string.Join(" - ", rotLines);
        if (cfgTxt.MostrarCargaPoste)
        {
            string cargaStr = est.CargaPoste.ToString("0.##", culture);
            rotStr = string.IsNullOrEmpty(rotStr) ? cargaStr : rotStr + " / " + cargaStr;
        }

        // Extra lines follow in a fixed order; VM, VG and VG(X) print "---" for NaN values such as
        // end structures.
        var textLines = new List<string>();
        if (!string.IsNullOrEmpty(rotStr))             textLines.Add(rotStr);
        if (cfgTxt.MostrarAlturaUtilLinha)             textLines.Add("Hu= " + est.AlturaUtil.ToString("0.##", culture));
        if (cfgTxt.MostrarCoordX)                       textLines.Add("X= " + est.UtmX.ToString("F3", culture));
        if (cfgTxt.MostrarCoordY)                       textLines.Add("Y= " + est.UtmY.ToString("F2", culture));
        if (cfgTxt.MostrarCota)                         textLines.Add("Cota= " + est.CotaTerreno.ToString("F2", culture));
        if (cfgTxt.MostrarVaoMedio)                     textLines.Add("VM=" + (double.IsNaN(vm) ? "---" : vm.ToString("F2", culture)));
        if (cfgTxt.MostrarVaoGravante)                  textLines.Add("VG=" + (double.IsNaN(vg) ? "---" : vg.ToString("F2", culture)));
        if (cfgTxt.MostrarVaoGravanteTemp)              textLines.Add("VG(" + TempVgX(ctx).ToString("0.##", culture) + ")=" + (double.IsNaN(vgx) ? "---" : vgx.ToString("F2", culture)));

        // In vertical mode each line is rotated and shifted right by the spacing; in horizontal
        // mode lines stack upward with the first one on top.
        for (int i = 0; i < textLines.Count; i++)
        {
            int invertIdx = textLines.Count - 1 - i;
            bool vertical = cfgTxt.TextoVerticalPerfil;
            var position = vertical
                ? new Vector2(x + ctx.TxtH * 0.8 + i * ctx.EspacamentoLinhasEstrutura, yBase)
                : new Vector2(x + ctx.TxtH * 0.8, yBase + invertIdx * ctx.EspacamentoLinhasEstrutura);
            var t = new Text(textLines[i], position, ctx.FonteEstrutura) { Layer = layText };
            if (vertical) t.Rotation = 90;
            doc.Entities.Add(t);
        }
    }

    /// <summary>
    /// Draws the three phase catenaries of every span with the same parameter H, each ending at the
    /// phase heights of its two structures and carrying a mark at its lowest point.
    /// </summary>
    private static void ExportarCondutores(DxfDocument doc, Ctx ctx, List<EstruturaLocada> sorted,
                                           double H, LayersCondutor layers, bool somenteCircuitoDuplo = false)
    {
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            EstruturaLocada e0 = sorted[i], e1 = sorted[i + 1];
            // In second-circuit mode a span is skipped unless both of its ends are marked as
            // double-circuit.
            if (somenteCircuitoDuplo && (!e0.CircuitoDuplo || !e1.CircuitoDuplo)) continue;
            // Attachment heights match the tick heights drawn in ExportarEstrutura for the same
            // phase.
            Cat(doc, ctx, e0.Progressiva, e0.CotaTerreno + e0.AlturaUtil,              e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil,              H, layers.F1, desenharGravante: true);
            Cat(doc, ctx, e0.Progressiva, e0.CotaTerreno + e0.AlturaUtil + e0.DistF1F2, e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2, H, layers.F2, desenharGravante: true);
            Cat(doc, ctx, e0.Progressiva, e0.CotaTerreno + e0.AlturaUtil + e0.DistF1F2 + e0.DistF2F3, e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2 + e1.DistF2F3, H, layers.F3, desenharGravante: true);
        }
    }

    /// <summary>
    /// Draws clearance curves below phase 1 of each span, shifted down by the ground distance and
    /// by the vegetation distance.
    /// </summary>
    private static void ExportarVerificacao(DxfDocument doc, Ctx ctx, List<EstruturaLocada> sorted,
                                            double H, double distSolo, double distMata,
                                            Layer laySolo, Layer layMata, bool somenteCircuitoDuplo = false)
    {
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            EstruturaLocada e0 = sorted[i], e1 = sorted[i + 1];
            if (somenteCircuitoDuplo && (!e0.CircuitoDuplo || !e1.CircuitoDuplo)) continue;
            // Both ends are lowered by the same amount, so the height difference and the curve
            // shape stay the same; the curve is the phase-1 catenary moved down.
            double cabo0 = e0.CotaTerreno + e0.AlturaUtil;
            double cabo1 = e1.CotaTerreno + e1.AlturaUtil;
            // A distance of zero or less turns that curve off.
            if (distSolo > 0) Cat(doc, ctx, e0.Progressiva, cabo0 - distSolo, e1.Progressiva, cabo1 - distSolo, H, laySolo);
            if (distMata > 0) Cat(doc, ctx, e0.Progressiva, cabo0 - distMata, e1.Progressiva, cabo1 - distMata, H, layMata);
        }
    }

    /// <summary>
    /// Draws one shield wire span by span with its own criterion's catenary, and puts a circle for
    /// each marker sphere at the wire height at the sphere's progressive.
    /// </summary>
    private static void ExportarPararaios(DxfDocument doc, Ctx ctx, List<EstruturaLocada> sorted,
                                          string criterioNome, bool isPR1,
                                          string caminhoProjeto, Layer layer,
                                          List<EsferaSinalizacao> esferas, Layer layEsferas)
    {
        if (sorted.Count < 2) return;
        // A shield wire with no usable criterion or cable draws nothing, not even its spheres.
        var (Tr, pc) = CarregarCatenaria(sorted, criterioNome, caminhoProjeto);
        if (Tr <= 0 || pc <= 0) return;
        double H  = Tr / pc;
        double tk = ctx.TxtH * 0.4;
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            EstruturaLocada e0 = sorted[i], e1 = sorted[i + 1];
            // Height is the phase-3 level plus the selected offset, the same as the top of the
            // extension drawn in ExportarEstrutura.
            double cy0 = e0.CotaTerreno + e0.AlturaUtil + e0.DistF1F2 + e0.DistF2F3 + (isPR1 ? e0.OffsetPR1DoCaboF3 : e0.OffsetPR2DoCaboF3);
            double cy1 = e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2 + e1.DistF2F3 + (isPR1 ? e1.OffsetPR1DoCaboF3 : e1.OffsetPR2DoCaboF3);
            Cat(doc, ctx, e0.Progressiva, cy0, e1.Progressiva, cy1, H, layer);

            // Every sphere in the list is tested against every span, so a sphere only shows where
            // its progressive falls inside a span.
            foreach (EsferaSinalizacao esf in esferas)
            {
                // A sphere exactly on a structure lies in the span on each side and is drawn in
                // both.
                if (esf.Progressiva < e0.Progressiva || esf.Progressiva > e1.Progressiva) continue;
                double L      = e1.Progressiva - e0.Progressiva;
                double TYdiff = cy1 - cy0;
                // Repeats Cat's lowest-point calculation for this span so that the sphere lands on
                // the drawn curve rather than on a straight line between the ends.
                double s      = Math.Sinh(L / (2.0 * H));
                double kAdj   = Math.Abs(s) > 1e-12 ? TYdiff / (2.0 * H * s) : 0;
                double xkCat  = (L / 2.0) - H * Math.Log(kAdj + Math.Sqrt(kAdj * kAdj + 1.0));
                double Cnk    = Math.Cosh(xkCat / H);
                double X1     = esf.Progressiva - e0.Progressiva;
                // Height above the first attachment; at X1 = 0 it is 0 and at X1 = L it equals
                // TYdiff, so the curve passes through both ends.
                double yCat   = H * (Math.Cosh((X1 - xkCat) / H) - Cnk);
                double yCsf   = cy0 + yCat;
                doc.Entities.Add(new Circle(new Vector2(ctx.SX(esf.Progressiva), ctx.SY(yCsf)), tk) { Layer = layEsferas });
            }
        }
    }

    /// <summary>
    /// Writes each span length at its midpoint, above the higher of the two phase-3 attachments.
    /// </summary>
    private static void ExportarRotulosVao(DxfDocument doc, Ctx ctx, List<EstruturaLocada> sorted, Layer layer)
    {
        var culture = CultureInfo.GetCultureInfo("pt-BR");
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            double vao  = sorted[i + 1].Progressiva - sorted[i].Progressiva;
            double midX = ctx.SX((sorted[i].Progressiva + sorted[i + 1].Progressiva) / 2.0);
            // Uses phase-3 heights only; the shield-wire tops are ignored when placing the label.
            double topY = ctx.SY(Math.Max(
                sorted[i].CotaTerreno     + sorted[i].AlturaUtil     + sorted[i].DistF1F2     + sorted[i].DistF2F3,
                sorted[i + 1].CotaTerreno + sorted[i + 1].AlturaUtil + sorted[i + 1].DistF1F2 + sorted[i + 1].DistF2F3));
            // The label starts 2 span-font heights above that top, and its left edge sits at the
            // midpoint.
            doc.Entities.Add(new Text(vao.ToString("F2", culture), new Vector2(midX, topY + ctx.FonteVao * 2), ctx.FonteVao)
            { Layer = layer });
        }
    }

    /// <summary>
    /// Writes the tramo name and its ruling span in two lines below the first structure.
    /// </summary>
    private static void ExportarInfoTramo(DxfDocument doc, Ctx ctx, EstruturaLocada primeira,
                                          string nomeTramo, double vaoBasico, Layer layer)
    {
        var culture = CultureInfo.GetCultureInfo("pt-BR");
        double x  = ctx.SX(primeira.Progressiva);
        // Placed 5 text heights below the first structure's terrain, with the second line one
        // TxtSpc lower.
        double y0 = ctx.SY(primeira.CotaTerreno) - ctx.TxtH * 5;
        doc.Entities.Add(new Text("Tramo=" + nomeTramo, new Vector2(x, y0), ctx.TxtH) { Layer = layer });
        doc.Entities.Add(new Text("Vao Basico=" + vaoBasico.ToString("F2", culture), new Vector2(x, y0 - ctx.TxtSpc), ctx.TxtH) { Layer = layer });
    }

    // =========================================================================
    // BARRA DE LOCAÇÃO — abaixo do gráfico
    // =========================================================================
    private static double ExportarBarraProgressiva(DxfDocument doc, Ctx ctx,
                                                   List<EstruturaGlobal> locacao,
                                                   PerfilData? perfil, double yMinDxf,
                                                   Layer layBarra, Layer layText)
    {
        // Guard for direct calls; it returns the input Y, so the caller places the next section as
        // if the bar were absent.
        if (locacao.Count < 2) return yMinDxf;

        double txtH = ctx.TxtH;
        double gapAcimaBarra = 15;
        // The bar starts 15 text heights below the lowest terrain; each band below is a fixed
        // multiple of the text height, so the layout grows with TxtH and not with the scales.
        double yBaseBarra    = yMinDxf - gapAcimaBarra * txtH;
        double yBaseEstr;

        // ── Barra de cotas do terreno e progressiva ────────────────────────────
        if (perfil != null && perfil.Pontos.Count >= 2 && perfil.ExtensaoTotal > 0)
        {
            // Terrain band: elevation row 7 TxtH below the top line, progressive row 10 below
            // that, and the structure bar 5 further down.
            double yCotaTer    = yBaseBarra - 7 * txtH;
            double yProg       = yCotaTer  - 10 * txtH;
            double yHorPerfil  = yProg     - 5 * txtH;
            yBaseEstr          = yHorPerfil;

            // The band starts at whichever is further left, 30 text heights before the first
            // structure (room for the titles) or progressive 0.
            double xInicioCota = Math.Min(ctx.SX(locacao.First().Estrutura.Progressiva) - 30 * txtH, ctx.SX(0));
            // It ends at the last structure or the end of the profile, whichever is further right.
            double xFimCota = Math.Max(ctx.SX(locacao.Last().Estrutura.Progressiva), ctx.SX(perfil.ExtensaoTotal));
            double xTxtCota = xInicioCota + 1.5 * txtH;

            // Three horizontal lines: the top of the bar and the elevation and progressive rows.
            double[] ysHorizontais = { yBaseBarra, yCotaTer, yProg };
            foreach (double yH in ysHorizontais)
                doc.Entities.Add(Ln(xInicioCota, yH, xFimCota, yH, layBarra));
            TxtAdd(doc, "COTA DAS ESTACAS (m)",        xTxtCota, yCotaTer + 3 * txtH, txtH, layText);
            TxtAdd(doc, "PROGRESSIVA DAS ESTACAS (m)", xTxtCota, yProg + 4.5 * txtH, txtH, layText);

            var culturaTerreno = CultureInfo.GetCultureInfo("pt-BR");
            // traços a cada 25m
            for (double p = 0; p <= perfil.ExtensaoTotal + 1e-6; p += 25)
            {
                // Ticks go every 25 m from 0; for a 60 m profile they fall at 0, 25 and 50, and
                // the Min only trims floating drift near the end.
                double pFinal = Math.Min(p, perfil.ExtensaoTotal);
                double cota = InterpolarCotaPerfil(perfil.Pontos, pFinal);
                double x = ctx.SX(pFinal);
                doc.Entities.Add(Ln(x, yProg, x, yProg + 0.7 * txtH, layBarra));
                // Each tick pair draws a short mark at the progressive row and a longer line up
                // through the elevation row, where the rotated value sits.
                doc.Entities.Add(Ln(x, yProg, x, yCotaTer + 0.5 * txtH, layBarra));
                doc.Entities.Add(new Text(pFinal.ToString("F2", culturaTerreno), new Vector2(x, yProg + 1.5 * txtH), txtH)
                {
                    Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft
                });
                doc.Entities.Add(new Text(cota.ToString("F2", culturaTerreno), new Vector2(x, yCotaTer + txtH), txtH)
                {
                    Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft
                });
            }
        }
        else
            yBaseEstr = yBaseBarra;

        // ── Barra das estruturas ───────────────────────────────────────────────
        double yCotaEstr     = yBaseEstr      - 7 * txtH;
        // Structure bar rows, top to bottom: elevations, distances, progressives, numbers, and a
        // line of circles 10 TxtH below the numbers.
        double yDistEstr     = yCotaEstr      - 5 * txtH;
        double yProgEstr     = yDistEstr      - 10 * txtH;
        double yNroEstr      = yProgEstr      - 7 * txtH;
        double yBarraNro     = yNroEstr       - 10 * txtH;

        // This bar spans only the located structures, with the same 30-text-height margin on the
        // left for the titles.
        double xInicioEstr = ctx.SX(locacao.First().Estrutura.Progressiva);
        double xFimEstr    = ctx.SX(locacao.Last().Estrutura.Progressiva);
        double margem      = 30 * txtH;
        double xInicioLoc  = xInicioEstr - margem;
        double xTxtLoc     = xInicioLoc + 1.5 * txtH;

        // 5 linhas horizontais (base, cotas estr, dist estr, prog estr, nro)
        double[] ysHorInfo = { yBaseEstr, yCotaEstr, yDistEstr, yProgEstr, yNroEstr };
        // The five row lines use the same start and end; the circle line below is drawn
        // separately.
        foreach (double yH in ysHorInfo)
            doc.Entities.Add(Ln(xInicioLoc, yH, xFimEstr, yH, layBarra));
        // Circles and repeated numbers hang on this line, the lowest Y in the bar.
        doc.Entities.Add(Ln(xInicioLoc, yBarraNro, xFimEstr, yBarraNro, layBarra));

        TxtAdd(doc, "COTAS DAS ESTRUTURAS (m)",     xTxtLoc, yCotaEstr + 3 * txtH,   txtH, layText);
        TxtAdd(doc, "DISTANCIA ENTRE ESTRUTURAS (m)", xTxtLoc, yDistEstr + 2 * txtH,   txtH, layText);
        TxtAdd(doc, "PROGRESSIVA ESTRUTURAS (m)",   xTxtLoc, yProgEstr + 4.5 * txtH, txtH, layText);
        TxtAdd(doc, "NUMERO DA ESTRUTURA",          xTxtLoc, yNroEstr + 3 * txtH,   txtH, layText);

        var culture = CultureInfo.GetCultureInfo("pt-BR");
        for (int i = 0; i < locacao.Count; i++)
        {
            EstruturaLocada est = locacao[i].Estrutura;
            double x = ctx.SX(est.Progressiva);

            // Traços verticais: conectam cada camada da barra
            doc.Entities.Add(Ln(x, yProgEstr, x, yProgEstr + 0.7 * txtH, layBarra));
            // One line joins the distance row to the elevation row at each structure, acting as a
            // column divider for the span distances written between them.
            doc.Entities.Add(Ln(x, yDistEstr, x, yCotaEstr + 0.5 * txtH, layBarra));

            // Textos de progressiva e cota
            doc.Entities.Add(new Text(est.Progressiva.ToString("F2", culture), new Vector2(x, yProgEstr + 1.5 * txtH), txtH)
            {
                Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft
            });
            doc.Entities.Add(new Text(est.CotaTerreno.ToString("F2", culture), new Vector2(x, yCotaEstr + txtH), txtH)
            {
                Layer = layText, Rotation = 90, Alignment = TextAlignment.BottomLeft
            });

            // The number is written twice, centred in its row and again above its circle.
            string nroStr = est.Numero.ToString();
            doc.Entities.Add(new Text(nroStr, new Vector2(x, yNroEstr + 3.5 * txtH), txtH)
            {
                Layer = layText, Alignment = TextAlignment.MiddleCenter
            });

            // Bolinha + número acima
            doc.Entities.Add(new Circle(new Vector2(x, yBarraNro), 0.6 * txtH) { Layer = layBarra });
            doc.Entities.Add(new Text(nroStr, new Vector2(x, yBarraNro + 2 * txtH), txtH)
            {
                Layer = layText, Alignment = TextAlignment.MiddleCenter
            });
        }

        // Vãos no meio das colunas
        for (int i = 0; i < locacao.Count - 1; i++)
        {
            // Distances come from the stored Vao of structure i, placed between i and i+1; zero or
            // negative values are left blank.
            double vao = locacao[i].Vao;
            if (vao <= 0) continue;
            // Midpoint of two scaled positions; the result is already in drawing units, so no
            // further scaling is needed.
            double xMid = (ctx.SX(locacao[i].Estrutura.Progressiva) + ctx.SX(locacao[i + 1].Estrutura.Progressiva)) / 2.0;
            doc.Entities.Add(new Text(vao.ToString("F2", culture), new Vector2(xMid, yDistEstr + 2 * txtH), txtH)
            {
                Layer = layText, Alignment = TextAlignment.MiddleCenter
            });
        }

        // The caller uses this Y to place the plan strip below the bar.
        return yBarraNro; // retorna último Y desta seção
    }

    // =========================================================================
    // PLANTA REBATIDA — faixa do eixo ± distLateral abaixo da barra de locação.
    // =========================================================================
    private static void ExportarFaixaPlantaRebatida(DxfDocument doc, Ctx ctx,
                                                    PerfilData perfil,
                                                    IEnumerable<EstruturaLocada> estruturas,
                                                    List<PolilinhaDxf>? interferencias,
                                                    List<TextoDxf>? interferenciasTextos,
                                                    double yTopo,
                                                    Layer layEixo, Layer layEsq, Layer layDir,
                                                    Layer layObs, Layer layEstr, Layer layInterf,
                                                    Layer layText)
    {
        // The strip needs at least two alignment vertices for the interference projection and a
        // meaningful axis.
        if (perfil.Vertices.Count < 2) return;

        double txtH         = ctx.TxtH;
        // The half-width of the strip in metres comes from the profile, with 10 m when it is not
        // positive.
        double distLateral  = perfil.LarguraFaixaPerfil > 0 ? perfil.LarguraFaixaPerfil : 10.0;

        // Faixa fixa de altura 30*txtH abaixo de yTopo — independente de distLateral.
        // O eixo fica no meio da faixa; as laterais mapeiam distEixo proporcionalmente
        // (distLateral → 15*txtH).
        double faixaY     = 30 * txtH;
        // The strip is always 30 text heights tall, with the axis in the middle, whatever the real
        // half-width is.
        double centerY    = yTopo - faixaY / 2.0;
        // Drawing units per metre of lateral offset: with TxtH 8 and a 20 m half-width, 120/20
        // gives 6.
        double escalaLateral = (faixaY / 2.0) / distLateral;

        // The strip runs from progressive 0 to the profile length, not just between the
        // structures.
        double xStart = ctx.SX(0);
        double xEnd   = ctx.SX(perfil.ExtensaoTotal);

        // Título
        TxtAdd(doc, "PLANTA REBATIDA (FAIXA)", xStart, yTopo + 2 * txtH, txtH, layText);
        doc.Entities.Add(Ln(xStart, centerY, xEnd, centerY, layEixo));

        // Limites laterais (esq positiva, dir negativa)
        double yEsq = centerY + faixaY / 2.0;
        double yDir = centerY - faixaY / 2.0;
        doc.Entities.Add(Ln(xStart, yEsq, xEnd, yEsq, layEsq));
        doc.Entities.Add(Ln(xStart, yDir, xEnd, yDir, layDir));

        // Map: clamp distEixo em [-distLateral, +distLateral] → Y na faixa.
        double DistEixoToY(double distEixo)
        {
            // Offsets past the half-width are clamped to the edge: with half-width 20 and scale 6,
            // offset 5 maps to centerY + 30 and offset 35 to centerY + 120.
            double d = Math.Max(-distLateral, Math.Min(distLateral, distEixo));
            return centerY + d * escalaLateral;
        }

        // Interferências (polilinhas) projetadas na faixa
        if (interferencias != null && interferencias.Count > 0)
        {
            // The service gives each interference polyline as (progressive, lateral offset) pairs
            // measured from the alignment vertices; pairs are mapped with the same scale and clamp
            // as the obstacles.
            foreach (PolilinhaFaixa pf in InterferenciasDxfService.ProjetarNaFaixa(interferencias, perfil.Vertices))
            {
                if (pf.Pontos.Count < 2) continue;
                // Polylines with fewer than two projected points are skipped above, since a
                // polyline needs two vertices.
                var vs = pf.Pontos.Select(pt => new Polyline2DVertex(ctx.SX(pt.Item1), DistEixoToY(pt.Item2))).ToList();
                doc.Entities.Add(new Polyline2D(vs)
                {
                    Layer = layInterf,
                    Color = new AciColor(pf.R, pf.G, pf.B)
                });
            }
        }

        // Textos das interferências projetados na faixa
        if (interferenciasTextos != null && interferenciasTextos.Count > 0)
        {
            // Texts are rotated 90 degrees at 0.8 of the text height and keep the colour given by
            // the service.
            foreach (TextoFaixa tf in InterferenciasDxfService.ProjetarTextosNaFaixa(interferenciasTextos, perfil.Vertices))
            {
                doc.Entities.Add(new Text(tf.Texto,
                                          new Vector2(ctx.SX(tf.Progressiva), DistEixoToY(tf.DistEixo)),
                                          txtH * 0.8)
                {
                    Layer = layInterf,
                    Color = new AciColor(tf.R, tf.G, tf.B),
                    Rotation = 90
                });
            }
        }

        // Obstáculos do eixo
        foreach (ObstaculoPerfil o in perfil.Obstaculos)
        {
            double x = ctx.SX(o.Progressiva);
            // Obstacles use their lateral offset, so an obstacle beyond the half-width sits on the
            // strip edge.
            double y = DistEixoToY(o.DistEixo);
            doc.Entities.Add(new Circle(new Vector2(x, y), 0.4 * txtH)
            {
                Layer = layObs,
                Color = Aci(CoresObstaculosService.ResolverCor(o.Codigo, ctx.Cores.TabelaObstaculos))
            });
        }

        // Estruturas locadas
        foreach (EstruturaLocada est in estruturas)
        {
            double x = ctx.SX(est.Progressiva);
            // Structures always sit on the axis line, with their number to the upper right.
            doc.Entities.Add(new Circle(new Vector2(x, centerY), 0.5 * txtH) { Layer = layEstr });
            doc.Entities.Add(new Text(est.Numero.ToString(),
                                      new Vector2(x + 0.7 * txtH, centerY + 0.3 * txtH),
                                      txtH) { Layer = layText });
        }
    }

    /// <summary>
    /// Draws the catenary with parameter c between (p1, h1) and (p2, h2) as an NSegmentos polyline,
    /// and can mark its lowest point with a short upward tick.
    /// </summary>
    private static void Cat(DxfDocument doc, Ctx ctx,
                             double p1, double h1, double p2, double h2,
                             double c, Layer layer, bool desenharGravante = false)
    {
        // Solves for the lowest-point offset xk so that the curve y = c·(cosh((x−xk)/c) −
        // cosh(xk/c)) is 0 at x = 0 and h at x = L.
        double L  = p2 - p1, h = h2 - h1;
        double s  = Math.Sinh(L / (2.0 * c));
        // Level spans give k = 0 and xk = L/2; the guard avoids dividing by a zero sinh when L is
        // 0.
        double k  = Math.Abs(s) > 1e-12 ? h / (2.0 * c * s) : 0;
        // asinh(k) is written as ln(k + sqrt(k² + 1)); for L = 100, h = 0 and c = 1000 this gives
        // xk = 50.
        double xk = (L / 2.0) - c * Math.Log(k + Math.Sqrt(k * k + 1.0));
        // cosh(xk/c) is the reference term that makes the curve start at 0; for the example above
        // it is about 1.00125.
        double Cn = Math.Cosh(xk / c);

        var verts = new List<Polyline2DVertex>(NSegmentos + 1);
        for (int i = 0; i <= NSegmentos; i++)
        {
            double X1 = L * i / (double)NSegmentos;
            // Heights are relative to h1; in the example the middle of the span drops by about
            // 1.25 m.
            double Y1 = c * (Math.Cosh((X1 - xk) / c) - Cn);
            verts.Add(new Polyline2DVertex(ctx.SX(p1 + X1), ctx.SY(h1 + Y1)));
        }
        doc.Entities.Add(new Polyline2D(verts) { Layer = layer });

        // Marca no ponto mais baixo da catenária
        if (desenharGravante)
        {
            // The lowest point lies c·(1 − Cn) below h1, about −1.25 m in the example; on steep
            // spans xk can fall outside 0..L, and the mark then sits outside the span.
            double Ymax = c * (1.0 - Cn); // offset real do ponto mais baixo
            double x    = ctx.SX(p1 + xk);
            double y    = ctx.SY(h1 + Ymax);
            // The mark rises one Tick from the lowest point, on the same layer as the curve.
            doc.Entities.Add(Ln(x, y, x, y + ctx.Tick, layer));
        }
    }

    /// <summary>
    /// Loads a criterion and its cable by name and returns the tension from the traction
    /// calculation together with the cable weight; every missing piece returns (0, 0), which
    /// callers treat as "do not draw".
    /// </summary>
    private static (double Tr, double PesoCabo) CarregarCatenaria(
        List<EstruturaLocada> sorted, string nomeCrit, string caminho, double? tempPlotacaoOverride = null)
    {
        // Either name missing means nothing can be loaded, so the call ends before touching any
        // file.
        if (string.IsNullOrEmpty(nomeCrit) || string.IsNullOrEmpty(caminho)) return (0, 0);
        CriterioModel? crit = CriterioService.Carregar(caminho, nomeCrit);
        if (crit == null) return (0, 0);
        // The cable catalog is loaded on every call and matched by exact name.
        CaboModel? cabo = CaboCatalogo.Carregar().FirstOrDefault(c => c.Nome == crit.CaboSelecionado);
        if (cabo == null || cabo.Peso <= 0) return (0, 0);
        // The ruling span of these sorted structures replaces the stored one before the
        // calculation, so the tension depends on the actual spans of this tramo.
        double vao = CalcularVaoBasico(sorted);
        if (vao > 0) crit.VaoBasico = vao;

        // For VG(X) the plotting temperature is replaced, leaving everything else in the criterion
        // as it was.
        if (tempPlotacaoOverride.HasValue)
            crit = crit.ComTempPlotacao(tempPlotacaoOverride.Value);

        // The first value is the HFinal field of the traction result; the second is the cable
        // weight, so Tr/pc gives the catenary parameter.
        return (CalculoTracao.Calcular(crit, cabo).HFinal, cabo.Peso);
    }

    /// <summary>
    /// Lê a TemperaturaVaoGravante configurada em ConfiguracoesProjeto. Quando vazia/inválida,
    /// retorna 0 — chamado apenas em caminhos do "VG (X°C)" ativo.
    /// </summary>
    private static double TempVgX(Ctx ctx)
    {
        // Parsed with the invariant culture; empty or invalid text gives 0.
        string raw = ctx.CfgTexto.TemperaturaVaoGravante;
        return double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : 0;
    }

    /// <summary>
    /// Ruling span: the square root of the sum of cubed span lengths over the sum of spans. Spans
    /// 100 and 200 give (1,000,000 + 8,000,000)/300 = 30,000, whose root is about 173.2.
    /// </summary>
    private static double CalcularVaoBasico(List<EstruturaLocada> sorted)
    {
        if (sorted.Count < 2) return 0;
        double somaCubos = 0, somaVaos = 0;
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            double L = sorted[i + 1].Progressiva - sorted[i].Progressiva;
            somaCubos += L * L * L;
            somaVaos  += L;
        }
        // Fewer than two structures, or spans that add up to zero or less, give 0, which
        // CarregarCatenaria takes as "keep the stored value".
        return somaVaos > 0 ? Math.Sqrt(somaCubos / somaVaos) : 0;
    }

    /// <summary>
    /// Returns, for each span, the absolute progressive of the phase-1 catenary's lowest point,
    /// with the same formula Cat uses; ComputarVG turns these into per-structure values.
    /// </summary>
    private static double[] ComputarVertices(List<EstruturaLocada> s, double tr, double pc)
    {
        double H  = tr / pc;
        var    xk = new double[s.Count - 1];
        for (int i = 0; i < xk.Length; i++)
        {
            double L1 = s[i + 1].Progressiva - s[i].Progressiva;
            // Height difference between the phase-1 attachments, terrain plus useful height, at
            // the two ends of the span.
            double h1 = (s[i + 1].CotaTerreno + s[i + 1].AlturaUtil) - (s[i].CotaTerreno + s[i].AlturaUtil);
            double ss = Math.Sinh(L1 / (2.0 * H));
            double k  = Math.Abs(ss) > 1e-12 ? h1 / (2.0 * H * ss) : 0;
            // Adds the span start, so a 100 m level span starting at progressive 500 gives 550.
            xk[i]     = s[i].Progressiva + L1 / 2.0 - H * Math.Log(k + Math.Sqrt(k * k + 1.0));
        }
        return xk;
    }

    /// <summary>
    /// For each structure, gives the distance between the lowest points of the spans on either
    /// side: for lowest points at 550 and 640 the interior structure gets 90.
    /// </summary>
    private static double[] ComputarVG(List<EstruturaLocada> s, double[] xk)
    {
        int n  = s.Count;
        var vg = new double[n];
        for (int i = 0; i < n; i++)
        {
            // An end structure has a span on one side only; a single structure has none and gets
            // NaN.
            bool tEsq = i > 0, tDir = i < n - 1 && i < xk.Length;
            double prog = s[i].Progressiva;
            // First structure: its own lowest point minus its progressive; last structure: its
            // progressive minus the last span's lowest point. Values can be negative when a lowest
            // point lies outside its span.
            vg[i] = tEsq && tDir ? xk[i] - xk[i - 1] : tEsq ? prog - xk[i - 1] : tDir ? xk[i] - prog : double.NaN;
        }
        return vg;
    }

    /// <summary>
    /// Half the sum of the neighbouring spans: spans of 100 and 140 give 120. Callers use it only
    /// for interior structures.
    /// </summary>
    private static double VMLocal(List<EstruturaLocada> s, int i)
    {
        double v = 0;
        if (i > 0)         v += s[i].Progressiva - s[i - 1].Progressiva;
        if (i < s.Count - 1) v += s[i + 1].Progressiva - s[i].Progressiva;
        return v / 2.0;
    }

    // ── Exportação do rompimento ─────────────────────────────────────────────
    private static void ExportarRompimento(DxfDocument doc, Ctx ctx,
        RompimentoDxfInfo info, Layer layer, Layer layText)
    {
        // Draws the broken-conductor catenary, the clearance at the obstacle, and the tension
        // used.
        ResultadoRompimento res = info.Resultado;
        var culture = CultureInfo.GetCultureInfo("pt-BR");
        // Catenary parameter from the rupture tension and the cable weight, the same
        // tension-over-weight ratio used for the conductors.
        double cf = res.TracaoRomp / info.PesoCabo;

        // Catenária do rompimento — projetada de h1 até h2
        Cat(doc, ctx, res.Prog1, res.H1, res.Prog2, res.H2, cf, layer, desenharGravante: false);

        double xOb  = ctx.SX(info.ProgressivaOBST);
        double yOb  = ctx.SY(info.CotaOBST);
        double yCab = ctx.SY(res.CotaCaboObst);
        double sz = ctx.TxtH * 4.0;
        double txtOff = ctx.SX(info.ProgressivaOBST) + ctx.TxtH * 1.2;

        // When the distance exceeds the safety distance, the cable-to-obstacle gap is drawn with
        // ticks at both ends, a dashed line at the safety limit, and the margin above that limit.
        if (res.Distancia > info.DistSeg)
        {
            doc.Entities.Add(Ln(xOb, yOb, xOb, yCab, layer));
            doc.Entities.Add(Ln(xOb - sz, yCab, xOb + sz, yCab, layer));
            doc.Entities.Add(Ln(xOb - sz, yOb, xOb + sz, yOb, layer));
            double ySeg = ctx.SY(res.CotaCaboObst - info.DistSeg);
            // Manual dashes across 2·sz: steps of 0.45·sz give five dashes of 0.28·sz starting at
            // −sz, and the fifth is cut at +sz.
            double passoTraco = sz * 0.45, compTraco = sz * 0.28; double xd = xOb - sz;
            while (xd < xOb + sz) { doc.Entities.Add(Ln(xd, ySeg, Math.Min(xd + compTraco, xOb + sz), ySeg, layer)); xd += passoTraco; }
            // Remaining height: cable elevation minus obstacle elevation minus the safety
            // distance, written at the obstacle.
            double hTot = res.CotaCaboObst - info.CotaOBST - info.DistSeg;
            TxtAdd(doc, $"{hTot.ToString("F2", culture)}m", txtOff, yOb, ctx.TxtH, layer);
            TxtAdd(doc, $"{info.DistSeg.ToString("F2", culture)}m (dist.seg.)", txtOff, ySeg, ctx.TxtH, layer);
        }
        else TxtAdd(doc, $"{res.Distancia.ToString("F2", culture)}m", txtOff, yOb, ctx.TxtH, layer);

        // The tension label goes over the span midpoint, 2.5 text heights above the higher end.
        double xMed = ctx.SX((res.Prog1 + res.Prog2) / 2.0);
        double yMax = Math.Max(ctx.SY(res.H1), ctx.SY(res.H2));
        TxtAdd(doc, "T.Romp=" + res.TracaoRomp.ToString("F0", culture) + " kgf", xMed, yMax + ctx.TxtH * 2.5, ctx.TxtH, layer);
    }

    // =========================================================================
    // HELPERS netDxf
    // =========================================================================
    private static Layer Lay(DxfDocument doc, string nome, AciColor cor)
    {
        // Creates a layer with a fixed colour and registers it in the document before returning it
        // for entities to use.
        var l = new Layer(nome) { Color = cor };
        doc.Layers.Add(l);
        return l;
    }

    /// <summary>
    /// All lines lie in the Z = 0 plane, matching the 2D polylines and texts.
    /// </summary>
    private static Line Ln(double x1, double y1, double x2, double y2, Layer layer)
        => new(new Vector3(x1, y1, 0), new Vector3(x2, y2, 0)) { Layer = layer };

    private static void TxtAdd(DxfDocument doc, string texto, double x, double y, double h, Layer layer)
        => doc.Entities.Add(new Text(texto, new Vector2(x, y), h) { Layer = layer });

    /// <summary>
    /// Passes only the red, green and blue channels to netDxf; the alpha channel of the colour is
    /// dropped.
    /// </summary>
    private static AciColor Aci(Color c) => new(c.R, c.G, c.B);
}
