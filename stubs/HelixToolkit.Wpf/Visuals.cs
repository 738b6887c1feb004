// Stand-in do HelixToolkit.Wpf: visuais, luzes e materiais.
// Simples: cada visual guarda as propriedades definidas, mas não monta malha nem desenha.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

/// <summary>
/// Adds no lights in this stub, unlike HelixToolkit, which adds a set of default lights.
/// </summary>
public class DefaultLights : ModelVisual3D { }

public class LinesVisual3D : ModelVisual3D
{
    public Point3DCollection? Points { get; set; }
    public double Thickness { get; set; }
    public Color Color { get; set; }
}

public class SphereVisual3D : ModelVisual3D
{
    public Point3D Center { get; set; }
    public double Radius { get; set; }
    public Material? Material { get; set; }
}

public class TubeVisual3D : ModelVisual3D
{
    public Point3DCollection? Path { get; set; }
    public double Diameter { get; set; }
    public int ThetaDiv { get; set; }
    public Brush? Fill { get; set; }
}

public class ArrowVisual3D : ModelVisual3D
{
    public Point3D Point1 { get; set; }
    public Point3D Point2 { get; set; }
    public double Diameter { get; set; }
    public int ThetaDiv { get; set; }
    public Brush? Fill { get; set; }
}

public class GridLinesVisual3D : ModelVisual3D
{
    public double Width { get; set; }
    public double Length { get; set; }
    public double MinorDistance { get; set; }
    public double MajorDistance { get; set; }
    public double Thickness { get; set; }
    public Brush? Fill { get; set; }
}

public class BillboardTextVisual3D : ModelVisual3D
{
    public string? Text { get; set; }
    public Point3D Position { get; set; }
    public Brush? Foreground { get; set; }
    public double FontSize { get; set; }
    public FontWeight FontWeight { get; set; }
}

public static class MaterialHelper
{
    public static Material CreateMaterial(Color color) => new DiffuseMaterial(new SolidColorBrush(color));
}

// Só o nome é usado (por um alias de using), por isso não tem membros.
public static class Materials { }
