/*
 * Reads the section template coordinates typed in the AUTOPORTANTE and CROSS-ROPE panels into the
 * shared GlobaisSecoes fields. It writes them as a tab-separated text file chosen through a save
 * dialog and records that file as the current section configuration. Two refresh methods work the
 * other way, copying values from GlobaisSecoes back into the panels' text boxes and combo boxes,
 * with numbers formatted in the pt-BR culture. GlobaisSecoes is the shared state both ways: the
 * save path parses the screen before anything is written, and the refresh methods read whatever
 * GlobaisSecoes already holds. ProcessarConfigPonto splits one configuration line into a
 * one-character code and the text after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Click handler for saving. It parses every template field into GlobaisSecoes, builds the
        /// file lines from those globals, asks for a destination, writes the file and then
        /// remembers the path. The globals are assigned before the dialog opens, so cancelling
        /// still leaves GlobaisSecoes holding the parsed screen values even though no file is
        /// written.
        /// </summary>
        private void GravarConfiguracoesGabaritos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is resolved first so the save dialog can open in the configuration folder.
                // If it throws, the catch below reports it and nothing else in the try runs.
                string pastaConfig = ObterPastaConfig();

                var ci = CultureInfo.InvariantCulture;

                // Parsing comes before building the lines because the lines are written from
                // GlobaisSecoes, not from the text boxes. If any conversion throws, the fields
                // assigned above it keep their new values and the fields below it keep their old
                // ones.
                GlobaisSecoes.Autop_TorreNum_X = OBJ_DBL(Autop_TorreNum_X.Text);
                GlobaisSecoes.Autop_TorreNum_Y = OBJ_DBL(Autop_TorreNum_Y.Text);
                GlobaisSecoes.Autop_TorreTipo_X = OBJ_DBL(Autop_TorreTipo_X.Text);
                GlobaisSecoes.Autop_TorreTipo_Y = OBJ_DBL(Autop_TorreTipo_Y.Text);
                GlobaisSecoes.Autop_AlturaEstrutura_X = OBJ_DBL(Autop_AlturaEstrutura_X.Text);
                GlobaisSecoes.Autop_AlturaEstrutura_Y = OBJ_DBL(Autop_AlturaEstrutura_Y.Text);
                GlobaisSecoes.Autop_ProgEstrutura_X = OBJ_DBL(Autop_ProgEstrutura_X.Text);
                GlobaisSecoes.Autop_ProgEstrutura_Y = OBJ_DBL(Autop_ProgEstrutura_Y.Text);
                GlobaisSecoes.Autop_DeflexaoEstrutura_X = OBJ_DBL(Autop_DeflexaoEstrutura_X.Text);
                GlobaisSecoes.Autop_DeflexaoEstrutura_Y = OBJ_DBL(Autop_DeflexaoEstrutura_Y.Text);
                GlobaisSecoes.Autop_ElevacaoEstrutura_X = OBJ_DBL(Autop_ElevacaoEstrutura_X.Text);
                GlobaisSecoes.Autop_ElevacaoEstrutura_Y = OBJ_DBL(Autop_ElevacaoEstrutura_Y.Text);
                GlobaisSecoes.Autop_PeA_X = OBJ_DBL(Autop_PeA_X.Text);
                GlobaisSecoes.Autop_PeA_Y = OBJ_DBL(Autop_PeA_Y.Text);
                GlobaisSecoes.Autop_PeB_X = OBJ_DBL(Autop_PeB_X.Text);
                GlobaisSecoes.Autop_PeB_Y = OBJ_DBL(Autop_PeB_Y.Text);
                GlobaisSecoes.Autop_PeC_X = OBJ_DBL(Autop_PeC_X.Text);
                GlobaisSecoes.Autop_PeC_Y = OBJ_DBL(Autop_PeC_Y.Text);
                GlobaisSecoes.Autop_PeD_X = OBJ_DBL(Autop_PeD_X.Text);
                GlobaisSecoes.Autop_PeD_Y = OBJ_DBL(Autop_PeD_Y.Text);
                GlobaisSecoes.Autop_AflorPeA_X = OBJ_DBL(Autop_AflorPeA_X.Text);
                GlobaisSecoes.Autop_AflorPeA_Y = OBJ_DBL(Autop_AflorPeA_Y.Text);
                GlobaisSecoes.Autop_AflorPeB_X = OBJ_DBL(Autop_AflorPeB_X.Text);
                GlobaisSecoes.Autop_AflorPeB_Y = OBJ_DBL(Autop_AflorPeB_Y.Text);
                GlobaisSecoes.Autop_AflorPeC_X = OBJ_DBL(Autop_AflorPeC_X.Text);
                GlobaisSecoes.Autop_AflorPeC_Y = OBJ_DBL(Autop_AflorPeC_Y.Text);
                GlobaisSecoes.Autop_AflorPeD_X = OBJ_DBL(Autop_AflorPeD_X.Text);
                GlobaisSecoes.Autop_AflorPeD_Y = OBJ_DBL(Autop_AflorPeD_Y.Text);
                GlobaisSecoes.Autop_DeltaH_X = OBJ_DBL(Autop_DeltaH_X.Text);
                GlobaisSecoes.Autop_DeltaH_Y = OBJ_DBL(Autop_DeltaH_Y.Text);
                GlobaisSecoes.Autop_FormacaoEstrutura_X = OBJ_DBL(Autop_FormacaoEstrutura_X.Text);
                GlobaisSecoes.Autop_FormacaoEstrutura_Y = OBJ_DBL(Autop_FormacaoEstrutura_Y.Text);
                GlobaisSecoes.Autop_CircPA_X = OBJ_DBL(Autop_CircPA_X.Text);
                GlobaisSecoes.Autop_CircPA_Y = OBJ_DBL(Autop_CircPA_Y.Text);
                GlobaisSecoes.Autop_CircPB_X = OBJ_DBL(Autop_CircPB_X.Text);
                GlobaisSecoes.Autop_CircPB_Y = OBJ_DBL(Autop_CircPB_Y.Text);
                GlobaisSecoes.Autop_CircPC_X = OBJ_DBL(Autop_CircPC_X.Text);
                GlobaisSecoes.Autop_CircPC_Y = OBJ_DBL(Autop_CircPC_Y.Text);
                GlobaisSecoes.Autop_CircPD_X = OBJ_DBL(Autop_CircPD_X.Text);
                GlobaisSecoes.Autop_CircPD_Y = OBJ_DBL(Autop_CircPD_Y.Text);
                GlobaisSecoes.Autop_AlturaTexto = OBJ_DBL(Autop_AlturaTexto.Text);
                GlobaisSecoes.Autop_CircRaio = OBJ_DBL(Autop_CircRaio.Text);
                GlobaisSecoes.Autop_EstruturaRe_X = OBJ_DBL(Autop_EstruturaRe_X.Text);
                GlobaisSecoes.Autop_EstruturaRe_Y = OBJ_DBL(Autop_EstruturaRe_Y.Text);
                GlobaisSecoes.Autop_EstruturaVante_X = OBJ_DBL(Autop_EstruturaVante_X.Text);
                GlobaisSecoes.Autop_EstruturaVante_Y = OBJ_DBL(Autop_EstruturaVante_Y.Text);
                // The CROSS-ROPE block repeats the pattern with its own fields. It has no
                // Deflexao, Circ or CircRaio entries, and it uses two mast points (E and F) where
                // AUTOPORTANTE uses four feet, A to D.
                GlobaisSecoes.Cross_TorreNum_X = OBJ_DBL(Cross_TorreNum_X.Text);
                GlobaisSecoes.Cross_TorreNum_Y = OBJ_DBL(Cross_TorreNum_Y.Text);
                GlobaisSecoes.Cross_TorreTipo_X = OBJ_DBL(Cross_TorreTipo_X.Text);
                GlobaisSecoes.Cross_TorreTipo_Y = OBJ_DBL(Cross_TorreTipo_Y.Text);
                GlobaisSecoes.Cross_AlturaEstrutura_X = OBJ_DBL(Cross_AlturaEstrutura_X.Text);
                GlobaisSecoes.Cross_AlturaEstrutura_Y = OBJ_DBL(Cross_AlturaEstrutura_Y.Text);
                GlobaisSecoes.Cross_ProgEstrutura_X = OBJ_DBL(Cross_ProgEstrutura_X.Text);
                GlobaisSecoes.Cross_ProgEstrutura_Y = OBJ_DBL(Cross_ProgEstrutura_Y.Text);
                GlobaisSecoes.Cross_ElevacaoEstrutura_X = OBJ_DBL(Cross_ElevacaoEstrutura_X.Text);
                GlobaisSecoes.Cross_ElevacaoEstrutura_Y = OBJ_DBL(Cross_ElevacaoEstrutura_Y.Text);
                GlobaisSecoes.Cross_MastroE_X = OBJ_DBL(Cross_MastroE_X.Text);
                GlobaisSecoes.Cross_MastroE_Y = OBJ_DBL(Cross_MastroE_Y.Text);
                GlobaisSecoes.Cross_MastroF_X = OBJ_DBL(Cross_MastroF_X.Text);
                GlobaisSecoes.Cross_MastroF_Y = OBJ_DBL(Cross_MastroF_Y.Text);
                GlobaisSecoes.Cross_AflorMastroE_X = OBJ_DBL(Cross_AflorMastroE_X.Text);
                GlobaisSecoes.Cross_AflorMastroE_Y = OBJ_DBL(Cross_AflorMastroE_Y.Text);
                GlobaisSecoes.Cross_AflorMastroF_X = OBJ_DBL(Cross_AflorMastroF_X.Text);
                GlobaisSecoes.Cross_AflorMastroF_Y = OBJ_DBL(Cross_AflorMastroF_Y.Text);
                GlobaisSecoes.Cross_DeltaH_X = OBJ_DBL(Cross_DeltaH_X.Text);
                GlobaisSecoes.Cross_DeltaH_Y = OBJ_DBL(Cross_DeltaH_Y.Text);
                GlobaisSecoes.Cross_FormacaoEstrutura_X = OBJ_DBL(Cross_FormacaoEstrutura_X.Text);
                GlobaisSecoes.Cross_FormacaoEstrutura_Y = OBJ_DBL(Cross_FormacaoEstrutura_Y.Text);
                GlobaisSecoes.Cross_AlturaTexto = OBJ_DBL(Cross_AlturaTexto.Text);
                GlobaisSecoes.Cross_EstruturaRe_X = OBJ_DBL(Cross_EstruturaRe_X.Text);
                GlobaisSecoes.Cross_EstruturaRe_Y = OBJ_DBL(Cross_EstruturaRe_Y.Text);
                GlobaisSecoes.Cross_EstruturaVante_X = OBJ_DBL(Cross_EstruturaVante_X.Text);
                GlobaisSecoes.Cross_EstruturaVante_Y = OBJ_DBL(Cross_EstruturaVante_Y.Text);

                // Each entry becomes one line of the file, in the order it is added here.
                var linhas = new List<string>();

                var ciBR = new CultureInfo("pt-BR");

                // Layout: a section name line, then one line per point holding the key, a tab, X,
                // a tab plus two spaces, and Y. For example, a TorreNum point at X 10 and Y 20
                // gives the key coord1 followed by the two OUT results for 10 and 20.
                linhas.Add("AUTOPORTANTE");
                linhas.Add("coord1\t" + OUT(GlobaisSecoes.Autop_TorreNum_X) + "\t  " + OUT(GlobaisSecoes.Autop_TorreNum_Y));
                linhas.Add("coord1b\t" + OUT(GlobaisSecoes.Autop_TorreTipo_X) + "\t  " + OUT(GlobaisSecoes.Autop_TorreTipo_Y));
                linhas.Add("coord2\t" + OUT(GlobaisSecoes.Autop_AlturaEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Autop_AlturaEstrutura_Y));
                linhas.Add("coord3\t" + OUT(GlobaisSecoes.Autop_ProgEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Autop_ProgEstrutura_Y));
                linhas.Add("coord4\t" + OUT(GlobaisSecoes.Autop_DeflexaoEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Autop_DeflexaoEstrutura_Y));
                linhas.Add("coord5\t" + OUT(GlobaisSecoes.Autop_ElevacaoEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Autop_ElevacaoEstrutura_Y));
                linhas.Add("coord6\t" + OUT(GlobaisSecoes.Autop_PeA_X) + "\t  " + OUT(GlobaisSecoes.Autop_PeA_Y));
                linhas.Add("coord7\t" + OUT(GlobaisSecoes.Autop_PeB_X) + "\t  " + OUT(GlobaisSecoes.Autop_PeB_Y));
                linhas.Add("coord8\t" + OUT(GlobaisSecoes.Autop_PeC_X) + "\t  " + OUT(GlobaisSecoes.Autop_PeC_Y));
                linhas.Add("coord9\t" + OUT(GlobaisSecoes.Autop_PeD_X) + "\t  " + OUT(GlobaisSecoes.Autop_PeD_Y));
                linhas.Add("coord10\t" + OUT(GlobaisSecoes.Autop_AflorPeA_X) + "\t  " + OUT(GlobaisSecoes.Autop_AflorPeA_Y));
                linhas.Add("coord11\t" + OUT(GlobaisSecoes.Autop_AflorPeB_X) + "\t  " + OUT(GlobaisSecoes.Autop_AflorPeB_Y));
                linhas.Add("coord12\t" + OUT(GlobaisSecoes.Autop_AflorPeC_X) + "\t  " + OUT(GlobaisSecoes.Autop_AflorPeC_Y));
                linhas.Add("coord13\t" + OUT(GlobaisSecoes.Autop_AflorPeD_X) + "\t  " + OUT(GlobaisSecoes.Autop_AflorPeD_Y));
                linhas.Add("coord14\t" + OUT(GlobaisSecoes.Autop_DeltaH_X) + "\t  " + OUT(GlobaisSecoes.Autop_DeltaH_Y));
                linhas.Add("coord15\t" + OUT(GlobaisSecoes.Autop_FormacaoEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Autop_FormacaoEstrutura_Y));
                linhas.Add("coord16\t" + OUT(GlobaisSecoes.Autop_CircPA_X) + "\t  " + OUT(GlobaisSecoes.Autop_CircPA_Y));
                linhas.Add("coord17\t" + OUT(GlobaisSecoes.Autop_CircPB_X) + "\t  " + OUT(GlobaisSecoes.Autop_CircPB_Y));
                linhas.Add("coord18\t" + OUT(GlobaisSecoes.Autop_CircPC_X) + "\t  " + OUT(GlobaisSecoes.Autop_CircPC_Y));
                linhas.Add("coord19\t" + OUT(GlobaisSecoes.Autop_CircPD_X) + "\t  " + OUT(GlobaisSecoes.Autop_CircPD_Y));
                // Single-value entries (text height and circle radius) put a tab and a space after
                // the key and end the line with tabs instead of a Y value.
                linhas.Add("Htexto1\t " + OUT(GlobaisSecoes.Autop_AlturaTexto) + "\t\t");
                linhas.Add("CircR\t " + OUT(GlobaisSecoes.Autop_CircRaio) + "\t\t");
                linhas.Add("coordRe1\t" + OUT(GlobaisSecoes.Autop_EstruturaRe_X) + "\t  " + OUT(GlobaisSecoes.Autop_EstruturaRe_Y));
                linhas.Add("coordVante1\t" + OUT(GlobaisSecoes.Autop_EstruturaVante_X) + "\t  " + OUT(GlobaisSecoes.Autop_EstruturaVante_Y));
                // The empty line separates the AUTOPORTANTE block from the CROSS-ROPE block.
                linhas.Add("");
                linhas.Add("CROSS-ROPE");
                // CROSS-ROPE keys continue the numbering from coord20. coord20b, Htexto2,
                // coordRe20 and coordVante20 stand where the AUTOPORTANTE block has coord1b,
                // Htexto1, coordRe1 and coordVante1.
                linhas.Add("coord20\t" + OUT(GlobaisSecoes.Cross_TorreNum_X) + "\t  " + OUT(GlobaisSecoes.Cross_TorreNum_Y));
                linhas.Add("coord20b\t" + OUT(GlobaisSecoes.Cross_TorreTipo_X) + "\t  " + OUT(GlobaisSecoes.Cross_TorreTipo_Y));
                linhas.Add("coord21\t" + OUT(GlobaisSecoes.Cross_AlturaEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Cross_AlturaEstrutura_Y));
                linhas.Add("coord22\t" + OUT(GlobaisSecoes.Cross_ProgEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Cross_ProgEstrutura_Y));
                linhas.Add("coord23\t" + OUT(GlobaisSecoes.Cross_ElevacaoEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Cross_ElevacaoEstrutura_Y));
                linhas.Add("coord24\t" + OUT(GlobaisSecoes.Cross_MastroE_X) + "\t  " + OUT(GlobaisSecoes.Cross_MastroE_Y));
                linhas.Add("coord25\t" + OUT(GlobaisSecoes.Cross_MastroF_X) + "\t  " + OUT(GlobaisSecoes.Cross_MastroF_Y));
                linhas.Add("coord26\t" + OUT(GlobaisSecoes.Cross_AflorMastroE_X) + "\t  " + OUT(GlobaisSecoes.Cross_AflorMastroE_Y));
                linhas.Add("coord27\t" + OUT(GlobaisSecoes.Cross_AflorMastroF_X) + "\t  " + OUT(GlobaisSecoes.Cross_AflorMastroF_Y));
                linhas.Add("coord28\t" + OUT(GlobaisSecoes.Cross_DeltaH_X) + "\t  " + OUT(GlobaisSecoes.Cross_DeltaH_Y));
                linhas.Add("coord29\t" + OUT(GlobaisSecoes.Cross_FormacaoEstrutura_X) + "\t  " + OUT(GlobaisSecoes.Cross_FormacaoEstrutura_Y));
                // Unlike Htexto1 and CircR, this single-value line ends with one tab rather than
                // two.
                linhas.Add("Htexto2\t " + OUT(GlobaisSecoes.Cross_AlturaTexto) + "\t");
                linhas.Add("coordRe20\t" + OUT(GlobaisSecoes.Cross_EstruturaRe_X) + "\t  " + OUT(GlobaisSecoes.Cross_EstruturaRe_Y));
                linhas.Add("coordVante20\t" + OUT(GlobaisSecoes.Cross_EstruturaVante_X) + "\t  " + OUT(GlobaisSecoes.Cross_EstruturaVante_Y));

                // The suggested file name is the name part of the current configuration path when
                // one is set, and ConfigSECAO.sc otherwise. Only the name is reused; the dialog's
                // starting folder is pastaConfig.
                var sfd = new SaveFileDialog
                {
                    Title = "Gravar Configurações de Seção",
                    Filter = "Arquivos de configuração (*.sc)|*.sc|Todos os arquivos (*.*)|*.*",
                    InitialDirectory = pastaConfig,
                    FileName = string.IsNullOrEmpty(GlobaisSecoes.CaminhoConfigSecaoAtual)
                        ? "ConfigSECAO.sc"
                        : Path.GetFileName(GlobaisSecoes.CaminhoConfigSecaoAtual)
                };

                // ShowDialog returns a nullable bool, so both false and null count as a cancel.
                // Returning here leaves the method before the UI text refresh at the end can run.
                if (sfd.ShowDialog() != true)
                    return;

                string caminho = sfd.FileName;
                // WriteAllLines replaces any existing file, and with Encoding.UTF8 it starts the
                // file with the UTF-8 byte order mark. Writing comes before
                // SalvarArquivoConfigSecaoAtual, so a failed write never records the path as
                // current.
                File.WriteAllLines(caminho, linhas, Encoding.UTF8);
                SalvarArquivoConfigSecaoAtual(caminho);

                MessageBox.Show(
                    "Configurações de seção gravadas com sucesso!\n" + caminho,
                    "Sucesso",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // This catches failures from the folder lookup, the parsing, the dialog and the
                // write alike. The message shows only ex.Message, with no file path.
                MessageBox.Show("Erro ao gravar ConfigSECAO: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // This runs after a successful save and after a caught error, but not after a
            // cancelled dialog, because that path returned inside the try.
            AtualizarTextoConfigSecaoAtualNaUI();
        }

        /// <summary>
        /// Splits a line into its first character (nPe) and the trimmed rest (posPe). For example,
        /// '  A Vante ' gives nPe 'A' and posPe 'Vante', 'B' alone gives 'B' and an empty posPe,
        /// and a blank line gives two empty strings. linha must not be null, because Trim is called
        /// on it.
        /// </summary>
        private void ProcessarConfigPonto(
            string linha,
            out string nPe,
            out string posPe)
        {
            linha = linha.Trim();

            if (linha.Length > 0)
            {
                nPe = linha[0].ToString();
                posPe = linha.Length > 1 ? linha.Substring(1).Trim() : string.Empty;
            }
            else
            {
                nPe = string.Empty;
                posPe = string.Empty;
            }
        }

        /// <summary>
        /// Fills the AUTOPORTANTE panel from GlobaisSecoes in three steps: numeric boxes, then the
        /// four Pe combo boxes by code suffix, then the four CorPe combo boxes by exact text. Any
        /// exception stops the remaining steps and is shown in a message box.
        /// </summary>
        private void AtualizarTelaAutopDeGlobais()
        {
            try
            {
                // pt-BR formatting uses a comma as the decimal separator, so 1.5 shows as 1,5.
                // '0.###' keeps up to three decimals and drops trailing zeros (2.0 shows as 2),
                // '0' rounds to a whole number (12.6 shows as 13), and '0.##' keeps up to two
                // decimals.
                var ci = new CultureInfo("pt-BR");

                AfloMinimoAuto.Text = GlobaisSecoes.AFLMinimoSC.ToString("0.###", ci);
                AfloMaximoAuto.Text = GlobaisSecoes.AFLMaximoSC.ToString("0.###", ci);
                LarguraMaxAutoDXF.Text = GlobaisSecoes.MaiorLarguraDXF.ToString("0", ci);
                AlturaLetrasPesAuto.Text = GlobaisSecoes.AlturaLetrasPes.ToString("0.##", ci);
                EspessuraLinhaAuto.Text = GlobaisSecoes.EspessuraLinhaAuto.ToString("0.##", ci);
                // A null model path shows as an empty box instead of failing.
                ArquivoModeloAuto.Text = GlobaisSecoes.ArqModeloSC ?? string.Empty;

                // Each of the four blocks matches a stored code by suffix: it selects the first
                // item whose text ends with the trimmed code, ignoring case, so a stored ' a '
                // matches an item ending in A. With no match, the combo box and its Sel field keep
                // their previous values. A blank code skips the block entirely.
                if (!string.IsNullOrWhiteSpace(GlobaisSecoes.NPe01))
                {
                    var cb = PeEsqVante;
                    if (cb != null)
                    {
                        string letra = GlobaisSecoes.NPe01.Trim();
                        // Cast requires every item to be a ComboBoxItem. Any other item throws,
                        // and the catch below then skips all the later steps.
                        var item = cb.Items.Cast<ComboBoxItem>()
                            .FirstOrDefault(i => (i.Content?.ToString() ?? "").EndsWith(letra, StringComparison.OrdinalIgnoreCase));

                        if (item != null)
                        {
                            cb.SelectedItem = item;
                            PeEsqVanteSel = item.Content.ToString();
                        }
                    }
                }

                // NPe02 drives PeDirVante under the same suffix rule.
                if (!string.IsNullOrWhiteSpace(GlobaisSecoes.NPe02))
                {
                    var cb = PeDirVante;
                    if (cb != null)
                    {
                        string letra = GlobaisSecoes.NPe02.Trim();
                        var item = cb.Items.Cast<ComboBoxItem>()
                            .FirstOrDefault(i => (i.Content?.ToString() ?? "").EndsWith(letra, StringComparison.OrdinalIgnoreCase));

                        if (item != null)
                        {
                            cb.SelectedItem = item;
                            PeDirVanteSel = item.Content.ToString();
                        }
                    }
                }

                // NPe03 drives PeDirRe, so the Re side starts with Dir, not with Esq as the Vante
                // side does.
                if (!string.IsNullOrWhiteSpace(GlobaisSecoes.NPe03))
                {
                    var cb = PeDirRe;
                    if (cb != null)
                    {
                        string letra = GlobaisSecoes.NPe03.Trim();
                        var item = cb.Items.Cast<ComboBoxItem>()
                            .FirstOrDefault(i => (i.Content?.ToString() ?? "").EndsWith(letra, StringComparison.OrdinalIgnoreCase));

                        if (item != null)
                        {
                            cb.SelectedItem = item;
                            PeDirReSel = item.Content.ToString();
                        }
                    }
                }

                // NPe04 drives PeEsqRe, which completes the four feet.
                if (!string.IsNullOrWhiteSpace(GlobaisSecoes.NPe04))
                {
                    var cb = PeEsqRe;
                    if (cb != null)
                    {
                        string letra = GlobaisSecoes.NPe04.Trim();
                        var item = cb.Items.Cast<ComboBoxItem>()
                            .FirstOrDefault(i => (i.Content?.ToString() ?? "").EndsWith(letra, StringComparison.OrdinalIgnoreCase));

                        if (item != null)
                        {
                            cb.SelectedItem = item;
                            PeEsqReSel = item.Content.ToString();
                        }
                    }
                }

                // The CorPe entries use exact case-insensitive matching instead of the suffix
                // rule. Each Sel field receives the matched item's text, or the stored value
                // unchanged when nothing matches.
                CorPe01Sel = SelecionarItemComboBoxPorConteudo(CorPe01, GlobaisSecoes.CorPe01);
                CorPe02Sel = SelecionarItemComboBoxPorConteudo(CorPe02, GlobaisSecoes.CorPe02);
                CorPe03Sel = SelecionarItemComboBoxPorConteudo(CorPe03, GlobaisSecoes.CorPe03);
                CorPe04Sel = SelecionarItemComboBoxPorConteudo(CorPe04, GlobaisSecoes.CorPe04);
            }
            catch (Exception ex)
            {
                // This error box has no title or icon, unlike the one in the save handler.
                MessageBox.Show("Erro ao atualizar tela AUTOPORTANTE: " + ex.Message);
            }
        }

        /// <summary>
        /// Selects the item whose text equals conteudo, ignoring case, and returns that item's
        /// text, so 'azul' stored against an item 'Azul' returns 'Azul'. When cb is null, conteudo
        /// is blank or no item matches, conteudo itself comes back unchanged, null included, and
        /// the current selection stays as it was.
        /// </summary>
        private string SelecionarItemComboBoxPorConteudo(ComboBox cb, string conteudo)
        {
            if (cb == null || string.IsNullOrWhiteSpace(conteudo))
                return conteudo;

            var item = cb.Items.Cast<ComboBoxItem>()
                .FirstOrDefault(i => string.Equals(i.Content?.ToString(), conteudo, StringComparison.OrdinalIgnoreCase));

            if (item != null)
            {
                cb.SelectedItem = item;
                return item.Content.ToString();
            }

            return conteudo;
        }

        /// <summary>
        /// Fills the CROSS-ROPE panel from the CR fields of GlobaisSecoes with the same pt-BR
        /// formats as the AUTOPORTANTE refresh; it has no combo boxes to select. An exception shows
        /// a message and leaves every box after the failing one unchanged.
        /// </summary>
        private void AtualizarTelaCrossDeGlobais()
        {
            try
            {
                var ci = new CultureInfo("pt-BR");

                AfloMinimoCross.Text = GlobaisSecoes.AFLMinimoCR.ToString("0.###", ci);
                AfloMaximoCross.Text = GlobaisSecoes.AFLMaximoCR.ToString("0.###", ci);
                LarguraMaxCrossDXF.Text = GlobaisSecoes.MaiorLarguraCR.ToString("0", ci);
                AlturaLetrasCRDXF.Text = GlobaisSecoes.AlturaLetrasCR.ToString("0.##", ci);

                EspessuraLinhaCR.Text = GlobaisSecoes.EspessuraLinhaCR.ToString("0.##", ci);


                // The null-coalescing keeps the box empty when no CR model file is stored.
                ArquivoModeloCross.Text = GlobaisSecoes.ArqModeloCR ?? string.Empty;
            }
            catch (Exception ex)
            {
                // As in the AUTOPORTANTE refresh, the error text names the panel and shows only
                // ex.Message.
                MessageBox.Show("Erro ao atualizar tela CROSS-ROPE: " + ex.Message);
            }
        }
    }
}
