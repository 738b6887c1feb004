// Stand-in do Mapsui.Projections.SphericalMercator: Web Mercator esférico (EPSG:3857), calculado de fato.
namespace Mapsui.Projections;

public static class SphericalMercator
{
    private const double Radius = 6378137;

    public static (double x, double y) FromLonLat(double lon, double lat) =>
        (Radius * lon * Math.PI / 180, Radius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)));

    public static (double lon, double lat) ToLonLat(double x, double y) =>
        (x / Radius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(y / Radius)) - Math.PI / 2) * 180 / Math.PI);
}
