/*
 * Edits which criteria apply to one line section: a required criterion for the conductor, and
 * optional ones for a second circuit and two further slots, PR1 and PR2. The constructor shows the
 * current values, then fills the four lists from the project's criterion names and preselects the
 * stored ones. On confirm, the choices go back to the main window and the window closes. Nothing
 * is saved if the window is cancelled.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class EditarCriterioTramoWindow : Window
    {
        private readonly MainWindow _mainWindow;
        private readonly TramoLocado _tramo;
        /// <summary>
        /// This is shown when a criterion is empty and is added as the first entry of the optional
        /// lists. Confirm turns it back into an empty string.
        /// </summary>
        private const string SemCriterio = "(nenhum)";

        public EditarCriterioTramoWindow(MainWindow mainWindow, TramoLocado tramo)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            _tramo = tramo;

            lblTramo.Text = tramo.NomeTramo;
            lblAtualCondutor.Text = string.IsNullOrWhiteSpace(tramo.Criterio) ? SemCriterio : tramo.Criterio;
            lblAtualCirc2.Text = string.IsNullOrWhiteSpace(tramo.CriterioCirc2) ? SemCriterio : tramo.CriterioCirc2;
            lblAtualPR1.Text = string.IsNullOrWhiteSpace(tramo.CriterioPR1) ? SemCriterio : tramo.CriterioPR1;
            lblAtualPR2.Text = string.IsNullOrWhiteSpace(tramo.CriterioPR2) ? SemCriterio : tramo.CriterioPR2;

            CarregarComboBoxes();
        }

        /// <summary>
        /// The project's names are read once and reused for all four lists. Only the optional lists
        /// get the placeholder as the first entry, so the conductor list cannot be left without a
        /// criterion.
        /// </summary>
        private void CarregarComboBoxes()
        {
            var nomes = CriterioService.ListarNomes(Globais.CaminhoProjetoAtivo);

            cmbCondutor.Items.Clear();
            foreach (var n in nomes) cmbCondutor.Items.Add(n);
            SelecionarItem(cmbCondutor, _tramo.Criterio, selecionarPrimeiro: true);

            cmbCirc2.Items.Clear();
            cmbCirc2.Items.Add(SemCriterio);
            foreach (var n in nomes) cmbCirc2.Items.Add(n);
            SelecionarItem(cmbCirc2, _tramo.CriterioCirc2, selecionarPrimeiro: false);

            cmbPR1.Items.Clear();
            cmbPR1.Items.Add(SemCriterio);
            foreach (var n in nomes) cmbPR1.Items.Add(n);
            SelecionarItem(cmbPR1, _tramo.CriterioPR1, selecionarPrimeiro: false);

            cmbPR2.Items.Clear();
            cmbPR2.Items.Add(SemCriterio);
            foreach (var n in nomes) cmbPR2.Items.Add(n);
            SelecionarItem(cmbPR2, _tramo.CriterioPR2, selecionarPrimeiro: false);
        }

        /// <summary>
        /// Matches by text, ignoring case, so a stored "abc" selects a listed "ABC". The first
        /// match wins and ends the method.
        /// </summary>
        private static void SelecionarItem(ComboBox cmb, string valor, bool selecionarPrimeiro)
        {
            if (!string.IsNullOrWhiteSpace(valor))
            {
                foreach (var item in cmb.Items)
                {
                    if (item is string s && s.Equals(valor, System.StringComparison.OrdinalIgnoreCase))
                    {
                        cmb.SelectedItem = s;
                        return;
                    }
                }
            }
            cmb.SelectedIndex = selecionarPrimeiro && cmb.Items.Count > 0 ? 0 : 0;
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            var condutor = cmbCondutor.SelectedItem as string;
            // SelectedItem is null when nothing is selected, for example when the project lists no
            // criterion names. The window then stays open.
            if (condutor == null || string.IsNullOrWhiteSpace(condutor))
            {
                MessageBox.Show("Selecione um critério para o cabo condutor.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string pr1 = cmbPR1.SelectedItem as string;
            string pr2 = cmbPR2.SelectedItem as string;
            string circ2 = cmbCirc2.SelectedItem as string;

            // The placeholder becomes an empty string, so "(nenhum)" is never passed on as a
            // criterion name.
            string critPR1 = (pr1 != null && pr1 != SemCriterio) ? pr1 : "";
            string critPR2 = (pr2 != null && pr2 != SemCriterio) ? pr2 : "";
            string critCirc2 = (circ2 != null && circ2 != SemCriterio) ? circ2 : "";

            // The arguments go in the order conductor, PR1, PR2, second circuit, which differs
            // from the order of the lists on screen.
            _mainWindow.AtualizarCriteriosTramo(_tramo, condutor, critPR1, critPR2, critCirc2);
            Close();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
