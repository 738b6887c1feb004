// Stand-in do HelixToolkit.Wpf: HelixViewport3D, CameraController e Viewport3DHelper.
// Simples: hospeda um Viewport3D real, mas não define nem move câmera e não projeta nada.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf;

public class HelixViewport3D : ContentControl
{
    public HelixViewport3D() => Content = Viewport;

    public Viewport3D Viewport { get; } = new();
    public Visual3DCollection Children => Viewport.Children;
    public CameraController CameraController { get; } = new();
    /// <summary>
    /// Only stored in this stub; in HelixToolkit, true shows a coordinate system view.
    /// </summary>
    public bool ShowCoordinateSystem { get; set; }
    public bool ZoomExtentsWhenLoaded { get; set; }

    // Nenhuma malha é desenhada, então não há o que enquadrar.
    public void ZoomExtents(double animationTime = 0) { }
}

public class CameraController
{
    public Point3D FixedRotationPoint { get; set; }
    public bool FixedRotationPointEnabled { get; set; }
}

public static class Viewport3DHelper
{
    // Nada é desenhado, então nenhum ponto 3D tem lugar na tela.
    public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point) => new(double.NaN, double.NaN);
}
