/*
 * Turns tower dimensions typed into the window's text boxes into a table with one row per leg step
 * for each filled extension, shows the table, writes it with the inputs to a text file, and reads
 * such a file back into the boxes. The calculate button runs LerValoresDosCampos,
 * CalcularAnguloPerna, CalcularGabarito and ExibirResultado in that order, and they share state
 * through private fields. The file button needs MatrizGabarito to hold rows first. Saved numbers
 * use a comma decimal and are read back through ConverterParaDouble, which accepts a comma or a
 * dot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class CriarGabarito : Window
    {
        // Variáveis de estado
        private string TipoDaTorre = "";
        /// <summary>
        /// Parsed copies of the input boxes, set by LerValoresDosCampos on each calculation.
        /// CriarArquivoTexto writes these fields, not the current box text, so edits made after
        /// calculating are not saved until the next calculation.
        /// </summary>
        private double AltEntrePes;
        private double AlturaTotal;
        private double BaseSuperiorFrontal;
        private double BaseSuperiorLateral;
        private double BaseInferiorFrontal;
        private double BaseInferiorLateral;
        private double MenorAlturaEstrutura;
        private double MaiorAlturaEstrutura;
        private double TroncoComum;
        private double MenorPe;
        private double MaiorPe;
        private double Ext01;
        private double Ext02;
        private double Ext03;
        private double Ext04;
        private double Ext05;
        private double Ext06;
        /// <summary>
        /// Leg angle in degrees, set by CalcularAnguloPerna from the lower base sides. It is only
        /// displayed and saved and does not enter the row math.
        /// </summary>
        private double AnguloPerna;
        
        // Cálculos intermediários
        private double HTorre;
        /// <summary>
        /// Working values of the row loop are kept as fields. Each extension block in
        /// CalcularGabarito overwrites them, so after a run they hold the values of the last loop
        /// pass.
        /// </summary>
        private double larguraBase;
        private double Calc1Base;
        private double Calc2Pes;
        private double BaseSuperior;
        private double BaseInferior;
        private double TaxaBase;
        private double PesCalc;
        private double ExtAtual;
        
        /// <summary>
        /// Computed rows, grouped by extension box 01 to 06 and, within each group, by rising leg
        /// step. The list is cleared at the start of each calculation and read by ExibirResultado
        /// and CriarArquivoTexto.
        /// </summary>
        private List<GabaritoItem> MatrizGabarito = new List<GabaritoItem>();

        /// <summary>
        /// Makes sure the folder used for saving, and as the open dialog's start folder, exists
        /// before any button can be pressed.
        /// </summary>
        public CriarGabarito()
        {
            InitializeComponent();
            
            // Cria pasta Gabaritos se não existir
            string pastaGabaritos = ObterPastaGabaritos();
            // CreateDirectory also creates missing parent folders. An exception here is not
            // caught, so it propagates out of the constructor.
            if (!Directory.Exists(pastaGabaritos))
            {
                Directory.CreateDirectory(pastaGabaritos);
            }
        }

        /// <summary>
        /// Returns Globais.CaminhoGabaritosProjeto, or a fixed local folder when that setting is
        /// null, empty or whitespace.
        /// </summary>
        private string ObterPastaGabaritos()
        {
            string pastaGabaritos = Globais.CaminhoGabaritosProjeto;
            if (string.IsNullOrWhiteSpace(pastaGabaritos))
            {
                pastaGabaritos = @"D:\DropboxUsuario\Dropbox\Programacao_C\SECOES-CSHARP\SecaoLOC\SecaoLOC\Gabaritos";
            }

            return pastaGabaritos;
        }

        /// <summary>
        /// The four steps run in a fixed order because each reads fields set by the one before: the
        /// angle needs the lower bases, the table needs all inputs, and the display needs the angle
        /// and the rows. Any failure, such as text that is not a number, is reported in the catch
        /// and nothing after it runs.
        /// </summary>
        private void BtnCalcularGabarito_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lê valores dos campos
                LerValoresDosCampos();
                
                // Calcula ângulo da perna
                CalcularAnguloPerna();
                
                // Calcula gabarito
                CalcularGabarito();
                
                // Exibe resultado
                ExibirResultado();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao calcular gabarito: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the table from the last calculation. It checks only that rows exist, so a file
        /// loaded or boxes edited since then do not change what is written.
        /// </summary>
        private void BtnCriarArquivo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The table is empty when no calculation has run, when no extension box was
                // filled, or when every step fell below MenorPe.
                if (MatrizGabarito.Count == 0)
                {
                    MessageBox.Show("Calcule o gabarito primeiro!", "Aviso", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string pastaGabaritos = ObterPastaGabaritos();
                // The file name is the tower type from the last calculation plus .txt; an empty
                // type gives a file named just ".txt".
                string nomeArquivo = TipoDaTorre + ".txt";
                string caminhoCompleto = Path.Combine(pastaGabaritos, nomeArquivo);

                // Verifica se arquivo já existe
                if (File.Exists(caminhoCompleto))
                {
                    // No returns without writing; Yes falls through to CriarArquivoTexto, which
                    // replaces the file's contents.
                    var resultado = MessageBox.Show(
                        $"O arquivo {nomeArquivo} já existe. Deseja substituir?", 
                        "Arquivo Existente", 
                        MessageBoxButton.YesNo, 
                        MessageBoxImage.Question);
                    
                    if (resultado == MessageBoxResult.No)
                        return;
                }

                // Cria o arquivo
                CriarArquivoTexto(caminhoCompleto);
                
                MessageBox.Show($"Arquivo criado com sucesso:\n{caminhoCompleto}", "Sucesso", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao criar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies every box into its field. TipoDaTorre stays raw text, while numeric boxes go
        /// through ConverterParaDouble: a blank box becomes 0, and non-numeric text throws
        /// FormatException, which stops the calculation and leaves later fields unchanged.
        /// </summary>
        private void LerValoresDosCampos()
        {
            // Lê todos os campos e converte para double
            TipoDaTorre = txtTipoTorre.Text;
            AltEntrePes = ConverterParaDouble(txtAltEntrePes.Text);
            AlturaTotal = ConverterParaDouble(txtAlturaTotal.Text);
            BaseSuperiorFrontal = ConverterParaDouble(txtBaseSuperiorFrontal.Text);
            BaseSuperiorLateral = ConverterParaDouble(txtBaseSuperiorLateral.Text);
            BaseInferiorFrontal = ConverterParaDouble(txtBaseInferiorFrontal.Text);
            BaseInferiorLateral = ConverterParaDouble(txtBaseInferiorLateral.Text);
            MenorAlturaEstrutura = ConverterParaDouble(txtMenorAlturaEstrutura.Text);
            MaiorAlturaEstrutura = ConverterParaDouble(txtMaiorAlturaEstrutura.Text);
            TroncoComum = ConverterParaDouble(txtTroncoComum.Text);
            MenorPe = ConverterParaDouble(txtMenorPe.Text);
            MaiorPe = ConverterParaDouble(txtMaiorPe.Text);
            Ext01 = ConverterParaDouble(txtExt01.Text);
            Ext02 = ConverterParaDouble(txtExt02.Text);
            Ext03 = ConverterParaDouble(txtExt03.Text);
            Ext04 = ConverterParaDouble(txtExt04.Text);
            Ext05 = ConverterParaDouble(txtExt05.Text);
            Ext06 = ConverterParaDouble(txtExt06.Text);
        }

        /// <summary>
        /// Uses 45 when the two lower base sides are equal, which also covers both being 0 where
        /// the division would give NaN. Otherwise it takes the angle whose tangent is half the
        /// frontal side over half the lateral side. Example: frontal 6 and lateral 4 give atan(3 /
        /// 2) ≈ 0.983 rad ≈ 56.31°, and frontal 4 with lateral 6 gives about 33.69°.
        /// </summary>
        private void CalcularAnguloPerna()
        {
            if (BaseInferiorFrontal == BaseInferiorLateral)
            {
                AnguloPerna = 45; // 45 graus
            }
            else
            {
                double catetoOposto = BaseInferiorFrontal / 2;
                double catetoAdjacente = BaseInferiorLateral / 2;
                double anguloRadianos = Math.Atan(catetoOposto / catetoAdjacente);
                AnguloPerna = anguloRadianos * (180 / Math.PI); // Converte para graus
            }
        }

        /// <summary>
        /// Turns commas into dots and parses with the invariant culture, so "12,5" and "12.5" both
        /// give 12.5. Blank or whitespace text gives 0 instead of throwing; other non-numeric text
        /// throws FormatException.
        /// </summary>
        private double ConverterParaDouble(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return 0;
                
            valor = valor.Replace(",", ".");
            return double.Parse(valor, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds MatrizGabarito from the parsed fields. The top and bottom widths are the
        /// diagonals of the base rectangles, and TaxaBase is how much that diagonal grows per unit
        /// of AlturaTotal. Each filled extension box then runs the same stepping loop, so rows come
        /// out grouped by extension in box order.
        /// </summary>
        private void CalcularGabarito()
        {
            // Clearing first keeps a second calculation from appending to the rows of the first.
            MatrizGabarito.Clear();
            
            // Calcula base superior e inferior
            BaseSuperior = Math.Sqrt(Math.Pow(BaseSuperiorFrontal, 2) + Math.Pow(BaseSuperiorLateral, 2));
            BaseInferior = Math.Sqrt(Math.Pow(BaseInferiorFrontal, 2) + Math.Pow(BaseInferiorLateral, 2));
            // Example: upper sides 3 and 4 give BaseSuperior 5, lower sides 6 and 8 give
            // BaseInferior 10, and with AlturaTotal 50, TaxaBase is (10 − 5) / 50 = 0.1.
            TaxaBase = (BaseInferior - BaseSuperior) / AlturaTotal;

            // Para cada extensão vertical
            if (!string.IsNullOrWhiteSpace(txtExt01.Text))
            {
                Calc2Pes = 0;
                // Walks the leg step Calc2Pes up from 0 by AltEntrePes and adds a row for each
                // step at or above MenorPe. Example with MaiorAlturaEstrutura 60, AlturaTotal 50,
                // TroncoComum 20, Ext01 6, BaseSuperior 5, TaxaBase 0.1, AltEntrePes 3, MenorPe 0
                // and MaiorPe 9: steps 0, 3, 6 and 9 give heights 36, 39, 42 and 45 and widths
                // 7.6, 7.9, 8.2 and 8.5, and step 12 ends the loop.
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext01;
                    // The fixed part of the height (60 − 50 + 20 = 30 in the example); the next
                    // line adds the current step and the extension.
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    // The width is BaseSuperior plus TaxaBase times the sum of trunk, step and
                    // extension, so it grows linearly with each; in the example, 5 + 0.1 × 26 =
                    // 7.6.
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    // Steps below MenorPe are not stored but still advance Calc2Pes; with MenorPe
                    // 4 in the example, only steps 6 and 9 become rows.
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    // The stop tests look at the next step, so a step equal to MaiorPe is still
                    // recorded. If AltEntrePes is 0 the step never grows, and only the 50-pass cap
                    // ends the loop.
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    // This second stop can only trigger when MaiorPe is larger than
                    // MaiorAlturaEstrutura, since the test above already catches steps past
                    // MaiorPe.
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }

            // Repete para Ext02, Ext03, Ext04, Ext05, Ext06
            if (!string.IsNullOrWhiteSpace(txtExt02.Text))
            {
                // Same stepping as the Ext01 block with Ext02 as the extension; the step restarts
                // at 0 for each extension.
                Calc2Pes = 0;
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext02;
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }

            // Repete para Ext03, Ext04, Ext05, Ext06 (mesmo padrão)
            if (!string.IsNullOrWhiteSpace(txtExt03.Text))
            {
                // Same loop again for Ext03, so its rows follow all rows of Ext02.
                Calc2Pes = 0;
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext03;
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(txtExt04.Text))
            {
                // Ext04 rows, computed the same way and appended after those of Ext03.
                Calc2Pes = 0;
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext04;
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(txtExt05.Text))
            {
                // Ext05 rows, appended after those of Ext04.
                Calc2Pes = 0;
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext05;
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(txtExt06.Text))
            {
                // Ext06 rows, the last group in the table.
                Calc2Pes = 0;
                for (int i = 1; i <= 50; i++)
                {
                    ExtAtual = Ext06;
                    HTorre = MaiorAlturaEstrutura - AlturaTotal + TroncoComum;
                    HTorre = HTorre + Calc2Pes + ExtAtual;
                    Calc1Base = TroncoComum + Calc2Pes + ExtAtual;
                    larguraBase = BaseSuperior + (TaxaBase * Calc1Base);
                    PesCalc = Calc2Pes;
                    
                    if (PesCalc >= MenorPe)
                    {
                        MatrizGabarito.Add(new GabaritoItem
                        {
                            Altura = HTorre,
                            Largura = larguraBase,
                            Pe = PesCalc,
                            Extensao = ExtAtual
                        });
                    }
                    
                    if (PesCalc > MaiorPe)
                        PesCalc = AltEntrePes;
                    
                    Calc2Pes = Calc2Pes + AltEntrePes;
                    
                    if (Calc2Pes > MaiorPe)
                    {
                        Calc2Pes = 0;
                        break;
                    }
                    if (Calc2Pes > MaiorAlturaEstrutura)
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the display text from scratch: a header, the angle to two decimals, then one
        /// line per row from GabaritoItem.ToString, in MatrizGabarito order.
        /// </summary>
        private void ExibirResultado()
        {
            txtVisualizacao.Text = "GABARITO CALCULADO:\n\n";
            txtVisualizacao.Text += $"Ângulo Perna: {AnguloPerna:F2}°\n\n";
            
            foreach (var item in MatrizGabarito)
            {
                txtVisualizacao.Text += item.ToString() + "\n";
            }
        }

        /// <summary>
        /// Writes the layout that CarregarArquivoGabarito reads: the AUTOPORTANTE line it checks,
        /// one labeled line per input whose label it matches by prefix and whose value it takes
        /// after the last space, a blank line, then the rows. Extensions get no labeled line; the
        /// loader rebuilds them from the EXT values of the rows. Any existing file is replaced.
        /// </summary>
        private void CriarArquivoTexto(string caminhoCompleto)
        {
            using (StreamWriter writer = new StreamWriter(caminhoCompleto))
            {
                writer.WriteLine("AUTOPORTANTE");
                // The tower type is written as raw text, and the loader keeps only its last
                // space-separated word.
                writer.WriteLine($"Tipo da Torre              {TipoDaTorre}");
                writer.WriteLine($"Altura entre Pês           {FormatarDecimal(AltEntrePes)}");
                writer.WriteLine($"A - Altura Total           {FormatarDecimal(AlturaTotal)}");
                writer.WriteLine($"B - Base Superior Frontal  {FormatarDecimal(BaseSuperiorFrontal)}");
                writer.WriteLine($"C - Base Superior Lateral  {FormatarDecimal(BaseSuperiorLateral)}");
                writer.WriteLine($"D - Base inferior Frontal  {FormatarDecimal(BaseInferiorFrontal)}");
                writer.WriteLine($"E - Base Inferior Lateral  {FormatarDecimal(BaseInferiorLateral)}");
                writer.WriteLine($"Menor Altura da Estrutura  {FormatarDecimal(MenorAlturaEstrutura)}");
                writer.WriteLine($"Maior Altura da Estrutura  {FormatarDecimal(MaiorAlturaEstrutura)}");
                writer.WriteLine($"Tronco Comum               {FormatarDecimal(TroncoComum)}");
                writer.WriteLine($"Menor Pê                   {FormatarDecimal(MenorPe)}");
                writer.WriteLine($"Maior Pê                   {FormatarDecimal(MaiorPe)}");
                writer.WriteLine($"Angulo Perna               {FormatarDecimal(AnguloPerna)}");
                writer.WriteLine();
                
                // Escreve a matriz calculada
                foreach (var item in MatrizGabarito)
                {
                    writer.WriteLine(item.ToString());
                }
            }
        }

        /// <summary>
        /// Rounds to at most two decimals, drops trailing zeros and shows a comma as the separator:
        /// 3.14159 gives "3,14", 4.0 gives "4" and 2.5 gives "2,5". ConverterParaDouble turns these
        /// back into numbers.
        /// </summary>
        private string FormatarDecimal(double valor)
        {
            return valor.ToString("0.##").Replace(".", ",");
        }

        /// <summary>
        /// One table row. ToString gives the text used both on screen and in the file, and the
        /// loader finds the extension as the token after "EXT".
        /// </summary>
        private class GabaritoItem
        {
            public double Altura { get; set; }
            public double Largura { get; set; }
            public double Pe { get; set; }
            public double Extensao { get; set; }

            public override string ToString()
            {
                // Width keeps four decimals, height and step one, and the extension none, so an
                // extension of 6.4 is written and reloaded as 6. Number formatting follows the
                // current culture.
                return $"ALT {Altura:F1} LARG {Largura:F4} PE {Pe:F1} EXT {Extensao:F0}";
            }
        }

        /// <summary>
        /// Lets the user pick a .txt file, starting in the gabaritos folder; cancelling the dialog
        /// does nothing.
        /// </summary>
        private void BtnCarregarArquivo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Abre diálogo para selecionar arquivo
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Arquivos de texto (*.txt)|*.txt",
                    InitialDirectory = ObterPastaGabaritos(),
                    Title = "Selecionar arquivo de gabarito"
                };

                if (dialog.ShowDialog() == true)
                {
                    CarregarArquivoGabarito(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao carregar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the whole file, clears the form, and copies the text after each labeled line's
        /// last space into the matching box. Lines starting with ALT supply the extension values,
        /// and the display is then replaced with the file's rows. Only the boxes change; the fields
        /// and MatrizGabarito stay as the last calculation left them.
        /// </summary>
        private void CarregarArquivoGabarito(string caminhoArquivo)
        {
            try
            {
                string[] linhas = File.ReadAllLines(caminhoArquivo);
                
                // An empty file also fails this check. The form stays untouched on failure because
                // LimparCampos runs only afterwards.
                if (linhas.Length == 0 || !linhas[0].Contains("AUTOPORTANTE"))
                {
                    MessageBox.Show("Estrutura não é Autoportante - Selecione outra", 
                        "Tipo de Estrutura Inválido", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Limpa campos antes de carregar
                LimparCampos();

                // Holds distinct extension values in the order found. Duplicates are skipped
                // because each extension appears on many rows.
                List<double> extensoes = new List<double>();

                // Processa cada linha do arquivo
                foreach (string linha in linhas)
                {
                    // Labels are matched case-sensitively, so "ALT" row lines do not collide with
                    // "Altura entre Pês". These labels must stay identical to those
                    // CriarArquivoTexto writes.
                    if (linha.StartsWith("Tipo da Torre"))
                        txtTipoTorre.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Altura entre Pês"))
                        txtAltEntrePes.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("A - Altura Total"))
                        txtAlturaTotal.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("B - Base Superior Frontal"))
                        txtBaseSuperiorFrontal.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("C - Base Superior Lateral"))
                        txtBaseSuperiorLateral.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("D - Base inferior Frontal"))
                        txtBaseInferiorFrontal.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("E - Base Inferior Lateral"))
                        txtBaseInferiorLateral.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Menor Altura da Estrutura"))
                        txtMenorAlturaEstrutura.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Maior Altura da Estrutura"))
                        txtMaiorAlturaEstrutura.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Tronco Comum"))
                        txtTroncoComum.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Menor Pê"))
                        txtMenorPe.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Maior Pê"))
                        txtMaiorPe.Text = ExtrairValor(linha);
                    else if (linha.StartsWith("Angulo Perna"))
                        txtVisualizacao.Text += $"Ângulo Perna: {ExtrairValor(linha)}°\n\n";
                    else if (linha.StartsWith("ALT"))
                    {
                        // Extrai extensões das linhas ALT
                        string[] partes = linha.Split(' ');
                        // Splitting on single spaces gives tokens such as ALT, 36.0, LARG, 7.6000,
                        // PE, 0.0, EXT, 6. The token after the first EXT is taken as the
                        // extension.
                        for (int i = 0; i < partes.Length; i++)
                        {
                            if (partes[i] == "EXT")
                            {
                                double extensao = ConverterParaDouble(partes[i + 1]);
                                if (!extensoes.Contains(extensao))
                                    extensoes.Add(extensao);
                                break;
                            }
                        }
                    }
                }

                // Ordena extensões e preenche campos Ext01, Ext02, etc
                extensoes.Sort();
                // Sorted ascending, so the boxes fill from smallest to largest whatever order the
                // rows had.
                PreencherCamposExtensoes(extensoes);
                
                // Preenche área de visualização com todas as linhas ALT
                PreencherVisualizacaoGabarito(linhas);

                MessageBox.Show("Arquivo carregado com sucesso!", "Sucesso", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao processar arquivo: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears all six boxes first so a file with fewer extensions leaves no old values behind,
        /// then fills them in list order; values past the sixth are not shown. Example: extensions
        /// 3, 6 and 9 fill Ext01 to Ext03 and leave the rest blank, so CalcularGabarito skips those
        /// blocks.
        /// </summary>
        private void PreencherCamposExtensoes(List<double> extensoes)
        {
            // Limpa todos os campos de extensão
            txtExt01.Text = "";
            txtExt02.Text = "";
            txtExt03.Text = "";
            txtExt04.Text = "";
            txtExt05.Text = "";
            txtExt06.Text = "";
            
            // Preenche com as extensões encontradas (máximo 6)
            if (extensoes.Count > 0) txtExt01.Text = FormatarDecimal(extensoes[0]);
            if (extensoes.Count > 1) txtExt02.Text = FormatarDecimal(extensoes[1]);
            if (extensoes.Count > 2) txtExt03.Text = FormatarDecimal(extensoes[2]);
            if (extensoes.Count > 3) txtExt04.Text = FormatarDecimal(extensoes[3]);
            if (extensoes.Count > 4) txtExt05.Text = FormatarDecimal(extensoes[4]);
            if (extensoes.Count > 5) txtExt06.Text = FormatarDecimal(extensoes[5]);
        }

        /// <summary>
        /// Replaces the whole display with a header and the file's row lines exactly as stored,
        /// without recomputing them.
        /// </summary>
        private void PreencherVisualizacaoGabarito(string[] linhas)
        {
            // Mostra no painel de visualização todas as linhas ALT do arquivo
            txtVisualizacao.Text = "GABARITO CARREGADO:\n\n";
            
            foreach (string linha in linhas)
            {
                if (linha.StartsWith("ALT"))
                {
                    txtVisualizacao.Text += linha + "\n";
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text after the last space, or an empty string when the line has
        /// none. For "Tronco Comum               20" it returns "20"; a value that itself contains
        /// spaces comes back as its last word only.
        /// </summary>
        private string ExtrairValor(string linha)
        {
            // Extrai o valor depois do último espaço
            int indice = linha.LastIndexOf(' ');
            if (indice >= 0)
            {
                return linha.Substring(indice + 1).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Empties every input box, all six extension boxes and the display, so no value from an
        /// earlier file or calculation survives a load. The fields and MatrizGabarito are left as
        /// they are.
        /// </summary>
        private void LimparCampos()
        {
            // Limpa todos os campos do formulário
            txtTipoTorre.Text = "";
            txtAltEntrePes.Text = "";
            txtAlturaTotal.Text = "";
            txtBaseSuperiorFrontal.Text = "";
            txtBaseSuperiorLateral.Text = "";
            txtBaseInferiorFrontal.Text = "";
            txtBaseInferiorLateral.Text = "";
            txtMenorAlturaEstrutura.Text = "";
            txtMaiorAlturaEstrutura.Text = "";
            txtTroncoComum.Text = "";
            txtMenorPe.Text = "";
            txtMaiorPe.Text = "";
            txtExt01.Text = "";
            txtExt02.Text = "";
            txtExt03.Text = "";
            txtExt04.Text = "";
            txtExt05.Text = "";
            txtExt06.Text = "";
            txtVisualizacao.Text = "";
        }
    }
}
