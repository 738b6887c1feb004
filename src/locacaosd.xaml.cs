/*
 * Shows one tower's foundation location in a WPF window with three views: a 3D plan of the four
 * leg terrain sections with the line axis, a 2D profile of the same legs, and magenta template
 * points taken from the global gabarito list filtered by extension. On load the window draws the
 * plan and profile, fills the height and leg combo boxes from GlobaisSecoes, and then wires
 * selection and text events so that each change reruns RedesenharGabarito. Leg outcrop values come
 * from CalcularCotasPontos, which places four leg points around the tower centre and interpolates
 * their ground level on the TIN triangles. That call reads GlobaisSecoes.LarguraAtual, so the
 * width must be set first, and it sets GlobaisSecoes.CotaPCTorre for its caller to read
 * afterwards. Computed leg levels and widths wait in _valoresPendentes and are written into the
 * shared matrix row, together with the combo and text values, only when Salvar succeeds, which
 * then closes the window.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace JalsaFen
{
    public partial class LocacaoSD : Window
    {
        /// <summary>
        /// Matrix that CalcularCotasPontos reads the axis coordinates from (columns 6 to 10). The
        /// full constructor assigns it the same array as _matrizdeDadosPrincipal, so values written
        /// on save are also visible here.
        /// </summary>
        private readonly double[,] _matrizdeDados;
        /// <summary>
        /// TIN triangles that InterpoladorTIN uses to get the ground level at each computed leg
        /// point.
        /// </summary>
        private readonly List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> _triangulos;
        /// <summary>
        /// Ground levels along each leg section, drawn in the plan. Each list must have the same
        /// count as its matching GlobaisSecoes.PlantaP3..P6 coordinate list, or the plan is not
        /// drawn.
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3, _cotaP4, _cotaP5, _cotaP6;
        /// <summary>
        /// Ground levels for the profile view, one list per leg. DesenharPerfil takes the minimum
        /// and maximum of all four, so none of them may be empty.
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3p, _cotaP4p, _cotaP5p, _cotaP6p;

        /// <summary>
        /// Tower number, type, base height and position. The position is used as the plan origin,
        /// the marker sphere and the centre of the axis line.
        /// </summary>
        private readonly TorreInfo _info;
        /// <summary>
        /// Point behind the tower. It is passed to DesenharLinhaDeEixo, which builds the line from
        /// the tower and vante points.
        /// </summary>
        private readonly Point3D _pontoEstruturaAnterior;
        /// <summary>
        /// Point ahead of the tower. The direction from the tower to this point sets the axis line
        /// direction and its arrow.
        /// </summary>
        private readonly Point3D _pontoEstruturaVante;
        /// <summary>
        /// Row of the principal matrix that BtSalvar_Click writes to. Saving refuses any value
        /// outside 0..rows-1.
        /// </summary>
        private readonly int _linhaMatriz;
        private readonly double[,] _matrizdeDadosPrincipal; // referência para escrever de volta
        private string[,] _matrizTextos;                    // textos opcionais: usado aqui para salvar PE textual
        // Cotas e larguras calculadas dos pés (coluna → valor), gravadas na matriz principal somente ao Salvar
        private readonly Dictionary<int, double> _valoresPendentes = new();

        /// <summary>
        /// Full constructor. It stores every input, rejecting nulls for all of them except the text
        /// matrix, and defers drawing to the Loaded event.
        /// </summary>
        public LocacaoSD(
            IReadOnlyList<double> cotaP3, IReadOnlyList<double> cotaP4, IReadOnlyList<double> cotaP5, IReadOnlyList<double> cotaP6,
            IReadOnlyList<double> cotaP3p, IReadOnlyList<double> cotaP4p, IReadOnlyList<double> cotaP5p, IReadOnlyList<double> cotaP6p,
            TorreInfo info, Point3D pontoEstruturaAnterior, Point3D pontoEstruturaVante, double[,] matrizdeDados, string[,] matrizTextos,
            List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> triangulos, int linhaMatriz)
        {
            // Runs first so that the named XAML controls exist before anything touches them.
            InitializeComponent();

            // validações de entrada
            _cotaP3 = cotaP3 ?? throw new ArgumentNullException(nameof(cotaP3));
            _cotaP4 = cotaP4 ?? throw new ArgumentNullException(nameof(cotaP4));
            _cotaP5 = cotaP5 ?? throw new ArgumentNullException(nameof(cotaP5));
            _cotaP6 = cotaP6 ?? throw new ArgumentNullException(nameof(cotaP6));
            _cotaP3p = cotaP3p ?? throw new ArgumentNullException(nameof(cotaP3p));
            _cotaP4p = cotaP4p ?? throw new ArgumentNullException(nameof(cotaP4p));
            _cotaP5p = cotaP5p ?? throw new ArgumentNullException(nameof(cotaP5p));
            _cotaP6p = cotaP6p ?? throw new ArgumentNullException(nameof(cotaP6p));

            _info = info ?? throw new ArgumentNullException(nameof(info));
            _pontoEstruturaAnterior = pontoEstruturaAnterior;
            _pontoEstruturaVante = pontoEstruturaVante;
            _matrizdeDados = matrizdeDados ?? throw new ArgumentNullException(nameof(matrizdeDados));
            _matrizTextos = matrizTextos; // pode ser null se chamado sem textos
            _triangulos = triangulos ?? throw new ArgumentNullException(nameof(triangulos));
            
            // Same array reference as _matrizdeDados, so writes made on save change the caller's
            // matrix directly.
            _matrizdeDadosPrincipal = matrizdeDados;
            _linhaMatriz = linhaMatriz;
            
            // Example: Numero "T12" and Tipo "SD" give the title "Torre T12 — SD".
            Title = $"Torre {_info.Numero} — {_info.Tipo}";

            // Drawing waits for Loaded because DesenharPerfil reads the profile control's
            // ActualWidth and ActualHeight, which are zero before the first layout pass.
            Loaded += LocacaoSD_Loaded;
        }
        
        /// <summary>
        /// Parameterless constructor with empty data. It does not subscribe Loaded, so nothing is
        /// drawn, and it leaves the principal and text matrices null, so Salvar stops at its first
        /// check.
        /// </summary>
        public LocacaoSD()
        {
            InitializeComponent();

            // Inicializa todos os campos com valores neutros ou vazios
            _cotaP3 = new List<double>();
            _cotaP4 = new List<double>();
            _cotaP5 = new List<double>();
            _cotaP6 = new List<double>();
            _cotaP3p = new List<double>();
            _cotaP4p = new List<double>();
            _cotaP5p = new List<double>();
            _cotaP6p = new List<double>();

            // Placeholder tower with zero coordinates and height, used to fill the title-free
            // empty window.
            _info = new TorreInfo("N/A", "N/A", 0, 0, 0, 0, 0, 0); // Valores padrão para TorreInfo
            _pontoEstruturaAnterior = new Point3D(0, 0, 0);
            _pontoEstruturaVante = new Point3D(0, 0, 0);
            _matrizdeDados = new double[0, 0]; // Matriz vazia
            _triangulos = new List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)>();
        }

        /// <summary>
        /// Draws plan, profile and template in that order, then clears the four reference radio
        /// buttons so the user must choose one before saving.
        /// </summary>
        private void LocacaoSD_Loaded(object sender, RoutedEventArgs e)
        {
            DesenharPlanta();
            DesenharPerfil();

            CarregarDesenharGabarito();
            RbPeA.IsChecked = false;
            RbPeB.IsChecked = false;
            RbPeC.IsChecked = false;
            RbPeD.IsChecked = false;
        }
        
        #region "Clique dos botões"
        /// <summary>
        /// Writes every edited value into row _linhaMatriz of the principal matrix and closes the
        /// window. Any exception is shown as a message and the window stays open.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null only when the window came from the parameterless constructor.
                if (_matrizdeDadosPrincipal == null)
                {
                    MessageBox.Show("Matriz de dados principal não está disponível para salvar.");
                    return;
                }

                // valida índice de linha
                int totalLinhas = _matrizdeDadosPrincipal.GetLength(0);
                // Example: with 40 rows, indices 0 to 39 are accepted and 40 is rejected before
                // any write.
                if (_linhaMatriz < 0 || _linhaMatriz >= totalLinhas)
                {
                    MessageBox.Show("Índice de linha da matriz inválido.");
                    return;
                }
                
                // Capturar valor do RadioButton selecionado
                var peSelecionado = ObterPeReferenciaSelecionado();
                // Saving requires one of A to D to be chosen, because column 28 and the text
                // column 27 both come from that choice.
                if (string.IsNullOrEmpty(peSelecionado))
                {
                    MessageBox.Show("Por favor, selecione um Pé de Referência (A, B, C ou D).", 
                        "Pé de Referência não selecionado", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Warning);

                    // Leaves the radio group unchecked after the warning so the user picks again.
                    RbPeA.IsChecked = false;
                    RbPeB.IsChecked = false;
                    RbPeC.IsChecked = false;
                    RbPeD.IsChecked = false;
    
                    return;
                }

                
                // Cotas e larguras calculadas dos pés
                foreach (var (coluna, valor) in _valoresPendentes)
                    _matrizdeDadosPrincipal[_linhaMatriz, coluna] = valor;

                // Salva nas matrizes
                if (RbPeA.IsChecked == true) _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 29];
                // These copies must run after the pending values are written, because columns 29
                // to 32 may have just been filled with the newly computed leg levels. Example:
                // reference B copies column 30 into column 28.
                if (RbPeB.IsChecked == true) _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 30];
                if (RbPeC.IsChecked == true) _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 31];
                if (RbPeD.IsChecked == true) _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 32];
                
                // salva coluna de texto se existir (coluna 27 = PE referência textual)
                if (_matrizTextos != null)
                {
                    // Only written when a text matrix was given; the constructor accepts null for
                    // it.
                    _matrizTextos[_linhaMatriz, 27] = peSelecionado;
                }


                // Pega valores direto dos ComboBox diretamente
                // index 5: Referencia da TORRE
                if (TxtAlturaTorre.SelectedItem is double alturaTorreCombo)
                {
                    // Only written when the combo holds a double. With no selection the existing
                    // value in column 5 is kept.
                    _matrizdeDadosPrincipal[_linhaMatriz, 5] = alturaTorreCombo;
                }

                // Parse Extensão Principal
                double extensao;
                // Column 25 keeps its old value if the text does not parse in the current culture.
                if (double.TryParse(TxtExtensao.Text, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.CurrentCulture, out extensao))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 25] = extensao;
                }

                // Para cada ComboBox de Pé: pega SelectedItem (double) e salva na linha correspondente
                // Índices: 17 a 20
                // Índices: 21 a 24

                if (CmbPeA.SelectedItem is double peA)
                {
                    // Leg A's chosen size goes to column 17. Its outcrop text goes to column 21,
                    // and only if it parses; legs B, C and D follow the same pattern with columns
                    // 18/22, 19/23 and 20/24.
                    _matrizdeDadosPrincipal[_linhaMatriz, 17] = peA;

                    double valueA;
                    if (double.TryParse(TxtPeA.Text, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.CurrentCulture, out valueA))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 21] = valueA;
                    }
                }

                if (CmbPeB.SelectedItem is double peB)
                {
                    // Leg B: size in column 18, outcrop in column 22.
                    _matrizdeDadosPrincipal[_linhaMatriz, 18] = peB;

                    double valueB;
                    if (double.TryParse(TxtPeB.Text, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.CurrentCulture, out valueB))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 22] = valueB;
                    }
                }

                if (CmbPeC.SelectedItem is double peC)
                {
                    // Leg C: size in column 19, outcrop in column 23.
                    _matrizdeDadosPrincipal[_linhaMatriz, 19] = peC;

                    double valueC;
                    if (double.TryParse(TxtPeC.Text, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.CurrentCulture, out valueC))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 23] = valueC;
                    }
                }

                if (CmbPeD.SelectedItem is double peD)
                {
                    // Leg D: size in column 20, outcrop in column 24.
                    _matrizdeDadosPrincipal[_linhaMatriz, 20] = peD;

                    double valueD;
                    if (double.TryParse(TxtPeD.Text, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.CurrentCulture, out valueD))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 24] = valueD;
                    }
                }

                // Parse Extensão
                double extensaoSCT;
                // Parses the same extension text again and writes it to column 25 again.
                if (double.TryParse(TxtExtensao.Text, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.CurrentCulture, out extensaoSCT))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 25] = extensaoSCT;
                }

                // Parse Elevação
                double elevacao;
                if (double.TryParse(TxtElevacao.Text, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.CurrentCulture, out elevacao))
                {
                    // Elevation goes to column 26 only when the text parses.
                    _matrizdeDadosPrincipal[_linhaMatriz, 26] = elevacao;
                }

                // Reached only after every write, so a failure partway leaves the window open with
                // some columns already changed.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar locação: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the letter of the first checked radio button, testing A, B, C and D in that
        /// order, or null when none is checked.
        /// </summary>
        private string ObterPeReferenciaSelecionado()
        {
            if (RbPeA.IsChecked == true) return "A";
            if (RbPeB.IsChecked == true) return "B";
            if (RbPeC.IsChecked == true) return "C";
            if (RbPeD.IsChecked == true) return "D";
            return null; // nenhum selecionado
        }

        #endregion

        #region "Desenhar a planta"

        /// <summary>
        /// Builds the 3D plan. It clears the viewport, adds lights and a grid at the tower, draws
        /// one tube per leg section with its name at the last point, then marks the tower and draws
        /// the axis line.
        /// </summary>
        private void DesenharPlanta()
        {
            // valida as divisões
            if (GlobaisSecoes.PlantaP3 == null || GlobaisSecoes.PlantaP3.Count < 2)
            {
                MessageBox.Show("Listas de planta vazias ou com poucos pontos. Verifique se os dados foram calculados.");
                return;
            }

            // Each ground-level list must pair one to one with its XY list, because DesenharEixo3D
            // joins them by index.
            if (_cotaP3.Count != GlobaisSecoes.PlantaP3.Count ||
                _cotaP4.Count != GlobaisSecoes.PlantaP4.Count ||
                _cotaP5.Count != GlobaisSecoes.PlantaP5.Count ||
                _cotaP6.Count != GlobaisSecoes.PlantaP6.Count)
            {
                MessageBox.Show("Erro: As listas de cotas e coordenadas XY têm tamanhos diferentes.");
                return;
            }

            // Clearing first keeps repeated calls from stacking visuals; lights are added back
            // because the clear also removes them.
            ViewportPlanta.Children.Clear();
            ViewportPlanta.Children.Add(new DefaultLights());

            // Legs 1 and 3 are drawn in red and legs 2 and 4 in blue. The keys are the leg names
            // that label each tube.
            var dados = new Dictionary<string, (IReadOnlyList<(double x, double y)> pontos, IReadOnlyList<double> cotas, Color cor)>
            {
                { GlobaisSecoes.NPe01, (GlobaisSecoes.PlantaP3, _cotaP3, Colors.Red) },
                { GlobaisSecoes.NPe02, (GlobaisSecoes.PlantaP4, _cotaP4, Colors.Blue) },
                { GlobaisSecoes.NPe03, (GlobaisSecoes.PlantaP5, _cotaP5, Colors.Red) },
                { GlobaisSecoes.NPe04, (GlobaisSecoes.PlantaP6, _cotaP6, Colors.Blue) }
            };

            // Define posição base (posição inicial do eixo)
            var posicao = new Point3D(_info.X, _info.Y, _info.Z);

            // Grid base
            var grid = new GridLinesVisual3D
            {
                Width = 100,
                Length = 100,
                MinorDistance = 5,
                MajorDistance = 10,
                Thickness = 0.05,
                Fill = Brushes.LightGray
            };

            // Move a grid para a posição da estrutura de locação
            grid.Transform = new TranslateTransform3D(posicao.X, posicao.Y, posicao.Z);
            // The 100 by 100 grid, with 5-unit minor and 10-unit major lines, is centred on the
            // tower by the translation.
            ViewportPlanta.Children.Add(grid);

            // Desenha eixos 3D para cada diferença de pé
            foreach (var kvp in dados)
            {
                string nomePe = kvp.Key;
                var (pontosXY, cotasZ, cor) = kvp.Value;

                DesenharEixo3D(pontosXY, cotasZ, cor);

                // Adiciona label próximo ao último ponto
                var ultimoXY = pontosXY[pontosXY.Count - 1];
                double ultimoZ = cotasZ[cotasZ.Count - 1];
                // The label floats 0.5 above the section's last point so it does not sit inside
                // the tube.
                AdicionarLabel(ultimoXY.x, ultimoXY.y, ultimoZ + 0.5, nomePe, cor);
            }

            // Marca a posição da estrutura com uma esfera
            var pontoTorre = new Point3D(_info.X, _info.Y, _info.Z);
            // Red sphere of radius 0.2 at the tower, with its number shown 0.5 above it.
            ViewportPlanta.Children.Add(new SphereVisual3D { Center = pontoTorre, Radius = 0.2, Material = MaterialHelper.CreateMaterial(Colors.Red) });
            ViewportPlanta.Children.Add(new BillboardTextVisual3D
            {
                Text = _info.Numero,
                Position = new Point3D(_info.X, _info.Y, _info.Z + 0.5),
                Foreground = Brushes.Black,
                FontSize = 14
            });

            // Axis line through the tower in the vante direction.
            DesenharLinhaDeEixo(_pontoEstruturaAnterior, pontoTorre, _pontoEstruturaVante);

            // A duration of 0 fits the camera to the scene at once, with no animation.
            ViewportPlanta.ZoomExtents(0);
        }


        /// <summary>
        /// Draws one leg section as a 0.3-diameter tube through points made by pairing each XY with
        /// the Z at the same index. Fewer than two points draws nothing; mismatched counts show an
        /// error and draw nothing.
        /// </summary>
        private void DesenharEixo3D(IReadOnlyList<(double x, double y)> pontosXY, IReadOnlyList<double> cotasZ, Color cor)
        {
            if (pontosXY == null || pontosXY.Count < 2 || cotasZ == null || cotasZ.Count < 2)
                return;

            if (pontosXY.Count != cotasZ.Count)
            {
                MessageBox.Show($"Erro: Tamanhos diferentes entre pontosXY ({pontosXY.Count}) e cotasZ ({cotasZ.Count})");
                return;
            }

            // Example: XY (1,2),(3,4) with levels 10, 11 gives the path (1,2,10),(3,4,11).
            var pontos3D = new Point3DCollection();

            // Cria pontos 3D com base nos pontos XY e suas respectivas cotas Z
            for (int i = 0; i < pontosXY.Count; i++)
            {
                var (x, y) = pontosXY[i];
                double z = cotasZ[i];  // Cota vinda diretamente da lista
                pontos3D.Add(new Point3D(x, y, z));
            }

            // Cria o tubo (eixo em 3D)
            ViewportPlanta.Children.Add(new TubeVisual3D
            {
                Path = pontos3D,
                Diameter = 0.3,
                ThetaDiv = 12,
                Fill = new SolidColorBrush(cor)
            });
        }


        /// <summary>
        /// Adds a text that always faces the camera, in the leg's colour, at the given 3D position.
        /// </summary>
        private void AdicionarLabel(double x, double y, double z, string texto, Color cor)
        {
            ViewportPlanta.Children.Add(new BillboardTextVisual3D
            {
                Text = texto,
                Position = new Point3D(x, y, z),
                Foreground = new SolidColorBrush(cor),
                FontSize = 12
            });
        }


        /// <summary>
        /// Draws a 40-unit black line centred on the tower along the tower-to-vante direction, with
        /// a red arrow at the vante end. A horizontal tower-to-vante distance under 0.001 draws
        /// nothing, since no direction can be found.
        /// </summary>
        private void DesenharLinhaDeEixo(Point3D pRe, Point3D pTorre, Point3D pVante)
        {
            double dx = pVante.X - pTorre.X;
            double dy = pVante.Y - pTorre.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 0.001) return;

            // Unit direction. Example: tower (0,0) and vante (30,40) give length 50 and unit (0.6,
            // 0.8), so the ends are (12,16) and (-12,-16).
            double ux = dx / length;
            double uy = dy / length;
            double extensao = 20;

            var pontoAlem = new Point3D(
                pTorre.X + ux * extensao,
                pTorre.Y + uy * extensao,
                pTorre.Z);

            var pontoAquem = new Point3D(
                pTorre.X - ux * extensao,
                pTorre.Y - uy * extensao,
                pTorre.Z);

            // LinesVisual3D joins points in pairs, so the tower is listed twice to form the two
            // segments aquem→tower and tower→alem.
            var pontosLinha = new Point3DCollection
            {
                pontoAquem,
                pTorre,
                pTorre,
                pontoAlem
            };

            var linha = new LinesVisual3D
            {
                Points = pontosLinha,
                Thickness = 3,
                Color = Colors.Black
            };

            ViewportPlanta.Children.Add(linha);

            // Seta de saída
            double baseSeta = 3;
            
            //posição logo atrás da ponta, para a cauda
            var p1 = new Point3D(
                pontoAlem.X - ux * baseSeta,
                pontoAlem.Y - uy * baseSeta,
                pontoAlem.Z);

            var p2 = pontoAlem; // ponta da seta

            ViewportPlanta.Children.Add(new ArrowVisual3D
            {
                Point1 = p1,
                Point2 = p2,
                Diameter = 0.5,
                ThetaDiv = 12,
                Fill = Brushes.Red
            });
        }
        #endregion

        #region "Desenhar o perfil"

        /// <summary>
        /// Fills the 2D profile control with one series per leg and sets its vertical range from
        /// all four lists, with a 1-unit margin. It then asks the control to redraw.
        /// </summary>
        private void DesenharPerfil()
        {
            PerfilViewControl.Perfis.Clear();

            var especificacoes = new Dictionary<string, (IReadOnlyList<double>, Color)>
            {
                { GlobaisSecoes.NPe01, (_cotaP3p, Colors.Red) },
                { GlobaisSecoes.NPe02, (_cotaP4p, Colors.Blue) },
                { GlobaisSecoes.NPe03, (_cotaP5p, Colors.Red) },
                { GlobaisSecoes.NPe04, (_cotaP6p, Colors.Blue) }
            };

            // Calcula os mínimos e máximos de uma vez (mais eficiente)
            double cotaMin = new[] { _cotaP3p.Min(), _cotaP4p.Min(), _cotaP5p.Min(), _cotaP6p.Min() }.Min() - 1;
            double cotaMax = new[] { _cotaP3p.Max(), _cotaP4p.Max(), _cotaP5p.Max(), _cotaP6p.Max() }.Max() + 1;

            // Ajuste global simples
            PerfilViewControl.LarguraMaxima = GlobaisSecoes.MaiorLarguraDXF;
            // Horizontal extent comes from the widest DXF width kept in GlobaisSecoes.
            PerfilViewControl.CotaMinima = cotaMin;
            PerfilViewControl.CotaMaxima = cotaMax;
            PerfilViewControl.NumeroTorre = _info.Numero;

            // Centraliza a origem no canvas (centro do canvas = largura/2, altura/2)
            PerfilViewControl.OrigemTela = new Point(
                PerfilViewControl.ActualWidth / 2,
                PerfilViewControl.ActualHeight / 2);

            // Popula os perfis com x em metros (distância) e y em cota
            foreach (var kvp in especificacoes)
            {
                string nomePe = kvp.Key;
                var (cotas, cor) = kvp.Value;

                // One point cannot form a line, so such a leg is left out of Perfis.
                if (cotas == null || cotas.Count < 2)
                    continue; // Pula se não há pontos suficientes

                // Gera X como índice da cota (0, 1, 2, ...) que representa a progressão no perfil
                // Assim, o perfil se desenha da esquerda para a direita conforme avança na estrutura
                List<double> distancias = new List<double>(cotas.Count);
                for (int i = 0; i < cotas.Count; i++)
                {
                    // Example: four levels get X values 0, 1, 2, 3, whatever the real spacing
                    // between them.
                    distancias.Add(i); // Índice como pseudo-distância para desenhar
                }

                // Keyed by leg name, so a second call replaces each series instead of adding a new
                // one.
                PerfilViewControl.Perfis[nomePe] = (distancias, cotas.ToList(), cor);
            }


            PerfilViewControl.Atualizar();
        }
        
        /// <summary>
        /// Fits the profile view to its content.
        /// </summary>
        private void ZoomExtents_Click(object sender, RoutedEventArgs e)
        {
            PerfilViewControl.ZoomExtents();
        }



        #endregion

        #region "Gabarito em magenta"
        
        /// <summary>
        /// Fills the type, extension, height and leg controls from the global template lists, then
        /// subscribes the change handlers and runs the first outcrop and template calculation. Both
        /// lists must be non-empty, otherwise it warns and stops with nothing filled.
        /// </summary>
        private void CarregarDesenharGabarito()
        {
            // Validação para ListagemGabarito
            if (GlobaisSecoes.ListagemGabarito == null || GlobaisSecoes.ListagemGabarito.Count == 0)
            {
                MessageBox.Show("ListagemGabarito está vazia. Verifique o carregamento do gabarito.");
                return;
            }

            // Validação para ListaExtensaoAtual
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual está vazia. Verifique o filtro pela extensão (EXT).");
                return;
            }
            
            TxtTorreTipo.Text = GlobaisSecoes.TIPOSC;
            
            // The extension shown is the EXT of the first filtered row, with up to three decimals,
            // for example 2.5 shows as "2.5".
            double extenSeleci = GlobaisSecoes.ListaExtensaoAtual.First().EXT;
            TxtExtensao.Text = extenSeleci.ToString("0.###");
            
            // Popula ComboBox de altura com base na ListagemGabarito
            var alturasDisponiveis = GlobaisSecoes.ListagemGabarito
                .Select(g => g.Altura)
                .Distinct()
                .OrderBy(a => a)
                .ToList();
            
            // Heights are unique and sorted ascending. The tower's own height is preselected when
            // it is in the list, otherwise the smallest one.
            TxtAlturaTorre.ItemsSource = alturasDisponiveis;

            // Seleciona o item correspondente ao _info.Altura se existir
            if (alturasDisponiveis.Contains(_info.Altura))
                TxtAlturaTorre.SelectedItem = _info.Altura;
            else
                TxtAlturaTorre.SelectedIndex = alturasDisponiveis.Count > 0 ? 0 : -1;
            
            // Popula os ComboBox de pé com base na extensão da torre
            var pesDisponiveisExtensao = GlobaisSecoes.ListaExtensaoAtual
                .Select(g => g.PE)
                .Distinct()
                .OrderBy(p => p)
                .ToList();
            // All four leg combos share one sorted list of distinct leg sizes from the current
            // extension.
            CmbPeA.ItemsSource = pesDisponiveisExtensao;
            CmbPeB.ItemsSource = pesDisponiveisExtensao;
            CmbPeC.ItemsSource = pesDisponiveisExtensao;
            CmbPeD.ItemsSource = pesDisponiveisExtensao;

            // Seleciona o item correspondente ao GlobaisSecoes.PeTorre se existir
            if (pesDisponiveisExtensao.Contains(GlobaisSecoes.PeTorre))
            {
                // Every leg starts on GlobaisSecoes.PeTorre when that size exists for this
                // extension, otherwise on the smallest size.
                CmbPeA.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeB.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeC.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeD.SelectedItem = GlobaisSecoes.PeTorre;
            }
            else if (pesDisponiveisExtensao.Count > 0)
            {
                CmbPeA.SelectedIndex = 0;
                CmbPeB.SelectedIndex = 0;
                CmbPeC.SelectedIndex = 0;
                CmbPeD.SelectedIndex = 0;
            }
            
            // Cleared again here so the initial combo setup leaves no reference leg chosen.
            RbPeA.IsChecked = false;
            RbPeB.IsChecked = false;
            RbPeC.IsChecked = false;
            RbPeD.IsChecked = false;

            // Atualiza os afloramentos
            TxtAlturaTorre.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeA.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeB.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeC.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeD.SelectionChanged += ComboBoxPe_SelectionChanged;
            TxtElevacao.TextChanged += TxtElevacao_TextChanged;

            // Atualiza os afloramentos e o gabarito
            RecalcularAfloramentos();
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();
            AtualizarAfloramentos();
        }
        
        /// <summary>
        /// Any edit of the elevation text redraws the template and recomputes the outcrops.
        /// </summary>
        private void TxtElevacao_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            RedesenharGabarito();
        }
        
        /// <summary>
        /// Recomputes the outcrop texts and the magenta points only. It does not refresh the
        /// selected-leg markers or the pending save values.
        /// </summary>
        private void AlturaOuPe_Changed(object sender, SelectionChangedEventArgs e)
        {
            RecalcularAfloramentos();
            DesenharGabaritoMagenta();
        }
        
        /// <summary>
        /// Writes each leg's outcrop, from CalcularAfloramento, with up to two decimals. A leg with
        /// no size selected gets an empty text. Nothing is done without a selected height.
        /// </summary>
        private void RecalcularAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem == null) return;

            double altura = (double)TxtAlturaTorre.SelectedItem;

            var peA = CmbPeA.SelectedItem as double?;
            var peB = CmbPeB.SelectedItem as double?;
            var peC = CmbPeC.SelectedItem as double?;
            var peD = CmbPeD.SelectedItem as double?;

            // Atualiza os textboxes de Afloramento do Pés.
            TxtPeA.Text = peA.HasValue ? CalcularAfloramento(altura, peA.Value, "A").ToString("0.##") : "";
            TxtPeB.Text = peB.HasValue ? CalcularAfloramento(altura, peB.Value, "B").ToString("0.##") : "";
            TxtPeC.Text = peC.HasValue ? CalcularAfloramento(altura, peC.Value, "C").ToString("0.##") : "";
            TxtPeD.Text = peD.HasValue ? CalcularAfloramento(altura, peD.Value, "D").ToString("0.##") : "";
        }
        
        /// <summary>
        /// Outcrop used by AtualizarAfloramentos. It is the tower height minus the template row
        /// height, plus the centre level minus the leg's ground level, plus the elevation. It also
        /// stores that leg's top level and width in _valoresPendentes for saving.
        /// </summary>
        private double CalcularAfloramentoNovo(double altura, double pe, string nomePe)
        {
            double altTorre = altura;

            // Uses the combo's text as the height when it parses, otherwise the height passed in.
            if (double.TryParse(TxtAlturaTorre.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var valorAlturaCorrigido))
                altTorre = valorAlturaCorrigido;
            
            double elev = 0;
            if (double.TryParse(TxtElevacao.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var valorElevacao))
            {
                elev = valorElevacao;
            }
            
            // Matches on leg size alone within the current extension, taking the first row with
            // that size whatever its height.
            var dado = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == pe);
            if (dado == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe} WAS");
                return 0;
            }
            
            // SALVA A LARGURA PARA SER USADA NO CÁLCULO DO PONTO INFERIOR
            // ------------------------------------------
            GlobaisSecoes.LarguraAtual = dado.Largura;
            // ------------------------------------------

            double alturaTorre = dado.Altura;

            var tuplaCotas = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);
            double cQA = tuplaCotas.cQA;
            double cQB = tuplaCotas.cQB;
            double cQC = tuplaCotas.cQC;
            double cQD = tuplaCotas.cQD;

            double valorPe = nomePe switch
            {
                "A" => cQA,
                "B" => cQB,
                "C" => cQC,
                "D" => cQD,
                _ => 0
            };

            // Read after CalcularCotasPontos, which has just stored column 8 of the clicked row
            // here.
            double cotaPCT = GlobaisSecoes.CotaPCTorre;

            // Example: height 30, row height 27, centre level 100, leg ground 98.5, elevation 0
            // gives Af = 3 + 1.5 = 4.5, and the leg top saved is 98.5 + 4.5 = 103.
            double Af = altTorre - alturaTorre + cotaPCT - valorPe + elev;
            
            // *** Salva SOMENTE nas colunas do pé calculado ***
            if (nomePe == "A")
            {
                _valoresPendentes[29] = cQA + Af; // Salva o valor em Coluna O (Z - PE A)
                _valoresPendentes[35] = GlobaisSecoes.LarguraAtual;  // salva a distância
            }
            if (nomePe == "B")
            {
                _valoresPendentes[30] = cQB + Af; // Salva o valor em Coluna P (Z - PE B)
                _valoresPendentes[36] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "C")
            {
                _valoresPendentes[31] = cQC + Af; // Salva o valor em Coluna Q (Z - PE C)
                _valoresPendentes[37] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "D")
            {
                _valoresPendentes[32] = cQD + Af; // Salva o valor em Coluna R (Z - PE D)
                _valoresPendentes[38] = GlobaisSecoes.LarguraAtual;
            }


            return Af;
        }

        /// <summary>
        /// Outcrop used by RecalcularAfloramentos: centre level minus the leg's ground level plus
        /// the elevation. Example: 100 - 98.5 + 0.2 = 1.7. It returns 0, after a message, when the
        /// list is empty or has no row with this height and leg size.
        /// </summary>
        private double CalcularAfloramento(double altura, double pe, string nomePe)
        {
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show($"ListaExtensaoAtual está vazia ao calcular afloramento para pé {nomePe}");
                return 0;
            }
            
            double elev = 0;
            if (double.TryParse(TxtElevacao.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var valorElevacao))
            {
                elev = valorElevacao;
            }

            // Unlike CalcularAfloramentoNovo, the row must match both the height and the leg size.
            var dado = GlobaisSecoes.ListaExtensaoAtual
                .FirstOrDefault(g => g.Altura == altura && g.PE == pe);

            if (dado == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe}");
                return 0;
            }
            
            
            // SALVA A LARGURA PARA SER USADA NO CÁLCULO DO PONTO INFERIOR
            // ------------------------------------------
            GlobaisSecoes.LarguraAtual = dado.Largura;
            // ------------------------------------------


            // Calcula os pontos do terreno
            var tuplaCotas = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);
            double cQA = tuplaCotas.cQA;
            double cQB = tuplaCotas.cQB;
            double cQC = tuplaCotas.cQC;
            double cQD = tuplaCotas.cQD;

            double valorPe = nomePe switch
            {
                "A" => cQA,
                "B" => cQB,
                "C" => cQC,
                "D" => cQD,
                _ => 0
            };

            // CotaPCTorre here is the value CalcularCotasPontos stored just above.
            return GlobaisSecoes.CotaPCTorre - valorPe + elev;
        }
        #endregion
        
        #region "Atualizar o Perfil"
        
        /// <summary>
        /// Rebuilds the magenta template points, one per row of the current extension in ascending
        /// height. Each point keeps its width, a vertical position relative to the selected height,
        /// and its height, leg size and extension.
        /// </summary>
        private void DesenharGabaritoMagenta()
        {
            PerfilViewControl.PontosGabarito.Clear();

            if (TxtAlturaTorre.SelectedItem == null) return;

            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;
            double elev = 0;
            // A failed parse leaves elev at 0, since TryParse sets its out value to zero on
            // failure.
            double.TryParse(TxtElevacao.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out elev);

            var dadosOrdenados = GlobaisSecoes.ListaExtensaoAtual.OrderBy(g => g.Altura).ToList();
            if (dadosOrdenados.Count == 0) return;

            foreach (var dado in dadosOrdenados)
            {
                // Example: selected height 30, row height 27 and elevation 0.5 put the point at
                // 3.5.
                double posicaoY = alturaSelecionada - dado.Altura + elev;
                PerfilViewControl.PontosGabarito.Add((
                    dado.Largura,
                    posicaoY,
                    dado.Altura,
                    dado.PE,
                    dado.EXT
                ));
            }

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Recomputes the outcrop of every leg that has a size selected, with two decimals, through
        /// CalcularAfloramentoNovo. This also refreshes that leg's pending save values; legs
        /// without a size get an empty text.
        /// </summary>
        private void AtualizarAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem == null) return;

            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;

            if (CmbPeA.SelectedItem is double peA)
            {
                // Each call sets GlobaisSecoes.LarguraAtual, so after all four legs it holds leg
                // D's width, or the last computed leg's.
                var resPeA = CalcularAfloramentoNovo(alturaSelecionada, peA, "A");
                TxtPeA.Text = resPeA.ToString("F2");
            }
            else TxtPeA.Text = string.Empty;

            if (CmbPeB.SelectedItem is double peB)
            {
                var resPeB = CalcularAfloramentoNovo(alturaSelecionada, peB, "B");
                TxtPeB.Text = resPeB.ToString("F2");
            }
            else TxtPeB.Text = string.Empty;

            if (CmbPeC.SelectedItem is double peC)
            {
                var resPeC = CalcularAfloramentoNovo(alturaSelecionada, peC, "C");
                TxtPeC.Text = resPeC.ToString("F2");
            }
            else TxtPeC.Text = string.Empty;

            if (CmbPeD.SelectedItem is double peD)
            {
                var resPeD = CalcularAfloramentoNovo(alturaSelecionada, peD, "D");
                TxtPeD.Text = resPeD.ToString("F2");
            }
            else TxtPeD.Text = string.Empty;
        }
        #endregion
        
        #region "Redesenhar o Perfil"
        
        /// <summary>
        /// Height and leg combo changes share this handler and rebuild the whole template and
        /// outcrop state.
        /// </summary>
        private void ComboBoxPe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RedesenharGabarito();
        }
        
        /// <summary>
        /// Lets the user force a full redraw without changing any selection.
        /// </summary>
        private void BtDesenhar_Click(object sender, RoutedEventArgs e)
        {
            RedesenharGabarito();
        }

        /// <summary>
        /// Reapplies the extension filter, then redraws the template points, the selected-leg
        /// markers and the outcrops. The last two depend on the list filtered here.
        /// </summary>
        private void RedesenharGabarito()
        {
            //Recarrega a lista filtrada com a extensão ATUAL
            if (double.TryParse(TxtExtensao.Text, out var extensaoCorreta))
            {
                // Keeps only template rows whose EXT equals the typed extension exactly. An
                // unparsable text keeps the previous list, and a value with no match leaves the
                // list empty.
                GlobaisSecoes.ListaExtensaoAtual = GlobaisSecoes.ListagemGabarito
                    .Where(g => g.EXT == extensaoCorreta)
                    .ToList();
            }

            // Redesenha o gabarito na cor Magenta
            DesenharGabaritoMagenta();

            // Atualiza os Pes selecionados
            AtualizarPesSelecionadosNoGabarito();
            
            // Atualiza os afloramentos
            AtualizarAfloramentos();
        }

        /// <summary>
        /// Refreshes the markers for the chosen legs on the profile. With no height selected it
        /// still redraws, so the cleared markers disappear.
        /// </summary>
        private void AtualizarPesSelecionadosNoGabarito()
        {
            PerfilViewControl.PesSelecionados.Clear();

            if (TxtAlturaTorre.SelectedItem == null)
            {
                PerfilViewControl.Atualizar();
                return;
            }

            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;

            AdicionarPeSelecionado("A", CmbPeA, alturaSelecionada);
            AdicionarPeSelecionado("B", CmbPeB, alturaSelecionada);
            AdicionarPeSelecionado("C", CmbPeC, alturaSelecionada);
            AdicionarPeSelecionado("D", CmbPeD, alturaSelecionada);

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Stores the chosen leg's size, width and height under its letter, using the first row of
        /// the current extension with that size. A leg with no size or no matching row gets no
        /// marker.
        /// </summary>
        private void AdicionarPeSelecionado(string nomePe, ComboBox cmbPe, double alturaSelecionada)
        {
            if (cmbPe.SelectedItem is double peSelecionado)
            {
                var dadoSelecionado = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == peSelecionado);
                if (dadoSelecionado != null)
                {
                    PerfilViewControl.PesSelecionados[nomePe] = (peSelecionado, dadoSelecionado.Largura, dadoSelecionado.Altura);
                }
            }
        }
        #endregion
        
        #region "Calcula as cotas dos Pontos"
        
        /// <summary>
        /// Finds the ground level at the four leg points of the given matrix row. Columns 6 and 7
        /// are the centre, 8 its level and 9 and 10 the axis point. It stores that level in
        /// GlobaisSecoes.CotaPCTorre as a side effect.
        /// </summary>
        private (double cQA, double cQB, double cQC, double cQD) CalcularCotasPontos(int linhaMatriz)
        {
            // Pontos do eixo
            double x1 = _matrizdeDados[linhaMatriz, 6];
            double y1 = _matrizdeDados[linhaMatriz, 7];
            double cPC = _matrizdeDados[linhaMatriz, 8];
            double x2 = _matrizdeDados[linhaMatriz, 9];
            double y2 = _matrizdeDados[linhaMatriz, 10];
            
            GlobaisSecoes.CotaPCTorre = cPC;
            
            // Recupera a largura da torre atual do ComboBox de Altura/Pé
            double larguraAtual = GlobaisSecoes.LarguraAtual; 
            // O deslocamento lateral a partir do eixo é a metade da largura total.
            double dist_metade_largura = larguraAtual / 2.0; 

            double angPernaSC = GlobaisSecoes.AngPernaSC;
            // The axis is turned by half of GlobaisSecoes.AngDIReita before the legs are placed,
            // while AngPernaSC is the angle of each leg off that turned axis.
            double angSC = GlobaisSecoes.AngDIReita / 2.0; // Metade do ângulo direito da SC

            // chama sua função ponto a ponto
            CalcularTodosPontos(x1, y1, x2, y2, dist_metade_largura, angPernaSC, angSC, out var p3, out var p4, out var p5, out var p6);

            // z interpolado em cada um
            double cQA = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, _triangulos);
            double cQB = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, _triangulos);
            double cQC = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, _triangulos);
            double cQD = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, _triangulos);

            return (cQA, cQB, cQC, cQD);
        }
        
        /// <summary>
        /// Calcula os 4 pontos deslocados em torno do ponto base.
        /// </summary>
        /// <param name="x1">X do ponto base (torre)</param>
        /// <param name="y1">Y do ponto base (torre)</param>
        /// <param name="x2">X do segundo ponto (torre.vante)</param>
        /// <param name="y2">Y do segundo ponto (torre.vante)</param>
        /// <param name="dist">Distância do ponto base até os pontos deslocados</param>
        /// <param name="ang">Ângulo em graus para os pontos deslocados</param>
        /// <param name="anguloRotacao">Rotação do eixo (em graus)</param>
        /// <param name="p3">Coordenada (P3)</param>
        /// <param name="p4">Coordenada (P4)</param>
        /// <param name="p5">Coordenada (P5)</param>
        /// <param name="p6">Coordenada (P6)</param>
        public static void CalcularTodosPontos(double x1, double y1, double x2, double y2, double dist, double ang, double anguloRotacao,
            out (double X, double Y) p3, out (double X, double Y) p4, out (double X, double Y) p5, out (double X, double Y) p6)
        {
            // 1. Rotaciona o segundo ponto em torno do ponto base
            double rotacaoRad = anguloRotacao * Math.PI / 180.0;
            // Standard 2D rotation of the axis vector by anguloRotacao degrees, counter-clockwise
            // for positive angles.
            double dx = x2 - x1;
            double dy = y2 - y1;
            double dxRot = dx * Math.Cos(rotacaoRad) - dy * Math.Sin(rotacaoRad);
            double dyRot = dx * Math.Sin(rotacaoRad) + dy * Math.Cos(rotacaoRad);
            double xRot = x1 + dxRot;
            double yRot = y1 + dyRot;

            // 2. Ângulo do eixo rotacionado
            double theta = Math.Atan2(yRot - y1, xRot - x1);

            // 3. Pontos deslocados a partir do eixo
            double angRad = ang * Math.PI / 180.0;

            double ang3 = theta + angRad;
            // P3 and P4 sit either side of the axis ahead of the centre. P5 and P6 are the same
            // two points turned by 180 degrees, so P3 is opposite P5 and P4 is opposite P6.
            // Example: axis along +X, no rotation, ang 45 and dist 5 give P3 (3.54, 3.54), P4
            // (3.54, -3.54), P5 (-3.54, -3.54) and P6 (-3.54, 3.54).
            p3 = (x1 + dist * Math.Cos(ang3), y1 + dist * Math.Sin(ang3));

            double ang4 = theta - angRad;
            p4 = (x1 + dist * Math.Cos(ang4), y1 + dist * Math.Sin(ang4));

            double ang5 = theta + angRad + Math.PI;
            p5 = (x1 + dist * Math.Cos(ang5), y1 + dist * Math.Sin(ang5));

            double ang6 = theta - angRad + Math.PI;
            p6 = (x1 + dist * Math.Cos(ang6), y1 + dist * Math.Sin(ang6));
        }
        
        
        #endregion

        /// <summary>
        /// Plain holder for a tower's number, type, height, plan position and vante coordinates,
        /// filled in one go by its constructor.
        /// </summary>
        public class TorreInfo
        {
            public string Numero { get; set; }
            public string Tipo { get; set; }
            public double Altura { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
            public double VanteX { get; set; }
            public double VanteY { get; set; }

            public TorreInfo(string numero, string tipo, double altura, double x, double y, double z, double vanteX, double vanteY)
            {
                Numero = numero;
                Tipo = tipo;
                Altura = altura;
                X = x;
                Y = y;
                Z = z;
                VanteX = vanteX;
                VanteY = vanteY;
            }
        }
    }
}
