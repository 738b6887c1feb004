/*
 * Floating edit toolbar that drives a MainWindow: it lists the tramos, shows the traction of the
 * selected cable of the active tramo, and turns button clicks into calls on the main window. Most
 * actions either work on the active tramo right away or put the main window into a pick mode with
 * a callback that runs when the user clicks in the profile. One field holds the selected cable,
 * and the display, the reload and the pick callbacks all share it; a change of tramo selection
 * resets it to conductor 1. Some flows hide this window while picking, and the close button and
 * the Closing handler both end the main window's edit mode, with a guard so this happens only
 * once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Linq;

namespace JalsaFen
{
    public partial class BarraEdicaoWindow : Window
    {
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Set by the close button just before Close so the Closing handler does not cancel the
        /// edit mode a second time.
        /// </summary>
        private bool _encerrando = false;
        /// <summary>
        /// Which cable of the active tramo the traction fields refer to; AtualizarTracaoAtual falls
        /// back to Condutor1 when the tramo has no criterion for the chosen cable.
        /// </summary>
        private CaboSelecionadoTramo _caboSelecionado = CaboSelecionadoTramo.Condutor1;

        public BarraEdicaoWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            // Owned by the main window, so it stays above it, and placed 8 units right of and
            // below the main window's top-left corner.
            Owner = mainWindow;
            Left = mainWindow.Left + 8;
            Top = mainWindow.Top + 8;
            AtualizarListaTramos();
        }

        // ==================== TRAMOS ====================

        public void AtualizarListaTramos()
        {
            var nomes = _mainWindow.GetNomesTramos();
            // Clearing ItemsSource first forces the combo to rebind even when the same collection
            // instance comes back.
            cmbTramo.ItemsSource = null;
            cmbTramo.ItemsSource = nomes;
            var ativo = _mainWindow.TramoAtivoNome;
            // Keeps the active tramo selected if it is still in the list, otherwise selects the
            // last name; an empty list leaves nothing selected. When the selection really changes,
            // SelectionChanged makes that name active and resets the cable to conductor 1.
            if (!string.IsNullOrEmpty(ativo) && nomes.Contains(ativo))
                cmbTramo.SelectedItem = ativo;
            else if (nomes.Count > 0)
                cmbTramo.SelectedIndex = nomes.Count - 1;
            // Refreshes the traction even when the selection did not change and no event fired.
            AtualizarTracaoAtual();
        }

        public void AtualizarTracaoAtual()
        {
            var tramo = _mainWindow.GetTramoAtivo();
            // The suffix exists only for conductor 2, PR1 or PR2 when the tramo has a non-empty
            // criterion for that cable; a null tramo or any other case gives an empty suffix.
            var sufixo = _caboSelecionado switch
            {
                CaboSelecionadoTramo.Condutor2 when !string.IsNullOrEmpty(tramo?.CriterioCirc2) => " (Circ.2)",
                CaboSelecionadoTramo.PR1 when !string.IsNullOrEmpty(tramo?.CriterioPR1) => " (PR1)",
                CaboSelecionadoTramo.PR2 when !string.IsNullOrEmpty(tramo?.CriterioPR2) => " (PR2)",
                _ => "",
            };
            // An empty suffix means conductor 1 or a cable without a criterion, so the selection
            // falls back to conductor 1. For example, PR1 chosen on a tramo without CriterioPR1
            // shows "Tração:" and the conductor 1 values.
            if (sufixo.Length == 0)
                _caboSelecionado = CaboSelecionadoTramo.Condutor1;
            lblTracaoLabel.Text = "Tração" + sufixo + ":";
            lblTracaoManualLabel.Text = "Tração Manual" + sufixo + ":";
            var tracao = _mainWindow.ObterTracaoTramoAtivo(_caboSelecionado);
            // A null traction from the main window shows a dash instead of a number.
            txtTracaoAtual.Text = tracao.HasValue ? $"{tracao.Value:F2} kgf" : "—";
            // Manual override for the same cable; conductor 1 and every fallback read
            // TracaoManualOverride.
            var tracaoManual = _caboSelecionado switch
            {
                CaboSelecionadoTramo.Condutor2 => tramo?.TracaoManualOverrideCirc2,
                CaboSelecionadoTramo.PR1 => tramo?.TracaoManualOverridePR1,
                CaboSelecionadoTramo.PR2 => tramo?.TracaoManualOverridePR2,
                _ => tramo?.TracaoManualOverride,
            };
            // Written in invariant culture, so 850.5 becomes "850.50", which btnRecarregar_Click
            // parses back; when there is no override the field stays blank.
            txtTracaoManual.Text = tracaoManual.HasValue
                ? tracaoManual.Value.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
                : "";
        }

        private void cmbTramo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a string selection is made active. The cable choice resets in every case
            // because the new tramo may lack the previous cable.
            if (cmbTramo.SelectedItem is string nome)
                _mainWindow.SetTramoAtivo(nome);
            _caboSelecionado = CaboSelecionadoTramo.Condutor1;
            AtualizarTracaoAtual();
        }

        private void btnSelecTramo_Click(object sender, RoutedEventArgs e)
        {
            // The callback gets the clicked tramo and cable. Selecting the tramo fires
            // SelectionChanged, which resets the cable, so the picked cable has to be assigned
            // after it and the display refreshed last.
            _mainWindow.EntrarModoSelecionarCircuito((tramo, cabo) =>
            {
                cmbTramo.SelectedItem = tramo.NomeTramo;
                _caboSelecionado = cabo;
                AtualizarTracaoAtual();
            }, "Clique em uma estrutura ou num cabo (condutor 1, condutor 2, PR1 ou PR2) do tramo que deseja selecionar.");
        }

        // ==================== EDICAO ====================

        private void btnInserir_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            if (tramo is null) { MessageBox.Show("Nenhum tramo ativo. Selecione um tramo na lista.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            _mainWindow.AbrirInsercaoNoTramo(tramo);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the picked structure, and the main window gets the new structure
            // only when the dialog returns true with a non-null EstruturaEditada.
            _mainWindow.EntrarModoSelecaoEstrutura((est, tramo) =>
            {
                var dlg = new EditarEstruturaDialog(est, Globais.CaminhoProjetoAtivo) { Owner = _mainWindow };
                if (dlg.ShowDialog() == true && dlg.EstruturaEditada is not null)
                    _mainWindow.AtualizarEstrutura(est, dlg.EstruturaEditada, tramo);
            }, "Clique em uma estrutura no perfil para editar.");
        }

        private void btnDeletar_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.EntrarModoSelecaoEstrutura((est, tramo) =>
            {
                // Deletion needs an explicit Yes; the prompt shows Numero, Tipo and Progressiva
                // with one decimal.
                var confirm = MessageBox.Show(
                    $"Deletar estrutura {est.Numero} ({est.Tipo}) — Prog. {est.Progressiva:F1} m?",
                    "Confirmar exclusão", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm == MessageBoxResult.Yes)
                    _mainWindow.DeletarEstrutura(est, tramo);
            }, "Clique em uma estrutura no perfil para deletar.");
        }

        private void btnMover_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.EntrarModoSelecaoEstrutura((est, tramo) =>
            {
                _mainWindow.EntrarModoMoverEstrutura(est, tramo);
            }, "Clique na estrutura que deseja mover de posição.");
        }

        private void btnInserirEsfera_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            // && binds tighter than ||, so this rejects a missing tramo or a tramo whose PR1 and
            // PR2 criteria are both empty; one configured PR cable is enough.
            if (tramo == null || string.IsNullOrEmpty(tramo.CriterioPR1) && string.IsNullOrEmpty(tramo.CriterioPR2))
            { MessageBox.Show("O tramo ativo não tem cabo para-raios (PR1/PR2) configurado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Opened with Show, not ShowDialog, so the toolbar stays usable while it is open.
            new InserirEsferaWindow(_mainWindow) { Owner = _mainWindow }.Show();
        }

        private void btnExcluirEsfera_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.EntrarModoExcluirEsfera();
        }

        private void btnCriterio_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            if (tramo is null) { MessageBox.Show("Nenhum tramo ativo. Selecione um tramo na lista.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            var dlg = new EditarCriterioTramoWindow(_mainWindow, tramo) { Owner = _mainWindow };
            dlg.ShowDialog();
        }

        private void btnRenumerar_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            // An empty tramo is refused too, since it has nothing to renumber.
            if (tramo is null || tramo.Estruturas.Count == 0)
            { MessageBox.Show("Nenhuma estrutura no tramo ativo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            var dlg = new InputDialog("Renumerar Tramo", $"Número inicial para o tramo \"{tramo.NomeTramo}\":", "1") { Owner = _mainWindow };
            if (dlg.ShowDialog() != true) return;
            // The dialog starts at "1". Text that is not an integer, or any value below 1 such as
            // "0" or "-3", is refused and nothing is renumbered.
            if (!int.TryParse(dlg.Valor, out var numInicial) || numInicial < 1)
            { MessageBox.Show("Informe um número inteiro positivo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            _mainWindow.RenumerarTramo(tramo, numInicial);
        }

        // ==================== ROMPIMENTO ====================

        private void btnDesmembrar_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            // The count check applies to the active tramo, but the split uses the tramo and
            // structure the click callback reports.
            if (tramo == null || tramo.Estruturas.Count < 3)
            {
                MessageBox.Show("Selecione um tramo ativo com ao menos 3 estruturas para poder desmembrá-lo.",
                    "Desmembrar Tramo", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _mainWindow.EntrarModoSelecaoEstrutura((est, tramoSel) =>
            {
                _mainWindow.DesmembrarTramo(tramoSel, est);
            },
            "Clique na estrutura onde o tramo será dividido em dois.");
        }

        private void btnUnir_Click(object sender, RoutedEventArgs e)
        {
            var tramoAtivo = _mainWindow.GetTramoAtivo();
            if (tramoAtivo == null)
            {
                MessageBox.Show("Nenhum tramo ativo. Selecione um tramo na lista.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The active tramo is captured now and also passed to the pick mode; the callback
            // joins it with whichever other tramo is clicked.
            _mainWindow.EntrarModoSelecionarTramo((tramoOutro) =>
            {
                _mainWindow.UnirTramos(tramoAtivo, tramoOutro);
            }, "Clique em uma estrutura ou no cabo do outro tramo que deseja unir ao ativo.", tramoAtivo);
        }

        private void btnRompimento_Click(object sender, RoutedEventArgs e)
        {
            var tramo = _mainWindow.GetTramoAtivo();
            // Needs at least two structures and an open project path, and that path goes both to
            // the parameter dialog and to the calculation.
            if (tramo == null || tramo.Estruturas.Count < 2)
            { MessageBox.Show("Selecione um tramo com ao menos 2 estruturas locadas.", "Rompimento", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            { MessageBox.Show("Nenhum projeto aberto.", "Rompimento", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            var dlgParams = new RompimentoParamsWindow(Globais.CaminhoProjetoAtivo) { Owner = _mainWindow };
            // Cancelling the parameter dialog stops before any mode change.
            if (dlgParams.ShowDialog() != true) return;

            // Captura variáveis antes do callback assíncrono
            var compCad = dlgParams.CompCad;
            var pesoCad = dlgParams.PesoCad;
            var distSeg = dlgParams.DistSeg;

            // Mostra o botão de voltar à barra, oculta a barra e coloca o
            // MainWindow em modo pick do obstáculo no perfil.
            _mainWindow.MostrarBotaoVoltarBarra(this);
            // The window hides while the user picks, and this callback never calls Show; the main
            // window receives this window through MostrarBotaoVoltarBarra.
            Hide();

            _mainWindow.EntrarModoPickObstaculo((progressiva, cota) =>
            {
                try
                {
                    // Uses the tramo captured before the dialog, not whatever tramo is active when
                    // the click arrives.
                    var resultado = RompimentoService.Calcular(
                        tramo, progressiva, cota,
                        compCad, pesoCad,
                        Globais.CaminhoProjetoAtivo);

                    // A null result is reported as a warning and nothing is drawn.
                    if (resultado == null)
                    {
                        MessageBox.Show(
                            "Não foi possível calcular o rompimento.\nVerifique se o tramo tem critério e cabo configurados,\ne se o ponto clicado está dentro do tramo.",
                            "Rompimento", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    _mainWindow.DesenharRompimento(resultado, distSeg, progressiva, cota);

                    // Results use pt-BR formatting, so 12.5 shows as "12,50".
                    var distStr = resultado.Distancia.ToString("F2", System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
                    var tracaoStr = resultado.TracaoRomp.ToString("F2", System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));

                    MessageBox.Show(
                        $"Tração após o rompimento: {tracaoStr} kgf\n" +
                        $"Distância ao obstáculo: {distStr} m",
                        "Rompimento", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (System.Exception ex)
                {
                    // Any exception from the calculation, the drawing or the message ends here as
                    // an error box and does not escape the click callback.
                    MessageBox.Show($"Erro no cálculo:\n{ex.Message}", "Rompimento — Erro",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, "Clique no topo do obstáculo no perfil para calcular o rompimento.");
        }

        // ==================== RECARREGAR GRÁFICO ====================

        private void btnRecarregar_Click(object sender, RoutedEventArgs e)
        {
            var texto = txtTracaoManual.Text.Trim();
            if (string.IsNullOrEmpty(texto))
            {
                // Campo vazio → recarrega com a tração calculada / salva do cabo ativo
                _mainWindow.RecarregarDesenho(null, _caboSelecionado);
                return;
            }
            // Either decimal separator works because commas become dots before an invariant parse,
            // so "850,5" becomes 850.5. A grouped value such as "1.234,5" turns into "1.234.5" and
            // is rejected.
            texto = texto.Replace(',', '.');
            // Zero, negative and unparsable values are refused; only a positive number overrides
            // the traction of the selected cable.
            if (!double.TryParse(texto, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var tracao) || tracao <= 0)
            {
                MessageBox.Show(
                    "Tração manual inválida. Informe um número positivo (ex.: 850 ou 850,5) ou deixe o campo em branco.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _mainWindow.RecarregarDesenho(tracao, _caboSelecionado);
        }

        private void btnAjusteGrafico_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // The first pick returns the tramo, cable, two points and cable model; the window is
            // shown again and then at once asks for the target point.
            _mainWindow.EntrarModoAjusteGraficoTracao((tramo, cabo, p1, p2, caboModel) =>
            {
                Show();
                PedirPontoAlvoAjusteGrafico(tramo, cabo, p1, p2, caboModel);
            }, "Ajuste Gráfico: clique numa catenária do tramo que deseja ajustar.");
        }

        /// <summary>
        /// Asks for a third point the catenary must pass through and computes the traction from the
        /// three points and the cable model. On PontosInvalidosException it warns and calls itself
        /// again with the same first two points, so only the third point is picked again; other
        /// exceptions are not caught here.
        /// </summary>
        private void PedirPontoAlvoAjusteGrafico(TramoLocado tramo, CaboSelecionadoTramo cabo, PontoPickadoPerfil p1, PontoPickadoPerfil p2, CaboModel caboModel)
        {
            Hide();
            _mainWindow.EntrarModoPickPontoTracaoVao((p3) =>
            {
                Show();
                try
                {
                    var resultado = CalculoTracaoVaoService.Calcular(p1, p2, p3, caboModel);
                    // Selecting the tramo resets the cable through SelectionChanged, so the picked
                    // cable is restored after it and before reloading with the computed traction.
                    cmbTramo.SelectedItem = tramo.NomeTramo;
                    _caboSelecionado = cabo;
                    _mainWindow.RecarregarDesenho(resultado.Tracao, cabo);
                }
                catch (CalculoTracaoVaoService.PontosInvalidosException ex)
                {
                    MessageBox.Show(ex.Message, "Ajuste Gráfico", MessageBoxButton.OK, MessageBoxImage.Warning);
                    PedirPontoAlvoAjusteGrafico(tramo, cabo, p1, p2, caboModel);
                }
            }, "Ajuste Gráfico: clique no ponto por onde a catenária deve passar.");
        }

        // ==================== ZOOM ====================

        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            // Only registers this window with the main window and hides it; no zoom call is made
            // here.
            _mainWindow.MostrarBotaoVoltarBarra(this);
            Hide();
        }

        // ==================== DISTÂNCIAS ====================

        private void btnDistanciaVertical_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.EntrarModoMedirDistanciaVertical();
        }

        private void btnDistanciaHorizontal_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.EntrarModoMedirDistanciaHorizontal();
        }

        // ==================== FECHAR ====================

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so Window_Closing skips the second cancellation.
            _encerrando = true;
            _mainWindow.CancelarModoEdicao();
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by any other route still ends the main window's edit mode.
            if (!_encerrando)
                _mainWindow.CancelarModoEdicao();
        }
    }
}
