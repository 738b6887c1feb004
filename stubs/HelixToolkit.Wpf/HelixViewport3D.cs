// Stand-in for HelixToolkit.Wpf's HelixViewport3D, CameraController and Viewport3DHelper.
// Plain: it hosts a real Viewport3D, but sets no camera, moves no camera and projects nothing.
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
    public bool ShowCoordinateSystem { get; set; }
    public bool ZoomExtentsWhenLoaded { get; set; }

    // No mesh is drawn, so there is nothing to frame.
    public void ZoomExtents(double animationTime = 0) { }
}

public class CameraController
{
    public Point3D FixedRotationPoint { get; set; }
    public bool FixedRotationPointEnabled { get; set; }
}

public static class Viewport3DHelper
{
    // Nothing is drawn, so no 3D point has a place on the screen.
    public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point) => new(double.NaN, double.NaN);
}
