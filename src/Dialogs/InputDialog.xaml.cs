/*
 * Modal single-line prompt. The caller sets the title, message and initial text, then reads the
 * trimmed Valor when the dialog returns true. OK or Enter confirms; Cancel or Escape cancels.
 */
using System.Windows;
using System.Windows.Input;

namespace JalsaFen
{
    public partial class InputDialog : Window
    {
        public string Valor => txtValor.Text.Trim();

        public InputDialog(string titulo, string mensagem, string valorInicial = "")
        {
            InitializeComponent();
            Title         = titulo;
            lblMensagem.Text = mensagem;
            txtValor.Text    = valorInicial;
            // The initial text is selected so that typing replaces it.
            txtValor.SelectAll();
            txtValor.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
            => DialogResult = true;

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
            => DialogResult = false;

        private void txtValor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)   DialogResult = true;
            if (e.Key == Key.Escape)  DialogResult = false;
        }
    }
}
