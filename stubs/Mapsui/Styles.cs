// Stand-in do Mapsui.Styles: os estilos só guardam os valores definidos.
namespace Mapsui.Styles;

public interface IStyle { }

public readonly record struct Color(int R, int G, int B, int A)
{
    public static Color White { get; } = new(255, 255, 255, 255);
}

public class Pen(Color color, double width = 1)
{
    public Color Color { get; } = color;
    public double Width { get; } = width;
}

public class Brush(Color color)
{
    public Color Color { get; } = color;
}

public class VectorStyle : IStyle
{
    public Pen? Line { get; set; }
    public Pen? Outline { get; set; }
    public Brush? Fill { get; set; }
}

public class SymbolStyle : VectorStyle
{
    public double SymbolScale { get; set; }
}
