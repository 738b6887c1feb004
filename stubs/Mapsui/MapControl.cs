// Stand-in do Mapsui.UI.Wpf.MapControl. Simples: não desenha mapa; só informa seu tamanho ao
// navegador do mapa. O fundo transparente permite receber os cliques do mouse.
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
