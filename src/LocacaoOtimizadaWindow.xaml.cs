/*
 * Runs the Locação Otimizada dialog: it collects the span limits, the cable-ground distance, the
 * two fixed end points with their structures and a list of candidate structures, then asks the
 * automatic location service to place a new tramo on the main window's profile. The constructor
 * loads the criteria, then the structure catalogue, then the saved preferences; that order matters
 * because the preferences are restored by matching names against those lists. The end points are
 * picked by hiding this window and handing a callback to the main window, which reshows it.
 * Clicking Locar validates every input, saves the preferences, converts the chosen catalogue
 * models into candidate structures and runs the service. On success it has the main window create
 * the tramo and then closes.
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
    /// <summary>
    /// Lógica de interação da janela de Locação Otimizada.
    /// </summary>
    public partial class LocacaoOtimizadaWindow : Window
    {
        private readonly MainWindow _mainWindow;
        private readonly string _caminhoProjeto;

        /// <summary>
        /// Set by cboCriterio_SelectionChanged; it stays null until a criterion loads, and Locar
        /// refuses to run while it is null.
        /// </summary>
        private CriterioModel _criterioAtual;
        /// <summary>
        /// The cable whose Nome equals the criterion's CaboSelecionado, or null when no cable
        /// matches.
        /// </summary>
        private CaboModel _caboAtual;

        /// <summary>
        /// Parallel to _catalogoNomes, item for item; the three structure combo boxes are bound to
        /// the names, so a combo's SelectedIndex also indexes this list.
        /// </summary>
        private List<EstruturaModel> _catalogo = new List<EstruturaModel>();
        private List<string> _catalogoNomes = new List<string>();

        /// <summary>
        /// Kept parallel to _candidatosNomes, in the same order as the items shown in
        /// lstCandidatas, so a list-box index removes the matching entry from both lists.
        /// </summary>
        private readonly List<EstruturaModel> _candidatosSelecionados = new List<EstruturaModel>();
        private readonly List<string> _candidatosNomes = new List<string>();

        /// <summary>
        /// Null until the user picks a point on the profile; Locar refuses to run without both
        /// points.
        /// </summary>
        private PontoPickadoPerfil _pontoInicial;
        private PontoPickadoPerfil _pontoFinal;

        public LocacaoOtimizadaWindow(MainWindow mainWindow, string caminhoProjeto)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            _caminhoProjeto = caminhoProjeto;
            // Criteria and catalogue must be loaded before CarregarPreferenciasSalvas, which can
            // only restore selections that exist in those lists.
            CarregarCriterios();
            CarregarCatalogoEstruturas();
            CarregarPreferenciasSalvas();
        }

        // ==================================================================
        // Preferências por projeto
        // ==================================================================
        private void CarregarPreferenciasSalvas()
        {
            var p = LocacaoOtimizadaPreferenciasService.Carregar(_caminhoProjeto);

            // Critério — só restaura se ainda existir na lista
            if (!string.IsNullOrEmpty(p.Criterio) && cboCriterio.Items.Contains(p.Criterio))
                cboCriterio.SelectedItem = p.Criterio;

            txtNomeTramo.Text = p.NomeTramo;
            txtMaiorVao.Text = p.MaiorVao;
            txtMenorVao.Text = p.MenorVao;
            txtVaoBasicoEstimado.Text = p.VaoBasicoEstimado;
            txtDistCaboSolo.Text = p.DistCaboSolo;

            // Estrutura inicial e número
            if (!string.IsNullOrEmpty(p.NumeroInicial))
                txtNumeroInicial.Text = p.NumeroInicial;

            // Structures are matched by file name; a name that is no longer in the catalogue
            // leaves the default first selection.
            int idxInicial = _catalogoNomes.IndexOf(p.EstruturaInicial);
            if (idxInicial >= 0)
                cboEstruturaInicial.SelectedIndex = idxInicial;

            // Estrutura final
            int idxFinal = _catalogoNomes.IndexOf(p.EstruturaFinal);
            if (idxFinal >= 0)
                cboEstruturaFinal.SelectedIndex = idxFinal;

            // Candidatas
            foreach (var nomeCandidata in p.Candidatas)
            {
                int idx = _catalogoNomes.IndexOf(nomeCandidata);
                if (idx < 0) continue; // estrutura foi removida do catálogo
                _candidatosSelecionados.Add(_catalogo[idx]);
                _candidatosNomes.Add(nomeCandidata);
            }
            AtualizarListaCandidatas();
        }

        /// <summary>
        /// Only called from btnLocar_Click after its checks, which guarantee that both structure
        /// combos have SelectedIndex &gt;= 0 for the indexing below.
        /// </summary>
        private void SalvarPreferenciasAtuais()
        {
            var p = new LocacaoOtimizadaPreferenciasModel
            {
                Criterio = cboCriterio.SelectedItem as string ?? "",
                NomeTramo = txtNomeTramo.Text,
                MaiorVao = txtMaiorVao.Text,
                MenorVao = txtMenorVao.Text,
                VaoBasicoEstimado = txtVaoBasicoEstimado.Text,
                DistCaboSolo = txtDistCaboSolo.Text,
                EstruturaInicial = _catalogoNomes[cboEstruturaInicial.SelectedIndex],
                NumeroInicial = txtNumeroInicial.Text,
                EstruturaFinal = _catalogoNomes[cboEstruturaFinal.SelectedIndex],
                Candidatas = _candidatosNomes.ToList()
            };
            LocacaoOtimizadaPreferenciasService.Salvar(_caminhoProjeto, p);
        }

        // ==================================================================
        // Janela fina
        // ==================================================================
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // OnSourceInitialized is the first point at which the window's HwndSource exists; this
            // window is then set to software-only rendering.
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource source)
                source.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so it is called only for a press.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void btnFecharJanela_Click(object sender, RoutedEventArgs e) => Close();

        // ==================================================================
        // Critérios
        // ==================================================================
        private void CarregarCriterios()
        {
            var nomes = CriterioService.ListarNomes(_caminhoProjeto);
            cboCriterio.ItemsSource = nomes;
            // With no criteria the combo stays empty, _criterioAtual stays null and Locar shows a
            // warning.
            if (nomes.Count > 0) cboCriterio.SelectedIndex = 0;
        }

        private void cboCriterio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var nome = cboCriterio.SelectedItem as string;
            if (nome == null) return;

            // The criterion is reloaded from the project every time the selection changes; a null
            // result clears the cable as well.
            _criterioAtual = CriterioService.Carregar(_caminhoProjeto, nome);

            // Busca o cabo associado
            if (_criterioAtual != null)
            {
                var cabos = CaboCatalogo.Carregar();
                // Cables are matched by exact name; when nothing matches, _caboAtual becomes null
                // and Locar rejects the criterion.
                _caboAtual = cabos.FirstOrDefault(c => c.Nome == _criterioAtual.CaboSelecionado);
            }
            else
            {
                _caboAtual = null;
            }
        }

        // ==================================================================
        // Catálogo de estruturas
        // ==================================================================
        private void CarregarCatalogoEstruturas()
        {
            var arquivos = EstruturaService.ListarArquivos(_caminhoProjeto);
            // Structure files whose model fails to load are dropped, and the rest are sorted by
            // usable height in ascending order. An AlturaUtil that is blank or cannot be parsed
            // counts as 0, so "", "9" and "12,5" sort as 0, 9, 12.5.
            var itens = arquivos
                .Select(caminho => (caminho, modelo: EstruturaService.Carregar(caminho)))
                .Where(x => x.modelo != null)
                .Select(x => (x.caminho, modelo: x.modelo!))
                .OrderBy(x => ParseVal(x.modelo.AlturaUtil))
                .ToList();

            _catalogo = itens.Select(x => x.modelo).ToList();
            // Only the file name, not the full path, is kept, and that is the form the preferences
            // file stores and matches against.
            _catalogoNomes = itens.Select(x => Path.GetFileName(x.caminho)).ToList();

            // All three combo boxes share one list of names, so their indexes line up with
            // _catalogo.
            cboEstruturaInicial.ItemsSource = _catalogoNomes;
            cboEstruturaFinal.ItemsSource = _catalogoNomes;
            cboEstruturaCandidata.ItemsSource = _catalogoNomes;

            if (_catalogoNomes.Count > 0)
            {
                cboEstruturaInicial.SelectedIndex = 0;
                cboEstruturaFinal.SelectedIndex = 0;
                cboEstruturaCandidata.SelectedIndex = 0;
            }
        }

        private void btnAdicionarCandidata_Click(object sender, RoutedEventArgs e)
        {
            if (cboEstruturaCandidata.SelectedIndex < 0) return;

            int idx = cboEstruturaCandidata.SelectedIndex;
            var modelo = _catalogo[idx];

            // A duplicate is judged by the Tipo and AlturaUtil strings, not by file name, so two
            // files with equal values count as the same structure.
            if (_candidatosSelecionados.Any(c =>
                c.Tipo == modelo.Tipo && c.AlturaUtil == modelo.AlturaUtil))
            {
                Avisar("Essa estrutura já foi adicionada.");
                return;
            }

            _candidatosSelecionados.Add(modelo);
            _candidatosNomes.Add(_catalogoNomes[idx]);
            AtualizarListaCandidatas();
        }

        private void btnRemoverCandidata_Click(object sender, RoutedEventArgs e)
        {
            if (lstCandidatas.SelectedIndex < 0) return;
            // lstCandidatas shows a copy of the names, so it is not refreshed until
            // AtualizarListaCandidatas runs, and the second read of SelectedIndex still returns
            // the same index.
            _candidatosSelecionados.RemoveAt(lstCandidatas.SelectedIndex);
            _candidatosNomes.RemoveAt(lstCandidatas.SelectedIndex);
            AtualizarListaCandidatas();
        }

        private void AtualizarListaCandidatas()
        {
            // A new copy is assigned each time because re-assigning the same List<T>, which raises
            // no change events, would not refresh the ListBox.
            lstCandidatas.ItemsSource = _candidatosNomes.ToList();
        }

        // ==================================================================
        // Seleção dos pontos fixos (oculta a janela e volta no clique)
        // ==================================================================
        private void btnSelecionarInicial_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden so the user can click on the main window's profile; the
            // callback stores the point and shows the window again.
            Hide();
            _mainWindow.EntrarModoPickPontoTramoAuto(ponto =>
            {
                _pontoInicial = ponto;
                // Invariant culture with two decimals, so a station of 1234.5 is shown as "Prog.
                // 1234.50 m".
                lblPontoInicial.Text =
                    $"Prog. {ponto.Progressiva.ToString("F2", CultureInfo.InvariantCulture)} m   " +
                    $"Cota {ponto.Cota.ToString("F2", CultureInfo.InvariantCulture)} m";
                Show();
            }, "Clique no perfil para marcar o pé da primeira estrutura do novo tramo.");
        }

        private void btnSelecionarFinal_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            _mainWindow.EntrarModoPickPontoTramoAuto(ponto =>
            {
                _pontoFinal = ponto;
                lblPontoFinal.Text =
                    $"Prog. {ponto.Progressiva.ToString("F2", CultureInfo.InvariantCulture)} m   " +
                    $"Cota {ponto.Cota.ToString("F2", CultureInfo.InvariantCulture)} m";
                Show();
            }, "Clique no perfil para marcar o pé da última estrutura do novo tramo.");
        }

        // ==================================================================
        // Locar
        // ==================================================================
        private void btnLocar_Click(object sender, RoutedEventArgs e)
        {
            // Validações
            if (string.IsNullOrWhiteSpace(txtNomeTramo.Text))
            {
                Avisar("Digite um nome para o tramo.");
                return;
            }
            // Both are required, because the criterion is useless to the service without a
            // matching cable.
            if (_criterioAtual == null || _caboAtual == null)
            {
                Avisar("Selecione um critério de cálculo válido (com cabo associado).");
                return;
            }
            // A comma or a dot is accepted as the decimal mark ("12,5" becomes 12.5), and zero or
            // negative values are rejected in the same way as text that cannot be parsed.
            if (!TryParseDouble(txtMaiorVao.Text, out double maiorVao) || maiorVao <= 0)
            {
                Avisar("Digite um valor para o Maior Vão.");
                return;
            }
            if (!TryParseDouble(txtMenorVao.Text, out double menorVao) || menorVao <= 0)
            {
                Avisar("Digite um valor para o Menor Vão.");
                return;
            }
            if (!TryParseDouble(txtVaoBasicoEstimado.Text, out double vaoBasico) || vaoBasico <= 0)
            {
                Avisar("Digite um valor para o Vão Básico Estimado.");
                return;
            }
            if (!TryParseDouble(txtDistCaboSolo.Text, out double distCaboSolo) || distCaboSolo <= 0)
            {
                Avisar("Digite um valor para a Distância Cabo-Solo.");
                return;
            }
            if (_pontoInicial == null)
            {
                Avisar("Selecione o ponto inicial do tramo no perfil.");
                return;
            }
            if (_pontoFinal == null)
            {
                Avisar("Selecione o ponto final do tramo no perfil.");
                return;
            }
            if (cboEstruturaInicial.SelectedIndex < 0)
            {
                Avisar("Selecione a estrutura da torre inicial.");
                return;
            }
            if (cboEstruturaFinal.SelectedIndex < 0)
            {
                Avisar("Selecione a estrutura da torre final.");
                return;
            }
            // Zero is accepted as a starting number; only negative numbers and text that is not an
            // integer are rejected.
            if (!int.TryParse(txtNumeroInicial.Text.Trim(), out int numeroInicial) || numeroInicial < 0)
            {
                Avisar("Digite o número da estrutura inicial.");
                return;
            }
            if (_candidatosSelecionados.Count == 0)
            {
                Avisar("Adicione ao menos uma estrutura candidata para as torres intermediárias.");
                return;
            }

            // The profile is checked after all form inputs, so form errors are reported first.
            var perfil = _mainWindow.PerfilAtual;
            if (perfil == null)
            {
                Avisar("Nenhum perfil carregado.");
                return;
            }

            // Salva as preferências antes de calcular.
            SalvarPreferenciasAtuais();

            // Monta objetos de entrada
            var inicialModelo = _catalogo[cboEstruturaInicial.SelectedIndex];
            var finalModelo = _catalogo[cboEstruturaFinal.SelectedIndex];

            // The fixed end structures go through the same conversion as the candidates, so blank
            // fields in them also become 0.
            var estFixaInicial = ParaCandidato(inicialModelo);
            var estFixaFinal = ParaCandidato(finalModelo);

            // Candidates are passed in the order they appear in the list.
            var candidatos = _candidatosSelecionados.Select(ParaCandidato).ToList();

            var tabelaObstaculos = CoresObstaculosService.Carregar(_caminhoProjeto);

            var resultado =
                LocacaoAutomaticaService.Executar(
                    perfil, _criterioAtual, _caboAtual, distCaboSolo,
                    maiorVao, menorVao, vaoBasico,
                    new PontoFixoAuto(_pontoInicial, estFixaInicial),
                    numeroInicial,
                    new PontoFixoAuto(_pontoFinal, estFixaFinal),
                    candidatos, tabelaObstaculos);

            // The preferences have already been saved at this point, so a failed run still keeps
            // the values the user typed.
            if (!resultado.Sucesso)
            {
                MessageBox.Show(resultado.Erro, "Locação Otimizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Cria o tramo com as estruturas locadas
            string nomeCriterio = cboCriterio.SelectedItem as string ?? "";
            // The tramo name is trimmed here; validation only rejected empty or whitespace-only
            // names.
            _mainWindow.CriarTramoAutomatico(txtNomeTramo.Text.Trim(), nomeCriterio, resultado.Estruturas);

            // The optional warning appears after the tramo has been created and does not undo it.
            if (!string.IsNullOrEmpty(resultado.Aviso))
                MessageBox.Show(resultado.Aviso, "Locação Otimizada — Aviso", MessageBoxButton.OK, MessageBoxImage.Information);

            // The window closes only on success; any validation or service failure leaves it open
            // for correction.
            Close();
        }

        // ==================================================================
        // Auxiliares
        // ==================================================================
        private void Avisar(string mensagem)
        {
            MessageBox.Show(mensagem, "Locação Otimizada", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Every numeric string in the model is converted with ParseVal, so a blank or invalid
        /// field becomes 0 instead of stopping the conversion.
        /// </summary>
        private static CandidatoEstrutura ParaCandidato(EstruturaModel m) => new CandidatoEstrutura(
            m.Tipo,
            ParseVal(m.AlturaUtil),
            ParseVal(m.DistF1F2),
            ParseVal(m.DistF2F3),
            ParseVal(m.DistF3PR1),
            ParseVal(m.DistF3PR2),
            ParseVal(m.AlturaTotalPoste),
            ParseVal(m.CargaPoste),
            ParseVal(m.ComprimentoIsolador),
            ParseVal(m.DistLateralFase1),
            ParseVal(m.DistLateralFase2),
            ParseVal(m.DistLateralFase3),
            ParseVal(m.DistLateralPR2PR3),
            m.EhCircuitoDuplo);

        /// <summary>
        /// A comma is turned into a dot and the text is parsed with invariant culture, so "1,5"
        /// gives 1.5; blank or invalid text gives 0.
        /// </summary>
        private static double ParseVal(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        /// <summary>
        /// Same comma-to-dot parsing as ParseVal, but it reports failure so that callers can show a
        /// warning instead of quietly using 0.
        /// </summary>
        private static bool TryParseDouble(string s, out double v) =>
            double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out v);
    }
}
