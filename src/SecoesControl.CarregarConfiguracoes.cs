/*
 * Reads three kinds of configuration text files and copies their values into static fields of
 * GlobaisSecoes, which is the only place the results are kept. Two files with fixed names in a
 * configuration folder (ConfigAUTOP.cfg and ConfigCROSSR.cfg) are read by position, one value per
 * line. A section file chosen by the user is read instead by section header and by tab-separated
 * key and value lines. The click handler drives that last path: it asks for the file, loads it
 * into the globals, then refreshes the screen from those globals, records the path as the current
 * section file and updates the UI text, so the refresh must follow the load.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls; // Necessario para Controls
using Microsoft.Win32;

namespace JalsaFen
{
    public partial class SecoesControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Reads ConfigAUTOP.cfg by line position. A missing file shows a message and returns with
        /// every global unchanged. A file with fewer than seven lines also changes nothing, because
        /// every assignment sits inside the length check.
        /// </summary>
        private void CarregarConfigAutop(string pastaConfig)
        {
            string caminhoArquivo = System.IO.Path.Combine(pastaConfig, "ConfigAUTOP.cfg");

            if (!File.Exists(caminhoArquivo))
            {
                MessageBox.Show("Arquivo de configuração não encontrado: " + caminhoArquivo);
                return;
            }

            string[] linhas = File.ReadAllLines(caminhoArquivo);

            if (linhas.Length >= 7)
            {
                GlobaisSecoes.TIPOSC = linhas[0].Trim();
                ProcessarConfigPonto(linhas[1], out GlobaisSecoes.NPe01, out GlobaisSecoes.POSPe01);
                ProcessarConfigPonto(linhas[2], out GlobaisSecoes.NPe02, out GlobaisSecoes.POSPe02);
                ProcessarConfigPonto(linhas[3], out GlobaisSecoes.NPe03, out GlobaisSecoes.POSPe03);
                ProcessarConfigPonto(linhas[4], out GlobaisSecoes.NPe04, out GlobaisSecoes.POSPe04);

                // Runs only after all four point lines are stored, so the mapping it builds sees
                // the values just read rather than the earlier ones.
                AtualizarMapeamentoPesGlobais();

                GlobaisSecoes.AFLMinimoSC = ConverterParaDouble(linhas[5]);
                GlobaisSecoes.AFLMaximoSC = ConverterParaDouble(linhas[6]);

                if (linhas.Length > 7) { GlobaisSecoes.ArqModeloSC = linhas[7].Trim(); }

                double maiorLarguraDXF;
                // Commas become dots before an invariant-culture parse, so "12,5" and "12.5" both
                // give 12.5. "1.234,5" becomes "1.234.5", which fails to parse and leaves
                // MaiorLarguraDXF as it was. A failed parse never throws here, and the same rule
                // holds for the next two numeric lines.
                if (linhas.Length > 8 && double.TryParse(linhas[8].Trim().Replace(",", "."),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out maiorLarguraDXF))
                {
                    GlobaisSecoes.MaiorLarguraDXF = maiorLarguraDXF;
                }

                double alturaLetras;
                if (linhas.Length > 9 && double.TryParse(linhas[9].Trim().Replace(",", "."),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out alturaLetras))
                {
                    GlobaisSecoes.AlturaLetrasPes = alturaLetras;
                }

                double espessuraLinha;
                if (linhas.Length > 10 && double.TryParse(linhas[10].Trim().Replace(",", "."),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out espessuraLinha))
                {
                    GlobaisSecoes.EspessuraLinhaAuto = espessuraLinha;
                }

                // Blank or whitespace-only colour lines are skipped, so an empty line keeps the
                // colour already set instead of clearing it.
                if (linhas.Length > 11 && !string.IsNullOrWhiteSpace(linhas[11])) { GlobaisSecoes.CorPe01 = linhas[11].Trim(); }
                if (linhas.Length > 12 && !string.IsNullOrWhiteSpace(linhas[12])) { GlobaisSecoes.CorPe02 = linhas[12].Trim(); }
                if (linhas.Length > 13 && !string.IsNullOrWhiteSpace(linhas[13])) { GlobaisSecoes.CorPe03 = linhas[13].Trim(); }
                if (linhas.Length > 14 && !string.IsNullOrWhiteSpace(linhas[14])) { GlobaisSecoes.CorPe04 = linhas[14].Trim(); }
            }
        }

        /// <summary>
        /// Reads ConfigCROSSR.cfg by line position. The first four lines are type, minimum, maximum
        /// and model file, and they are set only when all four exist. The three numeric lines after
        /// them are outside that block, but each has its own length check, so a file too short for
        /// the block cannot reach them either.
        /// </summary>
        private void CarregarConfigCross(string pastaConfig)
        {
            string caminhoArquivo = System.IO.Path.Combine(pastaConfig, "ConfigCROSSR.cfg");

            if (!File.Exists(caminhoArquivo))
            {
                MessageBox.Show("Arquivo de configuração não encontrado: " + caminhoArquivo);
                return;
            }

            string[] linhas = File.ReadAllLines(caminhoArquivo);

            if (linhas.Length >= 4)
            {
                GlobaisSecoes.TIPOCR = linhas[0].Trim();
                GlobaisSecoes.AFLMinimoCR = ConverterParaDouble(linhas[1]);
                GlobaisSecoes.AFLMaximoCR = ConverterParaDouble(linhas[2]);
                GlobaisSecoes.ArqModeloCR = linhas[3].Trim();
            }

            double maiorLarguraCR;
            // Uses the same comma-to-dot, invariant-culture TryParse as the AUTOP file. An
            // unparsable or missing line keeps the previous MaiorLarguraCR.
            if (linhas.Length > 4 && double.TryParse(linhas[4].Trim().Replace(",", "."),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out maiorLarguraCR))
            {
                GlobaisSecoes.MaiorLarguraCR = maiorLarguraCR;
            }

            double alturaLetrasCR;
            if (linhas.Length > 5 && double.TryParse(linhas[5].Trim().Replace(",", "."),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out alturaLetrasCR))
            {
                GlobaisSecoes.AlturaLetrasCR = alturaLetrasCR;
            }

            double espessuraLinhaCR;
            if (linhas.Length > 6 && double.TryParse(linhas[6].Trim().Replace(",", "."),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out espessuraLinhaCR))
            {
                GlobaisSecoes.EspessuraLinhaCR = espessuraLinhaCR;
            }
        }

        /// <summary>
        /// Reads a section file line by line with two flags acting as a small state machine. Lines
        /// before the first header are ignored because both flags start false. Each header turns
        /// one flag on and the other off, and a later header can switch back. A key that repeats
        /// overwrites the earlier value, and unknown keys fall through both switches. Any exception
        /// is caught and shown. Globals assigned before the exception keep their new values.
        /// </summary>
        private void CarregarConfigSecaoDeArquivo(string caminhoCompletoArquivo)
        {
            try
            {
                if (!System.IO.File.Exists(caminhoCompletoArquivo))
                {
                    System.Windows.MessageBox.Show($"Arquivo de configuração de seção não encontrado: {caminhoCompletoArquivo}", "Erro",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                string[] linhas = System.IO.File.ReadAllLines(caminhoCompletoArquivo);

                bool lendoAutop = false;
                bool lendoCross = false;
                var ci = System.Globalization.CultureInfo.InvariantCulture;

                foreach (string linhaOriginal in linhas)
                {
                    // The line is trimmed before the header comparison, so surrounding spaces
                    // still match. The comparison is case-sensitive, so "autoportante" is not
                    // treated as a header.
                    string linha = linhaOriginal.Trim();
                    if (string.IsNullOrWhiteSpace(linha)) continue;

                    if (linha == "AUTOPORTANTE")
                    {
                        lendoAutop = true;
                        lendoCross = false;
                        continue;
                    }
                    else if (linha == "CROSS-ROPE")
                    {
                        lendoAutop = false;
                        lendoCross = true;
                        continue;
                    }

                    // Only tabs separate fields. RemoveEmptyEntries makes several tabs in a row
                    // act as one. A line like "coord1 10 20" with spaces yields a single part and
                    // is skipped by the next check.
                    string[] partes = linha.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (partes.Length < 2) continue;

                    string chave = partes[0].Trim();
                    double valorX = ConverterParaDouble(partes[1], ci);
                    // A key with only one value gets Y = 0.0. For example, "CircR\t2.5" gives X =
                    // 2.5 and Y = 0.
                    double valorY = partes.Length >= 3 ? ConverterParaDouble(partes[2], ci) : 0.0;

                    if (lendoAutop)
                    {
                        switch (chave)
                        {
                            case "coord1": GlobaisSecoes.Autop_TorreNum_X = valorX; GlobaisSecoes.Autop_TorreNum_Y = valorY; break;
                            case "coord1b": GlobaisSecoes.Autop_TorreTipo_X = valorX; GlobaisSecoes.Autop_TorreTipo_Y = valorY; break;
                            case "coord2": GlobaisSecoes.Autop_AlturaEstrutura_X = valorX; GlobaisSecoes.Autop_AlturaEstrutura_Y = valorY; break;
                            case "coord3": GlobaisSecoes.Autop_ProgEstrutura_X = valorX; GlobaisSecoes.Autop_ProgEstrutura_Y = valorY; break;
                            case "coord4": GlobaisSecoes.Autop_DeflexaoEstrutura_X = valorX; GlobaisSecoes.Autop_DeflexaoEstrutura_Y = valorY; break;
                            case "coord5": GlobaisSecoes.Autop_ElevacaoEstrutura_X = valorX; GlobaisSecoes.Autop_ElevacaoEstrutura_Y = valorY; break;
                            case "coord6": GlobaisSecoes.Autop_PeA_X = valorX; GlobaisSecoes.Autop_PeA_Y = valorY; break;
                            case "coord7": GlobaisSecoes.Autop_PeB_X = valorX; GlobaisSecoes.Autop_PeB_Y = valorY; break;
                            case "coord8": GlobaisSecoes.Autop_PeC_X = valorX; GlobaisSecoes.Autop_PeC_Y = valorY; break;
                            case "coord9": GlobaisSecoes.Autop_PeD_X = valorX; GlobaisSecoes.Autop_PeD_Y = valorY; break;
                            case "coord10": GlobaisSecoes.Autop_AflorPeA_X = valorX; GlobaisSecoes.Autop_AflorPeA_Y = valorY; break;
                            case "coord11": GlobaisSecoes.Autop_AflorPeB_X = valorX; GlobaisSecoes.Autop_AflorPeB_Y = valorY; break;
                            case "coord12": GlobaisSecoes.Autop_AflorPeC_X = valorX; GlobaisSecoes.Autop_AflorPeC_Y = valorY; break;
                            case "coord13": GlobaisSecoes.Autop_AflorPeD_X = valorX; GlobaisSecoes.Autop_AflorPeD_Y = valorY; break;
                            case "coord14": GlobaisSecoes.Autop_DeltaH_X = valorX; GlobaisSecoes.Autop_DeltaH_Y = valorY; break;
                            case "coord15": GlobaisSecoes.Autop_FormacaoEstrutura_X = valorX; GlobaisSecoes.Autop_FormacaoEstrutura_Y = valorY; break;
                            case "coord16": GlobaisSecoes.Autop_CircPA_X = valorX; GlobaisSecoes.Autop_CircPA_Y = valorY; break;
                            case "coord17": GlobaisSecoes.Autop_CircPB_X = valorX; GlobaisSecoes.Autop_CircPB_Y = valorY; break;
                            case "coord18": GlobaisSecoes.Autop_CircPC_X = valorX; GlobaisSecoes.Autop_CircPC_Y = valorY; break;
                            case "coord19": GlobaisSecoes.Autop_CircPD_X = valorX; GlobaisSecoes.Autop_CircPD_Y = valorY; break;
                            // Htexto1 and CircR store only X, so any third field on these lines is
                            // parsed but not used.
                            case "Htexto1": GlobaisSecoes.Autop_AlturaTexto = valorX; break;
                            case "CircR": GlobaisSecoes.Autop_CircRaio = valorX; break;
                            case "coordRe1": GlobaisSecoes.Autop_EstruturaRe_X = valorX; GlobaisSecoes.Autop_EstruturaRe_Y = valorY; break;
                            case "coordVante1": GlobaisSecoes.Autop_EstruturaVante_X = valorX; GlobaisSecoes.Autop_EstruturaVante_Y = valorY; break;
                        }
                    }
                    else if (lendoCross)
                    {
                        switch (chave)
                        {
                            case "coord20": GlobaisSecoes.Cross_TorreNum_X = valorX; GlobaisSecoes.Cross_TorreNum_Y = valorY; break;
                            case "coord20b": GlobaisSecoes.Cross_TorreTipo_X = valorX; GlobaisSecoes.Cross_TorreTipo_Y = valorY; break;
                            case "coord21": GlobaisSecoes.Cross_AlturaEstrutura_X = valorX; GlobaisSecoes.Cross_AlturaEstrutura_Y = valorY; break;
                            case "coord22": GlobaisSecoes.Cross_ProgEstrutura_X = valorX; GlobaisSecoes.Cross_ProgEstrutura_Y = valorY; break;
                            case "coord23": GlobaisSecoes.Cross_ElevacaoEstrutura_X = valorX; GlobaisSecoes.Cross_ElevacaoEstrutura_Y = valorY; break;
                            case "coord24": GlobaisSecoes.Cross_MastroE_X = valorX; GlobaisSecoes.Cross_MastroE_Y = valorY; break;
                            case "coord25": GlobaisSecoes.Cross_MastroF_X = valorX; GlobaisSecoes.Cross_MastroF_Y = valorY; break;
                            case "coord26": GlobaisSecoes.Cross_AflorMastroE_X = valorX; GlobaisSecoes.Cross_AflorMastroE_Y = valorY; break;
                            case "coord27": GlobaisSecoes.Cross_AflorMastroF_X = valorX; GlobaisSecoes.Cross_AflorMastroF_Y = valorY; break;
                            case "coord28": GlobaisSecoes.Cross_DeltaH_X = valorX; GlobaisSecoes.Cross_DeltaH_Y = valorY; break;
                            case "coord29": GlobaisSecoes.Cross_FormacaoEstrutura_X = valorX; GlobaisSecoes.Cross_FormacaoEstrutura_Y = valorY; break;
                            // The Cross-section counterpart of Htexto1 also stores only X.
                            case "Htexto2": GlobaisSecoes.Cross_AlturaTexto = valorX; break;
                            case "coordRe20": GlobaisSecoes.Cross_EstruturaRe_X = valorX; GlobaisSecoes.Cross_EstruturaRe_Y = valorY; break;
                            case "coordVante20": GlobaisSecoes.Cross_EstruturaVante_X = valorX; GlobaisSecoes.Cross_EstruturaVante_Y = valorY; break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Erro ao carregar ConfigSECAO de {System.IO.Path.GetFileName(caminhoCompletoArquivo)}:\n{ex.Message}", "Erro",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles the load button. Cancelling the dialog returns from inside the try, so the final
        /// UI text update is skipped in that case. CarregarConfigSecaoDeArquivo shows its own
        /// errors and returns normally. So even when the chosen file is missing or unreadable,
        /// execution still reaches the screen refresh, the saving of the path and the success
        /// message.
        /// </summary>
        private void CarregarConfiguracoesGabaritos_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The configuration folder becomes the dialog's starting directory.
                string pastaConfig = ObterPastaConfig();

                var dialogo = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Carregar Configurações de Seção",
                    Filter = "Arquivos de configuração (*.sc)|*.sc|Todos os arquivos (*.*)|*.*",
                    InitialDirectory = pastaConfig
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (dialogo.ShowDialog() != true)
                {
                    return;
                }

                string caminhoCompleto = dialogo.FileName;
                // Loading must come before AtualizarTelaGabaritosDeGlobais, because the screen is
                // filled from the globals that this call sets.
                CarregarConfigSecaoDeArquivo(caminhoCompleto);

                // Exibir valores lidos dos globais na tela
                AtualizarTelaGabaritosDeGlobais();
                // Importante: Salvar este caminho de arquivo como o arquivo atual de seção
                SalvarArquivoConfigSecaoAtual(caminhoCompleto);

                System.Windows.MessageBox.Show($"Configurações de seção carregadas com sucesso!\n{caminhoCompleto}", "Sucesso",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Erro ao carregar ConfigSECAO: {ex.Message}", "Erro",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            // Runs after a successful load and after a caught exception, but not after a cancel.
            AtualizarTextoConfigSecaoAtualNaUI();
        }
    }
}
