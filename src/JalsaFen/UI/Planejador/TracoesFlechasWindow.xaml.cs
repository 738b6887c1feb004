/*
 * Shows tensions and sags for the criterion chosen in the combo box. The selection handler loads
 * that criterion from the project folder and matches its cable in the catalog by name. Recalcular
 * then reads the basic span, four temperatures and two wind temperatures from text boxes, calls
 * TracoesFlechasService.Calcular and copies the result into two observable collections bound to
 * the grids. The text-change handlers and the button all rerun Recalcular. Recalcular empties both
 * grids before validating, so invalid input leaves them blank instead of showing stale rows.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen;

/// <summary>
/// Janela de cálculo e planilha de flechas e trações.
/// Reativa: recalcula a cada mudança de temperatura ou critério.
/// </summary>
public partial class TracoesFlechasWindow : Window
{
    private readonly string _caminhoProjeto;
    /// <summary>
    /// Bound to dgResultados once in the constructor, then cleared and refilled in place on every
    /// recalculation.
    /// </summary>
    private readonly ObservableCollection<LinhaResultadoVm> _linhas = new();
    private readonly ObservableCollection<LinhaVentoVm> _vento = new();

    /// <summary>
    /// Set together by the selection handler. Recalcular computes nothing unless both are non-null.
    /// </summary>
    private CriterioModel? _criterioAtual;
    private CaboModel? _caboAtual;

    public TracoesFlechasWindow(string caminhoProjeto)
    {
        InitializeComponent();
        _caminhoProjeto = caminhoProjeto;

        dgResultados.ItemsSource = _linhas;
        dgVento.ItemsSource = _vento;

        var nomes = CriterioService.ListarNomes(_caminhoProjeto);
        cboCriterio.ItemsSource = nomes;
        // With no saved criteria nothing is selected, so no criterion is loaded and the grids stay
        // empty.
        if (nomes.Count > 0) cboCriterio.SelectedIndex = 0;
    }

    private void cboCriterio_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cboCriterio.SelectedItem is not string nome) return;
        _criterioAtual = CriterioService.Carregar(_caminhoProjeto, nome);
        // The catalog is reloaded on each selection and the cable names must match exactly. If no
        // cable matches, _caboAtual is null, which the banner reports.
        _caboAtual = _criterioAtual == null
            ? null
            : CaboCatalogo.Carregar().FirstOrDefault(c => c.Nome == _criterioAtual.CaboSelecionado);

        if (_criterioAtual != null)
            txtVaoBasico.Text = _criterioAtual.VaoBasico.ToString("0.##", CultureInfo.InvariantCulture);

        AtualizarBanner();
        Recalcular();
    }

    private void txtTemp_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Skips text changes raised before the window has loaded, such as initial values set while
        // the XAML is being parsed.
        if (!IsLoaded) return;
        Recalcular();
    }

    private void txtVaoBasico_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!IsLoaded) return;
        Recalcular();
    }

    private void btnCalcular_Click(object sender, RoutedEventArgs e) => Recalcular();

    private void AtualizarBanner()
    {
        if (_criterioAtual == null)
        {
            lblInfoCriterio.Text = "Selecione um critério.";
            return;
        }
        if (_caboAtual == null)
        {
            lblInfoCriterio.Text = $"Critério \"{cboCriterio.SelectedItem}\" não possui um cabo válido associado.";
            return;
        }
        var br = CultureInfo.GetCultureInfo("pt-BR");
        lblInfoCriterio.Text =
            $"Cabo: {_caboAtual.Nome}   |   Vão Básico: {_criterioAtual.VaoBasico.ToString("F2", br)} m   |   " +
            $"Peso: {_caboAtual.Peso.ToString("F3", br)} kgf/m   |   Temp. EDS: {_criterioAtual.TempEDS.ToString("F1", br)} °C";
    }

    /// <summary>
    /// The grids are cleared first, so each early return below leaves them empty: no criterion or
    /// cable, a non-positive cable weight or span, or any field that will not parse.
    /// </summary>
    private void Recalcular()
    {
        _linhas.Clear();
        _vento.Clear();

        if (_criterioAtual == null || _caboAtual == null) return;
        if (_caboAtual.Peso <= 0) return;
        if (!TryLerNumero(txtVaoBasico, out var vaoBasico) || vaoBasico <= 0) return;
        if (!TryLerNumero(txtT1, out var t1)) return;
        if (!TryLerNumero(txtT2, out var t2)) return;
        if (!TryLerNumero(txtT3, out var t3)) return;
        if (!TryLerNumero(txtT4, out var t4)) return;
        if (!TryLerNumero(txtTVentoIni, out var tVentoIni)) return;
        if (!TryLerNumero(txtTVentoFin, out var tVentoFin)) return;

        // A copy of the loaded criterion with only VaoBasico replaced by the typed span, so
        // editing the box never changes _criterioAtual.
        var criterioEfetivo = new CriterioModel
        {
            VaoBasico = vaoBasico,
            TempInicial = _criterioAtual.TempInicial,
            TempMaxima = _criterioAtual.TempMaxima,
            TempEDS = _criterioAtual.TempEDS,
            TempPlotacao = _criterioAtual.TempPlotacao,
            CargaLimInicial = _criterioAtual.CargaLimInicial,
            CargaMaxAdm = _criterioAtual.CargaMaxAdm,
            TracaoEDS = _criterioAtual.TracaoEDS,
            VentoMax = _criterioAtual.VentoMax,
            VentoRed = _criterioAtual.VentoRed,
            CaboSelecionado = _criterioAtual.CaboSelecionado
        };

        ResultadoTracoesFlechas resultado;
        // Any exception from the service is swallowed. The grids stay empty and the banner keeps
        // its previous text.
        try
        {
            resultado = TracoesFlechasService.Calcular(
                criterioEfetivo, _caboAtual,
                new[] { t1, t2, t3, t4 },
                tVentoIni, tVentoFin);
        }
        catch
        {
            return;
        }

        var brInfo = CultureInfo.GetCultureInfo("pt-BR");
        // Replaces the banner set by AtualizarBanner, swapping the EDS temperature for the
        // governing condition. Href is shown with one decimal and a pt-BR comma, e.g. 1234.56
        // becomes "1234,6".
        lblInfoCriterio.Text =
            $"Cabo: {_caboAtual.Nome}   |   Vão Básico: {_criterioAtual.VaoBasico.ToString("F2", brInfo)} m   |   " +
            $"Peso: {_caboAtual.Peso.ToString("F3", brInfo)} kgf/m   |   " +
            $"Condição regente: {resultado.Base.CondicaoGoverna} (Href = {resultado.Base.Href.ToString("F1", brInfo)} kgf)";

        foreach (var l in resultado.Linhas)
        {
            _linhas.Add(new LinhaResultadoVm
            {
                Temperatura = l.Temperatura,
                TangIni = l.TangencialInicial,
                HorizIni = l.HorizontalInicial,
                FlechaIni = l.FlechaInicial,
                TangFin = l.TangencialFinal,
                HorizFin = l.HorizontalFinal,
                FlechaFin = l.FlechaFinal
            });
        }

        // The wind grid always gets exactly two rows, initial then final.
        _vento.Add(new LinhaVentoVm
        {
            Condicao = "Inicial",
            Temperatura = resultado.VentoInicial.Temperatura,
            PesoVirtual = resultado.VentoInicial.PesoVirtual,
            TracaoHorizontal = resultado.VentoInicial.TracaoHorizontal,
            Flecha = resultado.VentoInicial.Flecha
        });
        _vento.Add(new LinhaVentoVm
        {
            Condicao = "Final",
            Temperatura = resultado.VentoFinal.Temperatura,
            PesoVirtual = resultado.VentoFinal.PesoVirtual,
            TracaoHorizontal = resultado.VentoFinal.TracaoHorizontal,
            Flecha = resultado.VentoFinal.Flecha
        });
    }

    /// <summary>
    /// Tries invariant culture first, then pt-BR. "12.5" parses at once, while "12,5" fails the
    /// invariant Float style and then gives 12.5 under pt-BR. "1.250" is read by the invariant
    /// attempt as 1.25. Empty text fails both attempts.
    /// </summary>
    private static bool TryLerNumero(TextBox txt, out double valor)
    {
        return double.TryParse(txt.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out valor) ||
               double.TryParse(txt.Text, NumberStyles.Any, CultureInfo.GetCultureInfo("pt-BR"), out valor);
    }

    /// <summary>
    /// Flat row for dgResultados holding the initial and final tangential tension, horizontal
    /// tension and sag for one temperature.
    /// </summary>
    private sealed class LinhaResultadoVm
    {
        public double Temperatura { get; set; }
        public double TangIni { get; set; }
        public double HorizIni { get; set; }
        public double FlechaIni { get; set; }
        public double TangFin { get; set; }
        public double HorizFin { get; set; }
        public double FlechaFin { get; set; }
    }

    /// <summary>
    /// Row for dgVento. Condicao holds the "Inicial" or "Final" label.
    /// </summary>
    private sealed class LinhaVentoVm
    {
        public string Condicao { get; set; } = "";
        public double Temperatura { get; set; }
        public double PesoVirtual { get; set; }
        public double TracaoHorizontal { get; set; }
        public double Flecha { get; set; }
    }
}
