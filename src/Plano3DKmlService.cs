/*
 * Writes a KML file of the 3D plan: terrain lines, alignment vertices, structure geometry with
 * labels, and catenary cable spans with signalling spheres, plus each crossing in its own orange
 * folder. Exportar loads colours and cable data, writes the shared styles, then calls the section
 * exporters, which all append to one StringBuilder. Every geometry point is kept relative to a
 * single origin and passed to Coordenada, which adds the origin back and converts UTM to
 * longitude/latitude. Cable spans look up end geometries by position key, so structures must be
 * exported before their tramo's cables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Globalization;
using System.IO;
using System.Text;

namespace JalsaFen
{
    /// <summary>
    /// Exporta o Plano 3D como KML, convertendo as coordenadas UTM em lat/lon.
    /// </summary>
    public static class Plano3DKmlService
    {
        /// <summary>
        /// Segment count handed to GerarPontosCatenaria3D for every span; a higher value gives
        /// smoother sag curves but larger files.
        /// </summary>
        private const int SegmentosCatenaria = 60;

        /// <summary>
        /// Throws InvalidOperationException when there is no profile vertex, no structure in any
        /// tramo and no usable crossing. The file is written only after the whole document is
        /// built, so a failure part-way leaves any existing file untouched.
        /// </summary>
        public static void Exportar(
            string caminhoSaida,
            PerfilData perfil,
            List<TramoLocado> tramos,
            string caminhoProjeto,
            int zonaUtm,
            List<TravessiaData>? travessias = null,
            string nomeProjeto = "Plano 3D")
        {
            // A null crossing list becomes empty so the Any test and the final loop need no null
            // checks.
            if (travessias == null) travessias = new List<TravessiaData>();

            // A profile counts as data only with at least one vertex; its terrain line is drawn
            // separately whenever it has two or more points.
            bool temPerfil = perfil != null && perfil.Vertices.Count >= 1;
            bool temTramos = tramos.Any(t => t.Estruturas.Count > 0);
            bool temTravessias = travessias.Any(t =>
                (t.Perfil != null && t.Perfil.Vertices.Count >= 1) ||
                (t.Tramo?.Estruturas.Count ?? 0) > 0);

            if (!temPerfil && !temTramos && !temTravessias)
                throw new InvalidOperationException("Não há dados no Plano 3D para exportar.");

            // One origin is shared by every exporter below. Geometry is computed relative to it
            // and Coordenada adds it back, so all sections, crossings included, must use this same
            // value.
            Point3D origem = Plano3DGeometriaService.ObterOrigem(perfil, tramos);

            var config = ConfiguracoesService.Carregar(caminhoProjeto);
            Color corEstrutura = PaletaCores.Resolver(config.CorEstrutura);
            Color corFase1     = PaletaCores.Resolver(config.CorFase1);
            Color corFase2     = PaletaCores.Resolver(config.CorFase2);
            Color corFase3     = PaletaCores.Resolver(config.CorFase3);
            Color corPR1       = PaletaCores.Resolver(config.CorPararaios1);
            Color corPR2       = PaletaCores.Resolver(config.CorPararaios2);
            // Terrain and vertex colours are fixed RGB values, not read from the project
            // configuration like the cable and structure colours.
            Color corTerreno   = Color.FromRgb(109, 76, 46);
            Color corVertice   = Color.FromRgb(205, 188, 44);
            Color corEsfera   = Colors.Orange;

            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
            sb.AppendLine("<Document>");
            sb.AppendLine($"  <name>{EscapeXml(nomeProjeto)} — 3D</name>");

            // Each style id written here is referenced as "#id" in styleUrl elements below;
            // renaming one means renaming every reference.
            EstiloLinha(sb, "estilo_terreno", corTerreno, 2);
            EstiloLinha(sb, "estilo_estrutura", corEstrutura, 3);
            EstiloLabel(sb, "estilo_estrutura_label", corEstrutura);
            EstiloLinha(sb, "estilo_fase1", corFase1, 2);
            EstiloLinha(sb, "estilo_fase2", corFase2, 2);
            EstiloLinha(sb, "estilo_fase3", corFase3, 2);
            EstiloLinha(sb, "estilo_pr1", corPR1, 2);
            EstiloLinha(sb, "estilo_pr2", corPR2, 2);
            EstiloPonto(sb, "estilo_vertice", corVertice);
            EstiloPonto(sb, "estilo_esfera", corEsfera);
            // Estilos de travessia (cor laranja consistente)
            Color corTravessiaLaranja = Color.FromRgb(255, 127, 0);
            EstiloLinha(sb, "estilo_travessia_terreno", corTravessiaLaranja, 2);
            EstiloLinha(sb, "estilo_travessia_estrutura", corTravessiaLaranja, 3);
            EstiloLabel(sb, "estilo_travessia_label", corTravessiaLaranja);
            EstiloLinha(sb, "estilo_travessia_condutor", corTravessiaLaranja, 2);
            EstiloPonto(sb, "estilo_travessia_vertice", corTravessiaLaranja);

            // ── Terreno e Vértices do alinhamento normal ──
            if (perfil != null && perfil.Pontos.Count >= 2)
                ExportarTerreno(sb, perfil, origem, zonaUtm, "Terreno", "estilo_terreno");

            if (temPerfil)
                ExportarVertices(sb, perfil, origem, zonaUtm, "Vértices do Alinhamento", "estilo_vertice");

            // ── Estruturas + Cabos do alinhamento normal ──
            if (temTramos)
            {
                // Structure geometry is built once for all tramos and stored by position key; the
                // cable loop later looks up both ends of every span in this dictionary.
                var estruturasUnicas = Plano3DGeometriaService.EstruturasUnicasGlobais(tramos);
                var geometrias = new Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D>();

                sb.AppendLine("  <Folder><name>Estruturas</name>");
                for (int i = 0; i < estruturasUnicas.Count; i++)
                {
                    // The lateral vector is computed from the whole list and the index, not from
                    // the structure alone.
                    Vector3D v = Plano3DGeometriaService.CalcularVetorLateral(estruturasUnicas, i);
                    var geo = Plano3DGeometriaService.CalcularGeometriaEstrutura(estruturasUnicas[i], v, origem);
                    geometrias[Plano3DGeometriaService.PosKey(estruturasUnicas[i])] = geo;
                    ExportarEstrutura(sb, geo, origem, zonaUtm, "estilo_estrutura", "estilo_estrutura_label");
                }
                sb.AppendLine("  </Folder>");

                // One criteria cache and one cable catalogue are shared by every tramo in this
                // loop.
                var criteriosCache = new Dictionary<string, CriterioModel>();
                var cabos = CaboCatalogo.Carregar();

                sb.AppendLine("  <Folder><name>Cabos</name>");
                foreach (var tramo in tramos)
                {
                    ExportarCabosDoTramo(
                        sb, tramo, geometrias, criteriosCache, cabos, caminhoProjeto, origem, zonaUtm,
                        estilosFase: ("estilo_fase1", "estilo_fase2", "estilo_fase3"),
                        estiloPR1: "estilo_pr1",
                        estiloPR2: "estilo_pr2",
                        estiloEsfera: "estilo_esfera");
                }
                sb.AppendLine("  </Folder>");
            }

            // ── Travessias ──
            foreach (var trav in travessias)
                ExportarTravessia(sb, trav, origem, zonaUtm, caminhoProjeto);

            sb.AppendLine("</Document>");
            sb.AppendLine("</kml>");

            // Encoding.UTF8 writes a byte-order mark before the text, matching the UTF-8
            // declaration in the header.
            File.WriteAllText(caminhoSaida, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Exporta uma travessia como folder KML com terreno, vértices, estruturas e cabos.
        /// Usa o estilo laranja (255, 127, 0).
        /// </summary>
        private static void ExportarTravessia(
            StringBuilder sb,
            TravessiaData travessia,
            Point3D origem,
            int zonaUtm,
            string caminhoProjeto)
        {
            // The same test as the crossing check in Exportar; a crossing with neither profile
            // vertices nor structures produces no empty folder.
            if ((travessia.Perfil == null || travessia.Perfil.Vertices.Count < 1) &&
                (travessia.Tramo?.Estruturas.Count ?? 0) == 0) return;

            sb.AppendLine($"  <Folder><name>Travessia — {EscapeXml(travessia.Nome)}</name>");

            // Terreno laranja
            if (travessia.Perfil != null && travessia.Perfil.Pontos.Count >= 2)
                ExportarTerreno(sb, travessia.Perfil, origem, zonaUtm, "Terreno", "estilo_travessia_terreno");

            // Vértices (pontos) laranja
            if (travessia.Perfil != null && travessia.Perfil.Vertices.Count >= 1)
                ExportarVertices(sb, travessia.Perfil, origem, zonaUtm, "Vértices", "estilo_travessia_vertice");

            // Estruturas + Cabos laranja
            if (travessia.Tramo != null && travessia.Tramo.Estruturas.Count > 0)
            {
                // The unique-structure list is built from a one-item list, so only this crossing's
                // structures get geometry here.
                var estruturasUnicas = Plano3DGeometriaService.EstruturasUnicasGlobais(
                    new List<TramoLocado> { travessia.Tramo });
                var geometrias = new Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D>();

                sb.AppendLine("    <Folder><name>Estruturas</name>");
                for (int i = 0; i < estruturasUnicas.Count; i++)
                {
                    Vector3D v = Plano3DGeometriaService.CalcularVetorLateral(estruturasUnicas, i);
                    var geo = Plano3DGeometriaService.CalcularGeometriaEstrutura(estruturasUnicas[i], v, origem);
                    geometrias[Plano3DGeometriaService.PosKey(estruturasUnicas[i])] = geo;
                    ExportarEstrutura(sb, geo, origem, zonaUtm,
                        "estilo_travessia_estrutura", "estilo_travessia_label");
                }
                sb.AppendLine("    </Folder>");

                // A new cache and catalogue are created for each crossing rather than reusing the
                // main alignment's.
                var criteriosCache = new Dictionary<string, CriterioModel>();
                var cabos = CaboCatalogo.Carregar();

                sb.AppendLine("    <Folder><name>Cabos</name>");
                // All phases, circuit-2 phases and shield wires share the single orange conductor
                // style, and spheres reuse the crossing vertex style.
                ExportarCabosDoTramo(
                    sb, travessia.Tramo, geometrias, criteriosCache, cabos, caminhoProjeto, origem, zonaUtm,
                    estilosFase: ("estilo_travessia_condutor", "estilo_travessia_condutor", "estilo_travessia_condutor"),
                    estiloPR1: "estilo_travessia_condutor",
                    estiloPR2: "estilo_travessia_condutor",
                    estiloEsfera: "estilo_travessia_vertice");
                sb.AppendLine("    </Folder>");
            }

            sb.AppendLine("  </Folder>");
        }

        /// <summary>Exporta a linha do terreno como LineString.</summary>
        private static void ExportarTerreno(
            StringBuilder sb,
            PerfilData perfil,
            Point3D origem,
            int zonaUtm,
            string nome,
            string estilo)
        {
            // Terrain points come back relative to the origin; fewer than two cannot form a
            // LineString, so nothing is written.
            var pts = Plano3DGeometriaService.CalcularPontosTerreno(perfil, origem);
            if (pts.Count < 2) return;

            sb.AppendLine("    <Placemark>");
            sb.AppendLine($"      <name>{EscapeXml(nome)}</name>");
            sb.AppendLine($"      <styleUrl>#{estilo}</styleUrl>");
            sb.AppendLine("      <LineString>");
            sb.AppendLine("        <tessellate>1</tessellate>");
            sb.AppendLine("        <altitudeMode>absolute</altitudeMode>");
            sb.AppendLine($"        <coordinates>{Coordenadas(pts, origem, zonaUtm)}</coordinates>");
            sb.AppendLine("      </LineString>");
            sb.AppendLine("    </Placemark>");
        }

        /// <summary>Exporta vértices (pontos) como Point Placemarks.</summary>
        private static void ExportarVertices(
            StringBuilder sb,
            PerfilData perfil,
            Point3D origem,
            int zonaUtm,
            string nomeFolder,
            string estilo)
        {
            // Each vertex becomes a Point placemark inside one named folder.
            sb.AppendLine($"    <Folder><name>{EscapeXml(nomeFolder)}</name>");
            foreach (var v in perfil.Vertices)
            {
                // Vertices carry no elevation of their own, so the elevation of the profile point
                // nearest by progressiva is used, or 0 when the profile has no points.
                double cota = perfil.Pontos.Count > 0
                    ? Plano3DGeometriaService.PontoMaisProximo(perfil.Pontos, v.Progressiva).Cota
                    : 0;
                // Subtracting the origin here is undone in Coordenada, e.g. cota 512.3 with origin
                // Z 500 gives 12.3, written back as 512.30.
                var pRel = new Point3D(v.X - origem.X, v.Y - origem.Y, cota - origem.Z);
                // A deflection under 0.001 counts as a straight vertex and keeps its bare name;
                // otherwise the formatted angle is added in parentheses.
                string nome = Math.Abs(v.AnguloDeflexao) < 0.001
                    ? v.Nome
                    : v.Nome + " (" + Plano3DGeometriaService.FormatarAngulo(v.AnguloDeflexao) + ")";

                sb.AppendLine("      <Placemark>");
                sb.AppendLine($"        <name>{EscapeXml(nome)}</name>");
                sb.AppendLine($"        <styleUrl>#{estilo}</styleUrl>");
                sb.AppendLine("        <Point>");
                sb.AppendLine("          <altitudeMode>absolute</altitudeMode>");
                sb.AppendLine($"          <coordinates>{Coordenada(pRel, origem, zonaUtm)}</coordinates>");
                sb.AppendLine("        </Point>");
                sb.AppendLine("      </Placemark>");
            }
            sb.AppendLine("    </Folder>");
        }

        /// <summary>
        /// Exporta a geometria de uma estrutura (base, topo, travessas, isoladores)
        /// como MultiGeometry em um único Placemark + label.
        /// </summary>
        private static void ExportarEstrutura(
            StringBuilder sb,
            Plano3DGeometriaService.EstruturaGeometria3D geo,
            Point3D origem,
            int zonaUtm,
            string estiloLinha,
            string estiloLabel)
        {
            // Each structure yields two placemarks: the line geometry in a MultiGeometry and a
            // separate Point carrying only the label.
            sb.AppendLine("    <Placemark>");
            sb.AppendLine($"      <name>{EscapeXml(geo.LabelTexto)}</name>");
            sb.AppendLine($"      <styleUrl>#{estiloLinha}</styleUrl>");
            // The mast axis, every crossarm segment and every insulator segment become separate
            // LineStrings inside this MultiGeometry.
            sb.AppendLine("      <MultiGeometry>");

            // Eixo principal (base → topo)
            SegmentoLineString(sb, geo.Base, geo.Topo, origem, zonaUtm);

            // Travessas
            foreach (var seg in geo.Travessas)
                SegmentoLineString(sb, seg.De, seg.Para, origem, zonaUtm);

            // Isoladores
            foreach (var seg in geo.Isoladores)
                SegmentoLineString(sb, seg.De, seg.Para, origem, zonaUtm);

            sb.AppendLine("      </MultiGeometry>");
            sb.AppendLine("    </Placemark>");

            // Label: Point com estilo que NÃO inclui ícone
            sb.AppendLine("    <Placemark>");
            // Same text as the geometry placemark; the label style hides the icon, so only the
            // text shows at LabelPos.
            sb.AppendLine($"      <name>{EscapeXml(geo.LabelTexto)}</name>");
            sb.AppendLine($"      <styleUrl>#{estiloLabel}</styleUrl>");
            sb.AppendLine("      <Point>");
            sb.AppendLine("        <altitudeMode>absolute</altitudeMode>");
            sb.AppendLine($"        <coordinates>{Coordenada(geo.LabelPos, origem, zonaUtm)}</coordinates>");
            sb.AppendLine("      </Point>");
            sb.AppendLine("    </Placemark>");
        }

        /// <summary>
        /// Writes one two-point LineString; the caller must already have opened a MultiGeometry
        /// element.
        /// </summary>
        private static void SegmentoLineString(
            StringBuilder sb, Point3D de, Point3D para, Point3D origem, int zonaUtm)
        {
            sb.AppendLine("        <LineString>");
            sb.AppendLine("          <tessellate>1</tessellate>");
            sb.AppendLine("          <altitudeMode>absolute</altitudeMode>");
            sb.AppendLine($"          <coordinates>{Coordenada(de, origem, zonaUtm)} {Coordenada(para, origem, zonaUtm)}</coordinates>");
            sb.AppendLine("        </LineString>");
        }

        private static void ExportarCabosDoTramo(
            StringBuilder sb,
            TramoLocado tramo,
            Dictionary<(long, long), Plano3DGeometriaService.EstruturaGeometria3D> geometrias,
            Dictionary<string, CriterioModel> criteriosCache,
            List<CaboModel> cabos,
            string caminhoProjeto,
            Point3D origem,
            int zonaUtm,
            (string F1, string F2, string F3) estilosFase,
            string estiloPR1,
            string estiloPR2,
            string estiloEsfera)
        {
            // A span needs two structures; with fewer there is nothing to draw.
            if (tramo.Estruturas.Count < 2) return;

            // Sorting by progressiva makes consecutive list items the two ends of a real span.
            var ordenadas = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            var (tracaoFase, pesoFase) = CatenariaService.ObterTracaoEPeso(
                caminhoProjeto, tramo.Criterio, ordenadas, criteriosCache, cabos, null);
            // Catenary parameter = tension / weight per unit length, e.g. 20000 / 0.8 = 25000. A
            // weight of zero or less yields 0, which suppresses the phase cables instead of
            // dividing by zero.
            double cFase = (pesoFase > 0) ? tracaoFase / pesoFase : 0;

            // Circuit 2 and both shield wires are optional: an empty criterion leaves the
            // parameter at 0 and those cables are skipped in every span.
            double cC2 = 0;
            if (!string.IsNullOrEmpty(tramo.CriterioCirc2))
            {
                var (tC2, p2) = CatenariaService.ObterTracaoEPeso(
                    caminhoProjeto, tramo.CriterioCirc2, ordenadas, criteriosCache, cabos, null);
                if (p2 > 0) cC2 = tC2 / p2;
            }

            double cPR1 = 0;
            if (!string.IsNullOrEmpty(tramo.CriterioPR1))
            {
                var (tPR1, pPR1) = CatenariaService.ObterTracaoEPeso(
                    caminhoProjeto, tramo.CriterioPR1, ordenadas, criteriosCache, cabos, null);
                if (pPR1 > 0) cPR1 = tPR1 / pPR1;
            }

            double cPR2 = 0;
            if (!string.IsNullOrEmpty(tramo.CriterioPR2))
            {
                var (tPR2, pPR2) = CatenariaService.ObterTracaoEPeso(
                    caminhoProjeto, tramo.CriterioPR2, ordenadas, criteriosCache, cabos, null);
                if (pPR2 > 0) cPR2 = tPR2 / pPR2;
            }

            // N sorted structures give N-1 spans, from index i to i+1.
            for (int i = 0; i < ordenadas.Count - 1; i++)
            {
                var e1 = ordenadas[i];
                var e2 = ordenadas[i + 1];
                // The indexer throws KeyNotFoundException if a structure's key was not added when
                // structures were exported.
                var g1 = geometrias[Plano3DGeometriaService.PosKey(e1)];
                var g2 = geometrias[Plano3DGeometriaService.PosKey(e2)];

                // Span label from the two structure numbers, e.g. "12→13".
                string suffix = $"{e1.Numero}→{e2.Numero}";

                // All three phases share the same catenary parameter and differ only in attachment
                // points and style.
                if (cFase > 0)
                {
                    ExportarCabo(sb, g1.Fixacao.F1, g2.Fixacao.F1, cFase, origem, zonaUtm,
                        estilosFase.F1, $"{tramo.NomeTramo} — Fase 1 ({suffix})");
                    ExportarCabo(sb, g1.Fixacao.F2, g2.Fixacao.F2, cFase, origem, zonaUtm,
                        estilosFase.F2, $"{tramo.NomeTramo} — Fase 2 ({suffix})");
                    ExportarCabo(sb, g1.Fixacao.F3, g2.Fixacao.F3, cFase, origem, zonaUtm,
                        estilosFase.F3, $"{tramo.NomeTramo} — Fase 3 ({suffix})");
                }

                // Circuit 2 is drawn only when both ends have it; the nullable C2 points are read
                // with .Value, which throws if they are unset.
                if (cC2 > 0 && g1.Fixacao.TemCircuito2 && g2.Fixacao.TemCircuito2)
                {
                    // Circuit 2 reuses the three phase styles of circuit 1.
                    ExportarCabo(sb, g1.Fixacao.C2F1!.Value, g2.Fixacao.C2F1!.Value, cC2, origem, zonaUtm,
                        estilosFase.F1, $"{tramo.NomeTramo} — C2 Fase 1 ({suffix})");
                    ExportarCabo(sb, g1.Fixacao.C2F2!.Value, g2.Fixacao.C2F2!.Value, cC2, origem, zonaUtm,
                        estilosFase.F2, $"{tramo.NomeTramo} — C2 Fase 2 ({suffix})");
                    ExportarCabo(sb, g1.Fixacao.C2F3!.Value, g2.Fixacao.C2F3!.Value, cC2, origem, zonaUtm,
                        estilosFase.F3, $"{tramo.NomeTramo} — C2 Fase 3 ({suffix})");
                }

                // Spheres are placed only on spans where their shield wire is drawn, using that
                // wire's attachment points and parameter.
                if (cPR1 > 0)
                {
                    ExportarCabo(sb, g1.Fixacao.PR1, g2.Fixacao.PR1, cPR1, origem, zonaUtm,
                        estiloPR1, $"{tramo.NomeTramo} — Pararraios 1 ({suffix})");
                    ExportarEsferas(sb, tramo.EsferasPR1, e1, e2, g1.Fixacao.PR1, g2.Fixacao.PR1, cPR1,
                        origem, zonaUtm, estiloEsfera);
                }

                if (cPR2 > 0)
                {
                    ExportarCabo(sb, g1.Fixacao.PR2, g2.Fixacao.PR2, cPR2, origem, zonaUtm,
                        estiloPR2, $"{tramo.NomeTramo} — Pararraios 2 ({suffix})");
                    ExportarEsferas(sb, tramo.EsferasPR2, e1, e2, g1.Fixacao.PR2, g2.Fixacao.PR2, cPR2,
                        origem, zonaUtm, estiloEsfera);
                }
            }
        }

        private static void ExportarEsferas(
            StringBuilder sb,
            List<EsferaSinalizacao> esferas,
            EstruturaLocada e1, EstruturaLocada e2,
            Point3D p1, Point3D p2, double c,
            Point3D origem, int zonaUtm,
            string estilo)
        {
            // Span length along the alignment; zero or negative returns early, avoiding a division
            // by zero below.
            double distanciaVao = e2.Progressiva - e1.Progressiva;
            if (distanciaVao <= 0) return;

            foreach (var esfera in esferas)
            {
                // Both ends are inclusive, so a sphere at a structure's progressiva is accepted
                // for the span on either side.
                if (esfera.Progressiva < e1.Progressiva || esfera.Progressiva > e2.Progressiva)
                    continue;

                // Fraction along the span, e.g. structures at 100 and 400 with a sphere at 250
                // give t = 0.5, placed at that fraction on the catenary.
                double tNoVao = (esfera.Progressiva - e1.Progressiva) / distanciaVao;
                Point3D posLocal = CatenariaService.PontoNaCatenaria3D(p1, p2, c, tNoVao);

                // Sphere placemarks carry no name, so only the styled icon appears.
                sb.AppendLine("    <Placemark>");
                sb.AppendLine($"      <styleUrl>#{estilo}</styleUrl>");
                sb.AppendLine("      <Point>");
                sb.AppendLine("        <altitudeMode>absolute</altitudeMode>");
                sb.AppendLine($"        <coordinates>{Coordenada(posLocal, origem, zonaUtm)}</coordinates>");
                sb.AppendLine("      </Point>");
                sb.AppendLine("    </Placemark>");
            }
        }

        private static void ExportarCabo(
            StringBuilder sb,
            Point3D p1, Point3D p2,
            double c,
            Point3D origem, int zonaUtm,
            string estilo,
            string nome)
        {
            // The curve is sampled between the two attachment points; all samples go into one
            // LineString with absolute altitudes.
            var pontos = CatenariaService.GerarPontosCatenaria3D(p1, p2, c, SegmentosCatenaria);

            sb.AppendLine("    <Placemark>");
            sb.AppendLine($"      <name>{EscapeXml(nome)}</name>");
            sb.AppendLine($"      <styleUrl>#{estilo}</styleUrl>");
            sb.AppendLine("      <LineString>");
            sb.AppendLine("        <tessellate>1</tessellate>");
            sb.AppendLine("        <altitudeMode>absolute</altitudeMode>");
            sb.AppendLine($"        <coordinates>{Coordenadas(pontos, origem, zonaUtm)}</coordinates>");
            sb.AppendLine("      </LineString>");
            sb.AppendLine("    </Placemark>");
        }

        /// <summary>
        /// Width is formatted with the invariant culture, so 2.5 is written as "2.5" and never
        /// "2,5".
        /// </summary>
        private static void EstiloLinha(StringBuilder sb, string id, Color cor, double largura)
        {
            sb.AppendLine($"  <Style id=\"{id}\">");
            sb.AppendLine($"    <LineStyle><color>{KmlColor(cor)}</color><width>{largura.ToString(Inv)}</width></LineStyle>");
            sb.AppendLine("  </Style>");
        }

        /// <summary>Estilo de Label de estrutura: só texto colorido (sem ícone).</summary>
        private static void EstiloLabel(StringBuilder sb, string id, Color cor)
        {
            // Icon scale 0 with an empty Icon hides the marker, leaving only the coloured text at
            // scale 0.8.
            sb.AppendLine($"  <Style id=\"{id}\">");
            sb.AppendLine("    <IconStyle><scale>0</scale><Icon></Icon></IconStyle>");
            sb.AppendLine($"    <LabelStyle><color>{KmlColor(cor)}</color><scale>0.8</scale></LabelStyle>");
            sb.AppendLine("  </Style>");
        }

        /// <summary>Estilo de Point (vértices e esferas de sinalização).
        /// Usa ícone de círculo preenchido do Google Maps.</summary>
        private static void EstiloPonto(StringBuilder sb, string id, Color cor)
        {
            // The icon colour tints the referenced circle image; the label uses the same colour at
            // a smaller scale.
            sb.AppendLine($"  <Style id=\"{id}\">");
            sb.AppendLine("    <IconStyle>");
            sb.AppendLine($"      <color>{KmlColor(cor)}</color>");
            sb.AppendLine("      <scale>0.8</scale>");
            sb.AppendLine("      <Icon><href>http://maps.google.com/mapfiles/kml/shapes/placemark_circle.png</href></Icon>");
            sb.AppendLine("    </IconStyle>");
            sb.AppendLine($"    <LabelStyle><color>{KmlColor(cor)}</color><scale>0.7</scale></LabelStyle>");
            sb.AppendLine("  </Style>");
        }

        /// <summary>
        /// KML colours are aabbggrr with alpha first, so orange (255, 127, 0) becomes "ff007fff",
        /// fully opaque.
        /// </summary>
        private static string KmlColor(Color c)
            => $"ff{c.B:x2}{c.G:x2}{c.R:x2}";

        /// <summary>Formata um ponto relativo como coordenada KML em lon/lat/alt.</summary>
        private static string Coordenada(Point3D pRelativo, Point3D origem, int zonaUtm)
        {
            // Adds the origin back to recover absolute UTM easting, northing and elevation before
            // conversion.
            double x = pRelativo.X + origem.X;
            double y = pRelativo.Y + origem.Y;
            double z = pRelativo.Z + origem.Z;

            var (lon, lat) = UtmConverter.FromUtm(x, y, zonaUtm, true);

            // KML expects longitude, latitude, altitude in that order; eight decimals of a degree
            // is about a millimetre, and elevation keeps two decimals.
            return $"{lon.ToString("F8", Inv)},{lat.ToString("F8", Inv)},{z.ToString("F2", Inv)}";
        }

        /// <summary>
        /// KML separates coordinate tuples with whitespace, commas sitting only inside each tuple.
        /// </summary>
        private static string Coordenadas(IEnumerable<Point3D> pontos, Point3D origem, int zonaUtm)
            => string.Join(" ", pontos.Select(p => Coordenada(p, origem, zonaUtm)));

        /// <summary>
        /// The ampersand is replaced first; done later it would turn the "&amp;lt;" produced for
        /// "&lt;" into "&amp;amp;lt;".
        /// </summary>
        private static string EscapeXml(string s)
            => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        /// <summary>
        /// Shared invariant culture so every number uses a dot as the decimal separator whatever
        /// the machine locale, which keeps commas free to separate values inside KML tuples.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    }
}
