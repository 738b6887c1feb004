/*
 * Lets the user choose a DXF path and export options, then passes them to MainWindow.ExportarDxf.
 * On opening it shows a count of tramos and structures and, when a project is active, fills in a
 * default path and enables the export button; otherwise the button stays disabled until a file is
 * picked. Export adds the .dxf suffix if absent, validates three numeric fields, disables the
 * button during the call, and either closes on success or restores the button after an error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace JalsaFen
{
    /// <summary>
    /// Janela de configurações para exportação DXF.
    /// </summary>
    public partial class ExportarDxfWindow : Window
    {
        /// <summary>
        /// Invariant culture is used after commas become dots, so "1,5" and "1.5" both read as 1.5.
        /// </summary>
        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;
        private readonly MainWindow _mainWindow;

        public ExportarDxfWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            Owner = mainWindow;
            // Runs after InitializeComponent because it writes to lblResumo, txtCaminho and
            // btnExportar.
            PopularResumo();
        }

        private void PopularResumo()
        {
            var tramos = _mainWindow.GetTramosLocados();
            int total  = 0;
            // The structure total sums Estruturas.Count over all tramos: two tramos with 4 and 6
            // structures give "2 tramo(s) · 10 estrutura(s)".
            foreach (var t in tramos) total += t.Estruturas.Count;

            bool temPerfil = _mainWindow.TemPerfilCarregado;
            lblResumo.Text = $"{tramos.Count} tramo(s) · {total} estrutura(s)" +
                             (temPerfil ? " · Perfil de terreno disponível" : " · Sem perfil de terreno");

            // Preenche caminho padrão se houver projeto ativo
            if (!string.IsNullOrEmpty(Globais.NomeProjetoAtivo) &&
                !string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                // A project named "Linha.prj" gives "Linha.dxf" inside the project folder.
                string nomeBase = Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo);
                txtCaminho.Text = Path.Combine(Globais.CaminhoProjetoAtivo, nomeBase + ".dxf");
                btnExportar.IsEnabled = true;
            }
        }

        private void btnProcurar_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Title            = "Salvar arquivo DXF",
                Filter           = "AutoCAD DXF (*.dxf)|*.dxf|Todos os arquivos (*.*)|*.*",
                DefaultExt       = "dxf",
                FileName         = Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo ?? "locacao"),
                InitialDirectory = Globais.CaminhoProjetoAtivo ?? @"C:\JalsaFen-DEMO\"
            };
            // ShowDialog returns bool?, so cancelling or closing the dialog leaves the current
            // path and button state unchanged.
            if (dlg.ShowDialog(this) == true)
            {
                txtCaminho.Text       = dlg.FileName;
                btnExportar.IsEnabled = true;
            }
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            string caminho = txtCaminho.Text.Trim();
            if (string.IsNullOrEmpty(caminho)) return;
            // Appends the extension case-insensitively: "saida" becomes "saida.dxf", and
            // "saida.DXF" is kept as is.
            if (!caminho.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                caminho += ".dxf";

            // Any blank, unparseable, zero or negative value stops the export with a warning, and
            // no file is written.
            if (!TryParseDouble(txtEscalaH.Text, out double eH, 1.0) ||
                !TryParseDouble(txtEscalaV.Text, out double eV, 10.0) ||
                !TryParseDouble(txtAltTexto.Text, out double altTexto, 8.0))
            {
                MessageBox.Show("Verifique os valores de escala e altura de texto.",
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The button is disabled and relabelled before the call and is re-enabled only in the
            // catch, since a successful export closes the window.
            btnExportar.IsEnabled = false;
            btnExportar.Content   = "Exportando...";

            try
            {
                _mainWindow.ExportarDxf(
                    caminho,
                    incluirPerfil:    chkPerfil.IsChecked == true,
                    incluirTramos:    chkTramos.IsChecked == true,
                    incluirCatenarias: chkCatenarias.IsChecked == true,
                    incluirVerificacao:     chkVerificacao.IsChecked == true,
                    incluirAnotacoes: chkAnotacoes.IsChecked == true,
                    escalaH:           eH,
                    escalaV:           eV,
                    altTexto:          altTexto
                );

                MessageBox.Show(
                    $"Arquivo gerado com sucesso:\n{caminho}",
                    "DXF Exportado", MessageBoxButton.OK, MessageBoxImage.Information);

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Erro ao gerar DXF:\n{ex.Message}",
                    "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                // Restoring the button lets the user correct the problem and try again without
                // reopening the dialog.
                btnExportar.IsEnabled = true;
                btnExportar.Content   = "Exportar DXF";
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Replaces commas with dots and accepts only values greater than zero, so "2,5" gives true
        /// with 2.5, while "0" or "-1" give false with valor set to defaultVal.
        /// </summary>
        private static bool TryParseDouble(string texto, out double valor, double defaultVal = 0)
        {
            texto = texto.Replace(',', '.');
            if (double.TryParse(texto, NumberStyles.Any, CI, out valor) && valor > 0)
                return true;
            valor = defaultVal;
            return false;
        }
    }
}
