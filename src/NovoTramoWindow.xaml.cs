/*
 * Collects a new span name and its criteria in a modal dialog. The constructor fills one mandatory
 * and three optional criterion lists from the project's criterion names, and the OK handler
 * validates the input before closing. The caller reads the results through the read-only
 * properties after the dialog returns true. Each optional list starts with a placeholder entry,
 * which its property reports as an empty string.
 */
using System.Windows;
using System.Windows.Input;

namespace JalsaFen
{
    public partial class NovoTramoWindow : Window
    {
        /// <summary>
        /// Placeholder placed at index 0 of the three optional lists; the getters turn it into an
        /// empty string.
        /// </summary>
        private const string Nenhum = "— Nenhum —";

        /// <summary>
        /// Trimmed and upper-cased, so " lt-01 " is returned as "LT-01".
        /// </summary>
        public string NomeTramo
            => txtNome.Text.Trim().ToUpper();

        /// <summary>
        /// Returns an empty string, not null, when nothing is selected, which happens when the
        /// project has no criteria.
        /// </summary>
        public string CriterioSelecionado
            => cmbCriterio.SelectedItem as string ?? "";

        public string CriterioCirc2Selecionado
        {
            get
            {
                var s = cmbCriterioCirc2.SelectedItem as string;
                return s != null && s != Nenhum ? s : "";
            }
        }

        public string CriterioPR1Selecionado
        {
            get
            {
                var s = cmbCriterioPR1.SelectedItem as string;
                return s != null && s != Nenhum ? s : "";
            }
        }

        public string CriterioPR2Selecionado
        {
            get
            {
                var s = cmbCriterioPR2.SelectedItem as string;
                return s != null && s != Nenhum ? s : "";
            }
        }

        public NovoTramoWindow(string caminhoProjeto)
        {
            InitializeComponent();

            var criterios = CriterioService.ListarNomes(caminhoProjeto);
            foreach (var c in criterios)
                cmbCriterio.Items.Add(c);

            // With an empty list nothing is selected, and OK then refuses to close.
            if (cmbCriterio.Items.Count > 0)
                cmbCriterio.SelectedIndex = 0;

            // Promovidoras: mesma lista + opção "Nenhum"
            cmbCriterioCirc2.Items.Add(Nenhum);
            cmbCriterioPR1.Items.Add(Nenhum);
            cmbCriterioPR2.Items.Add(Nenhum);
            foreach (var c in criterios)
            {
                cmbCriterioCirc2.Items.Add(c);
                cmbCriterioPR1.Items.Add(c);
                cmbCriterioPR2.Items.Add(c);
            }
            // Index 0 is the placeholder, so each optional criterion starts as none.
            cmbCriterioCirc2.SelectedIndex = 0;
            cmbCriterioPR1.SelectedIndex = 0;
            cmbCriterioPR2.SelectedIndex = 0;

            Loaded += (_, _) => txtNome.Focus();
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog; both early returns keep it
        /// open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNome.Text.Trim()))
            {
                MessageBox.Show("Informe o nome do tramo.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNome.Focus();
                return;
            }

            if (cmbCriterio.SelectedItem == null)
            {
                MessageBox.Show("Selecione um critério de locação antes de continuar.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbCriterio.IsDropDownOpen = true;
                return;
            }

            DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Enter runs the same validation as the OK button, and Escape cancels.
        /// </summary>
        private void txtNome_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnOk_Click(sender, new RoutedEventArgs());
            if (e.Key == Key.Escape)
                DialogResult = false;
        }
    }

}
