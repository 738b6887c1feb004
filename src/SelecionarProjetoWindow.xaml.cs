/*
 * Lets the user open an existing project folder or create one under the projects folder. Either
 * choice sets the active project globals, shows a new MainWindow as the application's main window,
 * and closes the owner window and this dialog.
 */
using System.Windows;

namespace JalsaFen
{
    /// <summary>
    /// Escolhe um projeto (pasta em <see cref="Globais.CaminhoPastaProjetos"/>) ou cria um novo,
    /// torna-o o projeto ativo e abre a janela principal no lugar de <c>owner</c>, se houver.
    /// </summary>
    public partial class SelecionarProjetoWindow : Window
    {
        private readonly MainWindow _owner;

        public SelecionarProjetoWindow(MainWindow owner)
        {
            InitializeComponent();
            _owner = owner;

            // Creating the folder first lets the listing work on a first run; if the folder
            // already exists, nothing changes.
            Directory.CreateDirectory(Globais.CaminhoPastaProjetos);
            foreach (var pasta in Directory.GetDirectories(Globais.CaminhoPastaProjetos))
                lstProjetos.Items.Add(Path.GetFileName(pasta));
        }

        private void btnAbrir_Click(object sender, RoutedEventArgs e)
        {
            if (lstProjetos.SelectedItem is not string nome)
            {
                MessageBox.Show("Selecione um projeto da lista.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            AbrirProjeto(nome);
        }

        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            string nome = txtNovoProjeto.Text.Trim();
            if (string.IsNullOrEmpty(nome))
            {
                MessageBox.Show("Informe o nome do novo projeto.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (nome.Length > Globais.TamanhoMaxNomeProjeto)
            {
                MessageBox.Show($"O nome do projeto deve ter no máximo {Globais.TamanhoMaxNomeProjeto} caracteres.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // "." and ".." pass the character check but would resolve to the projects folder
            // itself or its parent.
            if (nome.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || nome == "." || nome == "..")
            {
                MessageBox.Show("O nome do projeto contém caracteres inválidos.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // If the folder already exists it is left as it is, so the existing project opens.
            Directory.CreateDirectory(Path.Combine(Globais.CaminhoPastaProjetos, nome));
            AbrirProjeto(nome);
        }

        /// <summary>Ativa o projeto e abre a janela principal como janela principal da aplicação.</summary>
        private void AbrirProjeto(string nome)
        {
            Globais.NomeProjetoAtivo = nome;
            Globais.CaminhoProjetoAtivo = Path.Combine(Globais.CaminhoPastaProjetos, nome);

            var janela = new MainWindow();
            // The new window becomes the main window before the owner closes, so closing the old
            // main window cannot end the application when it shuts down on main-window close.
            Application.Current.MainWindow = janela;
            janela.Show();
            // The owner can be null when there is no previous main window.
            _owner?.Close();
            Close();
        }
    }
}
