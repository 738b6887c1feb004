/*
 * Dialog for choosing a background colour as "#RRGGBB" text. A fixed palette becomes clickable
 * swatches that write their value into the text box. Each change of text updates the preview when
 * it parses. OK checks the text again before storing it and setting DialogResult. On cancel,
 * CorSelecionadaHex keeps no value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalsaFen
{
    public partial class EscolherCorFundoWindow : Window
    {
        public string CorSelecionadaHex { get; private set; }

        private static readonly string[] PaletaFundo = new[]
        {
            "#040F15", "#0D1A2E", "#101010", "#1C1C1C", "#2B2B2B",
            "#3A3A3A", "#000000", "#FFFFFF", "#F5F5F5", "#D9D9D9"
        };

        public EscolherCorFundoWindow(string corAtualHex)
        {
            InitializeComponent();

            foreach (var hex in PaletaFundo)
            {
                // A palette entry that fails to parse gets no swatch.
                if (!CoresObstaculosService.TentarParseHex(hex, out var c)) continue;

                var swatch = new Border
                {
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 8, 8),
                    CornerRadius = new CornerRadius(4),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(0x4A, 0x7A, 0xAA)),
                    BorderThickness = new Thickness(1),
                    Background = new SolidColorBrush(c),
                    Cursor = Cursors.Hand,
                    Tag = hex
                };
                // Clicking only sets the text. The TextChanged handler then updates the preview.
                swatch.MouseLeftButtonUp += (_, _) => txtHex.Text = hex;
                painelPaleta.Children.Add(swatch);
            }

            // This is set after the palette is built, so the text change draws the preview of the
            // current colour at once.
            txtHex.Text = corAtualHex;
        }

        private void txtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse leaves the last valid preview in place.
            if (CoresObstaculosService.TentarParseHex(txtHex.Text.Trim(), out var c))
                rectPreview.Background = new SolidColorBrush(c);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var hex = txtHex.Text.Trim();
            if (!CoresObstaculosService.TentarParseHex(hex, out _))
            {
                MessageBox.Show("Informe uma cor válida no formato #RRGGBB.", "Cor inválida",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The colour is stored before DialogResult is set, because setting it closes a dialog
            // shown with ShowDialog.
            CorSelecionadaHex = hex;
            DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
