// Stand-in do Mapsui: Map, Navigator, Viewport, MPoint e MRect.
// Simples: o navegador só guarda a janela de visão (centro, resolução, tamanho) que ZoomToBox define;
// nada é desenhado. MPoint e MRect guardam as coordenadas como recebidas.
using Mapsui.Layers;

namespace Mapsui;

public record MPoint(double X, double Y);

public record MRect(double MinX, double MinY, double MaxX, double MaxY);

public enum MBoxFit { Fit }

public record Viewport(double CenterX, double CenterY, double Resolution, double Width, double Height);

public class Map
{
    public LayerCollection Layers { get; } = new();
    public Navigator Navigator { get; } = new();
}

public class Navigator
{
    public Viewport Viewport { get; private set; } = new(0, 0, 0, 0, 0);

    public event EventHandler? ViewportChanged;

    // Fit: a caixa inteira cabe na janela de visão.
    public void ZoomToBox(MRect box, MBoxFit boxFit, long duration = -1, object? easing = null) =>
        SetViewport(Viewport with
        {
            CenterX = (box.MinX + box.MaxX) / 2,
            CenterY = (box.MinY + box.MaxY) / 2,
            Resolution = Math.Max((box.MaxX - box.MinX) / Viewport.Width, (box.MaxY - box.MinY) / Viewport.Height)
        });

    internal void SetSize(double width, double height) => SetViewport(Viewport with { Width = width, Height = height });

    private void SetViewport(Viewport viewport)
    {
        Viewport = viewport;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }
}
