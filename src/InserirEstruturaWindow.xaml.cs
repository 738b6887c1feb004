/*
 * Lets the user pick a structure file from the project's "Estrutura" folder, shows its dimensions
 * and hands a new EstruturaLocada to the main window for placement. Selecting a combo item loads
 * that file, fills the visible boxes and caches the remaining values in private fields, which
 * btnInserir_Click later copies into the structure. The recognize button hides the window while
 * the main window picks an already placed structure; the callback then selects the matching file
 * and number. The _encerrando flag separates closing through "next step" from any other close, and
 * only the other closes end insertion and cancel edit mode.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace JalsaFen
{
    public partial class InserirEstruturaWindow : Window
    {
        /// <summary>
        /// Every mode switch goes through this reference, and the window passes itself back so the
        /// main window can show it again.
        /// </summary>
        private readonly MainWindow _mainWindow;
        private readonly string _caminhoProjeto;
        /// <summary>
        /// Set to true only in btnProximoPasso_Click, right before Close, so that Window_Closing
        /// skips its cancel calls.
        /// </summary>
        private bool _encerrando = false;

        // Campos ocultos com dados da estrutura selecionada
        private double _alturaTotalPosteAtual = 0;
        /// <summary>
        /// These are filled in cmbEstrutura_SelectionChanged and read in btnInserir_Click. If a
        /// later file fails to load, they keep the previous structure's values.
        /// </summary>
        private double _cargaPosteAtual = 0;
        private double _comprimentoIsoladorAtual = 0;
        private double _distLateralPR2PR3Atual = 0;
        private double _distLateralFase3Atual = 0;
        private double _distLateralFase2Atual = 0;
        private double _distLateralFase1Atual = 0;
        private bool _circuitoDuploAtual = false;

        public InserirEstruturaWindow(MainWindow mainWindow, string nomeTramo, string caminhoProjeto)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            _caminhoProjeto = caminhoProjeto;
            lblTramo.Text = $"Tramo: {nomeTramo}";
            // Setting SelectedIndex to 0 in CarregarEstruturas is what fills the boxes and fields,
            // provided cmbEstrutura_SelectionChanged is attached to the combo.
            CarregarEstruturas();
        }

        private void btnReconhecerEstrutura_Click(object sender, RoutedEventArgs e)
        {
            // The window is only hidden, not closed, so its selection and number survive; the
            // callback shows it again. The callback's second argument is ignored.
            this.Hide();
            _mainWindow.EntrarModoSelecaoEstrutura((est, tramo) =>
            {
                AplicarEstruturaReconhecida(est);
                this.Show();
                this.Activate();
            },
            "Aproxime o mouse de uma estrutura já locada e clique para reconhecer o tipo.",
            true);
        }

        private void AplicarEstruturaReconhecida(EstruturaLocada est)
        {
            // est.Tipo é o nome do arquivo sem extensão ("Estrutura-09 BT 3F - ...")

            // Percorre as estruturas da lista para achar o arquivo cujo NOME e ALTURA util batem
            string arquivoEncontrado = null;
            // Every file whose name matches est.Tipo is loaded in turn, because the same type name
            // can exist at more than one useful height. The first file whose height is within 0.01
            // wins.
            foreach (var item in cmbEstrutura.Items)
            {
                string nomeArq = item as string;
                if (nomeArq == null) continue;
                
                // Compara nome sem extensão com est.Tipo
                string nomeSemExt = Path.GetFileNameWithoutExtension(nomeArq);
                if (nomeSemExt != est.Tipo) continue;
                
                // Carrega o .atsp desta estrutura e compara AlturaUtil
                string caminho = Path.Combine(_caminhoProjeto, "Estrutura", nomeArq);
                var modelo = EstruturaService.Carregar(caminho);
                if (modelo == null) continue;
                
                double alturaModelo = ParseVal(modelo.AlturaUtil);
                // For example, a placed height of 9.005 against a file value of "9,00" (which
                // parses to 9.0) gives a difference of 0.005 and is accepted.
                if (Math.Abs(alturaModelo - est.AlturaUtil) < 0.01)
                {
                    arquivoEncontrado = nomeArq;
                    break;
                }
            }

            // When nothing matches, the combo and the number box are left unchanged.
            if (arquivoEncontrado == null)
            {
                MessageBox.Show(
                    $"A estrutura \"{est.Tipo}\" ({est.AlturaUtil:F2} m) não foi encontrada na lista de " +
                    $"estruturas do projeto.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Seleciona no combo
            cmbEstrutura.SelectedItem = arquivoEncontrado;
            txtNumero.Text = est.Numero.ToString();
        }

        /// <summary>Atualiza automaticamente o número da próxima estrutura (chamado externamente).</summary>
        public void AtualizarNumero(int num)
        {
            txtNumero.Text = num.ToString();
        }

        /// <summary>Lê o número atualmente preenchido no topo da janela. Retorna null se vazio ou inválido.</summary>
        public int? NumeroAtual
        {
            get
            {
                // Returns null for an empty box or for text outside the int range, such as
                // "99999999999".
                if (int.TryParse(txtNumero.Text.Trim(), out int n))
                    return n;
                return null;
            }
        }

        /// <summary>
        /// Marking the input as handled rejects the typed text: "7" passes, while "-" or "," is
        /// dropped.
        /// </summary>
        private void txtNumero_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Aceita apenas dígitos inteiros no campo de número da estrutura
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"^\d+$");
        }

        private void CarregarEstruturas()
        {
            // The combo holds only bare file names. The folder path is rebuilt from
            // _caminhoProjeto and "Estrutura" wherever a file is loaded.
            cmbEstrutura.Items.Clear();
            var arquivos = EstruturaService.ListarArquivos(_caminhoProjeto);
            foreach (var arq in arquivos)
                cmbEstrutura.Items.Add(Path.GetFileName(arq));
            if (cmbEstrutura.Items.Count > 0)
                cmbEstrutura.SelectedIndex = 0;
        }

        private void cmbEstrutura_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string nomeArquivo = cmbEstrutura.SelectedItem as string;
            if (nomeArquivo == null) return;
            
            string caminho = Path.Combine(_caminhoProjeto, "Estrutura", nomeArquivo);
            var modelo = EstruturaService.Carregar(caminho);
            // A null model returns early, leaving the boxes and cached fields showing the
            // previously selected structure.
            if (modelo == null) return;
            
            // Atualiza campos visuais
            txtInserAlturaUtil.Text = modelo.AlturaUtil;
            txtInserDistF3PR2.Text = modelo.DistF3PR2;
            txtInserDistF3PR1.Text = modelo.DistF3PR1;
            txtInserDistF2F3.Text = modelo.DistF2F3;
            txtInserDistF1F2.Text = modelo.DistF1F2;
            
            // Armazena os campos ocultos
            _alturaTotalPosteAtual = ParseVal(modelo.AlturaTotalPoste);
            _cargaPosteAtual = ParseVal(modelo.CargaPoste);
            _comprimentoIsoladorAtual = ParseVal(modelo.ComprimentoIsolador);
            _distLateralPR2PR3Atual = ParseVal(modelo.DistLateralPR2PR3);
            _distLateralFase3Atual = ParseVal(modelo.DistLateralFase3);
            _distLateralFase2Atual = ParseVal(modelo.DistLateralFase2);
            _distLateralFase1Atual = ParseVal(modelo.DistLateralFase1);
            _circuitoDuploAtual = modelo.EhCircuitoDuplo;
        }

        private void btnInserir_Click(object sender, RoutedEventArgs e)
        {
            string nomeArquivo = cmbEstrutura.SelectedItem as string;
            if (nomeArquivo == null)
            {
                MessageBox.Show("Selecione uma estrutura na lista.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            // Pega a Altura Útil da estrutura do combo
            double alturaUtil = ParseVal(txtInserAlturaUtil.Text);
            if (alturaUtil <= 0)
            {
                MessageBox.Show("Altura Útil inválida na estrutura selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Tipo is the file name without its extension, which is the same key that
            // AplicarEstruturaReconhecida compares against est.Tipo.
            string tipo = Path.GetFileNameWithoutExtension(nomeArquivo);
            
            // Cria a estrutura a partir dos dados do arquivo
            var estrutura = new EstruturaLocada
            {
                Tipo = tipo,
                AlturaUtil = alturaUtil,
                DistF3PR2 = ParseVal(txtInserDistF3PR2.Text),
                DistF3PR1 = ParseVal(txtInserDistF3PR1.Text),
                DistF2F3 = ParseVal(txtInserDistF2F3.Text),
                DistF1F2 = ParseVal(txtInserDistF1F2.Text),
                DistLateralPR2PR3 = _distLateralPR2PR3Atual,
                DistLateralFase3 = _distLateralFase3Atual,
                DistLateralFase2 = _distLateralFase2Atual,
                DistLateralFase1 = _distLateralFase1Atual,
                AlturaTotalPoste = _alturaTotalPosteAtual,
                CargaPoste = _cargaPosteAtual,
                ComprimentoIsolador = _comprimentoIsoladorAtual,
                CircuitoDuplo = _circuitoDuploAtual
            };

            // The main window receives this window so it can return to it after placement; hiding
            // keeps the current selection.
            _mainWindow.EntrarModoInsercao(estrutura, this);
            this.Hide();
        }

        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.MostrarBotaoVoltarInsercao(this);
            this.Hide();
        }

        private void btnProximoPasso_Click(object sender, RoutedEventArgs e)
        {
            // The flag must be set before Close, because Close raises Window_Closing
            // synchronously.
            _encerrando = true;
            _mainWindow.EncerrarModoInsercao();
            _mainWindow.AbrirBarraEdicao();
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close other than "next step", such as the title-bar button, ends insertion and
            // cancels edit mode.
            if (!_encerrando)
            {
                _mainWindow.EncerrarModoInsercao();
                _mainWindow.CancelarModoEdicao();
            }
        }

        /// <summary>
        /// Commas become dots before an invariant-culture parse, so "12,5" gives 12.5. A value like
        /// "1,234.5" becomes "1.234.5", fails to parse and returns 0, as does blank text.
        /// </summary>
        private static double ParseVal(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            if (!double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double val))
                return 0;
            return val;
        }
    }
}
