/*
 * Builds a longitudinal terrain profile along a polyline alignment and stores it on disk. Vertices
 * and raw obstacles are read from comma-separated files. GerarPerfil first writes each vertex's
 * chainage and deflection angle into the vertex objects, then samples terrain heights from a
 * triangle list every metre along the axis and, optionally, at a fixed offset on both sides.
 * ProjetarObstaculos reads the chainages stored on the same vertex objects, so it needs
 * GerarPerfil to have run on them first. Salvar and Carregar write and read a whole PerfilData as
 * a sectioned text file named perfil.dat in the project folder, with numbers in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace JalsaFen
{
    // ==================== MODELOS ====================
    public class VerticeAlinhamento
    {
        public string Nome { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// Cumulative planimetric length from the first vertex, filled by
        /// CalcularProgressivasEAngulos.
        /// </summary>
        public double Progressiva { get; set; }
        /// <summary>
        /// Signed change of heading at this vertex, in degrees; endpoints are set to 0.
        /// </summary>
        public double AnguloDeflexao { get; set; }
    }

    public class ObstaculoRaw
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public int    Codigo { get; set; }
        public double Altura { get; set; }
        public string Descricao { get; set; } = "";
    }

    /// <summary>
    /// An obstacle after projection onto the alignment, located by chainage and signed offset
    /// instead of by XY.
    /// </summary>
    public class ObstaculoPerfil
    {
        public double Progressiva { get; set; }
        public double Cota { get; set; }
        public double Altura { get; set; }
        public int Codigo { get; set; }
        public string Descricao { get; set; } = "";
        public double DistEixo { get; set; }   // distância perpendicular ao alinhamento (+dir / -esq)
    }

    public class PontoTerrenoPerfil
    {
        public double Progressiva { get; set; }
        public double Cota { get; set; }
    }

    /// <summary>
    /// Everything Salvar persists. DistanciaLateral is not written to the file, so after Carregar
    /// it stays 0. ExtensaoTotal is not written either; Carregar recomputes it from the last
    /// vertex.
    /// </summary>
    public class PerfilData
    {
        public double ExtensaoTotal { get; set; }
        public double DistanciaLateral { get; set; }
        /// <summary>
        /// This value, OffsetCotaDxfApoio and EscalaVerticalDxfApoio are stored as the positional
        /// lines after the path in the [DXF_APOIO_PERFIL] section.
        /// </summary>
        public double OffsetProgressivaDxfApoio { get; set; }
        public double OffsetCotaDxfApoio { get; set; }
        public List<VerticeAlinhamento> Vertices { get; set; } = new();
        public List<PontoTerrenoPerfil> Pontos { get; set; } = new();
        public List<PontoTerrenoPerfil> PontosLateralEsq { get; set; } = new();
        public List<PontoTerrenoPerfil> PontosLateralDir { get; set; } = new();
        public List<ObstaculoPerfil> Obstaculos { get; set; } = new();
        public double LarguraFaixaPerfil { get; set; } = 10;
        public int ZonaUtmNumero { get; set; } = 23;
        public string CaminhoDxfInterferencias { get; set; } = "";
        public string CaminhoDxfApoioPerfil { get; set; } = "";
        public double EscalaVerticalDxfApoio { get; set; } = 1;
    }

    // ==================== SERVIÇO ====================
    public static class PerfilService
    {
        /// <summary>
        /// Sampling step along each segment; offsets 0, 1, 2, … are exact in double arithmetic
        /// because the step is a whole number.
        /// </summary>
        private const double PassoMetros = 1.0;

        private static string CaminhoArquivo(string caminhoProjeto) =>
            Path.Combine(caminhoProjeto, "perfil.dat");

        // ==================== CARREGAMENTO ====================

        /// <summary>Carrega vértices de um arquivo CSV: Nome,X,Y</summary>
        public static List<VerticeAlinhamento> CarregarVertices(string caminho)
        {
            var lista = new List<VerticeAlinhamento>();
            // Lines with fewer than three fields, or with X or Y that do not parse, are skipped
            // silently. A text header row is therefore dropped, and so is a malformed row. Fields
            // beyond the third are ignored.
            foreach (var linha in File.ReadLines(caminho))
            {
                var p = linha.Split(',');
                if (p.Length < 3) continue;
                if (double.TryParse(p[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                    double.TryParse(p[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
                {
                    lista.Add(new VerticeAlinhamento { Nome = p[0].Trim(), X = x, Y = y });
                }
            }
            return lista;
        }

        /// <summary>Carrega obstáculos brutos de um CSV: X,Y,Z,Codigo,Altura,Descricao</summary>
        public static List<ObstaculoRaw> CarregarObstaculosRaw(string caminho)
        {
            var lista = new List<ObstaculoRaw>();
            foreach (var linha in File.ReadLines(caminho))
            {
                var p = linha.Split(',');
                // At least X, Y, Z and an integer code are required. Height and description are
                // optional trailing fields.
                if (p.Length < 4) continue;
                if (double.TryParse(p[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                    double.TryParse(p[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double y) &&
                    double.TryParse(p[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double z) &&
                    int.TryParse(p[3].Trim(), out int cod))
                {
                    double alt = 0;
                    // A missing height stays 0, and so does an unparseable one, because a failed
                    // TryParse sets its out value to 0.
                    if (p.Length >= 5) double.TryParse(p[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out alt);
                    lista.Add(new ObstaculoRaw { X = x, Y = y, Z = z, Codigo = cod, Altura = alt, Descricao = p.Length >= 6 ? p[5].Trim() : "" });
                }
            }
            return lista;
        }

        // ==================== GERAÇÃO DO PERFIL ====================

        /// <summary>
        /// Gera os dados do perfil longitudinal amostrando o terreno a cada 1 m ao longo do alinhamento,
        /// e opcionalmente dois perfis laterais a distLateral metros de cada lado do eixo.
        /// </summary>
        public static PerfilData GerarPerfil(
            List<VerticeAlinhamento> vertices,
            List<(TerrenoPonto V1, TerrenoPonto V2, TerrenoPonto V3)> triangulos,
            double distLateral = 0)
        {
            // Overwrites Progressiva and AnguloDeflexao on the caller's vertex objects. The
            // returned PerfilData keeps this same list.
            CalcularProgressivasEAngulos(vertices);

            var pontos       = new List<PontoTerrenoPerfil>();
            var pontosEsq    = new List<PontoTerrenoPerfil>();
            var pontosDir    = new List<PontoTerrenoPerfil>();
            bool bLateral    = distLateral > 0;

            // With fewer than two vertices this loop does nothing, and the result has no points.
            for (int i = 0; i < vertices.Count - 1; i++)
            {
                var v1 = vertices[i];
                var v2 = vertices[i + 1];
                double dx = v2.X - v1.X, dy = v2.Y - v1.Y;
                double segLen = Math.Sqrt(dx * dx + dy * dy);
                // A zero-length segment adds no samples. Its end vertex has the same chainage as
                // its start, so the next segment starts from that chainage.
                if (segLen < 1e-6) continue; // vértices duplicados

                double ux = dx / segLen, uy = dy / segLen; // unitário ao longo do segmento

                // Samples start at the segment's start vertex and stop before its end. The end
                // vertex is covered as the start of the next segment, or by the final-vertex block
                // below. Example: a 2.5 m segment is sampled at d = 0, 1 and 2.
                for (double d = 0; d < segLen; d += PassoMetros)
                {
                    double x = v1.X + ux * d, y = v1.Y + uy * d, prog = v1.Progressiva + d;
                    // Points where the interpolation returns NaN are not added, so a list can have
                    // gaps wherever the alignment leaves the triangle cover.
                    double z = InterpoladorTIN.InterpolarZ(x, y, triangulos);
                    if (!double.IsNaN(z))
                        pontos.Add(new PontoTerrenoPerfil { Progressiva = prog, Cota = z });

                    // Each lateral point is offset perpendicular to the current segment. It shares
                    // the axis point's chainage, so the three lists can be compared by
                    // Progressiva.
                    if (bLateral)
                    {
                        // Esquerda = -sentido (perpendicular ao rumo)
                        double xEsq = x - uy * distLateral, yEsq = y + ux * distLateral;
                        double zEsq = InterpoladorTIN.InterpolarZ(xEsq, yEsq, triangulos);
                        if (!double.IsNaN(zEsq))
                            pontosEsq.Add(new PontoTerrenoPerfil { Progressiva = prog, Cota = zEsq });

                        // Direita
                        double xDir = x + uy * distLateral, yDir = y - ux * distLateral;
                        double zDir = InterpoladorTIN.InterpolarZ(xDir, yDir, triangulos);
                        if (!double.IsNaN(zDir))
                            pontosDir.Add(new PontoTerrenoPerfil { Progressiva = prog, Cota = zDir });
                    }
                }
            }

            // Último vértice
            if (vertices.Count >= 2)
            {
                // The sampling loop never reaches the last vertex, so it is added here at the full
                // alignment length.
                var vU = vertices[vertices.Count - 1];
                double zU = InterpoladorTIN.InterpolarZ(vU.X, vU.Y, triangulos);
                if (!double.IsNaN(zU))
                    pontos.Add(new PontoTerrenoPerfil { Progressiva = vU.Progressiva, Cota = zU });

                if (bLateral)
                {
                    // usa o segmento anterior para calcular o rumo no último vértice
                    var vAnt = vertices[vertices.Count - 2];
                    double dx = vU.X - vAnt.X, dy = vU.Y - vAnt.Y;
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    // If the last segment has zero length, the last vertex gets no lateral points,
                    // even when an earlier segment had a direction.
                    if (len > 1e-6)
                    {
                        double ux = dx / len, uy = dy / len;
                        double xEsq = vU.X - uy * distLateral, yEsq = vU.Y + ux * distLateral;
                        double zEsq = InterpoladorTIN.InterpolarZ(xEsq, yEsq, triangulos);
                        if (!double.IsNaN(zEsq))
                            pontosEsq.Add(new PontoTerrenoPerfil { Progressiva = vU.Progressiva, Cota = zEsq });

                        double xDir = vU.X + uy * distLateral, yDir = vU.Y - ux * distLateral;
                        double zDir = InterpoladorTIN.InterpolarZ(xDir, yDir, triangulos);
                        if (!double.IsNaN(zDir))
                            pontosDir.Add(new PontoTerrenoPerfil { Progressiva = vU.Progressiva, Cota = zDir });
                    }
                }
            }

            return new PerfilData
            {
                Vertices = vertices,
                Pontos = pontos,
                PontosLateralEsq = pontosEsq,
                PontosLateralDir = pontosDir,
                ExtensaoTotal = vertices.Count > 0 ? vertices[vertices.Count - 1].Progressiva : 0,
                DistanciaLateral = distLateral
            };
        }

        // ==================== PROJEÇÃO DE OBSTÁCULOS ====================

        /// <summary>
        /// Projeta obstáculos (coordenadas XY) sobre o perfil:
        ///   1. Percorre os segmentos do alinhamento em XY.
        ///   2. Filtra por distância lateral ≤ distanciaLateral.
        ///   3. Calcula progressiva e distância perpendicular ao eixo.
        ///   4. Interpola cota Z no TIN.
        /// </summary>
        public static List<ObstaculoPerfil> ProjetarObstaculos(
            List<ObstaculoRaw> obstaculos,
            List<VerticeAlinhamento> vertices,
            double distanciaLateral,
            List<(TerrenoPonto V1, TerrenoPonto V2, TerrenoPonto V3)> triangulos)
        {
            var lista = new List<ObstaculoPerfil>();

            // Each obstacle yields at most one projected entry, taken from the segment nearest to
            // it in perpendicular distance.
            foreach (var obs in obstaculos)
            {
                ObstaculoPerfil? melhor = null;
                double melhorDist = double.MaxValue;

                for (int i = 0; i < vertices.Count - 1; i++)
                {
                    var v1 = vertices[i];
                    var v2 = vertices[i + 1];
                    double dx = v2.X - v1.X, dy = v2.Y - v1.Y;
                    double segLen = Math.Sqrt(dx * dx + dy * dy);
                    if (segLen < 1e-6) continue;
                    double ux = dx / segLen, uy = dy / segLen;

                    // vetor ponto → v1
                    double vx = obs.X - v1.X, vy = obs.Y - v1.Y;

                    // projeção escalar no segmento (limitada aos vértices internos)
                    double t = vx * ux + vy * uy;
                    // Points before the first vertex or past the last vertex are dropped. On inner
                    // segments t is clamped instead. A point beyond a bend therefore projects onto
                    // the shared vertex, with its distance measured to that vertex.
                    if ((t < 0 && i == 0) || (t > segLen && i == vertices.Count - 2)) continue; // fora do alinhamento
                    t = Math.Clamp(t, 0, segLen);

                    // componente perpendicular (distância ao eixo)
                    double perpX = vx - t * ux, perpY = vy - t * uy;
                    double distPerp = Math.Sqrt(perpX * perpX + perpY * perpY);
                    // The limit is inclusive (distPerp equal to distanciaLateral is kept). Because
                    // of the >= test, on a tie the earlier segment wins.
                    if (distPerp > distanciaLateral || distPerp >= melhorDist) continue;

                    // distância com sinal: positivo = direita, negativo = esquerda
                    double distEixo = perpX * uy - perpY * ux;

                    // cota do terreno exatamente no ponto da projeção ao longo do alinhamento
                    double projX = v1.X + t * ux, projY = v1.Y + t * uy;
                    // The height is read at the foot of the perpendicular on the axis, so the
                    // obstacle sits on the profile's ground line and not at its own position.
                    double z = InterpoladorTIN.InterpolarZ(projX, projY, triangulos);
                    if (double.IsNaN(z)) z = obs.Z; // fallback ao Z original

                    melhorDist = distPerp;
                    melhor = new ObstaculoPerfil
                    {
                        Progressiva = v1.Progressiva + t,
                        Cota        = z,
                        Altura      = obs.Altura,
                        Codigo      = obs.Codigo,
                        Descricao   = obs.Descricao,
                        DistEixo    = distEixo
                    };
                }

                // Obstacles outside the lateral limit on every segment, or beyond either end, are
                // left out of the result.
                if (melhor != null) lista.Add(melhor);
            }
            return lista;
        }

        // ==================== SALVAR / CARREGAR ====================

        public static void Salvar(string caminhoProjeto, PerfilData dados)
        {
            // Creates the folder if needed. The StreamWriter then replaces any existing
            // perfil.dat.
            Directory.CreateDirectory(caminhoProjeto);
            using var writer = new StreamWriter(CaminhoArquivo(caminhoProjeto));

            writer.WriteLine("[CONFIG]");
            writer.WriteLine($"ZonaUtm={dados.ZonaUtmNumero}");
            writer.WriteLine("LarguraFaixaPerfil=" + Fmt(dados.LarguraFaixaPerfil));

            writer.WriteLine("[VERTICES]");
            foreach (var v in dados.Vertices)
                writer.WriteLine($"{v.Nome},{Fmt(v.X)},{Fmt(v.Y)},{Fmt(v.Progressiva)},{Fmt(v.AnguloDeflexao)}");

            writer.WriteLine("[PONTOS]");
            foreach (var p in dados.Pontos)
                writer.WriteLine(Fmt(p.Progressiva) + "," + Fmt(p.Cota));

            writer.WriteLine("[PONTOS_ESQ]");
            foreach (var p in dados.PontosLateralEsq)
                writer.WriteLine(Fmt(p.Progressiva) + "," + Fmt(p.Cota));

            writer.WriteLine("[PONTOS_DIR]");
            foreach (var p in dados.PontosLateralDir)
                writer.WriteLine(Fmt(p.Progressiva) + "," + Fmt(p.Cota));

            writer.WriteLine("[OBSTACULOS]");
            foreach (var o in dados.Obstaculos)
                writer.WriteLine($"{Fmt(o.Progressiva)},{Fmt(o.Cota)},{Fmt(o.Altura)},{o.Codigo},{o.Descricao},{Fmt(o.DistEixo)}");

            // Caminhos e offsets dos DXFs de interferências e de apoio do perfil
            writer.WriteLine("[INTERFERENCIAS_DXF]");
            // The path is written as a bare line. Carregar takes every non-header line of this
            // section as the path, so the last such line wins.
            writer.WriteLine(dados.CaminhoDxfInterferencias);

            writer.WriteLine("[DXF_APOIO_PERFIL]");
            writer.WriteLine(dados.CaminhoDxfApoioPerfil);
            // These three values are read back purely by position after the path line. Their order
            // here must match the paramIdx cases in Carregar.
            writer.WriteLine(Fmt(dados.OffsetProgressivaDxfApoio));
            writer.WriteLine(Fmt(dados.OffsetCotaDxfApoio));
            writer.WriteLine(Fmt(dados.EscalaVerticalDxfApoio));
        }

        public static PerfilData? Carregar(string caminhoProjeto)
        {
            string caminho = CaminhoArquivo(caminhoProjeto);
            // Returns null only when the file is absent. A present but partly unreadable file
            // still yields a PerfilData, with defaults or zeros for fields that fail to parse.
            if (!File.Exists(caminho)) return null;

            var d = new PerfilData();
            string secao = "";
            int paramIdx = 0;

            foreach (var linha in File.ReadLines(caminho))
            {
                // Any line starting with '[' switches section and resets the positional counter.
                // Lines under unknown section names fall through the switch and are ignored.
                if (linha.StartsWith("["))
                {
                    secao = linha;
                    paramIdx = 0;
                    continue;
                }

                var p = linha.Split(',');

                switch (secao)
                {
                    case "[CONFIG]":
                        // The slice starts after the 8-character "ZonaUtm=" prefix. The next test
                        // slices after the 19-character "LarguraFaixaPerfil=" prefix. A value that
                        // fails to parse keeps the default.
                        if (linha.StartsWith("ZonaUtm=") && int.TryParse(linha[8..], out int z)) d.ZonaUtmNumero = z;
                        if (linha.StartsWith("LarguraFaixaPerfil=") &&
                            double.TryParse(linha[19..], NumberStyles.Any, CultureInfo.InvariantCulture, out double lf))
                            d.LarguraFaixaPerfil = lf;
                        break;

                    case "[VERTICES]":
                        // Dbl turns unparseable numbers into 0, so a corrupt row is loaded with
                        // zero coordinates instead of being skipped.
                        if (p.Length >= 5)
                            d.Vertices.Add(new VerticeAlinhamento
                            {
                                Nome = p[0], X = Dbl(p[1]), Y = Dbl(p[2]),
                                Progressiva = Dbl(p[3]), AnguloDeflexao = Dbl(p[4])
                            });
                        break;

                    case "[PONTOS]":
                        if (p.Length >= 2)
                            d.Pontos.Add(new PontoTerrenoPerfil { Progressiva = Dbl(p[0]), Cota = Dbl(p[1]) });
                        break;

                    case "[PONTOS_ESQ]":
                        if (p.Length >= 2)
                            d.PontosLateralEsq.Add(new PontoTerrenoPerfil { Progressiva = Dbl(p[0]), Cota = Dbl(p[1]) });
                        break;

                    case "[PONTOS_DIR]":
                        if (p.Length >= 2)
                            d.PontosLateralDir.Add(new PontoTerrenoPerfil { Progressiva = Dbl(p[0]), Cota = Dbl(p[1]) });
                        break;

                    case "[OBSTACULOS]":
                        // Description and signed offset are optional. Rows with only four fields
                        // load with an empty description and DistEixo 0.
                        if (p.Length >= 4)
                            d.Obstaculos.Add(new ObstaculoPerfil
                            {
                                Progressiva = Dbl(p[0]),
                                Cota        = Dbl(p[1]),
                                Altura      = Dbl(p[2]),
                                Codigo      = int.TryParse(p[3], out int cod) ? cod : 0,
                                Descricao   = p.Length >= 5 ? p[4] : "",
                                DistEixo    = p.Length >= 6 ? Dbl(p[5]) : 0
                            });
                        break;

                    case "[INTERFERENCIAS_DXF]":
                        d.CaminhoDxfInterferencias = linha;
                        break;

                    case "[DXF_APOIO_PERFIL]":
                        if (paramIdx == 0) d.CaminhoDxfApoioPerfil = linha;
                        else if (paramIdx == 1) d.OffsetProgressivaDxfApoio = Dbl(linha);
                        else if (paramIdx == 2) d.OffsetCotaDxfApoio = Dbl(linha);
                        else if (paramIdx == 3) d.EscalaVerticalDxfApoio = Dbl(linha);
                        break;
                }
                // This runs for every non-header line in every section, but it only matters in
                // [DXF_APOIO_PERFIL].
                paramIdx++;
            }

            // The total length is rebuilt from the last vertex's stored chainage because Salvar
            // does not write it.
            if (d.Vertices.Count > 0)
                d.ExtensaoTotal = d.Vertices[d.Vertices.Count - 1].Progressiva;

            return d;
        }

        // ==================== AUXILIARES ====================

        private static void CalcularProgressivasEAngulos(List<VerticeAlinhamento> vertices)
        {
            // First pass: chainage is the running sum of segment lengths, so duplicate vertices
            // share a chainage.
            double prog = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i].Progressiva = prog;
                if (i < vertices.Count - 1)
                {
                    double dx = vertices[i + 1].X - vertices[i].X;
                    double dy = vertices[i + 1].Y - vertices[i].Y;
                    prog += Math.Sqrt(dx * dx + dy * dy);
                }
            }

            for (int i = 0; i < vertices.Count; i++)
            {
                // The first and last vertices have only one adjacent segment, so they have no
                // deflection.
                if (i == 0 || i == vertices.Count - 1) { vertices[i].AnguloDeflexao = 0; continue; }

                double dx1 = vertices[i].X - vertices[i - 1].X;
                double dy1 = vertices[i].Y - vertices[i - 1].Y;
                double dx2 = vertices[i + 1].X - vertices[i].X;
                double dy2 = vertices[i + 1].Y - vertices[i].Y;

                double az1 = Math.Atan2(dy1, dx1);
                double af1 = Math.Atan2(dy2, dx2);
                // Heading difference is wrapped into (−π, π] and then converted to degrees.
                // Positive means a counterclockwise (left) turn. Example: coming in heading east
                // (0) and leaving heading north (π/2) gives +90. Coming in at 170° and leaving at
                // −170° first gives −340°, which wraps to +20°.
                double d = af1 - az1;
                while (d > Math.PI)  d -= 2 * Math.PI;
                while (d < -Math.PI) d += 2 * Math.PI;
                vertices[i].AnguloDeflexao = d * 180 / Math.PI;
            }
        }

        private static string Fmt(double v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Any parse failure becomes 0 and not an error, and every loader in Carregar relies on
        /// this.
        /// </summary>
        private static double Dbl(string s) =>
            double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : 0;
    }
}
