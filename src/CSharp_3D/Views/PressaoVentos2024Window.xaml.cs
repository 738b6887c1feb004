/*
 * Dialog that reads inputs for the 2024 wind calculation from text boxes and two combo boxes,
 * passes them to PressaoVento2024Service.Calcular, and shows the results. On confirmation it
 * exposes VentoMax and VentoRed through two properties. The constructor sets combo defaults and
 * then replaces every field with saved data when the service returns any. Calculating stores the
 * result in _ultimoResultado, which the confirm button requires, while saving reads and stores
 * only the inputs. Both close buttons set DialogResult, so the window must be opened with
 * ShowDialog.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace JalsaFen
{
    public partial class PressaoVentos2024Window : Window
    {
        /// <summary>
        /// Null until the first successful calculation. A later failed read returns early and keeps
        /// the previous result, so confirming may use values from before the last edit.
        /// </summary>
        private PressaoVento2024Resultado _ultimoResultado;

        /// <summary>
        /// Ao confirmar, retorna o vento máximo (VentoMax) desta janela.
        /// </summary>
        public double VentoMaximoResultado { get; private set; }

        /// <summary>
        /// Resultado correspondente ao vento reduzido (VentoRed).
        /// </summary>
        public double VentoReduzidoResultado { get; private set; }

        public PressaoVentos2024Window()
        {
            InitializeComponent();

            // Defaults must be set before CarregarDadosSalvos, which overrides them when a saved
            // file exists.
            cboRegiao.SelectedIndex = 0;
            cboCategoriaTerreno.SelectedIndex = 1;

            CarregarDadosSalvos();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                // OnSourceInitialized is the first point where the window's HwndSource exists, and
                // from here the window renders in software only.
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CarregarDadosSalvos()
        {
            var dados = PressaoVento2024Service.Carregar();
            if (dados == null)
            {
                return;
            }

            // Combo indices come straight from the enum values, so the item order in each combo
            // box must match its enum's numeric order.
            cboRegiao.SelectedIndex = (int)dados.Regiao;
            cboCategoriaTerreno.SelectedIndex = (int)dados.CategoriaTerreno;
            txtVRMax.Text = FormatCampo(dados.VRMax);
            txtVRRed.Text = FormatCampo(dados.VRRed);
            txtAlturaCabo.Text = FormatCampo(dados.AlturaCabo);
            txtVao.Text = FormatCampo(dados.Vao);
            txtDiametroCabo.Text = FormatCampo(dados.DiametroCaboMm);
            txtTemperatura.Text = FormatCampo(dados.Temperatura);
            txtAltitude.Text = FormatCampo(dados.Altitude);
        }

        private bool LerEntrada(out PressaoVento2024Input entrada, out string erro)
        {
            entrada = new PressaoVento2024Input
            {
                Regiao = (RegiaoVento2024)cboRegiao.SelectedIndex,
                CategoriaTerreno = (CategoriaTerreno2024)cboCategoriaTerreno.SelectedIndex
            };
            erro = string.Empty;

            // The && chain stops at the first field that fails, so erro names only that field and
            // later fields stay 0.
            return TentarLer(txtVRMax, "VR - Velocidade de Referência (Vento Máximo)", out entrada.VRMax, ref erro)
                && TentarLer(txtVRRed, "VR - Velocidade de Referência (Vento Reduzido)", out entrada.VRRed, ref erro)
                && TentarLer(txtAlturaCabo, "h - Altura Média do Cabo", out entrada.AlturaCabo, ref erro)
                && TentarLer(txtVao, "L - Comprimento do Vão", out entrada.Vao, ref erro)
                && TentarLer(txtDiametroCabo, "d - Diâmetro do Cabo", out entrada.DiametroCaboMm, ref erro)
                && TentarLer(txtTemperatura, "t - Temperatura do Ar", out entrada.Temperatura, ref erro)
                && TentarLer(txtAltitude, "Alt - Altitude Média da Região", out entrada.Altitude, ref erro);
        }

        private static bool TentarLer(TextBox caixa, string nomeCampo, out double valor, ref string erro)
        {
            valor = 0;
            var texto = caixa.Text.Trim();
            if (string.IsNullOrEmpty(texto))
            {
                erro = $"Informe o campo \"{nomeCampo}\".";
                return false;
            }

            // Example: " 1,5 " trims to "1,5", becomes "1.5" and parses as 1.5. By contrast,
            // "1.234,5" becomes "1.234.5" and is rejected, because NumberStyles.Float allows no
            // group separators.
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
            // A zero shows as an empty box, so a saved 0 reloads blank and must be retyped before
            // LerEntrada accepts it.
            return valor != 0 ? valor.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            if (!LerEntrada(out var entrada, out var erro))
            {
                MessageBox.Show(erro, "Cálculo de Pressão de Vento — NBR 5422:2024", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _ultimoResultado = PressaoVento2024Service.Calcular(entrada);

            // Mu is shown with three decimals and GC and GL with four, while the rest use two.
            txtVP30sMax.Text = _ultimoResultado.VP30sMax.ToString("F2", CultureInfo.InvariantCulture);
            txtVP30sRed.Text = _ultimoResultado.VP30sRed.ToString("F2", CultureInfo.InvariantCulture);
            txtMu.Text = _ultimoResultado.Mu.ToString("F3", CultureInfo.InvariantCulture);
            txtCx.Text = _ultimoResultado.Cx.ToString("F2", CultureInfo.InvariantCulture);
            txtGC.Text = _ultimoResultado.GC.ToString("F4", CultureInfo.InvariantCulture);
            txtGL.Text = _ultimoResultado.GL.ToString("F4", CultureInfo.InvariantCulture);
            txtVentoMax.Text = _ultimoResultado.VentoMax.ToString("F2", CultureInfo.InvariantCulture);
            txtVentoRed.Text = _ultimoResultado.VentoRed.ToString("F2", CultureInfo.InvariantCulture);
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            // Saves the inputs only. No prior calculation is needed, and results are not stored.
            if (!LerEntrada(out var entrada, out var erro))
            {
                MessageBox.Show(erro, "Cálculo de Pressão de Vento — NBR 5422:2024", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            PressaoVento2024Service.Salvar(entrada);
            MessageBox.Show("Dados salvos.", "Cálculo de Pressão de Vento — NBR 5422:2024", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnUsarValores_Click(object sender, RoutedEventArgs e)
        {
            if (_ultimoResultado == null)
            {
                MessageBox.Show("Clique em CALCULAR antes de usar os valores.", "Cálculo de Pressão de Vento — NBR 5422:2024", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Copies VentoMax and VentoRed for the caller, and setting DialogResult then closes
            // the dialog.
            VentoMaximoResultado = _ultimoResultado.VentoMax;
            VentoReduzidoResultado = _ultimoResultado.VentoRed;
            DialogResult = true;
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false leaves both result properties at 0.
            DialogResult = false;
        }
    }
}
