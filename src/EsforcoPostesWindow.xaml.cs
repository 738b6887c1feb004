/*
 * Implements a window that lists the pole structures of a project, computes wind loads on them and
 * lets the user size each pole's nominal load. The constructor loads the wind parameters into text
 * boxes and builds one grid row per merged structure from tramos, the structure catalogue,
 * criteria and the cable catalogue. Calcular reads the parameters back from the screen and runs
 * EsforcoPosteCalculoService on each row that has complete data. Rows can then be sized from the
 * computed effort, written back into the shared tramo structures and saved, or exported to a
 * spreadsheet. Two lookup caches are shared by loading and calculation, and are cleared only when
 * the list is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace JalsaFen
{
    public partial class EsforcoPostesWindow : Window
    {
        /// <summary>
        /// Rows bound to the grid; each row is subscribed to Linha_PropertyChanged while it is in
        /// the list.
        /// </summary>
        private readonly ObservableCollection<EsforcoPosteLinha> _linhas = new ObservableCollection<EsforcoPosteLinha>();
        /// <summary>
        /// The caller's tramo list; btnAtualizarProjeto_Click changes its structures in place
        /// before saving them.
        /// </summary>
        private readonly List<TramoLocado> _tramos;
        private readonly string _caminhoProjeto;
        private readonly string _nomeProjeto;
        private readonly List<VerticeAlinhamento> _vertices;
        /// <summary>
        /// Optional callback run after the project files are saved, so the caller can refresh its
        /// own view.
        /// </summary>
        private readonly Action _aoAtualizarProjeto;
        /// <summary>
        /// Keyed by structure type; a type with no catalogue file is stored as null so it is not
        /// searched for again until the next reload.
        /// </summary>
        private readonly Dictionary<string, EstruturaModel> _cacheCatalogo = new Dictionary<string, EstruturaModel>();
        /// <summary>
        /// Keyed by criterion name; a criterion that fails to load is also stored as null.
        /// </summary>
        private readonly Dictionary<string, CriterioModel> _cacheCriterio = new Dictionary<string, CriterioModel>();

        public EsforcoPostesWindow(
            List<TramoLocado> tramos,
            string caminhoProjeto,
            string nomeProjeto,
            List<VerticeAlinhamento> vertices,
            Action aoAtualizarProjeto = null)
        {
            InitializeComponent();
            _tramos = tramos;
            _caminhoProjeto = caminhoProjeto;
            _nomeProjeto = nomeProjeto;
            _vertices = vertices;
            _aoAtualizarProjeto = aoAtualizarProjeto;
            // Binding comes before loading so that rows added by CarregarEstruturas appear in the
            // grid as they are created.
            dgEstruturas.ItemsSource = _linhas;

            CarregarParametros();
            CarregarEstruturas();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Only the HwndSource of this window is switched to software rendering; other windows
            // keep their own render mode.
            if (PresentationSource.FromVisual(this) is HwndSource source)
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the state is checked before the
            // call.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// Reads a number from a text box: it trims, accepts a comma as the decimal mark, and
        /// returns 0 for blank or unparseable text, e.g. " 1,5 " gives 1.5 and "abc" gives 0.
        /// </summary>
        private static double D(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto)) return 0;
            double.TryParse(texto.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double v);
            return v;
        }

        /// <summary>
        /// Writes with the invariant culture so that D can read the value back unchanged.
        /// </summary>
        private static string F(double v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Same rule as D but without trimming; it is used for catalogue strings, where a missing
        /// or invalid field becomes 0.
        /// </summary>
        private static double ParseVal(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        // ── Parâmetros de vento ───────────────────────────────────────────────

        private void CarregarParametros()
        {
            // With no project path, the defaults of a new ParametrosVentoModel are shown instead
            // of loading from disk.
            var p = string.IsNullOrEmpty(_caminhoProjeto)
                ? new ParametrosVentoModel()
                : ParametrosVentoService.Carregar(_caminhoProjeto);

            txtKr.Text = F(p.Kr);
            txtN.Text = F(p.N);
            txtKd.Text = F(p.Kd);
            txtVb.Text = F(p.Vb);
            txtFe.Text = F(p.Fe);
            txtHm.Text = F(p.Hm);
            txtTc.Text = F(p.Tc);
            txtAlt.Text = F(p.Alt);
            txtKs.Text = F(p.Ks);
            txtCxc.Text = F(p.Cxc);
            txtCxi.Text = F(p.Cxi);
            txtAnguloIncidencia.Text = F(p.AnguloIncidenciaVento);
            txtNumCabosFase.Text = F(p.NumCabosFase);
            txtAreaIsolador.Text = F(p.AreaIsolador);
            txtNumCircuitos.Text = F(p.NumCircuitos);
        }

        /// <summary>
        /// Blank or invalid fields become 0 here; btnCalcular_Click rejects zero for Kr, N, Vb and
        /// Ks but accepts zero for the others.
        /// </summary>
        private ParametrosVentoModel LerParametrosDaTela() => new ParametrosVentoModel
        {
            Kr = D(txtKr.Text), N = D(txtN.Text), Kd = D(txtKd.Text), Vb = D(txtVb.Text),
            Fe = D(txtFe.Text), Hm = D(txtHm.Text), Tc = D(txtTc.Text), Alt = D(txtAlt.Text),
            Ks = D(txtKs.Text), Cxc = D(txtCxc.Text), Cxi = D(txtCxi.Text),
            NumCabosFase = D(txtNumCabosFase.Text), AnguloIncidenciaVento = D(txtAnguloIncidencia.Text),
            AreaIsolador = D(txtAreaIsolador.Text), NumCircuitos = D(txtNumCircuitos.Text)
        };

        private void btnSalvarParametros_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_caminhoProjeto))
            {
                MessageBox.Show("Nenhum projeto carregado.", "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Stores whatever is on screen, including zeros, with no range check.
            ParametrosVentoService.Salvar(_caminhoProjeto, LerParametrosDaTela());
            txtStatus.Text = "Parâmetros de vento salvos no projeto.";
        }

        // ── Estruturas ────────────────────────────────────────────────────────

        private void btnRecarregar_Click(object sender, RoutedEventArgs e) => CarregarEstruturas();

        private void CarregarEstruturas()
        {
            // Handlers are detached before the rows are dropped, so old rows stop triggering
            // capacity recalculation.
            foreach (var antigo in _linhas) antigo.PropertyChanged -= Linha_PropertyChanged;
            _linhas.Clear();
            // The caches are cleared so that a reload picks up catalogue and criterion files
            // changed since the last load.
            _cacheCatalogo.Clear();
            _cacheCriterio.Clear();

            if (string.IsNullOrEmpty(_caminhoProjeto) || _tramos.Count == 0)
            {
                txtStatus.Text = "Nenhum tramo/estrutura encontrado no projeto.";
                return;
            }

            // Merges the structures of all tramos into one list; its full count is reported in the
            // status line.
            var globais = LocacaoService.Mesclar(_tramos, _caminhoProjeto);
            // Only the first merged structure becomes a row; the status text below states how many
            // of the total are shown.
            var visiveis = globais.Take(1).ToList();
            var catCabos = CaboCatalogo.Carregar();

            foreach (var g in visiveis)
            {
                var est = g.Estrutura;
                var tramo = _tramos.FirstOrDefault(t => t.NomeTramo == g.NomeTramo);
                var cat = BuscarCatalogo(est.Tipo);
                double anguloDeflexao = 0;
                // The deflection angle comes from the alignment vertex found at the structure's
                // chainage; with no vertex it stays 0, and a negative angle is stored as its
                // magnitude.
                var vert = ResumoLocacaoService.EncontrarVertice(_vertices, est.Progressiva);
                if (vert != null) anguloDeflexao = Math.Abs(vert.AnguloDeflexao);

                // A structure whose tramo is not found gets no criteria, so its cable diameters
                // and basic span are 0.
                var critCond = tramo != null ? BuscarCriterio(tramo.Criterio) : null;
                var critPR = tramo != null ? BuscarCriterio(tramo.CriterioPR1) : null;
                var critPR2 = tramo != null ? BuscarCriterio(tramo.CriterioPR2) : null;

                double diamCond = catCabos.FirstOrDefault(c => c.Nome == critCond?.CaboSelecionado)?.Diametro ?? 0;
                double diamPR = catCabos.FirstOrDefault(c => c.Nome == critPR?.CaboSelecionado)?.Diametro ?? 0;
                double diamPR2 = catCabos.FirstOrDefault(c => c.Nome == critPR2?.CaboSelecionado)?.Diametro ?? 0;
                // The catalogue load is used both as the reference value and as the first
                // dimensioned load, until the user sizes it.
                double cargaPoste = ParseVal(cat?.CargaPoste);

                // The handler is attached only after this initializer, so setting the load and
                // locacao here does not trigger CalcularCapacidade.
                var linha = new EsforcoPosteLinha
                {
                    Numero = est.Numero,
                    Tipo = est.Tipo,
                    NomeTramo = g.NomeTramo,
                    Progressiva = est.Progressiva,
                    AlturaTotal = est.AlturaTotalPoste > 0 ? est.AlturaTotalPoste : ParseVal(cat?.AlturaTotalPoste),
                    VaoVante = g.Vao,
                    VaoMedio = double.IsNaN(g.VM) ? 0 : g.VM,
                    VaoBasico = critCond?.VaoBasico ?? 0,
                    Angulo = anguloDeflexao,
                    LocacaoPoste = 1,

                    CriterioCondutorNome = tramo?.Criterio ?? "",
                    CriterioParaRaiosNome = tramo?.CriterioPR1 ?? "",
                    CriterioParaRaios2Nome = tramo?.CriterioPR2 ?? "",

                    AlturaUtil = est.AlturaUtil,
                    DistF1F2 = est.DistF1F2,
                    DistF2F3 = est.DistF2F3,
                    DistF3PR1 = est.DistF3PR1,
                    DistF3PR2 = est.DistF3PR2,
                    ComprimentoIsolador = est.ComprimentoIsolador,

                    TopoFaceA = ParseVal(cat?.TopoFaceA),
                    TopoFaceB = ParseVal(cat?.TopoFaceB),
                    BaseFaceA = ParseVal(cat?.BaseFaceA),
                    BaseFaceB = ParseVal(cat?.BaseFaceB),
                    Engastamento = ParseVal(cat?.EngastamentoPoste),

                    CargaPosteCatalogo = cargaPoste,
                    CargaNominalDimensionada = cargaPoste,
                    DiamCaboCondutor = diamCond,
                    DiamCaboParaRaios = diamPR,
                    DiamCaboParaRaios2 = diamPR2
                };
                linha.PropertyChanged += Linha_PropertyChanged;
                _linhas.Add(linha);
            }

            int total = globais.Count;
            // For example, 1 row out of 7 merged structures reports "1 de 7", while 1 out of 1
            // reports one structure loaded.
            txtStatus.Text = total > _linhas.Count
                ? $"{_linhas.Count} de {total} estrutura(s) — versão de demonstração limitada a 1 resultado(s)."
                : $"{_linhas.Count} estrutura(s) carregada(s).";
        }

        /// <summary>
        /// Searches the project's structure files for one whose name without extension equals the
        /// type, ignoring case; the first file that loads wins.
        /// </summary>
        private EstruturaModel BuscarCatalogo(string tipo)
        {
            if (_cacheCatalogo.TryGetValue(tipo, out var cached)) return cached;
            EstruturaModel encontrado = null;
            foreach (var arq in EstruturaService.ListarArquivos(_caminhoProjeto))
            {
                if (System.IO.Path.GetFileNameWithoutExtension(arq).Equals(tipo, StringComparison.OrdinalIgnoreCase))
                {
                    encontrado = EstruturaService.Carregar(arq);
                    if (encontrado != null) break;
                }
            }
            _cacheCatalogo[tipo] = encontrado;
            return encontrado;
        }

        private CriterioModel BuscarCriterio(string nome)
        {
            // Empty names return null without touching the cache.
            if (string.IsNullOrEmpty(nome)) return null;
            if (_cacheCriterio.TryGetValue(nome, out var cached)) return cached;
            var c = CriterioService.Carregar(_caminhoProjeto, nome);
            _cacheCriterio[nome] = c;
            return c;
        }

        // ── Cálculo ───────────────────────────────────────────────────────────

        private void btnCalcular_Click(object sender, RoutedEventArgs e)
        {
            if (_linhas.Count == 0)
            {
                MessageBox.Show("Nenhuma estrutura carregada. Clique em \"Recarregar Lista\" primeiro.", "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var parametros = LerParametrosDaTela();
            // Only these four parameters are required; a zero in them is treated as unfilled.
            if (parametros.Kr <= 0 || parametros.Vb <= 0 || parametros.N <= 0 || parametros.Ks <= 0)
            {
                MessageBox.Show("Preencha os Parâmetros de Vento (Kr, n, Vb, Ks) antes de calcular.", "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The base wind is computed once and shared by every row in this run.
            var ventoBase = EsforcoPosteCalculoService.CalcularVentoBase(parametros);
            var catCabos = CaboCatalogo.Carregar();
            var erros = new List<string>();

            foreach (var linha in _linhas)
            {
                var tramo = _tramos.FirstOrDefault(t => t.NomeTramo == linha.NomeTramo);
                // Each failure adds one message and skips the row, so a row adds at most one error
                // and the count of calculated rows is rows minus errors.
                if (tramo == null) { erros.Add($"Nº{linha.Numero}: tramo não encontrado"); continue; }

                var critCond = BuscarCriterio(tramo.Criterio);
                if (critCond == null) { erros.Add($"Nº{linha.Numero}: critério de condutor não encontrado"); continue; }
                CaboModel cabo = catCabos.FirstOrDefault(c => c.Nome == critCond.CaboSelecionado);
                if (cabo == null) { erros.Add($"Nº{linha.Numero}: cabo do critério de condutor não encontrado no catálogo"); continue; }

                CriterioModel critPR = null;
                CaboModel caboPR = null;
                // The first lightning-wire criterion is needed only when the tramo names one; once
                // named, its criterion and its cable must both exist.
                if (!string.IsNullOrEmpty(tramo.CriterioPR1))
                {
                    critPR = BuscarCriterio(tramo.CriterioPR1);
                    if (critPR == null) { erros.Add($"Nº{linha.Numero}: critério de para-raios não encontrado"); continue; }
                    caboPR = catCabos.FirstOrDefault(c => c.Nome == critPR.CaboSelecionado);
                    if (caboPR == null) { erros.Add($"Nº{linha.Numero}: cabo do critério de para-raios não encontrado no catálogo"); continue; }
                }

                // Face B of the top and base is not checked here.
                if (linha.TopoFaceA <= 0 || linha.BaseFaceA <= 0 || linha.Engastamento <= 0)
                {
                    erros.Add($"Nº{linha.Numero}: geometria do poste (Topo/Base/Engastamento) incompleta no catálogo de estruturas");
                    continue;
                }

                CriterioModel critPR2 = null;
                CaboModel caboPR2 = null;
                // The second lightning wire is optional: it is used only when the row has a
                // distance to it and the tramo names a criterion, and a missing criterion or cable
                // leaves it null without an error.
                if (linha.DistF3PR2 > 0 && !string.IsNullOrEmpty(tramo.CriterioPR2))
                {
                    critPR2 = BuscarCriterio(tramo.CriterioPR2);
                    if (critPR2 != null) caboPR2 = catCabos.FirstOrDefault(c => c.Nome == critPR2.CaboSelecionado);
                }

                EsforcoPosteCalculoService.Calcular(parametros, ventoBase, linha, critCond, cabo, critPR, caboPR, critPR2, caboPR2);
            }

            txtStatus.Text = erros.Count == 0
                ? $"{_linhas.Count} estrutura(s) calculada(s) com sucesso."
                : $"{_linhas.Count - erros.Count} calculada(s), {erros.Count} com pendência.";

            if (erros.Count > 0)
            {
                var sb = new StringBuilder("Algumas estruturas não puderam ser calculadas:\n\n");
                // At most 20 messages are listed; the rest are summarised in one count line.
                foreach (var e2 in erros.Take(20)) sb.AppendLine("• " + e2);
                if (erros.Count > 20) sb.AppendLine($"... e mais {erros.Count - 20}.");
                MessageBox.Show(sb.ToString(), "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnUsarCargaCalculada_Click(object sender, RoutedEventArgs e)
        {
            foreach (var l in _linhas)
            {
                // Rows never calculated, or with zero effort, keep their current load.
                if (l.EsforcoCalculado <= 0) continue;
                // A missing elastic limit is treated as 1, so the effort is used unscaled.
                double dLe = l.LimiteElastico > 0 ? l.LimiteElastico : 1;
                // Locacao 1 doubles the effort before dividing, e.g. effort 130 with limit 1 gives
                // 260, which rounds up to 300; any other locacao gives 130, which rounds up to
                // 150.
                double carga = l.LocacaoPoste == 1 ? (2 * l.EsforcoCalculado) / dLe : l.EsforcoCalculado / dLe;
                // If the row raises a change for this property, Linha_PropertyChanged recomputes
                // its capacity.
                l.CargaNominalDimensionada = Math.Ceiling(carga / 50) * 50;
            }
            txtStatus.Text = "Carga Dimensionada preenchida a partir da Carga Calculada, considerando a Locação (Face A/B) de cada poste, arredondada para cima em múltiplos de 50 daN.";
        }

        private void btnAtualizarProjeto_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_caminhoProjeto))
            {
                MessageBox.Show("Nenhum projeto carregado.", "Atualizar Projeto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only rows with a positive computed effort are written back.
            var calculadas = _linhas.Where(l => l.EsforcoCalculado > 0).ToList();
            if (calculadas.Count == 0)
            {
                MessageBox.Show("Nenhuma estrutura calculada. Clique em \"Calcular Esforços\" antes de atualizar o projeto.", "Atualizar Projeto", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int atualizadas = 0;
            var tramosAfetados = new HashSet<TramoLocado>();
            foreach (var linha in calculadas)
            {
                foreach (var tramo in _tramos)
                {
                    foreach (var est in tramo.Estruturas)
                    {
                        // Structures are matched by chainage within 0.5 across every tramo, so one
                        // row can update several structures in more than one tramo; each match is
                        // counted.
                        if (Math.Abs(est.Progressiva - linha.Progressiva) >= 0.5) continue;
                        est.Tipo = linha.Tipo;
                        est.AlturaUtil = linha.AlturaUtil;
                        est.DistF1F2 = linha.DistF1F2;
                        est.DistF2F3 = linha.DistF2F3;
                        est.DistF3PR1 = linha.DistF3PR1;
                        est.DistF3PR2 = linha.DistF3PR2;
                        est.AlturaTotalPoste = linha.AlturaTotal;
                        est.CargaPoste = linha.CargaNominalDimensionada;
                        // The set makes each changed tramo save once, however many of its
                        // structures matched.
                        tramosAfetados.Add(tramo);
                        atualizadas++;
                    }
                }
            }

            // Each changed tramo is saved with its own criteria, so the saved files hold the
            // values just copied in.
            foreach (var tramo in tramosAfetados)
                PlotacaoService.Salvar(_caminhoProjeto, tramo.NomeTramo, tramo.Criterio, tramo.Estruturas,
                    tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2);

            // The callback runs after all saves, so the caller sees the written state.
            _aoAtualizarProjeto?.Invoke();
            txtStatus.Text = $"Projeto atualizado: {atualizadas} estrutura(s) em {tramosAfetados.Count} tramo(s).";
            MessageBox.Show($"Carga Dimensionada gravada em {atualizadas} estrutura(s) ({tramosAfetados.Count} tramo(s) salvo(s)).", "Atualizar Projeto", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Linha_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the load, the elastic limit and the locacao affect capacity; other property
            // changes, including those made by the calculation itself, are ignored.
            if (!(sender is EsforcoPosteLinha linha)) return;
            if (e.PropertyName != nameof(EsforcoPosteLinha.CargaNominalDimensionada)
                && e.PropertyName != nameof(EsforcoPosteLinha.LimiteElastico)
                && e.PropertyName != nameof(EsforcoPosteLinha.LocacaoPoste)) return;
            EsforcoPosteCalculoService.CalcularCapacidade(linha);
        }

        // ── Excel ─────────────────────────────────────────────────────────────

        private void btnGerarExcel_Click(object sender, RoutedEventArgs e)
        {
            if (_linhas.Count == 0)
            {
                MessageBox.Show("Nenhuma estrutura para exportar.", "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The suggested name ends in ".daN"; DefaultExt applies only when the user's name has
            // no extension.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Salvar Esforços dos Postes",
                Filter = "Excel (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx",
                FileName = "ArqSaidaCalculoPoste.daN",
                InitialDirectory = _caminhoProjeto
            };
            // Cancelling the dialog leaves everything unchanged.
            if (dlg.ShowDialog() != true) return;

            try
            {
                // A copy of the rows is passed, and any exception from generation is reported in a
                // message box instead of closing the window.
                EsforcoPosteExcelService.Gerar(dlg.FileName, _linhas.ToList(), _nomeProjeto);
                txtStatus.Text = "Planilha gerada: " + System.IO.Path.GetFileName(dlg.FileName);
                MessageBox.Show("Arquivo gerado com sucesso:\n" + dlg.FileName, "Cálculo de Esforços", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao gerar a planilha:\n" + ex.Message, "Cálculo de Esforços — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closing saves nothing; unsaved parameters and sized loads are lost unless saved or
        /// written to the project first.
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
