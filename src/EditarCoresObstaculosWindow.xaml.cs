/*
 * Lets the user edit the obstacle colour entries of the active project. The constructor loads them
 * into an observable collection bound to the grid, so adding or removing in the collection updates
 * the grid. Saving writes the whole collection back to the same project path.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class EditarCoresObstaculosWindow : Window
    {
        private readonly System.Collections.ObjectModel.ObservableCollection<CorObstaculo> _itens;

        public EditarCoresObstaculosWindow()
        {
            InitializeComponent();
            _itens = new System.Collections.ObjectModel.ObservableCollection<CorObstaculo>(
                CoresObstaculosService.Carregar(Globais.CaminhoProjetoAtivo));
            dgCores.ItemsSource = _itens;
        }

        private void btnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            // A new row starts with code 0 and white, and edit mode opens on it so the user can
            // change both values in place.
            var novo = new CorObstaculo { Codigo = 0, CorHex = "#FFFFFF" };
            _itens.Add(novo);
            dgCores.SelectedItem = novo;
            dgCores.ScrollIntoView(novo);
            dgCores.BeginEdit();
        }

        private void btnRemover_Click(object sender, RoutedEventArgs e)
        {
            if (dgCores.SelectedItem is CorObstaculo selecionado)
                _itens.Remove(selecionado);
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // A cell still in edit mode has not been pushed into its item yet, so it is committed
            // first or the last edit would be lost from the save.
            dgCores.CommitEdit();
            CoresObstaculosService.Salvar(_itens, Globais.CaminhoProjetoAtivo);
            SetStatus("Salvo.");
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void SetStatus(string msg) => Title = $"Cores de Obstáculos  —  {msg}";
    }
}
