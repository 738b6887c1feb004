/*
 * Collects the inputs for automatic tower placement along the loaded profile: calculation
 * criterion and cable, span and clearance values, start and end points, end structures, and
 * suspension and anchoring candidates. When Locar is clicked it runs
 * LocacaoAutomaticaAvancadaService.LocarLinhaInteira off the UI thread, splits the returned
 * structures into tramos at the mandatory points, hands them to MainWindow and shows a summary.
 * The structure catalog and its file names are parallel lists whose order matches every structure
 * combo box. The constructor must load criteria and catalog before restoring saved preferences,
 * because preferences are matched against those items by name. The last successful result is kept
 * so a text summary can be saved later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace JalsaFen
{
    public partial class LocacaoAutomaticaAvancadaWindow : Window
    {
        /// <summary>
        /// Host window; it supplies the loaded profile, the interactive point-picking mode and the
        /// creation of the resulting tramos.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Project folder used to load criteria, structures, wind parameters, obstacle colors and
        /// preferences, and to write logs.
        /// </summary>
        private readonly string _caminhoProjeto;

        /// <summary>
        /// Set by cboCriterio_SelectionChanged; null when no criterion is selected or its file
        /// fails to load.
        /// </summary>
        private CriterioModel? _criterioAtual;
        /// <summary>
        /// Cable from CaboCatalogo whose name matches the criterion's CaboSelecionado; null if
        /// there is no match, which blocks the run.
        /// </summary>
        private CaboModel? _caboAtual;

        /// <summary>
        /// Profile point picked for the first structure; stays null until the user clicks on the
        /// profile.
        /// </summary>
        private PontoPickadoPerfil? _pontoInicial;
        private PontoPickadoPerfil? _pontoFinal;

        /// <summary>
        /// Loaded structure models sorted by useful height; index i matches _catalogoNomes[i] and
        /// index i of every structure combo box.
        /// </summary>
        private List<EstruturaModel> _catalogo = new();
        /// <summary>
        /// File names of the structures, used as the combo box items and as the keys stored in the
        /// preferences.
        /// </summary>
        private List<string> _catalogoNomes = new();

        /// <summary>
        /// Suspension candidates and their display names kept as two parallel lists; an add or
        /// remove always touches both at the same index.
        /// </summary>
        private readonly List<EstruturaModel> _candidatosSuspensaoSel = new();
        private readonly List<string> _candidatosSuspensaoNomes = new();
        private readonly List<EstruturaModel> _candidatosAncoragemSel = new();
        private readonly List<string> _candidatosAncoragemNomes = new();

        /// <summary>
        /// Result of the last successful run, read by btnSalvarResumo_Click; it stays null until a
        /// run succeeds.
        /// </summary>
        private LocacaoAvancadaResultado? _ultimoResultado;
        /// <summary>
        /// Tramo base name that goes with _ultimoResultado, so the saved summary uses the name from
        /// that run, not the current text box.
        /// </summary>
        private string _ultimoNomeBase = "";
        /// <summary>
        /// Started when a run begins and read by the once-per-second timer and by the final elapsed
        /// time.
        /// </summary>
        private System.Diagnostics.Stopwatch? _cronometroLocacao;
        private System.Windows.Threading.DispatcherTimer? _timerCronometro;
        /// <summary>
        /// Last progress fraction reported by the service, kept so timer ticks can redraw the text
        /// without a new report.
        /// </summary>
        private double _ultimaFracaoProgresso;

        /// <summary>
        /// Redraws the progress label from the last fraction and the stopwatch; the Progress
        /// callback and the timer both call it.
        /// </summary>
        private void AtualizarTextoProgresso()
        {
            TimeSpan decorrido = _cronometroLocacao?.Elapsed ?? TimeSpan.Zero;
            // A fraction of 0.437 after 75 s reads "44%  (01:15)"; the escaped colon is needed
            // inside a TimeSpan custom format.
            txtProgressoLocacao.Text =
                $"{_ultimaFracaoProgresso * 100:F0}%  ({decorrido:mm\\:ss})";
        }

        public LocacaoAutomaticaAvancadaWindow(MainWindow mainWindow, string caminhoProjeto)
        {
            // Controls must exist before the loaders below fill them.
            InitializeComponent();
            _mainWindow = mainWindow;
            _caminhoProjeto = caminhoProjeto;
            CarregarCriterios();
            // The catalog must be loaded before the preferences, because structure names in the
            // preferences are looked up in _catalogoNomes.
            CarregarCatalogoEstruturas();
            AtualizarStatusParametrosVento();
            // Runs last so saved values replace the defaults set by the loaders.
            CarregarPreferenciasSalvas();
        }

        private void CarregarPreferenciasSalvas()
        {
            // Restores the inputs from the last run in this project.
            var pref = LocacaoAutomaticaAvancadaPreferenciasService.Carregar(_caminhoProjeto);

            // The saved criterion is applied only if it still exists in the list; otherwise the
            // default first item stays selected.
            if (!string.IsNullOrEmpty(pref.Criterio) && cboCriterio.Items.Contains(pref.Criterio))
                cboCriterio.SelectedItem = pref.Criterio;

            txtNomeTramo.Text = pref.NomeTramo;
            txtVaoBasicoEstimado.Text = pref.VaoBasicoEstimado;
            txtDistCaboSolo.Text = pref.DistCaboSolo;
            // Step and initial number keep their current text when nothing was saved.
            if (!string.IsNullOrEmpty(pref.PassoBusca))
                txtPassoBusca.Text = pref.PassoBusca;
            if (!string.IsNullOrEmpty(pref.NumeroInicial))
                txtNumeroInicial.Text = pref.NumeroInicial;

            // A saved structure file that no longer exists gives -1 and leaves the default
            // selection in place.
            int idxInicial = _catalogoNomes.IndexOf(pref.EstruturaInicial);
            if (idxInicial >= 0) cboEstruturaInicial.SelectedIndex = idxInicial;
            int idxFinal = _catalogoNomes.IndexOf(pref.EstruturaFinal);
            if (idxFinal >= 0) cboEstruturaFinal.SelectedIndex = idxFinal;

            // Candidate names missing from the catalog are dropped; the two parallel lists receive
            // the same entries in the same order.
            foreach (var nome in pref.CandidatasSuspensao)
            {
                int i = _catalogoNomes.IndexOf(nome);
                if (i >= 0)
                {
                    _candidatosSuspensaoSel.Add(_catalogo[i]);
                    _candidatosSuspensaoNomes.Add(nome);
                }
            }
            // A fresh copy is bound so the ListBox picks up the new items.
            lstCandidatasSuspensao.ItemsSource = _candidatosSuspensaoNomes.ToList();

            foreach (var nome in pref.CandidatasAncoragem)
            {
                int i = _catalogoNomes.IndexOf(nome);
                if (i >= 0)
                {
                    _candidatosAncoragemSel.Add(_catalogo[i]);
                    _candidatosAncoragemNomes.Add(nome);
                }
            }
            lstCandidatasAncoragem.ItemsSource = _candidatosAncoragemNomes.ToList();
        }

        /// <summary>
        /// Called only after every input in btnLocar_Click has passed validation.
        /// </summary>
        private void SalvarPreferenciasAtuais()
        {
            // Structure names come from the combo box indexes, which map straight into
            // _catalogoNomes.
            LocacaoAutomaticaAvancadaPreferenciasService.Salvar(_caminhoProjeto, new LocacaoAutomaticaAvancadaPreferenciasModel
            {
                Criterio = cboCriterio.SelectedItem as string ?? "",
                NomeTramo = txtNomeTramo.Text,
                VaoBasicoEstimado = txtVaoBasicoEstimado.Text,
                DistCaboSolo = txtDistCaboSolo.Text,
                PassoBusca = txtPassoBusca.Text,
                EstruturaInicial = _catalogoNomes[cboEstruturaInicial.SelectedIndex],
                NumeroInicial = txtNumeroInicial.Text,
                EstruturaFinal = _catalogoNomes[cboEstruturaFinal.SelectedIndex],
                CandidatasSuspensao = _candidatosSuspensaoNomes.ToList(),
                CandidatasAncoragem = _candidatosAncoragemNomes.ToList()
            });
        }

        /// <summary>
        /// Shows whether wind (swing) parameters are saved for this project, using one text and
        /// brush for each case.
        /// </summary>
        private void AtualizarStatusParametrosVento()
        {
            bool existe = ParametrosVentoBalancoService.Existe(_caminhoProjeto);
            lblStatusParametrosVento.Text = existe
                ? "Parâmetros de vento (balanço) cadastrados neste projeto."
                : "Não configurado — o ângulo de balanço sairá zerado até salvar aqui.";
            lblStatusParametrosVento.Foreground = existe
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x0D, 0x1A, 0x2E))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC0, 0x39, 0x2B));
        }

        private void btnParametrosVentoBalanco_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the parameters window closes, so the status refreshed next
            // reflects any save made there.
            new ParametrosBalancoWindow(_caminhoProjeto) { Owner = this }.ShowDialog();
            AtualizarStatusParametrosVento();
        }

        // Forca renderizacao por software (local) para esta janela.
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HwndSource only exists from OnSourceInitialized onward, so the render mode is
            // set here and affects only this window.
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource source)
                source.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        /// <summary>
        /// Lets the custom title bar move the window.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held down, so it is only called while it is
            // pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void btnFecharJanela_Click(object sender, RoutedEventArgs e) => Close();

        // --- Criterios ---

        private void CarregarCriterios()
        {
            // The first criterion is preselected when any exist; an empty project leaves nothing
            // selected and the run is blocked later.
            var nomes = CriterioService.ListarNomes(_caminhoProjeto);
            cboCriterio.ItemsSource = nomes;
            if (nomes.Count > 0) cboCriterio.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads the chosen criterion and resolves its cable by exact name match in the cable
        /// catalog.
        /// </summary>
        private void cboCriterio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string? nome = cboCriterio.SelectedItem as string;
            // Null happens when the selection is cleared.
            if (nome == null) return;

            _criterioAtual = CriterioService.Carregar(_caminhoProjeto, nome);
            // If the criterion fails to load, the cable is cleared too, so the two never disagree.
            if (_criterioAtual == null) { _caboAtual = null; return; }

            var catalogo = CaboCatalogo.Carregar();
            _caboAtual = catalogo.FirstOrDefault(c => c.Nome == _criterioAtual.CaboSelecionado);
        }

        // --- Catalogo de estruturas ---

        private void CarregarCatalogoEstruturas()
        {
            // Loads every structure file, drops those that fail to load, and sorts by AlturaUtil
            // parsed with ParseVal, so heights that cannot be read count as 0 and come first.
            var lista = EstruturaService.ListarArquivos(_caminhoProjeto)
                .Select(caminho => (caminho, modelo: EstruturaService.Carregar(caminho)))
                .Where(x => x.modelo != null)
                .Select(x => (x.caminho, modelo: x.modelo!))
                .OrderBy(x => ParseVal(x.modelo.AlturaUtil))
                .ToList();

            _catalogo = lista.Select(x => x.modelo).ToList();
            // Only the file name is kept, and it is the key used in preferences and candidate
            // lists.
            _catalogoNomes = lista.Select(x => System.IO.Path.GetFileName(x.caminho)).ToList();

            // All four combo boxes share the same list, so a SelectedIndex from any of them
            // indexes _catalogo directly.
            cboEstruturaInicial.ItemsSource = _catalogoNomes;
            cboEstruturaFinal.ItemsSource = _catalogoNomes;
            cboCandidataSuspensao.ItemsSource = _catalogoNomes;
            cboCandidataAncoragem.ItemsSource = _catalogoNomes;

            // With an empty catalog nothing is selected, and the index checks in btnLocar_Click
            // report the missing structures.
            if (_catalogoNomes.Count > 0)
            {
                cboEstruturaInicial.SelectedIndex = 0;
                cboEstruturaFinal.SelectedIndex = 0;
                cboCandidataSuspensao.SelectedIndex = 0;
                cboCandidataAncoragem.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Suspension and anchoring buttons share the same add and remove helpers, each with its
        /// own pair of lists and its own ListBox.
        /// </summary>
        private void btnAdicionarSuspensao_Click(object sender, RoutedEventArgs e)
            => AdicionarCandidata(cboCandidataSuspensao, _candidatosSuspensaoSel, _candidatosSuspensaoNomes, lstCandidatasSuspensao);

        private void btnRemoverSuspensao_Click(object sender, RoutedEventArgs e)
            => RemoverCandidata(lstCandidatasSuspensao, _candidatosSuspensaoSel, _candidatosSuspensaoNomes);

        private void btnAdicionarAncoragem_Click(object sender, RoutedEventArgs e)
            => AdicionarCandidata(cboCandidataAncoragem, _candidatosAncoragemSel, _candidatosAncoragemNomes, lstCandidatasAncoragem);

        private void btnRemoverAncoragem_Click(object sender, RoutedEventArgs e)
            => RemoverCandidata(lstCandidatasAncoragem, _candidatosAncoragemSel, _candidatosAncoragemNomes);

        /// <summary>
        /// Appends the combo box's structure to a candidate list, refusing a second entry with the
        /// same Tipo and AlturaUtil even if it comes from another file.
        /// </summary>
        private void AdicionarCandidata(ComboBox origem, List<EstruturaModel> selecionados, List<string> nomes, ListBox lista)
        {
            if (origem.SelectedIndex < 0) return;

            int idx = origem.SelectedIndex;
            // The combo box index equals the catalog index because both come from _catalogoNomes
            // in the same order.
            EstruturaModel modelo = _catalogo[idx];

            // Nao permitir adicionar a mesma estrutura duas vezes na mesma lista.
            if (selecionados.Any(c => c.Tipo == modelo.Tipo && c.AlturaUtil == modelo.AlturaUtil))
            {
                Avisar("Essa estrutura já foi adicionada.");
                return;
            }

            // Model and name are added together to keep the parallel lists aligned.
            selecionados.Add(modelo);
            nomes.Add(_catalogoNomes[idx]);
            // Binds a new copy so the ListBox refreshes.
            lista.ItemsSource = nomes.ToList();
        }

        /// <summary>
        /// Removes the item selected in the ListBox from both parallel lists at that same index.
        /// </summary>
        private void RemoverCandidata(ListBox lista, List<EstruturaModel> selecionados, List<string> nomes)
        {
            if (lista.SelectedIndex < 0) return;

            // SelectedIndex stays the same across both RemoveAt calls because the ListBox is not
            // rebound until afterwards.
            selecionados.RemoveAt(lista.SelectedIndex);
            nomes.RemoveAt(lista.SelectedIndex);
            lista.ItemsSource = nomes.ToList();
        }

        // --- Selecao interativa de pontos na planta ---

        private void btnSelecionarInicial_Click(object sender, RoutedEventArgs e)
        {
            // The window hides while the user clicks on the profile in MainWindow and reappears
            // from the callback.
            Hide();
            _mainWindow.EntrarModoPickPontoTramoAuto(ponto =>
            {
                _pontoInicial = ponto;
                // Shows progressive distance and elevation with two decimals in invariant culture,
                // e.g. 1234.567 reads 1234.57.
                lblPontoInicial.Text = $"Prog. {ponto.Progressiva.ToString("F2", CultureInfo.InvariantCulture)} m   " +
                                       $"Cota {ponto.Cota.ToString("F2", CultureInfo.InvariantCulture)} m";
                // Shown again only when a point is picked, inside the callback.
                Show();
            }, "Clique no perfil para marcar o pé da primeira estrutura da linha.");
        }

        private void btnSelecionarFinal_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // Same flow as the start point, storing the end point instead.
            _mainWindow.EntrarModoPickPontoTramoAuto(ponto =>
            {
                _pontoFinal = ponto;
                lblPontoFinal.Text = $"Prog. {ponto.Progressiva.ToString("F2", CultureInfo.InvariantCulture)} m   " +
                                     $"Cota {ponto.Cota.ToString("F2", CultureInfo.InvariantCulture)} m";
                Show();
            }, "Clique no perfil para marcar o pé da última estrutura da linha.");
        }

        // --- Locacao ---

        private async void btnLocar_Click(object sender, RoutedEventArgs e)
        {
            // --- Validacoes ---
            if (string.IsNullOrWhiteSpace(txtNomeTramo.Text))
            {
                // Checks run in a fixed order and stop at the first failure, so only one warning
                // is shown per click.
                Avisar("Digite um nome para o tramo resultante.");
                return;
            }
            if (_criterioAtual == null || _caboAtual == null)
            {
                Avisar("Selecione um critério de cálculo válido (com cabo associado).");
                return;
            }
            // Span, clearance and step must parse and be strictly positive; a comma decimal such
            // as "0,5" is accepted.
            if (!TryParseDouble(txtVaoBasicoEstimado.Text, out double vaoBasicoEstimado) || vaoBasicoEstimado <= 0)
            {
                Avisar("Digite um valor para o Vão Básico Estimado."); return;
            }
            if (!TryParseDouble(txtDistCaboSolo.Text, out double distCaboSolo) || distCaboSolo <= 0)
            {
                Avisar("Digite um valor para a Distância Cabo-Solo."); return;
            }
            if (!TryParseDouble(txtPassoBusca.Text, out double passoBusca) || passoBusca <= 0)
            {
                Avisar("Digite um valor para o Passo de Busca."); return;
            }
            if (_pontoInicial == null)
            {
                Avisar("Selecione o ponto de início da locação no perfil."); return;
            }
            if (_pontoFinal == null)
            {
                Avisar("Selecione o ponto de fim da locação no perfil."); return;
            }
            if (cboEstruturaInicial.SelectedIndex < 0)
            {
                Avisar("Selecione a estrutura da torre inicial."); return;
            }
            if (cboEstruturaFinal.SelectedIndex < 0)
            {
                Avisar("Selecione a estrutura da torre final."); return;
            }
            // The initial structure number must be a whole number of zero or more.
            if (!int.TryParse(txtNumeroInicial.Text.Trim(), out int numeroInicial) || numeroInicial < 0)
            {
                Avisar("Digite o número da estrutura inicial."); return;
            }
            if (_candidatosSuspensaoSel.Count == 0)
            {
                Avisar("Adicione ao menos uma estrutura candidata de suspensão."); return;
            }
            if (_candidatosAncoragemSel.Count == 0)
            {
                Avisar("Adicione ao menos uma estrutura candidata de ancoragem (usada nos vértices de deflexão)."); return;
            }
            // The profile comes from MainWindow and is checked last, right before it is used.
            if (_mainWindow.PerfilAtual == null)
            {
                Avisar("Nenhum perfil carregado."); return;
            }

            // Salva as preferencias (criterio, nome do tramo, candidatas, etc.) para
            // pre-preencher na proxima vez que a janela abrir neste projeto.
            SalvarPreferenciasAtuais();

            // Loaded whether or not it is configured; the status label warns that the swing angle
            // comes out as zero when it is not.
            var parametrosVento = ParametrosVentoBalancoService.Carregar(_caminhoProjeto);

            // The end structures are taken from the catalog by combo box index and converted into
            // the service's candidate form.
            var estruturaInicial = new PontoFixoAvancado(
                _pontoInicial, LocacaoAutomaticaAvancadaService.ParaCandidatoAvancado(_catalogo[cboEstruturaInicial.SelectedIndex]), 0);
            var estruturaFinal = new PontoFixoAvancado(
                _pontoFinal, LocacaoAutomaticaAvancadaService.ParaCandidatoAvancado(_catalogo[cboEstruturaFinal.SelectedIndex]), 0);
            // Candidate order follows the order in which they were added to each list.
            var candidatosSuspensao = _candidatosSuspensaoSel.Select(LocacaoAutomaticaAvancadaService.ParaCandidatoAvancado).ToList();
            var candidatosAncoragem = _candidatosAncoragemSel.Select(LocacaoAutomaticaAvancadaService.ParaCandidatoAvancado).ToList();
            // Obstacle color table for the project, passed through to the service.
            var tabelaObstaculos = CoresObstaculosService.Carregar(_caminhoProjeto);
            var perfilAtual = _mainWindow.PerfilAtual;

            // Read here on the UI thread because the flag is passed into the background call.
            bool gerarLog = chkLogLocacao.IsChecked == true;

            // Created on the UI thread, so its callback runs on the UI thread and may update
            // controls while the service runs elsewhere.
            var progresso = new System.Progress<double>(fracao =>
            {
                _ultimaFracaoProgresso = fracao;
                progressoLocacao.Value = fracao * 100;
                AtualizarTextoProgresso();
            });

            // Disabling the button prevents a second run from starting while this one is awaited.
            btnLocar.IsEnabled = false;
            painelProgresso.Visibility = Visibility.Visible;
            progressoLocacao.Value = 0;
            _ultimaFracaoProgresso = 0;
            _cronometroLocacao = System.Diagnostics.Stopwatch.StartNew();
            // Ticks every second so the elapsed time keeps moving even between progress reports.
            _timerCronometro = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timerCronometro.Tick += (_, _) => AtualizarTextoProgresso();
            _timerCronometro.Start();
            // Draws "0%  (00:00)" right away instead of waiting for the first tick or report.
            AtualizarTextoProgresso();

            LocacaoAvancadaResultado resultado;
            TimeSpan tempoTotal;
            try
            {
                // The placement search runs on a thread-pool thread so the window stays
                // responsive; the profile was copied to a local on the UI thread beforehand.
                resultado = await System.Threading.Tasks.Task.Run(() =>
                    LocacaoAutomaticaAvancadaService.LocarLinhaInteira(
                        perfilAtual,
                        _criterioAtual,
                        _caboAtual,
                        parametrosVento,
                        distCaboSolo,
                        vaoBasicoEstimado,
                        estruturaInicial,
                        numeroInicial,
                        estruturaFinal,
                        candidatosSuspensao,
                        candidatosAncoragem,
                        passoBusca,
                        tabelaObstaculos,
                        gerarLog,
                        progresso));
            }
            finally
            {
                // The finally block stops the timer and restores the button and progress panel
                // whether or not the service throws.
                _timerCronometro?.Stop();
                tempoTotal = _cronometroLocacao?.Elapsed ?? TimeSpan.Zero;
                btnLocar.IsEnabled = true;
                painelProgresso.Visibility = Visibility.Collapsed;
            }

            // On failure the service's error message is shown and nothing is created or stored.
            if (!resultado.Sucesso)
            {
                Avisar(resultado.Erro);
                return;
            }

            string nomeCriterio = cboCriterio.SelectedItem as string ?? "";
            string nomeBase = txtNomeTramo.Text.Trim();
            // Splits the structures at the mandatory point numbers; with fewer than three limits
            // there is a single tramo named nomeBase.
            var tramos = DividirPorPontosObrigatorios(
                resultado.Estruturas, resultado.NumerosPontosObrigatorios, nomeBase);

            // Criar o(s) tramo(s) antes de exibir o resumo.
            _mainWindow.CriarTramosAutomaticos(tramos, nomeCriterio);
            // Saved only after the tramos are created, so a saved summary always matches a run
            // that finished.
            _ultimoResultado = resultado;
            _ultimoNomeBase = nomeBase;

            string? caminhoLog = null;
            // A log file is written only when it was requested and the service produced lines.
            if (gerarLog && resultado.LogLinhas.Count > 0)
            {
                try
                {
                    // The timestamp in the name, e.g. Log_LT_20240105_143000.txt, keeps each run
                    // in its own file.
                    string nomeArquivo = $"Log_{nomeBase}_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                    caminhoLog = Path.Combine(_caminhoProjeto, nomeArquivo);
                    File.WriteAllLines(caminhoLog, resultado.LogLinhas, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // A write failure is reported, but the tramos are already created and the
                    // summary is still shown, without a log path.
                    Avisar("Locação concluída, mas falhou ao salvar o Log de Locação: " + ex.Message);
                    caminhoLog = null;
                }
            }

            MostrarResultado(resultado, tramos, caminhoLog, tempoTotal);
        }

        /// <summary>Divide a lista de estruturas em tramos entre os pontos obrigatorios consecutivos.
        /// Cada tramo apos o primeiro comeca com uma copia da estrutura que o separa do anterior.</summary>
        private static List<(string nome, List<EstruturaLocada> estruturas)> DividirPorPontosObrigatorios(
            List<EstruturaLocada> estruturas, List<int> numerosLimite, string nomeBase)
        {
            // Returns (name, structures) pairs in profile order, one per span between consecutive
            // limit numbers.
            var resultado = new List<(string nome, List<EstruturaLocada> estruturas)>();

            // Sem divisao: tramo unico com o nome base.
            if (numerosLimite.Count < 2)
            {
                // With zero or one limit there is nothing to split.
                resultado.Add((nomeBase, estruturas));
                return resultado;
            }
            // Two limits only bound the whole line, so the result is again one tramo with the
            // unchanged base name.
            if (numerosLimite.Count == 2)
            {
                resultado.Add((nomeBase, estruturas));
                return resultado;
            }

            // Limits [1, 8, 15] with base "LT" give LT01 holding structures 1–8 and LT02 holding
            // 8–15, structure 8 ending one tramo and starting the next.
            for (int i = 0; i < numerosLimite.Count - 1; i++)
            {
                int numIni = numerosLimite[i];
                int numFim = numerosLimite[i + 1];

                // Both ends are inclusive, which is why the boundary structure falls in two
                // ranges; this relies on every range holding at least that structure.
                var estruturasFaixa = estruturas.Where(e => e.Numero >= numIni && e.Numero <= numFim).OrderBy(e => e.Numero).ToList();

                List<EstruturaLocada> estruturasTramo;
                // The first tramo uses its structures as they are.
                if (i == 0)
                {
                    estruturasTramo = estruturasFaixa;
                }
                else
                {
                    // Later tramos start with a clone of the shared boundary structure, so the two
                    // tramos do not hold the same object.
                    var primeira = MainWindow.ClonarEstrutura(estruturasFaixa[0]);
                    estruturasTramo = new List<EstruturaLocada> { primeira };
                    estruturasTramo.AddRange(estruturasFaixa.Skip(1));
                }

                // A two-digit suffix starting at 01 is added, e.g. "LT" then "LT01", "LT02".
                string nomeTramo = $"{nomeBase}{(i + 1):00}";
                resultado.Add((nomeTramo, estruturasTramo));
            }

            return resultado;
        }

        /// <summary>
        /// Fills the result panel: the count and kind of structures, tramo names, cost, elapsed
        /// time, log path, swing angles and warnings.
        /// </summary>
        private void MostrarResultado(LocacaoAvancadaResultado resultado, List<(string nome, List<EstruturaLocada> estruturas)> tramos, string? caminhoLog = null, TimeSpan? tempoTotal = null)
        {
            // Currency uses Brazilian formatting, e.g. 12345.6 shows as "12.345,60".
            var culture = CultureInfo.GetCultureInfo("pt-BR");
            // A structure counts as suspension when its insulator length is positive; every other
            // one counts as anchoring.
            int qtdSuspensao = resultado.Estruturas.Count(e => e.ComprimentoIsolador > 0);
            int qtdAncoragem = resultado.Estruturas.Count - qtdSuspensao;
            string nomesTramos = string.Join(", ", tramos.Select(t => t.nome));

            // The elapsed time and log path parts are added only when present.
            txtResumoResultado.Text =
                $"Linha locada com {resultado.Estruturas.Count} estruturas " +
                $"({qtdSuspensao} de suspensão, {qtdAncoragem} de ancoragem) em {tramos.Count} tramo(s): {nomesTramos}. " +
                $"Custo total estimado: R$ {resultado.CustoTotal.ToString("N2", culture)}." +
                (tempoTotal.HasValue ? $" Tempo de cálculo: {tempoTotal.Value:mm\\:ss}." : "") +
                (qtdSuspensao == 0
                    ? "\n\nNenhuma estrutura de suspensão foi necessária — todos os trechos fecharam direto entre os pontos obrigatórios (por isso não há ângulo de balanço a mostrar; ele só se aplica a estruturas de suspensão)."
                    : "") +
                (caminhoLog != null ? "\n\nLog de Locação salvo em: " + caminhoLog : "");

            // Ângulo de balanço apenas de suspensão (NBR 5422:2024, item 8.9).
            lstBalancos.ItemsSource = resultado.Balancos.Select(b =>
                $"Estrutura {b.Numero} ({b.Tipo}) — VM={b.VaoMedio:F1}m VG={b.VaoGravante:F1}m — " +
                $"θmédio={b.ThetaMedio:F1}°  θmáx={b.ThetaMax:F1}°  θmín={b.ThetaMin:F1}°").ToList();

            // The warnings box is cleared when a run produces none, so warnings from a previous
            // run do not remain.
            txtAvisos.Text = resultado.Avisos.Count > 0
                ? "Avisos:\n" + string.Join("\n", resultado.Avisos)
                : "";

            borderResultado.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Saves a text summary of the last successful run to a file chosen by the user.
        /// </summary>
        private void btnSalvarResumo_Click(object sender, RoutedEventArgs e)
        {
            if (_ultimoResultado == null)
            {
                Avisar("Nenhum resultado para salvar ainda — loce a linha primeiro.");
                return;
            }

            var dialog = new SaveFileDialog
            {
                Filter = "Arquivo de texto (*.txt)|*.txt",
                DefaultExt = ".txt",
                FileName = "Locacao.txt",
                InitialDirectory = _caminhoProjeto
            };

            // Cancelling the dialog does nothing.
            if (dialog.ShowDialog() != true) return;

            try
            {
                // Errors such as a locked or read-only file end up in the error message box below,
                // not in an unhandled exception.
                File.WriteAllText(dialog.FileName, MontarTextoResumo(_ultimoResultado, _ultimoNomeBase), Encoding.UTF8);
                MessageBox.Show("Resumo salvo com sucesso.", "Locação Automática Avançada",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível salvar o arquivo:\n" + ex.Message,
                                "Locação Automática Avançada", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the plain-text summary with structures and swing angles sorted by number and
        /// columns padded to fixed widths.
        /// </summary>
        private string MontarTextoResumo(LocacaoAvancadaResultado resultado, string nomeBase)
        {
            var culture = CultureInfo.GetCultureInfo("pt-BR");
            var sb = new StringBuilder();

            sb.AppendLine("RESUMO — LOCAÇÃO AUTOMÁTICA AVANÇADA");
            sb.AppendLine($"Gerado em {DateTime.Now:dd/MM/yyyy HH:mm}");
            sb.AppendLine($"Tramo(s) base: {nomeBase}");
            sb.AppendLine(new string('-', 70));
            sb.AppendLine($"Total de estruturas: {resultado.Estruturas.Count}");
            sb.AppendLine($"Custo total estimado: R$ {resultado.CustoTotal.ToString("N2", culture)}");
            sb.AppendLine();

            sb.AppendLine("ESTRUTURAS");
            // {e.Numero,4} right-aligns within 4 characters and {e.Tipo,-10} left-aligns within
            // 10, so the rows line up as columns.
            foreach (var e in resultado.Estruturas.OrderBy(x => x.Numero))
            {
                // A structure with no entry in CustoPorNumero is listed with cost 0.
                double custo = resultado.CustoPorNumero.GetValueOrDefault(e.Numero);
                sb.AppendLine(
                    $"  {e.Numero,4}  {e.Tipo,-10} Hu={e.AlturaUtil,6:F2} m  " +
                    $"Prog.={e.Progressiva,10:F2} m  Cota={e.CotaTerreno,8:F2} m  UTM=({e.UtmX:F2}, {e.UtmY:F2})  " +
                    $"Custo=R$ {custo.ToString("N2", culture),12}  " +
                    (e.ComprimentoIsolador > 0 ? "Suspensão" : "Ancoragem"));
            }
            sb.AppendLine();

            sb.AppendLine("ÂNGULO DE BALANÇO (NBR 5422:2024, item 8.9) — estruturas de suspensão");
            // With no suspension structures, a placeholder line replaces the swing table.
            if (resultado.Balancos.Count == 0)
            {
                sb.AppendLine("  (nenhuma estrutura de suspensão neste resultado)");
            }
            else
            {
                foreach (var b in resultado.Balancos.OrderBy(x => x.Numero))
                {
                    sb.AppendLine(
                        $"  {b.Numero,4}  {b.Tipo,-10} VM={b.VaoMedio,7:F1} m  VG={b.VaoGravante,7:F1} m  " +
                        $"θmédio={b.ThetaMedio,6:F1}°  θmáx={b.ThetaMax,6:F1}°  θmín={b.ThetaMin,6:F1}°");
                }
            }
            sb.AppendLine();

            sb.AppendLine("AVISOS");
            // Each warning goes on its own indented line, or "(nenhum)" when there are none.
            sb.AppendLine(resultado.Avisos.Count > 0
                ? string.Join("\n", resultado.Avisos.Select(a => "  - " + a))
                : "  (nenhum)");

            return sb.ToString();
        }

        /// <summary>
        /// All validation and error messages share this title and the warning icon.
        /// </summary>
        private void Avisar(string mensagem) =>
            MessageBox.Show(mensagem, "Locação Automática Avançada",
                            MessageBoxButton.OK, MessageBoxImage.Warning);

        /// <summary>
        /// Lenient number parse used for sorting: a comma is treated as the decimal point, so
        /// "12,5" gives 12.5, and blank or unparsable text gives 0.
        /// </summary>
        private static double ParseVal(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            string norm = s.Replace(',', '.');
            return double.TryParse(norm, NumberStyles.Any, CultureInfo.InvariantCulture, out double r) ? r : 0;
        }

        /// <summary>
        /// Same comma handling as ParseVal, but it reports failure so callers can reject bad input
        /// instead of using 0.
        /// </summary>
        private static bool TryParseDouble(string s, out double v) =>
            double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out v);
    }
}
