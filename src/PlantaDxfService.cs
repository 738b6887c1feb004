using System.Globalization;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace JalsaFen;

/// <summary>
/// Gera DXF de planta baixa das estruturas com coordenadas UTM SIRGAS 2000.
///
/// Sistema: X = Easting (m), Y = Northing (m) — unidade real de metros UTM.
///   X cresce para Leste (→)
///   Y cresce para Norte (↑)
///
/// Camadas:
///   GRADE-UTM   → grade de referência a cada intervaloGrade metros (cinza)
///   EIXO-LT     → polilinha do traçado (ciano)
///   ESTRUTURAS  → torres / postes — círculo preenchido + hachura (laranja)
///   ANOTACOES   → identificação, X e Y de cada estrutura (branco)
///   LEGENDA     → retângulo de informações do projeto (verde)
///   TRAVESSIAS  → perfis e estruturas das travessias
///
/// As estruturas de TODOS os tramos são ordenadas pela progressiva e unidas
/// em UMA polilinha contínua ao longo de toda a linha de transmissão.
/// </summary>
public static class PlantaDxfService
{
    /// <summary>
    /// Grid labels use the invariant culture, so the dot is the decimal separator and there are no
    /// group separators. Structure annotations and the legend use pt-BR, so the comma is the
    /// decimal separator.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly CultureInfo BR  = CultureInfo.GetCultureInfo("pt-BR");

    /// <param name="caminhoSaida">Caminho do arquivo DXF a gerar.</param>
    /// <param name="tramos">Lista de tramos a exportar (eixo e estruturas).</param>
    /// <param name="zonaUtm">Fuso UTM (1–60), aparece na legenda.</param>
    /// <param name="nomeProjeto">Nome do projeto exibido na legenda.</param>
    /// <param name="intervaloGrade">Intervalo entre linhas da grade em metros (padrão 500 m).</param>
    /// <param name="altTexto">Altura do texto em metros UTM (padrão 20 m — proporcional à grade).</param>
    /// <param name="raioCirculo">Raio do círculo da estrutura em metros (padrão 10 m).</param>
    /// <param name="travessias">Lista de travessias para exportar (camada TRAVESSIAS).</param>
    public static void Gerar(
        string caminhoSaida,
        List<TramoLocado> tramos,
        int zonaUtm = 23,
        string nomeProjeto = "",
        double intervaloGrade = 500.0,
        double altTexto       = 20.0,
        double raioCirculo    = 10.0,
        List<TravessiaData>? travessias = null)
    {
        // ── Coletar todas as estruturas (mesma ordem que a tabela LT) ───────
        var todas = tramos
            .SelectMany(t => t.Estruturas.Select(e => (e, t)))
            .Where(x => x.e.UtmX != 0 || x.e.UtmY != 0)
            .OrderBy(x => x.e.Progressiva)
            .ToList();

        // Making a null list empty lets the bounds loop, the check below and ExportarTravessias
        // iterate without null checks.
        travessias ??= new List<TravessiaData>();

        // This is an early exit when there is nothing at all to draw. The check below also covers
        // crossings that supply no usable point.
        if (todas.Count == 0 && travessias.Count == 0)
            throw new InvalidOperationException("Nenhuma estrutura com coordenadas UTM encontrada.");

        // ── Calcular limites UTM (estruturas + perfis de travessias) ───────
        var utmXs = todas.Select(x => x.e.UtmX).ToList();
        // utmXs and utmYs are kept in step, one X and one Y per point. Min/Max below rely on both
        // being non-empty together.
        var utmYs = todas.Select(x => x.e.UtmY).ToList();

        foreach (var trav in travessias)
        {
            if (trav.Perfil != null)
            {
                foreach (var v in trav.Perfil.Vertices)
                {
                    utmXs.Add(v.X);
                    utmYs.Add(v.Y);
                }
            }

            if (trav.Tramo != null)
            {
                // A structure at (0,0) counts as having no coordinates and is skipped, the same
                // filter used for the main list.
                foreach (var e in trav.Tramo.Estruturas.Where(e => e.UtmX != 0 || e.UtmY != 0))
                {
                    utmXs.Add(e.UtmX);
                    utmYs.Add(e.UtmY);
                }
            }
        }

        // This is reached when every crossing has no profile vertices and no located structure.
        if (utmXs.Count == 0)
            throw new InvalidOperationException("Nenhuma estrutura com coordenadas UTM encontrada.");

        double minX = utmXs.Min(), maxX = utmXs.Max();
        double minY = utmYs.Min(), maxY = utmYs.Max();

        // This must match the legend width in ExportarLegenda (H * 40) so the padding leaves room
        // for it.
        double legW  = altTexto * 40;
        double legGap = Math.Max(raioCirculo * 5 + altTexto * 4, legW / 2.0);
        // Example with the defaults (grid 500, text 20, radius 10): legW = 800, legGap = max(130,
        // 400) = 400, pad = max(500, 400) = 500.
        double pad   = Math.Max(intervaloGrade, legGap);

        // Bounds are snapped outward to multiples of the grid interval. Example: minX = 512340,
        // pad = 500 gives floor(511840 / 500) * 500 = 511500.
        double xGini = Math.Floor((minX - pad) / intervaloGrade) * intervaloGrade;
        double xGfim = Math.Ceiling((maxX + pad) / intervaloGrade) * intervaloGrade;
        double yGini = Math.Floor((minY - pad) / intervaloGrade) * intervaloGrade;
        double yGfim = Math.Ceiling((maxY + pad) / intervaloGrade) * intervaloGrade;

        var doc = new DxfDocument();
        // This changes the default text style, so every Text entity below uses it.
        doc.TextStyles["Standard"].FontFamilyName = "Arial";

        var layGrade = Lay(doc, "GRADE-UTM",   new AciColor(96, 96, 96));
        var layEixo  = Lay(doc, "EIXO-LT",     AciColor.Cyan);
        var layEst   = Lay(doc, "ESTRUTURAS",   new AciColor(255, 165, 0));
        var layAnot  = Lay(doc, "ANOTACOES",    AciColor.Default);
        var layLeg   = Lay(doc, "LEGENDA",      new AciColor(0, 200, 80));
        // The single-argument constructor takes an ACI index, while the others take RGB
        // components.
        var layTrav  = Lay(doc, "TRAVESSIAS",   new AciColor(30));   // ACI 30

        double tSmall = altTexto * 0.8;

        // ── Grade UTM — verticais (X = Easting constante) ───────────────────
        for (double x = xGini; x <= xGfim + 0.001; x += intervaloGrade)
        {
            // Easting labels are rotated 90° and placed just below and above the grid edges.
            doc.Entities.Add(Ln(x, yGini, x, yGfim, layGrade));
            doc.Entities.Add(new Text(x.ToString("F0", Inv),
                new Vector2(x + tSmall * 0.2, yGini - altTexto * 1.2), tSmall)
                { Layer = layGrade, Rotation = 90, Alignment = TextAlignment.TopLeft });
            doc.Entities.Add(new Text(x.ToString("F0", Inv),
                new Vector2(x + tSmall * 0.2, yGfim + altTexto * 0.3), tSmall)
                { Layer = layGrade, Rotation = 90, Alignment = TextAlignment.BottomLeft });
        }
        // ── Grade UTM — horizontais (Y = Northing constante) ────────────────
        for (double y = yGini; y <= yGfim + 0.001; y += intervaloGrade)
        {
            // Northing labels sit outside the left edge (right-aligned) and the right edge
            // (left-aligned).
            doc.Entities.Add(Ln(xGini, y, xGfim, y, layGrade));
            doc.Entities.Add(new Text(y.ToString("F0", Inv),
                new Vector2(xGini - tSmall * 0.3, y + tSmall * 0.2), tSmall)
                { Layer = layGrade, Alignment = TextAlignment.BottomRight });
            doc.Entities.Add(new Text(y.ToString("F0", Inv),
                new Vector2(xGfim + tSmall * 0.3, y + tSmall * 0.2), tSmall)
                { Layer = layGrade, Alignment = TextAlignment.BottomLeft });
        }

        // ── Eixo da LT — polilinha contínua (todos os tramos) ───────────────
        if (todas.Count >= 2)
        {
            // Vertices follow progressive order across all spans, so the axis is one continuous
            // polyline rather than one per span. The check above guarantees at least two vertices.
            var verts = todas
                .Select(x => new Polyline2DVertex(x.e.UtmX, x.e.UtmY))
                .ToList();
            doc.Entities.Add(new Polyline2D(verts) { Layer = layEixo });
        }

        // ── Estruturas ───────────────────────────────────────────────────────
        foreach (var (e, t) in todas)
        {
            double ex = e.UtmX, ey = e.UtmY;
            string rotulo = $"{e.Numero}-{e.Tipo}";

            // Círculo com hachura (SOLID via HatchBoundaryPath)
            doc.Entities.Add(new Circle(new Vector2(ex, ey), raioCirculo)
                { Layer = layEst });

            // The hatch is added after the outline circle.
            CriarHatchCirculo(doc, ex, ey, raioCirculo, layEst);

            doc.Entities.Add(new Text(rotulo,
                new Vector2(ex + raioCirculo * 1.2, ey + raioCirculo * 0.5), altTexto)
                { Layer = layAnot, Alignment = TextAlignment.BottomLeft });
            // "F2" has no group separator, so pt-BR gives e.g. "X=512340,25".
            doc.Entities.Add(new Text("X=" + e.UtmX.ToString("F2", BR),
                new Vector2(ex + raioCirculo * 1.2, ey - raioCirculo * 0.5), altTexto)
                { Layer = layAnot, Alignment = TextAlignment.TopLeft });
            // This line is one text height plus 30% below the X line, and both hang from a
            // top-left anchor.
            doc.Entities.Add(new Text("Y=" + e.UtmY.ToString("F2", BR),
                new Vector2(ex + raioCirculo * 1.2, ey - raioCirculo * 0.5 - altTexto * 1.3), altTexto)
                { Layer = layAnot, Alignment = TextAlignment.TopLeft });
        }

        // ── Travessias (perfil + estruturas do tramo da travessia) ──────────
        ExportarTravessias(doc, travessias, layTrav, raioCirculo, altTexto);

        // ── Legenda — posicionada à esquerda e abaixo da área de dados ──────
        ExportarLegenda(doc, layLeg, todas, xGini, yGini, zonaUtm, nomeProjeto, altTexto);

        doc.Save(caminhoSaida);
    }

    // ─────────────────────────────────────────────────────────────────────────

    private static void ExportarTravessias(
        DxfDocument doc,
        List<TravessiaData> travessias,
        Layer layTrav,
        double raioCirculo,
        double altTexto)
    {
        // Crossing structures get 60% of the radius and half the text height, so they stay
        // distinguishable from the main axis structures.
        double raioEst = raioCirculo * 0.6;
        double tSmall  = altTexto * 0.5;

        foreach (var trav in travessias)
        {
            // Eixo da travessia (polilinha do perfil)
            if (trav.Perfil != null && trav.Perfil.Vertices.Count >= 2)
            {
                var verts = trav.Perfil.Vertices
                    .Select(v => new Polyline2DVertex(v.X, v.Y))
                    .ToList();
                doc.Entities.Add(new Polyline2D(verts) { Layer = layTrav });
            }

            // Estruturas do tramo
            if (trav.Tramo != null)
            {
                // This uses the same (0,0) "no coordinates" filter as the main structures.
                var estruts = trav.Tramo.Estruturas.Where(e => e.UtmX != 0 || e.UtmY != 0);
                foreach (var e in estruts)
                {
                    double ex = e.UtmX, ey = e.UtmY;
                    doc.Entities.Add(new Circle(new Vector2(ex, ey), raioEst) { Layer = layTrav });
                    doc.Entities.Add(new Text($"{e.Numero}-{e.Tipo}",
                        new Vector2(ex + raioEst * 1.2, ey + raioEst * 0.5), tSmall)
                        { Layer = layTrav, Alignment = TextAlignment.BottomLeft });
                }
            }
        }
    }

    private static void ExportarLegenda(
        DxfDocument doc, Layer layLeg,
        List<(EstruturaLocada e, TramoLocado t)> estruturas,
        double xIni, double yIni,   // canto INFERIOR-ESQUERDO da área de dados da planta
        int zonaUtm, string nomeProjeto, double H)
    {
        // Progressiva total do eixo
        double progTotal = 0.0;
        // With fewer than two structures the length stays 0. Progressive values are divided by
        // 1000 for km, e.g. 0 → 12345.6 gives "12,346" with N3 in pt-BR.
        if (estruturas.Count >= 2)
        {
            double p0 = estruturas.Min(x => x.e.Progressiva);
            double p1 = estruturas.Max(x => x.e.Progressiva);
            progTotal = (p1 - p0) / 1000.0;
        }
        int totalEst = estruturas.Count;

        // ── Dimensões e posição do retângulo da legenda ──────────────────────
        // Posicionado ABAIXO da área de dados principal, alinhado à esquerda, com uma margem.
        double legW = H * 40;
        double legH = H * 10.5;
        double gap  = H * 3.0;

        double x0 = xIni;
        double x1 = x0 + legW;
        // The legend hangs below the grid's lower-left corner: y0 is its top edge and y1 = y0 −
        // 10.5H is its bottom.
        double y0 = yIni - gap;   // borda superior do retângulo (abaixo da grade)
        double y1 = y0 - legH;    // borda inferior

        double tx = x0 + H * 0.9;

        // ── Retângulo + linhas do cabeçalho ─────────────────────────────────
        doc.Entities.Add(new Polyline2D(new List<Polyline2DVertex>
        {
            new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1)
        }) { IsClosed = true, Layer = layLeg });

        double yTitle = y0 - H * 1.5;
        double yLine  = y0 - H * 2.8;
        double yLbl1  = y0 - H * 4.0;
        double yLbl2  = y0 - H * 5.4;
        double yLbl3  = y0 - H * 6.8;
        // The last baseline is 8.2H below the top, leaving 2.3H above the bottom edge.
        double yLbl4  = y0 - H * 8.2;   // última linha

        doc.Entities.Add(Ln(x0, yLine, x1, yLine, layLeg));

        // A blank name falls back to the fixed title. Longer names are cut to their first 40
        // characters.
        string tituloTxt = string.IsNullOrWhiteSpace(nomeProjeto)
            ? "PLANTA DO TRAÇADO"
            : (nomeProjeto.Length > 40 ? nomeProjeto[..40] : nomeProjeto).ToUpperInvariant();

        doc.Entities.Add(new Text(tituloTxt, new Vector2(x0 + H * 0.9, yTitle), H * 1.2)
            { Layer = layLeg, Alignment = TextAlignment.BaselineLeft });

        Txt(doc, layLeg, $"SISTEMA:   Coordenadas UTM SIRGAS 2000  -  Fuso {zonaUtm}S", tx, yLbl1, H);
        Txt(doc, layLeg, $"EIXO:      {progTotal.ToString("N3", BR)} km  ·  {totalEst} estruturas", tx, yLbl2, H);
        Txt(doc, layLeg, "UNIDADES:  Medidas em metros  (escala 1:1  UTM real)", tx, yLbl3, H);
        // This is the local date at export time, so every regeneration changes the file content.
        Txt(doc, layLeg, $"DATA:      {DateTime.Now:dd/MM/yyyy}", tx, yLbl4, H);
    }

    private static void Txt(DxfDocument doc, Layer layer, string texto, double x, double y, double h)
        => doc.Entities.Add(new Text(texto, new Vector2(x, y), h)
            { Layer = layer, Alignment = TextAlignment.BaselineLeft });

    /// <summary>
    /// Cria uma entidade HATCH sólida (SOLID) para preenchimento do círculo.
    /// Se a HATCH não puder ser criada, adiciona um círculo menor como miolo.
    /// </summary>
    private static void CriarHatchCirculo(
        DxfDocument doc, double cx, double cy, double raio, Layer layer)
    {
        // Any exception while building or adding the hatch falls back to an inner circle at 30% of
        // the radius. The outline circle is drawn by the caller either way.
        try
        {
            // Boundary path: círculo fechado (um arco de 360°)
            var arcPath = new HatchBoundaryPath.Arc
            {
                Center = new Vector2(cx, cy),
                Radius = raio,
                StartAngle = 0.0,
                EndAngle = 360.0,
                IsCounterclockwise = true
            };

            // The loop is a single arc edge running 0°→360°, which closes on itself.
            var loop = new List<HatchBoundaryPath.Edge> { arcPath };
            var paths = new List<HatchBoundaryPath> { new HatchBoundaryPath(loop) };

            // Solid fill — preenchimento sólido na cor da camada
            // pattern: Solid; associativo: false (não vinculado à geometria)
            var hatch = new Hatch(HatchPattern.Solid, paths, false)
            {
                Layer = layer,
            };
            doc.Entities.Add(hatch);
        }
        catch
        {
            // Fallback: criar um segundo círculo menor como miolo
            var innerCircle = new Circle(new Vector2(cx, cy), raio * 0.3) { Layer = layer };
            doc.Entities.Add(innerCircle);
        }
    }

    private static Layer Lay(DxfDocument doc, string nome, AciColor cor)
    {
        var l = new Layer(nome) { Color = cor };
        doc.Layers.Add(l);
        return l;
    }

    /// <summary>
    /// Entities are always flat, at Z = 0.
    /// </summary>
    private static Line Ln(double x1, double y1, double x2, double y2, Layer layer)
        => new Line(new Vector3(x1, y1, 0), new Vector3(x2, y2, 0)) { Layer = layer };
}
