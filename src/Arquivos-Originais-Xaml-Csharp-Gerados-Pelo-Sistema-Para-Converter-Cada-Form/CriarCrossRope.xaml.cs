/*
 * A WPF window that turns numeric tower inputs into a CROSSROPE text listing, saves that listing
 * as a .txt file and reads such files back into the form. The calculate handler fills the preview
 * box (txtVisualizacao). The create handler refuses to run until the preview box holds text, then
 * writes that text unchanged to a file named after the tower type. The load path reads a file,
 * checks its first line and clears the form. It then fills each field from key = value lines and
 * puts the whole file back into the preview box. Saving and the open dialog both use the folder
 * from ObterPastaGabaritos.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JalsaFen
{
    public partial class CriarCrossRope : Window
    {
        public CriarCrossRope()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the template folder used both as the save target and as the open dialog's
        /// starting folder; a null, empty or whitespace global setting falls back to a fixed local
        /// path, so the result is never blank.
        /// </summary>
        private string ObterPastaGabaritos()
        {
            string pasta = Globais.CaminhoGabaritosProjeto;
            
            if (string.IsNullOrWhiteSpace(pasta))
            {
                pasta = @"D:\DropboxUsuario\Dropbox\Programacao_C\SECOES-CSHARP\SecaoLOC\SecaoLOC\Gabaritos";
            }
            
            return pasta;
        }

        /// <summary>
        /// Builds the CROSSROPE text from the form fields: a header of key = value lines that
        /// CarregarArquivoGabarito later parses back, then one ALT/LARG/PE/EXT row per crossarm
        /// height, shown in the preview box without saving.
        /// </summary>
        private void BtnCalcularGabarito_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Obter valores
                string tipoTorre = txtTipoTorre.Text;
                // Convert uses the current culture, so the decimal separator typed must match it;
                // empty or non-numeric text throws FormatException, which the catch below turns
                // into an error box, leaving the preview unchanged because it is only assigned at
                // the end.
                double alturaTotal = Convert.ToDouble(txtAlturaTotal.Text);
                double baseSuperior = Convert.ToDouble(txtBaseSuperior.Text);
                double baseInferior = Convert.ToDouble(txtBaseInferior.Text);
                double distMastros = Convert.ToDouble(txtDistMastros.Text);
                double menorAltura = Convert.ToDouble(txtMenorAltura.Text);
                double maiorAltura = Convert.ToDouble(txtMaiorAltura.Text);
                int quantAlturas = Convert.ToInt32(txtQuantAlturas.Text);
                
                double anguloMastro = 90; // Ângulo formado pelos mastros - fixo em 90°
                double alturaBase = 0;
                double dis = 0;
                double acrescimoAltura = 0;
                // precision is the width change per unit of height, (BaseSuperior - BaseInferior)
                // / AlturaTotal, e.g. (2 - 8) / 30 = -0.2; a zero AlturaTotal gives infinity or
                // NaN here rather than an exception.
                double precision = 0;
                double larg = 0;
                double extremidades = 0;
                
                // Calcular a precisão da largura
                precision = (baseSuperior - baseInferior) / alturaTotal;
                
                System.Collections.Generic.List<string> gabarito = new System.Collections.Generic.List<string>();
                
                // The first line and these key spellings must stay as they are, because loading
                // checks the first line for CROSSROPE and matches each field with StartsWith on
                // these keys.
                string resultado = "CROSSROPE\r\n";
                resultado += "TipoDaTorre = " + tipoTorre + "\r\n";
                resultado += $"AlturaTotal = {alturaTotal}\r\n";
                resultado += $"BaseSuperior = {baseSuperior}\r\n";
                resultado += $"BaseInferior = {baseInferior}\r\n";
                resultado += $"DistMastros = {distMastros}\r\n";
                resultado += $"MenorAlturaEstrutura = {menorAltura}\r\n";
                resultado += $"MaiorAlturaEstrutura = {maiorAltura}\r\n";
                resultado += $"QuantAlturas = {quantAlturas}\r\n";
                // Angulo Mastro is written for display only; the loader has no branch that reads
                // it back.
                resultado += $"Angulo Mastro = {anguloMastro}\r\n\r\n";
                
                // Calcular os dados do projeto
                for (int i = 1; i <= 50; i++)
                {
                    // altura da base do travessão
                    alturaBase = menorAltura + acrescimoAltura;
                    
                    // x counts the height steps left until QuantAlturas, so dis shrinks by
                    // DistMastros per row; once i passes QuantAlturas, x and dis turn negative and
                    // the width offset changes sign.
                    int x = quantAlturas - i;
                    dis = distMastros * x;
                    
                    // tamanho da largura da base conforme a altura
                    larg = baseInferior + precision * dis;
                    
                    // tamanho da base do topo ao travessão
                    double topo = distMastros * i;
                    
                    // extremidades is reset to zero on every row, so the EXT column always prints
                    // 0.
                    extremidades = 0; // tamanho em metros nas extremidades
                    
                    // Example with MenorAltura 20, MaiorAltura 26, DistMastros 3, QuantAlturas 5
                    // and precision -0.2: i = 1 gives alturaBase 20, dis 12, larg 8 - 2.4 = 5.6,
                    // topo 3, so "ALT 20.0 LARG 5.600 PE 3.0 EXT 0"; i = 2 gives 23, 6.2, 6; i = 3
                    // gives 26, 6.8, 9 and the loop ends.
                    string formatted = string.Format("ALT {0:F1} LARG {1:F3} PE {2:F1} EXT {3:F0}",
                                      alturaBase, larg, topo, extremidades);
                    
                    gabarito.Add(formatted);
                    resultado += formatted + "\r\n";
                    // Height advances by DistMastros only after the row is printed, so row i sits
                    // at MenorAltura + (i - 1) * DistMastros.
                    acrescimoAltura += distMastros;
                    
                    // The check runs after the row is added, so the row that reaches or passes
                    // MaiorAltura is included; the 50-iteration cap ends the loop when DistMastros
                    // is zero or negative or MaiorAltura is never reached.
                    if (alturaBase >= maiorAltura) break;
                }
                
                // Replaces the whole preview, discarding any file text loaded earlier.
                txtVisualizacao.Text = resultado;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao calcular gabarito: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the preview text, not the field values, to TipoTorre.txt in the template folder;
        /// both checks below must pass before the disk is touched.
        /// </summary>
        private void BtnCriarArquivo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Verificar se tem conteúdo
                if (string.IsNullOrWhiteSpace(txtVisualizacao.Text))
                {
                    MessageBox.Show("Calcule o gabarito primeiro!", "Aviso", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                string tipoTorre = txtTipoTorre.Text;
                
                if (string.IsNullOrWhiteSpace(tipoTorre))
                {
                    MessageBox.Show("Informe o Tipo da Torre!", "Aviso", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                // Obter pasta de gabaritos
                string pasta = ObterPastaGabaritos();
                if (!pasta.EndsWith("\\")) pasta += "\\";
                
                // Criar pasta se não existir
                if (!Directory.Exists(pasta))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(pasta);
                }
                
                // Caminho completo do arquivo
                string caminhoArquivo = Path.Combine(pasta, tipoTorre + ".txt");
                
                // Verificar se já existe
                if (File.Exists(caminhoArquivo))
                {
                    // An existing file is overwritten only after an explicit Yes; No returns
                    // without writing. Characters in TipoTorre that are invalid in file names make
                    // the path or the write throw, which the catch below reports.
                    var resultado = MessageBox.Show($"O arquivo {tipoTorre}.txt já existe. Deseja substituir?", 
                        "Arquivo Existente", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    
                    if (resultado == MessageBoxResult.No) return;
                }
                
                // Salvar arquivo
                File.WriteAllText(caminhoArquivo, txtVisualizacao.Text);
                
                MessageBox.Show($"Arquivo salvo com sucesso em:\n{caminhoArquivo}", "Sucesso", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao criar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The dialog opens in the same folder used for saving; cancelling, where ShowDialog
        /// returns false or null, does nothing.
        /// </summary>
        private void BtnCarregarArquivo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecionar arquivo
                var openFileDialog = new OpenFileDialog
                {
                    Filter = "Arquivos de texto (*.txt)|*.txt",
                    InitialDirectory = ObterPastaGabaritos(),
                    Title = "Selecionar arquivo de gabarito CrossRope"
                };
                
                if (openFileDialog.ShowDialog() == true)
                {
                    CarregarArquivoGabarito(openFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao carregar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads a saved template into the form; read errors are caught here, so the caller's catch
        /// only sees dialog errors.
        /// </summary>
        private void CarregarArquivoGabarito(string caminhoArquivo)
        {
            try
            {
                // Ler todas as linhas do arquivo
                var linhas = File.ReadAllLines(caminhoArquivo);
                
                // Verificar se é um arquivo de Cross Rope
                if (linhas.Length == 0 || !linhas[0].Contains("CROSSROPE"))
                {
                    // Empty files and files whose first line lacks CROSSROPE are rejected before
                    // LimparCampos runs, so the current form stays intact.
                    MessageBox.Show("Estrutura não é CrossRope - Selecione outra", "Tipo de Estrutura Inválido", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                // Limpar campos antes de carregar
                LimparCampos();
                
                // Processar linhas
                foreach (string linha in linhas)
                {
                    // Each field accepts the compact key the calculation writes or a longer
                    // labelled form; matching is case-sensitive, rows such as "ALT 20.0 ..." and
                    // "Angulo Mastro" match no prefix and are ignored, and a repeated key keeps
                    // its last value.
                    if (linha.StartsWith("TipoDaTorre") || linha.StartsWith("Tipo da Torre"))
                    {
                        txtTipoTorre.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("AlturaTotal") || linha.StartsWith("A - Altura Total"))
                    {
                        txtAlturaTotal.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("BaseSuperior") || linha.StartsWith("B - Base Superior"))
                    {
                        txtBaseSuperior.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("BaseInferior") || linha.StartsWith("C - Base Inferior"))
                    {
                        txtBaseInferior.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("DistMastros") || linha.StartsWith("D - Distancia Entre Mastros"))
                    {
                        txtDistMastros.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("MenorAlturaEstrutura") || linha.StartsWith("Menor Altura da Estrutura"))
                    {
                        txtMenorAltura.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("MaiorAlturaEstrutura") || linha.StartsWith("Maior Altura da Estrutura"))
                    {
                        txtMaiorAltura.Text = ExtrairValorCrossRope(linha);
                    }
                    else if (linha.StartsWith("QuantAlturas") || linha.StartsWith("Quantidade de Alturas"))
                    {
                        txtQuantAlturas.Text = ExtrairValorCrossRope(linha);
                    }
                }
                
                // O visualizador mostra o arquivo inteiro, que Criar Arquivo grava de volta como está
                txtVisualizacao.Text = string.Join("\r\n", linhas) + "\r\n";
                
                MessageBox.Show($"Arquivo CrossRope carregado com sucesso!", "Sucesso", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao processar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the trimmed text after the last '=', e.g. "AlturaTotal = 30" gives "30"; with no
        /// '=', the text after the last space, e.g. "A - Altura Total 30" gives "30"; otherwise an
        /// empty string. Because the last separator is used, a value containing '=' keeps only its
        /// final piece, and a multi-word value in the space form keeps only its last word.
        /// </summary>
        private string ExtrairValorCrossRope(string linha)
        {
            int valorIndex = linha.LastIndexOf('=');
            if (valorIndex >= 0)
            {
                return linha.Substring(valorIndex + 1).Trim();
            }
            
            int ultimoEspaco = linha.LastIndexOf(' ');
            if (ultimoEspaco >= 0)
            {
                return linha.Substring(ultimoEspaco + 1).Trim();
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Clears every input and the preview, so values missing from a loaded file do not carry
        /// over from the previous template.
        /// </summary>
        private void LimparCampos()
        {
            txtTipoTorre.Text = "";
            txtAlturaTotal.Text = "";
            txtBaseSuperior.Text = "";
            txtBaseInferior.Text = "";
            txtDistMastros.Text = "";
            txtMenorAltura.Text = "";
            txtMaiorAltura.Text = "";
            txtQuantAlturas.Text = "";
            txtVisualizacao.Text = "";
        }
    }
}
