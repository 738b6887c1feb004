// Stand-in do netDxf: as entidades que o JalsaFen desenha e lê, só com os membros que ele usa.
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Lineweight Lineweight { get; set; } = Lineweight.ByLayer;
    }

    public class Line : EntityObject
    {
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
        public Line(Vector3 startPoint, Vector3 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
    }

    public class Point : EntityObject
    {
        internal Vector3 Position { get; set; }
        public Point(Vector3 position) { Position = position; }
    }

    public class Circle : EntityObject
    {
        public Vector3 Center { get; set; }
        public double Radius { get; set; }
        public Circle(Vector2 center, double radius) { Center = new Vector3(center.X, center.Y, 0); Radius = radius; }
    }

    /// <summary>Arco (ARC), anti-horário do ângulo inicial ao final, em graus; só vem da leitura de arquivos.</summary>
    internal class Arc : EntityObject
    {
        public Vector3 Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    public class Polyline2DVertex
    {
        public Vector2 Position { get; set; }
        /// <summary>Curvatura do segmento até o vértice seguinte (grupo 42): tan(¼ do ângulo do arco), 0 = reto.</summary>
        internal double Bulge { get; set; }
        public Polyline2DVertex(double x, double y) : this(new Vector2(x, y)) { }
        public Polyline2DVertex(Vector2 position) { Position = position; }
    }

    /// <summary>Polilinha leve (LWPOLYLINE).</summary>
    public class Polyline2D : EntityObject
    {
        public List<Polyline2DVertex> Vertexes { get; } = new();
        public bool IsClosed { get; set; }
        public Polyline2D() { }
        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes) { Vertexes.AddRange(vertexes); }
    }

    /// <summary>Polilinha 3D (POLYLINE com VERTEX e SEQEND).</summary>
    public class Polyline3D : EntityObject
    {
        public List<Vector3> Vertexes { get; } = new();
        public Polyline3D(IEnumerable<Vector3> vertexes) { Vertexes.AddRange(vertexes); }
    }

    /// <summary>Alinhamento do TEXT: valor = horizontal (grupo 72) + 4 × vertical (grupo 73).</summary>
    public enum TextAlignment { BaselineLeft = 0, BottomLeft = 4, BottomCenter = 5, BottomRight = 6, MiddleCenter = 9, TopLeft = 12 }

    public class Text : EntityObject
    {
        public string Value { get; set; }
        /// <summary>Ponto de inserção, que é o ponto de alinhamento quando este não é BaselineLeft.</summary>
        public Vector3 Position { get; set; }
        internal double Height { get; set; }
        public double Rotation { get; set; }
        public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;
        public TextStyle Style { get; set; } = TextStyle.Default;

        public Text(string text, Vector2 position, double height) : this(text, new Vector3(position.X, position.Y, 0), height) { }
        public Text(string text, Vector3 position, double height) { Value = text; Position = position; Height = height; }
    }

    /// <summary>Texto de vários parágrafos; só vem da leitura de arquivos.</summary>
    public class MText : EntityObject
    {
        public string Value { get; internal set; }
        public Vector3 Position { get; internal set; }
        internal double Altura { get; set; }
        internal int Anexo { get; set; } = 1;
        internal TextStyle Estilo { get; set; } = TextStyle.Default;
        internal MText() { }
    }

    public class Block
    {
        internal string Name { get; }
        public Vector3 Origin { get; internal set; }
        public List<EntityObject> Entities { get; } = new();
        internal Block(string name) { Name = name; }
    }

    /// <summary>Referência a bloco; só vem da leitura de arquivos.</summary>
    public class Insert : EntityObject
    {
        public Block Block { get; internal set; }
        public Vector3 Position { get; internal set; }
        public Vector3 Scale { get; internal set; } = new Vector3(1, 1, 1);
        public double Rotation { get; internal set; }
        internal Insert() { }
    }

    /// <summary>Só nomeado por um alias de using em SecoesControl; nenhum código o usa.</summary>
    public sealed class AttributeConstant { }

    public sealed class HatchPattern
    {
        internal string Name { get; }
        private HatchPattern(string name) { Name = name; }
        public static HatchPattern Solid => new("SOLID");
    }

    public class HatchBoundaryPath
    {
        public abstract class Edge { }

        public class Arc : Edge
        {
            public Vector2 Center { get; set; }
            public double Radius { get; set; }
            public double StartAngle { get; set; }
            public double EndAngle { get; set; }
            public bool IsCounterclockwise { get; set; }
        }

        internal List<Edge> Edges { get; } = new();
        public HatchBoundaryPath(IEnumerable<Edge> edges) { Edges.AddRange(edges); }
    }

    public class Hatch : EntityObject
    {
        internal HatchPattern Pattern { get; }
        internal List<HatchBoundaryPath> BoundaryPaths { get; } = new();
        internal bool Associative { get; }

        public Hatch(HatchPattern pattern, IEnumerable<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            BoundaryPaths.AddRange(paths);
            Associative = associative;
        }
    }
}
