/*
 * Drawing helpers for the main window: grid brushes, adding shapes to the structure canvas,
 * matching a located tramo against the current one, and drawing short marker lines and small
 * labels on the rompimento canvas, with lines positioned by the horizontal scale and thinned by
 * the zoom factor.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using SysPath = System.IO.Path;
using System.Text.Json;
using MaterialDesignThemes.Wpf;

namespace JalsaFen
{
    public partial class MainWindow : Window
    {
        // ─── Pincéis da grade ──────────────────────────────────────────────────────
        private static readonly Brush BrushGrade = new SolidColorBrush(Color.FromArgb(40, 78, 122, 170));
        /// <summary>
        /// Alpha 70 of 255, more opaque than BrushGrade's 40.
        /// </summary>
        private static readonly Brush BrushGradeEi = new SolidColorBrush(Color.FromArgb(70, 205, 188, 44));

        // ─── Auxiliares de desenho ─────────────────────────────────────────────────
        private void AdicionarEstrutura(UIElement el)
        {
            estruturasCanvas.Children.Add(el);
        }

        private bool EhTramoAtual(TramoLocado t)
        {
            // C# string equality is ordinal and case-sensitive.
            return t.NomeTramo == _tramoAtual;
        }

        // Traço horizontal curto (±3 m) centrado na progressiva do obstáculo.
        private void DesenharLinhaRompimento(double y, Brush b, double progressivaObst, bool dashed = false)
        {
            // Example: progressivaObst 100 and _escalaH 2 give X from 194 to 206.
            var linha = new Line
            {
                X1 = (progressivaObst - 3.0) * _escalaH,
                Y1 = y,
                X2 = (progressivaObst + 3.0) * _escalaH,
                Y2 = y,
                Stroke = b,
                StrokeThickness = 0.8 / _zoomFator
            };
            if (dashed)
                linha.StrokeDashArray = new DoubleCollection { 4.0, 2.0 };
            rompimentoCanvas.Children.Add(linha);
        }

        private void AdicionarTextoRompimento(string txt, double x, double y, Brush b)
        {
            var texto = new TextBlock { Text = txt, Foreground = b, FontSize = 7.0 };
            // The position is used as given, so callers must pass an already scaled x.
            Canvas.SetLeft(texto, x);
            Canvas.SetTop(texto, y);
            rompimentoCanvas.Children.Add(texto);
        }
    }
}
