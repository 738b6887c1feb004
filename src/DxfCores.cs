/*
 * Holds data for DXF export. RompimentoDxfInfo bundles a rupture result with the obstacle's
 * station, elevation, safety distance and cable weight. DxfCores holds one WPF colour per drawing
 * layer.
 */
namespace JalsaFen;

public record RompimentoDxfInfo(
    ResultadoRompimento Resultado,
    double ProgressivaOBST,
    double CotaOBST,
    double DistSeg,
    double PesoCabo);

/// <summary>
/// Cores das camadas do DXF exportado.
/// </summary>
public sealed class DxfCores
{
    public System.Windows.Media.Color Terreno { get; init; } = System.Windows.Media.Color.FromRgb(0, 224, 64);
    public System.Windows.Media.Color LatEsq { get; init; } = System.Windows.Media.Colors.Red;
    public System.Windows.Media.Color LatDir { get; init; } = System.Windows.Media.Colors.Yellow;
    public System.Windows.Media.Color Estrutura { get; init; } = System.Windows.Media.Colors.White;
    public System.Windows.Media.Color Condutor { get; init; } = System.Windows.Media.Colors.Cyan;
    /// <summary>
    /// The general conductor and all three phases default to cyan, so they look alike unless a
    /// caller sets them. Like the other properties here, they are init-only and fixed once the
    /// object is built.
    /// </summary>
    public System.Windows.Media.Color Fase1 { get; init; } = System.Windows.Media.Colors.Cyan;
    public System.Windows.Media.Color Fase2 { get; init; } = System.Windows.Media.Colors.Cyan;
    public System.Windows.Media.Color Fase3 { get; init; } = System.Windows.Media.Colors.Cyan;
    public System.Windows.Media.Color Pararraios1 { get; init; } = System.Windows.Media.Colors.Magenta;
    public System.Windows.Media.Color Pararraios2 { get; init; } = System.Windows.Media.Colors.Yellow;
    public System.Windows.Media.Color Solo { get; init; } = System.Windows.Media.Colors.Red;
    public System.Windows.Media.Color Mata { get; init; } = System.Windows.Media.Colors.Green;
    /// <summary>
    /// Starts as an empty list rather than null, so without an initializer it can be iterated at
    /// once.
    /// </summary>
    public List<CorObstaculo> TabelaObstaculos { get; init; } = new List<CorObstaculo>();
}
