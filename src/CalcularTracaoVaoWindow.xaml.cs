/*
 * Lets the user choose a cable from the catalogue, load it, and then pick three points through the
 * main window to compute a span's tension. The constructor fills the combo with cable names.
 * Changing the selection unloads the cable and disables calculation. Loading takes the cable at
 * the selected index and enables calculation. Calculating clears the main window's markers and
 * chains three picks: left structure, right structure, then a point on the cable. Each step hides
 * this window and its callback shows it again. The result is stored in Globais, shown as text, and
 * can be copied to the clipboard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class CalcularTracaoVaoWindow : Window
    {
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Combo items are projected from this list in the same order, so a combo index is also an
        /// index into this list.
        /// </summary>
        private List<CaboModel> _cabos = new List<CaboModel>();
        private CaboModel? _caboCarregado;

        public CalcularTracaoVaoWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            _cabos = CaboCatalogo.Carregar();
            cboCabo.ItemsSource = _cabos.Select(c => c.Nome).ToList();
            // With an empty catalogue nothing is selected, so loading only shows a warning.
            if (_cabos.Count > 0)
                cboCabo.SelectedIndex = 0;
        }

        private void cboCabo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change discards the loaded cable, so a calculation never uses a cable
            // other than the one last loaded.
            _caboCarregado = null;
            txtCaboCarregado.Text = "Nenhum cabo carregado.";
            btnCalcular.IsEnabled = false;
        }

        private void btnCarregarCabo_Click(object sender, RoutedEventArgs e)
        {
            if (cboCabo.SelectedIndex < 0)
            {
                MessageBox.Show("Selecione um cabo primeiro.", "Calcular Tração do Vão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            _caboCarregado = _cabos[cboCabo.SelectedIndex];
            txtCaboCarregado.Text = $"Cabo carregado: {_caboCarregado.Nome}  (peso {_caboCarregado.Peso:F3} kgf/m)";
            btnCalcular.IsEnabled = true;
        }

        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            // Returns without doing anything if no cable is loaded; this check is what makes the
            // non-null use of _caboCarregado after the third pick hold.
            if (_caboCarregado == null) return;

            _mainWindow.LimparMarcadoresTracaoVao();
            // The window stays hidden while each point is picked; every pick callback calls Show
            // before it asks for the next point.
            Hide();
            _mainWindow.EntrarModoPickPontoTracaoVao(p1 =>
            {
                Show();
                PedirPonto2(p1);
            }, "Clique no topo da estrutura à ESQUERDA do vão.");
        }

        private void PedirPonto2(PontoPickadoPerfil p1)
        {
            Hide();
            _mainWindow.EntrarModoPickPontoTracaoVao(p2 =>
            {
                Show();
                PedirPonto3(p1, p2);
            }, "Clique no topo da estrutura à DIREITA do vão.");
        }

        private void PedirPonto3(PontoPickadoPerfil p1, PontoPickadoPerfil p2)
        {
            Hide();
            _mainWindow.EntrarModoPickPontoTracaoVao(p3 =>
            {
                Show();
                try
                {
                    var resultado = CalculoTracaoVaoService.Calcular(p1, p2, p3, _caboCarregado!);
                    Globais.UltimoResultadoTracaoVao = resultado;
                    ExibirResultado(resultado);
                }
                catch (CalculoTracaoVaoService.PontosInvalidosException ex)
                {
                    // On invalid points only the cable point is asked for again; the two structure
                    // points already picked are kept.
                    MessageBox.Show(ex.Message, "Calcular Tração do Vão", MessageBoxButton.OK, MessageBoxImage.Warning);
                    PedirPonto3(p1, p2);
                }
            }, "Clique em um ponto do cabo, entre as duas estruturas do vão.");
        }

        private void ExibirResultado(CalculoTracaoVaoService.Resultado r)
        {
            txtResultado.Text =
                $"Cabo Usado: {r.NomeCabo}\r\n" +
                $"Vão: {r.Vao.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} m\r\n" +
                $"Tração: {r.Tracao.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} kgf\r\n" +
                $"Peso: {r.Peso.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)} kgf/m\r\n" +
                $"Comprimento Cabo: {r.ComprimentoCabo.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} m";
        }

        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            // Copying needs some text in the result box; otherwise the user is warned and the
            // clipboard is left unchanged.
            if (string.IsNullOrEmpty(txtResultado.Text))
            {
                MessageBox.Show("Calcule a tração de um vão primeiro.", "Calcular Tração do Vão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Clipboard.SetText(txtResultado.Text);
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
