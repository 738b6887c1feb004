/*
 * A dialog that collects three positive numeric parameters, CompCad, PesoCad and DistSeg, and
 * keeps them in a three-line file in the project folder. The constructor prefills the text boxes
 * from that file. OK parses the boxes, accepting a comma or a dot as the decimal separator, stores
 * the values in the properties, writes the file back and closes with DialogResult true. Read and
 * write failures are ignored.
 */
using System.Globalization;
using System.IO;
using System.Windows;

namespace JalsaFen;

public partial class RompimentoParamsWindow : Window
{
    private readonly string _caminhoProjeto;
    private const string ArqCfg = "rompimento_cadeia.cfg";

    /// <summary>
    /// The properties keep these defaults until OK succeeds, because loading the file only fills
    /// the text boxes. A caller that reads them after Cancel gets the defaults, not the saved
    /// values.
    /// </summary>
    public double CompCad { get; private set; } = 1.65;
    public double PesoCad { get; private set; } = 39;
    public double DistSeg { get; private set; } = 1.20;

    public RompimentoParamsWindow(string caminhoProjeto)
    {
        InitializeComponent();
        _caminhoProjeto = caminhoProjeto;
        CarregarConfig();
    }

    private void CarregarConfig()
    {
        string cfg = Path.Combine(_caminhoProjeto, ArqCfg);
        // With no file, the text boxes keep whatever text they start with.
        if (!File.Exists(cfg)) return;
        try
        {
            var linhas = File.ReadAllLines(cfg);
            // Lines are read by position and independently; a line that does not parse under the
            // invariant culture leaves its box unchanged.
            if (linhas.Length >= 1 && double.TryParse(linhas[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double cc))
                txtCompCad.Text = cc.ToString(CultureInfo.InvariantCulture);
            if (linhas.Length >= 2 && double.TryParse(linhas[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double pc))
                txtPesoCad.Text = pc.ToString(CultureInfo.InvariantCulture);
            if (linhas.Length >= 3 && double.TryParse(linhas[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double ds))
                txtDistSeg.Text = ds.ToString(CultureInfo.InvariantCulture);
        }
        catch { }
    }

    private void SalvarConfig()
    {
        // An empty project path skips saving, so nothing is written to the working directory.
        if (string.IsNullOrEmpty(_caminhoProjeto)) return;
        try
        {
            File.WriteAllLines(
                Path.Combine(_caminhoProjeto, ArqCfg),
                new[]
                {
                    CompCad.ToString(CultureInfo.InvariantCulture),
                    PesoCad.ToString(CultureInfo.InvariantCulture),
                    DistSeg.ToString(CultureInfo.InvariantCulture)
                });
        }
        catch { }
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // The checks stop at the first field that fails; zero or a negative value is rejected like
        // text that is not a number.
        if (!Ler(txtCompCad.Text, out double compCad) || compCad <= 0 ||
            !Ler(txtPesoCad.Text, out double pesoCad) || pesoCad <= 0 ||
            !Ler(txtDistSeg.Text, out double distSeg) || distSeg <= 0)
        {
            MessageBox.Show("Preencha os campos com valores numéricos positivos.",
                "Dados da Cadeia", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        CompCad = compCad;
        PesoCad = pesoCad;
        DistSeg = distSeg;
        // The properties are set before saving because SalvarConfig writes the properties, not the
        // text boxes.
        SalvarConfig();
        // Setting DialogResult closes the modal dialog.
        DialogResult = true;
    }

    private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        => DialogResult = false;

    private static bool Ler(string txt, out double val)
        => double.TryParse(txt.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out val);
}
