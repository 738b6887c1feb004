/*
 * Edits the settings of a DXF file: its path, two offsets and a vertical scale. The constructor
 * shows the values passed in. OK validates the text boxes and copies them into the properties.
 * Remover resets to an empty path, zero offsets and scale 1. Both close with a true result, so the
 * caller tells removal apart by the empty CaminhoDxf. Cancel leaves the properties at the values
 * passed in.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JalsaFen
{
    public partial class InserirDxfApoioPerfilWindow : Window
    {
        public string CaminhoDxf { get; private set; } = "";
        public double OffsetProgressiva { get; private set; }
        public double OffsetCota { get; private set; }
        public double EscalaVertical { get; private set; }

        public InserirDxfApoioPerfilWindow(
            string caminhoAtual,
            double offsetProgressivaAtual,
            double offsetCotaAtual,
            double escalaVerticalAtual)
        {
            InitializeComponent();

            CaminhoDxf         = caminhoAtual ?? "";
            OffsetProgressiva  = offsetProgressivaAtual;
            OffsetCota         = offsetCotaAtual;
            // A zero or negative incoming scale is shown as 1, in line with OK rejecting scales
            // that are not above zero.
            EscalaVertical     = escalaVerticalAtual <= 0 ? 1.0 : escalaVerticalAtual;

            txtCaminho.Text       = CaminhoDxf;
            txtOffsetProg.Text    = OffsetProgressiva.ToString(CultureInfo.InvariantCulture);
            txtOffsetCota.Text    = OffsetCota.ToString(CultureInfo.InvariantCulture);
            txtEscalaVertical.Text = EscalaVertical.ToString(CultureInfo.InvariantCulture);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title  = "Selecionar arquivo DXF de apoio",
                Filter = "Arquivo DXF (*.dxf)|*.dxf|Todos os arquivos (*.*)|*.*",
            };

            // Choosing a file only fills the text box; CaminhoDxf changes only when OK is pressed.
            if (dlg.ShowDialog() != true) return;
            txtCaminho.Text = dlg.FileName;
        }

        private void BtnRemover_Click(object sender, RoutedEventArgs e)
        {
            CaminhoDxf        = "";
            OffsetProgressiva = 0;
            OffsetCota        = 0;
            EscalaVertical    = 1.0;
            DialogResult      = true;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtCaminho.Text))
            {
                MessageBox.Show("Selecione um arquivo DXF ou clique em Remover.",
                    "DXF de Apoio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The offsets may be any number, negatives included, while the scale must be positive,
            // so "0" or "-2" is rejected. Parsing stops at the first field that fails.
            if (!Ler(txtOffsetProg.Text,    out double ox) ||
                !Ler(txtOffsetCota.Text,    out double oy) ||
                !Ler(txtEscalaVertical.Text, out double esc) || esc <= 0)
            {
                MessageBox.Show("Preencha os deslocamentos e a escala vertical (maior que zero) com valores numéricos.",
                    "DXF de Apoio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CaminhoDxf        = txtCaminho.Text;
            OffsetProgressiva = ox;
            OffsetCota        = oy;
            EscalaVertical    = esc;
            DialogResult      = true;
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
            => DialogResult = false;

        /// <summary>
        /// Commas become dots before invariant parsing, so "1,5" reads as 1.5 whatever the system
        /// locale.
        /// </summary>
        private static bool Ler(string txt, out double val)
            => double.TryParse(txt.Replace(',', '.'),
                NumberStyles.Any, CultureInfo.InvariantCulture, out val);
    }
}
