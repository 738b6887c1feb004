using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalsaFen;

/// <summary>Partial class de MainWindow — auxiliares de desenho do perfil e do rompimento.</summary>
public partial class MainWindow
{
    /// <summary>Texto do rompimento no rompimentoCanvas.</summary>
    private void DrawLabel(string texto, double x, double y, Brush cor) => AdicionarTextoRompimento(texto, x, y, cor);

    /// <summary>
    /// Triângulo (vértice para baixo) marcando a altura <paramref name="y"/> no rompimentoCanvas,
    /// na abscissa da linha vertical do obstáculo, a última desenhada antes dele;
    /// tracejado na altura de segurança, como no DXF (DxfExportService.ExportarRompimento).
    /// </summary>
    private void DrawTriangle(double y, Brush cor, bool tracejado)
    {
        // At least one Line must already be on the canvas, because Last() throws on an empty
        // sequence.
        double x = rompimentoCanvas.Children.OfType<Line>().Last().X1;
        // Dividing by the zoom keeps the marker the same size on screen. For example, at zoom 2, r
        // is 2 canvas units, and it still looks 4 units wide on screen.
        double r = 4.0 / _zoomFator;
        rompimentoCanvas.Children.Add(new Polygon
        {
            Points = new PointCollection { new Point(x - r, y - 2 * r), new Point(x + r, y - 2 * r), new Point(x, y) },
            Stroke = cor,
            StrokeThickness = 0.8 / _zoomFator,
            StrokeDashArray = tracejado ? new DoubleCollection { 2, 1 } : null
        });
    }
}
