using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;

namespace JalsaFen
{
    /// <summary>
    /// Uma polilinha do DXF com as coordenadas retas (X, Y) de cada vértice e a cor.
    /// </summary>
    public class PolilinhaDxf
    {
        public List<(double X, double Y)> Pontos { get; set; } = new();
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public class TextoDxf
    {
        public string Texto { get; set; } = "";
        public double X { get; set; }
        public double Y { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    /// <summary>
    /// Uma polilinha projetada na faixa do alinhamento: Progressiva é o eixo longitudinal
    /// e DistEixo é a distância perpendicular ao eixo (negativa = esquerda do eixo).
    /// </summary>
    public class PolilinhaFaixa
    {
        public List<(double Prog, double Dist)> Pontos { get; set; } = new();
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public class TextoFaixa
    {
        public string Texto { get; set; } = "";
        public double Progressiva { get; set; }
        public double DistEixo { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    /// <summary>
    /// Lê o modelspace de um .dxf (texto ou binário — netDxf autodetecta) e extrai as
    /// polilinhas e os textos, para o MainWindow desenhar no Mapsui por cima do terreno.
    /// </summary>
    public static class InterferenciasDxfService
    {
        /// <summary>
        /// Carrega o .dxf e devolve uma lista plana de polilinhas já transformadas pra
        /// coordenada-mundo. Trata Line/Polyline2D/Polyline3D direto; os Insert
        /// (recursivos, associador/condutor/etc. costumam usar block com várias linhas
        /// internas) são expandidos inline aplicando a transformação (ponto base, escala,
        /// rotação) feita na mão aqui.
        /// </summary>
        public static List<PolilinhaDxf> Carregar(string caminhoDxf)
        {
            var resultado = new List<PolilinhaDxf>();
            var doc = DxfDocument.Load(caminhoDxf);
            // Modelspace entities other than Line, Polyline2D and Polyline3D are ignored here,
            // including Inserts. Inserts are expanded by the loop below.
            ColetarPolilinhas(doc.Entities.All, insert: null, resultado);
            foreach (var insert in doc.Entities.Inserts)
                ColetarPolilinhasDoInsert(insert, resultado, 0);
            return resultado;
        }

        /// <summary>
        /// Depths 0 through 4 are expanded; anything nested deeper is dropped without notice.
        /// </summary>
        private static void ColetarPolilinhasDoInsert(Insert insert, List<PolilinhaDxf> resultado,
            int profundidade)
        {
            // Profundidade limitada evita loop caso um block se referencie recursivamente
            // (o que é inválido no DXF, mas a proteção é barata).
            if (profundidade > 4) return;
            var block = insert.Block;
            ColetarPolilinhas(block.Entities, insert, resultado);
            foreach (var aninhado in block.Entities.OfType<Insert>())
            {
                var parcial = new List<PolilinhaDxf>();
                // The nested call has already applied the nested insert's own transform. This
                // insert's transform goes on top, so points compose from the innermost block to
                // the outermost.
                ColetarPolilinhasDoInsert(aninhado, parcial, profundidade + 1);
                foreach (var pl in parcial)
                    pl.Pontos = pl.Pontos.Select(p => Transformar(p.X, p.Y, insert)).ToList();
                resultado.AddRange(parcial);
            }
        }

        private static void ColetarPolilinhas(IEnumerable<EntityObject> entidades, Insert? insert,
            List<PolilinhaDxf> resultado)
        {
            foreach (var line in entidades.OfType<Line>())
            {
                var (r, g, b) = ResolverCor(line);
                var p1 = Transformar(line.StartPoint.X, line.StartPoint.Y, insert);
                var p2 = Transformar(line.EndPoint.X, line.EndPoint.Y, insert);
                resultado.Add(new PolilinhaDxf
                {
                    Pontos = new List<(double X, double Y)> { p1, p2 },
                    R = r,
                    G = g,
                    B = b
                });
            }
            foreach (var pl in entidades.OfType<Polyline2D>())
            {
                // Every polyline produced has at least two points; polylines with a single vertex
                // are skipped.
                if (pl.Vertexes.Count < 2) continue;
                var pontos = pl.Vertexes.Select(v => Transformar(v.Position.X, v.Position.Y, insert)).ToList();
                // IsClosed numa Polyline2D é a propriedade autoritativa: o último vértice
                // pode não ser exatamente igual ao primeiro, então fechamos explicitamente.
                if (pl.IsClosed) pontos.Add(pontos[0]);
                var (r, g, b) = ResolverCor(pl);
                resultado.Add(new PolilinhaDxf { Pontos = pontos, R = r, G = g, B = b });
            }
            foreach (var pl in entidades.OfType<Polyline3D>())
            {
                if (pl.Vertexes.Count < 2) continue;
                var (r, g, b) = ResolverCor(pl);
                resultado.Add(new PolilinhaDxf
                {
                    Pontos = pl.Vertexes.Select(v => Transformar(v.X, v.Y, insert)).ToList(),
                    R = r,
                    G = g,
                    B = b
                });
            }
        }

        /// <summary>
        /// Aplica a transformação do Insert (blocos normalmente não estão na posição
        /// final do DXF — só na origem do próprio block). Sem insert, ponto passa direto.
        /// </summary>
        private static (double X, double Y) Transformar(double x, double y, Insert? insert)
        {
            if (insert == null) return (x, y);
            double cx = insert.Block.Origin.X, cy = insert.Block.Origin.Y;
            // The steps run in this order: shift by the block origin, scale, rotate
            // counterclockwise by Rotation in degrees, then translate to Position. Example: origin
            // (0,0), scale (2,2), rotation 90 and position (100,50) map (1,0) to (100,52). Only X
            // and Y are used.
            double lx = (x - cx) * insert.Scale.X;
            double ly = (y - cy) * insert.Scale.Y;
            double rot = insert.Rotation * Math.PI / 180.0;
            double rx = lx * Math.Cos(rot) - ly * Math.Sin(rot);
            double ry = lx * Math.Sin(rot) + ly * Math.Cos(rot);
            return (rx + insert.Position.X, ry + insert.Position.Y);
        }

        /// <summary>
        /// Projeta cada vértice das polilinhas no eixo do alinhamento (quebra em
        /// progressivas), mesmo padrão do ProjetarPercurso.
        /// </summary>
        public static List<PolilinhaFaixa> ProjetarNaFaixa(List<PolilinhaDxf> polilinhas,
            List<VerticeAlinhamento> vertices)
        {
            var resultado = new List<PolilinhaFaixa>();
            // With fewer than two alignment vertices there is no axis, so the result is empty
            // rather than partial.
            if (vertices.Count < 2) return resultado;

            foreach (var pl in polilinhas)
            {
                // The projected list has the same point count and order as the source polyline,
                // one projected point per vertex.
                var pontos = new List<(double Prog, double Dist)>(pl.Pontos.Count);
                foreach (var p in pl.Pontos)
                {
                    var (prog, distEixo) = ProjetarPonto(p.X, p.Y, vertices);
                    pontos.Add((prog, distEixo));
                }
                resultado.Add(new PolilinhaFaixa { Pontos = pontos, R = pl.R, G = pl.G, B = pl.B });
            }
            return resultado;
        }

        /// <summary>
        /// Extrai entidades Text e MText do modelspace (e dos blocks, recursivamente) já
        /// transformadas para coordenada-mundo, no mesmo modelo de Texto de
        /// ProjetarTextosNaFaixa. Só pega o campo Value — tags de formatação inline do
        /// MText (cor, fonte) não são interpretadas.
        /// </summary>
        public static List<TextoDxf> CarregarTextos(string caminhoDxf)
        {
            var resultado = new List<TextoDxf>();
            var doc = DxfDocument.Load(caminhoDxf);
            ColetarTextos(doc.Entities.All, insert: null, resultado);
            foreach (var insert in doc.Entities.Inserts)
                ColetarTextosDoInsert(insert, resultado, 0);
            return resultado;
        }

        private static void ColetarTextosDoInsert(Insert insert, List<TextoDxf> resultado,
            int profundidade)
        {
            // This uses the same depth limit as the polyline expansion, levels 0 through 4.
            if (profundidade > 4) return;
            var block = insert.Block;
            ColetarTextos(block.Entities, insert, resultado);
            foreach (var aninhado in block.Entities.OfType<Insert>())
            {
                var parcial = new List<TextoDxf>();
                ColetarTextosDoInsert(aninhado, parcial, profundidade + 1);
                foreach (var t in parcial)
                {
                    // The objects in parcial were created by the nested call, so moving them in
                    // place does not change any other list.
                    var p = Transformar(t.X, t.Y, insert);
                    t.X = p.X;
                    t.Y = p.Y;
                }
                resultado.AddRange(parcial);
            }
        }

        private static void ColetarTextos(IEnumerable<EntityObject> entidades, Insert? insert,
            List<TextoDxf> resultado)
        {
            foreach (var t in entidades.OfType<Text>())
            {
                // Blank or whitespace-only texts are dropped.
                if (string.IsNullOrWhiteSpace(t.Value)) continue;
                var (r, g, b) = ResolverCor(t);
                // Only the insertion point is kept; the text's height and rotation are not read.
                var p = Transformar(t.Position.X, t.Position.Y, insert);
                resultado.Add(new TextoDxf { Texto = t.Value, X = p.X, Y = p.Y, R = r, G = g, B = b });
            }
            foreach (var t in entidades.OfType<MText>())
            {
                if (string.IsNullOrWhiteSpace(t.Value)) continue;
                var (r, g, b) = ResolverCor(t);
                var p = Transformar(t.Position.X, t.Position.Y, insert);
                resultado.Add(new TextoDxf { Texto = t.Value, X = p.X, Y = p.Y, R = r, G = g, B = b });
            }
        }

        /// <summary>
        /// Projeta cada texto na faixa do alinhamento, no mesmo padrão de
        /// ProjetarNaFaixa (polilinhas).
        /// </summary>
        public static List<TextoFaixa> ProjetarTextosNaFaixa(List<TextoDxf> textos,
            List<VerticeAlinhamento> vertices)
        {
            var resultado = new List<TextoFaixa>();
            if (vertices.Count < 2) return resultado;
            foreach (var t in textos)
            {
                var (prog, distEixo) = ProjetarPonto(t.X, t.Y, vertices);
                resultado.Add(new TextoFaixa { Texto = t.Texto, Progressiva = prog, DistEixo = distEixo, R = t.R, G = t.G, B = t.B });
            }
            return resultado;
        }

        /// <summary>
        /// Resolve a cor visual de uma entidade DXF: AciColor explícito na própria entidade
        /// tem prioridade; se ByLayer, herda a cor da LayerObject correspondente.
        /// </summary>
        private static (byte R, byte G, byte B) ResolverCor(EntityObject ent)
        {
            // A ByLayer entity with no layer keeps its own color value.
            var cor = (ent.Color.IsByLayer && ent.Layer != null) ? ent.Layer.Color : ent.Color;
            return (cor.R, cor.G, cor.B);
        }

        /// <summary>
        /// Projeção padrão: menor distância até qualquer segmento do eixo, com a mesma
        /// convenção de sinal de ProjetarPercurso no MainWindow (distEixo negativa = lado
        /// esquerdo do eixo de locação).
        /// </summary>
        private static (double Prog, double DistEixo) ProjetarPonto(double x, double y,
            List<VerticeAlinhamento> vertices)
        {
            double melhorDist = double.MaxValue;
            double melhorProg = 0, melhorSinal = 0;

            for (int j = 0; j < vertices.Count - 1; j++)
            {
                var va = vertices[j];
                var vb = vertices[j + 1];
                double dx = vb.X - va.X, dy = vb.Y - va.Y;
                double comprimento = Math.Sqrt(dx * dx + dy * dy);
                // A zero-length segment would divide by zero in the unit vector below.
                if (comprimento < 1e-6) continue;
                double ux = dx / comprimento, uy = dy / comprimento;
                double rx = x - va.X, ry = y - va.Y;
                // t is the distance along the segment from va to the foot of the perpendicular,
                // clamped to [0, comprimento], so a point before or past the segment measures to
                // its nearest end.
                double t = Math.Clamp(rx * ux + ry * uy, 0, comprimento);
                double distX = rx - t * ux, distY = ry - t * uy;
                double d = Math.Sqrt(distX * distX + distY * distY);
                // The strict comparison keeps the earlier segment on a tie, such as a point
                // equally distant from two segments that meet at a vertex.
                if (d < melhorDist)
                {
                    melhorDist = d;
                    melhorProg = va.Progressiva + t;
                    // This is the perpendicular part of the offset: positive to the right of the
                    // va→vb direction, negative to the left. Example: segment (0,0)→(10,0) and
                    // point (3,2) give t = 3, d = 2 and sign -2, so the point is left of the axis.
                    // When t is clamped, this value can be smaller than d.
                    melhorSinal = distX * uy - distY * ux;
                }
            }
            // If every segment is shorter than 1e-6, none is tested and the point comes back as
            // (0, 0).
            return (melhorProg, melhorSinal);
        }
    }
}
