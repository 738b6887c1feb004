/*
 * Shows a project's plan view on an OpenStreetMap base map. The alignment, located structures,
 * crossing profiles and their structures, DXF interference lines and a contour preview are each
 * converted from UTM to Web Mercator before drawing. Each public update method clears and rebuilds
 * its own layer, and the structure methods also refill the Mercator point lists used for click
 * hit-testing. Text labels, extra dots and measurement graphics are WPF children of the
 * overlayLabels canvas, which RedrawLabels rebuilds from scratch whenever data or the viewport
 * changes. A left click either places measurement points or opens a popup for the nearest
 * structure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Nts.Extensions;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.UI.Wpf;
using NetTopologySuite.Geometries;
using Microsoft.Win32;

namespace JalsaFen;

public partial class PlantaControl : UserControl
{
    // Marcador de estrutura para detecção de clique
    private record EstruturaMapPoint(
        MPoint Mercator,      // posição em Web Mercator
        EstruturaLocada Est,  // dados da estrutura
        string NomeTramo);    // nome do tramo pai

    // Layers de dados (reconstruídos a cada atualização)
    private readonly WritableLayer _alinhamentoLayer;
    /// <summary>
    /// These layers, like the alignment layer above, are created once in the constructor and kept
    /// for the control's lifetime; the drawing methods only Clear and refill them, then call
    /// DataHasChanged so the map redraws.
    /// </summary>
    private readonly WritableLayer _interferenciasLayer;
    private readonly WritableLayer _estruturasLayer;
    /// <summary>
    /// Filled only by MostrarContornoPreview; emptied by LimparContornoPreview or by a contour with
    /// fewer than two points.
    /// </summary>
    private readonly WritableLayer _contornoPreviewLayer;
    private readonly WritableLayer _travessiasLayer;
    private readonly WritableLayer _travessiasEstruturasLayer;

    // Cor laranja das travessias
    private static readonly Mapsui.Styles.Color CorTravessia = new Mapsui.Styles.Color(255, 127, 0, 255);

    // Estado interno
    private List<VerticeAlinhamento> _vertices = new();
    /// <summary>
    /// These lists hold the last data passed in by reference, not as copies, and are read again at
    /// every redraw, hit-test and export.
    /// </summary>
    private List<TramoLocado> _tramos = new();
    private List<TravessiaData> _travessias = new();
    /// <summary>
    /// The single UTM zone used by every conversion. Each Atualizar… method overwrites it, so the
    /// last call's zone applies to all data redrawn afterwards, including alignment vertices
    /// recomputed in RedrawLabels.
    /// </summary>
    private int _zonaUtm = 23;

    // Pontos projetados em Web Mercator — para hit-testing de clique e labels
    private List<EstruturaMapPoint> _estPontos = new();
    /// <summary>
    /// Kept apart from _estPontos so crossings can be rebuilt without touching the main structures;
    /// hit-testing searches both lists, but RedrawLabels labels only _estPontos.
    /// </summary>
    private List<EstruturaMapPoint> _travessiaEstPontos = new();

    // Estado do overlay de interferências DXF
    private List<(MPoint P, string Texto, byte R, byte G, byte B)> _interferenciasTextos = new();

    // Medição de distância entre dois pontos na planta
    private bool _medindoAtivo = false;
    /// <summary>
    /// Points are in Web Mercator world units. A set and B null means one point is waiting; both
    /// set means a finished measurement whose line and distance RedrawLabels draws.
    /// </summary>
    private MPoint? _pontoMedicaoA = null;
    private MPoint? _pontoMedicaoB = null;

    /// <summary>
    /// The layers exist before any map does, so update methods may run before loading: layers fill
    /// up, while RedrawLabels and the zoom calls skip when mapControl.Map is null.
    /// </summary>
    public PlantaControl()
    {
        InitializeComponent();
        _alinhamentoLayer         = new WritableLayer { Name = "Alinhamento" };
        _interferenciasLayer      = new WritableLayer { Name = "InterferenciasDxf" };
        _estruturasLayer          = new WritableLayer { Name = "Estruturas" };
        _contornoPreviewLayer     = new WritableLayer { Name = "ContornoPreviewOnline" };
        _travessiasLayer          = new WritableLayer { Name = "Travessias" };
        _travessiasEstruturasLayer = new WritableLayer { Name = "TravessiasEstruturas" };
    }

    // -------------------------------------------------------
    // Inicialização
    // -------------------------------------------------------

    private void PlantaControl_Loaded(object sender, RoutedEventArgs e)
    {
        // A new Map is built on load with the tile layer first and then the data layers in this
        // sequence; the same layer objects are reused, so data drawn before loading appears at
        // once.
        var map = new Mapsui.Map();
        map.Layers.Add(OpenStreetMap.CreateTileLayer(), 0);
        map.Layers.Add(_alinhamentoLayer, 0);
        map.Layers.Add(_interferenciasLayer, 0);
        // Travessias e estruturas de travessia entre o alinhamento e as estruturas do tramo principal
        map.Layers.Add(_travessiasLayer, 0);
        map.Layers.Add(_travessiasEstruturasLayer, 0);
        map.Layers.Add(_estruturasLayer, 0);
        map.Layers.Add(_contornoPreviewLayer, 0);

        mapControl.Map = map;

        // Atualiza labels quando o mapa é movido ou rotacionado
        map.Navigator.ViewportChanged += (_, _) =>
            Dispatcher.InvokeAsync(() =>
            {
                // Viewport events are marshalled to the UI thread because they touch WPF elements.
                // The popup is closed because its offset was computed for the old view and would
                // no longer sit beside the structure.
                popupEstrutura.IsOpen = false;
                RedrawLabels();
            });

        // Clique esquerdo → mede distância ou mostra popup de estrutura
        mapControl.PreviewMouseLeftButtonDown += MapControl_MouseLeftButtonDown;
    }

    private void PlantaControl_Unloaded(object sender, RoutedEventArgs e) { }

    // -------------------------------------------------------
    // Métodos públicos de atualização
    // -------------------------------------------------------

    public void AtualizarAlinhamento(List<VerticeAlinhamento> vertices, int zonaUtm)
    {
        _vertices = vertices;
        _zonaUtm  = zonaUtm;

        // The empty-state panel shows whenever fewer than two vertices exist, matching
        // DesenharAlinhamento and ZoomParaAlinhamento, which draw and zoom nothing below two.
        painelVazio.Visibility = vertices.Count >= 2
            ? Visibility.Collapsed
            : Visibility.Visible;

        DesenharAlinhamento();
        // Only this update moves the view, so later structure or crossing updates keep the framing
        // set by the alignment.
        ZoomParaAlinhamento();
    }

    public void AtualizarEstruturas(List<TramoLocado> tramos, int zonaUtm)
    {
        _tramos  = tramos;
        _zonaUtm = zonaUtm;
        DesenharEstruturas();
        // Zoom NÃO é chamado aqui — alinhamento fica como referência de zoom
    }

    public void AtualizarTravessias(List<TravessiaData> travessias, int zonaUtm)
    {
        _travessias = travessias;
        _zonaUtm    = zonaUtm;
        DesenharTravessias();
    }

    private void DesenharTravessias()
    {
        // Both crossing layers and their hit-test list are emptied first, so each call fully
        // replaces the previous crossings instead of adding to them.
        _travessiasLayer.Clear();
        _travessiasEstruturasLayer.Clear();
        _travessiaEstPontos.Clear();

        foreach (var trav in _travessias)
        {
            // Linha do perfil da travessia em laranja
            if (trav.Perfil != null && trav.Perfil.Vertices.Count >= 2)
            {
                // Profile vertices go UTM to lon/lat to Web Mercator, the same two-step conversion
                // used throughout this control; profiles with fewer than two vertices are skipped
                // because a LineString needs at least two points.
                var coords = trav.Perfil.Vertices.Select(v =>
                {
                    var (lon, lat) = UtmConverter.FromUtm(v.X, v.Y, _zonaUtm, true);
                    var (mx, my) = SphericalMercator.FromLonLat(lon, lat);
                    return new Coordinate(mx, my);
                }).ToArray();

                var feat = new GeometryFeature(new LineString(coords));
                feat.Styles.Add(new VectorStyle
                {
                    Line = new Mapsui.Styles.Pen(CorTravessia, width: 2)
                });
                _travessiasLayer.Add(feat);
            }

            // Pontos de estrutura da travessia (laranja)
            if (trav.Tramo != null)
            {
                foreach (var est in trav.Tramo.Estruturas)
                {
                    // Structures whose UTM X and Y are both exactly zero are skipped, so they get
                    // neither a marker nor a hit-test entry.
                    if (est.UtmX == 0 && est.UtmY == 0) continue;

                    var (lon, lat) = UtmConverter.FromUtm(est.UtmX, est.UtmY, _zonaUtm, true);
                    var (mx, my)   = SphericalMercator.FromLonLat(lon, lat);
                    var mp         = new MPoint(mx, my);

                    var feat = new PointFeature(mp);
                    feat.Styles.Add(new SymbolStyle
                    {
                        Fill         = new Mapsui.Styles.Brush(CorTravessia),
                        Outline      = new Mapsui.Styles.Pen(CorTravessia, 1.5),
                        SymbolScale  = 0.30
                    });
                    _travessiasEstruturasLayer.Add(feat);
                    // The parent name stored here is the word Travessia plus the quoted crossing
                    // name, and the popup shows it on its Tramo line.
                    _travessiaEstPontos.Add(new EstruturaMapPoint(mp, est, $"Travessia \"{trav.Nome}\""));
                }
            }
        }

        _travessiasLayer.DataHasChanged();
        _travessiasEstruturasLayer.DataHasChanged();
        // Hit-tests de clique usam _travessiaEstPontos, que foi reconstruído acima.
        // Zoom NÃO é executado aqui — mantém a referência do alinhamento/estruturas.
    }

    public void AtualizarInterferenciasDxf(
        List<PolilinhaDxf> polilinhasUtm,
        List<TextoDxf> textosUtm,
        int zonaUtm)
    {
        // The zone is stored too, so it changes conversions for every later redraw, not just the
        // DXF data. Lines and texts from any previous DXF are cleared first.
        _zonaUtm = zonaUtm;
        _interferenciasLayer.Clear();
        _interferenciasTextos.Clear();

        foreach (var pl in polilinhasUtm)
        {
            // A polyline needs at least two points to form a LineString.
            if (pl.Pontos.Count < 2) continue;

            var coords = pl.Pontos
                .Select(p =>
                {
                    var (lon, lat) = UtmConverter.FromUtm(p.X, p.Y, _zonaUtm, true);
                    var (mx, my) = SphericalMercator.FromLonLat(lon, lat);
                    return new Coordinate(mx, my);
                }).ToArray();

            // Each polyline keeps its own RGB from the DXF, always fully opaque.
            var style = new Mapsui.Styles.VectorStyle
            {
                Line = new Mapsui.Styles.Pen(
                    new Mapsui.Styles.Color(pl.R, pl.G, pl.B, 255),
                    width: 1.5)
            };

            var feat = new GeometryFeature(new LineString(coords));
            feat.Styles.Add(style);
            _interferenciasLayer.Add(feat);
        }

        // Textos: coordenadas em Web Mercator, renderizados no overlay WPF
        foreach (var txt in textosUtm)
        {
            // Texts are kept as Mercator points with their colour rather than as map features;
            // RedrawLabels places them as TextBlocks, which is why it is called at the end.
            var (lon, lat) = UtmConverter.FromUtm(txt.X, txt.Y, _zonaUtm, true);
            var (mx, my)   = SphericalMercator.FromLonLat(lon, lat);
            _interferenciasTextos.Add((new MPoint(mx, my), txt.Texto, txt.R, txt.G, txt.B));
        }

        _interferenciasLayer.DataHasChanged();
        RedrawLabels();
    }

    public void MostrarContornoPreview(List<(double X, double Y)> contornoUtm, int zonaUtm)
    {
        // Converts with the zonaUtm argument only and does not store it in _zonaUtm. Any earlier
        // contour is removed first; with fewer than two points the layer stays empty and the view
        // does not move.
        _contornoPreviewLayer.Clear();

        if (contornoUtm.Count < 2)
        {
            _contornoPreviewLayer.DataHasChanged();
            return;
        }

        var coords = contornoUtm.Select(p =>
        {
            var (lon, lat) = UtmConverter.FromUtm(p.X, p.Y, zonaUtm, true);
            var (mx, my) = SphericalMercator.FromLonLat(lon, lat);
            return new Coordinate(mx, my);
        }).ToArray();

        var feature = new GeometryFeature(new LineString(coords));
        feature.Styles.Add(new VectorStyle
        {
            Line      = new Mapsui.Styles.Pen(new Mapsui.Styles.Color(255, 215, 0, 255), 2.5)
        });

        _contornoPreviewLayer.Add(feature);
        _contornoPreviewLayer.DataHasChanged();

        // Centraliza o mapa na área do contorno com margem generosa
        double minX = coords.Min(c => c.X), maxX = coords.Max(c => c.X);
        double minY = coords.Min(c => c.Y), maxY = coords.Max(c => c.Y);
        // Example: a contour 1000 by 80 units gives spanX 1000, spanY raised to 200, and a margin
        // of 0.25 × 1000 = 250 added beyond each edge. The 200 floor only sizes the margin, so a
        // single repeated point still gets a box 100 units wide.
        double spanX = Math.Max(maxX - minX, 200);
        double spanY = Math.Max(maxY - minY, 200);
        double margin = Math.Max(spanX, spanY) * 0.25; // 25% de respiro em cada lado
        var box = new MRect(minX - margin, minY - margin, maxX + margin, maxY + margin);
        // The zoom is queued on the dispatcher at Render priority instead of running immediately,
        // and the null-conditional skips it when the control has no map yet.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, () => {
            mapControl.Map?.Navigator.ZoomToBox(box, MBoxFit.Fit, -1, null);
        });
    }

    /// <summary>Remove o contorno do mapa (chamar ao encerrar ou cancelar o download).</summary>
    public void LimparContornoPreview()
    {
        _contornoPreviewLayer.Clear();
        _contornoPreviewLayer.DataHasChanged();
    }

    private void btnBaixarNuvemOnline_Click(object sender, RoutedEventArgs e)
    {
        // A non-empty active project path is required before the download window opens.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show(
                "Abra um projeto antes de baixar uma nuvem de pontos.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // When the control is not hosted in a MainWindow, the click does nothing. The window opens
        // modeless, owned by the main window, and receives this control as well.
        if (Window.GetWindow(this) is not MainWindow mainWin) return;
        var janela = new BaixarNuvemOnlineWindow(mainWin, this) { Owner = mainWin };
        janela.Show();
    }

    private void btnInserirDxfInterferencias_Click(object sender, RoutedEventArgs e)
    {
        // The interference DXF is only accepted once an alignment with at least two vertices is
        // loaded.
        if (_vertices.Count < 2)
        {
            MessageBox.Show(
                "Carregue um perfil com alinhamento antes de inserir o DXF de interferências.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dlg = new OpenFileDialog
        {
            Title  = "Selecionar arquivo DXF de interferências",
            Filter = "Arquivo DXF (*.dxf)|*.dxf|Todos os arquivos (*.*)|*.*"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The same file is read twice, once for polylines and once for texts. Any exception
            // from reading or from the updates below is shown in an error box instead of
            // propagating.
            var polilinhasUtm = InterferenciasDxfService.Carregar(dlg.FileName);
            var textosUtm     = InterferenciasDxfService.CarregarTextos(dlg.FileName);
            AtualizarInterferenciasDxf(polilinhasUtm, textosUtm, _zonaUtm);

            // Notifica o gráfico do perfil
            var mainWin = Window.GetWindow(this) as MainWindow;
            // The main window also receives the file name and both lists; if the control is not
            // inside a MainWindow, this step is skipped silently.
            mainWin?.AtualizarInterferenciasDxf(dlg.FileName, polilinhasUtm, textosUtm);

            MessageBox.Show(
                $"DXF de interferências carregado.\nLinhas: {polilinhasUtm.Count} · Textos: {textosUtm.Count}",
                "Interferências", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro ao carregar DXF:\n{ex.Message}",
                "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void btnMedirDistancia_Click(object sender, RoutedEventArgs e)
    {
        // Every press toggles the mode and discards both points, so starting or cancelling always
        // begins with no measurement; RedrawLabels at the end removes the old markers.
        _medindoAtivo      = !_medindoAtivo;
        _pontoMedicaoA     = null;
        _pontoMedicaoB     = null;

        if (_medindoAtivo)
        {
            btnMedirDistancia.Content  = "✖  Cancelar Medição";
            btnMedirDistancia.Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(74, 48, 26));
            mapControl.Cursor = System.Windows.Input.Cursors.Cross;
        }
        else
        {
            btnMedirDistancia.Content  = "📏  Medir Distância";
            btnMedirDistancia.Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(26, 46, 74));
            mapControl.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        RedrawLabels();
    }

    private void MapControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (mapControl.Map == null) return;

        var clickPos = e.GetPosition(mapControl);

        // ── Modo medição de distância ─────────────────────────
        if (_medindoAtivo)
        {
            // The click is converted with the map's own viewport; a null result ends the handler
            // without marking the click handled.
            var worldPt = mapControl.Map.Navigator.Viewport
                .ScreenToWorld(clickPos.X, clickPos.Y);
            if (worldPt == null) return;

            // Marking the tunnelling event handled keeps the map's own left-button handling from
            // receiving measurement clicks.
            e.Handled = true;
            var clickMp = new MPoint(worldPt.X, worldPt.Y);

            // Click sequence: the first click sets A, the second sets B and completes the
            // measurement, and the third starts over with a new A and no B.
            if (_pontoMedicaoA == null)
            {
                _pontoMedicaoA = clickMp;
                _pontoMedicaoB = null;
            }
            else if (_pontoMedicaoB == null)
            {
                _pontoMedicaoB = clickMp;
            }
            else
            {
                // Terceiro clique: reinicia com novo ponto A
                _pontoMedicaoA = clickMp;
                _pontoMedicaoB = null;
            }

            RedrawLabels();
            return;
        }

        // ── Modo hit-test de estrutura ────────────────────────
        var hit = EncontrarEstruturaNaTela(clickPos.X, clickPos.Y);

        // Outside measuring mode, a hit opens the popup and consumes the click, while a miss
        // closes any open popup and leaves the click to the map.
        if (hit != null)
        {
            e.Handled = true;
            MostrarPopupEstrutura(hit, clickPos.X, clickPos.Y);
        }
        else
        {
            popupEstrutura.IsOpen = false;
        }
    }

    // Retorna a estrutura mais próxima do cursor dentro do raio de hit-test (em pixels de tela)
    private EstruturaMapPoint? EncontrarEstruturaNaTela(double telaX, double telaY)
    {
        // Returns null early when there are no structures, or when the resolution is zero,
        // negative or infinite, because the conversion below divides by it.
        if (_estPontos.Count == 0 && _travessiaEstPontos.Count == 0) return null;

        // The null-forgiving operator relies on the click handler having already checked
        // mapControl.Map.
        var vp = mapControl.Map!.Navigator.Viewport;
        if (vp.Resolution <= 0 || double.IsInfinity(vp.Resolution)) return null;

        EstruturaMapPoint? melhor = null;
        double menorDist = double.MaxValue;

        // Combina estruturas do tramo principal e das travessias num único loop de hit-test
        var todasEstruturas = _estPontos.Concat(_travessiaEstPontos);
        foreach (var ep in todasEstruturas)
        {
            // mercator X → tela X: simétrico direto
            // mercator Y → tela Y: invertido (Y cresce para CIMA no mundo, para BAIXO na tela)
            double ex = (ep.Mercator.X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
            // Example: CenterX 1000, Resolution 10, Width 800 and a point at X 1500 give (1500 −
            // 1000) / 10 + 400 = 450 pixels. Y subtracts the point from CenterY so higher world Y
            // lands higher on screen; rotation is ignored, as in RedrawLabels.
            double ey = (vp.CenterY - ep.Mercator.Y) / vp.Resolution + vp.Height / 2.0;

            double dist = Math.Sqrt((ex - telaX) * (ex - telaX) + (ey - telaY) * (ey - telaY));

            // Only points closer than 14 pixels count, and the closest wins. Because the
            // comparison is strict, an exact tie keeps the earlier entry, so main structures beat
            // crossing structures.
            if (dist < 14 && dist < menorDist)
            {
                menorDist = dist;
                melhor    = ep;
            }
        }

        return melhor;
    }

    private void btnFecharPopupEstrutura_Click(object sender, RoutedEventArgs e)
    {
        popupEstrutura.IsOpen = false;
    }

    // Popula e exibe o popup próximo ao ponto de clique
    private void MostrarPopupEstrutura(EstruturaMapPoint ep, double telaX, double telaY)
    {
        // pt-BR formatting gives comma decimals, with two places for heights and stations and
        // three for UTM coordinates.
        var ci = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
        var est = ep.Est;

        popupEstruturaConteudo.Children.Clear();

        // A local helper appends one styled line; the panel was cleared above, so repeated clicks
        // don't stack old content.
        void Linha(string texto, double fontSize, FontWeight peso,
                   System.Windows.Media.Color cor)
        {
            popupEstruturaConteudo.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text       = texto,
                FontSize   = fontSize,
                FontWeight = peso,
                Foreground = new System.Windows.Media.SolidColorBrush(cor),
                Margin     = new Thickness(0, 0, 0, 3)
            });
        }

        Linha($"Nº {est.Numero}  —  {est.Tipo}", 13, FontWeights.Bold,
            System.Windows.Media.Color.FromRgb(255, 200, 80));
        Linha($"Tramo: {ep.NomeTramo}", 10, FontWeights.Normal,
            System.Windows.Media.Color.FromRgb(176, 190, 197));
        Linha($"Altura Útil: {est.AlturaUtil.ToString("F2", ci)} m", 11, FontWeights.Normal,
            System.Windows.Media.Colors.White);
        Linha($"Progressiva: {est.Progressiva.ToString("F2", ci)} m", 11, FontWeights.Normal,
            System.Windows.Media.Colors.White);
        Linha($"Cota Terreno: {est.CotaTerreno.ToString("F2", ci)} m", 11, FontWeights.Normal,
            System.Windows.Media.Colors.White);
        Linha($"UTM X: {est.UtmX.ToString("F3", ci)}", 11, FontWeights.Normal,
            System.Windows.Media.Color.FromRgb(200, 220, 255));
        Linha($"UTM Y: {est.UtmY.ToString("F3", ci)}", 11, FontWeights.Normal,
            System.Windows.Media.Color.FromRgb(200, 220, 255));

        // Posiciona o popup ao lado do ponto de clique (offset para direita e cima)
        popupEstrutura.HorizontalOffset = telaX + 14;
        // The offsets place the popup at the click position shifted 14 pixels right and 10 pixels
        // up.
        popupEstrutura.VerticalOffset   = telaY - 10;
        popupEstrutura.IsOpen = true;
    }

    // Marcador visual compacto de ponto de medição (círculo amarelo)
    private void AddMarcadorMedicao(double sx, double sy)
    {
        // An 8-pixel dot is centred on the screen point by shifting it 4 pixels left and up. It
        // lives on the overlay canvas, so the next RedrawLabels removes it.
        var dot = new System.Windows.Shapes.Ellipse { Width = 8, Height = 8, Fill = System.Windows.Media.Brushes.Yellow, Stroke = System.Windows.Media.Brushes.Black, StrokeThickness = 1 };
        System.Windows.Controls.Canvas.SetLeft(dot, sx - 4);
        System.Windows.Controls.Canvas.SetTop(dot,  sy - 4);
        overlayLabels.Children.Add(dot);
    }

    // Haversine para distância em metros entre dois pontos geográficos (lon/lat em graus)
    private static double DistanciaHaversine(double lon1, double lat1, double lon2, double lat2)
    {
        // Treats the Earth as a sphere of radius 6,371,000 m. Example: two equator points one
        // degree of longitude apart give a = sin²(0.5°) ≈ 7.6e−5, c ≈ 0.017453 rad, and a distance
        // of about 111,195 m.
        double ToRad(double deg) => deg * Math.PI / 180.0;
        double dLat = ToRad(lat2 - lat1);
        double dLon = ToRad(lon2 - lon1);
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                 + Math.Cos(ToRad(lat1)) * Math.Cos(ToRad(lat2))
                 * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        return 6_371_000.0 * c; // raio terrestre em metros
    }

    private void DesenharAlinhamento()
    {
        _alinhamentoLayer.Clear();
        // Below two vertices, the change is only signalled so that the old line disappears.
        if (_vertices.Count < 2) { _alinhamentoLayer.DataHasChanged(); return; }

        // The vertices are converted once, and the same array feeds both the line and the white
        // vertex dots.
        var coords = VerticesParaMercator();

        // Linha do corpo do alinhamento
        var lineFeature = new GeometryFeature(new LineString(coords));
        lineFeature.Styles.Add(new VectorStyle
        {
            Line = new Mapsui.Styles.Pen(new Mapsui.Styles.Color(0, 210, 210, 255), width: 2.5)
        });
        _alinhamentoLayer.Add(lineFeature);

        // Ponto branco em cada vértice
        foreach (var c in coords)
        {
            var pt = new PointFeature(new MPoint(c.X, c.Y));
            pt.Styles.Add(new SymbolStyle
            {
                Fill        = new Mapsui.Styles.Brush(Mapsui.Styles.Color.White),
                Outline     = new Mapsui.Styles.Pen(Mapsui.Styles.Color.White, 1.0),
                SymbolScale = 0.28
            });
            _alinhamentoLayer.Add(pt);
        }

        _alinhamentoLayer.DataHasChanged();
        // Labels are redrawn because vertex names and deflection angles are overlay text, not map
        // features.
        RedrawLabels();
    }

    private void DesenharEstruturas()
    {
        _estruturasLayer.Clear();
        _estPontos.Clear();

        // Structures from all tramos are flattened and ordered by Progressiva, each keeping its
        // tramo for the popup. This order decides which overlay label is drawn on top and which
        // entry wins hit-test ties.
        var estOrdenadas = _tramos
            .SelectMany(t => t.Estruturas.Select(e => (Est: e, Tramo: t)))
            .OrderBy(x => x.Est.Progressiva)
            .ToList();

        foreach (var (est, tramo) in estOrdenadas)
        {
            // Structures with both UTM coordinates at zero are skipped, as with crossings.
            if (est.UtmX == 0 && est.UtmY == 0) continue;

            var (lon, lat) = UtmConverter.FromUtm(est.UtmX, est.UtmY, _zonaUtm, true);
            var (mx, my)   = SphericalMercator.FromLonLat(lon, lat);
            var mp         = new MPoint(mx, my);

            var feat = new PointFeature(mp);
            feat.Styles.Add(new SymbolStyle
            {
                Fill         = new Mapsui.Styles.Brush(new Mapsui.Styles.Color(255, 165, 0, 255)),
                Outline      = new Mapsui.Styles.Pen(new Mapsui.Styles.Color(180, 100, 0, 255), 1.5),
                SymbolScale  = 0.35
            });
            _estruturasLayer.Add(feat);

            _estPontos.Add(new EstruturaMapPoint(mp, est, tramo.NomeTramo));
        }

        _estruturasLayer.DataHasChanged();
        RedrawLabels();
    }

    // -------------------------------------------------------
    // Rótulos dos vértices (overlay dinâmico)
    // -------------------------------------------------------

    private void RedrawLabels()
    {
        // Conversão world→screen manual, sem considerar a rotação do mapa.
        // O MapControl coloca o centro do mundo no centro do controle, com Y do mundo
        // invertido em relação à tela (Y mundo cresce para cima, Y tela cresce para baixo).
        // A rotação é ignorada deliberadamente
        // porque o overlay WPF não gira — só precisamos da conversão posicional.
        overlayLabels.Children.Clear();

        // The canvas is cleared before the null check, so without a map every label, dot and
        // measurement graphic disappears.
        if (mapControl.Map == null) return;

        var vp = mapControl.Map.Navigator.Viewport;
        if (vp.Resolution <= 0 || double.IsInfinity(vp.Resolution)) return;

        // Vértices do alinhamento
        if (_vertices.Count >= 2)
        {
            // Vertex positions are recomputed from UTM on each redraw with the current _zonaUtm;
            // index i pairs each coordinate with its vertex because both come from the same list
            // in the same order.
            var coords = VerticesParaMercator();
            for (int i = 0; i < _vertices.Count; i++)
            {
                var v  = _vertices[i];
                double sx = (coords[i].X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
                double sy = (vp.CenterY  - coords[i].Y) / vp.Resolution + vp.Height / 2.0;

                // Vertex labels are not culled to the visible area, unlike structures and DXF
                // texts below; only non-finite positions are skipped.
                if (double.IsFinite(sx) && double.IsFinite(sy))
                {
                    AddLabel(v.Nome, sx + 8, sy - 16, 11,
                             FontWeights.Bold, System.Windows.Media.Brushes.White);

                    // The deflection line appears only when the angle's magnitude exceeds 0.001,
                    // so straight vertices show just their name.
                    if (Math.Abs(v.AnguloDeflexao) > 0.001)
                        AddLabel(FormatarAnguloDMS(v.AnguloDeflexao), sx + 8, sy + 4, 9,
                                 FontWeights.Normal,
                                 new System.Windows.Media.SolidColorBrush(
                                     System.Windows.Media.Color.FromRgb(176, 190, 197)));
                }
            }
        }

        // Estruturas (apenas quando suficientemente perto para ler os nomes sem sobreposição)
        if (vp.Resolution < 50)
        {
            // Structure labels appear only below 50 world units per pixel, and at coarser zoom
            // only the map symbols remain. Crossing structures are never labelled here.
            var ci = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");

            foreach (var ep in _estPontos)
            {
                double sx = (ep.Mercator.X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
                double sy = (vp.CenterY  - ep.Mercator.Y) / vp.Resolution + vp.Height / 2.0;

                if (!double.IsFinite(sx) || !double.IsFinite(sy)) continue;
                // Points more than 50 pixels outside the overlay are skipped, keeping the number
                // of created elements tied to what is near the screen.
                if (sx < -50 || sx > overlayLabels.ActualWidth  + 50) continue;
                if (sy < -50 || sy > overlayLabels.ActualHeight + 50) continue;

                // The coordinates are rounded to whole units for the compact label; the popup
                // shows three decimals.
                string numeroStr = $"{ep.Est.Numero}-{ep.Est.Tipo}";
                string xStr      = "X=" + ep.Est.UtmX.ToString("F0", ci);
                string yStr      = "Y=" + ep.Est.UtmY.ToString("F0", ci);

                // Ponto laranja no local da estrutura
                var dot = new System.Windows.Shapes.Ellipse
                {
                    Width  = 10, Height = 10,
                    Fill   = new System.Windows.Media.SolidColorBrush(
                                 System.Windows.Media.Color.FromRgb(255, 165, 0)),
                    Stroke = new System.Windows.Media.SolidColorBrush(
                                 System.Windows.Media.Color.FromRgb(180, 100, 0)),
                    StrokeThickness = 1.5
                };
                // A WPF dot is drawn over the map symbol at the same spot, centred by shifting it
                // 5 pixels.
                System.Windows.Controls.Canvas.SetLeft(dot, sx - 5);
                System.Windows.Controls.Canvas.SetTop(dot,  sy - 5);
                overlayLabels.Children.Add(dot);

                AddLabel(numeroStr, sx + 8, sy - 18, 10,
                         FontWeights.Bold,
                         new System.Windows.Media.SolidColorBrush(
                             System.Windows.Media.Color.FromRgb(255, 200, 80)));

                var corCoord = new System.Windows.Media.SolidColorBrush(
                                   System.Windows.Media.Color.FromRgb(200, 220, 255));

                AddLabel(xStr, sx + 8, sy - 6, 8, FontWeights.Normal, corCoord);
                AddLabel(yStr, sx + 8, sy + 4, 8, FontWeights.Normal, corCoord);
            }
        }

        // --- Textos do DXF de interferências ---
        foreach (var (pt, texto, r, g, b) in _interferenciasTextos)
        {
            // DXF texts use the same conversion and 50-pixel culling as the structures, with the
            // text offset 6 right and 8 up.
            double sx = (pt.X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
            double sy = (vp.CenterY  - pt.Y) / vp.Resolution + vp.Height / 2.0;

            if (!double.IsFinite(sx) || !double.IsFinite(sy)) continue;
            if (sx < -50 || sx > overlayLabels.ActualWidth  + 50) continue;
            if (sy < -50 || sy > overlayLabels.ActualHeight + 50) continue;

            AddLabel(texto, sx + 6, sy - 8, 10, FontWeights.Normal,
                new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(r, g, b)));
        }

        // --- Marcadores e linha de medição de distância ---
        if (_pontoMedicaoA != null)
        {
            // Measurement markers are drawn even when off screen; with only A set, a single marker
            // shows and no distance appears.
            double sxA = (_pontoMedicaoA.X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
            double syA = (vp.CenterY  - _pontoMedicaoA.Y) / vp.Resolution + vp.Height / 2.0;
            AddMarcadorMedicao(sxA, syA);

            if (_pontoMedicaoB != null)
            {
                double sxB = (_pontoMedicaoB.X - vp.CenterX) / vp.Resolution + vp.Width  / 2.0;
                double syB = (vp.CenterY  - _pontoMedicaoB.Y) / vp.Resolution + vp.Height / 2.0;
                AddMarcadorMedicao(sxB, syB);

                var line = new System.Windows.Shapes.Line
                {
                    X1 = sxA, Y1 = syA, X2 = sxB, Y2 = syB,
                    Stroke = System.Windows.Media.Brushes.Yellow,
                    StrokeThickness = 2,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection { 4, 3 }
                };
                overlayLabels.Children.Add(line);

                // Converte Web Mercator → lat/lon para haversine
                var (lon1, lat1) = SphericalMercator.ToLonLat(_pontoMedicaoA.X, _pontoMedicaoA.Y);
                // The distance comes from lon/lat of the stored Mercator points, not from the
                // pixel length on screen, so it doesn't change with zoom.
                var (lon2, lat2) = SphericalMercator.ToLonLat(_pontoMedicaoB.X, _pontoMedicaoB.Y);
                double dist = DistanciaHaversine(lon1, lat1, lon2, lat2);

                // Values of 1000 m or more are shown in kilometres with two decimals, so 1534.2
                // becomes 1.53 km; smaller values are shown in metres with one decimal. These use
                // the current culture, unlike the pt-BR labels.
                string distStr = dist >= 1000
                    ? $"{dist / 1000.0:F2} km"
                    : $"{dist:F1} m";

                // The label sits at the midpoint of the dashed line, nudged 6 pixels right and 10
                // up.
                AddLabel(distStr, (sxA + sxB) / 2.0 + 6, (syA + syB) / 2.0 - 10,
                    12, FontWeights.Bold, System.Windows.Media.Brushes.Yellow);
            }
        }
    }

    private void AddLabel(string texto, double left, double top,
                          double fontSize, FontWeight weight, System.Windows.Media.Brush brush)
    {
        // Each label gets a black shadow with zero depth, which acts as an outline so the text
        // stays readable over any tile; left and top set the block's top-left corner.
        var tb = new System.Windows.Controls.TextBlock
        {
            Text       = texto,
            Foreground = brush,
            FontSize   = fontSize,
            FontWeight = weight,
            Effect     = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color       = System.Windows.Media.Colors.Black,
                BlurRadius  = 3,
                ShadowDepth = 0,
                Opacity     = 0.9
            }
        };
        System.Windows.Controls.Canvas.SetLeft(tb, left);
        System.Windows.Controls.Canvas.SetTop(tb, top);
        overlayLabels.Children.Add(tb);
    }

    // -------------------------------------------------------
    // Zoom
    // -------------------------------------------------------

    public void ZoomParaAlinhamento()
    {
        // With fewer than two vertices, the view is left unchanged.
        if (_vertices.Count < 2) return;

        var coords = VerticesParaMercator();
        double minX = coords.Min(c => c.X);
        double maxX = coords.Max(c => c.X);
        double minY = coords.Min(c => c.Y);
        double maxY = coords.Max(c => c.Y);

        // Extensão mínima de 500 m em cada eixo
        double spanX = Math.Max(maxX - minX, 500);
        // Example: an alignment 2000 by 300 units gives spanX 2000, spanY raised to 500, and a
        // margin of 500 past every edge. A tiny extent still gets a margin of 0.25 × 500 = 125.
        double spanY = Math.Max(maxY - minY, 500);
        double margin = Math.Max(spanX, spanY) * 0.25;

        var box = new MRect(minX - margin, minY - margin, maxX + margin, maxY + margin);
        // Queued at Render priority like the contour zoom, and skipped when the control has no
        // map.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, () => {
            mapControl.Map?.Navigator.ZoomToBox(box, MBoxFit.Fit, -1, null);
        });
    }

    // -------------------------------------------------------
    // DXF da planta
    // -------------------------------------------------------

    private void btnGerarDxfPlanta_Click(object sender, RoutedEventArgs e)
    {
        // The DXF needs at least one structure, in a tramo or in a crossing, whose UTM coordinates
        // are not both zero.
        bool temEstrutura = _tramos.Any(t => t.Estruturas.Any(s => s.UtmX != 0 || s.UtmY != 0));
        bool temTravessia = _travessias.Any(t => t.Tramo?.Estruturas.Any(e => e.UtmX != 0 || e.UtmY != 0) == true);
        if (!temEstrutura && !temTravessia)
        {
            MessageBox.Show(
                "Nenhuma estrutura com coordenadas UTM encontrada.\nCarregue um projeto com estruturas locadas antes de gerar o DXF.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // A null project name becomes an empty string before the extension is stripped.
        string nomeProjeto = System.IO.Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo ?? "");
        // The modal window receives the current tramos, zone, project name and crossings.
        var janela = new PlantaDxfWindow(_tramos, _zonaUtm, nomeProjeto, _travessias)
        {
            Owner = Window.GetWindow(this)
        };
        janela.ShowDialog();
    }

    private void btnGerarKml_Click(object sender, RoutedEventArgs e)
    {
        // Either placed structures or an alignment of two or more vertices is enough. Crossings
        // are neither checked nor passed to the export.
        bool temEstrutura = _tramos.Any(t =>
            t.Estruturas.Any(s => s.UtmX != 0 || s.UtmY != 0));
        bool temAlinhamento = _vertices.Count >= 2;

        if (!temEstrutura && !temAlinhamento)
        {
            MessageBox.Show(
                "Carregue um projeto com estruturas ou perfil de alinhamento antes de gerar o KML.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The default is the project name without its extension, or locacao when none is set; the
        // same name is passed to the exporter.
        string nomeDefault = string.IsNullOrEmpty(Globais.NomeProjetoAtivo)
            ? "locacao"
            : System.IO.Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo);

        var dlg = new SaveFileDialog
        {
            Title = "Salvar arquivo KML",
            Filter = "Google Earth KML (*.kml)|*.kml|Todos os arquivos (*.*)|*.*",
            DefaultExt = "kml",
            FileName = nomeDefault,
            InitialDirectory = Globais.CaminhoProjetoAtivo ?? @"C:\JalsaFen-DEMO\"
        };

        if (dlg.ShowDialog() != true) return;

        try
        {
            // Any exception from the export is shown in an error box instead of propagating.
            KmlExportService.Gerar(dlg.FileName, _tramos, _vertices, _zonaUtm, nomeDefault);
            MessageBox.Show(
                $"Arquivo KML gerado:\n{dlg.FileName}",
                "KML Exportado", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro ao gerar KML:\n{ex.Message}",
                "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // -------------------------------------------------------
    // Helpers
    // -------------------------------------------------------

    private Coordinate[] VerticesParaMercator()
    {
        // Returns one coordinate per vertex, in the same order, converted with the current
        // _zonaUtm; callers rely on indexes matching _vertices.
        return _vertices.Select(v =>
        {
            var (lon, lat) = UtmConverter.FromUtm(v.X, v.Y, _zonaUtm, true);
            var (mx, my) = SphericalMercator.FromLonLat(lon, lat);
            return new Coordinate(mx, my);
        }).ToArray();
    }

    private static string FormatarAnguloDMS(double graus)
    {
        // The sign only picks the suffix: above zero gives E, zero or below gives D, and the rest
        // works on the magnitude. Example: −3.2575 gives 3 degrees; 0.2575 × 60 = 15.45 gives 15
        // minutes, and 0.45 × 60 = 27 gives the seconds, shown as 3°15'27" D.
        bool e = graus > 0;
        graus = Math.Abs(graus);
        int d = (int)graus;
        int m = (int)((graus - d) * 60);
        double s = Math.Round(((graus - d) * 60 - m) * 60, 0);
        return $"{d}°{m:D2}'{s:F0}\" {(e ? "E" : "D")}";
    }
}
