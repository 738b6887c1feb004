/*
 * Modal list picker: the chosen name is exposed through NomeSelecionado when the dialog returns
 * true.
 */
using System.Collections.Generic;
using System.Windows;

namespace JalsaFen;

public partial class SelecionarTravessiaWindow : Window
{
    public string NomeSelecionado { get; private set; }

    public SelecionarTravessiaWindow(List<string> nomes)
    {
        InitializeComponent();
        lstNomes.ItemsSource = nomes;
        lstNomes.SelectedIndex = 0;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        if (lstNomes.SelectedItem is not string nome) return;
        NomeSelecionado = nome;
        // Setting DialogResult closes the dialog, so ShowDialog returns true.
        DialogResult = true;
    }
}
