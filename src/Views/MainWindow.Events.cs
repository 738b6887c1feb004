/*
 * Handles the drawing-area events of the main window: the grid toggle, the background colour
 * chosen in a dialog and saved to the project settings, wheel zoom, and a single mouse-down
 * handler that dispatches on the current tool. Every click branch turns the screen point into
 * internal canvas coordinates by removing the pan offset and dividing by the zoom factor. It then
 * turns those into a progressive (divide by _escalaH) and an elevation (_cotaMin plus the height
 * above BaseYCanvas divided by _escalaH*_escalaV). One-shot pick tools put the tool back to
 * Select, clear the cursor and take their callback field before invoking it. The branches are
 * tested in order and each returns after handling, so the first matching mode wins and panning is
 * only reached when no earlier branch applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MatPoint = System.Windows.Point;
using MatVector = System.Windows.Vector;

namespace JalsaFen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows or hides the grid canvas to match the checkbox and keeps _mostrarGrade in step,
        /// since other drawing code may read that flag.
        /// </summary>
        private void chkGrade_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return; // Evita erro se acionado pelo XAML antes do InitializeComponent terminar
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as grid off.
            _mostrarGrade = chkGrade.IsChecked == true;
            gradeCanvas.Visibility = _mostrarGrade ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the colour dialog seeded with the current hex. It stops when the dialog is
        /// cancelled or closed, or when it returns no colour.
        /// </summary>
        private void btnCorFundo_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new EscolherCorFundoWindow(_corFundoDesenhoHex) { Owner = this };
            var ok = wnd.ShowDialog();
            if (ok != true || wnd.CorSelecionadaHex == null) return;

            string novaCor = wnd.CorSelecionadaHex;
            // Applies the colour to the canvas first. The project settings are then updated only
            // when a project is open.
            AplicarCorFundoDesenho(novaCor);

            // Settings are loaded, changed and saved again, so the other stored settings are
            // written back unchanged and only CorFundoDesenho is replaced.
            if (!string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                var config = ConfiguracoesService.Carregar(Globais.CaminhoProjetoAtivo);
                config.CorFundoDesenho = novaCor;
                ConfiguracoesService.Salvar(Globais.CaminhoProjetoAtivo, config);
            }
        }

        /// <summary>
        /// Applies a hex colour to the drawing background. If the text does not parse, it returns
        /// without changing either the stored hex or the brush.
        /// </summary>
        private void AplicarCorFundoDesenho(string hex)
        {
            if (!CoresObstaculosService.TentarParseHex(hex, out Color cor)) return;

            // The hex is stored only after a successful parse, so the next colour dialog opens
            // with the colour actually shown.
            _corFundoDesenhoHex = hex;
            cadBorder.Background = new SolidColorBrush(cor);
        }

        // AÇÃO 1: Navegação (zoom com a roda do mouse, preservando o ponto sob o cursor)
        private void CadArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The position is taken relative to cadBorder, the same element the pan offsets refer
            // to, so AplicarZoom can keep that point fixed.
            Point mousePos = e.GetPosition(cadBorder);
            // Wheel up (positive Delta) multiplies the zoom by ZoomStep and wheel down multiplies
            // by its reciprocal. One notch in followed by one notch out returns to the same
            // factor, apart from rounding.
            double zoomMultiplier = e.Delta > 0 ? ZoomStep : (1.0 / ZoomStep);
            AplicarZoom(zoomMultiplier, mousePos.X, mousePos.Y);
        }

        // AÇÃO 2: Clique na área do perfil
        private void CadArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Modo Pick Obstáculo: a progressiva e a cota vêm do snap 2D dentro do tramo, se houver;
            // caso contrário, são calculadas a partir da posição do clique no canvas.
            if (_toolAtual == CadTool.PickObstaculo && e.LeftButton == MouseButtonState.Pressed)
            {
                // Both values are set on every path below, from the 2D snap when there is one and
                // from the raw click otherwise.
                double progPick, yCotaPick;
                // _snapObstaculoAtual is a nullable (prog, cota) pair kept up to date elsewhere
                // while the pointer moves inside a span.
                if (_snapObstaculoAtual.HasValue)
                {
                    progPick = _snapObstaculoAtual.Value.prog;
                    yCotaPick = _snapObstaculoAtual.Value.cota;
                }
                else
                {
                    var pt = e.GetPosition(cadBorder);
                    // Example: pt.X = 500, _panOffsetX = 100 and _zoomFator = 2 give sx = 200;
                    // with _escalaH = 0.5 the progressive is 400.
                    double sxPick = (pt.X - _panOffsetX) / _zoomFator;
                    double syPick = (pt.Y - _panOffsetY) / _zoomFator;
                    progPick = sxPick / _escalaH;
                    // Canvas Y grows downward, so BaseYCanvas - sy is the height above the base
                    // line. Vertical canvas units are _escalaH*_escalaV per metre. Example: a
                    // difference of 60 with _escalaH 0.5 and _escalaV 10 is 12 m above _cotaMin.
                    yCotaPick = _cotaMin + ((BaseYCanvas - syPick) / (_escalaH * _escalaV));
                }

                // Tool, cursor, snap and snap graphics are reset before the callback runs, so the
                // callback starts from a clean Select state and can arm another tool itself.
                _toolAtual = CadTool.Select;
                cadBorder.Cursor = null;
                _snapObstaculoAtual = null;
                snapCanvas.Children.Clear();
                AtualizarBotoesToolbar();
                // The callback is copied and the field cleared before invoking, so it fires once.
                // A callback that arms a new pick is not wiped out afterwards.
                var cb = _callbackPickObstaculo;
                _callbackPickObstaculo = null;
                cb?.Invoke(progPick, yCotaPick);
                // Marking the event handled stops it from routing further, for example to pan
                // handling on parents.
                e.Handled = true;
                return;
            }

            // Modo Pick de Ponto de Tração no vão
            if (_toolAtual == CadTool.PickPontoTracaoVao && e.LeftButton == MouseButtonState.Pressed)
            {
                // This pick uses the raw click position with no snap, converted to progressive and
                // elevation the same way as the obstacle fallback.
                var pt = e.GetPosition(cadBorder);
                double sxPick = (pt.X - _panOffsetX) / _zoomFator;
                double syPick = (pt.Y - _panOffsetY) / _zoomFator;
                double xVao = sxPick / _escalaH;
                double zVao = _cotaMin + ((BaseYCanvas - syPick) / (_escalaH * _escalaV));

                // The marker is drawn before the tool is reset, so it stays visible as feedback
                // for the chosen point.
                DesenharMarcadorTracaoVao(xVao, zVao);

                _toolAtual = CadTool.Select;
                cadBorder.Cursor = null;
                AtualizarBotoesToolbar();
                var cb = _callbackPickPontoTracaoVao;
                _callbackPickPontoTracaoVao = null;
                // UTM coordinates are interpolated from the progressive only; the elevation does
                // not affect them.
                var coords = InterpolateUtm(xVao);
                cb?.Invoke(new PontoPickadoPerfil(xVao, zVao, coords.utmX, coords.utmY));
                e.Handled = true;
                return;
            }

            // Modo Medição de distância vertical ou horizontal (dois cliques)
            if (_toolAtual == CadTool.MedirDistVertical || _toolAtual == CadTool.MedirDistHorizontal)
            {
                // Only the left button measures. Other buttons fall through the remaining checks,
                // so a middle-button drag still pans while measuring.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var pos = e.GetPosition(cadBorder);
                    double sx = (pos.X - _panOffsetX) / _zoomFator;
                    double sy = (pos.Y - _panOffsetY) / _zoomFator;
                    double prog = sx / _escalaH;
                    double cota = _cotaMin + ((BaseYCanvas - sy) / (_escalaH * _escalaV));
                    bool vert = _toolAtual == CadTool.MedirDistVertical;
                    // A null _medicaoPontoA means the first point is still awaited; a stored value
                    // means the next click completes the pair.
                    if (_medicaoPontoA == null)
                    {
                        // Earlier measurement graphics are cleared only when a new pair starts, so
                        // a finished result stays on screen until the next first click.
                        snapCanvas.Children.Clear();
                        _medicaoPontoA = (prog, cota);
                        DesenharMarcadorMedicao(prog, cota);
                    }
                    else
                    {
                        // The direction flag chooses a vertical or horizontal reading. Resetting
                        // point A afterwards lets the tool, which stays active, measure again
                        // straight away.
                        DesenharResultadoMedicao(_medicaoPontoA.Value, (prog, cota), vert);
                        _medicaoPontoA = null;
                    }
                    e.Handled = true;
                    return;
                }
            }

            // Modo Seleção de Estrutura
            if (_toolAtual == CadTool.SelecionarEstrutura && e.LeftButton == MouseButtonState.Pressed)
            {
                // Obter a posição do mouse em relação ao canvas (pan/zoom aplicado por cima)
                var pos = e.GetPosition(cadBorder);
                // Converter posição do mouse de device para coordenada interna do canvas (desfaz o translate do zoom/pan)
                double sx = (pos.X - _panOffsetX) / _zoomFator;

                // Encontrar a estrutura e tramo mais próximos do ponto clicado.
                // A seleção fica restrita ao tramo ativo, a menos que esteja liberada a seleção
                // de torres de todos os tramos.
                TramoLocado tramoRestringir = _selecaoEstruturaTodosTramos ? null : GetTramoAtivo();
                // Only the horizontal canvas position is used, so the match is by distance along
                // the profile. A null tramoRestringir searches every span.
                if (EncontrarEstruturaMaisProxima(sx, out EstruturaLocada estruturaEncontrada, out TramoLocado tramoEncontrado, tramoRestringir)
                    && estruturaEncontrada != null && tramoEncontrado != null)
                {
                    _toolAtual = CadTool.Select;
                    cadBorder.Cursor = null;
                    AtualizarBotoesToolbar();
                    // On a miss the tool stays active and only a status message is shown, so the
                    // user can click again.
                    snapCanvas.Children.Clear();

                    // Chamar callback com os dados da estrutura e tramo
                    var cb = _callbackSelecaoEstrutura;
                    _callbackSelecaoEstrutura = null;
                    cb?.Invoke(estruturaEncontrada, tramoEncontrado);
                }
                else
                {
                    // The message names the active span when selection is limited to it, and shows
                    // a dash when there is no active span.
                    string msg = _selecaoEstruturaTodosTramos
                        ? "Nenhuma estrutura próxima. Clique mais perto de uma torre já locada."
                        : "Nenhuma estrutura do tramo \"" + (GetTramoAtivo()?.NomeTramo ?? "—") + "\" próxima. Clique mais perto de uma torre do tramo ativo.";
                    SetStatus(msg);
                }
                e.Handled = true;
                return;
            }

            // Modo Seleção de Tramo
            if (_toolAtual == CadTool.SelecionarTramo && e.LeftButton == MouseButtonState.Pressed)
            {
                var pos = e.GetPosition(cadBorder);
                double sx = (pos.X - _panOffsetX) / _zoomFator;

                // _tramoExcluirSelecao leaves one span out of the search. It is cleared only after
                // a successful pick, so the exclusion still holds on retries.
                if (EncontrarTramoNaPosicao(sx, out TramoLocado tramoEncontrado, _tramoExcluirSelecao)
                    && tramoEncontrado != null)
                {
                    _toolAtual = CadTool.Select;
                    cadBorder.Cursor = null;
                    AtualizarBotoesToolbar();

                    // Chamar callback com o tramo encontrado
                    var cb = _callbackSelecaoTramo;
                    _callbackSelecaoTramo = null;
                    // The exclusion is cleared before the callback so that a new selection started
                    // from the callback can set its own.
                    _tramoExcluirSelecao = null;
                    cb?.Invoke(tramoEncontrado);
                }
                else
                {
                    SetStatus("Nenhum tramo próximo ao clique. Clique mais perto de uma estrutura ou do cabo.");
                }
                e.Handled = true;
                return;
            }

            // Modo Seleção de Circuito / Ajuste Gráfico (Clique único na catenária)
            if ((_toolAtual == CadTool.SelecionarCircuito || _toolAtual == CadTool.AjusteGraficoClique1) && e.LeftButton == MouseButtonState.Pressed)
            {
                // Both axes are converted here, because finding a cable curve needs the vertical
                // position as well as the progressive.
                var pos = e.GetPosition(cadBorder);
                double sx = (pos.X - _panOffsetX) / _zoomFator;
                double sy = (pos.Y - _panOffsetY) / _zoomFator;

                if (_toolAtual == CadTool.SelecionarCircuito)
                {
                    // The circuit pick returns the span and which cable was hit. On a miss the
                    // tool stays armed for another click.
                    if (EncontrarCircuitoNaPosicao(sx, sy, out TramoLocado tramoEncontrado, out CaboSelecionadoTramo caboEncontrado)
                        && tramoEncontrado != null)
                    {
                        _toolAtual = CadTool.Select;
                        cadBorder.Cursor = null;
                        AtualizarBotoesToolbar();

                        var cb = _callbackSelecionarCircuito;
                        _callbackSelecionarCircuito = null;
                        cb?.Invoke(tramoEncontrado, caboEncontrado);
                    }
                    else
                    {
                        SetStatus("Nenhum tramo próximo ao clique. Clique mais perto de uma estrutura ou do cabo.");
                    }
                }
                else // AjusteGraficoClique1
                {
                    // Besides the span and cable, this search returns the two structures around
                    // the clicked span and the attachment offsets zEsq and zDir on each.
                    if (EncontrarCurvaNaPosicao(sx, sy, out TramoLocado tramoEncontrado, out CaboSelecionadoTramo caboEncontrado, 
                                                out EstruturaLocada estEsq, out EstruturaLocada estDir, out double zEsq, out double zDir) 
                        && tramoEncontrado != null && estEsq != null && estDir != null)
                    {
                        // Descobrir qual critério está relacionado a este cabo clicado
                        string critName = caboEncontrado == CaboSelecionadoTramo.Condutor2 ? tramoEncontrado.CriterioCirc2 : 
                                          (caboEncontrado == CaboSelecionadoTramo.PR1 ? tramoEncontrado.CriterioPR1 : 
                                           (caboEncontrado == CaboSelecionadoTramo.PR2 ? tramoEncontrado.CriterioPR2 : tramoEncontrado.Criterio));
                        
                        // The criterion depends on the cable clicked: second circuit, PR1 or PR2
                        // each have their own, and any other cable uses the span's main criterion.
                        var critModel = CriterioService.Carregar(Globais.CaminhoProjetoAtivo, critName);
                        // The cached cable list used for drawing is used when present; otherwise
                        // the catalogue is loaded. The cable is found by name, and a missing
                        // criterion gives null.
                        CaboModel caboAlvo = critModel == null ? null :
                            (_cabosCacheDesenho ?? CaboCatalogo.Carregar())
                            .FirstOrDefault(c => c.Nome == critModel.CaboSelecionado);

                        // Without the cable the adjustment cannot go on. The tool stays in its
                        // first-click mode and only the status is updated.
                        if (caboAlvo == null)
                        {
                            SetStatus("Não foi possível carregar o cabo do critério dessa catenária.");
                            e.Handled = true;
                            return;
                        }

                        // The attachment height is terrain elevation plus useful height plus the
                        // cable offset. Example: 100 + 15 + 3 gives 118.
                        double alturaUtilY1 = estEsq.CotaTerreno + estEsq.AlturaUtil + zEsq;
                        double alturaUtilY2 = estDir.CotaTerreno + estDir.AlturaUtil + zDir;

                        var coord1 = InterpolateUtm(estEsq.Progressiva);
                        var coord2 = InterpolateUtm(estDir.Progressiva);

                        // The two points are the cable's attachment points on the bounding
                        // structures, not the click position, each with UTM coordinates from its
                        // progressive.
                        var pt1 = new PontoPickadoPerfil(estEsq.Progressiva, alturaUtilY1, coord1.utmX, coord1.utmY);
                        var pt2 = new PontoPickadoPerfil(estDir.Progressiva, alturaUtilY2, coord2.utmX, coord2.utmY);

                        _toolAtual = CadTool.Select;
                        cadBorder.Cursor = null;
                        AtualizarBotoesToolbar();

                        // The callback receives the span, the cable, both attachment points and
                        // the cable data in a single call.
                        var cb = _callbackAjusteGraficoClique1;
                        _callbackAjusteGraficoClique1 = null;
                        cb?.Invoke(tramoEncontrado, caboEncontrado, pt1, pt2, caboAlvo);
                    }
                    else
                    {
                        SetStatus("Nenhuma catenária próxima ao clique. Clique bem sobre um cabo do tramo.");
                    }
                }
                e.Handled = true;
                return;
            }

            // Modo Inserir Esfera (PR1/PR2)
            if (_toolAtual == CadTool.InserirEsfera && e.LeftButton == MouseButtonState.Pressed)
            {
                // The sphere tools convert both axes because the click has to land on a cable
                // curve.
                var pos = e.GetPosition(cadBorder);
                double sx = (pos.X - _panOffsetX) / _zoomFator;
                double sy = (pos.Y - _panOffsetY) / _zoomFator;

                if (EncontrarCurvaNaPosicao(sx, sy, out TramoLocado tramoEncontrado, out CaboSelecionadoTramo caboEncontrado,
                                            out EstruturaLocada estEsq, out EstruturaLocada estDir, out double zEsq, out double zDir)
                    && tramoEncontrado != null && estEsq != null && estDir != null)
                {
                    // Only shield-wire curves (PR1/PR2) accept spheres; the list chosen is that
                    // span's list for the clicked wire.
                    if (caboEncontrado == CaboSelecionadoTramo.PR1 || caboEncontrado == CaboSelecionadoTramo.PR2)
                    {
                        bool isPR1 = caboEncontrado == CaboSelecionadoTramo.PR1;
                        var lista = isPR1 ? tramoEncontrado.EsferasPR1 : tramoEncontrado.EsferasPR2;

                        // A pending quantity above zero selects even distribution; a null or zero
                        // quantity falls back to inserting one sphere at the click.
                        if (_esferaPendenteDistribuirQtd != null && _esferaPendenteDistribuirQtd > 0)
                        {
                            // Distribuição automática no vão clicado: qtd esferas padrão igualmente espaçadas
                            double progEsq = estEsq.Progressiva;
                            double progDir = estDir.Progressiva;
                            int qtd = _esferaPendenteDistribuirQtd.Value;
                            double span = progDir - progEsq;
                            for (int i = 1; i <= qtd; i++)
                            {
                                // Spheres divide the span into qtd+1 equal parts, leaving out the
                                // end structures. Example: progressives 1000 and 1300 with qtd 2
                                // give 1100 and 1200.
                                double prog = progEsq + span * i / (qtd + 1.0);
                                lista.Add(new EsferaSinalizacao { Progressiva = prog, Peso = _esferaPendentePeso, Diametro = _esferaPendenteDiametro });
                            }
                            SetStatus($"{qtd} esferas distribuídas no vão {estEsq.Numero}-{estDir.Numero} ({(isPR1 ? "PR1" : "PR2")}).");
                        }
                        else
                        {
                            // Clique único: insere uma esfera na progressiva do clique
                            double newProg = sx / _escalaH;
                            // A single insert uses the raw click progressive with the pending
                            // weight and diameter. The tool is not reset, so each later click
                            // inserts again with the same settings.
                            lista.Add(new EsferaSinalizacao
                            {
                                Progressiva = newProg,
                                Peso = _esferaPendentePeso,
                                Diametro = _esferaPendenteDiametro
                            });
                            SetStatus($"Esfera inserida no vão {estEsq.Numero}-{estDir.Numero} ({(isPR1 ? "PR1" : "PR2")}).");
                        }

                        // Salvar e desenhar
                        PlotacaoService.Salvar(CaminhoTramosAtivo, tramoEncontrado.NomeTramo, tramoEncontrado.Criterio, 
                                               tramoEncontrado.Estruturas, tramoEncontrado.CriterioPR1, tramoEncontrado.CriterioPR2, 
                                               tramoEncontrado.CriterioCirc2, tramoEncontrado.TracaoManualOverride, 
                                               tramoEncontrado.TracaoManualOverrideCirc2, tramoEncontrado.TracaoManualOverridePR1, 
                                               tramoEncontrado.TracaoManualOverridePR2, tramoEncontrado.EsferasPR1, tramoEncontrado.EsferasPR2);
                        // The whole span, including both sphere lists and its overrides, is saved
                        // to the span file before the profile is redrawn.
                        DesenharEstruturas();

                        // Reexibir janela de esferas
                        _janInserirEsfera?.Show();
                    }
                    else
                    {
                        // The same message is shown whether a non-shield cable or no curve was
                        // hit.
                        SetStatus("Esferas de sinalização só podem ser inseridas no cabo para-raios (PR1/PR2). Clique bem sobre a curva do para-raios.");
                    }
                }
                else
                {
                    SetStatus("Esferas de sinalização só podem ser inseridas no cabo para-raios (PR1/PR2). Clique bem sobre a curva do para-raios.");
                }

                e.Handled = true;
                return;
            }

            // Modo Excluir Esfera (PR1/PR2)
            if (_toolAtual == CadTool.ExcluirEsfera && e.LeftButton == MouseButtonState.Pressed)
            {
                // Deletion finds the curve the same way as insertion but does not need the
                // attachment offsets, so they are discarded.
                var pos = e.GetPosition(cadBorder);
                double sx = (pos.X - _panOffsetX) / _zoomFator;
                double sy = (pos.Y - _panOffsetY) / _zoomFator;

                // Spheres count as inside the span when their progressive lies between the two
                // bounding structures, ends included.
                if (EncontrarCurvaNaPosicao(sx, sy, out TramoLocado tramoEncontrado, out CaboSelecionadoTramo caboEncontrado,
                                            out EstruturaLocada estEsq, out EstruturaLocada estDir, out _, out _)
                    && tramoEncontrado != null && estEsq != null && estDir != null)
                {
                    if (caboEncontrado == CaboSelecionadoTramo.PR1 || caboEncontrado == CaboSelecionadoTramo.PR2)
                    {
                        bool isPR1 = caboEncontrado == CaboSelecionadoTramo.PR1;
                        var lista = isPR1 ? tramoEncontrado.EsferasPR1 : tramoEncontrado.EsferasPR2;

                        // Filtrar esferas deste vão (entre progressivas das estruturas que circundam o vão)
                        var esferasNoVao = lista
                            .Where(x => x.Progressiva >= estEsq.Progressiva && x.Progressiva <= estDir.Progressiva)
                            .ToList();

                        // With no spheres in the span only the status changes and nothing is
                        // saved.
                        if (esferasNoVao.Count == 0)
                        {
                            SetStatus($"Nenhuma esfera no vão {estEsq.Numero}-{estDir.Numero} ({(isPR1 ? "PR1" : "PR2")}).");
                        }
                        else
                        {
                            // The click progressive is worked out here because choosing No removes
                            // the sphere closest to it.
                            double progressivaClick = sx / _escalaH;
                            // Yes removes every sphere in the span, No removes the nearest one,
                            // and Cancel or closing the box changes nothing.
                            var resultado = MessageBox.Show(
                                $"Vão {estEsq.Numero}-{estDir.Numero} ({(isPR1 ? "PR1" : "PR2")}) tem {esferasNoVao.Count} esfera(s).\n\n" +
                                $"Sim = excluir TODAS as esferas deste vão.\n" +
                                $"Não = excluir apenas a esfera mais próxima do clique.",
                                "Excluir esferas do vão",
                                MessageBoxButton.YesNoCancel,
                                MessageBoxImage.Question);

                            bool houveExclusao = false;
                            if (resultado == MessageBoxResult.Yes)
                            {
                                // The loop walks the separate filtered list, so removing from the
                                // span's list does not disturb the enumeration.
                                foreach (var esf in esferasNoVao) lista.Remove(esf);
                                SetStatus($"{esferasNoVao.Count} esfera(s) excluída(s) do vão {estEsq.Numero}-{estDir.Numero}.");
                                houveExclusao = true;
                            }
                            else if (resultado == MessageBoxResult.No)
                            {
                                // First cannot fail because the filtered list is non-empty here;
                                // on equal distances the earlier sphere in list order is removed.
                                var maisProxima = esferasNoVao
                                    .OrderBy(x => Math.Abs(x.Progressiva - progressivaClick))
                                    .First();
                                lista.Remove(maisProxima);
                                SetStatus($"Esfera em Prog. {maisProxima.Progressiva:F1} m excluída.");
                                houveExclusao = true;
                            }

                            // The span is saved and redrawn only when something was actually
                            // removed.
                            if (houveExclusao)
                            {
                                PlotacaoService.Salvar(CaminhoTramosAtivo, tramoEncontrado.NomeTramo, tramoEncontrado.Criterio, 
                                                       tramoEncontrado.Estruturas, tramoEncontrado.CriterioPR1, tramoEncontrado.CriterioPR2, 
                                                       tramoEncontrado.CriterioCirc2, tramoEncontrado.TracaoManualOverride, 
                                                       tramoEncontrado.TracaoManualOverrideCirc2, tramoEncontrado.TracaoManualOverridePR1, 
                                                       tramoEncontrado.TracaoManualOverridePR2, tramoEncontrado.EsferasPR1, tramoEncontrado.EsferasPR2);
                                DesenharEstruturas();
                            }
                        }
                    }
                    else
                    {
                        // Clicking a conductor and missing every curve both end here with the same
                        // guidance message.
                        SetStatus("Clique bem sobre a curva do cabo para-raios (PR1/PR2) para excluir esferas.");
                    }
                }
                else
                {
                    SetStatus("Clique bem sobre a curva do cabo para-raios (PR1/PR2) para excluir esferas.");
                }

                e.Handled = true;
                return;
            }

            // Modo Pick Ponto 2 do Mover Estrutura: move a estrutura para a progressiva/cota do snap.
            if (_toolAtual == CadTool.MoverPick2 && e.LeftButton == MouseButtonState.Pressed
                && _snapPontoAtual != null)
            {
                // Moving needs a current terrain snap; a click with no snap falls through to the
                // later checks.
                var snap = _snapPontoAtual;

                // The structure goes to the snapped progressive and elevation. The move origin,
                // snap and graphics are cleared afterwards, ending the move.
                MoverEstruturaParaPonto(snap.Progressiva, snap.Cota);

                _toolAtual = CadTool.Select;
                cadBorder.Cursor = null;
                _estruturaMoverOrigem = null;
                _tramoMoverOrigem = null;
                _snapPontoAtual = null;
                snapCanvas.Children.Clear();
                AtualizarBotoesToolbar();
                e.Handled = true;
                return;
            }

            // Modo Pick Ponto Tramo Auto (criação automática de tramo).
            // O ponto é o snap na superfície do terreno (_snapPontoAtual); captura a
            // progressiva/cota/UTM e entrega ao callback.
            if (_toolAtual == CadTool.PickPontoTramoAuto && e.LeftButton == MouseButtonState.Pressed
                && _snapPontoAtual != null)
            {
                // The terrain snap gives the progressive and elevation directly; UTM is
                // interpolated from the progressive.
                var ponto = _snapPontoAtual;
                var coords = InterpolateUtm(ponto.Progressiva);

                _toolAtual = CadTool.Select;
                cadBorder.Cursor = null;
                _snapPontoAtual = null;
                snapCanvas.Children.Clear();
                AtualizarBotoesToolbar();
                var cb = _callbackPickPontoTramoAuto;
                _callbackPickPontoTramoAuto = null;
                // The picked point is passed as one value holding progressive, elevation and UTM.
                cb?.Invoke(new PontoPickadoPerfil(ponto.Progressiva, ponto.Cota, coords.utmX, coords.utmY));
                e.Handled = true;
                return;
            }

            // Modo Inserção: Pick da estrutura no mouse-down (clique ÚNICO no canvas).
            // Baseia-se no _snapPontoAtual gerado pelo crosshair em tempo real.
            if (_modoInsercao && e.LeftButton == MouseButtonState.Pressed && _estruturaPendente != null
                && _snapPontoAtual != null)
            {
                // Insertion needs insert mode, a pending structure template and a current snap
                // together; without a snap the click falls through to panning.
                var snapPonto = _snapPontoAtual;
                var coords = InterpolateUtm(snapPonto.Progressiva);
                // The number comes from the insert window when it is open, otherwise from the
                // running counter.
                int numero = _janInserir?.NumeroAtual ?? _numEstrAtual;

                // The new structure copies the pending template's type and geometry and takes its
                // position and terrain elevation from the snap.
                var novaEstrutura = new EstruturaLocada
                {
                    Numero = numero,
                    Tipo = _estruturaPendente.Tipo,
                    AlturaUtil = _estruturaPendente.AlturaUtil,
                    DistF3PR2 = _estruturaPendente.DistF3PR2,
                    DistF3PR1 = _estruturaPendente.DistF3PR1,
                    DistF2F3 = _estruturaPendente.DistF2F3,
                    DistF1F2 = _estruturaPendente.DistF1F2,
                    DistLateralPR2PR3 = _estruturaPendente.DistLateralPR2PR3,
                    DistLateralFase3 = _estruturaPendente.DistLateralFase3,
                    DistLateralFase2 = _estruturaPendente.DistLateralFase2,
                    DistLateralFase1 = _estruturaPendente.DistLateralFase1,
                    Progressiva = snapPonto.Progressiva,
                    CotaTerreno = snapPonto.Cota,
                    UtmX = coords.utmX,
                    UtmY = coords.utmY,
                    AlturaTotalPoste = _estruturaPendente.AlturaTotalPoste,
                    CargaPoste = _estruturaPendente.CargaPoste,
                    ComprimentoIsolador = _estruturaPendente.ComprimentoIsolador,
                    CircuitoDuplo = _estruturaPendente.CircuitoDuplo
                };

                _estruturasLocadas.Add(novaEstrutura);

                // The active span is looked up by name and may be missing, in which case only the
                // overrides step is skipped.
                var tramoAtivo = _tramosLocados.FirstOrDefault(t => t.NomeTramo == _tramoAtual);

                // Inserir uma estrutura invalida os overrides manuais de tração
                // gravados para o layout anterior do tramo.
                if (tramoAtivo != null)
                {
                    // All four tension overrides are cleared together, because they were recorded
                    // for the span's previous structure layout.
                    tramoAtivo.TracaoManualOverride = null;
                    tramoAtivo.TracaoManualOverrideCirc2 = null;
                    tramoAtivo.TracaoManualOverridePR1 = null;
                    tramoAtivo.TracaoManualOverridePR2 = null;
                }

                DesenharEstruturas();

                // The save uses the shared structure list and the current criterion. It passes
                // null for every override and sphere list, and empty names when there is no active
                // span.
                PlotacaoService.Salvar(CaminhoTramosAtivo, _tramoAtual, _criterioTramo, _estruturasLocadas, 
                                      tramoAtivo?.CriterioPR1 ?? "", tramoAtivo?.CriterioPR2 ?? "", 
                                      tramoAtivo?.CriterioCirc2 ?? "", null, null, null, null, null, null);

                // The counter moves one past the number just used, so the next insertion continues
                // the sequence.
                _numEstrAtual = numero + 1;
                snapCanvas.Children.Clear();
                _snapPontoAtual = null;
                _estruturaPendente = null;
                // Insert mode ends after one structure; the insert window is refreshed with the
                // next number and shown again to choose the next one.
                _modoInsercao = false;
                cadBorder.Cursor = null;

                SetStatus($"Estrutura {novaEstrutura.Numero} inserida em Prog. {novaEstrutura.Progressiva:F1} m. Selecione a próxima.");
                _janInserir?.AtualizarNumero(_numEstrAtual);
                _janInserir?.Show();
                e.Handled = true;
                return;
            }

            // Iniciar pan (arrastar) se: botão do meio OU modo Pan OU botão direito no modo Selecionar
            if (_toolAtual == CadTool.Pan ||
                e.MiddleButton == MouseButtonState.Pressed ||
                (e.RightButton == MouseButtonState.Pressed && _toolAtual == CadTool.Select))
            {
                // Panning remembers the start point and captures the mouse, so move and release
                // events still reach cadBorder when the pointer leaves it.
                _isPanning = true;
                _panStart = e.GetPosition(cadBorder);
                cadBorder.CaptureMouse();
                e.Handled = true;
            }
        }
    }
}
