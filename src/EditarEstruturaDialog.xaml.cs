/*
 * A WPF dialog that edits one placed structure. The constructor fills the text boxes from the
 * given EstruturaLocada and keeps values that have no text box in fields, then loads the structure
 * catalog into the combo box. When the user picks another catalog entry, its model overwrites both
 * the boxes and those fields. On OK a new EstruturaLocada is built from the boxes and fields, with
 * position values copied from the original, and exposed through EstruturaEditada. The
 * _carregandoCatalogo flag stops selections made by code from counting as user changes.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalsaFen
{
    public partial class EditarEstruturaDialog : Window
    {
        private readonly string _caminhoProjeto;
        private readonly EstruturaLocada _original;
        /// <summary>
        /// True only while CarregarCatalogos runs, so SelectionChanged raised by filling or
        /// preselecting the combo does not overwrite the structure's values.
        /// </summary>
        private bool _carregandoCatalogo;
        /// <summary>
        /// These fields hold values with no text box. They are seeded from the original and
        /// replaced when a catalog type is chosen.
        /// </summary>
        private double _alturaTotalPosteAtual;
        private double _comprimentoIsoladorAtual;
        private double _distLateralPR2PR3Atual;
        private double _distLateralFase3Atual;
        private double _distLateralFase2Atual;
        private double _distLateralFase1Atual;
        private bool _circuitoDuploAtual;
        /// <summary>
        /// Set only by a user selection. Until then OK keeps the original Tipo, even if the combo
        /// fell back to its first item.
        /// </summary>
        private bool _tipoAlterado;

        public EstruturaLocada EstruturaEditada { get; private set; }

        public EditarEstruturaDialog(EstruturaLocada estrutura, string caminhoProjeto)
        {
            InitializeComponent();
            _original = estrutura;
            _caminhoProjeto = caminhoProjeto;

            lblInfo.Text = $"Prog. {estrutura.Progressiva:F1} m  |  Cota {estrutura.CotaTerreno:F2} m";
            txtNumero.Text = estrutura.Numero.ToString();
            // Invariant culture writes a dot separator, which ParseVal reads back unchanged.
            txtAlturaUtil.Text = estrutura.AlturaUtil.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            txtDistF3PR2.Text = estrutura.DistF3PR2.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            txtDistF3PR1.Text = estrutura.DistF3PR1.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            txtDistF2F3.Text = estrutura.DistF2F3.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            txtDistF1F2.Text = estrutura.DistF1F2.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
            txtProgressiva.Text = estrutura.Progressiva.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            txtCarga.Text = estrutura.CargaPoste.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            _alturaTotalPosteAtual = estrutura.AlturaTotalPoste;
            _comprimentoIsoladorAtual = estrutura.ComprimentoIsolador;
            _distLateralPR2PR3Atual = estrutura.DistLateralPR2PR3;
            _distLateralFase3Atual = estrutura.DistLateralFase3;
            _distLateralFase2Atual = estrutura.DistLateralFase2;
            _distLateralFase1Atual = estrutura.DistLateralFase1;
            _circuitoDuploAtual = estrutura.CircuitoDuplo;

            // Runs after the boxes are filled. The loading flag keeps the preselected entry from
            // replacing the values shown.
            CarregarCatalogos(estrutura.Tipo, estrutura.AlturaUtil);
        }

        private void CarregarCatalogos(string tipoAtual, double alturaUtilAtual)
        {
            _carregandoCatalogo = true;
            var arquivos = EstruturaService.ListarArquivos(_caminhoProjeto);

            cmbTipo.Items.Clear();
            foreach (var arq in arquivos)
                cmbTipo.Items.Add(Path.GetFileName(arq));

            // Pré-seleciona o tipo + altura útil atuais
            foreach (var item in cmbTipo.Items)
            {
                // An entry matches when its name without extension equals the type, ignoring case,
                // and its model's AlturaUtil is within 0.01 of the current one. For example,
                // 12.005 matches 12.0. The first match wins, and if none matches the first item is
                // selected.
                if (item is string nome &&
                    Path.GetFileNameWithoutExtension(nome).Equals(tipoAtual, StringComparison.OrdinalIgnoreCase))
                {
                    var model = EstruturaService.Carregar(Path.Combine(_caminhoProjeto, "Estrutura", nome));
                    if (model != null && Math.Abs(ParseVal(model.AlturaUtil) - alturaUtilAtual) < 0.01)
                    {
                        cmbTipo.SelectedItem = nome;
                        break;
                    }
                }
            }

            // Se não encontrou por tipo+altura, seleciona o primeiro da lista
            if (cmbTipo.SelectedIndex < 0 && cmbTipo.Items.Count > 0)
                cmbTipo.SelectedIndex = 0;

            // Cleared so that later user selections reach the handler.
            _carregandoCatalogo = false;
        }

        private void cmbTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_carregandoCatalogo) return;
            if (cmbTipo.SelectedItem is not string nome) return;
            _tipoAlterado = true;

            // Catalog files are read from the Estrutura subfolder. If loading returns null, the
            // boxes keep their values but _tipoAlterado is already true, so OK saves the new type
            // name.
            var model = EstruturaService.Carregar(Path.Combine(_caminhoProjeto, "Estrutura", nome));
            if (model == null) return;

            // Model values are strings copied as they are and are only converted by ParseVal on
            // OK.
            txtAlturaUtil.Text = model.AlturaUtil;
            txtDistF3PR2.Text = model.DistF3PR2;
            txtDistF3PR1.Text = model.DistF3PR1;
            txtDistF2F3.Text = model.DistF2F3;
            txtDistF1F2.Text = model.DistF1F2;
            txtCarga.Text = string.IsNullOrWhiteSpace(model.CargaPoste) ? "0" : model.CargaPoste;
            // Values that are empty or unreadable become 0.
            _alturaTotalPosteAtual = ParseVal(model.AlturaTotalPoste);
            _comprimentoIsoladorAtual = ParseVal(model.ComprimentoIsolador);
            _distLateralPR2PR3Atual = ParseVal(model.DistLateralPR2PR3);
            _distLateralFase3Atual = ParseVal(model.DistLateralFase3);
            _distLateralFase2Atual = ParseVal(model.DistLateralFase2);
            _distLateralFase1Atual = ParseVal(model.DistLateralFase1);
            _circuitoDuploAtual = model.EhCircuitoDuplo;
        }

        private void txtNumero_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that is not all digits. OK still checks the whole box with
            // int.TryParse.
            e.Handled = !Regex.IsMatch(e.Text, @"^\d+$");
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Rejects empty, non-numeric, overflowing or negative numbers.
            if (!int.TryParse(txtNumero.Text.Trim(), out int numero) || numero < 0)
            {
                MessageBox.Show("Número inválido.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string tipo = _tipoAlterado && cmbTipo.SelectedItem is string s
                ? Path.GetFileNameWithoutExtension(s)
                : _original.Tipo;

            // The numeric boxes go through ParseVal, so bad text becomes 0 instead of blocking OK.
            EstruturaEditada = new EstruturaLocada
            {
                Numero = numero,
                Tipo = tipo,
                AlturaUtil = ParseVal(txtAlturaUtil.Text),
                DistF3PR2 = ParseVal(txtDistF3PR2.Text),
                DistF3PR1 = ParseVal(txtDistF3PR1.Text),
                DistF2F3 = ParseVal(txtDistF2F3.Text),
                DistF1F2 = ParseVal(txtDistF1F2.Text),
                DistLateralPR2PR3 = _distLateralPR2PR3Atual,
                DistLateralFase3 = _distLateralFase3Atual,
                DistLateralFase2 = _distLateralFase2Atual,
                DistLateralFase1 = _distLateralFase1Atual,
                Progressiva = _original.Progressiva,
                CotaTerreno = _original.CotaTerreno,
                UtmX = _original.UtmX,
                UtmY = _original.UtmY,
                AlturaTotalPoste = _alturaTotalPosteAtual,
                CargaPoste = ParseVal(txtCarga.Text),
                ComprimentoIsolador = _comprimentoIsoladorAtual,
                CircuitoDuplo = _circuitoDuploAtual
            };
            // Closes a dialog shown with ShowDialog. Callers should read EstruturaEditada only
            // when the result is true.
            DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // EstruturaEditada stays unset.
            DialogResult = false;
        }

        /// <summary>
        /// Commas become dots before an invariant parse, so "1,5" gives 1.5. However, "1.234,5"
        /// becomes "1.234.5", fails to parse and gives 0.
        /// </summary>
        private static double ParseVal(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0.0;
            return double.TryParse(s.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0.0;
        }
    }
}
