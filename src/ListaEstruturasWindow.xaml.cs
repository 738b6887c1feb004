/*
 * Lists the files that EstruturaService.ListarArquivos finds for the active project and lets the
 * user load or delete one. Loading, by double-click or button, reads the file through
 * EstruturaService.Carregar, passes the model to the MainWindow given at construction and closes
 * this window. Deleting asks for confirmation, removes the file and rebuilds the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalsaFen;

public partial class ListaEstruturasWindow : Window
{
    private readonly MainWindow _mainWindow;

    public ListaEstruturasWindow(MainWindow mainWindow)
    {
        InitializeComponent();
        _mainWindow = mainWindow;
        CarregarLista();
    }

    private void CarregarLista()
    {
        // Only file names are listed. Load and delete rebuild the full path as project folder,
        // then "Estrutura", then name.
        string pasta = System.IO.Path.Combine(Globais.CaminhoProjetoAtivo, "Estrutura");
        lblPasta.Text = pasta;
        // Clearing first lets CarregarLista be called again after a delete without duplicating
        // entries.
        lstEstruturas.Items.Clear();

        var arquivos = EstruturaService.ListarArquivos(Globais.CaminhoProjetoAtivo);
        if (arquivos.Count == 0)
        {
            lblStatus.Text = "Nenhuma estrutura encontrada na pasta do projeto.";
            return;
        }

        foreach (var caminho in arquivos)
            lstEstruturas.Items.Add(System.IO.Path.GetFileName(caminho));

        lblStatus.Text = $"{arquivos.Count} estrutura(s) encontrada(s).";
    }

    private void lstEstruturas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Load and Delete are enabled only while an item is selected. Clearing the list in
        // CarregarLista deselects it and so disables them.
        bool temSelecao = lstEstruturas.SelectedItem != null;
        btnCarregar.IsEnabled = temSelecao;
        btnExcluir.IsEnabled = temSelecao;
    }

    private void lstEstruturas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (lstEstruturas.SelectedItem != null)
            CarregarSelecionada();
    }

    private void btnCarregar_Click(object sender, RoutedEventArgs e)
    {
        CarregarSelecionada();
    }

    private void CarregarSelecionada()
    {
        if (lstEstruturas.SelectedItem is not string nome) return;

        string caminho = System.IO.Path.Combine(Globais.CaminhoProjetoAtivo, "Estrutura", nome);
        var modelo = EstruturaService.Carregar(caminho);
        // Carregar returning null is treated as an unreadable file. The window stays open so
        // another file can be chosen.
        if (modelo == null)
        {
            MessageBox.Show("Não foi possível ler o arquivo selecionado.",
                            "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        _mainWindow.PreencherCamposEstrutura(modelo);
        Close();
    }

    private void btnExcluir_Click(object sender, RoutedEventArgs e)
    {
        if (lstEstruturas.SelectedItem is not string nome) return;

        var resultado = MessageBox.Show(
            $"Excluir a estrutura \"{nome}\"?",
            "Confirmar exclusão",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (resultado != MessageBoxResult.Yes) return;

        string caminho = System.IO.Path.Combine(Globais.CaminhoProjetoAtivo, "Estrutura", nome);
        // If the file is already gone, nothing is deleted but the list is still rebuilt.
        if (File.Exists(caminho))
            File.Delete(caminho);

        CarregarLista();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
}
