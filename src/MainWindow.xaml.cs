/*
 * Handles leaving crossing edit mode, drawing crossing markers, and drawing the terrain and
 * supporting DXF on the profile canvas of the main window. Every drawer maps profile coordinates
 * to canvas pixels the same way: x = progressiva * _escalaH and y = BaseYCanvas - (cota -
 * _cotaMin) * _escalaH * _escalaV. DesenharTerreno recomputes _cotaMin, so it must run before the
 * DXF and crossing drawers in the same refresh. Leaving edit mode swaps the backed-up main-line
 * state back in and redraws in that order. It then reloads the saved crossings and notifies the
 * editor window that opened the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

using HelixMaterials = HelixToolkit.Wpf.Materials;
using MAICol = System.Windows.Media.Color;

namespace JalsaFen
{
    public partial class MainWindow : Window
    {
        // ══════════════════════════════════════════════════════════════════════
        // TRAVESSIAS — Modo edição
        // ══════════════════════════════════════════════════════════════════════
        public void SairModoEdicaoTravessia()
        {
            // Returns at once outside edit mode, so a second call cannot reapply the backups over
            // the restored state.
            if (!_modoEdicaoTravessia) return;

            // Encerra modos temporários
            if (_modoInsercao) EncerrarModoInsercao();
            // The insertion and editing sub-modes are closed first, while the crossing's own
            // profile and spans are still the active state.
            CancelarModoEdicao();

            // Fecha janelas auxiliares
            _janInserir?.Close(); _barraEdicao?.Close();

            // Antes de restaurar _tramosLocados, captura o primeiro tramo editado
            var tramoIn = _tramosLocados?.FirstOrDefault();

            // Guarda referência ao editor antes de zerar
            var callbackEditor = _travessiaWindowAtiva;

            // Restaura estado original
            _modoEdicaoTravessia = false;
            // Each field comes back from the backup taken when edit mode began. Null span and
            // structure backups become empty lists, so later drawing code can iterate them.
            _perfilAtual         = _perfilAtualBackupTravessia;
            _tramosLocados       = _tramosLocadosBackupTravessia ?? new();
            _tramoAtual          = _tramoAtualBackupTravessia;
            _criterioTramo       = _criterioTramoBackupTravessia;
            _estruturasLocadas   = _estruturasLocadasBackupTravessia ?? new();
            _numEstrAtual        = _numEstrAtualBackupTravessia;
            // The field is cleared here, but the local callbackEditor still holds the window for
            // the notification at the end.
            _travessiaWindowAtiva = null;
            _caminhoTravessiaEmEdicao = "";

            // Esconde banner
            bannerEdicaoTravessia.Visibility = Visibility.Collapsed;

            // Atualiza label do tramo
            lblTramoAtivoVal.Text = string.IsNullOrEmpty(_tramoAtual) ? "—" : _tramoAtual;

            // Recarrega canvas de planta e perfil com o estado restaurado
            snapCanvas.Children.Clear();
            // The snap and rupture overlays and the pending first measurement point belong to the
            // crossing profile, so they are discarded.
            rompimentoCanvas.Children.Clear();
            _medicaoPontoA = null;

            // Carrega o DXF de apoio do novo perfil ANTES de redesenhar
            CarregarDxfApoioPerfilAtual();
            // DesenharTerreno sets _cotaMin, which DesenharDxfApoioPerfil reads. Swapping these
            // two calls would place the DXF with the crossing profile's minimum elevation.
            DesenharTerreno();
            DesenharDxfApoioPerfil();
            // EncaixarPerfil is queued at Render priority instead of called inline, so it runs
            // only after this method has returned to the dispatcher.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(EncaixarPerfil));
            // Reloading also redraws the markers. Edit mode is already off, so every saved
            // crossing is shown rather than only the reference to the main line.
            CarregarTravessiasSalvas();

            // Notifica editor com o primeiro tramo re-locado
            callbackEditor?.NotificarEdicaoConcluida(tramoIn);

            // The editor has already been notified at this point; the status text is the last
            // step.
            SetStatus("Edição de travessia concluída.");
        }

        // ══════════════════════════════════════════════════════════════════════
        // TRAVESSIAS — Persistência e marcadores no perfil
        // ══════════════════════════════════════════════════════════════════════

        /// <summary>
        /// Carrega a lista de travessias do projeto ativo e redesenha os marcadores.
        /// </summary>
        public void CarregarTravessiasSalvas()
        {
            // Without an active project path the list is simply empty and nothing is read from
            // disk.
            _travessias = string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo)
                ? new()
                : TravessiaService.CarregarTodas(Globais.CaminhoProjetoAtivo);
            // The UTM zone comes from the current profile and falls back to 23 when no profile is
            // loaded.
            var zonaUtm = _perfilAtual?.ZonaUtmNumero ?? 23;
            // The 3D and plan views receive the same list and zone before the profile markers are
            // drawn.
            plano3DControl.AtualizarTravessias(_travessias, zonaUtm);
            plantaControl.AtualizarTravessias(_travessias, zonaUtm);
            DesenharMarcadoresTravessias();
        }

        /// <summary>
        /// Desenha marcador laranja de travessia no perfil dos tramos para cada
        /// travessia salva no projeto. Exibe nome e altura calculada do cabo.
        /// </summary>
        private void DesenharMarcadoresTravessias()
        {
            // The canvas is cleared before every guard, so stale markers disappear even when the
            // profile has fewer than two vertices.
            travessiasCanvas.Children.Clear();
            if (_perfilAtual == null || _perfilAtual.Vertices.Count < 2) return;

            // The brush is frozen once and shared by every marker, dot and label drawn in this
            // call.
            var brush = new SolidColorBrush(Color.FromRgb(255, 127, 0));
            brush.Freeze();

            // Editando uma travessia: mostra o marcador do cruzamento com a
            // linha principal (backup) como referência.
            if (_modoEdicaoTravessia)
            {
                // In edit mode the active profile is the crossing itself and the backup is the
                // main line. The only thing drawn is where the two cross.
                var backup = _perfilAtualBackupTravessia;
                if (backup == null || backup.Vertices.Count < 2) return;

                // The main line is passed first, so the second output, prog, is the progressiva
                // along the crossing profile being edited. It therefore matches
                // _perfilAtual.Pontos.
                if (Plano3DGeometriaService.EncontrarCruzamentoAlinhamentos(
                        backup.Vertices, _perfilAtual.Vertices,
                        out _, out double prog, out _, out _, out _, out _))
                {
                    double sx  = prog * _escalaH;
                    // The elevation is that of the terrain point nearest to prog, not an
                    // interpolated value.
                    var cota = PontoMaisProximo(_perfilAtual.Pontos, prog).Cota;

                    DesenharBolinhaTravessia(sx, cota, brush);

                    double syTxt = BaseYCanvas - (cota - _cotaMin) * _escalaH * _escalaV;
                    var lbl = new TextBlock
                    {
                        Text       = "Cruzamento c/ Principal",
                        Foreground = brush,
                        FontSize   = 10,
                        FontWeight = FontWeights.Bold,
                    };
                    Canvas.SetLeft(lbl, sx - 8);
                    Canvas.SetTop(lbl, syTxt - 18);
                    travessiasCanvas.Children.Add(lbl);
                }
                // This return keeps the loop over saved crossings from running while editing.
                return;
            }

            // Fora do modo edição, mostra todos os cruzamentos
            foreach (var tv in _travessias)
            {
                // Crossings whose profile has fewer than two vertices are skipped, as are those
                // whose alignment never meets the main one.
                if (tv.Perfil == null || tv.Perfil.Vertices.Count < 2) continue;
                // progressiva is measured along the main profile and progTravessia along the
                // crossing. The remaining outputs describe the intersection geometry and are used
                // later to turn lateral offsets into progressiva shifts.
                if (!Plano3DGeometriaService.EncontrarCruzamentoAlinhamentos(
                        _perfilAtual.Vertices, tv.Perfil.Vertices,
                        out double progressiva, out double progTravessia,
                        out double eixoProgXP, out double gammaP, out double senN, out double cosN)) continue;

                double sx = progressiva * _escalaH;
                var cotaPontoEixo = PontoMaisProximo(_perfilAtual.Pontos, progressiva).Cota;

                // Heights are computed at the crossing's own progressiva. Each tuple holds a cable
                // elevation and that cable's lateral offset.
                var alturasCabos = CatenariaService.CalcularAlturasCabosTravessia(
                    Globais.CaminhoProjetoAtivo, tv, progTravessia);

                double alturaMaxima;
                double syMin;

                // With no cable heights, a single dot sits on the ground at the axis, and the name
                // label is placed relative to that ground elevation.
                if (alturasCabos.Count == 0)
                {
                    alturaMaxima = cotaPontoEixo;
                    DesenharBolinhaTravessia(sx, alturaMaxima, brush);
                }
                else
                {
                    // The highest cable elevation decides where the crossing name goes, so the
                    // name sits above every dot.
                    alturaMaxima = alturasCabos.Max(c => c.Item1);

                    foreach (var (alturaCabo, afastamentoLateral) in alturasCabos)
                    {
                        // The lateral offset is turned into a progressiva shift along the main
                        // profile. For example, with progressiva 1200 and de 3.5, the dot is drawn
                        // at 1203.5.
                        double de = Plano3DGeometriaService.DesvioProgressivaPorAfastamentoLateral(
                            eixoProgXP, gammaP, senN, cosN, afastamentoLateral);
                        double progDirectrix = progressiva + de;
                        double sxDirectrix   = progDirectrix * _escalaH;
                        // Ground is read at the shifted position, so the yellow line measures
                        // clearance under that particular cable and not under the axis point.
                        var cotaPontoNaDirectrix = PontoMaisProximo(_perfilAtual.Pontos, progDirectrix).Cota;

                        DesenharBolinhaTravessia(sxDirectrix, alturaCabo, brush);
                        DesenharLinhaAlturaTravessia(sxDirectrix, cotaPontoNaDirectrix, alturaCabo);
                    }

                    // The "Projeção no Eixo" label goes 4 px below the axis ground point, away
                    // from the dots drawn above it.
                    double syEixo = BaseYCanvas - (cotaPontoEixo - _cotaMin) * _escalaH * _escalaV;
                    var lblEixo = new TextBlock
                    {
                        Text       = "Projeção no Eixo",
                        Foreground = brush,
                        FontSize   = 8,
                        FontWeight = FontWeights.Normal,
                    };
                    Canvas.SetLeft(lblEixo, sx - 8);
                    Canvas.SetTop(lblEixo,  syEixo + 4);
                    travessiasCanvas.Children.Add(lblEixo);
                }

                // Canvas y grows downward, so the highest elevation gives the smallest y. With
                // _escalaH 0.5, _escalaV 10, _cotaMin 100 and a maximum of 130, y is BaseYCanvas -
                // 150.
                syMin = BaseYCanvas - (alturaMaxima - _cotaMin) * _escalaH * _escalaV;

                var lbl = new TextBlock
                {
                    Text       = tv.Nome,
                    Foreground = brush,
                    FontSize   = 11,
                    FontWeight = FontWeights.Bold,
                };
                Canvas.SetLeft(lbl, sx - 8);
                // The name is placed 20 px above the highest point and 8 px left of the axis x.
                Canvas.SetTop(lbl, syMin - 20);
                travessiasCanvas.Children.Add(lbl);
            }
        }

        /// <summary>Desenha bolinha laranja no canvas (trabalhando em coordenadas de pixel).</summary>
        private void DesenharBolinhaTravessia(double sx, double altura, Brush cor)
        {
            // For example, altura 120 with _cotaMin 100, _escalaH 0.5 and _escalaV 10 gives sy =
            // BaseYCanvas - 100. The 4 px dot is offset by 2 so that it is centred on that point.
            double sy = BaseYCanvas - (altura - _cotaMin) * _escalaH * _escalaV;
            var e = new Ellipse
            {
                Width = 4, Height = 4,
                Fill  = cor,
                Stroke = Brushes.White,
                StrokeThickness = 1
            };
            Canvas.SetLeft(e, sx - 2);
            Canvas.SetTop(e, sy - 2);
            travessiasCanvas.Children.Add(e);
        }

        /// <summary>
        /// Draws a dashed yellow vertical line from the ground at sx up to the cable, plus a
        /// clearance label. Stroke width, dash lengths, font size and label offsets are divided by
        /// _zoomFator to offset the zoom applied to the canvas.
        /// </summary>
        private void DesenharLinhaAlturaTravessia(double sx, double cotaReferencia, double alturaCabo)
        {
            double syReferencia = BaseYCanvas - (cotaReferencia - _cotaMin) * _escalaH * _escalaV;
            double syCabo       = BaseYCanvas - (alturaCabo - _cotaMin) * _escalaH * _escalaV;

            var linha = new Line
            {
                X1 = sx, Y1 = syReferencia,
                X2 = sx, Y2 = syCabo,
                Stroke = Brushes.Yellow,
                StrokeThickness = 1.5 / _zoomFator,
                StrokeDashArray = new System.Windows.Media.DoubleCollection { 4 / _zoomFator, 3 / _zoomFator }
            };
            travessiasCanvas.Children.Add(linha);

            // Label com a altura em metros
            double alturaM = Math.Abs(alturaCabo - cotaReferencia);
            var lblAltura = new TextBlock
            {
                Text       = $"{alturaM:F2} m",
                Foreground = Brushes.Yellow,
                FontSize   = 10 / _zoomFator,
                FontWeight = FontWeights.Bold,
            };
            Canvas.SetLeft(lblAltura, sx + 6 / _zoomFator);
            // The label is centred vertically on the line, 8 zoom-scaled pixels up, so the text
            // sits around the midpoint.
            Canvas.SetTop(lblAltura,  (syReferencia + syCabo) / 2 - 8 / _zoomFator);
            travessiasCanvas.Children.Add(lblAltura);
        }

        /// <summary>
        /// Keeps the UTM polylines and texts in fields, records the DXF path on the profile, and
        /// redraws the plan strip.
        /// </summary>
        public void AtualizarInterferenciasDxf(string caminhoDxf, List<PolilinhaDxf> polilinhasUtm,
                                                List<TextoDxf> textosUtm)
        {
            _interferenciasDxfUtm  = polilinhasUtm;
            _interferenciasTextosUtm = textosUtm;

            // Without a loaded profile the data is held only in memory; the path is not saved
            // anywhere.
            if (_perfilAtual != null)
            {
                _perfilAtual.CaminhoDxfInterferencias = caminhoDxf;
                PerfilService.Salvar(CaminhoTramosAtivo, _perfilAtual);
            }

            DesenharFaixaPlanta();
        }

        // ══════════════════════════════════════════════════════════════════════
        // PERFIL — Desenho e terreno
        // ══════════════════════════════════════════════════════════════════════
        private void DesenharTerreno()
        {
            terrenoCanvas.Children.Clear();
            // The terrain needs at least two points. When it has fewer, the canvas stays empty and
            // _cotaMin keeps its previous value.
            if (_perfilAtual == null || _perfilAtual.Pontos.Count < 2) return;

            var pontos    = _perfilAtual.Pontos;
            // The lowest terrain elevation becomes the shared _cotaMin, so the lowest ground point
            // lands exactly on BaseYCanvas.
            double cotaMin = pontos.Min(p => p.Cota);
            _cotaMin = cotaMin;

            // The grid spans the profile length plus a 100 px margin, for example 5000 m at
            // _escalaH 0.5 gives 2600 px. Its height is fixed at 3000 px.
            double larguraCanvas = _perfilAtual.ExtensaoTotal * _escalaH + 100;
            double alturaCanvas  = 3000;
            DesenharGrade(larguraCanvas, alturaCanvas);

            var brushTerra = new SolidColorBrush(Color.FromRgb(0, 224, 64));
            brushTerra.Freeze();

            // Each pair of consecutive points is joined by one segment, so n points produce n - 1
            // lines.
            for (int i = 0; i < pontos.Count - 1; i++)
            {
                var p1 = pontos[i]; var p2 = pontos[i + 1];
                var linha = new Line
                {
                    X1 = p1.Progressiva * _escalaH, Y1 = BaseYCanvas - (p1.Cota - cotaMin) * _escalaH * _escalaV,
                    X2 = p2.Progressiva * _escalaH, Y2 = BaseYCanvas - (p2.Cota - cotaMin) * _escalaH * _escalaV,
                    Stroke = brushTerra, StrokeThickness = 1.5
                };
                terrenoCanvas.Children.Add(linha);
            }

            // The left and right lateral profiles use the same _cotaMin and base, so they overlay
            // the axis terrain at the same scale.
            DesenharPerfilLateral(terrenoCanvas, _perfilAtual.PontosLateralEsq, System.Windows.Media.Colors.Red, cotaMin, BaseYCanvas);
            DesenharPerfilLateral(terrenoCanvas, _perfilAtual.PontosLateralDir, System.Windows.Media.Colors.Yellow, cotaMin, BaseYCanvas);

            var brushVertice   = new SolidColorBrush(System.Windows.Media.Colors.White);
            brushVertice.Freeze();
            var brushAngulo    = new SolidColorBrush(Color.FromRgb(176, 190, 197));
            brushAngulo.Freeze();

            // Rótulos dos vértices — tamanho configurado em Configurações
            double fsVn  = ParsearFonteConfig(_cfgTexto.TamanhoFonteVerticeNome, 10);
            double fsVa  = ParsearFonteConfig(_cfgTexto.TamanhoFonteVerticeAngulo, 8);

            foreach (var v in _perfilAtual.Vertices)
            {
                double sx = v.Progressiva * _escalaH;
                // Vertices carry only a progressiva, so each is placed on the elevation of the
                // nearest terrain point.
                var pontoNoEixo = PontoMaisProximo(pontos, v.Progressiva);
                double sy = BaseYCanvas - (pontoNoEixo.Cota - cotaMin) * _escalaH * _escalaV;

                var ponto = new Ellipse { Width = 3, Height = 3, Fill = brushVertice, Stroke = brushVertice, StrokeThickness = 1 };
                Canvas.SetLeft(ponto, sx - 1.5);
                Canvas.SetTop(ponto, sy - 1.5);
                terrenoCanvas.Children.Add(ponto);

                var lblNome = new TextBlock { Text = v.Nome, Foreground = brushVertice, FontSize = fsVn, FontWeight = FontWeights.Bold };
                Canvas.SetLeft(lblNome, sx);
                Canvas.SetTop(lblNome, sy + 4);
                terrenoCanvas.Children.Add(lblNome);

                // Vertices with zero deflection get no angle label.
                if (v.AnguloDeflexao != 0)
                {
                    var lblAngulo = new TextBlock { Text = FormatarAnguloDMS(v.AnguloDeflexao), Foreground = brushAngulo, FontSize = fsVa };
                    Canvas.SetLeft(lblAngulo, sx);
                    // The angle sits below the name, at sy + 4 + fsVn + 4. With a name font of 10
                    // that is 18 px below the vertex.
                    Canvas.SetTop(lblAngulo, sy + 4 + fsVn + 4);
                    terrenoCanvas.Children.Add(lblAngulo);
                }
            }

            // Colours are loaded once per redraw and then resolved per obstacle code inside the
            // loop.
            var coresObstaculo = CoresObstaculosService.Carregar(Globais.CaminhoProjetoAtivo);
            foreach (var ob in _perfilAtual.Obstaculos)
            {
                var brushOb = new SolidColorBrush(CoresObstaculosService.ResolverCor(ob.Codigo, coresObstaculo));
                brushOb.Freeze();
                double sx  = ob.Progressiva * _escalaH;
                double sy1 = BaseYCanvas - (ob.Cota - cotaMin) * _escalaH * _escalaV;
                // The vertical line runs from the obstacle's base elevation up to base plus
                // height.
                double sy2 = BaseYCanvas - (ob.Cota + ob.Altura - cotaMin) * _escalaH * _escalaV;

                var linha = new Line { X1 = sx, Y1 = sy1, X2 = sx, Y2 = sy2, Stroke = brushOb, StrokeThickness = 0.4 };
                terrenoCanvas.Children.Add(linha);

                if (!string.IsNullOrEmpty(ob.Descricao))
                {
                    // The -90° rotation turns around the label's top-left corner, so the text
                    // reads upward starting at the obstacle base, 12 px to its left.
                    var lbl = new TextBlock { Text = ob.Descricao, Foreground = brushOb, FontSize = 8, RenderTransform = new RotateTransform(-90) };
                    Canvas.SetLeft(lbl, sx - 12);
                    Canvas.SetTop(lbl, sy1);
                    terrenoCanvas.Children.Add(lbl);
                }
            }

            // Structures are redrawn with every terrain redraw, after _cotaMin has been updated.
            DesenharEstruturas();
        }

        private void DesenharDxfApoioPerfil()
        {
            dxfApoioCanvas.Children.Clear();
            // Nothing is drawn without a profile or when the DXF has neither lines nor texts; the
            // canvas is still cleared.
            if (_perfilAtual == null) return;
            if (_dxfApoioPerfilPolilinhas.Count == 0 &&
                _dxfApoioPerfilTextos.Count == 0) return;

            // A DXF y value is multiplied by the vertical scale and then shifted by offsetCota to
            // give an elevation. For example, y 50 with scale 2 and offset 600 gives 700. That
            // elevation then goes through the shared mapping.
            double offsetProg = _perfilAtual.OffsetProgressivaDxfApoio;
            double offsetCota = _perfilAtual.OffsetCotaDxfApoio;
            double escalaV    = _perfilAtual.EscalaVerticalDxfApoio;

            foreach (var pl in _dxfApoioPerfilPolilinhas)
            {
                // Polylines with fewer than two points are skipped, since they produce no segment.
                if (pl.Pontos.Count < 2) continue;
                // Each polyline and text uses its own RGB colour, so a frozen brush is created per
                // item.
                var brush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(pl.R, pl.G, pl.B));
                brush.Freeze();
                for (int i = 0; i < pl.Pontos.Count - 1; i++)
                {
                    var (x1, y1) = pl.Pontos[i];
                    var (x2, y2) = pl.Pontos[i + 1];
                    var l = new Line
                    {
                        X1 = (x1 + offsetProg) * _escalaH,
                        Y1 = BaseYCanvas - (y1 * escalaV + offsetCota - _cotaMin) * _escalaH * _escalaV,
                        X2 = (x2 + offsetProg) * _escalaH,
                        Y2 = BaseYCanvas - (y2 * escalaV + offsetCota - _cotaMin) * _escalaH * _escalaV,
                        Stroke          = brush,
                        StrokeThickness = 1
                    };
                    dxfApoioCanvas.Children.Add(l);
                }
            }

            foreach (var t in _dxfApoioPerfilTextos)
            {
                var brush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(t.R, t.G, t.B));
                brush.Freeze();
                var lbl = new TextBlock
                {
                    Text       = t.Texto,
                    Foreground = brush,
                    FontSize   = 9
                };
                // The text's top-left corner is placed at its DXF insertion point after the same
                // offsets and scaling as the lines.
                System.Windows.Controls.Canvas.SetLeft(lbl,
                    (t.X + offsetProg) * _escalaH);
                System.Windows.Controls.Canvas.SetTop(lbl,
                    BaseYCanvas - (t.Y * escalaV + offsetCota - _cotaMin) * _escalaH * _escalaV);
                dxfApoioCanvas.Children.Add(lbl);
            }
        }

        private void CarregarDxfApoioPerfilAtual()
        {
            // The lists are reset before any check, so a missing path or file never leaves the
            // previous profile's DXF in place.
            _dxfApoioPerfilPolilinhas = new();
            _dxfApoioPerfilTextos     = new();

            if (_perfilAtual == null ||
                string.IsNullOrEmpty(_perfilAtual.CaminhoDxfApoioPerfil) ||
                !File.Exists(_perfilAtual.CaminhoDxfApoioPerfil)) return;

            // Read errors are swallowed. If the text read throws, the polylines already loaded
            // stay and the texts remain empty.
            try
            {
                _dxfApoioPerfilPolilinhas =
                    InterferenciasDxfService.Carregar(_perfilAtual.CaminhoDxfApoioPerfil);
                _dxfApoioPerfilTextos =
                    InterferenciasDxfService.CarregarTextos(_perfilAtual.CaminhoDxfApoioPerfil);
            }
            catch { }
        }

        /// <summary>
        /// Unlike the loader above, read errors propagate to the caller, and
        /// btnDxfApoioPerfil_Click reports them.
        /// </summary>
        public void AtualizarDxfApoioPerfil(
            string caminhoDxf, double offsetProgressiva,
            double offsetCota, double escalaVertical)
        {
            // An empty path removes the supporting DXF, and the empty path is then saved on the
            // profile.
            if (string.IsNullOrEmpty(caminhoDxf))
            {
                _dxfApoioPerfilPolilinhas = new();
                _dxfApoioPerfilTextos     = new();
            }
            else
            {
                _dxfApoioPerfilPolilinhas =
                    InterferenciasDxfService.Carregar(caminhoDxf);
                _dxfApoioPerfilTextos =
                    InterferenciasDxfService.CarregarTextos(caminhoDxf);
            }

            if (_perfilAtual != null)
            {
                _perfilAtual.CaminhoDxfApoioPerfil      = caminhoDxf;
                _perfilAtual.OffsetProgressivaDxfApoio  = offsetProgressiva;
                _perfilAtual.OffsetCotaDxfApoio         = offsetCota;
                // A zero or negative vertical scale is stored as 1.0, which keeps the DXF from
                // being flattened or flipped.
                _perfilAtual.EscalaVerticalDxfApoio     = escalaVertical <= 0
                    ? 1.0 : escalaVertical;
                PerfilService.Salvar(CaminhoTramosAtivo, _perfilAtual);
            }

            // The in-memory lists are updated and redrawn even when no profile exists to save the
            // offsets on.
            DesenharDxfApoioPerfil();
        }

        private void btnCalcularTracaoVao_Click(object sender, RoutedEventArgs e)
        {
            if (_perfilAtual == null)
            {
                MessageBox.Show("Carregue um perfil antes de calcular a tração do vão.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The window opens non-modally and is owned by this one, so it stays above the main
            // window.
            new CalcularTracaoVaoWindow(this) { Owner = this }.Show();
        }

        private void btnDxfApoioPerfil_Click(object sender, RoutedEventArgs e)
        {
            if (_perfilAtual == null)
            {
                MessageBox.Show("Carregue um perfil antes de inserir o DXF de apoio.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var janela = new InserirDxfApoioPerfilWindow(
                _perfilAtual.CaminhoDxfApoioPerfil,
                _perfilAtual.OffsetProgressivaDxfApoio,
                _perfilAtual.OffsetCotaDxfApoio,
                _perfilAtual.EscalaVerticalDxfApoio)
            {
                Owner = this
            };
            // Anything but a confirmed dialog leaves the current DXF and its offsets untouched.
            if (janela.ShowDialog() != true) return;

            try
            {
                AtualizarDxfApoioPerfil(janela.CaminhoDxf, janela.OffsetProgressiva,
                                        janela.OffsetCota, janela.EscalaVertical);

                if (!string.IsNullOrEmpty(janela.CaminhoDxf))
                {
                    // The view is fitted only when a file was chosen. The extra hint appears only
                    // when the fit actually moved the view.
                    bool centralizado = EncaixarDxfApoioPerfil();
                    MessageBox.Show(
                        $"DXF de apoio carregado.\nLinhas: {_dxfApoioPerfilPolilinhas.Count} · Textos: {_dxfApoioPerfilTextos.Count}"
                        + (centralizado
                            ? "\n\nA visão foi centralizada no arquivo inserido — use \"Encaixar na tela\" para voltar ao perfil principal."
                            : ""),
                        "DXF de Apoio", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading, saving or fitting ends up here as a message box.
                MessageBox.Show("Erro ao carregar DXF de apoio:\n" + ex.Message, "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Ajusta zoom e pan para enquadrar o DXF de apoio do perfil.
        /// Retorna false se não houver conteúdo ou área visível.
        /// </summary>
        private bool EncaixarDxfApoioPerfil()
        {
            // Returns false without changing zoom or pan when there is nothing to frame.
            if (_perfilAtual == null) return false;
            if (_dxfApoioPerfilPolilinhas.Count == 0 &&
                _dxfApoioPerfilTextos.Count == 0) return false;

            double offsetProg     = _perfilAtual.OffsetProgressivaDxfApoio;
            double offsetCota     = _perfilAtual.OffsetCotaDxfApoio;
            double escalaVertical = _perfilAtual.EscalaVerticalDxfApoio;

            // The bounds start inverted, so the first point considered sets them all.
            double xMin = double.MaxValue, xMax = double.MinValue;
            double yMin = double.MaxValue, yMax = double.MinValue;

            // Uses the same mapping as DesenharDxfApoioPerfil, so the bounds are in canvas units
            // before zoom and pan are applied.
            void Considerar(double x, double y)
            {
                double px = (x + offsetProg) * _escalaH;
                double py = BaseYCanvas - (y * escalaVertical + offsetCota - _cotaMin) * _escalaH * _escalaV;
                if (px < xMin) xMin = px;
                if (px > xMax) xMax = px;
                if (py < yMin) yMin = py;
                if (py > yMax) yMax = py;
            }

            foreach (var pl in _dxfApoioPerfilPolilinhas)
                foreach (var (x, y) in pl.Pontos)
                    Considerar(x, y);

            foreach (var t in _dxfApoioPerfilTextos)
                Considerar(t.X, t.Y);

            // The bounds are still inverted only when no point was seen, for example when every
            // polyline is empty and there are no texts.
            if (xMin > xMax) return false;

            // A minimum of 1 avoids dividing by zero when the content is a single point or a
            // perfectly flat line.
            double larguraConteudo = Math.Max(xMax - xMin, 1);
            double alturaConteudo  = Math.Max(yMax - yMin, 1);
            // 48 leaves a 24 px margin on each side; the pan formulas add the 24 back.
            double larguraUtil     = cadBorder.ActualWidth  - 48;
            double alturaUtil      = cadBorder.ActualHeight - 48;
            if (larguraUtil < 1 || alturaUtil < 1) return false;

            // The smaller ratio lets both dimensions fit, and the result is then clamped to
            // ZoomMin..ZoomMax.
            double zoom = Math.Min(larguraUtil / larguraConteudo, alturaUtil / alturaConteudo);
            zoom = Math.Max(ZoomMin, Math.Min(ZoomMax, zoom));

            _zoomFator  = zoom;
            // Screen x is canvas x times zoom plus pan. With larguraUtil 952, a width of 400, xMin
            // 1000 and zoom 2, pan is -1900, so xMin lands at 100, centred inside the margin.
            _panOffsetX = 24 + (larguraUtil - larguraConteudo * zoom) / 2 - xMin * zoom;
            _panOffsetY = 24 + (alturaUtil  - alturaConteudo  * zoom) / 2 - yMin * zoom;
            AplicarTransform();
            AtualizarStatusZoom();
            return true;
        }
    }
}
