/*
 * Draws the located structures, their cable catenaries and span labels onto estruturasCanvas, and
 * a plan strip of interferences, vertices, obstacles and structures onto faixaPlantaCanvas.
 * DesenharEstruturas is the entry point. It clears the canvas, reloads the cable catalog, resets
 * the criterion cache that every later ObterTracaoEPeso call shares, builds a global VM/VG map,
 * and calls DesenharTramo for each tramo. After that it refreshes the plan and 3D controls and
 * redraws the strip. DesenharTramo sorts each tramo by progressiva, computes catenary vertices
 * with c = tension / weight, draws the curves, then draws each structure with its spans. The same
 * vertex formula appears in three methods and must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Point = System.Windows.Point;

namespace JalsaFen
{
    public partial class MainWindow
    {
        /// <summary>
        /// X is progressiva times _escalaH. Y is baseY plus the lateral offset from the axis,
        /// scaled so the strip half-width maps to 56 px. Every offset is clamped to ±half-width, so
        /// anything outside the strip is drawn on a border line.
        /// </summary>
        private void DesenharFaixaPlanta()
        {
            faixaPlantaCanvas.Children.Clear();
            // Clearing comes before the early return, so a missing profile or one with a single
            // vertex leaves the strip empty.
            if (_perfilAtual == null || _perfilAtual.Vertices.Count < 2) return;

            const double baseY = 70;
            const double racioVertical = 56.0;
            // A non-positive width falls back to 10, which also keeps racioHorizontal finite.
            // Example: width 20 gives 2.8 px per unit, so an offset of +20 lands at baseY + 56 on
            // the yellow line.
            double faixaLarguraPerfil = _perfilAtual.LarguraFaixaPerfil > 0 ? _perfilAtual.LarguraFaixaPerfil : 10.0;
            double racioHorizontal = racioVertical / faixaLarguraPerfil;
            double eixoX = _perfilAtual.ExtensaoTotal * _escalaH;
            var cyan = new SolidColorBrush(Color.FromRgb(0, 224, 224));
            // Frozen brushes are immutable and can be shared by many shapes without change
            // tracking.
            cyan.Freeze();
            var red = new SolidColorBrush(Colors.Red);
            red.Freeze();
            var yellow = new SolidColorBrush(Colors.Yellow);
            yellow.Freeze();
            // The cyan axis is at offset 0. The red dashed line marks offset −width (above) and
            // the yellow dashed line marks +width (below), because canvas Y grows downward.
            faixaPlantaCanvas.Children.Add(new Line { X1 = 0, Y1 = baseY, X2 = eixoX, Y2 = baseY, Stroke = cyan, StrokeThickness = 1.2 });
            faixaPlantaCanvas.Children.Add(new Line { X1 = 0, Y1 = baseY - racioVertical, X2 = eixoX, Y2 = baseY - racioVertical, Stroke = red, StrokeThickness = 0.8, StrokeDashArray = new DoubleCollection { 4, 3 } });
            faixaPlantaCanvas.Children.Add(new Line { X1 = 0, Y1 = baseY + racioVertical, X2 = eixoX, Y2 = baseY + racioVertical, Stroke = yellow, StrokeThickness = 0.8, StrokeDashArray = new DoubleCollection { 4, 3 } });

            if (_interferenciasDxfUtm.Count > 0)
            {
                // The projected polylines are used as (progressiva, axis offset) pairs: Item1 is
                // scaled horizontally and Item2 is clamped as an offset.
                var interfFaixa = InterferenciasDxfService.ProjetarNaFaixa(_interferenciasDxfUtm, _perfilAtual.Vertices);
                foreach (var poli in interfFaixa)
                {
                    var brushCor = new SolidColorBrush(Color.FromRgb(poli.R, poli.G, poli.B));
                    brushCor.Freeze();
                    // Each consecutive pair of points becomes one Line, so a polyline with fewer
                    // than two points draws nothing.
                    for (int k = 0; k < poli.Pontos.Count - 1; k++)
                    {
                        double x1 = poli.Pontos[k].Item1 * _escalaH;
                        double y1 = baseY + Math.Max(-faixaLarguraPerfil, Math.Min(faixaLarguraPerfil, poli.Pontos[k].Item2)) * racioHorizontal;
                        double x2 = poli.Pontos[k + 1].Item1 * _escalaH;
                        double y2 = baseY + Math.Max(-faixaLarguraPerfil, Math.Min(faixaLarguraPerfil, poli.Pontos[k + 1].Item2)) * racioHorizontal;
                        faixaPlantaCanvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brushCor, StrokeThickness = 1.0 });
                    }
                }
            }

            if (_interferenciasTextosUtm.Count > 0)
            {
                var textosFaixa = InterferenciasDxfService.ProjetarTextosNaFaixa(_interferenciasTextosUtm, _perfilAtual.Vertices);
                foreach (var txt in textosFaixa)
                {
                    double x = txt.Progressiva * _escalaH;
                    double y = baseY + Math.Max(-faixaLarguraPerfil, Math.Min(faixaLarguraPerfil, txt.DistEixo)) * racioHorizontal;
                    // The rotation is about the top-left corner, so the text rises upward from y
                    // and its line height extends rightward. The −6 shift roughly centres the 8 pt
                    // text on the progressiva.
                    var tb = new TextBlock { Text = txt.Texto, Foreground = new SolidColorBrush(Color.FromRgb(txt.R, txt.G, txt.B)), FontSize = 8,
                        RenderTransform = new RotateTransform(-90) };
                    Canvas.SetLeft(tb, x - 6); Canvas.SetTop(tb, y);
                    faixaPlantaCanvas.Children.Add(tb);
                }
            }

            var brushVert = new SolidColorBrush(Colors.White);
            brushVert.Freeze();
            foreach (var v in _perfilAtual.Vertices)
            {
                double x = v.Progressiva * _escalaH;
                var elipse = new Ellipse { Width = 3, Height = 3, Fill = brushVert, Stroke = brushVert, StrokeThickness = 1.0 };
                // 68.5 is baseY − 1.5, which centres the 3 px dot on the axis line.
                Canvas.SetLeft(elipse, x - 1.5); Canvas.SetTop(elipse, 68.5);
                faixaPlantaCanvas.Children.Add(elipse);
                var txt = new TextBlock { Text = v.Nome, Foreground = brushVert, FontSize = 8, FontWeight = FontWeights.Bold };
                Canvas.SetLeft(txt, x + 4); Canvas.SetTop(txt, baseY - 12);
                faixaPlantaCanvas.Children.Add(txt);
            }

            // The colour table is loaded once per redraw from the active project. ResolverCor then
            // maps each obstacle code to a colour.
            var obsCoresFaixa = CoresObstaculosService.Carregar(Globais.CaminhoProjetoAtivo);
            foreach (var obs in _perfilAtual.Obstaculos)
            {
                var brush = new SolidColorBrush(CoresObstaculosService.ResolverCor(obs.Codigo, obsCoresFaixa));
                brush.Freeze();
                double x = obs.Progressiva * _escalaH;
                double val = Math.Max(-faixaLarguraPerfil, Math.Min(faixaLarguraPerfil, obs.DistEixo));
                double y = baseY + val * racioHorizontal;
                var el = new Ellipse { Width = 5, Height = 5, Fill = brush, Stroke = brush, StrokeThickness = 0.5 };
                Canvas.SetLeft(el, x - 2.5); Canvas.SetTop(el, y - 2.5);
                faixaPlantaCanvas.Children.Add(el);
            }

            // Structures are added last, so they paint over everything else in the strip. They sit
            // on the axis whatever their offset, with the number below and to the right.
            var brushEst = new SolidColorBrush(CorEstrutura);
            brushEst.Freeze();
            foreach (var tramo in _tramosLocados)
            {
                foreach (var est in tramo.Estruturas)
                {
                    double x = est.Progressiva * _escalaH;
                    var el = new Ellipse { Width = 8, Height = 8, Fill = brushEst, Stroke = brushVert, StrokeThickness = 1 };
                    Canvas.SetLeft(el, x - 4); Canvas.SetTop(el, baseY - 4);
                    faixaPlantaCanvas.Children.Add(el);
                    var lbl = new TextBlock { Text = est.Numero.ToString(), Foreground = brushEst, FontSize = 8, FontWeight = FontWeights.Bold };
                    Canvas.SetLeft(lbl, x + 5); Canvas.SetTop(lbl, baseY + 2);
                    faixaPlantaCanvas.Children.Add(lbl);
                }
            }
        }

        /// <summary>
        /// This is a binary search that assumes pontos is non-empty and sorted ascending by
        /// Progressiva. It finds the first index at or past the target, then prefers the previous
        /// point when it is as close or closer. Example: progressivas 0, 10, 20 with target 14 give
        /// lo = 2, and since |10−14| ≤ |20−14| it returns the point at 10.
        /// </summary>
        private static PontoTerrenoPerfil PontoMaisProximo(List<PontoTerrenoPerfil> pontos, double progressiva)
        {
            int lo = 0, hi = pontos.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (pontos[mid].Progressiva < progressiva)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            // On a tie the earlier point wins. A target past the last point leaves lo on the last
            // index.
            if (lo > 0 && Math.Abs(pontos[lo - 1].Progressiva - progressiva) <= Math.Abs(pontos[lo].Progressiva - progressiva))
                return pontos[lo - 1];
            return pontos[lo];
        }

        private void DesenharEstruturas()
        {
            estruturasCanvas.Children.Clear();
            // The catalog and a fresh criterion cache are shared by every ObterTracaoEPeso call
            // made during this redraw and by later ObterTracaoTramoAtivo calls. The `??
            // CaboCatalogo.Carregar()` fallbacks cover calls made before the first redraw.
            _cabosCacheDesenho = CaboCatalogo.Carregar();
            _criteriosCacheDesenho = new Dictionary<string, CriterioModel>();

            var mapaVmVg = ConstruirMapaVmVgGlobal();

            foreach (var tramo in _tramosLocados)
                DesenharTramo(tramo, mapaVmVg);

            // Zone 23 is used when no profile is loaded.
            int zonaUtm = _perfilAtual?.ZonaUtmNumero ?? 23;
            plantaControl.AtualizarEstruturas(_tramosLocados, zonaUtm);
            plano3DControl.AtualizarEstruturas(_tramosLocados, zonaUtm);
            // The strip is redrawn here because it also plots the structures of _tramosLocados.
            DesenharFaixaPlanta();
            _barraEdicao?.AtualizarTracaoAtual();
        }

        /// <summary>
        /// The cable choice selects which criterion name is used, and any value not listed falls
        /// back to tramo.Criterio. The result is null when there is no active tramo, fewer than two
        /// structures, no criterion name, or a non-positive tension. TracaoManualOverride is not
        /// consulted here.
        /// </summary>
        public double? ObterTracaoTramoAtivo(CaboSelecionadoTramo cabo = CaboSelecionadoTramo.Condutor1)
        {
            var tramo = GetTramoAtivo();
            if (tramo == null || tramo.Estruturas.Count < 2) return null;
            var criterioNome = cabo switch
            {
                CaboSelecionadoTramo.Condutor2 => tramo.CriterioCirc2,
                CaboSelecionadoTramo.PR1 => tramo.CriterioPR1,
                CaboSelecionadoTramo.PR2 => tramo.CriterioPR2,
                _ => tramo.Criterio
            };
            if (string.IsNullOrEmpty(criterioNome)) return null;
            var ordenadas = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            var (tracaoC, _) = CatenariaService.ObterTracaoEPeso(
                Globais.CaminhoProjetoAtivo,
                criterioNome,
                ordenadas,
                _criteriosCacheDesenho,
                _cabosCacheDesenho ?? CaboCatalogo.Carregar());
            return tracaoC > 0 ? tracaoC : (double?)null;
        }

        /// <summary>Um único mapa ProgKey→(VM,VG,VGX) calculado pela passagem global de LocacaoService.Mesclar.</summary>
        private Dictionary<long, (double VM, double VG, double VGX)>? ConstruirMapaVmVgGlobal()
        {
            // A null map makes DesenharTramo give both end structures NaN for VM, VG and VGX.
            if (_tramosLocados.Count == 0 || string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
                return null;

            // The temperature override is passed only when the weight span at temperature is being
            // shown.
            double? tempOverride = _cfgTexto.MostrarVaoGravanteTemp ? TemperaturaVaoGravanteConfig() : null;
            var globais = LocacaoService.Mesclar(_tramosLocados, Globais.CaminhoProjetoAtivo, tempOverride);
            // Entries are keyed by progressiva rounded to hundredths. If two results round to the
            // same key, the later one overwrites the earlier.
            var mapa = new Dictionary<long, (double, double, double)>(globais.Count);
            foreach (var eg in globais)
                mapa[ProgKeyVmVg(eg.Estrutura.Progressiva)] = (eg.VM, eg.VG, eg.VGX);
            return mapa;
        }

        /// <summary>
        /// Example: 1234.567 becomes 123456.7 and rounds to 123457, so progressivas that agree to
        /// about 0.005 share a key. Math.Round uses round-half-to-even by default.
        /// </summary>
        private static long ProgKeyVmVg(double p) => (long)Math.Round(p * 100);

        private void DesenharTramo(
            TramoLocado tramo,
            Dictionary<long, (double VM, double VG, double VGX)>? mapaVmVg)
        {
            // With no structures, nothing is drawn for the tramo, not even its info text.
            if (tramo.Estruturas.Count == 0) return;

            var sorted = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();

            // The value is the square root of the sum of cubed spans divided by the sum of spans.
            // Example: spans 300 and 400 give (27e6 + 64e6) / 700 = 130000, whose root is 360.56.
            // It stays NaN with one structure or a zero total length, and is then shown as
            // "XX,XX".
            double vaoBasico = double.NaN;
            if (sorted.Count >= 2)
            {
                double sumCubed = 0, sumDist = 0;
                for (int i = 0; i < sorted.Count - 1; i++)
                {
                    double d = sorted[i + 1].Progressiva - sorted[i].Progressiva;
                    sumCubed += d * d * d;
                    sumDist += d;
                }
                if (sumDist > 0) vaoBasico = Math.Sqrt(sumCubed / sumDist);
            }

            var (tracaoC, pesoCabo) = CarregarDadosParaCatenaria(sorted, tramo.Criterio);
            // The manual override replaces only the circuit 1 tension. The cable weight is still
            // the computed one.
            double tracaoEfetivaC = tramo.TracaoManualOverride ?? tracaoC;

            // Vértices das catenárias (xk[i] entre as estruturas i e i+1)
            double[] xk = ComputarVerticesCatenaria(sorted, tracaoEfetivaC, pesoCabo);
            // Weight spans come from the vertex positions, so an invalid tension or weight gives
            // the zero-filled vertices returned by ComputarVerticesCatenaria.
            double[] vaoGrav = ComputarVaoGravante(sorted, xk);

            // Vão gravante na temperatura configurada
            double[] vaoGravTemp = new double[sorted.Count];
            // This recomputes tension and weight at the configured temperature, without the manual
            // override. When the option is off, vaoGravTemp stays zero-filled.
            if (_cfgTexto.MostrarVaoGravanteTemp)
            {
                double temp = TemperaturaVaoGravanteConfig();
                var (tracaoTemp, pesoTemp) = CatenariaService.ObterTracaoEPeso(
                    Globais.CaminhoProjetoAtivo,
                    tramo.Criterio,
                    sorted,
                    _criteriosCacheDesenho,
                    _cabosCacheDesenho ?? CaboCatalogo.Carregar(),
                    temp);
                double[] xkTemp = ComputarVerticesCatenaria(sorted, tracaoTemp, pesoTemp);
                vaoGravTemp = ComputarVaoGravante(sorted, xkTemp);
            }

            // Circuit 1 curves are skipped when tension or weight is non-positive, because c would
            // be invalid.
            if (tracaoEfetivaC > 0 && pesoCabo > 0)
            {
                DesenharCatenarias(sorted, tracaoEfetivaC, pesoCabo);
                DesenharCatenarasVerificacao(sorted, tracaoEfetivaC / pesoCabo, false);
            }

            // Segundo circuito: catenária independente
            if (!string.IsNullOrEmpty(tramo.CriterioCirc2))
            {
                // Circuit 2 uses its own criterion and its own manual override, independent of
                // circuit 1.
                var (tracaoC2, pesoCabo2) = CatenariaService.ObterTracaoEPeso(
                    Globais.CaminhoProjetoAtivo,
                    tramo.CriterioCirc2,
                    sorted,
                    _criteriosCacheDesenho,
                    _cabosCacheDesenho ?? CaboCatalogo.Carregar());
                double tracaoEfetivaC2 = tramo.TracaoManualOverrideCirc2 ?? tracaoC2;
                if (tracaoEfetivaC2 > 0 && pesoCabo2 > 0)
                {
                    DesenharCatenariasCircuito2(sorted, tracaoEfetivaC2 / pesoCabo2);
                    DesenharCatenarasVerificacao(sorted, tracaoEfetivaC2 / pesoCabo2, true);
                }
            }

            DesenharCatenarasPararaios(sorted, tramo);

            for (int i = 0; i < sorted.Count; i++)
            {
                // End structures read VM, VG and VGX from the global map by centimetre key, and a
                // missing key gives NaN. Interior structures use values computed from this tramo
                // alone.
                bool ehExtremo = (i == 0 || i == sorted.Count - 1);

                double vaoMedio, vaoGravante, vaoGravanteTemp;
                if (ehExtremo && mapaVmVg != null)
                {
                    var key = ProgKeyVmVg(sorted[i].Progressiva);
                    if (mapaVmVg.TryGetValue(key, out var vmvg))
                    {
                        vaoMedio = vmvg.VM;
                        vaoGravante = vmvg.VG;
                        vaoGravanteTemp = vmvg.VGX;
                    }
                    else
                    {
                        vaoMedio = double.NaN;
                        vaoGravante = double.NaN;
                        vaoGravanteTemp = double.NaN;
                    }
                }
                else
                {
                    // This branch also runs for end structures when the map is null, which is why
                    // they get NaN here.
                    vaoMedio = ehExtremo ? double.NaN : CalcularVaoMedio(sorted, i);
                    vaoGravante = ehExtremo ? double.NaN : vaoGrav[i];
                    vaoGravanteTemp = ehExtremo ? double.NaN : vaoGravTemp[i];
                }

                DesenharEstrutura(sorted[i], vaoMedio, vaoGravante, vaoGravanteTemp);
            }

            // The tramo label and basic span are anchored at the first structure by progressiva.
            DesenharInfoTramo(sorted[0], vaoBasico, tramo.NomeTramo);
            DesenharRotulosVao(sorted);
        }

        private void DesenharInfoTramo(EstruturaLocada e1, double vaoBasico, string nomeTramo)
        {
            // Elevations are scaled by the product of both scales, while progressiva uses _escalaH
            // alone. The text lines sit 28 and 38 px below the terrain point.
            double escalaVisual = _escalaH * _escalaV;
            double x = e1.Progressiva * _escalaH;
            double baseY = BaseYCanvas - (e1.CotaTerreno - _cotaMin) * escalaVisual;
            var brush = new SolidColorBrush(CorTextos);
            var ptBr = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
            // pt-BR formatting writes the decimal with a comma, matching the "XX,XX" placeholder.
            string strVaoBasico = double.IsNaN(vaoBasico) ? "XX,XX" : vaoBasico.ToString("F2", ptBr);
            string[] lines = new[] { $"Tramo={nomeTramo}", $"Vão Básico={strVaoBasico}" };
            for (int li = 0; li < lines.Length; li++)
            {
                var tb = new TextBlock { Text = lines[li], Foreground = brush, FontSize = 7 };
                Canvas.SetLeft(tb, x + 3); Canvas.SetTop(tb, baseY + 28 + li * 10);
                estruturasCanvas.Children.Add(tb);
            }
        }

        /// <summary>
        /// Each span length is centred above the higher of the two phase 3 attachments. Min picks
        /// the higher point because canvas Y grows downward.
        /// </summary>
        private void DesenharRotulosVao(List<EstruturaLocada> sorted)
        {
            if (sorted.Count < 2) return;
            double escalaVisual = _escalaH * _escalaV;
            var brush = new SolidColorBrush(CorTextos);
            var ptBr = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
            // The label size comes from configuration and defaults to 7 when parsing fails.
            double rotuloVaoPx = ParsearFonteConfig(_cfgTexto.TamanhoFonteVao, 7.0);
            for (int i = 0; i < sorted.Count - 1; i++)
            {
                var a = sorted[i]; var b = sorted[i + 1];
                double vao = b.Progressiva - a.Progressiva;
                double yA = BaseYCanvas - (a.CotaTerreno + a.AlturaUtil + a.DistF1F2 + a.DistF2F3 - _cotaMin) * escalaVisual;
                double yB = BaseYCanvas - (b.CotaTerreno + b.AlturaUtil + b.DistF1F2 + b.DistF2F3 - _cotaMin) * escalaVisual;
                double yTopoVao = Math.Min(yA, yB) - 12;
                double xMid = (a.Progressiva + b.Progressiva) / 2 * _escalaH;
                var tb = new TextBlock { Text = vao.ToString("F2", ptBr), Foreground = brush, FontSize = rotuloVaoPx };
                // The block is measured first because DesiredSize is zero until Measure runs, and
                // its width is needed for centring.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(tb, xMid - tb.DesiredSize.Width / 2);
                Canvas.SetTop(tb, yTopoVao);
                estruturasCanvas.Children.Add(tb);
            }
        }

        private (double tracao, double pesoCabo) CarregarDadosParaCatenaria(
            List<EstruturaLocada> sorted,
            string criterioNome)
            => CatenariaService.ObterTracaoEPeso(
                Globais.CaminhoProjetoAtivo,
                criterioNome,
                sorted,
                _criteriosCacheDesenho,
                _cabosCacheDesenho ?? CaboCatalogo.Carregar());

        /// <summary>Lógica pura de catenária: computa os vértices (ponto mais baixo) de cada vão.
        /// xk[i] = progressiva do vértice da catenária entre a estrutura (i) e a estrutura (i+1)</summary>
        internal static double[] ComputarVerticesCatenaria(List<EstruturaLocada> sorted, double tracao, double pesoCabo)
        {
            // Degenerate input returns a zero-filled array of length max(0, count − 1), so an
            // empty list gives an empty array rather than NaN values.
            int nSpans = sorted.Count - 1;
            if (nSpans <= 0 || tracao <= 0 || pesoCabo <= 0)
                return new double[Math.Max(0, nSpans)];
            double c = tracao / pesoCabo;
            var xk = new double[nSpans];
            for (int i = 0; i < nSpans; i++)
            {
                double L = sorted[i + 1].Progressiva - sorted[i].Progressiva;
                // Only the lowest attachment (terrain plus AlturaUtil) is used, so all phases
                // share these vertices.
                double h1 = sorted[i].CotaTerreno + sorted[i].AlturaUtil;
                double h2 = sorted[i + 1].CotaTerreno + sorted[i + 1].AlturaUtil;
                double dh = h2 - h1;

                // deltaX is L/2 − c·asinh(dh / (2c·sinh(L/2c))), since Log(k + √(k²+1)) is
                // asinh(k). Example: dh = 0 gives k = 0 and a vertex at mid-span. A higher right
                // support moves the vertex toward the left, and a large dh can push it past a
                // support.
                double sinhVal = Math.Sinh(L / (2 * c));
                // sinh is near zero only when L is about 0, as with coincident structures, and k
                // is then forced to 0 instead of dividing by zero.
                double k = Math.Abs(sinhVal) > 1e-12 ? dh / (2 * c * sinhVal) : 0;
                double deltaX = L / 2 - c * Math.Log(k + Math.Sqrt(k * k + 1));
                xk[i] = sorted[i].Progressiva + deltaX;
            }
            return xk;
        }

        private double TemperaturaVaoGravanteConfig()
        {
            // The text is parsed with invariant culture, so a point is the decimal separator.
            // Unparseable text yields 0.
            if (!double.TryParse(_cfgTexto.TemperaturaVaoGravante, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double t))
                return 0;
            return t;
        }

        /// <summary>Vão gravante = distância horizontal entre os vértices das catenárias adjacentes à estrutura.
        /// Para a estrutura i (não-extremo): xk[i] - xk[i-1].
        /// Para extremos: distância entre o extremo e o vértice mais próximo.</summary>
        internal static double[] ComputarVaoGravante(List<EstruturaLocada> sorted, double[] xk)
        {
            int n = sorted.Count;
            var vaoGrav = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Example: structures at 0, 300 and 700 with vertices at 150 and 500 give weight
                // spans 150, 350 and 200. A single structure leaves xk empty and yields NaN.
                if (i == 0 && xk.Length >= 1)
                    vaoGrav[i] = xk[0] - sorted[0].Progressiva;
                else if (i == n - 1 && n >= 2 && xk.Length >= n - 1)
                    vaoGrav[i] = sorted[n - 1].Progressiva - xk[n - 2];
                else if (i > 0 && i < xk.Length)
                    vaoGrav[i] = xk[i] - xk[i - 1];
                else
                    vaoGrav[i] = double.NaN;
            }
            return vaoGrav;
        }

        /// <summary>
        /// All three phases use the same c and are stacked at AlturaUtil, then +DistF1F2, then
        /// +DistF2F3. Each span draws a vertex tick.
        /// </summary>
        private void DesenharCatenarias(List<EstruturaLocada> sorted, double tracao, double pesoCabo)
        {
            double escalaVisual = _escalaH * _escalaV;
            double c = tracao / pesoCabo;
            var brushF1  = new SolidColorBrush(CorFase1);
            var brushF2  = new SolidColorBrush(CorFase2);
            var brushF3  = new SolidColorBrush(CorFase3);
            for (int i = 0; i < sorted.Count - 1; i++)
            {
                var e1 = sorted[i]; var e2 = sorted[i + 1];
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil, c, brushF1, escalaVisual, null, 1, true);
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil + e2.DistF1F2, c, brushF2, escalaVisual, null, 1, true);
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2 + e1.DistF2F3,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil + e2.DistF1F2 + e2.DistF2F3, c, brushF3, escalaVisual, null, 1, true);
            }
        }

        /// <summary>
        /// The curve returns h1 at prog1 and, because of how deltaX is chosen, h2 at prog2. yRel is
        /// measured from the left support.
        /// </summary>
        private static double CotaNaCatenaria(double prog1, double h1, double prog2, double h2, double c, double px)
        {
            double L = prog2 - prog1;
            double dh = h2 - h1;
            double sinhVal = Math.Sinh(L / (2 * c));
            double k = Math.Abs(sinhVal) > 1e-12 ? dh / (2 * c * sinhVal) : 0;
            double deltaX = L / 2 - c * Math.Log(k + Math.Sqrt(k * k + 1));
            double cosh0 = Math.Cosh(deltaX / c);
            double xRel = px - prog1;
            double yRel = c * (Math.Cosh((xRel - deltaX) / c) - cosh0);
            return h1 + yRel;
        }

        /// <summary>Desenha a catenária entre dois pontos usando a escala vertical scale e Y invertido no Canvas</summary>
        private void DesenharCatenaraSpan(double prog1, double h1, double prog2, double h2,
                                          double c, System.Windows.Media.Brush cor, double scale,
                                          System.Windows.Media.DoubleCollection? dashArray = null, double thickness = 1,
                                          bool desenharGravante = false)
        {
            double L = prog2 - prog1;
            double dh = h2 - h1;
            double sinhVal = Math.Sinh(L / (2 * c));
            double k = Math.Abs(sinhVal) > 1e-12 ? dh / (2 * c * sinhVal) : 0;
            double deltaX = L / 2 - c * Math.Log(k + Math.Sqrt(k * k + 1));
            double cosh0 = Math.Cosh(deltaX / c);

            // baseY is the canvas Y of the left support. Heights above it are subtracted because
            // canvas Y grows downward.
            double baseY = BaseYCanvas - (h1 - _cotaMin) * scale;
            var pl = new System.Windows.Shapes.Polyline();
            pl.Stroke = cor;
            pl.StrokeThickness = thickness;
            if (dashArray != null) pl.StrokeDashArray = dashArray;

            // The curve is sampled at 101 evenly spaced points across the span, including both
            // supports.
            const int nPts = 100;
            for (int j = 0; j <= nPts; j++)
            {
                double xRel = L * j / nPts;
                double yRel = c * (Math.Cosh((xRel - deltaX) / c) - cosh0);
                pl.Points.Add(new Point((prog1 + xRel) * _escalaH, baseY - yRel * scale));
            }
            estruturasCanvas.Children.Add(pl);
            if (desenharGravante)
            {
                // This is the curve height at xRel = deltaX, the lowest point. The 8 px upward
                // tick marks the vertex that the weight-span values are based on.
                double yRelVertice = c * (1 - cosh0);
                double xV = (prog1 + deltaX) * _escalaH;
                double yV = baseY - yRelVertice * scale;
                estruturasCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = xV, Y1 = yV, X2 = xV, Y2 = yV - 8,
                    Stroke = cor, StrokeThickness = thickness
                });
            }
        }

        /// <summary>
        /// Circuit 2 reuses the phase colours and attachment heights of circuit 1, so in the
        /// profile its curves differ only through c. A span is skipped unless both of its
        /// structures are CircuitoDuplo.
        /// </summary>
        private void DesenharCatenariasCircuito2(List<EstruturaLocada> sorted, double c)
        {
            double escalaVisual = _escalaH * _escalaV;
            // Fases 1, 2 e 3 do circuito 2
            var brushF1 = new SolidColorBrush(CorFase1);
            var brushF2 = new SolidColorBrush(CorFase2);
            var brushF3 = new SolidColorBrush(CorFase3);
            for (int i = 0; i < sorted.Count - 1; i++)
            {
                var e1 = sorted[i]; var e2 = sorted[i + 1];
                // Só desenha onde as duas estruturas do vão têm circuito duplo
                if (!e1.CircuitoDuplo || !e2.CircuitoDuplo) continue;
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil, c, brushF1, escalaVisual, null, 1, true);
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil + e2.DistF1F2, c, brushF2, escalaVisual, null, 1, true);
                DesenharCatenaraSpan(e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil + e1.DistF1F2 + e1.DistF2F3,
                                     e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil + e2.DistF1F2 + e2.DistF2F3, c, brushF3, escalaVisual, null, 1, true);
            }
        }
    }
}
