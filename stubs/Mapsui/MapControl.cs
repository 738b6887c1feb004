// Stand-in for Mapsui.UI.Wpf.MapControl. Plain: draws no map; it only tells the map's navigator
// its size. The transparent background lets it take mouse clicks.
using System.Windows.Controls;
using System.Windows.Media;

namespace Mapsui.UI.Wpf;

public class MapControl : Border
{
    private Map? _map;

    public MapControl()
    {
        Background = Brushes.Transparent;
        SizeChanged += (_, e) => _map?.Navigator.SetSize(e.NewSize.Width, e.NewSize.Height);
    }

    public Map? Map
    {
        get => _map;
        set
        {
            _map = value;
            _map?.Navigator.SetSize(ActualWidth, ActualHeight);
        }
    }
}
