/*
 * Writes the 3D plan scene to a DXF file through netDxf. Exportar creates one layer per element
 * kind with colours from the project configuration. It then draws the main profile's terrain and
 * alignment vertices, and each structure once from precomputed 3D geometry. Next it draws the
 * catenary cables span by span, looking up the geometry of both end structures by position key.
 * Each crossing then repeats this flow on its own prefixed layers and geometry map, and the
 * document is saved only after all entities have been added.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace JalsaFen;

/// <summary>
/// Exporta a cena 3D (terreno, vértices NBR 5422, estruturas, condutores catenários, pára-raios
/// e esferas de sinalização) para um arquivo DXF via biblioteca netDxf.
/// </summary>
public static class Plano3DDxfService
{
    /// <summary>
    /// Segment count passed to the catenary point generator for every conductor and shield-wire
    /// span, so each span becomes one polyline built from that many segments.
    /// </summary>
    private const int SegmentosCatenaria = 60;

    /// <summary>
    /// Requires a non-null tramos list, because it is enumerated before any check. It throws
    /// InvalidOperationException when neither the profile, the tramos nor the crossings hold
    /// anything drawable.
    /// </summary>
    public static void Exportar(
        string caminhoSaida,
        PerfilData? perfil,
        List<TramoLocado> tramos,
        string? caminhoProjeto,
        List<TravessiaData>? travessias = null)
    {
        var doc = new DxfDocument();
        doc.TextStyles["Standard"].FontFamilyName = "Arial";
        // Configuration is loaded from the project path and supplies the structure, phase and
        // shield-wire colours used by the main layers below.
        var config = ConfiguracoesService.Carregar(caminhoProjeto);

        var corEstrut = PaletaCores.Resolver(config.CorEstrutura);
        var corPR1 = PaletaCores.Resolver(config.CorPararaios1);
        var corPR2 = PaletaCores.Resolver(config.CorPararaios2);

        // Layers base (sempre exportados).
        var layTerreno = Lay(doc, "TERRENO", new AciColor(109, 76, 46));
        var layVert    = Lay(doc, "VERTICES-ALINHAMENTO", new AciColor(205, 188, 44));
        var layEstr    = Lay(doc, "ESTRUTURAS", Aci(corEstrut));
        var fases = new LayersFase(
            Lay(doc, "CONDUTOR-FASE-1", Aci(PaletaCores.Resolver(config.CorFase1))),
            Lay(doc, "CONDUTOR-FASE-2", Aci(PaletaCores.Resolver(config.CorFase2))),
            Lay(doc, "CONDUTOR-FASE-3", Aci(PaletaCores.Resolver(config.CorFase3))),
            Lay(doc, "CONDUTOR-C2-FASE-1", Aci(PaletaCores.Resolver(config.CorFase1))),
            Lay(doc, "CONDUTOR-C2-FASE-2", Aci(PaletaCores.Resolver(config.CorFase2))),
            Lay(doc, "CONDUTOR-C2-FASE-3", Aci(PaletaCores.Resolver(config.CorFase3))));
        var layPR1     = Lay(doc, "PARARAIOS-1", Aci(corPR1));
        var layPR2     = Lay(doc, "PARARAIOS-2", Aci(corPR2));
        var layEsferas = Lay(doc, "ESFERAS-SINALIZACAO", new AciColor(255, 165, 0));
        var layText    = Lay(doc, "TEXTOS", Aci(corEstrut));

        // A null crossing list becomes empty so the Any check and the final loop can run
        // unconditionally.
        travessias ??= new List<TravessiaData>();

        // A profile counts as data only when it has at least one vertex. A profile with terrain
        // points but no vertices, and no tramos or crossings, still makes the export throw.
        bool temPerfil = perfil != null && perfil.Vertices.Count >= 1;
        bool temTramos = tramos.Any(t => t.Estruturas.Count > 0);
        bool temTravessias = travessias.Any(t => (t.Perfil != null && t.Perfil.Vertices.Count >= 1)
                                                 || (t.Tramo?.Estruturas.Count ?? 0) > 0);
        if (!temPerfil && !temTramos && !temTravessias)
            throw new InvalidOperationException("Não há dados no Plano 3D para exportar.");

        // Every helper subtracts this origin, so with the zero origin the scene coordinates are
        // written unchanged.
        var origem = new Point3D(0, 0, 0);

        // 1. Terreno
        if (perfil != null && perfil.Pontos.Count >= 2)
            ExportarTerreno(doc, perfil, origem, layTerreno);

        // 2. Vértices NBR 5422
        if (temPerfil)
            ExportarVertices(doc, perfil!, origem, layVert, layText);

        // 3. Estruturas + cabos
        if (temTramos)
        {
            // Structures are deduplicated across all tramos, so a structure shared by two
            // consecutive tramos is drawn once. Its lateral vector is computed from its index in
            // this list, so the list order feeds the geometry.
            var estruturasUnicas = Plano3DGeometriaService.EstruturasUnicasGlobais(tramos);
            var geometrias = new Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D>();
            for (int i = 0; i < estruturasUnicas.Count; i++)
            {
                var normal = Plano3DGeometriaService.CalcularVetorLateral(estruturasUnicas, i);
                var geo = Plano3DGeometriaService.CalcularGeometriaEstrutura(estruturasUnicas[i], normal, origem);
                // ExportarCabosDoTramo finds cable attachment points through this same PosKey. Any
                // structure of a tramo missing from this map would make that lookup throw
                // KeyNotFoundException.
                geometrias[Plano3DGeometriaService.PosKey(estruturasUnicas[i])] = geo;
                ExportarEstrutura(doc, geo, layEstr, layText);
            }

            // One criteria dictionary is shared by every tramo of this export and handed to
            // ObterTracaoEPeso as its cache.
            var criterios = new Dictionary<string, CriterioModel>();
            var cabos = CaboCatalogo.Carregar();
            foreach (var tramo in tramos)
                ExportarCabosDoTramo(doc, tramo, geometrias, criterios, cabos, caminhoProjeto,
                    fases, layPR1, layPR2, layEsferas);
        }

        // 4. Travessias
        foreach (var travessia in travessias)
            ExportarTravessia(doc, travessia, origem, caminhoProjeto);

        doc.Save(caminhoSaida);
    }

    /// <summary>
    /// A crossing gets its own prefixed layer set, all created with ACI colour index 30. The three
    /// phases of both circuits are collapsed into one conductor layer. It also gets a separate
    /// geometry map, criteria cache and cable catalogue, so its structures never mix with the main
    /// line.
    /// </summary>
    private static void ExportarTravessia(DxfDocument doc, TravessiaData travessia, Point3D origem, string? caminhoProjeto)
    {
        string prefixo = "TRAVESSIA-" + travessia.Nome;
        var layTerreno = Lay(doc, prefixo + "-TERRENO", new AciColor(30));
        var layVert    = Lay(doc, prefixo + "-VERTICES", new AciColor(30));
        var layEstr    = Lay(doc, prefixo + "-ESTRUTURAS", new AciColor(30));
        var fases      = LayersFase.Unica(Lay(doc, prefixo + "-CONDUTOR", new AciColor(30)));
        var layPR1     = Lay(doc, prefixo + "-PARARAIOS-1", new AciColor(30));
        var layPR2     = Lay(doc, prefixo + "-PARARAIOS-2", new AciColor(30));
        var layEsferas = Lay(doc, prefixo + "-ESFERAS", new AciColor(30));
        var layText    = Lay(doc, prefixo + "-TEXTOS", new AciColor(30));

        if (travessia.Perfil != null && travessia.Perfil.Pontos.Count >= 2)
            ExportarTerreno(doc, travessia.Perfil, origem, layTerreno);
        if (travessia.Perfil != null && travessia.Perfil.Vertices.Count >= 1)
            ExportarVertices(doc, travessia.Perfil, origem, layVert, layText);

        // Terrain and vertices above are still written when the crossing has no located
        // structures; only the structures and cables are skipped.
        if (travessia.Tramo == null || travessia.Tramo.Estruturas.Count == 0)
            return;

        var estruturasUnicas = Plano3DGeometriaService.EstruturasUnicasGlobais(new List<TramoLocado> { travessia.Tramo });
        var geometrias = new Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D>();
        for (int i = 0; i < estruturasUnicas.Count; i++)
        {
            var normal = Plano3DGeometriaService.CalcularVetorLateral(estruturasUnicas, i);
            var geo = Plano3DGeometriaService.CalcularGeometriaEstrutura(estruturasUnicas[i], normal, origem);
            geometrias[Plano3DGeometriaService.PosKey(estruturasUnicas[i])] = geo;
            ExportarEstrutura(doc, geo, layEstr, layText);
        }

        var criterios = new Dictionary<string, CriterioModel>();
        var cabos = CaboCatalogo.Carregar();
        ExportarCabosDoTramo(doc, travessia.Tramo, geometrias, criterios, cabos, caminhoProjeto,
            fases, layPR1, layPR2, layEsferas);
    }

    // ==================== Elementos de alto nível ====================

    private static void ExportarTerreno(DxfDocument doc, PerfilData perfil, Point3D origem, Layer layer)
    {
        var pontos3D = Plano3DGeometriaService.CalcularPontosTerreno(perfil, origem);
        // A 3D polyline needs at least two points, so a terrain that yields fewer produces no
        // entity.
        if (pontos3D.Count < 2) return;
        var pl = new Polyline3D(pontos3D.Select(Vec)) { Layer = layer };
        doc.Entities.Add(pl);
    }

    private static void ExportarVertices(DxfDocument doc, PerfilData perfil, Point3D origem,
                                          Layer layVert, Layer layText)
    {
        foreach (var v in perfil.Vertices)
        {
            // The vertex elevation comes from the terrain point PontoMaisProximo returns for the
            // vertex progressiva. When the profile has no terrain points, the elevation is 0.
            double cota = perfil.Pontos.Count > 0
                ? Plano3DGeometriaService.PontoMaisProximo(perfil.Pontos, v.Progressiva).Cota
                : 0;

            var pos = new Point3D(v.X - origem.X, v.Y - origem.Y, cota - origem.Z);

            doc.Entities.Add(new netDxf.Entities.Point(Vec(pos)) { Layer = layVert });

            // Deflections below 0.001 in absolute value count as straight alignment and show only
            // the name. For example, a vertex V3 with a non-zero deflection is labelled "V3 ("
            // plus the formatted angle plus ")".
            string label = Math.Abs(v.AnguloDeflexao) < 0.001
                ? v.Nome
                : $"{v.Nome} ({Plano3DGeometriaService.FormatarAngulo(v.AnguloDeflexao)})";

            // The label is placed 2 units above the vertex point with text height 2.
            doc.Entities.Add(new netDxf.Entities.Text(
                label,
                Vec(new Point3D(pos.X, pos.Y, pos.Z + 2.0)),
                2.0) { Layer = layText });
        }
    }

    /// <summary>
    /// Draws precomputed geometry only: the main axis from base to top, every crossarm and
    /// insulator segment, and the label, all on the structure layer except the text.
    /// </summary>
    private static void ExportarEstrutura(DxfDocument doc, Plano3DGeometriaService.EstruturaGeometria3D geo,
                                           Layer layEstr, Layer layText)
    {
        // Eixo principal
        doc.Entities.Add(new netDxf.Entities.Line(Vec(geo.Base), Vec(geo.Topo)) { Layer = layEstr });

        // Travessas
        foreach (var seg in geo.Travessas)
            doc.Entities.Add(new netDxf.Entities.Line(Vec(seg.De), Vec(seg.Para)) { Layer = layEstr });

        // Isoladores
        foreach (var seg in geo.Isoladores)
            doc.Entities.Add(new netDxf.Entities.Line(Vec(seg.De), Vec(seg.Para)) { Layer = layEstr });

        // Label
        doc.Entities.Add(new netDxf.Entities.Text(geo.LabelTexto, Vec(geo.LabelPos), 2.0) { Layer = layText });
    }

    // ==================== Cabos ====================

    private static void ExportarCabosDoTramo(
        DxfDocument doc,
        TramoLocado tramo,
        Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D> geometrias,
        Dictionary<string, CriterioModel> criteriosCache,
        List<CaboModel> cabos,
        string? caminhoProjeto,
        LayersFase layCond,
        Layer layPR1,
        Layer layPR2,
        Layer layEsferas)
    {
        // At least two structures are needed to form a span; a single structure contributes no
        // cables.
        if (tramo.Estruturas.Count < 2) return;

        // Sorting by progressiva makes each consecutive pair a real span whatever order the tramo
        // stores its structures in.
        var estruturas = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();

        var (tracao, peso) = CatenariaService.ObterTracaoEPeso(
            caminhoProjeto, tramo.Criterio, estruturas, criteriosCache, cabos);

        // The catenary parameter is tension divided by unit weight; for example, 1000 over 0.5
        // gives c = 2000. A non-positive weight leaves c at 0, and the phase conductors of this
        // tramo are then skipped.
        double c = peso > 0 ? tracao / peso : 0;

        // The second circuit, PR1 and PR2 are drawn only when their criterion name is set and the
        // resolved weight is positive; otherwise their parameter stays 0.
        double cC2 = 0;
        if (!string.IsNullOrEmpty(tramo.CriterioCirc2))
        {
            var (t, p) = CatenariaService.ObterTracaoEPeso(
                caminhoProjeto, tramo.CriterioCirc2, estruturas, criteriosCache, cabos);
            if (p > 0) cC2 = t / p;
        }

        double cPR1 = 0, cPR2 = 0;
        if (!string.IsNullOrEmpty(tramo.CriterioPR1))
        {
            var (t, p) = CatenariaService.ObterTracaoEPeso(
                caminhoProjeto, tramo.CriterioPR1, estruturas, criteriosCache, cabos);
            if (p > 0) cPR1 = t / p;
        }
        if (!string.IsNullOrEmpty(tramo.CriterioPR2))
        {
            var (t, p) = CatenariaService.ObterTracaoEPeso(
                caminhoProjeto, tramo.CriterioPR2, estruturas, criteriosCache, cabos);
            if (p > 0) cPR2 = t / p;
        }

        for (int i = 0; i < estruturas.Count - 1; i++)
        {
            var g1 = geometrias[Plano3DGeometriaService.PosKey(estruturas[i])];
            var g2 = geometrias[Plano3DGeometriaService.PosKey(estruturas[i + 1])];

            if (c > 0)
            {
                ExportarCabo(doc, g1.Fixacao.F1, g2.Fixacao.F1, c, layCond.F1);
                ExportarCabo(doc, g1.Fixacao.F2, g2.Fixacao.F2, c, layCond.F2);
                ExportarCabo(doc, g1.Fixacao.F3, g2.Fixacao.F3, c, layCond.F3);
            }

            // Second-circuit attachment points are nullable and are read with .Value. This relies
            // on them being set on both end structures whenever TemCircuito2 is true for both.
            if (cC2 > 0 && g1.Fixacao.TemCircuito2 && g2.Fixacao.TemCircuito2)
            {
                ExportarCabo(doc, g1.Fixacao.C2F1!.Value, g2.Fixacao.C2F1!.Value, cC2, layCond.C2F1);
                ExportarCabo(doc, g1.Fixacao.C2F2!.Value, g2.Fixacao.C2F2!.Value, cC2, layCond.C2F2);
                ExportarCabo(doc, g1.Fixacao.C2F3!.Value, g2.Fixacao.C2F3!.Value, cC2, layCond.C2F3);
            }

            if (cPR1 > 0)
            {
                ExportarCabo(doc, g1.Fixacao.PR1, g2.Fixacao.PR1, cPR1, layPR1);
                // Spheres are placed on the same catenary as their shield wire, using that wire's
                // parameter and attachment points.
                ExportarEsferas(doc, tramo.EsferasPR1, estruturas[i], estruturas[i + 1],
                    g1.Fixacao.PR1, g2.Fixacao.PR1, cPR1, layEsferas);
            }

            if (cPR2 > 0)
            {
                ExportarCabo(doc, g1.Fixacao.PR2, g2.Fixacao.PR2, cPR2, layPR2);
                ExportarEsferas(doc, tramo.EsferasPR2, estruturas[i], estruturas[i + 1],
                    g1.Fixacao.PR2, g2.Fixacao.PR2, cPR2, layEsferas);
            }
        }
    }

    private static void ExportarCabo(DxfDocument doc, Point3D p1, Point3D p2, double c, Layer layer)
    {
        // Each call adds one polyline for one cable in one span, with the points produced by
        // CatenariaService.
        var pontos = CatenariaService.GerarPontosCatenaria3D(p1, p2, c, SegmentosCatenaria);
        doc.Entities.Add(new Polyline3D(pontos.Select(Vec)) { Layer = layer });
    }

    private static void ExportarEsferas(
        DxfDocument doc,
        List<EsferaSinalizacao> esferas,
        EstruturaLocada e1, EstruturaLocada e2,
        Point3D p1, Point3D p2, double c, Layer layer)
    {
        // Span length is measured along progressiva. A zero or negative length returns early,
        // which also avoids dividing by zero when computing t.
        double span = e2.Progressiva - e1.Progressiva;
        if (span <= 0) return;

        foreach (var es in esferas)
        {
            // Only spheres inside the closed span range are drawn. A sphere exactly at a
            // structure's progressiva matches both spans that meet there, so a point is added for
            // each.
            if (es.Progressiva < e1.Progressiva || es.Progressiva > e2.Progressiva)
                continue;

            // t is the fractional position along the span; for example, e1 at 200, e2 at 500 and a
            // sphere at 350 give t = 0.5.
            double t = (es.Progressiva - e1.Progressiva) / span;
            var pt = CatenariaService.PontoNaCatenaria3D(p1, p2, c, t);
            doc.Entities.Add(new netDxf.Entities.Point(Vec(pt)) { Layer = layer });
        }
    }

    // ==================== Helpers de baixo nível ====================

    private static Vector3 Vec(Point3D p) => new(p.X, p.Y, p.Z);

    /// <summary>
    /// Creates the named layer with the given colour and registers it in the document before
    /// entities reference it.
    /// </summary>
    private static Layer Lay(DxfDocument doc, string nome, AciColor cor)
    {
        var layer = new Layer(nome) { Color = cor };
        doc.Layers.Add(layer);
        return layer;
    }

    /// <summary>
    /// Builds an RGB true colour from the WPF colour; the alpha channel is not carried over.
    /// </summary>
    private static AciColor Aci(System.Windows.Media.Color c) => new(c.R, c.G, c.B);

    /// <summary>
    /// Groups the six conductor layers: three phases of circuit 1 and three of circuit 2. The main
    /// export gives each its own layer, while Unica maps all six to one layer.
    /// </summary>
    private sealed record LayersFase(
        Layer F1, Layer F2, Layer F3,
        Layer C2F1, Layer C2F2, Layer C2F3)
    {
        /// <summary>Todas as fases num único layer (caso de travessia).</summary>
        public static LayersFase Unica(Layer layer) => new(layer, layer, layer, layer, layer, layer);
    }
}
