/*
 * Dialog that lists the zones of UtmConverter.ZonasBrasil and preselects the current one. On OK it
 * stores the chosen zone's number and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen;

public partial class SelecionarZonaUtmWindow : Window
{
    public int ZonaSelecionada { get; private set; }

    public SelecionarZonaUtmWindow(int zonaAtual)
    {
        InitializeComponent();
        // The incoming zone is kept when nothing is picked or when it is not in the list.
        ZonaSelecionada = zonaAtual;
        foreach (var (numero, rotulo) in UtmConverter.ZonasBrasil)
        {
            var item = new ComboBoxItem { Content = rotulo, Tag = numero };
            cmbZonaUtm.Items.Add(item);
            if (numero == zonaAtual) cmbZonaUtm.SelectedItem = item;
        }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        if (cmbZonaUtm.SelectedItem is ComboBoxItem { Tag: int n }) ZonaSelecionada = n;
        DialogResult = true;
    }
}
