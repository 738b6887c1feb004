/*
 * Collects the weight, diameter and, optionally, the count of signal spheres. It then hands
 * insertion over to MainWindow and hides itself while the map receives clicks. Closing the dialog
 * ends that mode.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace JalsaFen
{
    /// <summary>Dialog para inserção de esferas de sinalização interativa no mapa.</summary>
    public partial class InserirEsferaWindow : Window
    {
        private readonly MainWindow _mainWindow;

        public InserirEsferaWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
        }

        // ── ModoEsfera radio → habilita/desabilita campo quantidade ───────

        private void ModoEsfera_Changed(object sender, RoutedEventArgs e)
        {
            // Guard: Checked pode disparar antes do InitializeComponent completar
            if (pnlQtd == null) return;
            // The count field is enabled only in distribute mode; in the other mode qtd stays
            // null.
            pnlQtd.IsEnabled = (rbDistribuir.IsChecked == true);
        }

        // ── Iniciar ───────────────────────────────────────────────────────

        private void btnIniciar_Click(object sender, RoutedEventArgs e)
        {
            txtStatus.Text = "";

            // Peso (kgf)
            double peso = ParseVal(txtPeso.Text);
            // ParseVal returns 0 for blank or unparsable text, so this single check rejects empty,
            // invalid, zero and negative input alike.
            if (peso <= 0) { txtStatus.Text = "Informe um peso de esfera válido (kgf)."; return; }

            // Diâmetro (cm → m interno)
            double diamCm = ParseVal(txtDiametro.Text);
            if (diamCm <= 0) { txtStatus.Text = "Informe um diâmetro de esfera válido (cm)."; return; }
            // For example, 25 cm becomes 0.25 m, the unit passed to MainWindow.
            double diamM = diamCm / 100.0;

            int? qtd = null;
            if (rbDistribuir.IsChecked == true)
            {
                // The count must be a positive whole number, so "2.5" or "0" is rejected.
                if (!int.TryParse(txtQtd.Text.Trim(), out int q) || q <= 0)
                { txtStatus.Text = "Informe uma quantidade de esferas válida."; return; }
                qtd = q;
            }

            // Esconde este dialog enquanto o mapa recebe cliques
            _mainWindow.EntrarModoInsercaoEsfera(peso, diamM, qtd, this);
            // Hiding instead of closing keeps Window_Closing from firing, which would end the
            // insertion mode that was just entered.
            this.Hide();
        }

        // ── Fechar ────────────────────────────────────────────────────────

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_Closing(object sender, CancelEventArgs e)
            => _mainWindow.EncerrarModoInsercaoEsfera();

        // ── Helpers ───────────────────────────────────────────────────────

        private static double ParseVal(string? s)
        {
            // Commas become dots before invariant parsing, so "2,5" gives 2.5.
            if (string.IsNullOrWhiteSpace(s)) return 0;
            return double.TryParse(s.Replace(',', '.'),
                NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : 0;
        }
    }
}
