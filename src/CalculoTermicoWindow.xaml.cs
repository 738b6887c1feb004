/*
 * Gathers conductor, climate and solar inputs from text boxes and runs a steady-state thermal
 * balance in one of two modes: conductor temperature for a given current, or allowable current for
 * a limit temperature. The constructor fills the combo boxes and default values, and the radio and
 * checkbox handlers only swap which input panels are visible or enabled. btnCalcular_Click reads
 * every field through D, may compute solar radiation from location, validates, calls
 * CalculoTermicoService and shows the result. It then caches the inputs and result in the _ultimo
 * fields, which btnSalvarResultados_Click needs before it will write a text report built by
 * MontarRelatorio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    /// <summary>
    /// Modal window that ties user inputs (conductor, environment, solar radiation) to the IEEE Std 738
    /// thermal-balance service (<see cref="CalculoTermicoService"/>), and shows the computed result.
    /// </summary>
    public partial class CalculoTermicoWindow : Window
    {
        /// <summary>
        /// These fields cache the last successful calculation for the save step and are filled
        /// together only at the end of btnCalcular_Click. A failed calculation clears just
        /// _ultimoResultado, and that is enough to make the save guard refuse.
        /// </summary>
        private DadosCondutorTermico? _ultimoCond;
        private DadosClimaTermico? _ultimoClima;
        private ResultadoTermico? _ultimoResultado;
        /// <summary>
        /// Stays null when solar radiation was entered manually or disabled, and MontarRelatorio
        /// relies on that null to choose its report section.
        /// </summary>
        private ResultadoSolar? _ultimoSolar;
        /// <summary>
        /// Assigned before the success check, so after a failed run it can describe that run;
        /// saving is still blocked because _ultimoResultado is null.
        /// </summary>
        private string _ultimoModoCalculo = "";

        public CalculoTermicoWindow()
        {
            // InitializeComponent must run first, because both loaders write to named controls
            // that exist only after the XAML is loaded. Defaults come after the catalogs.
            InitializeComponent();
            CarregarCabos();
            CarregarValoresPadrao();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from this event on. RenderMode is set to SoftwareOnly for this
            // window alone.
            if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource hwnd)
                hwnd.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the state check keeps a late or
            // synthetic event from raising an exception.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        // ---- helpers ------------------------------------------------------------

        private static double D(string? texto) // decimal parser accepting "8,91" or "8.91"
        {
            // Blank text gives 0. Because TryParse leaves v at 0 on failure, unparseable text also
            // gives 0, and btnCalcular's "<= 0" checks then report it as missing. Commas become
            // dots first, so "8,91" parses as 8.91, but "1.234,5" becomes "1.234.5", fails, and
            // returns 0.
            if (string.IsNullOrWhiteSpace(texto)) return 0;
            double.TryParse(texto.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double v);
            return v;
        }

        /// <summary>
        /// Invariant formatting writes a dot decimal separator, e.g. 0.5 becomes "0.5", which D
        /// reads back the same under any UI culture.
        /// </summary>
        private static string F(double v)
            => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // ---- Carga inicial -------------------------------------------------

        /// <summary>Loads the conductor, material and atmosphere catalogs.</summary>
        private void CarregarCabos()
        {
            // Material
            cboMaterial.ItemsSource = MaterialCondutorItem.Todos();
            // Index 0 preselects the first material, so the Aluminio fallback in btnCalcular
            // applies only if the selection is later cleared.
            cboMaterial.SelectedIndex = 0;

            // Atmosfera (solar)
            cboAtmosfera.ItemsSource = AtmosferaItem.Todos();
            cboAtmosfera.SelectedIndex = 0;

            // Try loading cable catalog
            try
            {
                // Any exception from the catalog load is swallowed. cboCabo then stays without
                // items, and diameter and area must be typed.
                var cabos = CaboCatalogo.Carregar();
                cboCabo.ItemsSource = cabos;
                cboCabo.DisplayMemberPath = "Nome";
            }
            catch { /* catalog not available — fields stay manual */ }
        }

        /// <summary>Applies the initial values of the input fields.</summary>
        private void CarregarValoresPadrao()
        {
            // Conductor (empty = "não informado"; the user picks a cable or types the value)
            txtDiametro.Text = "";
            // Blank diameter, area and resistances parse to 0, which makes the validation in
            // btnCalcular_Click ask for them instead of computing with made-up values.
            txtAreaMetalica.Text = "";
            txtEmissividade.Text = F(0.5);
            txtAbsortividade.Text = F(0.5);
            txtResistenciaT1.Text = "";
            txtTemperatura1.Text = F(25.0);
            txtResistenciaT2.Text = "";
            txtTemperatura2.Text = F(75.0);

            // Environment
            txtTempAmbiente.Text = F(25.0);
            txtVelocidadeVento.Text = F(0.6);
            txtAnguloVento.Text = F(90.0);
            txtAltitude.Text = F(0.0);
            chkConsiderarSol.IsChecked = true;

            // Solar
            txtLatitude.Text = "";
            // Only DayOfYear is taken from this date when solar radiation is computed.
            dtpData.SelectedDate = DateTime.Today;      // day of year by default
            txtHoraSolar.Text = F(12.0);
            txtAzimuteLinha.Text = F(90.0);
            // Read only when the manual solar mode is checked.
            txtRadiacaoSolar.Text = F(1000);         // used by the "manual" mode only

            // Calculation mode
            txtCorrenteEntrada.Text = "";
            txtTemperaturaLimite.Text = F(75.0);
        }

        // ---- Seleção de cabo -----------------------------------------------

        /// <summary>Fills diameter and area and selects the matching material item when a cable is picked from the catalog.</summary>
        private void cboCabo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as a cleared combo, or a non-CaboModel item leaves the fields
            // untouched. Units are scaled from the catalog: 0.02814 m becomes 28.14 mm, and 4.0
            // cm² becomes 400 mm². If no material item matches, FirstOrDefault gives null and the
            // material combo is cleared, so btnCalcular falls back to Aluminio.
            if (cboCabo.SelectedItem is not CaboModel cabo) return;

            // Diameter is stored in m in the catalog — convert to mm for the UI.
            txtDiametro.Text = F(cabo.Diametro * 1000.0);
            // Area is stored in cm² in the catalog — convert to mm² for the UI.
            txtAreaMetalica.Text = F(cabo.Area * 100.0);
            // Select the material item matching the cable's material.
            cboMaterial.SelectedItem = (cboMaterial.ItemsSource as List<MaterialCondutorItem>)?
                .FirstOrDefault(m => m.Valor == cabo.Material);
        }

        /// <summary>
        /// Two mutually exclusive resistance-input methods: material + conductor area OR the manufacturer's
        /// datasheet values (IEEE Eq. 10).
        /// </summary>
        private void ModoResistencia_Changed(object sender, RoutedEventArgs e)
        {
            // Checked events can fire while InitializeComponent is still applying XAML, before the
            // panels declared later exist. This null guard skips those early calls.
            if (pnlResistenciaMaterial == null || pnlResistenciaDatasheet == null) return;
            // IsChecked is bool?, and comparing with true treats an indeterminate null as
            // unchecked.
            bool usarMaterial = rbResistenciaMaterial.IsChecked == true;
            pnlResistenciaMaterial.Visibility = usarMaterial ? Visibility.Visible : Visibility.Collapsed;
            pnlResistenciaDatasheet.Visibility = usarMaterial ? Visibility.Collapsed : Visibility.Visible;
            txtInfoResistencia.Text = usarMaterial
                ? "Cálculo por material + área: R20 = ρ do material / área, extrapolada pelo coeficiente de temperatura do material. Para ACSR, informe a área da parte de alumínio (a alma de aço não conduz corrente de forma relevante)."
                : "Interpolação linear entre os dois valores de resistência do fabricante (IEEE Std 738-2012, Equação 10) — método recomendado pela norma quando o datasheet do cabo está disponível.";
        }

        /// <summary>
        /// Enables/disables the whole Solar-radiation panel when the "Considerar radiação solar" checkbox
        /// toggles.
        /// </summary>
        private void chkConsiderarSol_Changed(object sender, RoutedEventArgs e)
        {
            // Disabling the parent panel disables every solar input inside it at once. btnCalcular
            // reads the checkbox itself, not the panel state.
            if (pnlSolar == null) return;
            pnlSolar.IsEnabled = chkConsiderarSol.IsChecked == true;
        }

        /// <summary>
        /// Toggles between the two solar-radiation input methods: calculated from latitude + date + hour
        /// or a manual W/m² input.
        /// </summary>
        private void ModoSolar_Changed(object sender, RoutedEventArgs e)
        {
            // Same early-event null guard as the resistance handler.
            if (pnlSolarLocalizacao == null || pnlSolarManual == null) return;
            bool usarLocalizacao = rbSolarLocalizacao.IsChecked == true;
            pnlSolarLocalizacao.Visibility = usarLocalizacao ? Visibility.Visible : Visibility.Collapsed;
            pnlSolarManual.Visibility = usarLocalizacao ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ModoCalculo_Changed(object sender, RoutedEventArgs e)
        {
            // Same early-event null guard. The checked radio decides which single input, current
            // or limit temperature, btnCalcular_Click reads.
            if (pnlCorrente == null || pnlTemperaturaLimite == null) return;
            bool porCorrente = rbTemperaturaPorCorrente.IsChecked == true;
            pnlCorrente.Visibility = porCorrente ? Visibility.Visible : Visibility.Collapsed;
            pnlTemperaturaLimite.Visibility = porCorrente ? Visibility.Collapsed : Visibility.Visible;
        }

        // ---- Calcular ------------------------------------------------------

        /// <summary>
        /// Builds the input objects from the textboxes, validates, and runs the thermal balance through
        /// <see cref="CalculoTermicoService"/> (temperature-by-current or allowable-current, depending on mode).
        /// </summary>
        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            // Both message areas are cleared so text from an earlier run cannot sit next to new
            // results.
            txtStatus.Text = "";
            txtInfoSolar.Text = "";

            // Any state other than datasheet checked, including neither radio checked, selects the
            // material-plus-area method.
            ModoResistenciaCA modoResistencia = rbResistenciaDatasheet.IsChecked == true
                ? ModoResistenciaCA.PorDatasheet
                : ModoResistenciaCA.PorMaterialEArea;

            // Conductor
            var cond = new DadosCondutorTermico
            {
                Diametro = D(txtDiametro.Text),
                ModoResistencia = modoResistencia,
                AreaMetalica = D(txtAreaMetalica.Text),
                Material = (cboMaterial.SelectedItem as MaterialCondutorItem)?.Valor ?? MaterialCondutorEletrico.Aluminio,
                ResistenciaT1 = D(txtResistenciaT1.Text),
                Temperatura1 = D(txtTemperatura1.Text),
                ResistenciaT2 = D(txtResistenciaT2.Text),
                Temperatura2 = D(txtTemperatura2.Text),
                Emissividade = D(txtEmissividade.Text),
                AbsortividadeSolar = D(txtAbsortividade.Text)
            };

            // Clima
            var clima = new DadosClimaTermico
            {
                TemperaturaAmbiente = D(txtTempAmbiente.Text),
                VelocidadeVento = D(txtVelocidadeVento.Text),
                AnguloVento = D(txtAnguloVento.Text),
                Altitude = D(txtAltitude.Text),
                ConsiderarSol = chkConsiderarSol.IsChecked == true
            };

            // Solar radiation: calculated from the location (IEEE Std 738-2012, Appendix B) or manual input
            ResultadoSolar? resultadoSolar = null;
            // Solar input is read only when the sun is considered. In manual mode resultadoSolar
            // stays null, which later marks the report as manually entered.
            if (clima.ConsiderarSol && rbSolarManual.IsChecked == true)
            {
                clima.RadiacaoSolar = D(txtRadiacaoSolar.Text);
            }
            else if (clima.ConsiderarSol && rbSolarLocalizacao.IsChecked == true)
            {
                // The site altitude is reused as solar elevation. A missing date falls back to
                // today and a missing atmosphere choice to Clara.
                var dadosLocal = new DadosLocalizacaoSolar
                {
                    Latitude = D(txtLatitude.Text),
                    DiaDoAno = (dtpData.SelectedDate ?? DateTime.Today).DayOfYear,
                    HoraSolar = D(txtHoraSolar.Text),
                    AzimuteLinha = D(txtAzimuteLinha.Text),
                    Elevacao = clima.Altitude,
                    Atmosfera = (cboAtmosfera.SelectedItem as AtmosferaItem)?.Valor ?? AtmosferaSolar.Clara
                };
                resultadoSolar = CalculoSolarService.Calcular(dadosLocal);
                // The projected equivalent radiation, not the surface value, is what enters the
                // thermal balance.
                clima.RadiacaoSolar = resultadoSolar.RadiacaoEquivalente;
                // An altitude of zero or below means the sun is at or under the horizon, so only a
                // short notice is shown instead of the full breakdown.
                txtInfoSolar.Text = resultadoSolar.AltitudeSolar <= 0
                    ? $"Sol abaixo do horizonte nessa data/hora (altitude solar {resultadoSolar.AltitudeSolar:0.0}°) — sem radiação solar direta."
                    : $"Declinação: {resultadoSolar.Declinacao:0.0}° | Altitude solar: {resultadoSolar.AltitudeSolar:0.0}° | Azimute solar: {resultadoSolar.AzimuteSolar:0.0}° | " +
                      $"Ângulo de incidência: {resultadoSolar.AnguloIncidencia:0.0}° | Radiação (nível do mar/elevação, antes de projetar): {resultadoSolar.RadiacaoSuperficie:0.0} W/m² | " +
                      $"Radiação equivalente projetada: {resultadoSolar.RadiacaoEquivalente:0.0} W/m²";
            }

            // Validation comes after the solar step, so solar info may be displayed even when the
            // run stops here. Each early return leaves the cached results from the previous run
            // untouched.
            if (cond.Diametro <= 0)
            { txtStatus.Text = "Informe o diâmetro do condutor (mm)."; return; }
            // Area is required only for the material method, and the two resistances only for the
            // datasheet method. The reference temperatures are not checked.
            if (modoResistencia == ModoResistenciaCA.PorMaterialEArea && cond.AreaMetalica <= 0)
            { txtStatus.Text = "Informe a área metálica do condutor (mm²)."; return; }
            if (modoResistencia == ModoResistenciaCA.PorDatasheet && (cond.ResistenciaT1 <= 0 || cond.ResistenciaT2 <= 0))
            { txtStatus.Text = "Informe a resistência CA do condutor nas duas temperaturas de referência (Ω/km)."; return; }

            // Run the thermal balance in the selected mode
            ResultadoTermico resultado;
            // The checked radio picks the service call. Otherwise the allowable-current branch
            // runs.
            if (rbTemperaturaPorCorrente.IsChecked == true)
            {
                double correnteEntrada = D(txtCorrenteEntrada.Text);
                // A blank or unparseable current reads as 0 and is rejected here.
                if (correnteEntrada <= 0)
                { txtStatus.Text = "Informe a corrente do condutor (A)."; return; }
                resultado = CalculoTermicoService.CalcularTemperaturaPorCorrente(cond, clima, correnteEntrada);
                // The current is formatted with F so the saved mode text shows a dot decimal, e.g.
                // "(850 A)".
                _ultimoModoCalculo = "Temperatura do condutor a partir da corrente informada (" + F(correnteEntrada) + " A)";
            }
            else
            {
                double tempLimite = D(txtTemperaturaLimite.Text);
                // The limit must be strictly above ambient: with ambient 25, a limit of 75 passes
                // and a limit of 25 is rejected.
                if (tempLimite <= clima.TemperaturaAmbiente)
                { txtStatus.Text = "A temperatura máxima admissível deve ser maior que a temperatura ambiente."; return; }
                resultado = CalculoTermicoService.CalcularCorrentePorTemperatura(cond, clima, tempLimite);
                _ultimoModoCalculo = "Corrente máxima admissível para temperatura limite de " + F(tempLimite) + " °C";
            }

            // On service failure its message is shown, every result box shows a dash, and
            // _ultimoResultado is cleared so saving is refused.
            if (!resultado.Sucesso)
            {
                txtStatus.Text = resultado.Mensagem;
                txtResTemperatura.Text = "—"; txtResCorrente.Text = "—";
                txtResQc.Text = "—"; txtResQr.Text = "—"; txtResQs.Text = "—";
                txtResResistencia.Text = "—"; txtResJoule.Text = "—";
                _ultimoResultado = null;
                return;
            }

            // Interpolated formats use the current culture, so these values may show a comma
            // decimal, unlike the F-formatted input fields.
            txtResTemperatura.Text = $"{resultado.TemperaturaConductor:0.0} °C";
            txtResCorrente.Text = $"{resultado.Corrente:0.0} A";
            txtResQc.Text = $"{resultado.Qc:0.00}";
            txtResQr.Text = $"{resultado.Qr:0.00}";
            txtResQs.Text = $"{resultado.Qs:0.00}";
            txtResResistencia.Text = $"{resultado.ResistenciaCA:0.0000}";
            // Only after all displays are updated are the four caches replaced together, keeping
            // the saved report consistent with the shown result.
            txtResJoule.Text = $"{resultado.PerdaJoule:0.00}";

            // Store for the save-to-file step
            _ultimoCond = cond; _ultimoClima = clima; _ultimoResultado = resultado; _ultimoSolar = resultadoSolar;
        }

        private void btnSalvarResultados_Click(object sender, RoutedEventArgs e)
        {
            // All three required caches are checked. _ultimoSolar may legitimately be null.
            if (_ultimoResultado == null || _ultimoCond == null || _ultimoClima == null)
            { txtStatus.Text = "Calcule antes de salvar os resultados."; return; }

            // The suggested file name carries the current local time to the minute, e.g.
            // CalculoTermico_yyyyMMdd_HHmm.txt.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Arquivo de texto (*.txt)|*.txt",
                FileName = $"CalculoTermico_{DateTime.Now:yyyyMMdd_HHmm}.txt"
            };
            // Cancelling the dialog returns without touching the status text.
            if (dlg.ShowDialog() != true) return;

            string conteudo = MontarRelatorio(_ultimoCond, _ultimoClima, _ultimoResultado, _ultimoSolar, _ultimoModoCalculo);
            try
            {
                // Encoding.UTF8 writes a byte-order mark ahead of the text, which also keeps
                // accented labels readable.
                System.IO.File.WriteAllText(dlg.FileName, conteudo, System.Text.Encoding.UTF8);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                // Only I/O, access and security exceptions are caught and shown. Any other
                // exception propagates from the click handler.
                txtStatus.Text = $"Não foi possível salvar o arquivo: {ex.Message}";
                return;
            }
            txtStatus.Text = $"Resultados salvos em \"{dlg.FileName}\".";
        }

        /// <summary>
        /// Builds the report only from its arguments plus the current clock. The sections run in
        /// order: mode, climate, solar, conductor, results.
        /// </summary>
        private static string MontarRelatorio(DadosCondutorTermico cond, DadosClimaTermico clima, ResultadoTermico resultado, ResultadoSolar? sol, string modoCalculo)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("CÁLCULO TÉRMICO DO CONDUTOR");
            sb.AppendLine("Steady-State Conductor Temperature");
            sb.AppendLine("-----------------------------------");
            sb.AppendLine();
            sb.AppendLine("IEEE Std 738 — método de balanço térmico em regime permanente");
            sb.AppendLine($"Modo de cálculo: {modoCalculo}");
            sb.AppendLine();
            sb.AppendLine("Condições Climáticas");
            sb.AppendLine("---------------------");
            sb.AppendLine($"Temperatura ambiente:      {clima.TemperaturaAmbiente:0.000} (°C)");
            sb.AppendLine($"Velocidade do vento:       {clima.VelocidadeVento:0.000} (m/s)");
            sb.AppendLine($"Ângulo vento x cabo:       {clima.AnguloVento:0.000} (deg)");
            sb.AppendLine($"Altitude do local:         {clima.Altitude:0.000} (m)");
            sb.AppendLine();
            sb.AppendLine("Radiação Solar");
            sb.AppendLine("---------------");
            // Three cases: sun ignored; a non-null sol means location mode; otherwise the
            // radiation was entered directly. If the sun is on but neither solar radio was
            // checked, sol is also null and the report labels it as user-entered.
            if (!clima.ConsiderarSol)
            {
                sb.AppendLine($"Radiação solar: não considerada");
            }
            else if (sol != null)
            {
                sb.AppendLine($"Modo: calculada pela localização (IEEE Std 738, Eq. 16-20)");
                sb.AppendLine($"Declinação solar:                 {sol.Declinacao:0.000} (deg)");
                sb.AppendLine($"Ângulo horário:                   {sol.AnguloHorario:0.000} (deg)");
                sb.AppendLine($"Altitude solar (Hc):               {sol.AltitudeSolar:0.000} (deg)");
                sb.AppendLine($"Azimute solar (Zc):                {sol.AzimuteSolar:0.000} (deg)");
                sb.AppendLine($"Ângulo de incidência (theta):       {sol.AnguloIncidencia:0.000} (deg)");
                sb.AppendLine($"Radiação corrigida por elevação:    {sol.RadiacaoSuperficie:0.000} (W/m2)");
                sb.AppendLine($"Radiação equivalente (projetada):   {sol.RadiacaoEquivalente:0.000} (W/m2)");
            }
            else
            {
                sb.AppendLine($"Modo: informada diretamente pelo usuário");
                sb.AppendLine($"Radiação solar equivalente:  {clima.RadiacaoSolar:0.000} (W/m2)");
            }
            sb.AppendLine();
            sb.AppendLine("Propriedades do Condutor");
            sb.AppendLine("--------------------------");
            sb.AppendLine($"Diâmetro externo:           {cond.Diametro:0.000} (mm)");
            sb.AppendLine($"Emissividade:               {cond.Emissividade:0.000}");
            sb.AppendLine($"Absortividade solar:        {cond.AbsortividadeSolar:0.000}");
            // Mirrors the resistance method chosen at calculation time, listing either the two
            // datasheet points or the material and area.
            if (cond.ModoResistencia == ModoResistenciaCA.PorDatasheet)
            {
                sb.AppendLine("Resistência CA: dois valores do fabricante (datasheet)");
                sb.AppendLine($"  R @ {cond.Temperatura1:0.0} °C:        {cond.ResistenciaT1:0.0000} (Ohm/km)");
                sb.AppendLine($"  R @ {cond.Temperatura2:0.0} °C:        {cond.ResistenciaT2:0.0000} (Ohm/km)");
            }
            else
            {
                sb.AppendLine($"Resistência CA: calculada pelo material + área");
                sb.AppendLine($"  Material:                 {PropriedadesMaterialEletrico.NomeExibicao(cond.Material)}");
                sb.AppendLine($"  Área metálica:            {cond.AreaMetalica:0.000} (mm2)");
            }
            sb.AppendLine();
            sb.AppendLine("Resultado da Análise");
            sb.AppendLine("-----------------------");
            // Numbers in the report also follow the current culture's decimal separator.
            sb.AppendLine($"Corrente:                   {resultado.Corrente:0.000} (Amps)");
            sb.AppendLine($"Temperatura do condutor:    {resultado.TemperaturaConductor:0.000} (deg C)");
            sb.AppendLine($"Convecção (qc):             {resultado.Qc:0.000} (Watt/m)");
            sb.AppendLine($"Radiação (qr):              {resultado.Qr:0.000} (Watt/m)");
            sb.AppendLine($"Ganho solar (qs):           {resultado.Qs:0.000} (Watt/m)");
            sb.AppendLine($"Resistência R(Tc):          {resultado.ResistenciaCA:0.0000} (Ohm/km)");
            sb.AppendLine($"Perda Joule (I2R):          {resultado.PerdaJoule:0.000} (Watt/m)");
            sb.AppendLine();
            // The timestamp is taken when the report is built at save time, not when the
            // calculation ran.
            sb.AppendLine($"Gerado em: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            return sb.ToString();
        }
    }
}
