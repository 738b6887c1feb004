/*
 * Dialog for the older wind-pressure calculation: it reads fourteen text boxes into a
 * PressaoVentoInput, runs PressaoVentoService.Calcular and shows the six rounded results. On
 * confirmation it exposes QoMax and QoRed, the two pressures rather than the wind speeds, through
 * VentoMaximoResultado and VentoReduzidoResultado. Saved inputs are loaded in the constructor, and
 * Gravar writes the current inputs through the same service, so file keys and these boxes
 * correspond one to one. Both close buttons set DialogResult, so the window must be shown with
 * ShowDialog.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalsaFen
{
    public partial class PressaoVentosWindow : Window
    {
        /// <summary>
        /// Set only by a successful calculation and never cleared, so the confirm button uses the
        /// last good result even after the boxes change.
        /// </summary>
        private PressaoVentoResultado _ultimoResultado;

        /// <summary>
        /// Ao confirmar, retorna o Qo máximo desta janela.
        /// </summary>
        public double VentoMaximoResultado { get; private set; }

        /// <summary>
        /// Resultado correspondente: Qo do vento reduzido.
        /// </summary>
        public double VentoReduzidoResultado { get; private set; }

        public PressaoVentosWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the text boxes that call
            // creates.
            CarregarDadosSalvos();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, so the state is checked first.
                DragMove();
            }
        }

        private void CarregarDadosSalvos()
        {
            // Null means no saved file exists, and the boxes are then left unchanged.
            var dados = PressaoVentoService.Carregar();
            if (dados == null)
            {
                return;
            }

            // Every zero, including a key absent from the file, shows as an empty box that must be
            // filled before calculating.
            txtKr.Text = FormatCampo(dados.Kr);
            txtN30.Text = FormatCampo(dados.N30);
            txtKd30.Text = FormatCampo(dados.Kd30);
            txtN2.Text = FormatCampo(dados.N2);
            txtKd2.Text = FormatCampo(dados.Kd2);
            txtA.Text = FormatCampo(dados.A);
            txtB.Text = FormatCampo(dados.B);
            txtHm.Text = FormatCampo(dados.Hm);
            txtTc.Text = FormatCampo(dados.Tc);
            txtAlt.Text = FormatCampo(dados.Alt);
            txtTRetMax.Text = FormatCampo(dados.TRetMax);
            txtTRetRed.Text = FormatCampo(dados.TRetRed);
            txtTMin.Text = FormatCampo(dados.TMin);
            txtTMedEds.Text = FormatCampo(dados.TMedEds);
        }

        private bool LerEntrada(out PressaoVentoInput entrada, out string erro)
        {
            entrada = new PressaoVentoInput();
            erro = string.Empty;

            // Fields are read in order, and the chain stops at the first empty or invalid one.
            // That field's label goes into erro for the warning box.
            return TentarLer(txtKr, "Kr - Coeficiente de Rugosidade", out entrada.Kr, ref erro)
                && TentarLer(txtN30, "n - Correção da Vel. do Vento, 30s", out entrada.N30, ref erro)
                && TentarLer(txtKd30, "Kd - Período de Integração, 30s", out entrada.Kd30, ref erro)
                && TentarLer(txtN2, "n - Correção da Vel. do Vento, 2s", out entrada.N2, ref erro)
                && TentarLer(txtKd2, "Kd - Período de Integração, 2s", out entrada.Kd2, ref erro)
                && TentarLer(txtA, "Parâmetro \"a\" (Figura 29 da NBR-5422)", out entrada.A, ref erro)
                && TentarLer(txtB, "Parâmetro \"b\" (Figura 30 da NBR-5422)", out entrada.B, ref erro)
                && TentarLer(txtHm, "Hm - Altura Média das Estruturas", out entrada.Hm, ref erro)
                && TentarLer(txtTc, "Tc - Temperatura Coincidente", out entrada.Tc, ref erro)
                && TentarLer(txtAlt, "Alt - Altitude Média da Implantação da LT", out entrada.Alt, ref erro)
                && TentarLer(txtTRetMax, "Período de Retorno - Vento Máximo", out entrada.TRetMax, ref erro)
                && TentarLer(txtTRetRed, "Período de Retorno - Vento Reduzido", out entrada.TRetRed, ref erro)
                && TentarLer(txtTMin, "Temperatura Mínima", out entrada.TMin, ref erro)
                && TentarLer(txtTMedEds, "Temperatura Média EDS", out entrada.TMedEds, ref erro);
        }

        private static bool TentarLer(TextBox caixa, string nomeCampo, out double valor, ref string erro)
        {
            valor = 0;
            // The text is trimmed before the empty check, so a box holding only spaces counts as
            // empty.
            var texto = caixa.Text.Trim();
            if (string.IsNullOrEmpty(texto))
            {
                erro = $"Informe o campo \"{nomeCampo}\".";
                return false;
            }

            // A comma is accepted as the decimal mark, so "0,85" becomes "0.85". A thousands
            // separator then fails, because NumberStyles.Float excludes group separators.
            texto = texto.Replace(',', '.');
            if (!double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out valor))
            {
                erro = $"Valor inválido no campo \"{nomeCampo}\".";
                return false;
            }

            return true;
        }

        private static string FormatCampo(double valor)
        {
            // Uses the invariant culture so reloaded values show '.' decimals, which TentarLer
            // accepts directly.
            return valor != 0 ? valor.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            if (!LerEntrada(out var entrada, out var erro))
            {
                MessageBox.Show(erro, "Cálculo de Pressão de Vento", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Results come back already rounded to two decimals, so F2 here only pads; for
            // example, 12.5 shows as 12.50.
            _ultimoResultado = PressaoVentoService.Calcular(entrada);

            txtVpMax.Text = _ultimoResultado.VpMax.ToString("F2", CultureInfo.InvariantCulture);
            txtVpRed.Text = _ultimoResultado.VpRed.ToString("F2", CultureInfo.InvariantCulture);
            txtRho.Text = _ultimoResultado.Rho.ToString("F2", CultureInfo.InvariantCulture);
            txtQoMax.Text = _ultimoResultado.QoMax.ToString("F2", CultureInfo.InvariantCulture);
            txtQoRed.Text = _ultimoResultado.QoRed.ToString("F2", CultureInfo.InvariantCulture);
            txtQoEstr.Text = _ultimoResultado.QoEstr.ToString("F2", CultureInfo.InvariantCulture);
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before saving, so this window never passes an incomplete set of
            // inputs to Salvar.
            if (!LerEntrada(out var entrada, out var erro))
            {
                MessageBox.Show(erro, "Cálculo de Pressão de Vento", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            PressaoVentoService.Salvar(entrada);
            MessageBox.Show("Dados salvos.", "Cálculo de Pressão de Vento", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnUsarValores_Click(object sender, RoutedEventArgs e)
        {
            if (_ultimoResultado == null)
            {
                MessageBox.Show("Clique em CALCULAR antes de usar os valores.", "Cálculo de Pressão de Vento", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // These are pressures, unlike the 2024 window, which returns its VentoMax and
            // VentoRed.
            VentoMaximoResultado = _ultimoResultado.QoMax;
            VentoReduzidoResultado = _ultimoResultado.QoRed;
            DialogResult = true;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false leaves both result properties at 0.
            DialogResult = false;
        }
    }
}
