// Stand-in das camadas e feições do Mapsui (Mapsui.Layers, Mapsui.Nts, Mapsui.Tiling).
// Simples: as camadas guardam as feições mas não desenham; a camada OpenStreetMap não baixa tiles.
using System.Collections.ObjectModel;
using Mapsui.Layers;
using Mapsui.Styles;
using NetTopologySuite.Geometries;

namespace Mapsui.Layers
{
    public interface ILayer { }

    public class LayerCollection : Collection<ILayer>
    {
        /// <summary>
        /// The group is discarded and the layer is simply appended, whereas Mapsui keeps layers
        /// grouped by this number.
        /// </summary>
        public void Add(ILayer layer, int group) => Add(layer);
    }

    public abstract class BaseFeature
    {
        public ICollection<IStyle> Styles { get; } = new List<IStyle>();
    }

    public class PointFeature(MPoint point) : BaseFeature
    {
        public MPoint Point { get; } = point;
    }

    public class WritableLayer : ILayer
    {
        private readonly List<BaseFeature> _features = new();

        public string? Name { get; set; }
        public void Add(BaseFeature feature) => _features.Add(feature);
        public void Clear() => _features.Clear();
        public void DataHasChanged() { }
    }
}

namespace Mapsui.Nts
{
    public class GeometryFeature(Geometry geometry) : BaseFeature
    {
        public Geometry Geometry { get; } = geometry;
    }
}

namespace Mapsui.Tiling
{
    public class TileLayer : ILayer { }

    public static class OpenStreetMap
    {
        public static TileLayer CreateTileLayer() => new();
    }
}
