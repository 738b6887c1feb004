// Stand-in dos métodos de extensão do Mapsui (Mapsui.Extensions, Mapsui.Nts.Extensions).
using NetTopologySuite.Geometries;

namespace Mapsui.Extensions
{
    public static class ViewportExtensions
    {
        // O y da tela cresce para baixo e o do mundo para cima; o mapa não é girado.
        public static MPoint ScreenToWorld(this Viewport viewport, double x, double y) => new(
            viewport.CenterX + (x - viewport.Width / 2) * viewport.Resolution,
            viewport.CenterY - (y - viewport.Height / 2) * viewport.Resolution);
    }
}

namespace Mapsui.Nts.Extensions
{
    public static class CoordinateExtensions
    {
        public static MPoint ToMPoint(this Coordinate coordinate) => new(coordinate.X, coordinate.Y);
        public static Coordinate ToCoordinate(this MPoint point) => new(point.X, point.Y);
    }
}
