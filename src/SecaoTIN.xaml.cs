/*
 * A window that works in three steps that must run in order: load XYZ points from a file,
 * triangulate them, then interpolate Z for up to ten typed "x,y" lines. The fields pontos and
 * triangulos carry results between the click handlers, and each step refuses to run until the
 * previous one has produced data.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace JalsaFen;

/// <summary>
/// Interação com a janelasctin.xaml
/// </summary>
public partial class SecaoTIN : Window
{
    /// <summary>
    /// Null until a file loads. A later load replaces the points but leaves triangulos as it was
    /// until the triangulation is generated again.
    /// </summary>
    List<TerrenoPonto> pontos;
    List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> triangulos;

    public SecaoTIN()
    {
        InitializeComponent();
    }

    private void CarregarArquivo_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog();
        if (dlg.ShowDialog() == true)
        {
            try
            {
                pontos = Triangulador.CarregarArquivoXYZ(dlg.FileName);
                MessageBox.Show($"Pontos carregados: {pontos.Count}");
            }
            catch (DemoLimiteException ex)
            {
                MessageBox.Show(ex.Message, "Versão de Demonstração", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }

    private void GerarTriangulacao_Click(object sender, RoutedEventArgs e)
    {
        // Three points are the minimum that can form a triangle.
        if (pontos == null || pontos.Count < 3)
        {
            MessageBox.Show("Carregue pelo menos 3 pontos.");
            return;
        }
        triangulos = Triangulador.GerarTriangulos(pontos);
        MessageBox.Show($"Triângulos gerados: {triangulos.Count}");
    }

    private void InterpolarZ_Click(object sender, RoutedEventArgs e)
    {
        if (triangulos == null || triangulos.Count == 0)
        {
            MessageBox.Show("Gere a triangulação primeiro.");
            return;
        }

        var linhas = CoordInput.Text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        int limite = System.Math.Min(linhas.Length, 10);
        SaidaText.Text = "";

        for (int i = 0; i < limite; i++)
        {
            // Each line must split into exactly two parts on ','. With the invariant culture, a
            // comma cannot be a decimal separator, so "1,5,2" is reported as invalid.
            var partes = linhas[i].Trim().Split(',');
            if (partes.Length != 2 || !double.TryParse(partes[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) ||
                !double.TryParse(partes[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
            {
                SaidaText.Text += $"Linha {i + 1}: formato inválido\n";
                continue;
            }

            double z = InterpoladorTIN.InterpolarZ(x, y, triangulos);
            // NaN from the interpolator means the point lies in no triangle, and it is reported
            // that way.
            if (double.IsNaN(z))
            {
                SaidaText.Text += $"Linha {i + 1}: ponto fora da malha\n";
                z = 0;
            }
            else
            {
                // A successful result shows only the Z value, without its line number.
                SaidaText.Text += $"{z:F3}\n";
            }
        }
    }
}
