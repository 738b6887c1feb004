/*
 * Backs a WPF panel that loads an XYZ point file, triangulates it into a TIN, interpolates
 * elevations for typed X,Y pairs, and saves drawing settings for two structure types to config
 * files. Loaded points go into pontos and the triangles built from them into triangulos. The
 * interpolation handler reads only triangulos, so a point file must be loaded first. The ComboBox
 * handlers cache the chosen text in the *Sel properties. The save handler copies non-empty values
 * into GlobaisSecoes, then writes ConfigAUTOP.cfg and ConfigCROSSR.cfg from the text boxes and
 * those cached selections.
 */
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Points from the last successfully loaded file; null until CarregarJ01_Click completes a
        /// load, and replaced on each new load.
        /// </summary>
        private List<TerrenoPonto>? pontos;
        /// <summary>
        /// Triangles built from pontos by GerarTriangulacao; InterpolarZJ01_Click refuses to run
        /// while this is null or empty.
        /// </summary>
        private List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)>? triangulos;
        /// <summary>
        /// Work matrices are sized in the constructor with LinhaMatrizMax + 1 rows, so the row
        /// index LinhaMatrizMax itself is valid; with 5000 that gives 5001 rows, indices 0 to 5000.
        /// </summary>
        private double[,] MatrizdeDados;
        private double[,] MatrizdeDadosDXF;
        /// <summary>
        /// The drawing matrix gets 101 columns, while the other three matrices get 51.
        /// </summary>
        private double[,] MatrizDesenhoDXF;
        private string[,] MatrizTextos;
        private bool debugMode;

        /// <summary>
        /// Reached from XAML through DataContext; filled once in the constructor from
        /// SecoesLocacaoService.Carregar.
        /// </summary>
        public ObservableCollection<Estruturas> ListaEstruturas { get; set; }

        /// <summary>
        /// Row cap shared by all four matrices; it is read only in the constructor, so changing it
        /// afterwards does not resize them.
        /// </summary>
        private int LinhaMatrizMax = 5000;
        public SecoesControl()
        {
            // Runs first so the named controls declared in the XAML exist before the rest of the
            // constructor.
            InitializeComponent();
            int MatrizdeDadosColunasMax = 50;
            // The + 1 makes column index 50 valid; every cell starts at 0.0, and every
            // MatrizTextos cell starts as null.
            MatrizdeDados = new double[LinhaMatrizMax + 1, MatrizdeDadosColunasMax + 1];
            MatrizdeDadosDXF = new double[LinhaMatrizMax + 1, MatrizdeDadosColunasMax + 1];
            MatrizTextos = new string[LinhaMatrizMax + 1, MatrizdeDadosColunasMax + 1];
            int MatrizDesenhoDXFColunasMax = 100;
            MatrizDesenhoDXF = new double[LinhaMatrizMax + 1, MatrizDesenhoDXFColunasMax + 1];

            ListaEstruturas = new ObservableCollection<Estruturas>();
            // Pointing DataContext at the control itself lets bindings reach ListaEstruturas and
            // the *Sel properties by name.
            this.DataContext = this;

            // Carrega as configurações do CONFIG.CFG
            CarregarCONFIG_CFG();

            // Items are added into the existing collection rather than assigning a new one, so the
            // instance seen by bindings stays the same.
            foreach (var item in SecoesLocacaoService.Carregar())
            {
                ListaEstruturas.Add(item);
            }

            LerConfiguracoes();
        }

        private void Abrir_Click(object sender, RoutedEventArgs e)
        {
            // Opens a separate non-modal window; Show returns immediately and this control keeps
            // working.
            CriarGabarito novaJan = new CriarGabarito();
            novaJan.Show();
        }

        private void Novo_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as Abrir_Click, for the SecaoTIN window.
            SecaoTIN novaJan = new SecaoTIN();
            novaJan.Show();
        }

        private void hl_Click(object sender, RoutedEventArgs e)
        {
            // Only shows a message box; no navigation takes place.
            MessageBox.Show("Abrir Site");
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            // Exit code 0 ends the whole application, not just this control.
            Application.Current.Shutdown(0);
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Fulano de Tal - TORRAREL Sistemas");
        }

        private void CarregarJ01_Click(object sender, RoutedEventArgs e)
        {
            // Only .txt files are offered; the line format is whatever
            // Triangulador.CarregarArquivoXYZ parses.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Arquivos de Pontos (*.txt)|*.txt"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // If DemoLimiteException is thrown, the assignment never completes, so pontos
                    // and triangulos keep their previous values. Other exception types are not
                    // caught here.
                    pontos = Triangulador.CarregarArquivoXYZ(dialog.FileName);
                }
                catch (DemoLimiteException ex)
                {
                    MessageBox.Show(ex.Message, "Versão de Demonstração", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Reached only after a successful load; the list box is cleared so it shows just
                // the new file's points, each to three decimals.
                MessageBox.Show($"Pontos carregados: {pontos.Count}");
                ListaPontosJ01.Items.Clear();
                foreach (var ponto in pontos)
                {
                    ListaPontosJ01.Items.Add($"{ponto.X:F3}, {ponto.Y:F3}, {ponto.Z:F3}");
                }
                // Chama a triangulação automaticamente
                GerarTriangulacao(sender, e);
            }
        }

        private void GerarTriangulacao(object sender, RoutedEventArgs e)
        {
            // Fewer than three points cannot form a triangle, so in that case triangulos keeps
            // whatever it held before.
            if (pontos == null || pontos.Count < 3)
            {
                MessageBox.Show("Carregue pelo menos 3 pontos.");
                return;
            }

            // Replaces any earlier triangle list; because it runs right after every load,
            // triangulos follows the newest pontos.
            triangulos = Triangulador.GerarTriangulos(pontos);
        }

        // Interpolação Z

        private void InterpolarZJ01_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Interpolation needs the triangle list, not the raw points, so an empty list is
            // treated the same as none.
            if (triangulos == null || triangulos.Count == 0)
            {
                MessageBox.Show("Gere a triangulação primeiro.");
                return;
            }

            // Splitting on both CR and LF with RemoveEmptyEntries handles either line ending and
            // drops blank lines. Line numbers in the messages therefore count only non-blank
            // lines.
            string[] linhas = CoordInputJ01.Text.Split(
                new[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);

            // ⚡ USA NO MÁXIMO 10 LINHAS
            int totalLinhas = Math.Min(linhas.Length, 10);

            // Output is rebuilt on each click, one line per processed input line, so output line i
            // lines up with input line i.
            SaidaTextJ01.Text = "";

            for (int i = 0; i < totalLinhas; i++)
            {
                // Example: " 512.3,7801.25 " trims and splits into two parts parsed with the
                // invariant culture, so the decimal separator must be a dot. "512,3,7801,25" gives
                // four parts and is reported as invalid.
                string[] partes = linhas[i].Trim().Split(',');

                // 🔒 VALIDAÇÃO DE FORMATO (X,Y)
                if (partes.Length != 2 ||
                    !double.TryParse(partes[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) ||
                    !double.TryParse(partes[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
                {
                    SaidaTextJ01.Text += $"Linha {i + 1}: formato inválido\n";
                    continue;
                }

                // 🔎 INTERPOLAÇÃO TIN (usa triângulos gerados)
                double z = InterpoladorTIN.InterpolarZ(x, y, triangulos);

                // 🚫 PONTO FORA DA MALHA
                if (double.IsNaN(z))
                {
                    // NaN from the interpolator means the point lies outside every triangle; the
                    // message takes the place of an elevation on that output line.
                    SaidaTextJ01.Text += $"Linha {i + 1}: ponto fora da malha\n";
                    z = 0.0;
                }
                else
                {
                    SaidaTextJ01.Text += $"{z:F3}\n";
                }
            }
        }

        // ---------- Propriedades auxiliares para seleções ----------
        public string? PeEsqVanteSel { get; set; }
        /// <summary>
        /// Each *Sel property holds the text of the chosen ComboBoxItem and stays null until the
        /// user picks one.
        /// </summary>
        public string? PeDirVanteSel { get; set; }
        public string? PeDirReSel { get; set; }
        public string? PeEsqReSel { get; set; }
        public string? CorPe01Sel { get; set; }
        public string? CorPe02Sel { get; set; }
        public string? CorPe03Sel { get; set; }
        public string? CorPe04Sel { get; set; }

        // ---------- Eventos para armazenar a seleção (mais robusto) ----------
        private void PeEsqVante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only ComboBoxItem selections are recorded; a cleared selection or an item of another
            // type leaves the previous value in place.
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                PeEsqVanteSel = item.Content?.ToString();
        }
        private void PeDirVante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                PeDirVanteSel = item.Content?.ToString();
        }
        private void PeDirRe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                PeDirReSel = item.Content?.ToString();
        }
        private void PeEsqRe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                PeEsqReSel = item.Content?.ToString();
        }
        private void CorPe01_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                CorPe01Sel = item.Content?.ToString();
        }
        private void CorPe02_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                CorPe02Sel = item.Content?.ToString();
        }
        private void CorPe03_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                CorPe03Sel = item.Content?.ToString();
        }
        private void CorPe04_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
                CorPe04Sel = item.Content?.ToString();
        }

        // ---------- Seleção de arquivos DXF ----------
        private void BtnSelecionarModeloAuto_Click(object sender, RoutedEventArgs e)
        {
            // Only the file name is kept, without its folder, and that bare name is what the
            // config file stores.
            var open = new Microsoft.Win32.OpenFileDialog { Filter = "Arquivos (*.*)|*.*" };
            if (open.ShowDialog() == true)
                ArquivoModeloAuto.Text = Path.GetFileName(open.FileName);
        }
        private void BtnSelecionarModeloCross_Click(object sender, RoutedEventArgs e)
        {
            // Same as the auto model picker; the bare name feeds ConfigCROSSR.cfg.
            var open = new Microsoft.Win32.OpenFileDialog { Filter = "Arquivos (*.*)|*.*" };
            if (open.ShowDialog() == true)
                ArquivoModeloCross.Text = Path.GetFileName(open.FileName);
        }

        // ---------- Salvar configurações ----------
        private void SalvarConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A trailing backslash is added when missing so the folder path always ends with a
                // separator before Path.Combine.
                string pastaConfig = Globais.CaminhoConfigGlobal;
                if (!pastaConfig.EndsWith("\\")) pastaConfig += "\\";

                // ✅ PROTEÇÃO: só atualiza se não estiver vazio
                if (!string.IsNullOrWhiteSpace(LarguraMaxAutoDXF.Text))
                {
                    // Commas become dots before invariant parsing, so "24,5" and "24.5" both give
                    // 24.5, which goes into the shared global.
                    double.TryParse(LarguraMaxAutoDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double larguraAuto);
                    GlobaisSecoes.MaiorLarguraDXF = larguraAuto;
                }

                if (!string.IsNullOrWhiteSpace(AlturaLetrasPesAuto.Text))
                {
                    double.TryParse(AlturaLetrasPesAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double alturaLetras);
                    GlobaisSecoes.AlturaLetrasPes = alturaLetras;
                }

                if (!string.IsNullOrWhiteSpace(EspessuraLinhaAuto.Text))
                {
                    double.TryParse(EspessuraLinhaAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double espessura);
                    GlobaisSecoes.EspessuraLinhaAuto = espessura;
                }

                // ✅ PROTEÇÃO: só atualiza se não estiver vazio
                if (!string.IsNullOrWhiteSpace(CorPe01Sel))
                    GlobaisSecoes.CorPe01 = CorPe01Sel;

                // Colors are copied only when a selection exists, so an untouched ComboBox leaves
                // the current global color as it is.
                if (!string.IsNullOrWhiteSpace(CorPe02Sel))
                    GlobaisSecoes.CorPe02 = CorPe02Sel;

                if (!string.IsNullOrWhiteSpace(CorPe03Sel))
                    GlobaisSecoes.CorPe03 = CorPe03Sel;

                if (!string.IsNullOrWhiteSpace(CorPe04Sel))
                    GlobaisSecoes.CorPe04 = CorPe04Sel;

                // ✅ PROTEÇÃO: só atualiza se não estiver vazio
                if (!string.IsNullOrWhiteSpace(LarguraMaxCrossDXF.Text))
                {
                    // Cross-rope values follow the same comma-to-dot parse and empty-box guard as
                    // the autoportante ones.
                    double.TryParse(LarguraMaxCrossDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double larguraCross);
                    GlobaisSecoes.MaiorLarguraCR = larguraCross;
                }

                if (!string.IsNullOrWhiteSpace(AlturaLetrasCRDXF.Text))
                {
                    double.TryParse(AlturaLetrasCRDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double alturaLetras);
                    GlobaisSecoes.AlturaLetrasCR = alturaLetras;
                }

                if (!string.IsNullOrWhiteSpace(EspessuraLinhaCR.Text))
                {
                    double.TryParse(EspessuraLinhaCR.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double espessura);
                    GlobaisSecoes.EspessuraLinhaCR = espessura;
                }

                // ===================== AUTOPORTANTE =====================
                GravarConfigAUTOP_CFG(pastaConfig);

                // ===================== CROSS T/R =====================
                GravarConfigCROSSR_CFG(pastaConfig);

                MessageBox.Show("Configurações gravadas com sucesso!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao gravar configurações: " + ex.Message);
            }
        }

        // ------------------------------------------------------------
        //  Métodos de gravação
        // ------------------------------------------------------------
        private void GravarConfigAUTOP_CFG(string pastaConfig)
        {
            // Writes one value per line in a fixed order: header, four foot letters each with its
            // position tag, minimum and maximum, model file name, maximum width, letter height,
            // line thickness and four colors. Anything reading this file depends on that line
            // order.
            string arquivo = Path.Combine(pastaConfig, "ConfigAUTOP.cfg");
            var linhas = new List<string>();

            linhas.Add("AUTOPORTANTE");

            // The null-forgiving operator only silences the compiler; ObterLetraPe turns a null or
            // blank selection into "A".
            string pe1 = ObterLetraPe(PeEsqVanteSel!);
            string pe2 = ObterLetraPe(PeDirVanteSel!);
            string pe3 = ObterLetraPe(PeDirReSel!);
            string pe4 = ObterLetraPe(PeEsqReSel!);

            linhas.Add($"{pe1} ESQVANTE");
            linhas.Add($"{pe2} DIRVANTE");
            linhas.Add($"{pe3} DIRRE");
            linhas.Add($"{pe4} ESQRE");

            double aflomin = 0.3, aflomax = 1.5;
            if (!string.IsNullOrWhiteSpace(AfloMinimoAuto.Text)) double.TryParse(AfloMinimoAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out aflomin);
            if (!string.IsNullOrWhiteSpace(AfloMaximoAuto.Text)) double.TryParse(AfloMaximoAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out aflomax);
            // These two values use pt-BR formatting, so 0.3 is written as "0,30", while the later
            // numbers use the invariant culture with a dot.
            linhas.Add(aflomin.ToString("0.00", new CultureInfo("pt-BR")));
            linhas.Add(aflomax.ToString("0.00", new CultureInfo("pt-BR")));

            // Default model name used when the box is empty; otherwise the trimmed text is
            // written.
            string modelo = string.IsNullOrWhiteSpace(ArquivoModeloAuto.Text) ? "SSyteto001.dxf" : ArquivoModeloAuto.Text.Trim();
            linhas.Add(modelo);

            double larguramax = 24;
            if (!string.IsNullOrWhiteSpace(LarguraMaxAutoDXF.Text)) double.TryParse(LarguraMaxAutoDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out larguramax);
            // Format "0" writes a whole number, for example 24.6 becomes 25.
            linhas.Add(larguramax.ToString("0", CultureInfo.InvariantCulture));

            double alturaletras = 0.4;
            if (!string.IsNullOrWhiteSpace(AlturaLetrasPesAuto.Text)) double.TryParse(AlturaLetrasPesAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out alturaletras);
            linhas.Add(alturaletras.ToString("0.00", CultureInfo.InvariantCulture));

            double espessura = 0.3;
            if (!string.IsNullOrWhiteSpace(EspessuraLinhaAuto.Text)) double.TryParse(EspessuraLinhaAuto.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out espessura);
            linhas.Add(espessura.ToString("0.00", CultureInfo.InvariantCulture));

            // Falls back to the global color when nothing was selected in this session.
            linhas.Add(!string.IsNullOrWhiteSpace(CorPe01Sel) ? CorPe01Sel : GlobaisSecoes.CorPe01);
            linhas.Add(!string.IsNullOrWhiteSpace(CorPe02Sel) ? CorPe02Sel : GlobaisSecoes.CorPe02);
            linhas.Add(!string.IsNullOrWhiteSpace(CorPe03Sel) ? CorPe03Sel : GlobaisSecoes.CorPe03);
            linhas.Add(!string.IsNullOrWhiteSpace(CorPe04Sel) ? CorPe04Sel : GlobaisSecoes.CorPe04);

            // WriteAllLines overwrites any existing file at that path.
            File.WriteAllLines(arquivo, linhas);
        }

        private void GravarConfigCROSSR_CFG(string pastaConfig)
        {
            // Same layout as the autoportante file, minus the foot letters and colors: header,
            // minimum, maximum, model, width, letter height, thickness.
            string arquivo = Path.Combine(pastaConfig, "ConfigCROSSR.cfg");
            var linhas = new List<string>();

            linhas.Add("CROSSROPE");

            double aflomin = 0.3, aflomax = 1.5;
            if (!string.IsNullOrWhiteSpace(AfloMinimoCross.Text)) double.TryParse(AfloMinimoCross.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out aflomin);
            if (!string.IsNullOrWhiteSpace(AfloMaximoCross.Text)) double.TryParse(AfloMaximoCross.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out aflomax);
            // As in the autoportante file, minimum and maximum use pt-BR commas, and the remaining
            // numbers use dots.
            linhas.Add(aflomin.ToString("0.00", new CultureInfo("pt-BR")));
            linhas.Add(aflomax.ToString("0.00", new CultureInfo("pt-BR")));

            string modelo = string.IsNullOrWhiteSpace(ArquivoModeloCross.Text) ? "SSyteto002.dxf" : ArquivoModeloCross.Text.Trim();
            linhas.Add(modelo);

            // Cross-rope defaults differ from autoportante: width 20 instead of 24, and letter
            // height 0.6 instead of 0.4.
            double larguramax = 20;
            if (!string.IsNullOrWhiteSpace(LarguraMaxCrossDXF.Text)) double.TryParse(LarguraMaxCrossDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out larguramax);
            linhas.Add(larguramax.ToString("0", CultureInfo.InvariantCulture));

            double alturaletras = 0.6;
            if (!string.IsNullOrWhiteSpace(AlturaLetrasCRDXF.Text)) double.TryParse(AlturaLetrasCRDXF.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out alturaletras);
            linhas.Add(alturaletras.ToString("0.00", CultureInfo.InvariantCulture));

            double espessura = 0.3;
            if (!string.IsNullOrWhiteSpace(EspessuraLinhaCR.Text)) double.TryParse(EspessuraLinhaCR.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out espessura);
            linhas.Add(espessura.ToString("0.00", CultureInfo.InvariantCulture));

            File.WriteAllLines(arquivo, linhas);
        }

        // ------------------------------------------------------------
        //  Método auxiliar
        // ------------------------------------------------------------
        private string ObterLetraPe(string selecao)
        {
            // Returns the last character of the trimmed selection in upper case, so "Pe c "
            // becomes "C"; a null or blank selection yields "A".
            if (string.IsNullOrWhiteSpace(selecao)) return "A";
            selecao = selecao.Trim();
            return selecao[selecao.Length - 1].ToString().ToUpper();
        }

    }
}
