/*
 * A WPF dialog that exports a plan-view DXF. The constructor stores the sections and crossings,
 * shows how many structures have UTM coordinates and proposes an output path. The buttons let the
 * user pick a file and enter the grid interval, text height and circle radius. The generate button
 * parses those values, calls PlantaDxfService.Gerar, and then either closes the window or reports
 * the error and lets the user try again.
 */
using System.Globalization;
using System.IO;
using System.Windows;

namespace JalsaFen;

public partial class PlantaDxfWindow : Window
{
    private static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    private readonly List<TramoLocado> _tramos;
    private readonly int               _zonaUtm;
    private readonly string            _nomeProjeto;
    private readonly List<TravessiaData> _travessias;

    public PlantaDxfWindow(List<TramoLocado> tramos, int zonaUtm = 23,
        string nomeProjeto = "", List<TravessiaData>? travessias = null)
    {
        InitializeComponent();
        _tramos       = tramos;
        _zonaUtm      = zonaUtm;
        _nomeProjeto  = nomeProjeto;
        _travessias   = travessias ?? new List<TravessiaData>();

        // A structure counts only if UtmX or UtmY is nonzero, the same filter Gerar uses, so the
        // summary matches what gets drawn.
        int totalEst = tramos.Sum(t => t.Estruturas.Count(e => e.UtmX != 0 || e.UtmY != 0));
        int totalEstTrav = _travessias.Sum(t => t.Tramo?.Estruturas.Count(e => e.UtmX != 0 || e.UtmY != 0) ?? 0);
        lblResumo.Text = totalEstTrav > 0
            ? $"{tramos.Count} tramo(s) · {totalEst} estrutura(s) com coordenadas UTM · {_travessias.Count} travessia(s) ({totalEstTrav} estrutura(s))"
            : $"{tramos.Count} tramo(s) · {totalEst} estrutura(s) com coordenadas UTM";

        if (!string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            string nomeBase = Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo ?? "planta");
            txtCaminho.Text = Path.Combine(Globais.CaminhoProjetoAtivo, nomeBase + "_planta.dxf");
            // Generation is enabled only with at least two located structures, enough for the axis
            // polyline, or some crossing structure. Without an active project path, the button's
            // state is not set here.
            btnGerar.IsEnabled = totalEst >= 2 || totalEstTrav > 0;
        }
    }

    private void btnProcurar_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title            = "Salvar DXF de Planta Baixa",
            Filter           = "AutoCAD DXF (*.dxf)|*.dxf|Todos os arquivos (*.*)|*.*",
            DefaultExt       = "dxf",
            FileName         = Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo ?? "planta") + "_planta",
            InitialDirectory = Globais.CaminhoProjetoAtivo ?? @"C:\JalsaFen-DEMO\",
        };
        if (dlg.ShowDialog(this) == true)
        {
            txtCaminho.Text    = dlg.FileName;
            // Choosing a file enables generation even with nothing to draw; Gerar then throws, and
            // btnGerar_Click shows that message.
            btnGerar.IsEnabled = true;
        }
    }

    private void btnGerar_Click(object sender, RoutedEventArgs e)
    {
        string path = txtCaminho.Text.Trim();
        if (string.IsNullOrEmpty(path)) return;
        // For example, "C:\obra\planta" becomes "C:\obra\planta.dxf".
        if (!path.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase)) path += ".dxf";

        // The || short-circuits, so the first invalid field stops parsing and the warning is
        // shown.
        if (!TryVal(txtIntervalo.Text, out double intervalo,  500)
         || !TryVal(txtAltTexto.Text, out double altTexto,    20)
         || !TryVal(txtRaio.Text,     out double raio,         10))
        {
            MessageBox.Show("Verifique os valores numéricos.", "Atenção",
                MessageBoxButton.OK, MessageBoxImage.Warning); return;
        }

        // The button is restored only in the catch block, because success closes the window.
        btnGerar.IsEnabled = false;
        btnGerar.Content   = "Gerando...";
        try
        {
            PlantaDxfService.Gerar(path, _tramos, _zonaUtm, _nomeProjeto,
                intervalo, altTexto, raio, _travessias);
            MessageBox.Show($"DXF de planta gerado:\n{path}",
                "Concluído", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro ao gerar DXF:\n{ex.Message}",
                "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            btnGerar.IsEnabled = true;
            btnGerar.Content   = "Gerar DXF Planta";
        }
    }

    private void btnCancelar_Click(object sender, RoutedEventArgs e) => Close();

    private static bool TryVal(string txt, out double val, double def)
    {
        // Commas become dots so "12,5" parses as 12.5 under the invariant culture; zero or
        // negative values fail like unparsable text.
        txt = txt.Replace(',', '.');
        if (double.TryParse(txt, NumberStyles.Any, CI, out val) && val > 0) return true;
        val = def; return false;
    }
}
