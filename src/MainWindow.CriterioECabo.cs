/*
 * Handles the main window's settings, criterion and cable screens, and starts the advanced
 * automatic location window. Color settings go through eight palette ComboBoxes, and each has a
 * preview Border. Color and distance settings, and the profile text options, are saved to and
 * loaded from the active project through ConfiguracoesService. Criteria are edited in text boxes
 * and saved, loaded, deleted or calculated through CriterioService and CalculoTracao. Cables live
 * in the _cabos list from CaboCatalogo, and the selected one, _caboAtual, is the base for the
 * kgf/percent fields and for the calculation. The _atualizandoCarga flag keeps the paired kgf and
 * percent boxes from updating each other in a loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen

{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Checks four conditions in order: an active project path, a loaded profile, at least one
        /// saved criterion and at least one structure file. It stops at the first one that fails
        /// and shows a warning. Only when all pass does it open the location window, passing this
        /// window and the project path.
        /// </summary>
        private void btnLocacaoAutomaticaAvancada_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                MessageBox.Show(
                    "Nenhum projeto carregado.",
                    "Locação Automática Avançada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (_perfilAtual == null)
            {
                MessageBox.Show(
                    "Carregue um perfil antes de fazer a locação automática.",
                    "Locação Automática Avançada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The criterion names are listed again from the project on every click, so a criterion
            // saved earlier in the session counts without any refresh.
            if (CriterioService.ListarNomes(Globais.CaminhoProjetoAtivo).Count == 0)
            {
                MessageBox.Show(
                    "Nenhum critério cadastrado. Cadastre um critério na aba Critério antes de continuar.",
                    "Locação Automática Avançada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (EstruturaService.ListarArquivos(Globais.CaminhoProjetoAtivo).Count == 0)
            {
                MessageBox.Show(
                    "Nenhuma estrutura cadastrada. Cadastre estruturas antes de continuar.",
                    "Locação Automática Avançada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Show is non-modal, so the main window stays usable while the location window is
            // open; Owner keeps the new window above this one.
            var win = new LocacaoAutomaticaAvancadaWindow(this, Globais.CaminhoProjetoAtivo) { Owner = this };
            win.Show();
        }
        /// <summary>
        /// Fills every color ComboBox with the palette names, in the order of PaletaCores.Cores,
        /// and paints each preview. CarregarConfiguracoes may later replace these selections with
        /// the names saved in the project.
        /// </summary>
        private void InicializarCoresPaleta()
        {
            var nomes = PaletaCores.Cores.Select(p => p.Nome).ToList();

            // Preenche os 8 ComboBoxes e configura o preview inicial
            foreach (var (cmb, preview) in new[]
            {
                (cmbCorTextos,       rectCorTextos),
                (cmbCorEstrutura,    rectCorEstrutura),
                (cmbCorCondutor,     rectCorCondutor),
                (cmbCorFase1,        rectCorFase1),
                (cmbCorFase2,        rectCorFase2),
                (cmbCorFase3,        rectCorFase3),
                (cmbCorPararaios1,   rectCorPararaios1),
                (cmbCorPararaios2,   rectCorPararaios2),
            })
            {
                cmb.ItemsSource = nomes;
                cmb.SelectedIndex = 0; // Branco por padrão
                // The preview is painted directly, so the initial color does not depend on
                // CmbCor_SelectionChanged running for this selection.
                AtualizarPreviewCor(cmb, preview);
            }
        }

        /// <summary>
        /// One handler serves all color combos. The sender's Tag must hold the name of its preview
        /// Border as a string, and the switch maps that name to the field. A new color combo needs
        /// both a Tag and a case here; otherwise preview is null and nothing happens.
        /// </summary>
        private void CmbCor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Atualiza o retângulo de preview ao mudar a seleção
            if (sender is not ComboBox cmb) return;
            if (cmb.Tag is not string rectTag) return;

            Border preview = rectTag switch
            {
                "rectCorTextos" => rectCorTextos,
                "rectCorEstrutura" => rectCorEstrutura,
                "rectCorCondutor" => rectCorCondutor,
                "rectCorFase1" => rectCorFase1,
                "rectCorFase2" => rectCorFase2,
                "rectCorFase3" => rectCorFase3,
                "rectCorPararaios1" => rectCorPararaios1,
                "rectCorPararaios2" => rectCorPararaios2,
                _ => null
            };

            if (preview != null)
                AtualizarPreviewCor(cmb, preview);

            // Redesenha condutores e outros elementos com a nova cor
            if (preview != null && _perfilAtual != null)
                DesenharEstruturas();
        }

        /// <summary>
        /// Looks up the selected name in the palette. When no entry matches, FirstOrDefault returns
        /// the default element, whose name is null and whose color is default. The check below
        /// rejects that element, so the preview keeps its old background.
        /// </summary>
        private void AtualizarPreviewCor(ComboBox cmb, Border preview)
        {
            if (cmb.SelectedItem is not string nome) return;
            var cor = PaletaCores.Cores.FirstOrDefault(p => p.Nome == nome);
            if (cor.Nome != null || cor.Cor != default)
                preview.Background = new System.Windows.Media.SolidColorBrush(cor.Cor);
        }

        // ── Acesso centralizado às cores selecionadas ───────────────────

        public System.Windows.Media.Color CorTextos => ObterCorSelecionada(cmbCorTextos);
        /// <summary>
        /// These properties read the combos each time they are accessed, so they reflect the
        /// current selection even before it is saved.
        /// </summary>
        public System.Windows.Media.Color CorEstrutura => ObterCorSelecionada(cmbCorEstrutura);
        public System.Windows.Media.Color CorCondutor => ObterCorSelecionada(cmbCorCondutor);
        public System.Windows.Media.Color CorFase1 => ObterCorSelecionada(cmbCorFase1);
        public System.Windows.Media.Color CorFase2 => ObterCorSelecionada(cmbCorFase2);
        public System.Windows.Media.Color CorFase3 => ObterCorSelecionada(cmbCorFase3);
        public System.Windows.Media.Color CorPararaios1 => ObterCorSelecionada(cmbCorPararaios1);
        public System.Windows.Media.Color CorPararaios2 => ObterCorSelecionada(cmbCorPararaios2);

        /// <summary>
        /// Returns the palette color for the selected name. It falls back to White when nothing is
        /// selected, when the item is not a string, or when the name is not in PaletaCores.Cores.
        /// </summary>
        private System.Windows.Media.Color ObterCorSelecionada(ComboBox cmb)
        {
            if (cmb.SelectedItem is string nome)
            {
                var tupla = PaletaCores.Cores.FirstOrDefault(p => p.Nome == nome);
                if (tupla.Nome != null || tupla.Cor != default)
                    return tupla.Cor;
            }
            return System.Windows.Media.Colors.White;
        }

        // ── Carregar configurações do projeto ao abrir ───────────────────
        private void CarregarConfiguracoes()
        {
            // With no active project nothing is read, and the combos keep the selections set by
            // InicializarCoresPaleta.
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo)) return;

            var cfg = ConfiguracoesService.Carregar(Globais.CaminhoProjetoAtivo);

            // Each saved color name goes through AplicarCorComboBox, so loading does not run
            // CmbCor_SelectionChanged and redraw the structures once per combo.
            AplicarCorComboBox(cmbCorTextos, rectCorTextos, cfg.CorTextos);
            AplicarCorComboBox(cmbCorEstrutura, rectCorEstrutura, cfg.CorEstrutura);
            AplicarCorComboBox(cmbCorCondutor, rectCorCondutor, cfg.CorCondutor);
            AplicarCorComboBox(cmbCorFase1, rectCorFase1, cfg.CorFase1);
            AplicarCorComboBox(cmbCorFase2, rectCorFase2, cfg.CorFase2);
            AplicarCorComboBox(cmbCorFase3, rectCorFase3, cfg.CorFase3);
            AplicarCorComboBox(cmbCorPararaios1, rectCorPararaios1, cfg.CorPararaios1);
            AplicarCorComboBox(cmbCorPararaios2, rectCorPararaios2, cfg.CorPararaios2);

            // An empty saved distance leaves the text box as it is instead of blanking it.
            if (!string.IsNullOrEmpty(cfg.DistCaboSolo))
                txtDistCaboSolo.Text = cfg.DistCaboSolo;
            if (!string.IsNullOrEmpty(cfg.DistCaboMata))
                txtDistCaboMata.Text = cfg.DistCaboMata;

            AplicarCorFundoDesenho(cfg.CorFundoDesenho);

            _cfgTexto = cfg; // cache para uso imediato sem nova leitura do JSON
        }

        // Abre janela de configurações de textos do perfil
        private void btnConfigTexto_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                MessageBox.Show("Nenhum projeto ativo. Abra ou crie um projeto antes de continuar.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A fresh copy is read from the project, so the dialog starts from the saved values.
            // Saving then writes back the stored colors and distances, not any unsaved combo
            // selections.
            var cfg = ConfiguracoesService.Carregar(Globais.CaminhoProjetoAtivo);
            var win = new ConfiguracoesTextoPerfilWindow(cfg) { Owner = this };

            // If the dialog is cancelled or closed, ShowDialog does not return true, and nothing
            // is saved or redrawn.
            if (win.ShowDialog() != true) return;

            // Atualiza os campos de texto na instância carregada
            cfg.MostrarNumero = win.MostrarNumero;
            cfg.MostrarTipo = win.MostrarTipo;
            cfg.MostrarAlturaUtil = win.MostrarAlturaUtil;
            cfg.MostrarAlturaTotalPoste = win.MostrarAlturaTotalPoste;
            cfg.MostrarCargaPoste = win.MostrarCargaPoste;
            cfg.MostrarAlturaUtilLinha = win.MostrarAlturaUtilLinha;

            cfg.MostrarCoordX = win.MostrarCoordX;
            cfg.MostrarCoordY = win.MostrarCoordY;
            cfg.MostrarCota = win.MostrarCota;

            cfg.MostrarVaoMedio = win.MostrarVaoMedio;
            cfg.MostrarVaoGravante = win.MostrarVaoGravante;
            cfg.MostrarVaoGravanteTemp = win.MostrarVaoGravanteTemp;
            cfg.TemperaturaVaoGravante = win.TemperaturaVaoGravante;

            cfg.TextoVerticalPerfil = win.TextoVerticalPerfil;
            cfg.TamanhoFontePerfil = win.TamanhoFontePerfil;
            cfg.TamanhoFonteVao = win.TamanhoFonteVao;
            cfg.TamanhoFonteVerticeNome = win.TamanhoFonteVerticeNome;
            cfg.TamanhoFonteVerticeAngulo = win.TamanhoFonteVerticeAngulo;
            cfg.EspacamentoLinhasPerfil = win.EspacamentoLinhasPerfil;

            // The order matters: save to the project, replace the cached _cfgTexto, then redraw
            // the structures and terrain and report the status.
            ConfiguracoesService.Salvar(Globais.CaminhoProjetoAtivo, cfg);
            _cfgTexto = cfg;

            DesenharEstruturas();
            DesenharTerreno();
            SetStatus("Configurações de texto do perfil salvas.");
        }

        // Aplica um nome de cor salvo sem disparar o evento SelectionChanged
        private void AplicarCorComboBox(ComboBox cmb, Border preview, string nomeCor)
        {
            // Detaching the handler also skips the preview it would paint, so the preview is
            // updated explicitly afterward.
            cmb.SelectionChanged -= CmbCor_SelectionChanged;
            cmb.SelectedItem = nomeCor;
            cmb.SelectionChanged += CmbCor_SelectionChanged;
            AtualizarPreviewCor(cmb, preview);
        }

        private void btnSalvarConfiguracoes_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                MessageBox.Show("Nenhum projeto ativo. Abra ou crie um projeto antes de salvar.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Starts from the stored settings, so the text options saved by btnConfigTexto_Click
            // are kept. Only the eight color names and the two distances are overwritten.
            var cfg = ConfiguracoesService.Carregar(Globais.CaminhoProjetoAtivo);

            // A combo with no string selection is stored as "Branco", never as null.
            cfg.CorTextos = cmbCorTextos.SelectedItem as string ?? "Branco";
            cfg.CorEstrutura = cmbCorEstrutura.SelectedItem as string ?? "Branco";
            cfg.CorCondutor = cmbCorCondutor.SelectedItem as string ?? "Branco";
            cfg.CorFase1 = cmbCorFase1.SelectedItem as string ?? "Branco";
            cfg.CorFase2 = cmbCorFase2.SelectedItem as string ?? "Branco";
            cfg.CorFase3 = cmbCorFase3.SelectedItem as string ?? "Branco";
            cfg.CorPararaios1 = cmbCorPararaios1.SelectedItem as string ?? "Branco";
            cfg.CorPararaios2 = cmbCorPararaios2.SelectedItem as string ?? "Branco";
            // The distances are stored as trimmed raw text, not parsed numbers.
            // CarregarConfiguracoes puts them back into the text boxes exactly as they are.
            cfg.DistCaboSolo = txtDistCaboSolo.Text.Trim();
            cfg.DistCaboMata = txtDistCaboMata.Text.Trim();

            ConfiguracoesService.Salvar(Globais.CaminhoProjetoAtivo, cfg);
            SetStatus("Configurações de cores salvas.");
            MessageBox.Show("Configurações salvas com êxito!", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Opens the project picker non-modally and passes this window to it; no project state
        /// changes here.
        /// </summary>
        private void btnTrocarProjeto_Click(object sender, RoutedEventArgs e)
        {
            var win = new SelecionarProjetoWindow(this);
            win.Show();
        }


        // =====================================================================
        // CRITÉRIO — ComboBox editável
        // =====================================================================

        private void CarregarListaCriterios()
        {
            // Replaces the dropdown items with the names saved for the active project. It is
            // called after a save or a delete so the list matches the project.
            var nomes = CriterioService.ListarNomes(Globais.CaminhoProjetoAtivo);
            cboCriterio.ItemsSource = nomes;
        }

        /// <summary>
        /// Fills the criterion form from the named criterion and returns true. If
        /// CriterioService.Carregar returns null, it returns false and leaves every field
        /// untouched.
        /// </summary>
        private bool CarregarCriterioPorNome(string nome)
        {
            var c = CriterioService.Carregar(Globais.CaminhoProjetoAtivo, nome);
            if (c == null) return false;

            // Values are shown through FormatCampo; the save and calculate handlers read the same
            // boxes back with ParseCampo.
            txtVaoBasico.Text = FormatCampo(c.VaoBasico);
            txtTempInicial.Text = FormatCampo(c.TempInicial);
            txtTempMaxima.Text = FormatCampo(c.TempMaxima);
            txtTempEDS.Text = FormatCampo(c.TempEDS);
            txtTempPlotacao.Text = FormatCampo(c.TempPlotacao);
            txtCargaLimInicial.Text = FormatCampo(c.CargaLimInicial);
            txtCargaMaxAdm.Text = FormatCampo(c.CargaMaxAdm);
            txtTracaoEDS.Text = FormatCampo(c.TracaoEDS);
            txtVentoMax.Text = FormatCampo(c.VentoMax);
            txtVentoRed.Text = FormatCampo(c.VentoRed);

            // Restaura o cabo selecionado.
            // Se não encontrar pelo nome exato, preenche Text diretamente para
            // evitar o SelectedItem = null que disparava SelectionChanged com null.
            if (!string.IsNullOrEmpty(c.CaboSelecionado))
            {
                // The cable name is matched case-insensitively, the same rule btnSalvarCabo_Click
                // uses to replace entries. Selecting the cable runs cboCabo_SelectionChanged,
                // which sets _caboAtual and fills the cable fields.
                var cabo = _cabos.FirstOrDefault(
                    cb => cb.Nome.Equals(c.CaboSelecionado, StringComparison.OrdinalIgnoreCase));
                if (cabo != null)
                    cboCabo.SelectedItem = cabo;
                else
                {
                    cboCabo.Text = c.CaboSelecionado;
                    // _caboAtual is cleared so that percentages and btnCalcularCriterio_Click stop
                    // using the cable selected before. The percent boxes keep their old text,
                    // because AtualizarPercentual returns early when there is no rupture value.
                    _caboAtual = null;
                }
            }

            // Runs after the cable is restored, because the TextChanged events fired while the kgf
            // boxes were filled may have used the previous cable.
            AtualizarTodosPercentuais();
            return true;
        }

        private void btnSalvarCriterio_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                MessageBox.Show("Nenhum projeto ativo. Abra ou crie um projeto antes de salvar o critério.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The name comes from the editable combo's text, so a typed name that is not in the
            // list can be saved as a new criterion.
            string nome = cboCriterio.Text.Trim();
            if (string.IsNullOrEmpty(nome))
            {
                SetStatus("Informe um nome para o critério antes de salvar.");
                return;
            }

            // Names longer than eight characters are rejected; for example, "CRITERIO1" has nine
            // and is refused.
            if (nome.Length > 8)
            {
                MessageBox.Show(
                    $"O nome do critério deve ter no máximo {8} caracteres.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Valida caracteres inválidos para nome de arquivo
            var caracteresInvalidos = Path.GetInvalidFileNameChars();
            // Any character from Path.GetInvalidFileNameChars, such as '*' or '/', rejects the
            // name.
            if (nome.IndexOfAny(caracteresInvalidos) >= 0)
            {
                MessageBox.Show(
                    "O nome do critério contém caracteres inválidos.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // CaboSelecionado stores the combo's text, so a cable name that was typed but never
            // saved to the catalog is still recorded here.
            var modelo = new CriterioModel
            {
                VaoBasico = ParseCampo(txtVaoBasico.Text),
                TempInicial = ParseCampo(txtTempInicial.Text),
                TempMaxima = ParseCampo(txtTempMaxima.Text),
                TempEDS = ParseCampo(txtTempEDS.Text),
                TempPlotacao = ParseCampo(txtTempPlotacao.Text),
                CargaLimInicial = ParseCampo(txtCargaLimInicial.Text),
                CargaMaxAdm = ParseCampo(txtCargaMaxAdm.Text),
                TracaoEDS = ParseCampo(txtTracaoEDS.Text),
                VentoMax = ParseCampo(txtVentoMax.Text),
                VentoRed = ParseCampo(txtVentoRed.Text),
                CaboSelecionado = cboCabo.Text.Trim()
            };

            // After saving, the list is rebound, and the name is written back into the combo text
            // after the rebind.
            CriterioService.Salvar(Globais.CaminhoProjetoAtivo, nome, modelo);
            CarregarListaCriterios();
            cboCriterio.Text = nome;
            SetStatus($"Critério \"{nome}\" salvo no projeto \"{Globais.NomeProjetoAtivo}\".");
        }

        private void btnCarregarCriterio_Click(object sender, RoutedEventArgs e)
        {
            // Loading works for a typed name as well as a picked one; a missing name only produces
            // a status message.
            string nome = cboCriterio.Text.Trim();
            if (string.IsNullOrEmpty(nome))
            {
                SetStatus("Selecione ou digite o nome de um critério para carregar.");
                return;
            }

            if (CarregarCriterioPorNome(nome))
                SetStatus($"Critério \"{nome}\" carregado.");
            else
                SetStatus($"Não existe um critério salvo com o nome \"{nome}\" neste projeto.");
        }

        private void btnExcluirCriterio_Click(object sender, RoutedEventArgs e)
        {
            string nome = cboCriterio.Text.Trim();
            if (string.IsNullOrEmpty(nome))
            {
                SetStatus("Selecione um critério para excluir.");
                return;
            }

            // The delete uses the typed text, and then the list is rebound and the combo text is
            // cleared.
            CriterioService.Excluir(Globais.CaminhoProjetoAtivo, nome);
            CarregarListaCriterios();
            cboCriterio.Text = string.Empty;
            SetStatus($"Critério \"{nome}\" removido do projeto \"{Globais.NomeProjetoAtivo}\".");
        }

        private void btnCalcularCriterio_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: project, criterion name, cable, basic span, cable rupture
            // and area, then the plotting temperature. Each failure stops with a message.
            if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                MessageBox.Show("Nenhum projeto ativo. Abra ou crie um projeto antes de calcular.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(cboCriterio.Text.Trim()))
            {
                MessageBox.Show("Selecione ou informe um critério antes de calcular.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Uses _caboAtual, the catalog cable last selected, not the cable text boxes, so cable
            // values that were edited but not saved are ignored.
            var cabo = _caboAtual;
            if (cabo == null)
            {
                SetStatus("Selecione um cabo na aba Cabo antes de calcular.");
                return;
            }

            // The model is built from the current form text, so a criterion can be calculated
            // without being saved first.
            var modelo = new CriterioModel
            {
                VaoBasico = ParseCampo(txtVaoBasico.Text),
                TempInicial = ParseCampo(txtTempInicial.Text),
                TempMaxima = ParseCampo(txtTempMaxima.Text),
                TempEDS = ParseCampo(txtTempEDS.Text),
                TempPlotacao = ParseCampo(txtTempPlotacao.Text),
                CargaLimInicial = ParseCampo(txtCargaLimInicial.Text),
                CargaMaxAdm = ParseCampo(txtCargaMaxAdm.Text),
                TracaoEDS = ParseCampo(txtTracaoEDS.Text),
                VentoMax = ParseCampo(txtVentoMax.Text),
            };

            if (modelo.VaoBasico <= 0)
            {
                SetStatus("Informe o Vão Básico antes de calcular.");
                return;
            }

            if (cabo.Ruptura <= 0 || cabo.Area <= 0)
            {
                SetStatus("Dados do cabo incompletos (ruptura / área). Verifique a aba Cabo.");
                return;
            }

            // A plotting temperature of 0 or below is treated as not filled in.
            if (modelo.TempPlotacao <= 0)
            {
                SetStatus("Informe a Temperatura de Locação antes de calcular.");
                return;
            }

            var resultado = CalculoTracao.Calcular(modelo, cabo);

            lblCondicaoGoverna.Text = resultado.CondicaoGoverna;
            // The result is rounded to three decimals and uses the invariant culture; for example,
            // 1234.56789 becomes "1234.568 kgf". The status line uses F2 in the current culture.
            lblTracaoHorizCalc.Text = Math.Round(resultado.HFinal, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + " kgf";

            SetStatus($"Critério calculado — {resultado.CondicaoGoverna} — H final ({modelo.TempPlotacao}°C) = {resultado.HFinal:F2} kgf");
        }

        /// <summary>
        /// Picking an item from the list loads it at once; a name that is only typed is loaded with
        /// the Carregar button.
        /// </summary>
        private void cboCriterio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Carrega automaticamente ao selecionar da lista (sem depender do clique em "Carregar")
            if (cboCriterio.SelectedItem is string nome)
                CarregarCriterioPorNome(nome);
        }

        // =====================================================================
        // Aba CABO — catálogo persistido em cabos.json
        // =====================================================================

        // ── Sincronização Kgf ↔ (%) — apenas para os 3 campos do critério ──

        // Atualiza o campo (%) a partir do Kgf digitado,
        // usando a ruptura do cabo selecionado.
        private void AtualizarPercentual(TextBox txtKgf, TextBox txtPct)
        {
            // This guard stops a loop. Writing txtPct.Text fires its TextChanged, which calls
            // AtualizarKgfPorPercentual, and that would write the kgf box back; with the flag set,
            // that call returns at once. The IsLoaded check skips events raised before the window
            // has finished loading.
            if (_atualizandoCarga || !IsLoaded) return;

            double ruptura = _caboAtual?.Ruptura ?? 0;
            // With no cable, or a rupture of zero or less, the percent box is left unchanged and
            // no division by zero happens.
            if (ruptura <= 0) return;

            _atualizandoCarga = true;
            double kgf = ParseCampo(txtKgf.Text);
            // Example: with a rupture of 7000 and 1500 kgf, 1500/7000*100 = 21.428…, which is
            // rounded and written as "21.43".
            txtPct.Text = Math.Round(kgf / ruptura * 100, 2)
                              .ToString(CultureInfo.InvariantCulture);
            _atualizandoCarga = false;
        }

        // Atualiza o campo Kgf a partir do (%) digitado,
        // usando a ruptura do cabo selecionado.
        private void AtualizarKgfPorPercentual(TextBox txtKgf, TextBox txtPct)
        {
            // This mirrors AtualizarPercentual in the other direction and uses the same guard and
            // rupture check.
            if (_atualizandoCarga || !IsLoaded) return;

            double ruptura = _caboAtual?.Ruptura ?? 0;
            if (ruptura <= 0) return;

            _atualizandoCarga = true;
            double pct = ParseCampo(txtPct.Text);
            // Example: with a rupture of 7000 and 20%, 7000*(20/100) = 1400, which is written as
            // "1400".
            txtKgf.Text = Math.Round(ruptura * (pct / 100.0), 2)
                              .ToString(CultureInfo.InvariantCulture);
            _atualizandoCarga = false;
        }

        private void AtualizarTodosPercentuais()
        {
            // Recomputes all three percent boxes from their kgf values against the current cable.
            AtualizarPercentual(txtCargaLimInicial, txtCargaLimInicialPct);
            AtualizarPercentual(txtCargaMaxAdm, txtCargaMaxAdmPct);
            AtualizarPercentual(txtTracaoEDS, txtTracaoEDSPct);

            // Exibe qual cabo está usando como base dos percentuais
            string nomeCabo = _caboAtual?.Nome ?? cboCabo.Text;
            // The banner shows the catalog cable's name, otherwise the typed cable text, otherwise
            // a dash.
            lblCaboDoCriterio.Text = string.IsNullOrWhiteSpace(nomeCabo)
                                     ? "—"
                                     : nomeCabo;
        }

        // Carga Lim. Inicial
        private void txtCargaLimInicial_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarPercentual(txtCargaLimInicial, txtCargaLimInicialPct);

        /// <summary>
        /// Each kgf box drives its percent box, and each percent box drives its kgf box, through
        /// the guarded pair of methods.
        /// </summary>
        private void txtCargaLimInicialPct_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarKgfPorPercentual(txtCargaLimInicial, txtCargaLimInicialPct);

        // Carga Máx. Admissível
        private void txtCargaMaxAdm_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarPercentual(txtCargaMaxAdm, txtCargaMaxAdmPct);

        private void txtCargaMaxAdmPct_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarKgfPorPercentual(txtCargaMaxAdm, txtCargaMaxAdmPct);

        // Tração na EDS
        private void txtTracaoEDS_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarPercentual(txtTracaoEDS, txtTracaoEDSPct);

        private void txtTracaoEDSPct_TextChanged(object sender, TextChangedEventArgs e)
            => AtualizarKgfPorPercentual(txtTracaoEDS, txtTracaoEDSPct);

        // ── Inicialização ───────────────────────────────────────────────────

        private void CarregarCabos()
        {
            // Reloads the catalog into _cabos and clears the ItemsSource before binding the
            // reloaded list.
            _cabos = CaboCatalogo.Carregar();
            cboCabo.ItemsSource = null;
            cboCabo.ItemsSource = _cabos;

            // Preenche o ComboBox de material condutor (uma única vez)
            if (cboMaterialCabo.ItemsSource == null)
                cboMaterialCabo.ItemsSource = MaterialCondutorItem.Todos();
        }

        // ── Eventos ─────────────────────────────────────────────────────────

        private void cboCabo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that becomes null, such as when the ItemsSource is cleared, is ignored,
            // so _caboAtual and the cable fields keep their last values.
            if (cboCabo.SelectedItem is not CaboModel cabo) return;
            _caboAtual = cabo;
            PreencherCamposCabo(cabo);

            AtualizarTodosPercentuais();
        }

        private void PreencherCamposCabo(CaboModel cabo)
        {
            txtAreaCabo.Text = FormatCampo(cabo.Area);
            txtDiamCabo.Text = FormatCampo(cabo.Diametro);
            txtPesoCabo.Text = FormatCampo(cabo.Peso);
            txtRupturaCabo.Text = FormatCampo(cabo.Ruptura);
            txtModElastInicial.Text = FormatCampo(cabo.ModElastInicial);
            txtModElastFinal.Text = FormatCampo(cabo.ModElastFinal);
            txtCoefDilInicial.Text = FormatCampo(cabo.CoefDilInicial);
            txtCoefDilFinal.Text = FormatCampo(cabo.CoefDilFinal);
            txtCreep.Text = FormatCampo(cabo.Creep);

            // Seleciona o item correspondente no ComboBox de material
            cboMaterialCabo.SelectedItem =
                (cboMaterialCabo.ItemsSource as List<MaterialCondutorItem>)
                    ?.FirstOrDefault(m => m.Valor == cabo.Material);
        }

        private void btnSalvarCabo_Click(object sender, RoutedEventArgs e)
        {
            // Usa cboCabo.Text — funciona tanto para caboe selecionado da lista
            // quanto para nomes novos digitados manualmente
            string nome = cboCabo.Text.Trim();
            if (string.IsNullOrEmpty(nome))
            {
                SetStatus("Informe o nome do cabo condutor antes de salvar.");
                return;
            }

            // With no material selected, the cable is saved as Aluminio.
            var cabo = new CaboModel
            {
                Nome = nome,
                Area = ParseCampo(txtAreaCabo.Text),
                Diametro = ParseCampo(txtDiamCabo.Text),
                Peso = ParseCampo(txtPesoCabo.Text),
                Ruptura = ParseCampo(txtRupturaCabo.Text),
                ModElastInicial = ParseCampo(txtModElastInicial.Text),
                ModElastFinal = ParseCampo(txtModElastFinal.Text),
                CoefDilInicial = ParseCampo(txtCoefDilInicial.Text),
                CoefDilFinal = ParseCampo(txtCoefDilFinal.Text),
                Creep = ParseCampo(txtCreep.Text),
                Material = (cboMaterialCabo.SelectedItem as MaterialCondutorItem)?.Valor
                           ?? MaterialCondutorEletrico.Aluminio,
            };

            // Entries are replaced by a case-insensitive name, so "abc" overwrites an existing
            // "ABC"; the new entry is added at the end of the list.
            _cabos.RemoveAll(c => c.Nome.Equals(nome, StringComparison.OrdinalIgnoreCase));
            _cabos.Add(cabo);
            // The whole catalog is saved, reloaded and reselected by name. The reselection runs
            // cboCabo_SelectionChanged, which makes the saved cable _caboAtual.
            CaboCatalogo.Salvar(_cabos);
            CarregarCabos();
            cboCabo.SelectedItem = _cabos.FirstOrDefault(
                c => c.Nome.Equals(nome, StringComparison.OrdinalIgnoreCase));

            SetStatus($"Cabo \"{nome}\" salvo no catálogo.");
        }

        private void btnEstimarCreep_Click(object sender, RoutedEventArgs e)
        {
            double coefFinal = ParseCampo(txtCoefDilFinal.Text);
            if (coefFinal <= 0)
            {
                SetStatus("Preencha o Coeficiente de Dilatação Final antes de estimar o creep.");
                return;
            }

            // The area field is multiplied by 100 before it is passed to EstimarCreepWindow.
            double areaCabo = ParseCampo(txtAreaCabo.Text) * 100;

            var win = new EstimarCreepWindow(coefFinal, areaCabo) { Owner = this };
            // Only a dialog accepted with a value changes the creep box; the cable is not saved,
            // so the save button must still be used.
            if (win.ShowDialog() == true && win.ValorEstimado.HasValue)
            {
                txtCreep.Text = FormatCampo(win.ValorEstimado.Value);
                SetStatus("Equiv. Térmico CREEP estimado — revise antes de salvar o cabo.");
            }
        }

        private void btnExcluirCabo_Click(object sender, RoutedEventArgs e)
        {
            // Only a cable selected from the list can be deleted; a typed name that is not in the
            // catalog is refused.
            if (cboCabo.SelectedItem is not CaboModel cabo)
            {
                SetStatus("Selecione um cabo cadastrado para excluir.");
                return;
            }

            // Removes every entry whose name matches case-insensitively, then saves and reloads
            // the catalog.
            _cabos.RemoveAll(c => c.Nome.Equals(cabo.Nome, StringComparison.OrdinalIgnoreCase));
            CaboCatalogo.Salvar(_cabos);
            CarregarCabos();
            cboCabo.Text = string.Empty; // limpa o campo de texto sem disparar nova seleção
            // With _caboAtual cleared, the percent boxes stop updating and the calculation asks
            // for a cable until another one is selected.
            _caboAtual = null;
            lblCaboDoCriterio.Text = "—"; // reset do banner
            SetStatus($"Cabo \"{cabo.Nome}\" removido do catálogo.");
        }
    }
}
