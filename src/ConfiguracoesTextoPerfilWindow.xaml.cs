/*
 * Edits the profile text options in a modal dialog. The constructor copies a ConfiguracoesProjeto
 * into the checkboxes, radio buttons and text boxes, and OK copies the controls back into the
 * window's read-only properties. The OK handler checks six text fields in a fixed order, warns
 * about the first one that fails, and keeps the dialog open. Only when all six pass does it fill
 * every property and set DialogResult to true, which closes the window. Cancel and the close
 * button leave the properties as they were initialized, and numbers are stored as the trimmed text
 * typed, not as parsed values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

namespace JalsaFen
{
    public partial class ConfiguracoesTextoPerfilWindow : Window
    {
        /// <summary>
        /// Every property is written only in btnOk_Click. Until OK succeeds they hold these
        /// initializers (false, or the text shown), not the values loaded from the cfg given to the
        /// constructor, so they mean something only after a true dialog result.
        /// </summary>
        public bool MostrarNumero { get; private set; }
        public bool MostrarTipo { get; private set; }
        public bool MostrarAlturaUtil { get; private set; }
        public bool MostrarAlturaTotalPoste { get; private set; }
        public bool MostrarCargaPoste { get; private set; }
        public bool MostrarAlturaUtilLinha { get; private set; }
        public bool MostrarCoordX { get; private set; }
        public bool MostrarCoordY { get; private set; }
        public bool MostrarCota { get; private set; }
        public bool MostrarVaoMedio { get; private set; }
        public bool MostrarVaoGravante { get; private set; }
        public bool MostrarVaoGravanteTemp { get; private set; }
        public string TemperaturaVaoGravante { get; private set; } = "0";
        public bool TextoVerticalPerfil { get; private set; } = false;
        public string TamanhoFontePerfil { get; private set; } = "7";
        public string TamanhoFonteVao { get; private set; } = "7";
        public string TamanhoFonteVerticeNome { get; private set; } = "10";
        public string TamanhoFonteVerticeAngulo { get; private set; } = "8";
        public string EspacamentoLinhasPerfil { get; private set; } = "10";

        public ConfiguracoesTextoPerfilWindow(ConfiguracoesProjeto cfg)
        {
            // The named controls exist only after InitializeComponent, so it must run before they
            // are filled.
            InitializeComponent();
            chkNumero.IsChecked         = cfg.MostrarNumero;
            chkTipo.IsChecked           = cfg.MostrarTipo;
            chkAlturaUtil.IsChecked     = cfg.MostrarAlturaUtil;
            chkAlturaTotalPoste.IsChecked = cfg.MostrarAlturaTotalPoste;
            chkCargaPoste.IsChecked     = cfg.MostrarCargaPoste;
            chkAlturaUtilLinha.IsChecked = cfg.MostrarAlturaUtilLinha;
            chkCoordX.IsChecked         = cfg.MostrarCoordX;
            chkCoordY.IsChecked         = cfg.MostrarCoordY;
            chkCota.IsChecked           = cfg.MostrarCota;
            chkVaoMedio.IsChecked       = cfg.MostrarVaoMedio;
            chkVaoGravante.IsChecked    = cfg.MostrarVaoGravante;
            chkVaoGravanteTemp.IsChecked= cfg.MostrarVaoGravanteTemp;
            txtTempVaoGravante.Text     = cfg.TemperaturaVaoGravante;
            // The two radio buttons are set as complements, and on OK only radVertical is read, so
            // horizontal simply means not vertical.
            radVertical.IsChecked       = cfg.TextoVerticalPerfil;
            radHorizontal.IsChecked     = !cfg.TextoVerticalPerfil;
            txtTamanhoFonte.Text        = cfg.TamanhoFontePerfil;
            txtTamanhoFonteVao.Text     = cfg.TamanhoFonteVao;
            txtTamanhoFonteVerticeNome.Text  = cfg.TamanhoFonteVerticeNome;
            txtTamanhoFonteVerticeAngulo.Text= cfg.TamanhoFonteVerticeAngulo;
            txtEspacamentoLinhas.Text   = cfg.EspacamentoLinhasPerfil;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists only after the base call, so the render mode is switched
            // here. The pattern match skips the change when the source is null or not an
            // HwndSource, and SoftwareOnly draws this window without hardware acceleration.
            base.OnSourceInitialized(e);
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource src)
                src.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// Closes without setting DialogResult, so the output properties keep their initial values,
        /// as on Cancel.
        /// </summary>
        private void btnFecharJanela_Click(object sender, RoutedEventArgs e) => Close();

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Parsing uses the invariant culture, so the decimal separator is a dot: "7.5" gives
            // 7.5. Zero, negative and unparseable text stop here and leave every property
            // unchanged.
            if (!double.TryParse(txtTamanhoFonte.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double tamanhoFonte) || tamanhoFonte <= 0)
            {
                MessageBox.Show("Informe um tamanho de fonte numérico maior que zero.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The temperature only has to parse; its value is discarded and it has no lower bound,
            // so 0 or -5 pass.
            if (!double.TryParse(txtTempVaoGravante.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double _))
            {
                MessageBox.Show("Informe uma temperatura numérica para o VG(X).",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!double.TryParse(txtTamanhoFonteVao.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double tamanhoFonteVao) || tamanhoFonteVao <= 0)
            {
                MessageBox.Show("Informe um tamanho de fonte do Vão numérico maior que zero.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!double.TryParse(txtTamanhoFonteVerticeNome.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double tamanhoVerticeNome) || tamanhoVerticeNome <= 0)
            {
                MessageBox.Show("Informe um tamanho de fonte do nome do Vértice numérico maior que zero.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!double.TryParse(txtTamanhoFonteVerticeAngulo.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double tamanhoVerticeAngulo) || tamanhoVerticeAngulo <= 0)
            {
                MessageBox.Show("Informe um tamanho de fonte do ângulo do Vértice numérico maior que zero.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!double.TryParse(txtEspacamentoLinhas.Text.Trim(), NumberStyles.Any,
                CultureInfo.InvariantCulture, out double espacamentoLinhas) || espacamentoLinhas <= 0)
            {
                MessageBox.Show("Informe uma altura entre os textos numérica maior que zero.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Reached only when all six checks pass, so the properties are never left half
            // updated. IsChecked is a nullable bool, and comparing it with true turns null into
            // false.
            MostrarNumero       = chkNumero.IsChecked == true;
            MostrarTipo         = chkTipo.IsChecked == true;
            MostrarAlturaUtil   = chkAlturaUtil.IsChecked == true;
            MostrarAlturaTotalPoste = chkAlturaTotalPoste.IsChecked == true;
            MostrarCargaPoste   = chkCargaPoste.IsChecked == true;
            MostrarAlturaUtilLinha  = chkAlturaUtilLinha.IsChecked == true;
            MostrarCoordX       = chkCoordX.IsChecked == true;
            MostrarCoordY       = chkCoordY.IsChecked == true;
            MostrarCota         = chkCota.IsChecked == true;
            MostrarVaoMedio     = chkVaoMedio.IsChecked == true;
            MostrarVaoGravante  = chkVaoGravante.IsChecked == true;
            MostrarVaoGravanteTemp = chkVaoGravanteTemp.IsChecked == true;
            // Kept as trimmed text, not as the parsed number, so " 7.5 " is stored as "7.5".
            TemperaturaVaoGravante = txtTempVaoGravante.Text.Trim();
            TextoVerticalPerfil = radVertical.IsChecked == true;
            TamanhoFontePerfil        = txtTamanhoFonte.Text.Trim();
            TamanhoFonteVao           = txtTamanhoFonteVao.Text.Trim();
            TamanhoFonteVerticeNome   = txtTamanhoFonteVerticeNome.Text.Trim();
            TamanhoFonteVerticeAngulo = txtTamanhoFonteVerticeAngulo.Text.Trim();
            EspacamentoLinhasPerfil   = txtEspacamentoLinhas.Text.Trim();

            DialogResult = true;
        }
    }
}
