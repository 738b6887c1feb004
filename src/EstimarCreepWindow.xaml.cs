/*
 * Modal WPF dialog that estimates a creep strain and an equivalent temperature for a cable from
 * the design tension (% EDS) and its construction type, delegating the math to
 * CreepEstimativaService. The caller passes the final expansion coefficient and total
 * cross-section area, which the dialog only displays and validates. Calcular checks inputs in
 * order (coefficient, % EDS, then ACSR areas) and writes a status message and dashes on the first
 * failure. On success it shows both results and stores the temperature in ValorEstimado. Aplicar
 * clears that value, reruns the same calculation, and closes with DialogResult true only when a
 * value was produced.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalsaFen
{
    /// <summary>
    /// Diálogo para estimar a temperatura equivalente de fluência (creep) a partir da tração de projeto (% EDS)
    /// e do tipo construtivo do cabo. Para CAA/ACSR pede também a área da alma de aço; a área de alumínio
    /// é a diferença para a área total do cabo.
    /// </summary>
    public partial class EstimarCreepWindow : Window
    {
        private readonly double _coefDilFinal;
        private readonly double _areaTotalMm2;

        /// <summary>
        /// Set only by a successful calculation. A failed Calcular leaves any earlier value in
        /// place, which is why Aplicar clears it before recalculating.
        /// </summary>
        public double? ValorEstimado { get; private set; }

        public EstimarCreepWindow(double coefDilFinal, double areaTotalMm2)
        {
            InitializeComponent();

            _coefDilFinal = coefDilFinal;
            _areaTotalMm2 = areaTotalMm2;

            cboTipoConstrutivo.ItemsSource  = TipoConstrutivoItem.Todos();
            cboTipoConstrutivo.SelectedIndex = 0;
            txtPercentEDS.Text = F(20.0);
            // A non-positive coefficient shows a dash here and later blocks every calculation in
            // btnCalcular_Click.
            txtCoefDilFinal.Text = _coefDilFinal > 0
                ? _coefDilFinal.ToString("0.######e+0", CultureInfo.InvariantCulture)
                : "—";
            txtAreaTotalAcsr.Text = _areaTotalMm2 > 0
                ? F(Math.Round(_areaTotalMm2, 2))
                : "—";
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Switches this window's composition target to software-only rendering once its window
            // handle exists.
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource hwndSource)
                hwndSource.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void cboTipoConstrutivo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the event firing before the named panel field has been assigned.
            if (pnlAreaAcsr == null) return;
            bool ehAcsr = (cboTipoConstrutivo.SelectedItem as TipoConstrutivoItem)?.Valor == TipoConstrutivoCabo.CAA_ACSR;
            pnlAreaAcsr.Visibility = ehAcsr ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Accepts a comma or a dot as the decimal separator, so "1,5" and "1.5" both give 1.5.
        /// Blank or unparsable text gives 0, which every caller rejects through its &lt;= 0 check.
        /// </summary>
        private static double D(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto)) return 0.0;
            double.TryParse(texto.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var v);
            return v;
        }

        private static string F(double v) => v.ToString(CultureInfo.InvariantCulture);

        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "";
            if (_coefDilFinal <= 0.0)
            {
                txtStatus.Text = "Coeficiente de Dilatação Final indisponível — preencha-o no cadastro do cabo antes de estimar.";
                txtResDeformacao.Text  = "—";
                txtResTemperatura.Text = "—";
                return;
            }

            var pct = D(txtPercentEDS.Text);
            if (pct <= 0.0)
            {
                txtStatus.Text = "Informe a tração de projeto (% EDS).";
                txtResDeformacao.Text  = "—";
                txtResTemperatura.Text = "—";
                return;
            }

            // With no selection it falls back to CA_AAC, so the aluminium and steel areas stay 0.
            var tipo = (cboTipoConstrutivo.SelectedItem as TipoConstrutivoItem)?.Valor ?? TipoConstrutivoCabo.CA_AAC;
            double areaAl  = 0.0;
            double areaAco = 0.0;
            if (tipo == TipoConstrutivoCabo.CAA_ACSR)
            {
                if (_areaTotalMm2 <= 0.0)
                {
                    txtStatus.Text = "Preencha a Área Transversal do cabo no cadastro antes de estimar um ACSR (é preciso da área metálica total).";
                    txtResDeformacao.Text  = "—";
                    txtResTemperatura.Text = "—";
                    return;
                }

                areaAco = D(txtAreaAco.Text);
                // The steel area must lie strictly between 0 and the total. For example, a total
                // of 100 and steel of 20 give 80 mm² of aluminium; steel of 100 is rejected.
                if (areaAco <= 0.0 || areaAco >= _areaTotalMm2)
                {
                    txtStatus.Text = "Informe a área da alma de aço (mm²) — deve ser maior que 0 e menor que a área total do cabo.";
                    txtResDeformacao.Text  = "—";
                    txtResTemperatura.Text = "—";
                    return;
                }

                areaAl = _areaTotalMm2 - areaAco;
                txtAreaAlCalculada.Text = F(Math.Round(areaAl, 2));
            }

            // For non-ACSR types both areas are passed as 0. Only CAA_ACSR supplies the split
            // computed above.
            double deformacao = CreepEstimativaService.EstimarDeformacao(tipo, pct, areaAl, areaAco);
            double temp       = CreepEstimativaService.EstimarTemperaturaEquivalente(tipo, pct, _coefDilFinal, areaAl, areaAco);

            txtResDeformacao.Text  = deformacao.ToString("0.00000", CultureInfo.InvariantCulture);
            txtResTemperatura.Text = $"{temp:0.00} °C";
            ValorEstimado          = temp;
        }

        private void btnAplicar_Click(object sender, RoutedEventArgs e)
        {
            ValorEstimado = null;
            // Reuses the Calcular handler; any validation failure leaves ValorEstimado null, so
            // the dialog stays open showing the status message.
            btnCalcular_Click(sender, e);
            if (ValorEstimado == null) return;

            DialogResult = true;
            Close();
        }
    }
}
