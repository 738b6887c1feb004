/*
 * Edits a project's wind and sway input parameters. The constructor loads them through
 * ParametrosVentoBalancoService and fills the text boxes. Save parses the boxes back into a model
 * and writes it to the project's file. ParametrosSalvos tells the caller whether a save happened
 * while the window was open.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using JalsaFen;
using MaterialDesignThemes.Wpf;

namespace JalsaFen
{
    /// <summary>
    /// Janela de cadastro dos parâmetros de ENTRADA do cálculo de Vento e Balanço:
    /// coeficiente de arrasto dos condutores, número de condutores por fase,
    /// coeficiente dos isoladores, velocidade base do vento, fator de efeito de
    /// rajada, altura máxima do trecho, fator de conversão de tempo e altura livre
    /// (ver ParametrosVentoBalancoModel).
    /// Salva em CaminhoProjeto\ParametrosVentoBalanco.dat.
    /// </summary>
    public partial class ParametrosBalancoWindow
    {
        private readonly string _caminhoProjeto;
        /// <summary>
        /// Set only after a Save click has written the file; closing without saving leaves it
        /// false.
        /// </summary>
        public bool ParametrosSalvos { get; private set; }

        public ParametrosBalancoWindow(string caminhoProjeto)
        {
            InitializeComponent();
            _caminhoProjeto = caminhoProjeto;
            CarregarParametros();
        }

        /// <summary>
        /// Switches this window to software rendering once its HWND exists, the earliest point at
        /// which the HwndSource is available.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (PresentationSource.FromVisual(this) is HwndSource source)
                source.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only while the left button is still down, since DragMove needs the button
            // pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void btnFecharJanela_Click(object sender, RoutedEventArgs e)
            => Close();

        private void CarregarParametros()
        {
            var p = ParametrosVentoBalancoService.Carregar(_caminhoProjeto);
            txtKr.Text = F(p.Kr);
            txtN.Text = F(p.N);
            txtKd.Text = F(p.Kd);
            txtVb.Text = F(p.Vb);
            txtFe.Text = F(p.Fe);
            txtHm.Text = F(p.Hm);
            txtTc.Text = F(p.Tc);
            txtAlt.Text = F(p.Alt);
            // The status reflects whether the file existed when the window opened; when it did
            // not, Carregar returns a model of zeros.
            txtStatus.Text = ParametrosVentoBalancoService.Existe(_caminhoProjeto)
                ? "Parâmetros já cadastrados neste projeto."
                : "Ainda não cadastrado — preencha e clique em Salvar.";
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            var p = new ParametrosVentoBalancoModel
            {
                Kr = D(txtKr.Text),
                N = D(txtN.Text),
                Kd = D(txtKd.Text),
                Vb = D(txtVb.Text),
                Fe = D(txtFe.Text),
                Hm = D(txtHm.Text),
                Tc = D(txtTc.Text),
                Alt = D(txtAlt.Text)
            };
            ParametrosVentoBalancoService.Salvar(_caminhoProjeto, p);
            ParametrosSalvos = true;
            txtStatus.Text = "Parâmetros salvos com sucesso.";
        }

        /// <summary>
        /// The invariant culture writes a point as decimal separator, which D reads back.
        /// </summary>
        private static string F(double v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Commas become points before parsing, so "2,5" and "2.5" both give 2.5; empty or
        /// unparsable text gives 0 without any warning.
        /// </summary>
        private static double D(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }
    }

}
