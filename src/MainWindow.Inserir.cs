/*
 * Tracks the mouse over the profile canvas, converts cursor positions into canvas coordinates,
 * pans the view and redraws the snap markers for whichever tool is active. Zoom and pan live in
 * _zoomFator, _panOffsetX and _panOffsetY; AplicarZoom and the pan step update them and
 * AplicarTransform pushes them into the scale and translate transforms. Snap results are left in
 * fields such as _snapPontoAtual and _snapObstaculoAtual for later clicks to use. The public
 * methods let the edit bar create, activate and redraw tramos, saving each change with
 * PlotacaoService.Salvar. They also switch _toolAtual into selection modes that hold a callback
 * until CancelarModoEdicao resets them.
 */
using HelixToolkit.Wpf;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace JalsaFen;

public partial class MainWindow
{
    // ── Mouse no canvas ───────────────────────────────────────────────────────
    private void CadArea_MouseMove(object sender, MouseEventArgs e)
    {
        // The position is taken relative to cadBorder, so it is in screen pixels before zoom and
        // pan. Every canvas conversion below starts from this value.
        var posCanvas = e.GetPosition(cadBorder);
        // Converte posição de tela em coordenadas universais do canvas (C#8).
        // Compatível com AplicarZoom: TranslateTransform(tx,ty) + ScaleTransform(zoom)
        // → ponto_tela = zoom * p_canvas + trans → p_canvas = (tela - trans) / zoom
        double xCanvas = (posCanvas.X - _panOffsetX) / _zoomFator;
        // Example: with pan offset 100 and zoom 2, a cursor at screen X 300 maps to canvas X (300
        // - 100) / 2 = 100.
        double yCanvas = (posCanvas.Y - _panOffsetY) / _zoomFator;

        // The bar shows raw canvas units, not progressiva or cota.
        txtCoordsBar.Text = $"X: {xCanvas:F2}  Y: {yCanvas:F2}";

        // ── Pan ───────────────────────────────────────────────────────────
        if (_isPanning)
        {
            // The offsets are in screen pixels, so the raw mouse delta is added without dividing
            // by zoom. _panStart moves to the current point so that the next move adds only its
            // own delta.
            _panOffsetX += posCanvas.X - _panStart.X;
            _panOffsetY += posCanvas.Y - _panStart.Y;
            _panStart = posCanvas;
            // Every pan step goes through AplicarTransform, which also calls
            // LimparMarcadoresTracaoVao.
            AplicarTransform();
        }

        // ── Modo: Selecionar estrutura — sempre ativo, sem refresh manual ─
        if (_toolAtual == CadTool.SelecionarEstrutura)
        {
            double xUniversal = (posCanvas.X - _panOffsetX) / _zoomFator;
            // Cleared on every move, so only the structure nearest the cursor is ringed, and
            // nothing is drawn when none is found.
            snapCanvas.Children.Clear();

            // A null filter is passed when the mode was entered with buscarTodosTramos true.
            // Otherwise the active tramo is passed.
            var tramoFiltro = _selecaoEstruturaTodosTramos
                ? null
                : GetTramoAtivo();

            // The highlight is drawn only when the search returns true and also yields a non-null
            // structure.
            if (EncontrarEstruturaMaisProxima(xUniversal, out var estrSnap, out _, tramoFiltro) &&
                estrSnap != null)
            {
                // Profile-to-canvas mapping: X is progressiva times _escalaH, and Y goes up from
                // BaseYCanvas by the elevation above _cotaMin times _escalaH and the vertical
                // exaggeration _escalaV. Example: cota 110, _cotaMin 100, _escalaH 2, _escalaV 10
                // gives 200 units above the base.
                double canvasX = estrSnap.Progressiva * _escalaH;
                double canvasY = BaseYCanvas - ((estrSnap.CotaTerreno - _cotaMin) * _escalaH * _escalaV);
                // The radius and stroke are divided by zoom so the ring keeps the same on-screen
                // size as zoom changes.
                double rEst = 9.0 / _zoomFator;
                var ellipse = new Ellipse
                {
                    Width = rEst * 2, Height = rEst * 2,
                    Stroke = Brushes.Orange, StrokeThickness = 2.0 / _zoomFator,
                    Fill = Brushes.Transparent
                };
                // SetLeft and SetTop place the top-left corner of the ellipse, so the radius is
                // subtracted to centre it on the point.
                Canvas.SetLeft(ellipse, canvasX - rEst);
                Canvas.SetTop(ellipse, canvasY - rEst);
                snapCanvas.Children.Add(ellipse);
            }
        }

        // ── Modo: PickObstaculo (mover — arrastar) — snapN sobre topo do retângulo ─
        if (_toolAtual == CadTool.PickObstaculo && _perfilAtual != null)
        {
            double xU = (posCanvas.X - _panOffsetX) / _zoomFator;
            double yU = (posCanvas.Y - _panOffsetY) / _zoomFator;

            // Searches for the obstacle whose top centre (progressiva, Cota + Altura) is nearest
            // to the cursor, by straight-line distance in canvas units.
            ObstaculoPerfil? obsSnap   = null;
            double           distObsMin = double.MaxValue;

            foreach (var obs in _perfilAtual.Obstaculos)
            {
                double cX    = obs.Progressiva * _escalaH;
                double cTopY = BaseYCanvas - ((obs.Cota + obs.Altura - _cotaMin) * _escalaH * _escalaV);
                double dist  = Math.Sqrt((xU - cX) * (xU - cX) + (yU - cTopY) * (yU - cTopY));
                if (dist < distObsMin) { distObsMin = dist; obsSnap = obs; }
            }

            snapCanvas.Children.Clear();
            // The distance is turned back into screen pixels, so the snap reaches 30 px on screen
            // at any zoom. Example: at zoom 2, a canvas distance of 12 is 24 px and snaps. With no
            // obstacles, obsSnap stays null and the else branch runs.
            if (obsSnap != null && distObsMin * _zoomFator <= 30)
            {
                // Stored in profile units (progressiva and top cota), not canvas units.
                _snapObstaculoAtual = (obsSnap.Progressiva, obsSnap.Cota + obsSnap.Altura);

                double cX    = obsSnap.Progressiva * _escalaH;
                double cTopY = BaseYCanvas - ((obsSnap.Cota + obsSnap.Altura - _cotaMin) * _escalaH * _escalaV);
                double rO    = 7.0 / _zoomFator;
                double sw    = 1.5 / _zoomFator;

                var ellObs = new Ellipse { Width = rO * 2, Height = rO * 2, Stroke = Brushes.Magenta, StrokeThickness = sw, Fill = Brushes.Transparent };
                Canvas.SetLeft(ellObs, cX - rO); Canvas.SetTop(ellObs, cTopY - rO);
                snapCanvas.Children.Add(ellObs);
                snapCanvas.Children.Add(new System.Windows.Shapes.Line { X1 = cX - rO, Y1 = cTopY, X2 = cX + rO, Y2 = cTopY, Stroke = Brushes.Magenta, StrokeThickness = sw });
                snapCanvas.Children.Add(new System.Windows.Shapes.Line { X1 = cX, Y1 = cTopY - rO, X2 = cX, Y2 = cTopY + rO, Stroke = Brushes.Magenta, StrokeThickness = sw });
            }
            else
            {
                // Cleared so that a click far from any obstacle cannot reuse an earlier snap.
                _snapObstaculoAtual = null;
            }
        }

        // ── Auto-snap de vértices (inserir e mover 2º clique) ─────────────
        if ((_modoInsercao || _toolAtual == CadTool.MoverPick2 || _toolAtual == CadTool.PickPontoTramoAuto) && _perfilAtual != null)
        {
            // snapX = coordenada universal do cursor (mesma unidade de progressiva * _escalaH)
            // posCanvas está em coordenadas de tela; converte para canvas absoluto:
            // p_canvas = (posCanvas - TranslateTransform) / ScaleTransform
            double snapX = (posCanvas.X - _panOffsetX) / _zoomFator;

            // Snap priority is vertex first, then an existing structure in another tramo, then the
            // nearest terrain point.
            VerticeAlinhamento? snapVertice = null;
            double snapDist = double.MaxValue;

            foreach (var v in _perfilAtual.Vertices)
            {
                // Only horizontal distance counts, so a vertex snaps when the cursor is within 20
                // screen px of its progressiva, at any height. Example: progressiva 50, _escalaH
                // 2, snapX 95, zoom 3 gives |100 - 95| * 3 = 15 px.
                double dPx = Math.Abs(v.Progressiva * _escalaH - snapX) * _zoomFator; // distância em px de tela
                // The comparison is strict, so when two vertices are equally close the first one
                // in the list wins.
                if (dPx < 20 && dPx < snapDist)
                {
                    snapDist    = dPx;
                    snapVertice = v;
                }
            }

            // ── Snap a estruturas existentes (modo inserção) ──────────────────
            EstruturaLocada? snapEstrutura   = null;
            double           snapEstrutDist  = double.MaxValue;
            // Snapping to structures happens only in insertion mode, and only when no vertex
            // matched.
            if (_modoInsercao && snapVertice == null)
            {
                // Busca em todos os tramos, exceto o tramo recuado (identificado por referência)
                foreach (var t in _tramosLocados)
                {
                    // The tramo is skipped by reference: the tramo whose Estruturas is the same
                    // list instance as _estruturasLocadas is left out, while a tramo holding an
                    // equal but separate list would still be searched.
                    if (ReferenceEquals(t.Estruturas, _estruturasLocadas)) continue;
                    foreach (var eL in t.Estruturas)
                    {
                        double d = Math.Abs(eL.Progressiva * _escalaH - snapX) * _zoomFator;
                        if (d < 20 && d < snapEstrutDist)
                        {
                            snapEstrutDist = d;
                            snapEstrutura  = eL;
                        }
                    }
                }
            }

            // Clears the previous marker before drawing the one for this move.
            snapCanvas.Children.Clear();

            // The vertex's elevation is the Cota of the profile point nearest in progressiva, with
            // no interpolation. With no profile points MinBy yields null and the elevation falls
            // back to 0.
            if (snapVertice != null)
            {
                // Encontra o ponto do terreno mais próximo na progressiva do vértice
                double cotaTerreno = _perfilAtual.Pontos
                    .MinBy(p => Math.Abs(p.Progressiva - snapVertice.Progressiva))?.Cota ?? 0;

                // Armazena ponto inteiro para snap e pendente
                _snapPontoAtual = new PontoTerrenoPerfil
                {
                    Progressiva = snapVertice.Progressiva,
                    Cota        = cotaTerreno
                };

                // Draws a magenta ring with a cross through the snapped ground point.
                double canvasX    = snapVertice.Progressiva * _escalaH;
                double canvasYSnap = BaseYCanvas - ((cotaTerreno - _cotaMin) * _escalaH * _escalaV);

                double rSnap = 7.0 / _zoomFator;
                double swSnap = 1.5 / _zoomFator;
                var ellipse = new Ellipse
                {
                    Width           = rSnap * 2, Height = rSnap * 2,
                    Stroke          = Brushes.Magenta,
                    StrokeThickness = swSnap,
                    Fill            = Brushes.Transparent
                };
                Canvas.SetLeft(ellipse, canvasX - rSnap);
                Canvas.SetTop(ellipse,  canvasYSnap - rSnap);
                snapCanvas.Children.Add(ellipse);

                snapCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = canvasX - rSnap, Y1 = canvasYSnap, X2 = canvasX + rSnap, Y2 = canvasYSnap,
                    Stroke = Brushes.Magenta, StrokeThickness = swSnap
                });
                snapCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = canvasX, Y1 = canvasYSnap - rSnap, X2 = canvasX, Y2 = canvasYSnap + rSnap,
                    Stroke = Brushes.Magenta, StrokeThickness = swSnap
                });

                // Prévia da altura da estrutura pendente a partir do vértice
                if (_estruturaPendente is { } estrPrev)
                {
                    // Height preview: AlturaUtil uses the same vertical scaling as elevations and
                    // is drawn upward, toward smaller Y. Example: AlturaUtil 30, _escalaH 2,
                    // _escalaV 1 puts the top 60 canvas units above the ground point.
                    double topoVtx = canvasYSnap - (estrPrev.AlturaUtil * _escalaH * _escalaV);
                    snapCanvas.Children.Add(new System.Windows.Shapes.Line
                    {
                        X1 = canvasX, Y1 = canvasYSnap, X2 = canvasX, Y2 = topoVtx,
                        Stroke = new SolidColorBrush(Color.FromArgb(150, 255, 0, 255)),
                        StrokeThickness = 1.0 / _zoomFator
                    });
                }
            }
            else if (snapEstrutura != null)
            {
                // This branch uses the structure's stored CotaTerreno rather than looking it up in
                // the terrain points.
                double canvasX    = snapEstrutura.Progressiva * _escalaH;
                double canvasYSnap = BaseYCanvas - ((snapEstrutura.CotaTerreno - _cotaMin) * _escalaH * _escalaV);
                double rSnap  = 7.0 / _zoomFator;
                double swSnap = 1.5 / _zoomFator;

                // The snap copies the existing structure's progressiva and ground elevation, so a
                // structure inserted here lines up with it exactly.
                _snapPontoAtual = new PontoTerrenoPerfil
                {
                    Progressiva = snapEstrutura.Progressiva,
                    Cota        = snapEstrutura.CotaTerreno
                };

                // Cyan sets this snap apart from the magenta vertex snap.
                var snapPen = Brushes.Cyan;
                var ellipse = new Ellipse
                {
                    Width = rSnap * 2, Height = rSnap * 2,
                    Stroke = snapPen, StrokeThickness = swSnap,
                    Fill = Brushes.Transparent
                };
                Canvas.SetLeft(ellipse, canvasX - rSnap);
                Canvas.SetTop(ellipse,  canvasYSnap - rSnap);
                snapCanvas.Children.Add(ellipse);

                snapCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = canvasX - rSnap, Y1 = canvasYSnap, X2 = canvasX + rSnap, Y2 = canvasYSnap,
                    Stroke = snapPen, StrokeThickness = swSnap
                });
                snapCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = canvasX, Y1 = canvasYSnap - rSnap, X2 = canvasX, Y2 = canvasYSnap + rSnap,
                    Stroke = snapPen, StrokeThickness = swSnap
                });

                // Prévia da altura da estrutura pendente a partir da estrutura existente
                if (_estruturaPendente is { } estrPrev)
                {
                    // Same preview as the vertex case, drawn from the existing structure's ground
                    // point.
                    double topoEstr = canvasYSnap - (estrPrev.AlturaUtil * _escalaH * _escalaV);
                    snapCanvas.Children.Add(new System.Windows.Shapes.Line
                    {
                        X1 = canvasX, Y1 = canvasYSnap, X2 = canvasX, Y2 = topoEstr,
                        Stroke = new SolidColorBrush(Color.FromArgb(150, 0, 255, 255)),
                        StrokeThickness = 1.0 / _zoomFator
                    });
                }
            }
            else
            {
                // Snap livre no perfil: ponto mais próximo de progressiva
                PontoTerrenoPerfil? snapPonto = _perfilAtual.Pontos
                    .MinBy(p => Math.Abs(p.Progressiva * _escalaH - snapX));

                // The fallback has no distance limit, so it snaps to the terrain point nearest in
                // progressiva whenever the profile has points. With an empty profile it stores
                // null.
                _snapPontoAtual = snapPonto;

                if (snapPonto != null)
                {
                    double canvasX     = snapPonto.Progressiva * _escalaH;
                    double canvasYSnap = BaseYCanvas - ((snapPonto.Cota - _cotaMin) * _escalaH * _escalaV);
                    // A smaller yellow ring marks a plain terrain snap.
                    double rSnap  = 5.0 / _zoomFator;
                    double swSnap = 1.5 / _zoomFator;
                    var ellipse = new Ellipse
                    {
                        Width           = rSnap * 2, Height = rSnap * 2,
                        Stroke          = Brushes.Yellow,
                        StrokeThickness = swSnap, Fill = Brushes.Transparent
                    };
                    Canvas.SetLeft(ellipse, canvasX - rSnap);
                    Canvas.SetTop(ellipse,  canvasYSnap - rSnap);
                    snapCanvas.Children.Add(ellipse);

                    // Prévia da altura da estrutura pendente a partir do ponto do terreno
                    if (_estruturaPendente is { } estrPrev)
                    {
                        double topoPrev = canvasYSnap - (estrPrev.AlturaUtil * _escalaH * _escalaV);
                        snapCanvas.Children.Add(new System.Windows.Shapes.Line
                        {
                            X1 = canvasX, Y1 = canvasYSnap, X2 = canvasX, Y2 = topoPrev,
                            Stroke = new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)),
                            StrokeThickness = 1.0 / _zoomFator
                        });
                    }
                }
            }
        }

        // ── Medição de distância (vertical / horizontal) ──────────────────
        if (_toolAtual == CadTool.MedirDistVertical || _toolAtual == CadTool.MedirDistHorizontal)
        {
            // Nothing is previewed until the first point has been picked.
            if (_medicaoPontoA.HasValue)
            {
                double xMed    = (posCanvas.X - _panOffsetX) / _zoomFator;
                double yMed    = (posCanvas.Y - _panOffsetY) / _zoomFator;
                // Inverse of the profile-to-canvas mapping. Example: BaseYCanvas 500, yMed 300,
                // _escalaH 2, _escalaV 10, _cotaMin 100 gives 100 + 200 / 20 = 110.
                double progMed = xMed / _escalaH;
                double cotaMed = _cotaMin + (BaseYCanvas - yMed) / (_escalaH * _escalaV);
                bool   vertical = _toolAtual == CadTool.MedirDistVertical;

                // Clearing removes the point-A marker too, so it is redrawn before the live
                // result.
                snapCanvas.Children.Clear();
                DesenharMarcadorMedicao(_medicaoPontoA.Value.Item1, _medicaoPontoA.Value.Item2);
                DesenharResultadoMedicao(_medicaoPontoA.Value, (progMed, cotaMed), vertical);
            }
        }
    }

    private void CadArea_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // Mouse up only ends a pan and releases the mouse capture on cadBorder; other tools are
        // not handled here.
        if (_isPanning)
        {
            _isPanning = false;
            cadBorder.ReleaseMouseCapture();
        }
    }

    // ── Zoom ──────────────────────────────────────────────────────────────────
    private void AplicarZoom(double fator, double centroX, double centroY)
    {
        // A step that would leave the range ZoomMin to ZoomMax is dropped whole rather than
        // clamped, so offsets and status stay unchanged.
        double novoZoom = _zoomFator * fator;
        if (novoZoom < ZoomMin || novoZoom > ZoomMax)
        {
            return;
        }

        // Keeps the screen point (centroX, centroY) fixed under the zoom: the new offset is centro
        // - fator * (centro - old offset). Example: zoom 1, offset 0, centre 200, fator 2 gives
        // offset -200, and canvas point 200 maps to 2 * 200 - 200 = 200.
        _panOffsetX = centroX - (fator * (centroX - _panOffsetX));
        _panOffsetY = centroY - (fator * (centroY - _panOffsetY));
        _zoomFator = novoZoom;

        AplicarTransform();
        AtualizarStatusZoom();
    }

    /// <summary>
    ///     Aplica Zoom e Pan nas transformacoes de escala e deslocamento do canvas.
    /// </summary>
    private void AplicarTransform()
    {
        // Runs LimparMarcadoresTracaoVao before applying the transform, on every zoom and every
        // pan step.
        LimparMarcadoresTracaoVao();
        cadScale.ScaleX = _zoomFator;
        cadScale.ScaleY = _zoomFator;
        cadTranslate.X  = _panOffsetX;
        cadTranslate.Y  = _panOffsetY;
        // Coluna esquerda de cotas: acompanha zoom/pan verticalmente, fixa horizontalmente
        faixaScale.ScaleX = _zoomFator;
        // Only the X scale and X offset of the quota column are set here; its Y components are not
        // touched by this method.
        faixaTranslate.X  = _panOffsetX;
    }

    /// <summary>
    ///     Atualiza o texto exibido na barra de status com o zoom atual.
    /// </summary>
    private void AtualizarStatusZoom()
    {
        // Example: a factor of 1.5 shows "Zoom: 150%".
        txtZoomBar.Text = $"Zoom: {_zoomFator * 100:F0}%";
    }

    /// <summary>
    ///     Atualiza barra de status do Canvas.
    /// </summary>
    /// <param name="msg"></param>
    private void SetStatus(string msg)
    {
        txtStatusBar.Text = msg;
    }

    // ── Helpers de formatação — um único ponto de verdade para decimal e string
    private static double ParseCampo(string texto)
    {
        // The text must not be null. A comma becomes the decimal point only when there is no dot,
        // so "1,5" reads 1.5, while "1.234,5" keeps both and fails to parse.
        texto = texto.Trim();
        // Aceita vírgula ou ponto como separador decimal, normalizando para ponto
        if (texto.Contains(',') && !texto.Contains('.'))
        {
            texto = texto.Replace(',', '.');
        }

        // The TryParse result is ignored: on failure v is left at 0, so invalid text reads as 0.
        double.TryParse(texto, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out double v);
        return v;
    }

    private static string FormatCampo(double valor)
    {
        // Invariant culture always writes a dot as the decimal separator, which ParseCampo reads
        // back.
        return valor.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // ── API pública para BarraEdicaoWindow ────────────────────────────────────
    public List<string> GetNomesTramos() => _tramosLocados.Select(t => t.NomeTramo).ToList();
    /// <summary>
    /// Returns the live profile instance, not a copy.
    /// </summary>
    public PerfilData? PerfilAtual => _perfilAtual;
    public string TramoAtivoNome => _tramoAtual;

    /// <summary>Cria um tramo programaticamente (bypass do popup CriarTramoWindow).</summary>
    public void CriarTramoAutomatico(string nomeTramo, string criterio, List<EstruturaLocada> estruturas)
    {
        // The same list instance is held by _estruturasLocadas and by the new TramoLocado, so
        // later edits through either one reach both. This is also what the reference check in
        // MouseMove depends on.
        _tramoAtual      = nomeTramo;
        _criterioTramo   = criterio;
        _estruturasLocadas = estruturas;
        // The next number follows the highest existing one, not the count. Example: numbers 1, 2
        // and 5 give 6.
        _numEstrAtual    = estruturas.Count > 0
            ? estruturas.Max(e => e.Numero) + 1
            : 1;

        // An older tramo with the same name is removed first, so names stay unique. The
        // replacement goes to the end of the list.
        _tramosLocados.RemoveAll(t => t.NomeTramo == _tramoAtual);
        _tramosLocados.Add(new TramoLocado
        {
            NomeTramo  = _tramoAtual,
            Criterio   = _criterioTramo,
            Estruturas = _estruturasLocadas
        });

        // Saved to disk before redrawing, so the file already holds the new tramo when the bar
        // opens.
        PlotacaoService.Salvar(CaminhoTramosAtivo, _tramoAtual, _criterioTramo, _estruturasLocadas);

        DesenharEstruturas();
        lblTramoAtivoVal.Text = _tramoAtual;
        SetStatus(
            $"Tramo \"{_tramoAtual}\" locado automaticamente com {estruturas.Count} estruturas.");
        AbrirBarraEdicao();
    }

    /// <summary>Cria múltiplos tramos a partir do resultado do LocarTramoAutomatico.</summary>
    public void CriarTramosAutomaticos(
        List<(string Nome, List<EstruturaLocada> Estruturas)> tramos,
        string criterio)
    {
        // Empty input returns early and leaves the active tramo and the drawing unchanged.
        if (tramos.Count == 0) return;

        foreach (var (nome, estrs) in tramos)
        {
            // If the same name appears twice in the input, the later entry replaces the earlier
            // one, both in memory and in the save.
            _tramosLocados.RemoveAll(t => t.NomeTramo == nome);
            _tramosLocados.Add(new TramoLocado { NomeTramo = nome, Criterio = criterio, Estruturas = estrs });
            PlotacaoService.Salvar(CaminhoTramosAtivo, nome, criterio, estrs);
        }

        // Ativar o último tramo locado
        var (ultimoNome, ultimoEstrs) = tramos[^1];
        // The last tuple in the input becomes the active tramo.
        _tramoAtual        = ultimoNome;
        _criterioTramo     = criterio;
        _estruturasLocadas = ultimoEstrs;
        _numEstrAtual      = ultimoEstrs.Count > 0 ? ultimoEstrs.Max(e => e.Numero) + 1 : 1;

        DesenharEstruturas();
        lblTramoAtivoVal.Text = _tramoAtual;
        // The total counts every input entry, including any that a later duplicate name replaced.
        int totalEstrs = tramos.Sum(t => t.Estruturas.Count);
        SetStatus($"{tramos.Count} tramo(s) locado(s) automaticamente com {totalEstrs} estruturas no total.");
        AbrirBarraEdicao();
    }

    /// <summary>
    /// Aplica TracaoManualOverride ao tramo ativo e recarrega o desenho.
    /// TracaoManualOverride == null → volta ao cálculo analítico.
    /// </summary>
    public void RecarregarDesenho(double? tracaoManualAtiva = null, CaboSelecionadoTramo cabo = CaboSelecionadoTramo.Condutor1)
    {
        // With no active tramo, the override is neither stored nor saved, but the canvas is still
        // redrawn and the status still reports it.
        var tramo = GetTramoAtivo();
        if (tramo != null)
        {
            // The default branch covers Condutor1 and any other value.
            switch (cabo)
            {
                case CaboSelecionadoTramo.Condutor2: tramo.TracaoManualOverrideCirc2 = tracaoManualAtiva; break;
                case CaboSelecionadoTramo.PR1:       tramo.TracaoManualOverridePR1   = tracaoManualAtiva; break;
                case CaboSelecionadoTramo.PR2:       tramo.TracaoManualOverridePR2   = tracaoManualAtiva; break;
                default:                             tramo.TracaoManualOverride       = tracaoManualAtiva; break;
            }
            // The full save writes all four overrides, so setting one cable keeps the other three.
            PlotacaoService.Salvar(CaminhoTramosAtivo, tramo.NomeTramo, tramo.Criterio,
                tramo.Estruturas, tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2,
                tramo.TracaoManualOverride, tramo.TracaoManualOverrideCirc2,
                tramo.TracaoManualOverridePR1, tramo.TracaoManualOverridePR2);
        }
        // Clears rompimentoCanvas before DesenharEstruturas runs.
        rompimentoCanvas.Children.Clear();
        DesenharEstruturas();
        var cabLabel = cabo == CaboSelecionadoTramo.Condutor2 ? " (circuito 2)" : cabo == CaboSelecionadoTramo.PR1 ? " (PR1)" : cabo == CaboSelecionadoTramo.PR2 ? " (PR2)" : "";
        SetStatus(tracaoManualAtiva.HasValue
            ? $"Desenho recarregado — tramo \"{_tramoAtual}\"{cabLabel} com tração manual de {tracaoManualAtiva.Value:F2} kgf."
            : $"Desenho recarregado — tramo \"{_tramoAtual}\"{cabLabel}.");
    }

    /// <summary>Retorna o tramo ativo (ou null se nenhum corresponder ao nome atual).</summary>
    public TramoLocado? GetTramoAtivo() => _tramosLocados.FirstOrDefault(t => t.NomeTramo == _tramoAtual);

    public void SetTramoAtivo(string nome)
    {
        // An unknown name returns silently, leaving the active tramo as it was. This method does
        // not redraw.
        var tramo = _tramosLocados.FirstOrDefault(t => t.NomeTramo == nome);
        if (tramo == null) return;
        _tramoAtual        = tramo.NomeTramo;
        _criterioTramo     = tramo.Criterio;
        _estruturasLocadas = tramo.Estruturas;
        _numEstrAtual      = _estruturasLocadas.Count > 0 ? _estruturasLocadas.Max(e => e.Numero) + 1 : 1;
        lblTramoAtivoVal.Text = _tramoAtual;
        SetStatus($"Tramo \"{_tramoAtual}\" selecionado para edição.");
    }

    /// <summary>Exibe (ou reativa) a Barra de Edição a partir de qualquer estado do programa.</summary>
    public void AbrirBarraEdicao()
    {
        // A window that is still visible is reused and refreshed. One that was closed or hidden is
        // replaced by a new instance.
        if (_barraEdicao != null && _barraEdicao.IsVisible)
        {
            _barraEdicao.AtualizarListaTramos();
            _barraEdicao.Focus();
            return;
        }

        _barraEdicao = new BarraEdicaoWindow(this) { Owner = this };
        // The Closed handler is hooked before Show.
        RegistrarFechamentoBarraEdicao(_barraEdicao);
        _barraEdicao.Show();
    }

    private void RegistrarFechamentoBarraEdicao(BarraEdicaoWindow barra)
    {
        barra.Closed += (_, _) =>
        {
            // The reference check stops the closing of an older window from clearing a newer one
            // held in _barraEdicao.
            if (ReferenceEquals(_barraEdicao, barra))
            {
                _barraEdicao = null;
                btnVoltarInsercao.Visibility = Visibility.Collapsed;
            }
        };
    }

    private void RegistrarFechamentoJanInserir(InserirEstruturaWindow janela)
    {
        janela.Closed += (_, _) =>
        {
            // Same guard as the edit bar: only the window currently held in _janInserir clears the
            // field and hides btnVoltarInsercao.
            if (ReferenceEquals(_janInserir, janela))
            {
                _janInserir = null;
                btnVoltarInsercao.Visibility = Visibility.Collapsed;
            }
        };
    }

    /// <summary>Ativa um tramo existente e abre a janela de inserção diretamente nele.</summary>
    public void AbrirInsercaoNoTramo(TramoLocado tramo)
    {
        // The tramo is activated even when an insertion window is already open; that open window
        // is then left as it is.
        SetTramoAtivo(tramo.NomeTramo);
        if (_janInserir != null && _janInserir.IsVisible)
            return;
        // If SetTramoAtivo found no match, _tramoAtual still holds the previous name, and that
        // name goes to the window.
        _janInserir = new InserirEstruturaWindow(this, _tramoAtual, Globais.CaminhoProjetoAtivo) { Owner = this };
        RegistrarFechamentoJanInserir(_janInserir);
        // Seeds the window with the next number, computed by SetTramoAtivo.
        _janInserir.AtualizarNumero(_numEstrAtual);
        _janInserir.Show();
    }

    // ── Modo de seleção de estrutura para barra de edição ──────────────
    /// <summary>
    /// Ativa o modo de seleção de estrutura. O cursor fica em crosshair;
    /// ao clicar próximo a uma estrutura, chama callback com a estrutura mais próxima.
    /// Escape cancela e limpa o callback.
    /// </summary>
    /// <param name="buscarTodosTramos">
    /// Quando false (padrão), só estruturas do tramo ativo são ativáveis — estruturas
    /// de outros tramos são inativas. Passe true apenas quando a operação exigir
    /// acesso cross-tramo (ex: excluir tramo via barra de edição).
    /// </param>
    public void EntrarModoSelecaoEstrutura(Action<EstruturaLocada, TramoLocado> callback, string instrucao, bool buscarTodosTramos = false)
    {
        // The callback stays stored until CancelarModoEdicao clears it.
        _callbackSelecaoEstrutura   = callback;
        // MouseMove reads this flag to choose between a null filter and the active tramo.
        _selecaoEstruturaTodosTramos = buscarTodosTramos;
        // From the next mouse move on, the nearest structure is ringed in orange.
        _toolAtual                  = CadTool.SelecionarEstrutura;
        cadBorder.Cursor            = Cursors.Hand;
        AtualizarBotoesToolbar();
        SetStatus(instrucao);
    }

    // ── Modo de seleção de tramo para barra de edição (Excluir Tramo) ──────
    public void EntrarModoSelecionarTramo(Action<TramoLocado> callback, string instrucao, TramoLocado? excluir = null)
    {
        // The tramo passed as excluir is kept with the callback and cleared again by
        // CancelarModoEdicao.
        _callbackSelecaoTramo  = callback;
        _tramoExcluirSelecao   = excluir;
        _toolAtual             = CadTool.SelecionarTramo;
        cadBorder.Cursor       = Cursors.Hand;
        AtualizarBotoesToolbar();
        SetStatus(instrucao);
    }

    // ── Modo de seleção por circuito (Alinhar PR(1))
    public void EntrarModoSelecionarCircuito(Action<TramoLocado, CaboSelecionadoTramo> callback, string instrucao)
    {
        // Like the other modes, this stores the callback, sets the tool, cursor, toolbar and
        // status, and leaves any other stored callback as it is.
        _callbackSelecionarCircuito = callback;
        _toolAtual                  = CadTool.SelecionarCircuito;
        cadBorder.Cursor            = Cursors.Hand;
        AtualizarBotoesToolbar();
        SetStatus(instrucao);
    }

    // ── Modo de ajuste gráfico de tração ──────────────────────────────
    public void EntrarModoAjusteGraficoTracao(System.Action<TramoLocado, CaboSelecionadoTramo, PontoPickadoPerfil, PontoPickadoPerfil, CaboModel> callback, string instrucao)
    {
        // The callback receives the tramo, the cable, two picked profile points and a CaboModel.
        _callbackAjusteGraficoClique1 = callback;
        _toolAtual                    = CadTool.AjusteGraficoClique1;
        cadBorder.Cursor              = System.Windows.Input.Cursors.Hand;
        AtualizarBotoesToolbar();
        SetStatus(instrucao);
    }

    /// <summary>
    /// Cancela qualquer modo de seleção em andamento e limpa o callback pendente.
    /// Chamado por Escape e por mudança de modo.
    /// </summary>
    public void CancelarModoEdicao()
    {
        // Resets every stored callback, the pending snaps, the move origin and the measurement
        // start point, so no stale state survives into the next tool.
        _callbackSelecaoEstrutura    = null;
        _selecaoEstruturaTodosTramos = false;
        _callbackPickObstaculo       = null;
        _callbackSelecaoTramo        = null;
        _callbackSelecionarCircuito  = null;
        _callbackAjusteGraficoClique1  = null;
        _callbackPickPontoTramoAuto    = null;
        _callbackPickPontoTracaoVao    = null;
        _tramoExcluirSelecao         = null;
        _snapObstaculoAtual          = null;
        _estruturaMoverOrigem        = null;
        _tramoMoverOrigem            = null;
        _snapPontoAtual              = null;
        _medicaoPontoA               = null;
        // Removes any snap or measurement marker left on screen.
        snapCanvas.Children.Clear();
        // A null cursor drops the local setting, so cadBorder falls back to its inherited cursor.
        cadBorder.Cursor = null;
        // Returns to Select and refreshes the toolbar to match.
        _toolAtual = CadTool.Select;
        AtualizarBotoesToolbar();
    }
}
