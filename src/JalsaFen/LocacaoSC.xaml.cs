/*
 * Shows one tower's site in a window and works out where its four feet sit. It draws the four foot
 * lines over the terrain in a 3D plan view, and the four profiles plus a template in the profile
 * control. The user picks a tower height and foot sizes per foot, and may edit the extension and
 * elevation. Each change runs RedesenharGabarito, which refilters the template, redraws it and
 * recomputes each foot through CalcularCotasPontos. That method places the feet from the data row
 * and interpolates their ground levels on the TIN. The GlobaisSecoes statics LarguraAtual and
 * CotaPCTorre are written during each calculation and read right after. Computed levels and widths
 * wait in _valoresPendentes until Save writes them into the data row.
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

namespace JalsaFen
{
    public partial class LocacaoSC : Window
    {
        /// <summary>
        /// Data matrix, one row per tower. CalcularCotasPontos reads columns 6 to 10 of it: the
        /// tower and forward XY, plus the centre level in column 8.
        /// </summary>
        private readonly double[,] _matrizdeDados;
        /// <summary>
        /// Terrain TIN triangles that InterpoladorTIN uses to find the ground level at each
        /// computed foot position.
        /// </summary>
        private readonly List<(TerrenoPonto Tri1, TerrenoPonto Tri2, TerrenoPonto Tri3)> _triangulos;
        /// <summary>
        /// Ground levels of the four foot lines in the plan view, index-aligned with
        /// GlobaisSecoes.PlantaP3..P6; DesenharPlanta refuses to draw when the counts differ.
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3;
        private readonly IReadOnlyList<double> _cotaP4;
        private readonly IReadOnlyList<double> _cotaP5;
        private readonly IReadOnlyList<double> _cotaP6;
        /// <summary>
        /// Level lists for the profile view; their index is also used as the horizontal position in
        /// DesenharPerfil.
        /// </summary>
        private readonly IReadOnlyList<double> _cotaP3p;
        private readonly IReadOnlyList<double> _cotaP4p;
        private readonly IReadOnlyList<double> _cotaP5p;
        private readonly IReadOnlyList<double> _cotaP6p;
        /// <summary>
        /// Tower number, type, height and centre point; the height becomes the initial height
        /// selection when the template listing contains it.
        /// </summary>
        private readonly TorreInfo _info;
        /// <summary>
        /// The previous and forward structure points; only the forward one sets the direction of
        /// the axis line drawn in the plan.
        /// </summary>
        private readonly Point3D _pontoEstruturaAnterior;
        private readonly Point3D _pontoEstruturaVante;
        /// <summary>
        /// Row of the main matrix that Save writes into; it is checked against the row count only
        /// at save time.
        /// </summary>
        private readonly int _linhaMatriz;
        /// <summary>
        /// In the main constructor this is the same array as _matrizdeDados, so Save writes
        /// straight into the caller's matrix. The parameterless constructor leaves it null, and
        /// Save then stops with a message.
        /// </summary>
        private readonly double[,] _matrizdeDadosPrincipal;
        /// <summary>
        /// May be null; Save then skips the reference-foot text.
        /// </summary>
        private string[,] _matrizTextos;
        // Cotas e larguras calculadas dos pés (coluna → valor), gravadas na matriz principal somente ao Salvar
        private readonly Dictionary<int, double> _valoresPendentes = new();

        /// <summary>
        /// Rejects null for every list, the tower info, the matrix and the triangles, but allows a
        /// null text matrix. Drawing waits for Loaded because DesenharPerfil uses the control's
        /// ActualWidth and ActualHeight, which are only set after layout.
        /// </summary>
        public LocacaoSC(IReadOnlyList<double> cotaP3, IReadOnlyList<double> cotaP4, IReadOnlyList<double> cotaP5, IReadOnlyList<double> cotaP6, IReadOnlyList<double> cotaP3p, IReadOnlyList<double> cotaP4p, IReadOnlyList<double> cotaP5p, IReadOnlyList<double> cotaP6p, TorreInfo info, Point3D pontoEstruturaAnterior, Point3D pontoEstruturaVante, double[,] matrizdeDados, string[,] matrizTextos, List<(TerrenoPonto Tri1, TerrenoPonto Tri2, TerrenoPonto Tri3)> triangulos, int linhaMatriz)
        {
            InitializeComponent();
            _cotaP3 = cotaP3 ?? throw new System.ArgumentNullException(nameof(cotaP3));
            _cotaP4 = cotaP4 ?? throw new System.ArgumentNullException(nameof(cotaP4));
            _cotaP5 = cotaP5 ?? throw new System.ArgumentNullException(nameof(cotaP5));
            _cotaP6 = cotaP6 ?? throw new System.ArgumentNullException(nameof(cotaP6));
            _cotaP3p = cotaP3p ?? throw new System.ArgumentNullException(nameof(cotaP3p));
            _cotaP4p = cotaP4p ?? throw new System.ArgumentNullException(nameof(cotaP4p));
            _cotaP5p = cotaP5p ?? throw new System.ArgumentNullException(nameof(cotaP5p));
            _cotaP6p = cotaP6p ?? throw new System.ArgumentNullException(nameof(cotaP6p));
            _info = info ?? throw new System.ArgumentNullException(nameof(info));
            _pontoEstruturaAnterior = pontoEstruturaAnterior;
            _pontoEstruturaVante = pontoEstruturaVante;
            _matrizdeDados = matrizdeDados ?? throw new System.ArgumentNullException(nameof(matrizdeDados));
            _matrizTextos = matrizTextos;
            _triangulos = triangulos ?? throw new System.ArgumentNullException(nameof(triangulos));

            // Same array reference, not a copy, so the values Save writes can be seen through both
            // fields.
            _matrizdeDadosPrincipal = matrizdeDados;
            _linhaMatriz = linhaMatriz;

            Title = $"Torre {_info.Numero} — {_info.Tipo}";
            Loaded += LocacaoSC_Loaded;
        }
        /// <summary>
        /// Parameterless form gives empty data, does not hook Loaded and leaves the main matrix
        /// null, so nothing is drawn and Save refuses to write.
        /// </summary>
        public LocacaoSC()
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
            _triangulos = new List<(TerrenoPonto Tri1, TerrenoPonto Tri2, TerrenoPonto Tri3)>();
        }

        /// <summary>
        /// Order matters: CarregarDesenharGabarito fills the combos and computes the feet, and it
        /// expects the profile control to already have its profiles and limits.
        /// </summary>
        private void LocacaoSC_Loaded(object sender, RoutedEventArgs e)
        {
            DesenharPlanta();
            DesenharPerfil();
            CarregarDesenharGabarito();
            // Leaves all four reference radios unchecked, so Save demands a choice every time the
            // window opens.
            RbPeA.IsChecked = RbPeB.IsChecked = RbPeC.IsChecked = RbPeD.IsChecked = false;
        }

        // Método para obter o Pé de Referência selecionado
        private string ObterPeReferenciaSelecionado()
        {
            // Checked in A, B, C, D order; the first checked radio wins, and null means none is
            // checked.
            if (RbPeA.IsChecked == true)
                return "A";
            if (RbPeB.IsChecked == true)
                return "B";
            if (RbPeC.IsChecked == true)
                return "C";
            if (RbPeD.IsChecked == true)
                return "D";

            return null; // nenhum selecionado
        }

        /// <summary>
        /// Writes the pending levels and widths first, then the reference foot, then the direct
        /// control values. Any control that fails to parse leaves its column as it was. An
        /// exception shows a message and keeps the window open, but columns written before the
        /// throw stay written.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null only when the parameterless constructor was used.
                if (_matrizdeDadosPrincipal == null)
                {
                    MessageBox.Show("Matriz de dados principal não está disponível para salvar.");
                    return;
                }

                int totalLinhas = _matrizdeDadosPrincipal.GetLength(0);

                // Index rule: 0 <= _linhaMatriz < row count; otherwise nothing is written.
                if (_linhaMatriz < 0 || _linhaMatriz >= totalLinhas)
                {
                    MessageBox.Show("Índice de linha da matriz inválido.");
                    return;
                }

                // Verificar se algum Pé de Referência foi selecionado, igual ao VBA
                string peReferenciaSelecionado = ObterPeReferenciaSelecionado();

                // Save cannot go on without a reference foot; the radios are cleared and the
                // matrix is left untouched.
                if (string.IsNullOrEmpty(peReferenciaSelecionado))
                {
                    MessageBox.Show(
                        "Por favor, selecione um Pé de Referência (A, B, C ou D).",
                        "Pé de Referência não selecionado",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    // Reset RadioButtons
                    RbPeA.IsChecked = false;
                    RbPeB.IsChecked = false;
                    RbPeC.IsChecked = false;
                    RbPeD.IsChecked = false;
                    return;
                }

                double alturaSC;
                double peSC;
                double elevacaoSC;
                double extTemp;
                double extSC;

                // Cotas e larguras calculadas dos pés
                foreach (var (coluna, valor) in _valoresPendentes)
                    _matrizdeDadosPrincipal[_linhaMatriz, coluna] = valor;

                // Atualiza valores da matriz com base nas seleções dos radio buttons e combos
                if (RbPeA.IsChecked == true)
                {
                    // Column 28 copies the selected foot's level from columns 29..32. Those were
                    // just overwritten from _valoresPendentes above, so this picks up the newly
                    // computed level. If the loop ran after this block, column 28 would get the
                    // old one.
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

                // Salva o texto do pé de referência na matriz de textos, se não for null
                if (_matrizTextos != null)
                {
                    // Column 27 of the text matrix stores the letter A..D of the reference foot.
                    _matrizTextos[_linhaMatriz, 27] = peReferenciaSelecionado;
                }

                // Altura da torre
                if (TxtAlturaTorre.SelectedItem is double)
                {
                    // Column 5 takes the selected height only when the combo holds a double; with
                    // no selection the column keeps its old value.
                    alturaSC = (double)TxtAlturaTorre.SelectedItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 5] = alturaSC;
                }

                // Parses the extension with the current culture and any number style into column
                // 25; the same text is parsed again further down into the same column.
                if (double.TryParse(TxtExtensao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out extTemp))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 25] = extTemp;
                }

                // Pé A
                if (CmbPeA.SelectedItem is double)
                {
                    peSC = (double)CmbPeA.SelectedItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 17] = peSC;

                    // Columns 17..20 hold the foot size per foot A..D and columns 21..24 the
                    // outcrop shown in the matching text box. The outcrop is written only when a
                    // foot size is selected and its text parses.
                    if (double.TryParse(TxtPeA.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double afA_ComboPe))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 21] = afA_ComboPe;
                    }
                }

                // Pé B
                if (CmbPeB.SelectedItem is double)
                {
                    peSC = (double)CmbPeB.SelectedItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 18] = peSC;

                    if (double.TryParse(TxtPeB.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double afB_ComboPe))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 22] = afB_ComboPe;
                    }
                }

                // Pé C
                if (CmbPeC.SelectedItem is double)
                {
                    peSC = (double)CmbPeC.SelectedItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 19] = peSC;

                    if (double.TryParse(TxtPeC.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double afC_ComboPe))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 23] = afC_ComboPe;
                    }
                }

                // Pé D
                if (CmbPeD.SelectedItem is double)
                {
                    peSC = (double)CmbPeD.SelectedItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 20] = peSC;

                    if (double.TryParse(TxtPeD.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double afD_ComboPe))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 24] = afD_ComboPe;
                    }
                }

                // Extensão (Ext)
                if (double.TryParse(TxtExtensao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out extSC))
                {
                    // Column 26, read below, takes the elevation; an empty or non-numeric
                    // elevation leaves it unchanged.
                    _matrizdeDadosPrincipal[_linhaMatriz, 25] = extSC;
                }

                // Elevação
                if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out elevacaoSC))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 26] = elevacaoSC;
                }

                // Fecha a janela após salvar
                this.Close();
            }
            catch (System.Exception ex)
            {
                // Reports any failure from the writes above, for example an index past the
                // matrix's column count.
                MessageBox.Show("Erro ao salvar locação: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the 3D plan from scratch each call. It adds lights, a 100 by 100 grid on the
        /// tower centre, the four foot lines with their names, a sphere and label at the tower, and
        /// the axis line. It then zooms to fit.
        /// </summary>
        private void DesenharPlanta()
        {
            // Only PlantaP3 is checked for at least two points; the others are checked only for
            // matching the size of their level lists.
            if (GlobaisSecoes.PlantaP3 == null || GlobaisSecoes.PlantaP3.Count < 2)
            {
                MessageBox.Show("Listas de planta vazias ou com poucos pontos. Verifique se os dados foram calculados.");
                return;
            }

            // Each plan XY list must be index-aligned with its level list, because point i of a
            // tube takes its Z from level i.
            if (_cotaP3.Count != GlobaisSecoes.PlantaP3.Count ||
                _cotaP4.Count != GlobaisSecoes.PlantaP4.Count ||
                _cotaP5.Count != GlobaisSecoes.PlantaP5.Count ||
                _cotaP6.Count != GlobaisSecoes.PlantaP6.Count)
            {
                MessageBox.Show("Erro: As listas de cotas e coordenadas XY têm tamanhos diferentes.");
                return;
            }

            ViewportPlanta.Children.Clear();
            ViewportPlanta.Children.Add(new DefaultLights());

            // Keyed by the foot names; the collection initializer calls Add, so two equal names in
            // GlobaisSecoes.NPe01..04 would throw ArgumentException. Red is used for the first and
            // third lines and blue for the second and fourth.
            var linhas = new Dictionary<string, (IReadOnlyList<(double X, double Y)> XYs, IReadOnlyList<double> Cotas, Color Cor)>
            {
                { GlobaisSecoes.NPe01, (GlobaisSecoes.PlantaP3, _cotaP3, Colors.Red) },
                { GlobaisSecoes.NPe02, (GlobaisSecoes.PlantaP4, _cotaP4, Colors.Blue) },
                { GlobaisSecoes.NPe03, (GlobaisSecoes.PlantaP5, _cotaP5, Colors.Red) },
                { GlobaisSecoes.NPe04, (GlobaisSecoes.PlantaP6, _cotaP6, Colors.Blue) }
            };

            var centro = new Point3D(_info.X, _info.Y, _info.Z);

            var grid = new GridLinesVisual3D
            {
                Width = 100,
                Length = 100,
                MinorDistance = 5,
                MajorDistance = 10,
                Thickness = 0.05,
                Fill = Brushes.LightGray
            };
            // The grid is built around the origin and moved to the tower's X, Y, Z so it sits
            // under the tower.
            grid.Transform = new TranslateTransform3D(centro.X, centro.Y, centro.Z);
            ViewportPlanta.Children.Add(grid);

            foreach (var item in linhas)
            {
                string nome = item.Key;
                var (pontosXY, cotasZ, cor) = item.Value;

                DesenharEixo3D(pontosXY, cotasZ, cor);

                // The name label goes at the last point of each line, 0.5 above its level.
                var (xf, yf) = pontosXY[pontosXY.Count - 1];
                double zf = cotasZ[cotasZ.Count - 1];
                AdicionarLabel(xf, yf, zf + 0.5, nome, cor);
            }

            var pontoCentral = new Point3D(_info.X, _info.Y, _info.Z);
            ViewportPlanta.Children.Add(new SphereVisual3D
            {
                Center = pontoCentral,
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

            // pontoCentral is the tower centre; the axis line runs through it toward the forward
            // point.
            DesenharLinhaDeEixo(_pontoEstruturaAnterior, pontoCentral, _pontoEstruturaVante);

            ViewportPlanta.ZoomExtents();
        }

        /// <summary>
        /// Draws one polyline as a 0.3-diameter tube through the points in list order; it skips
        /// lists under two points and reports a size mismatch without drawing.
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

            var path = new Point3DCollection();

            for (int i = 0; i < pontosXY.Count; i++)
            {
                var (x, y) = pontosXY[i];
                double z = cotasZ[i];
                path.Add(new Point3D(x, y, z));
            }

            ViewportPlanta.Children.Add(new TubeVisual3D
            {
                Path = path,
                Diameter = 0.3,
                ThetaDiv = 12,
                Fill = new SolidColorBrush(cor)
            });
        }

        /// <summary>
        /// Billboard text keeps facing the camera; the brush takes the same colour as the line it
        /// names.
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
        /// Works in XY only, with Z held at the tower level. It draws a 40-unit black line centred
        /// on the tower along the direction to the forward point, plus a 3-unit red arrow at the
        /// forward end. For example, tower (0,0) and forward (10,0) give ux = 1: a line from
        /// (-20,0) to (20,0) and an arrow from (17,0) to (20,0).
        /// </summary>
        private void DesenharLinhaDeEixo(Point3D pRe, Point3D pTorre, Point3D pVante)
        {
            double dx = pVante.X - pTorre.X;
            double dy = pVante.Y - pTorre.Y;
            double distancia = Math.Sqrt(dx * dx + dy * dy);

            // Under 1 mm apart there is no usable direction, and dividing by such a small distance
            // would blow up the unit vector, so nothing is drawn.
            if (distancia < 0.001)
                return;

            double ux = dx / distancia;
            double uy = dy / distancia;
            double extensao = 20.0;

            Point3D pontoFrenteEixo = new Point3D(pTorre.X + ux * extensao, pTorre.Y + uy * extensao, pTorre.Z);
            Point3D pontoTrasEixo = new Point3D(pTorre.X - ux * extensao, pTorre.Y - uy * extensao, pTorre.Z);

            // LinesVisual3D takes consecutive pairs as separate segments, so the tower point is
            // repeated to form back-to-tower and tower-to-front segments.
            var pontos = new Point3DCollection
            {
                pontoTrasEixo,
                pTorre,
                pTorre,
                pontoFrenteEixo
            };

            ViewportPlanta.Children.Add(new LinesVisual3D
            {
                Points = pontos,
                Thickness = 3.0,
                Color = Colors.Black
            });

            double recuo = 3.0;
            // The arrow starts 3 units back from the front end and ends on it, so it points toward
            // the forward structure.
            Point3D inicioRe = new Point3D(pontoFrenteEixo.X - ux * recuo, pontoFrenteEixo.Y - uy * recuo, pontoFrenteEixo.Z);
            Point3D fimRe = pontoFrenteEixo;

            ViewportPlanta.Children.Add(new ArrowVisual3D
            {
                Point1 = inicioRe,
                Point2 = fimRe,
                Diameter = 0.5,
                ThetaDiv = 12,
                Fill = Brushes.Red
            });
        }

        /// <summary>
        /// Replaces the profile control's curves with the four profile level lists and sets its
        /// vertical range to their overall minimum and maximum plus 1 each way. Its width limit
        /// comes from GlobaisSecoes.MaiorLarguraDXF, and its origin is set to the middle of the
        /// control.
        /// </summary>
        private void DesenharPerfil()
        {
            PerfilViewControl.Perfis.Clear();

            var perfisParaDesenhar = new Dictionary<string, (IReadOnlyList<double> Cotas, Color Cor)>
            {
                { GlobaisSecoes.NPe01, (_cotaP3p, Colors.Red) },
                { GlobaisSecoes.NPe02, (_cotaP4p, Colors.Blue) },
                { GlobaisSecoes.NPe03, (_cotaP5p, Colors.Red) },
                { GlobaisSecoes.NPe04, (_cotaP6p, Colors.Blue) }
            };

            // Enumerable.Min and Max throw on an empty list, so each of the four profile lists
            // must hold at least one value here, even though the loop below only skips lists with
            // fewer than two.
            double cotaMin = new[]
            {
                _cotaP3p.Min(),
                _cotaP4p.Min(),
                _cotaP5p.Min(),
                _cotaP6p.Min()
            }.Min();

            double cotaMax = new[]
            {
                _cotaP3p.Max(),
                _cotaP4p.Max(),
                _cotaP5p.Max(),
                _cotaP6p.Max()
            }.Max();

            // Expande mais para garantir que o gabarito apareça
            cotaMin -= 1;
            cotaMax += 1;

            PerfilViewControl.LarguraMaxima = GlobaisSecoes.MaiorLarguraDXF;
            PerfilViewControl.CotaMinima = cotaMin;
            PerfilViewControl.CotaMaxima = cotaMax;
            PerfilViewControl.NumeroTorre = _info.Numero;
            // ActualWidth and ActualHeight are zero before layout, which is why this runs from
            // Loaded and not from the constructor.
            PerfilViewControl.OrigemTela = new Point(
                PerfilViewControl.ActualWidth / 2,
                PerfilViewControl.ActualHeight / 2
            );

            foreach (var nomePerfil in perfisParaDesenhar)
            {
                string pontoNome = nomePerfil.Key;
                var (cotas, cor) = nomePerfil.Value;

                if (cotas == null || cotas.Count < 2)
                    continue;

                // The horizontal axis is the sample index, not a measured distance: three levels
                // plot at 0, 1 and 2.
                var distanciasSimuladas = new List<double>(cotas.Count);
                for (int i = 0; i < cotas.Count; i++)
                    distanciasSimuladas.Add(i);

                // The indexer overwrites an entry with the same name instead of adding a
                // duplicate.
                PerfilViewControl.Perfis[pontoNome] = (
                    distanciasSimuladas,
                    cotas.ToList(),
                    cor
                );
            }

            PerfilViewControl.Atualizar();
        }
        private void ZoomExtents_Click(object sender, RoutedEventArgs e)
        {
            PerfilViewControl.ZoomExtents();
        }

        /// <summary>
        /// Fills the template controls and draws the template once. Both the full listing and the
        /// current-extension listing must be non-empty. Heights come from the full listing, while
        /// extension and foot sizes come from the current-extension listing. Called once from
        /// Loaded, since each call would subscribe the handlers again.
        /// </summary>
        private void CarregarDesenharGabarito()
        {
            if (GlobaisSecoes.ListagemGabarito == null || GlobaisSecoes.ListagemGabarito.Count == 0)
            {
                MessageBox.Show("ListagemGabarito está vazia. Verifique o carregamento do gabarito.");
                return;
            }
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual está vazia. Verifique o filtro pela extensão (EXT).");
                return;
            }

            // Atualiza TxtTorreTipo
            TxtTorreTipo.Text = GlobaisSecoes.TIPOSC;
            // The first item of the filtered list sets the extension shown, formatted with up to
            // three decimals in the current culture.
            double extensaoCorreta = GlobaisSecoes.ListaExtensaoAtual.First().EXT;
            TxtExtensao.Text = extensaoCorreta.ToString("0.###");
            // Preenche ComboBoxes
            var alturasUnicas = GlobaisSecoes.ListagemGabarito
                .Select(g => g.Altura)
                .Distinct()
                .OrderBy(a => a)
                .ToList();
            TxtAlturaTorre.ItemsSource = alturasUnicas;
            // Contains on doubles is exact equality; if the tower height is not an exact listed
            // value, the lowest height is selected.
            if (alturasUnicas.Contains(_info.Altura))
                TxtAlturaTorre.SelectedItem = _info.Altura;
            else
                TxtAlturaTorre.SelectedIndex = alturasUnicas.Count > 0 ? 0 : -1;
            var pesUnicos = GlobaisSecoes.ListaExtensaoAtual
                .Select(g => g.PE)
                .Distinct()
                .OrderBy(p => p)
                .ToList();

            CmbPeA.ItemsSource = pesUnicos;
            CmbPeB.ItemsSource = pesUnicos;
            CmbPeC.ItemsSource = pesUnicos;
            CmbPeD.ItemsSource = pesUnicos;

            // All four feet start on the global tower foot size when it is listed exactly,
            // otherwise on the smallest size.
            if (pesUnicos.Contains(GlobaisSecoes.PeTorre))
            {
                CmbPeA.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeB.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeC.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeD.SelectedItem = GlobaisSecoes.PeTorre;
            }
            else if (pesUnicos.Count > 0)
            {
                CmbPeA.SelectedIndex = 0;
                CmbPeB.SelectedIndex = 0;
                CmbPeC.SelectedIndex = 0;
                CmbPeD.SelectedIndex = 0;
            }

            // Limpa os radio buttons de pé de referência
            RbPeA.IsChecked = false;
            RbPeB.IsChecked = false;
            RbPeC.IsChecked = false;
            RbPeD.IsChecked = false;
            // Inscreve eventos
            TxtAlturaTorre.SelectionChanged += ComboBoxPe_SelectionChanged;
            // Handlers are attached only after the initial selections, so setting them above does
            // not trigger a redraw per combo.
            CmbPeA.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeB.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeC.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeD.SelectionChanged += ComboBoxPe_SelectionChanged;
            TxtElevacao.TextChanged += TxtElevacao_TextChanged;

            // RecalcularAfloramentos writes outcrop texts, and AtualizarAfloramentos then
            // overwrites them with the other formula, filling the pending values; the last call
            // decides what the user sees.
            RecalcularAfloramentos();
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();
            AtualizarAfloramentos();
        }
        /// <summary>
        /// Each keystroke in the elevation box refilters, redraws and recomputes every foot.
        /// </summary>
        private void TxtElevacao_TextChanged(object sender, TextChangedEventArgs e)
        {
           RedesenharGabarito();
        }
        /// <summary>
        /// Uses the outcrop formula without the height term and redraws the template. It neither
        /// updates the selected feet in the profile nor touches the pending values.
        /// </summary>
        private void AlturaOuPe_Changed(object sender, SelectionChangedEventArgs e)
        {
            RecalcularAfloramentos();
            DesenharGabaritoMagenta();
        }
        /// <summary>
        /// Fills each foot's outcrop text from CalcularAfloramento with up to two decimals; a foot
        /// with no size selected gets an empty text. Nothing happens while no height is selected.
        /// </summary>
        private void RecalcularAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem is not double alturaSelecionada)
                return;

            // The boxed double in SelectedItem unboxes to a value; anything else, including no
            // selection, gives null.
            var peA = (CmbPeA.SelectedItem as double?);
            var peB = (CmbPeB.SelectedItem as double?);
            var peC = (CmbPeC.SelectedItem as double?);
            var peD = (CmbPeD.SelectedItem as double?);

            TxtPeA.Text = peA.HasValue ? CalcularAfloramento(alturaSelecionada, peA.Value, "A").ToString("0.##") : "";
            TxtPeB.Text = peB.HasValue ? CalcularAfloramento(alturaSelecionada, peB.Value, "B").ToString("0.##") : "";
            TxtPeC.Text = peC.HasValue ? CalcularAfloramento(alturaSelecionada, peC.Value, "C").ToString("0.##") : "";
            TxtPeD.Text = peD.HasValue ? CalcularAfloramento(alturaSelecionada, peD.Value, "D").ToString("0.##") : "";
        }

        /// <summary>
        /// Returns the outcrop shown for one foot and stores that foot's computed level and width
        /// for Save. The level stored is the ground level plus the outcrop, so the ground level
        /// cancels out: centre level + tower height - template height + elevation. For example, 100
        /// + 30 - 27 + 0.5 gives 103.5 whatever the ground is at the foot.
        /// </summary>
        private double CalcularAfloramentoNovo(double altura, double pe, string nomePe)
        {
            double alturaTorre = altura;

            // Text in the height combo that parses as a number overrides the selected height
            // passed in.
            if (double.TryParse(TxtAlturaTorre.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var altManual))
            {
                alturaTorre = altManual;
            }

            double elevacaoTorre = 0;
            if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var eleManual))
            {
                elevacaoTorre = eleManual;
            }

            // Matches on foot size only, taking the first item with that size in the current
            // extension listing, whatever its height.
            var item = GlobaisSecoes.ListaExtensaoAtual
                .FirstOrDefault(g => g.PE == pe);

            if (item == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe} WAS");
                return 0;
            }

            // Atualiza diretamente a variável global LarguraAtual usando GlobaisSecoes
            GlobaisSecoes.LarguraAtual = item.Largura;

            // Once LarguraAtual is set from the matched item, CalcularCotasPontos places the feet
            // at half that width. Its template height is then subtracted from the tower height.
            double alturaGabarito = item.Altura;

            // Reads the row from GlobaisSecoes.LinhaClicada, not _linhaMatriz. The call also sets
            // CotaPCTorre, which is read next, so it must come first.
            var (cotaP3, cotaP4, cotaP5, cotaP6) = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);

            double cotaPtLocal = nomePe switch
            {
                "A" => cotaP3,
                "B" => cotaP4,
                "C" => cotaP5,
                "D" => cotaP6,
                _ => 0
            };
            // Worked case: tower 30, template 27, centre 100, ground at foot 99.2, elevation 0.5
            // gives ajuste = 3 + 0.8 + 0.5 = 4.3.
            double cotaPE = GlobaisSecoes.CotaPCTorre;
            // Cálculo do ajuste vertical
            double ajuste = alturaTorre - alturaGabarito + cotaPE - cotaPtLocal + elevacaoTorre;

            if (nomePe == "A")
            {
                // Columns 29..32 are foot levels A..D and 35..38 their widths; these keys are what
                // Save copies into the row.
                _valoresPendentes[29] = cotaP3 + ajuste;
                _valoresPendentes[35] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "B") { _valoresPendentes[30] = cotaP4 + ajuste; _valoresPendentes[36] = GlobaisSecoes.LarguraAtual; }
            if (nomePe == "C") { _valoresPendentes[31] = cotaP5 + ajuste; _valoresPendentes[37] = GlobaisSecoes.LarguraAtual; }
            if (nomePe == "D") { _valoresPendentes[32] = cotaP6 + ajuste; _valoresPendentes[38] = GlobaisSecoes.LarguraAtual; }

            return ajuste;
        }

        /// <summary>
        /// Older outcrop formula: the drop from the tower centre level to the ground at the foot,
        /// plus the elevation. The item must match both height and foot size exactly. Its width is
        /// stored globally before the feet are placed, but nothing is stored for Save.
        /// </summary>
        private double CalcularAfloramento(double altura, double pe, string nomePe)
        {
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual está vazia ao calcular afloramento para pé " + nomePe);
                return 0;
            }

            double elevacaoTorre = 0;
            if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out var eleManual))
            {
                elevacaoTorre = eleManual;
            }

            // Exact double equality on both height and foot size; with no match the result is 0
            // after a message.
            var item = GlobaisSecoes.ListaExtensaoAtual
                .FirstOrDefault(g => g.Altura == altura && g.PE == pe);

            if (item == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe}");
                return 0;
            }

            // Atualiza diretamente a variável global (não usa variável local)
            GlobaisSecoes.LarguraAtual = item.Largura;

            // Same ordering rule as in CalcularAfloramentoNovo: this call sets CotaPCTorre before
            // it is read.
            var (cotaP3, cotaP4, cotaP5, cotaP6) = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);

            double cotaPtLocal = nomePe switch
            {
                "A" => cotaP3,
                "B" => cotaP4,
                "C" => cotaP5,
                "D" => cotaP6,
                _ => 0
            };

            // Example: centre 100, ground at foot 99.2, elevation 0.5 give 1.3.
            double ajuste = GlobaisSecoes.CotaPCTorre - cotaPtLocal + elevacaoTorre;

            return ajuste;
        }

        /// <summary>
        /// Rebuilds the template points from the current extension listing ordered by height. Each
        /// point goes at its width horizontally, with its height offset from the selected height
        /// plus the elevation vertically. It needs a selected height.
        /// </summary>
        private void DesenharGabaritoMagenta()
        {
            PerfilViewControl.PontosGabarito.Clear();
            if (TxtAlturaTorre.SelectedItem is not double alturaSelecionada)
                return;

            double elevacaoTorre = 0;
            // TryParse leaves 0 on failure, so an empty or bad elevation draws as no elevation.
            double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out elevacaoTorre);

            var pontos = GlobaisSecoes.ListaExtensaoAtual
                .OrderBy(g => g.Altura)
                .ToList();

            if (pontos.Count == 0)
                return;

            foreach (var item in pontos)
            {
                // Selected height 30, item height 27 and elevation 0.5 plot at y = 3.5; the item
                // matching the selected height plots at the elevation itself.
                double y = alturaSelecionada - item.Altura + elevacaoTorre;
                PerfilViewControl.PontosGabarito.Add((
                    item.Largura,
                    y,
                    item.Altura,
                    item.PE,
                    item.EXT
                ));
            }
            PerfilViewControl.Atualizar();
        }
        /// <summary>
        /// Shows the outcrop per foot with two decimals and, through CalcularAfloramentoNovo,
        /// refreshes the pending level and width for Save. A foot with no size gets an empty text,
        /// and its earlier pending values stay.
        /// </summary>
        private void AtualizarAfloramentos()
        {
            if (TxtAlturaTorre.SelectedItem is not double alturaSelecionada)
                return;

            // Para cada ComboBox, calcula o afloramento só se o valor for válido
            if (CmbPeA.SelectedItem is double peA)
            {
                double aflPeA = CalcularAfloramentoNovo(alturaSelecionada, peA, "A");
                TxtPeA.Text = aflPeA.ToString("F2");
            }
            else
            {
                TxtPeA.Text = string.Empty;
            }

            if (CmbPeB.SelectedItem is double peB)
            {
                double aflPeB = CalcularAfloramentoNovo(alturaSelecionada, peB, "B");
                TxtPeB.Text = aflPeB.ToString("F2");
            }
            else
            {
                TxtPeB.Text = string.Empty;
            }

            if (CmbPeC.SelectedItem is double peC)
            {
                double aflPeC = CalcularAfloramentoNovo(alturaSelecionada, peC, "C");
                TxtPeC.Text = aflPeC.ToString("F2");
            }
            else
            {
                TxtPeC.Text = string.Empty;
            }

            if (CmbPeD.SelectedItem is double peD)
            {
                double aflPeD = CalcularAfloramentoNovo(alturaSelecionada, peD, "D");
                TxtPeD.Text = aflPeD.ToString("F2");
            }
            else
            {
                TxtPeD.Text = string.Empty;
            }
        }

        /// <summary>
        /// Shared by the height combo and all four foot combos.
        /// </summary>
        private void ComboBoxPe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           RedesenharGabarito();
        }

        private void BtDesenhar_Click(object sender, RoutedEventArgs e)
        {
            RedesenharGabarito();
        }
        /// <summary>
        /// Refilters the current extension listing from the extension text, then redraws the
        /// template, the selected feet and the outcrops, in that order, so all three use the same
        /// filtered list.
        /// </summary>
        private void RedesenharGabarito()
        {
            // Uses the current culture with default number styles, unlike the other parses here
            // that use NumberStyles.Any; on failure the previous filter is kept.
            if (double.TryParse(TxtExtensao.Text, out double extensaoCorreta))
            {
                // Exact equality against EXT: a value that matches no item leaves the list empty,
                // so the template and feet draw nothing and the outcrops report no match.
                GlobaisSecoes.ListaExtensaoAtual = GlobaisSecoes.ListagemGabarito
                    .Where(g => g.EXT == extensaoCorreta)
                    .ToList();
            }
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();
            AtualizarAfloramentos();
        }

        /// <summary>
        /// Marks on the profile which template item each foot's size picks. With no height selected
        /// it clears them and refreshes.
        /// </summary>
        private void AtualizarPesSelecionadosNoGabarito()
        {
            PerfilViewControl.PesSelecionados.Clear();
            if (TxtAlturaTorre.SelectedItem is not double alturaSelecionada)
            {
                PerfilViewControl.Atualizar();
                return;
            }

            AdicionarPeSelecionado("A", CmbPeA, alturaSelecionada);
            AdicionarPeSelecionado("B", CmbPeB, alturaSelecionada);
            AdicionarPeSelecionado("C", CmbPeC, alturaSelecionada);
            AdicionarPeSelecionado("D", CmbPeD, alturaSelecionada);

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Looks up the first item of the current extension listing with the selected size and
        /// stores its size, width and height under the foot's letter; no selection or no match
        /// leaves that foot out.
        /// </summary>
        private void AdicionarPeSelecionado(string nomePe, ComboBox cmbPe, double alturaSelecionada)
        {
            if (cmbPe.SelectedItem is double peSelecionado)
            {
                var item = GlobaisSecoes.ListaExtensaoAtual
                    .FirstOrDefault(g => g.PE == peSelecionado);

                if (item != null)
                {
                    PerfilViewControl.PesSelecionados[nomePe] = (peSelecionado, item.Largura, item.Altura);
                }
            }
        }

        /// <summary>
        /// Places the four feet for one matrix row and returns the ground level under each from the
        /// TIN. It also stores the row's centre level in CotaPCTorre as a side effect. A row
        /// outside the matrix throws IndexOutOfRangeException.
        /// </summary>
        private (double cotaP3, double cotaP4, double cotaP5, double cotaP6)
        CalcularCotasPontos(int linhaMatriz)
        {
            double x1 = _matrizdeDados[linhaMatriz, 6];
            double y1 = _matrizdeDados[linhaMatriz, 7];
            double x2 = _matrizdeDados[linhaMatriz, 9];
            double y2 = _matrizdeDados[linhaMatriz, 10];

            double cotaPC = _matrizdeDados[linhaMatriz, 8];

            GlobaisSecoes.CotaPCTorre = cotaPC;

            // The foot offset from the tower centre is half the current width, so LarguraAtual
            // must be set for the right item before this runs. The angle is in degrees, as
            // CalcularTodosPontos converts it.
            double distancia = GlobaisSecoes.LarguraAtual / 2.0;
            double angulo = GlobaisSecoes.AngPernaSC;

            // Chamada 1 — gera os 4 pontos dos pés
            CalcularTodosPontos(
                x1, y1, x2, y2,
                distancia, angulo,
                out var p3, out var p4, out var p5, out var p6);

            // Chamada 2 — Interpola as cotas dos pontos no TIN
            double cotaP3 = InterpoladorTIN.InterpolarZ(p3.x, p3.y, _triangulos);
            // The four interpolated levels come back in foot order A..D, matching the nomePe
            // switch used by the callers.
            double cotaP4 = InterpoladorTIN.InterpolarZ(p4.x, p4.y, _triangulos);
            double cotaP5 = InterpoladorTIN.InterpolarZ(p5.x, p5.y, _triangulos);
            double cotaP6 = InterpoladorTIN.InterpolarZ(p6.x, p6.y, _triangulos);

            return (cotaP3, cotaP4, cotaP5, cotaP6);
        }

        /// <summary>
        /// Puts four points at distance dist from (x1, y1), at angle ang in degrees either side of
        /// the line toward (x2, y2) and either side of its reverse. P5 is opposite P3 and P6 is
        /// opposite P4 across (x1, y1). Example: a line along +X, ang 45 and dist 5 give offsets
        /// (3.54, 3.54), (3.54, -3.54), (-3.54, -3.54) and (-3.54, 3.54).
        /// </summary>
        public static void CalcularTodosPontos(
     double x1, double y1,
     double x2, double y2,
     double dist, double ang,
     out (double x, double y) p3,
     out (double x, double y) p4,
     out (double x, double y) p5,
     out (double x, double y) p6)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            // Atan2 covers all quadrants; equal points give Atan2(0, 0) = 0, so the line is taken
            // along +X.
            double linhaAngulo = Math.Atan2(dy, dx);

            double angRad = ang * (Math.PI / 180.0);

            double angP3 = linhaAngulo + angRad;
            p3 = (
                x: x1 + dist * Math.Cos(angP3),
                y: y1 + dist * Math.Sin(angP3)
            );

            double angP4 = linhaAngulo - angRad;
            p4 = (
                x: x1 + dist * Math.Cos(angP4),
                y: y1 + dist * Math.Sin(angP4)
            );

            // Adding PI turns the direction half a turn, which mirrors the point through (x1, y1).
            double angP5 = linhaAngulo + angRad + Math.PI;
            p5 = (
                x: x1 + dist * Math.Cos(angP5),
                y: y1 + dist * Math.Sin(angP5)
            );

            double angP6 = linhaAngulo - angRad + Math.PI;
            p6 = (
                x: x1 + dist * Math.Cos(angP6),
                y: y1 + dist * Math.Sin(angP6)
            );
        }
        /// <summary>
        /// Plain holder of the tower's number, type, height, centre and forward XY; the constructor
        /// copies each argument into its property.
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
            public TorreInfo(string numero, string tipo, double altura,
                             double x, double y, double z,
                             double vanteX, double vanteY)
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
