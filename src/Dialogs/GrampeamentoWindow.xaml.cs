/*
 * Lets the user mark each span's support as suspension or anchoring, enter five temperatures, and
 * export a table to an .xlsx file. The constructor builds one row view model per TramoLocado. It
 * then overlays values cached in two text files in the project folder: one temperature per line,
 * and "name=type" lines for support types. Generating validates the temperatures, commits pending
 * grid edits, saves the support types and asks for a target file. It then passes the spans, a
 * name-to-suspension map and the temperatures to GrampeamentoService. Without a project path,
 * neither cache file is read or written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JalsaFen
{
    // ── ViewModel para o DataGrid ─────────────────────────────────────────
    public class TramoGrampeamentoVM : INotifyPropertyChanged
    {
        public string NomeTramo  { get; set; } = "";
        public string NomeCriterio { get; set; } = "";
        public string NomeCabo   { get; set; } = "";

        private string _tipo = "Suspensão";
        /// <summary>
        /// Tipo raises PropertyChanged so the grid refreshes when CarregarAS overwrites a row after
        /// the collection is already bound; the other properties are set once when the row is
        /// created.
        /// </summary>
        public string Tipo
        {
            get => _tipo;
            set { _tipo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tipo))); }
        }

        /// <summary>
        /// The comparison is exact, so any cached type text other than "Suspensão" is treated as
        /// not suspension when the map for GrampeamentoService is built.
        /// </summary>
        public bool EhSuspensao => Tipo == "Suspensão";

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    public partial class GrampeamentoWindow : Window
    {
        /// <summary>
        /// BuildVM assigns this array as the options of every DataGridComboBoxColumn in the grid.
        /// </summary>
        public static readonly string[] TiposAS = { "Suspensão", "Ancoragem" };

        private readonly List<TramoLocado> _tramos;
        private readonly string _caminhoProjeto;
        private readonly string _nomeProjeto;

        /// <summary>
        /// Empty when no project folder is known; every caller tests for the empty string and skips
        /// file access.
        /// </summary>
        private string CaminhoArquivoTemps =>
            !string.IsNullOrEmpty(_caminhoProjeto)
                ? Path.Combine(_caminhoProjeto, "temperaturas_grampeamento.cfg")
                : "";

        private string CaminhoArquivoAS =>
            !string.IsNullOrEmpty(_caminhoProjeto)
                ? Path.Combine(_caminhoProjeto, "grampeamento_as.cfg")
                : "";

        /// <summary>
        /// Order matters. BuildVM must set ItemsSource before CarregarAS runs, because CarregarAS
        /// casts ItemsSource back to the collection to apply the cached types.
        /// </summary>
        public GrampeamentoWindow(List<TramoLocado> tramos, string caminhoProjeto, string nomeProjeto)
        {
            InitializeComponent();
            _tramos             = tramos;
            _caminhoProjeto     = caminhoProjeto;
            _nomeProjeto        = nomeProjeto;

            dgTramos.ItemsSource = BuildVM();
            CarregarTemperaturas();
            CarregarAS();
        }

        /// <summary>
        /// Produces one row per span in _tramos order. The cable name is looked up only when the
        /// span has a criterion name and a project path exist; otherwise it stays empty.
        /// </summary>
        private ObservableCollection<TramoGrampeamentoVM> BuildVM()
        {
            // Garante que CaboCatalogo está carregado antes de montar a lista
            CaboCatalogo.Carregar();

            var lista = new ObservableCollection<TramoGrampeamentoVM>();
            foreach (var t in _tramos)
            {
                string nomeCriterio = t.Criterio ?? "";
                string nomeCabo     = "";

                // t.Criterio guarda apenas o NOME do critério (string).
                if (!string.IsNullOrEmpty(nomeCriterio) && !string.IsNullOrEmpty(_caminhoProjeto))
                {
                    var crit = CriterioService.Carregar(_caminhoProjeto, nomeCriterio);
                    if (crit != null)
                        nomeCabo = crit.CaboSelecionado ?? "";
                }

                // Every row starts as "Suspensão"; CarregarAS then overwrites the rows that have a
                // cached entry.
                lista.Add(new TramoGrampeamentoVM
                {
                    NomeTramo   = t.NomeTramo,
                    NomeCriterio = nomeCriterio,
                    NomeCabo    = nomeCabo,
                    Tipo        = "Suspensão"  // padrão; CarregarAS sobrescreve
                });
            }

            // Popula colunas ComboBox com os tipos de apoio
            foreach (DataGridColumn col in dgTramos.Columns)
                if (col is DataGridComboBoxColumn cbCol)
                    cbCol.ItemsSource = TiposAS;

            return lista;
        }

        // ── Cache de temperaturas ─────────────────────────────────────────

        private void CarregarTemperaturas()
        {
            string caminho = CaminhoArquivoTemps;
            // A missing project path or file leaves the text boxes with whatever values they
            // already have.
            if (string.IsNullOrEmpty(caminho) || !File.Exists(caminho)) return;

            try
            {
                var linhas = File.ReadAllLines(caminho);
                TextBox[] tbs = { T1, T2, T3, T4, T5 };
                // Only the first five lines are used, and a blank line keeps that box's current
                // text. For example, a file with lines "20", "", "35" fills T1 and T3 only.
                for (int i = 0; i < Math.Min(linhas.Length, 5); i++)
                {
                    if (!string.IsNullOrWhiteSpace(linhas[i]))
                        tbs[i].Text = linhas[i].Trim();
                }
            }
            catch { /* falha silenciosa */ }
        }

        // ── Cache de AS (tipo de apoio por tramo) ─────────────────────────

        private void CarregarAS()
        {
            string caminho = CaminhoArquivoAS;
            if (string.IsNullOrEmpty(caminho) || !File.Exists(caminho)) return;

            try
            {
                var vm    = (ObservableCollection<TramoGrampeamentoVM>)dgTramos.ItemsSource;
                foreach (var linha in File.ReadAllLines(caminho))
                {
                    // Splits at the first '=', so "T1=Ancoragem" gives name "T1" and type
                    // "Ancoragem". Only the type is trimmed. Lines without '=' or with names not
                    // in the grid are skipped, and if a name repeats, the later line wins.
                    int idx = linha.IndexOf('=');
                    if (idx < 0) continue;
                    string nome = linha[..idx];
                    string tipo = linha[(idx + 1)..].Trim();
                    var item = vm.FirstOrDefault(v => v.NomeTramo == nome);
                    if (item != null) item.Tipo = tipo;
                }
            }
            catch { /* falha silenciosa */ }
        }

        /// <summary>
        /// Replaces the file with one "name=type" line per row in grid order. Errors are swallowed,
        /// so generation goes on even if the cache could not be written.
        /// </summary>
        private void SalvarAS()
        {
            string caminho = CaminhoArquivoAS;
            if (string.IsNullOrEmpty(caminho)) return;
            try
            {
                var vm    = (ObservableCollection<TramoGrampeamentoVM>)dgTramos.ItemsSource;
                var linhas = vm.Select(v => $"{v.NomeTramo}={v.Tipo}");
                File.WriteAllLines(caminho, linhas);
            }
            catch { /* falha silenciosa */ }
        }

        // ── Salvar temperaturas ───────────────────────────────────────────

        private void BtnSalvarTemps_Click(object sender, RoutedEventArgs e)
        {
            string caminho = CaminhoArquivoTemps;
            // Unlike the silent cache methods, saving temperatures reports a missing project and
            // any write error to the user.
            if (string.IsNullOrEmpty(caminho))
            {
                MessageBox.Show("Nenhum projeto aberto.", "Salvar Temperaturas",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                TextBox[] tbs = { T1, T2, T3, T4, T5 };
                // All five boxes are written, blank ones included, so line i of the file maps back
                // to box T(i+1) on the next load.
                File.WriteAllLines(caminho, tbs.Select(tb => tb.Text.Trim()));
                MessageBox.Show("Temperaturas salvas.", "Salvar Temperaturas",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar:\n" + ex.Message, "Salvar Temperaturas",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── Gerar ─────────────────────────────────────────────────────────

        private void BtnGerar_Click(object sender, RoutedEventArgs e)
        {
            // Temperatures are checked first, so bad input is reported before the support cache is
            // written or the save dialog appears.
            double[] temps;
            try { temps = LerTemperaturas(); }
            catch (Exception ex)
            {
                MessageBox.Show("Temperatura inválida:\n" + ex.Message, "Grampeamento",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_tramos.Count == 0)
            {
                MessageBox.Show("Nenhum tramo carregado.", "Grampeamento",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Confirma edições pendentes no DataGrid
            dgTramos.CommitEdit();
            // Together with the cell commit above, this pushes a combo value still being edited
            // into its view model before SalvarAS and the suspension map read it.
            dgTramos.CommitEdit(DataGridEditingUnit.Row, true);

            // Persiste AS antes de gerar
            SalvarAS();

            // Lê tipo de apoio de cada tramo
            var asPorNome = ((ObservableCollection<TramoGrampeamentoVM>)dgTramos.ItemsSource)
                .ToDictionary(v => v.NomeTramo, v => v.EhSuspensao);

            // The suggested name is the project name plus "_grampeamento", for example
            // "LT01_grampeamento.xlsx"; a null project name becomes "Projeto".
            var dlg = new SaveFileDialog
            {
                Title      = "Salvar Tabela de Grampeamento",
                Filter     = "Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
                FileName   = (_nomeProjeto ?? "Projeto") + "_grampeamento",
                InitialDirectory = _caminhoProjeto ?? ""
            };
            // Cancelling here stops generation, but the support types have already been saved.
            if (dlg.ShowDialog() != true) return;

            try
            {
                var linhas = GrampeamentoService.Calcular(_tramos, asPorNome, temps, _caminhoProjeto);

                // An empty result is shown as a warning and Gerar is not called, so no spreadsheet
                // is written.
                if (linhas.Count == 0)
                {
                    MessageBox.Show(
                        "Nenhum vão calculado.\nVerifique se os tramos têm critério e cabo configurados.",
                        "Grampeamento", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                GrampeamentoService.Gerar(dlg.FileName, linhas, temps, _nomeProjeto ?? "");
                MessageBox.Show("Tabela gerada:\n" + dlg.FileName, "Grampeamento",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Exceptions from either the calculation or the writing end up here and are shown
                // in a dialog rather than propagating.
                MessageBox.Show("Erro ao gerar:\n" + ex.Message, "Grampeamento — Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads T1–T5 into a five-element array in box order, accepting a comma as the decimal
        /// separator: " 12,5 " becomes "12.5" and parses as 12.5. The first box that fails throws a
        /// FormatException naming it, which BtnGerar_Click shows as a warning.
        /// </summary>
        private double[] LerTemperaturas()
        {
            TextBox[] tbs = { T1, T2, T3, T4, T5 };
            var temps = new double[5];
            for (int i = 0; i < 5; i++)
            {
                string txt = tbs[i].Text.Trim().Replace(',', '.');
                if (!double.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out temps[i]))
                    throw new FormatException($"T{i + 1} = \"{tbs[i].Text}\" não é válido.");
            }
            return temps;
        }
    }
}
