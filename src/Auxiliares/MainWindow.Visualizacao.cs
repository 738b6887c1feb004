using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalsaFen;

/// <summary>
/// Partial class de MainWindow — controles de visualização (Zoom In,
/// Zoom Out, Zoom Fit), troca de abas de desenho, ferramenta Pan e
/// desenho dos marcadores e resultados de medição no perfil.
/// </summary>
public partial class MainWindow
{
    // ── Zoom In / Out ────────────────────────────────────────────────────

    private void btnZoomIn_Click(object sender, RoutedEventArgs e)
    {
        // Aplica zoom em torno do centro do Canvas (idêntico ao scroll do mouse).
        AplicarZoom(ZoomStep,
            cadBorder.ActualWidth  / 2,
            cadBorder.ActualHeight / 2);
    }
    private void btnZoomOut_Click(object sender, RoutedEventArgs e)
    {
        // Factor below 1 zooms out around the viewport center.
        AplicarZoom(1.0 / 1.15,
            cadBorder.ActualWidth  / 2,
            cadBorder.ActualHeight / 2);
    }

    // ── Troca de aba: zoom automático na planta ou no plano 3D ───────────

    private void tabDesenho_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (tabDesenho.SelectedItem is not TabItem aba)
            return;

        // Matched by the exact header text, so renaming the tab header in the layout silently
        // disables this auto-zoom.
        if (aba.Header?.ToString() == "PLANTA BAIXA DO TRAÇADO")
        {
            // Encaixa o alinhamento depois que a aba recém-ativada tiver sido desenhada.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(plantaControl.ZoomParaAlinhamento));
            return;
        }

        if (aba.Header?.ToString() == "PLANO 3D")
        {
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(plano3DControl.ZoomExtentsAtual));
        }
    }

    // ── Zoom Fit ─────────────────────────────────────────────────────────

    private void btnZoomFit_Click(object sender, RoutedEventArgs e)
    {
        // Min/Max below need a non-empty point list; fewer than two points fall back to the base
        // scale.
        if (_perfilAtual != null && _perfilAtual.Pontos.Count >= 2)
        {
            // Encaixa o perfil longitudinal, garantindo que terreno e estruturas
            // caibam VERTICALMENTE no viewport junto com a extensão.
            EncaixarPerfil();
            return;
        }

        // Reseta zoom para a escala base
        _zoomFator   = 1.0;
        _panOffsetX  = 40;
        _panOffsetY  = 40;
        AplicarTransform();
        AtualizarStatusZoom();
    }

    /// <summary>
    /// Encaixa o perfil longitudinal no viewport, considerando o topo das
    /// estruturas locadas e a maior progressiva entre elas, com margem de 24 px.
    /// </summary>
    private void EncaixarPerfil()
    {
        var pontos = _perfilAtual!.Pontos;
        double cotaMin = pontos.Min(p => p.Cota);
        double cotaMax = pontos.Max(p => p.Cota);
        double progMax = _perfilAtual.ExtensaoTotal;

        foreach (var tramo in _tramosLocados)
        {
            foreach (var estrutura in tramo.Estruturas)
            {
                // Top of a structure is terrain plus useful height, both phase spacings and the
                // higher of the two PR offsets above F3. For example, 100 + 20 + 3 + 3 + max(2,
                // 1.5) = 128 m.
                double topo = estrutura.CotaTerreno + estrutura.AlturaUtil + estrutura.DistF1F2 + estrutura.DistF2F3
                    + Math.Max(estrutura.OffsetPR1DoCaboF3, estrutura.OffsetPR2DoCaboF3);
                if (topo > cotaMax)
                    cotaMax = topo;
                if (estrutura.Progressiva > progMax)
                    progMax = estrutura.Progressiva;
            }
        }

        double xMin = 0;
        double xMax = progMax * _escalaH;
        // Canvas Y grows downward, so higher cotas get smaller Y; the vertical span uses both
        // scales, matching how points are drawn.
        double yMin = BaseYCanvas - (cotaMax - cotaMin) * _escalaH * _escalaV;
        double yMax = BaseYCanvas;
        double largura = xMax - xMin;
        double altura  = yMax - yMin;
        // A flat or zero-length profile would divide by zero or give an unbounded zoom, so the
        // view is left unchanged.
        if (largura < 1 || altura < 1)
            return;

        // 48 px is the 24 px margin on each side.
        double larguraUtil = cadBorder.ActualWidth  - 48;
        double alturaUtil  = cadBorder.ActualHeight - 48;
        double zoom = Math.Min(larguraUtil / largura, alturaUtil / altura);
        // After clamping, the profile may no longer fit or may fill less than the viewport; the
        // centering below still applies.
        zoom = Math.Max(ZoomMin, Math.Min(ZoomMax, zoom));

        _zoomFator  = zoom;
        // Centers the scaled extent inside the margins. For example, usable width 952, width 500
        // and zoom 1.5 give 24 + (952 − 750) / 2 = 125.
        _panOffsetX = 24 + (larguraUtil - largura * zoom) / 2 - xMin * zoom;
        _panOffsetY = 24 + (alturaUtil  - altura  * zoom) / 2 - yMin * zoom;
        AplicarTransform();
        AtualizarStatusZoom();
    }

    // ══════════════════════════════════════════════════════════════════════
    // FERRAMENTAS DE VISUALIZAÇÃO — PAN E ZOOM
    // ══════════════════════════════════════════════════════════════════════

    private void btnToolPan_Click(object sender, RoutedEventArgs e)
    {
        _toolAtual = CadTool.Pan;
        cadBorder.Cursor = Cursors.SizeAll;
        AtualizarBotoesToolbar();
    }

    // ══════════════════════════════════════════════════════════════════════
    // HELPERS DE FERRAMENTAS
    // ══════════════════════════════════════════════════════════════════════

    private void AtualizarBotoesToolbar()
    {
        var corAtiva   = new SolidColorBrush(Color.FromRgb(205, 188, 44));
        var corInativa = new SolidColorBrush(Color.FromRgb(74, 122, 170));
        btnToolPan.Foreground = _toolAtual == CadTool.Pan ? corAtiva : corInativa;
    }
    // ══════════════════════════════════════════════════════════════════════
    // MARCADORES VISUAIS DE MEDIÇÃO (desenhados diretamente no snapCanvas)
    // ══════════════════════════════════════════════════════════════════════

    // Desenha marcador circular amarelo na posição (prog, cota)
    private void DesenharMarcadorMedicao(double progressiva, double cota)
    {
        double centroX = progressiva * _escalaH;
        // Uses the _cotaMin field, which must match the one used to draw the profile, or the
        // marker drifts vertically.
        double centroY = BaseYCanvas - (cota - _cotaMin) * _escalaH * _escalaV;
        // Sizes are divided by the zoom so the marker keeps about 5 px on screen at any zoom.
        double marcRadius = 5 / _zoomFator;

        var marc = new Ellipse
        {
            Width         = marcRadius * 2,
            Height        = marcRadius * 2,
            Stroke        = Brushes.Yellow,
            StrokeThickness = 1.5 / _zoomFator,
            Fill          = Brushes.Transparent
        };
        Canvas.SetLeft(marc, centroX - marcRadius);
        Canvas.SetTop (marc, centroY - marcRadius);
        snapCanvas.Children.Add(marc);
    }

    // Desenha régua/linha de resultado entre dois pontos medidos.
    private void DesenharResultadoMedicao(
        (double prog, double cota) p1,
        (double prog, double cota) p2,
        bool vertical)
    {
        double toY = _escalaH * _escalaV;

        double startX = p1.prog * _escalaH;
        double startY = BaseYCanvas - (p1.cota - _cotaMin) * toY;
        double endX   = p2.prog * _escalaH;
        double endY   = BaseYCanvas - (p2.cota - _cotaMin) * toY;

        // Marcador amarelo
        DesenharMarcadorMedicao(p2.prog, p2.cota);

        double distancia;
        Line   linha;
        double lblX, lblY;

        if (vertical)
        {
            // Distância vertical = diferença de cota
            distancia = Math.Abs(p2.cota - p1.cota);

            // Traceja entre os pontos na mesma prog (força vertical)
            linha = new Line
            {
                X1 = startX, Y1 = startY,
                X2 = startX, Y2 = endY
            };

            // Label à direita do meio da reta
            lblX = startX + 8 / _zoomFator;
            lblY = (startY + endY) / 2;
        }
        else
        {
            // Distância horizontal = diferença de prog
            distancia = Math.Abs(p2.prog - p1.prog);

            // Traceja horizontal na cota do 1º ponto (força horizontal)
            linha = new Line
            {
                X1 = startX, Y1 = startY,
                X2 = endX,   Y2 = startY
            };

            // Label acima do centro da reta
            lblX = (startX + endX) / 2;
            lblY = startY - 16 / _zoomFator;
        }

        linha.Stroke = Brushes.Yellow;
        linha.StrokeThickness = 1.5 / _zoomFator;
        // Dashes are also divided by the zoom so the pattern keeps the same screen spacing.
        linha.StrokeDashArray = new DoubleCollection { 4 / _zoomFator, 3 / _zoomFator };
        snapCanvas.Children.Add(linha);

        // Texto da distância
        var txt = new TextBlock
        {
            Text       = $"{distancia:F2} m",
            Foreground = Brushes.Yellow,
            FontSize   = 11 / _zoomFator,
            FontWeight = FontWeights.Bold
        };
        Canvas.SetLeft(txt, lblX);
        Canvas.SetTop(txt,  lblY);
        snapCanvas.Children.Add(txt);

        SetStatus($"{(vertical ? "Distância vertical" : "Distância horizontal")}: {distancia:F2} m.");
    }
}
