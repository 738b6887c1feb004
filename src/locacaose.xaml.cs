/*
 * Opens a WPF window for one tower's survey data and lets the user set the tower height and one
 * tabulated value per foot (A–D), then writes the results into shared data matrices. The window
 * draws the terrain in a Helix 3D plan view and in a 2D profile control, and overlays the height
 * table filtered by the current EXT. Selection changes recompute each foot's ground elevation: the
 * foot's plan position comes from the tower row, the axis toward the forward point and the current
 * width, and its elevation is interpolated from the TIN. The window also derives the difference
 * between the foot's tabulated height and the chosen tower height. Calculated foot values wait in
 * a pending dictionary and are copied into the row `_linhaMatriz` only when Salvar is pressed with
 * a reference foot selected. Much of the state lives in the static `GlobaisSecoes` fields, which
 * these methods read and overwrite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using JalsaFen;

namespace JalsaFen
{
    public partial class LocacaoSE : Window
    {
        /// <summary>
        /// Numeric data matrix indexed by row and column number; the constructor stores the same
        /// array here and in `_matrizdeDadosPrincipal`, so writes through either field reach one
        /// matrix.
        /// </summary>
        private readonly double[,] _matrizdeDados;
        private readonly double[,] _matrizdeDadosPrincipal;
        /// <summary>
        /// Terrain triangles handed to `InterpoladorTIN.InterpolarZ` to get a ground elevation for
        /// each computed foot position.
        /// </summary>
        private readonly List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> _triangulos;
        /// <summary>
        /// Plan-view elevations for the four axes; each list must match
        /// `GlobaisSecoes.PlantaP3`..`PlantaP6` index for index, which `DesenharPlanta` checks
        /// before drawing.
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3;
        private readonly IReadOnlyList<double> _cotaP4;
        private readonly IReadOnlyList<double> _cotaP5;
        private readonly IReadOnlyList<double> _cotaP6;
        /// <summary>
        /// Profile elevations for the four axes; in the profile their horizontal coordinate is
        /// simply the index 0, 1, 2, …
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3p;
        private readonly IReadOnlyList<double> _cotaP4p;
        private readonly IReadOnlyList<double> _cotaP5p;
        private readonly IReadOnlyList<double> _cotaP6p;

        /// <summary>
        /// Supplies the tower number for the title and labels, its X/Y/Z position in the plan, and
        /// the height used to preselect the height combo.
        /// </summary>
        private readonly TorreInfo _info;
        private readonly Point3D _pontoEstruturaAnterior;
        /// <summary>
        /// Together with the tower position, this point sets the direction of the axis line drawn
        /// in the plan.
        /// </summary>
        private readonly Point3D _pontoEstruturaVante;
        /// <summary>
        /// Row of the data matrices that `BtSalvar_Click` writes; checked against the row count
        /// before any write.
        /// </summary>
        private readonly int _linhaMatriz;
        private string[,] _matrizTextos;
        // Cotas e larguras calculadas dos pés (coluna → valor), gravadas na matriz principal somente ao Salvar
        private readonly Dictionary<int, double> _valoresPendentes = new();

        /// <summary>
        /// Plain holder of one tower's identification, height and coordinates, filled once through
        /// the constructor.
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

        /// <summary>
        /// Main constructor: rejects null lists, info, data matrix and triangles with
        /// ArgumentNullException, but accepts a null text matrix, which Salvar then skips. Drawing
        /// waits for Loaded.
        /// </summary>
        public LocacaoSE(
                            IReadOnlyList<double> cotaP3,
                            IReadOnlyList<double> cotaP4,
                            IReadOnlyList<double> cotaP5,
                            IReadOnlyList<double> cotaP6,
                            IReadOnlyList<double> cotaP3p,
                            IReadOnlyList<double> cotaP4p,
                            IReadOnlyList<double> cotaP5p,
                            IReadOnlyList<double> cotaP6p,
                            TorreInfo info,
                            Point3D pontoEstruturaAnterior,
                            Point3D pontoEstruturaVante,
                            double[,] matrizdeDados,
                            string[,] matrizTextos,
                            List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)> triangulos,
                            int linhaMatriz
        )
        {
            InitializeComponent();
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
            _matrizTextos = matrizTextos;
            _triangulos = triangulos ?? throw new ArgumentNullException(nameof(triangulos));
            // Same reference as `_matrizdeDados`, so the pending values, column 28 and the combo
            // values written on save all land in the caller's array.
            _matrizdeDadosPrincipal = matrizdeDados;
            _linhaMatriz = linhaMatriz;

            this.Title = $"Torre {_info.Numero} — {_info.Tipo}";

            // Drawing is deferred to Loaded because `DesenharPerfil` reads the control's
            // ActualWidth/ActualHeight, which are only set once layout has run.
            this.Loaded += LocacaoSE_Loaded;
        }

        /// <summary>
        /// Parameterless constructor: fills every field with empty or zero placeholders and does
        /// not subscribe to Loaded, so nothing is drawn; `_matrizdeDadosPrincipal` stays null, and
        /// Salvar then reports that no matrix is available.
        /// </summary>
        public LocacaoSE()
        {
            InitializeComponent();

            _cotaP3 = new List<double>();
            _cotaP4 = new List<double>();
            _cotaP5 = new List<double>();
            _cotaP6 = new List<double>();
            _cotaP3p = new List<double>();
            _cotaP4p = new List<double>();
            _cotaP5p = new List<double>();
            _cotaP6p = new List<double>();
            _info = new TorreInfo("N/A", "N/A", 0, 0, 0, 0, 0, 0);
            _pontoEstruturaAnterior = new Point3D(0, 0, 0);
            _pontoEstruturaVante = new Point3D(0, 0, 0);
            _matrizdeDados = new double[0, 0];
            _triangulos = new List<(TerrenoPonto, TerrenoPonto, TerrenoPonto)>();
        }

        /// <summary>
        /// Runs the plan, the profile, and then the table setup. The table step also wires the
        /// selection events and computes the first foot values. The four reference radio buttons
        /// end unchecked, so the user must pick one before saving.
        /// </summary>
        private void LocacaoSE_Loaded(object? sender, RoutedEventArgs e)
        {
            DesenharPlanta();
            DesenharPerfil();

            CarregarDesenharGabarito();

            RbPeA.IsChecked = false;
            RbPeB.IsChecked = false;
            RbPeC.IsChecked = false;
            RbPeD.IsChecked = false;
        }

        /// <summary>
        /// Validates in order: matrix present, row in range, and one reference foot chosen. Only
        /// after all three pass does it write anything. Any exception during the writes is reported
        /// and the window stays open.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_matrizdeDadosPrincipal == null)
                {
                    MessageBox.Show("Matriz de dados principal não está disponível para salvar.");
                    return;
                }

                int linhas = _matrizdeDadosPrincipal.GetLength(0);

                if (_linhaMatriz < 0 || _linhaMatriz >= linhas)
                {
                    MessageBox.Show("Índice de linha da matriz inválido.");
                    return;
                }

                // With no reference foot selected, nothing is written; the radio buttons are
                // cleared again and the method returns.
                string? pe = ObterPeReferenciaSelecionado();
                if (string.IsNullOrEmpty(pe))
                {
                    MessageBox.Show("Por favor, selecione um Pé de Referência (A, B, C ou D).",
                        "Pé de Referência não selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);

                    RbPeA.IsChecked = false;
                    RbPeB.IsChecked = false;
                    RbPeC.IsChecked = false;
                    RbPeD.IsChecked = false;
                    return;
                }

                // Cotas e larguras calculadas dos pés
                foreach (var (coluna, valor) in _valoresPendentes)
                    _matrizdeDadosPrincipal[_linhaMatriz, coluna] = valor;

                // Salvar dados da Torre a Pé Selecionado na matriz principal
                if (RbPeA.IsChecked == true)
                {
                    // Column 28 copies the elevation of the chosen foot from columns 29–32 (A→29 …
                    // D→32). The pending loop above has already written those columns, so the copy
                    // takes the latest calculated value when one exists.
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 29];
                }
                if (RbPeB.IsChecked == true)
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 30];
                }
                if (RbPeC.IsChecked == true)
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 31];
                }
                if (RbPeD.IsChecked == true)
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 32];
                }

                // Atualiza matriz de textos sempre (mesmo sem combobox)
                if (_matrizTextos != null)
                {
                    // Text column 27 receives the letter of the reference foot, e.g. "B".
                    _matrizTextos[_linhaMatriz, 27] = pe;
                }

                // Tenta capturar valores das combos, mas só se não forem null
                if (TxtAlturaTorre.SelectedItem is double altura)
                {
                    // Column 5 gets the selected height only when the combo holds a double;
                    // otherwise the stored height is left as it was.
                    _matrizdeDados[_linhaMatriz, 5] = altura;
                }

                // Extension text is parsed with the current culture, matching how
                // `CarregarDesenharGabarito` formatted it; on a failed parse column 25 keeps its
                // value.
                if (double.TryParse(TxtExtensao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double ext))
                {
                    _matrizdeDados[_linhaMatriz, 25] = ext;
                }

                // Each foot writes its table value to columns 17–20. Its displayed height
                // difference goes to columns 21–24, but only when that foot's combo has a
                // selection and the text box parses.
                if (CmbPeA.SelectedItem is double peA)
                {
                    _matrizdeDados[_linhaMatriz, 17] = peA;
                    if (double.TryParse(TxtPeA.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double altA))
                    {
                        _matrizdeDados[_linhaMatriz, 21] = altA;
                    }
                }

                if (CmbPeB.SelectedItem is double peB)
                {
                    _matrizdeDados[_linhaMatriz, 18] = peB;
                    if (double.TryParse(TxtPeB.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double altB))
                    {
                        _matrizdeDados[_linhaMatriz, 22] = altB;
                    }
                }

                if (CmbPeC.SelectedItem is double peC)
                {
                    _matrizdeDados[_linhaMatriz, 19] = peC;
                    if (double.TryParse(TxtPeC.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double altC))
                    {
                        _matrizdeDados[_linhaMatriz, 23] = altC;
                    }
                }

                if (CmbPeD.SelectedItem is double peD)
                {
                    _matrizdeDados[_linhaMatriz, 20] = peD;
                    if (double.TryParse(TxtPeD.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double altD))
                    {
                        _matrizdeDados[_linhaMatriz, 24] = altD;
                    }
                }

                if (double.TryParse(TxtExtensao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double extensao))
                {
                    _matrizdeDados[_linhaMatriz, 25] = extensao;
                }

                // Column 26 stores the elevation offset typed by the user, which also feeds every
                // foot calculation.
                if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double elevacao))
                {
                    _matrizdeDados[_linhaMatriz, 26] = elevacao;
                }

                // Closing after a successful save; the caller reads the results from the arrays it
                // passed in.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar locação: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the letter of the first checked button in A, B, C, D order, or null when none is
        /// checked.
        /// </summary>
        private string? ObterPeReferenciaSelecionado()
        {
            if (RbPeA.IsChecked == true)
            {
                return "A";
            }
            else if (RbPeB.IsChecked == true)
            {
                return "B";
            }
            else if (RbPeC.IsChecked == true)
            {
                return "C";
            }
            else if (RbPeD.IsChecked == true)
            {
                return "D";
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the 3D plan from scratch. It draws lights, a grid centered on the tower, one
        /// tube per axis with a name label at its last point, a sphere and a number label at the
        /// tower, and the axis line toward the forward structure.
        /// </summary>
        private void DesenharPlanta()
        {
            // Only PlantaP3 is checked for at least two points; the size check below then ties the
            // other three coordinate lists to their cota lists.
            if (GlobaisSecoes.PlantaP3 == null || GlobaisSecoes.PlantaP3.Count < 2)
            {
                MessageBox.Show("Listas de planta vazias ou com poucos pontos. Verifique se os dados foram calculados.");
                return;
            }

            // Each elevation list must have exactly as many values as its XY list, because the
            // tube builder pairs them by index.
            if (_cotaP3.Count != GlobaisSecoes.PlantaP3.Count ||
                _cotaP4.Count != GlobaisSecoes.PlantaP4.Count ||
                _cotaP5.Count != GlobaisSecoes.PlantaP5.Count ||
                _cotaP6.Count != GlobaisSecoes.PlantaP6.Count)
            {
                MessageBox.Show("Erro: As listas de cotas e coordenadas XY têm tamanhos diferentes.");
                return;
            }

            // Clearing first makes repeated calls replace the scene instead of stacking duplicate
            // visuals.
            ViewportPlanta.Children.Clear();
            ViewportPlanta.Children.Add(new DefaultLights());

            // Maps each foot name to its XY path, elevations and colour; opposite axes alternate
            // red and blue.
            var eixos = new Dictionary<string, (IReadOnlyList<(double X, double Y)>, IReadOnlyList<double>, Color)>
            {
                { GlobaisSecoes.NPe01, (GlobaisSecoes.PlantaP3, _cotaP3, Colors.Red) },
                { GlobaisSecoes.NPe02, (GlobaisSecoes.PlantaP4, _cotaP4, Colors.Blue) },
                { GlobaisSecoes.NPe03, (GlobaisSecoes.PlantaP5, _cotaP5, Colors.Red) },
                { GlobaisSecoes.NPe04, (GlobaisSecoes.PlantaP6, _cotaP6, Colors.Blue) }
            };

            var origem = new Point3D(_info.X, _info.Y, _info.Z);

            var gridLines = new GridLinesVisual3D
            {
                Width = 100,
                Length = 100,
                MinorDistance = 5,
                MajorDistance = 10,
                Thickness = 0.05,
                Fill = Brushes.LightGray
            };

            // The 100×100 grid is built around the origin and moved to the tower position, so the
            // tower sits at its center.
            gridLines.Transform = new TranslateTransform3D(origem.X, origem.Y, origem.Z);
            ViewportPlanta.Children.Add(gridLines);

            foreach (var (nome, (pontosXY, cotasZ, cor)) in eixos)
            {
                DesenharEixo3D(pontosXY, cotasZ, cor);

                // Each label sits at the last point of its axis, lifted 0.5 above the terrain so
                // it clears the tube.
                var (x, y) = pontosXY[^1];
                var z = cotasZ[^1];
                AdicionarLabel(x, y, z + 0.5, nome, cor);
            }

            var alvo = new Point3D(_info.X, _info.Y, _info.Z);

            ViewportPlanta.Children.Add(new SphereVisual3D
            {
                Center = alvo,
                Radius = 0.2,
                Material = MaterialHelper.CreateMaterial(Colors.Red)
            });

            ViewportPlanta.Children.Add(new BillboardTextVisual3D
            {
                Text = _info.Numero,
                Position = new Point3D(_info.X, _info.Y, _info.Z + 0.5),
                Foreground = Brushes.Black,
                FontSize = 14
            });

            // The tower point is the center of the axis line; the direction comes from the forward
            // structure point.
            DesenharLinhaDeEixo(_pontoEstruturaAnterior, alvo, _pontoEstruturaVante);

            // ZoomExtents fits the camera to everything just added.
            ViewportPlanta.ZoomExtents();
        }

        /// <summary>
        /// Turns matching XY and Z lists into one 3D path and adds it as a tube 0.3 wide. Lists
        /// with fewer than two points are skipped silently; lists of unequal size produce a message
        /// and are skipped.
        /// </summary>
        private void DesenharEixo3D(IReadOnlyList<(double X, double Y)> pontosXY, IReadOnlyList<double> cotasZ, Color cor)
        {
            if (pontosXY == null || pontosXY.Count < 2 || cotasZ == null || cotasZ.Count < 2)
                return;

            if (pontosXY.Count != cotasZ.Count)
            {
                MessageBox.Show($"Erro: Tamanhos diferentes entre pontosXY ({pontosXY.Count}) e cotasZ ({cotasZ.Count})");
                return;
            }

            var pontos = new Point3DCollection();

            for (int i = 0; i < pontosXY.Count; i++)
            {
                var (x, y) = pontosXY[i];
                double z = cotasZ[i];
                pontos.Add(new Point3D(x, y, z));
            }

            ViewportPlanta.Children.Add(new TubeVisual3D
            {
                Path = pontos,
                Diameter = 0.3,
                ThetaDiv = 12,
                Fill = new SolidColorBrush(cor)
            });
        }

        /// <summary>
        /// Adds a text label that always faces the camera at the given 3D position.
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
        /// Draws a 40-unit line through the tower along the unit vector toward the forward point,
        /// with a 3-unit red arrow at the forward end. Example: tower (0,0), forward (3,4): mag 5,
        /// unit (0.6,0.8), line ends (12,16) and (−12,−16), arrow from (10.2,13.6) to (12,16).
        /// </summary>
        private void DesenharLinhaDeEixo(Point3D pRe, Point3D pTorre, Point3D pVante)
        {
            double dx = pVante.X - pTorre.X;
            double dy = pVante.Y - pTorre.Y;
            double mag = Math.Sqrt(dx * dx + dy * dy);

            // When the forward point is within 0.001 of the tower in XY, no direction can be
            // taken, so nothing is drawn.
            if (mag < 0.001) return;

            double ux = dx / mag;
            double uy = dy / mag;
            double ext = 20;

            var pontoAntes = new Point3D(pTorre.X + ux * ext, pTorre.Y + uy * ext, pTorre.Z);
            var pontoApos = new Point3D(pTorre.X - ux * ext, pTorre.Y - uy * ext, pTorre.Z);

            // LinesVisual3D reads the points in pairs as separate segments, so the tower point
            // appears twice to make two segments meeting at the tower.
            var linhaEixo = new Point3DCollection
            {
                pontoApos,
                pTorre,
                pTorre,
                pontoAntes
            };

            ViewportPlanta.Children.Add(new LinesVisual3D
            {
                Points = linhaEixo,
                Thickness = 3,
                Color = Colors.Black
            });

            double arrowLength = 3.0;
            var arrowStart = new Point3D(pontoAntes.X - ux * arrowLength, pontoAntes.Y - uy * arrowLength, pontoAntes.Z);
            var arrowEnd = pontoAntes;

            ViewportPlanta.Children.Add(new ArrowVisual3D
            {
                Point1 = arrowStart,
                Point2 = arrowEnd,
                Diameter = 0.5,
                ThetaDiv = 12,
                Fill = Brushes.Red
            });
        }

        /// <summary>
        /// Loads the four profile series into the profile control. The vertical range is padded by
        /// 1 above and below the extreme elevations, and the width limit comes from
        /// `GlobaisSecoes.MaiorLarguraDXF`.
        /// </summary>
        private void DesenharPerfil()
        {
            PerfilViewControl.Perfis.Clear();

            var eixos = new Dictionary<string, (IReadOnlyList<double>, Color)>
                {
                    { GlobaisSecoes.NPe01, (_cotaP3p, Colors.Red) },
                    { GlobaisSecoes.NPe02, (_cotaP4p, Colors.Blue) },
                    { GlobaisSecoes.NPe03, (_cotaP5p, Colors.Red) },
                    { GlobaisSecoes.NPe04, (_cotaP6p, Colors.Blue) }
                };

            // Min and Max need every profile list to hold at least one value; an empty list makes
            // them throw. Example: minima 100.2, 99.5, 101.0, 100.7 give a lower limit of 98.5.
            double cotaMin = new[]
            {
                _cotaP3p.Min(),
                _cotaP4p.Min(),
                _cotaP5p.Min(),
                _cotaP6p.Min()
            }.Min();
            cotaMin = cotaMin - 1;

            double cotaMax = new[]
            {
                _cotaP3p.Max(),
                _cotaP4p.Max(),
                _cotaP5p.Max(),
                _cotaP6p.Max()
            }.Max();
            cotaMax = cotaMax + 1;

            PerfilViewControl.LarguraMaxima = GlobaisSecoes.MaiorLarguraDXF;
            PerfilViewControl.CotaMinima = cotaMin;
            PerfilViewControl.CotaMaxima = cotaMax;
            PerfilViewControl.NumeroTorre = _info.Numero;
            // The screen origin is the center of the control as laid out at load time.
            PerfilViewControl.OrigemTela = new Point(
                PerfilViewControl.ActualWidth / 2,
                PerfilViewControl.ActualHeight / 2
            );

            foreach (var (nome, (cotas, cor)) in eixos)
            {
                if (cotas != null && cotas.Count >= 2)
                {
                    // The horizontal coordinate of each profile point is its position in the list,
                    // so the profile is plotted against index, not distance.
                    var alturaEixo = new List<double>(cotas.Count);
                    for (int i = 0; i < cotas.Count; i++)
                        alturaEixo.Add(i);

                    // Series with fewer than two elevations are left out of the profile.
                    PerfilViewControl.Perfis[nome] = (alturaEixo, cotas.ToList(), cor);
                }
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

        /// <summary>
        /// Fills the table controls and wires their events, then runs the first calculation pass.
        /// It needs a non-empty full table and a non-empty list already filtered by EXT; otherwise
        /// it shows a message and returns before any combo is filled or event wired.
        /// </summary>
        private void CarregarDesenharGabarito()
        {
            if (GlobaisSecoes.ListagemGabarito == null || GlobaisSecoes.ListagemGabarito.Count == 0)
            {
                // In this case the height combo stays empty; every later calculation exits early
                // while SelectedItem is null.
                MessageBox.Show("ListagemGabarito está vazia. Verifique o carregamento do gabarito.");
                return;
            }

            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual está vazia. Verifique o filtro pela extensão (EXT).");
                return;
            }

            // Preencher TxtTorreTipo
            TxtTorreTipo.Text = GlobaisSecoes.TIPOSC;

            // Preencher TxtExtensao (pega a EXT atual)
            TxtExtensao.Text = GlobaisSecoes.ListaExtensaoAtual.First().EXT.ToString("0.###");

            // 1) Armazenar as alturas únicas (sem duplicatas)
            var alturasUnicas = GlobaisSecoes.ListagemGabarito
                                      .Select(g => g.Altura)
                                      .Distinct()
                                      .OrderBy(a => a)
                                      .ToList();

            // Heights are distinct and sorted ascending. The extension box above shows the EXT of
            // the first filtered item with up to three decimals; `RedesenharGabarito` parses it
            // back to refilter the table.
            TxtAlturaTorre.ItemsSource = alturasUnicas;

            // Seleciona a altura da torre (ou a primeira disponível)
            if (alturasUnicas.Contains(_info.Altura))
            {
                // The tower's stored height is preselected only on an exact double match;
                // otherwise the smallest available height is chosen.
                TxtAlturaTorre.SelectedItem = _info.Altura;
            }
            else
            {
                TxtAlturaTorre.SelectedIndex = alturasUnicas.Count > 0 ? 0 : -1;
            }

            // 2) Armazenar os PEs da extensão atual (sem duplicatas e ordenados)
            var pesDisponiveis = GlobaisSecoes.ListaExtensaoAtual
                                        .Select(g => g.PE)
                                        .Distinct()
                                        .OrderBy(p => p)
                                        .ToList();

            // All four foot combos share one distinct, ascending list of the table values for the
            // current EXT.
            CmbPeA.ItemsSource = pesDisponiveis;
            CmbPeB.ItemsSource = pesDisponiveis;
            CmbPeC.ItemsSource = pesDisponiveis;
            CmbPeD.ItemsSource = pesDisponiveis;

            // Selecionar o primeiro valor (se existir) para evitar nulos na primeira execução
            if (pesDisponiveis.Contains(GlobaisSecoes.PeTorre))
            {
                // `GlobaisSecoes.PeTorre` is preselected on all four feet when it is in the list;
                // otherwise each combo starts at the first value.
                CmbPeA.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeB.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeC.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeD.SelectedItem = GlobaisSecoes.PeTorre;
            }
            else if (pesDisponiveis.Count > 0)
            {
                CmbPeA.SelectedIndex = 0;
                CmbPeB.SelectedIndex = 0;
                CmbPeC.SelectedIndex = 0;
                CmbPeD.SelectedIndex = 0;
            }

            // Desmarca os RadioButtons antes de ligar o evento
            RbPeA.IsChecked = false;
            // These radio buttons are cleared here and again in the Loaded handler, so no
            // reference foot starts selected.
            RbPeB.IsChecked = false;
            RbPeC.IsChecked = false;
            RbPeD.IsChecked = false;

            // 3) Associar evento de mudança para a altura e os PEs
            TxtAlturaTorre.SelectionChanged += ComboBoxPe_SelectionChanged;

            // Handlers are attached only after the initial selections above, so setting them in
            // code does not trigger redraws. The height combo above uses the same handler, so any
            // height, foot or elevation change runs `RedesenharGabarito`.
            CmbPeA.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeB.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeC.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeD.SelectionChanged += ComboBoxPe_SelectionChanged;
            TxtElevacao.TextChanged += TxtElevacao_TextChanged;

            // 4) Calcula os afloramentos para os pés já selecionados
            RecalcularAfloramentos();
            // First pass: the older calculation fills the foot boxes, then the table overlay and
            // the selected-foot markers are drawn. Finally `AtualizarAfloramentos` overwrites the
            // foot boxes with two-decimal values and fills `_valoresPendentes`.
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();
            AtualizarAfloramentos();
        }

        private void TxtElevacao_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Elevation edits redraw the table, because the elevation shifts every plotted point
            // and every foot difference.
            RedesenharGabarito();
        }

        /// <summary>
        /// Recomputes the foot boxes with the older formula and redraws the table overlay; it does
        /// not refresh the selected-foot markers.
        /// </summary>
        private void AlturaOuPe_Changed(object sender, SelectionChangedEventArgs e)
        {
            RecalcularAfloramentos();
            DesenharGabaritoMagenta();
        }

        /// <summary>
        /// For each foot with a selected value, shows `CalcularAfloramento` with up to two
        /// decimals; feet without a selection get an empty box. This pass does not touch
        /// `_valoresPendentes`.
        /// </summary>
        private void RecalcularAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem == null)
                return;

            // The cast works only because the height combo's items are doubles; SelectedItem null
            // is handled just above.
            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;

            // Pega o PE selecionado de cada ComboBox (se existir)
            double? peA = CmbPeA.SelectedItem as double?;
            double? peB = CmbPeB.SelectedItem as double?;
            double? peC = CmbPeC.SelectedItem as double?;
            double? peD = CmbPeD.SelectedItem as double?;

            // Calcula o afloramento para cada PE (passando também o nome do pé)
            TxtPeA.Text = (peA.HasValue) ? CalcularAfloramento(alturaSelecionada, peA.Value, "A").ToString("0.##") : "";
            TxtPeB.Text = (peB.HasValue) ? CalcularAfloramento(alturaSelecionada, peB.Value, "B").ToString("0.##") : "";
            TxtPeC.Text = (peC.HasValue) ? CalcularAfloramento(alturaSelecionada, peC.Value, "C").ToString("0.##") : "";
            TxtPeD.Text = (peD.HasValue) ? CalcularAfloramento(alturaSelecionada, peD.Value, "D").ToString("0.##") : "";
        }

        /// <summary>
        /// Computes one foot's height difference and records that foot's adjusted elevation and
        /// width in `_valoresPendentes`. The order matters: LarguraAtual is set before
        /// `CalcularCotasPontos`, which reads it for the foot distance, and CotaPCTorre is read
        /// after that call sets it.
        /// </summary>
        private double CalcularAfloramentoNovo(double altura, double pe, string nomePe)
        {
            double alturaTorre = altura;

            // The height comes from the combo's text when it parses, so an edited text value takes
            // precedence over the `altura` argument.
            if (double.TryParse(TxtAlturaTorre.Text,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out double alturaTxt))
            {
                alturaTorre = alturaTxt;
            }

            double elevacao = 0;
            if (double.TryParse(TxtElevacao.Text,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out double elevTxt))
            {
                elevacao = elevTxt;
            }

            // The row is found by foot value alone, taking the first match in the EXT-filtered
            // list; its height is the table height for that foot.
            var dado = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g =>
                g.PE == pe);

            // With no matching row, the method reports it and returns 0, and nothing is added to
            // `_valoresPendentes` for this foot.
            if (dado == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe} WAS");
                return 0;
            }

            GlobaisSecoes.LarguraAtual = dado.Largura;
            double alturaGabarito = dado.Altura;

            var (cotaP3, cotaP4, cotaP5, cotaP6) =
                CalcularCotasPontos(GlobaisSecoes.LinhaClicada);

            double cotaPe_eixo = nomePe switch
            {
                "A" => cotaP3,
                "B" => cotaP4,
                "C" => cotaP5,
                "D" => cotaP6,
                _ => 0
            };

            // Example: tower height 30, table height 28, tower elevation 100.0, foot ground 99.2,
            // elevation offset 0.5 give 2 + 0.8 + 0.5 = 3.3.
            var diferencaGabarito = (alturaTorre - alturaGabarito +
                                     GlobaisSecoes.CotaPCTorre - cotaPe_eixo + elevacao);

            // Each foot maps to a pair of columns: elevation at 29–32 and width at 35–38. With the
            // example above, foot A queues 99.2 + 3.3 = 102.5 for column 29.
            if (nomePe == "A")
            {
                _valoresPendentes[29] = (cotaP3 + diferencaGabarito);
                _valoresPendentes[35] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "B")
            {
                _valoresPendentes[30] = (cotaP4 + diferencaGabarito);
                _valoresPendentes[36] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "C")
            {
                _valoresPendentes[31] = (cotaP5 + diferencaGabarito);
                _valoresPendentes[37] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "D")
            {
                _valoresPendentes[32] = (cotaP6 + diferencaGabarito);
                _valoresPendentes[38] = GlobaisSecoes.LarguraAtual;
            }

            return diferencaGabarito;
        }

        /// <summary>
        /// Older calculation: it looks up the row matching both height and foot value, and uses it
        /// only to set LarguraAtual. It then returns tower elevation minus foot ground elevation
        /// plus the offset, without the height term used by `CalcularAfloramentoNovo`.
        /// </summary>
        private double CalcularAfloramento(double altura, double pe, string nomePe)
        {
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show($"ListaExtensaoAtual está vazia ao calcular afloramento para pé {nomePe}");
                return 0;
            }

            double elevacao = 0;
            if (double.TryParse(TxtElevacao.Text,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out double elevTxt))
            {
                elevacao = elevTxt;
            }

            // Exact double equality on both fields; with no match it shows a message and returns
            // 0.
            var dado = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.Altura == altura && g.PE == pe);

            if (dado == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe}");
                return 0;
            }

            GlobaisSecoes.LarguraAtual = dado.Largura;

            var (cotaP3, cotaP4, cotaP5, cotaP6) =
                CalcularCotasPontos(GlobaisSecoes.LinhaClicada);

            double cotaPe_eixo = nomePe switch
            {
                "A" => cotaP3,
                "B" => cotaP4,
                "C" => cotaP5,
                "D" => cotaP6,
                _ => 0
            };

            // Example: tower elevation 100.0, foot ground 99.2, offset 0.5 give 1.3.
            return GlobaisSecoes.CotaPCTorre - cotaPe_eixo + elevacao;
        }

        /// <summary>
        /// Rebuilds the magenta table points in the profile: one point per row of the EXT-filtered
        /// list, in ascending height order. Each point is placed at its width, with its height
        /// converted into an elevation relative to the selected tower height.
        /// </summary>
        private void DesenharGabaritoMagenta()
        {
            // Points are cleared before the early exits, so a missing height or an empty list
            // leaves the overlay empty.
            PerfilViewControl.PontosGabarito.Clear();

            // Se não tiver altura selecionada ainda, limpa e sai
            if (TxtAlturaTorre.SelectedItem == null)
            {
                return;
            }

            // Altura base selecionada no ComboBox
            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;

            // Elevação opcional
            double elevacoaTorre = 0;
            // When the text does not parse, TryParse sets the offset to 0, so invalid input draws
            // as if no offset were given.
            double.TryParse(TxtElevacao.Text,
                NumberStyles.Any,
                CultureInfo.CurrentCulture,
                out elevacoaTorre);

            // Todos os itens do gabarito filtrados pela EXT atual
            var itensGabarito = GlobaisSecoes.ListaExtensaoAtual
                .OrderBy(g => g.Altura)
                .ToList();

            if (itensGabarito.Count == 0)
                return;

            foreach (var item in itensGabarito)
            {
                // Example: selected height 30, row height 27, offset 0.5 give 3.5; the selected
                // height itself plots at the offset.
                double cotaGabarito =
                    alturaSelecionada - item.Altura + elevacoaTorre;

                // Each point carries width, plotted value, table height, foot value and EXT for
                // the profile control to draw and label.
                PerfilViewControl.PontosGabarito.Add(
                    (item.Largura, cotaGabarito, item.Altura, item.PE, item.EXT)
                );
            }

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Recomputes every foot with `CalcularAfloramentoNovo`, shows two decimals, and refreshes
        /// `_valoresPendentes` for feet that have a value. A foot without a selection gets an empty
        /// box, and any value queued for it earlier stays in the dictionary.
        /// </summary>
        private void AtualizarAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem == null)
                return;

            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;

            // ----- PE A -----
            if (CmbPeA.SelectedItem is double peA)
            {
                // This call also overwrites `GlobaisSecoes.LarguraAtual` and `CotaPCTorre` as side
                // effects, so the last foot processed (D) leaves its width in the shared state.
                double afloramento = CalcularAfloramentoNovo(alturaSelecionada, peA, "A");
                TxtPeA.Text = afloramento.ToString("F2");
            }
            else
            {
                TxtPeA.Text = string.Empty;
            }

            // ----- PE B -----
            if (CmbPeB.SelectedItem is double peB)
            {
                double afloramento = CalcularAfloramentoNovo(alturaSelecionada, peB, "B");
                TxtPeB.Text = afloramento.ToString("F2");
            }
            else
            {
                TxtPeB.Text = string.Empty;
            }

            // ----- PE C -----
            if (CmbPeC.SelectedItem is double peC)
            {
                double afloramento = CalcularAfloramentoNovo(alturaSelecionada, peC, "C");
                TxtPeC.Text = afloramento.ToString("F2");
            }
            else
            {
                TxtPeC.Text = string.Empty;
            }

            // ----- PE D -----
            if (CmbPeD.SelectedItem is double peD)
            {
                double afloramento = CalcularAfloramentoNovo(alturaSelecionada, peD, "D");
                TxtPeD.Text = afloramento.ToString("F2");
            }
            else
            {
                TxtPeD.Text = string.Empty;
            }
        }

        private void ComboBoxPe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RedesenharGabarito();
        }

        private void BtDesenhar_Click(object sender, RoutedEventArgs e)
        {
            RedesenharGabarito();
        }

        /// <summary>
        /// Common refresh path for the height, foot and elevation events and the Desenhar button:
        /// it refilters the table, then redraws overlay, markers and foot values in that order.
        /// </summary>
        private void RedesenharGabarito()
        {
            // Atualiza a lista filtrada pela EXT, se quiser permitir escolher outra EXT depois
            if (double.TryParse(TxtExtensao.Text,out double extensaoCorreta))
            {
                // The EXT is matched by exact double equality against the parsed text. If the text
                // does not parse, the previous filtered list is kept; if nothing matches, the list
                // becomes empty and the overlay is cleared.
                GlobaisSecoes.ListaExtensaoAtual =
                    GlobaisSecoes.ListagemGabarito
                        .Where(g => g.EXT == extensaoCorreta)
                        .ToList();
            }


            // Redesenha o gabarito com as novas alturas
            DesenharGabaritoMagenta();

            // Atualiza os pés selecionados no gabarito (linhas horizontais)
            AtualizarPesSelecionadosNoGabarito();

            // Atualiza os afloramentos
            AtualizarAfloramentos();
        }

        /// <summary>
        /// Rebuilds the horizontal markers for the selected foot values; without a height the
        /// markers are cleared and the view is still refreshed.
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
        /// Adds a marker under the foot's letter with its value and the width and height of the
        /// first table row with that value; a foot with no selection or no matching row gets no
        /// marker.
        /// </summary>
        private void AdicionarPeSelecionado(string nomePe, ComboBox cmbPe, double alturaSelecionada)
        {
            if (cmbPe.SelectedItem is double peSelecionado)
            {
                var dado = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == peSelecionado);
                if (dado != null)
                {
                    PerfilViewControl.PesSelecionados[nomePe] =
                        (peSelecionado, dado.Largura, dado.Altura);
                }
            }
        }

        /// <summary>
        /// Locates the four feet around the tower row and interpolates their ground elevations from
        /// the TIN. It also stores that row's tower elevation into `GlobaisSecoes.CotaPCTorre` for
        /// the callers to read afterward.
        /// </summary>
        private (double cotaP3, double cotaP4, double cotaP5, double cotaP6)
            CalcularCotasPontos(int linhaMatriz)
        {
            // Columns 6–8 hold the tower X, Y and elevation, and columns 9–10 the forward point X
            // and Y. The row index comes from `GlobaisSecoes.LinhaClicada`, not `_linhaMatriz`.
            double xTorre = _matrizdeDados[linhaMatriz, 6];
            double yTorre = _matrizdeDados[linhaMatriz, 7];
            double cotaPCTorre = _matrizdeDados[linhaMatriz, 8];

            double xVante = _matrizdeDados[linhaMatriz, 9];
            double yVante = _matrizdeDados[linhaMatriz, 10];

            GlobaisSecoes.CotaPCTorre = cotaPCTorre;

            double metLarguraAtual = GlobaisSecoes.LarguraAtual;
            // The feet lie at half the current width from the tower center; e.g. width 8 puts each
            // foot 4 units out.
            double metP1PS_PTE = metLarguraAtual / 2;

            double anguloPernaCentralAtual = GlobaisSecoes.AngPernaSC;
            double metAngESQuerda = GlobaisSecoes.AngESQuerda / 2;

            // The forward point goes in as the axis direction, the leg angle as the opening angle,
            // and half of `AngESQuerda` as the rotation of the axis.
            CalcularTodosPontos(
                xTorre,
                yTorre,
                xVante,
                yVante,
                metP1PS_PTE,
                anguloPernaCentralAtual,
                metAngESQuerda,
                out var p3,
                out var p4,
                out var p5,
                out var p6
            );

            // Ground elevations come from the TIN at each foot's XY; what happens outside the
            // triangles depends on `InterpolarZ`.
            double cotaP3 = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, _triangulos);
            double cotaP4 = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, _triangulos);
            double cotaP5 = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, _triangulos);
            double cotaP6 = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, _triangulos);

            return (cotaP3, cotaP4, cotaP5, cotaP6);
        }
    
        /// <summary>
        /// Places four points at distance `dist` from (x1,y1). The axis toward (x2,y2) is first
        /// turned by `anguloRotacao` degrees, clockwise for positive values. P3 and P4 sit at
        /// ±`ang` from that axis, and P5 and P6 are their opposites. Example: (0,0), (10,0), dist
        /// 2, ang 45, rotation 0 give (1.41,1.41), (1.41,−1.41), (−1.41,−1.41), (−1.41,1.41).
        /// </summary>
        public static void CalcularTodosPontos(
                                                double x1, double y1, // Torre
                                                double x2, double y2, // Retaguarda (estrutura anterior)
                                                double dist,          // Distância até os pontos (3, 4, 5, 6)
                                                double ang,           // Ângulo de abertura
                                                double anguloRotacao, // Rotação do eixo da torre
                                                out (double X, double Y) p3,
                                                out (double X, double Y) p4,
                                                out (double X, double Y) p5,
                                                out (double X, double Y) p6
        )
        {
            // The sign is negated so a positive rotation turns the axis clockwise: rotation 90
            // maps direction (10,0) to (0,−10).
            double anguloRotacaoRad = -anguloRotacao * Math.PI / 180.0;

            // Rotaciona o eixo da torre
            double dx = x2 - x1;
            double dy = y2 - y1;

            // Standard 2D rotation of the offset vector; only its direction matters afterward,
            // since the feet use `dist`, not the offset length.
            double xRot = dx * Math.Cos(anguloRotacaoRad) - dy * Math.Sin(anguloRotacaoRad);
            double yRot = dx * Math.Sin(anguloRotacaoRad) + dy * Math.Cos(anguloRotacaoRad);

            double x2_rot = x1 + xRot;
            double y2_rot = y1 + yRot;

            // Calcula ângulo do eixo da torre
            double dxEixo = x2_rot - x1;
            // Atan2 gives the axis angle in radians over the full circle, including vertical axes
            // where the X offset is zero.
            double eixoAngulo = Math.Atan2(y2_rot - y1, dxEixo);

            double angRad = ang * Math.PI / 180.0;

            // Pés ao redor da torre
            double angP3 = eixoAngulo + angRad;
            p3 = (x1 + dist * Math.Cos(angP3), y1 + dist * Math.Sin(angP3));

            double angP4 = eixoAngulo - angRad;
            p4 = (x1 + dist * Math.Cos(angP4), y1 + dist * Math.Sin(angP4));

            // Pontos do lado oposto (+pi radianos)
            double angP5 = eixoAngulo + angRad + Math.PI;
            // Adding π reflects the point through the tower, so P5 is opposite P3 and P6 is
            // opposite P4.
            p5 = (x1 + dist * Math.Cos(angP5), y1 + dist * Math.Sin(angP5));

            double angP6 = eixoAngulo - angRad + Math.PI;
            p6 = (x1 + dist * Math.Cos(angP6), y1 + dist * Math.Sin(angP6));
        }
    }
}
