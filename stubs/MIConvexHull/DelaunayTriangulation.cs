// Stand-in do MIConvexHull (não servido pelo registro de pacotes): a triangulação de Delaunay 2D
// que o Triangulador chama, calculada de fato pelo DelaunayTriangulationBuilder do
// NetTopologySuite; cada triângulo volta aos vértices de quem chama.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public abstract class TriangulationCell<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>
    {
        public TVertex[] Vertices { get; set; }
    }

    public class DefaultTriangulationCell<TVertex> : TriangulationCell<TVertex, DefaultTriangulationCell<TVertex>>
        where TVertex : IVertex
    {
    }

    public class DelaunayTriangulation<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>, new()
    {
        public IEnumerable<TCell> Cells { get; private set; }

        public static DelaunayTriangulation<TVertex, TCell> Create(IList<TVertex> data, double PlaneDistanceTolerance)
        {
            // Pontos repetidos em planta: fica o primeiro, como o NTS mantém um só sítio
            var porXY = new Dictionary<(double, double), TVertex>();
            foreach (var v in data)
                porXY.TryAdd((v.Position[0], v.Position[1]), v);

            var builder = new DelaunayTriangulationBuilder { Tolerance = PlaneDistanceTolerance };
            builder.SetSites(porXY.Keys.Select(k => new Coordinate(k.Item1, k.Item2)).ToArray());
            var triangulos = builder.GetTriangles(new GeometryFactory());

            var celulas = new List<TCell>();
            for (int i = 0; i < triangulos.NumGeometries; i++)
            {
                var c = triangulos.GetGeometryN(i).Coordinates;
                celulas.Add(new TCell { Vertices = c.Take(3).Select(p => porXY[(p.X, p.Y)]).ToArray() });
            }
            return new DelaunayTriangulation<TVertex, TCell> { Cells = celulas };
        }
    }
}
