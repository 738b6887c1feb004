/*
 * Draws a tower profile in metres as a WPF element. OnRender paints a white background and pushes
 * centre, pan and zoom transforms. It then draws the metre grid, the dashed axis, the side labels,
 * the tower number, the leg polylines, and the clearance outline with its selected-foot markers,
 * and finally pops the transforms. Every drawing helper converts metres to pixels through
 * ToScreen, so they all share one coordinate space whose origin sits at the element centre before
 * panning. Mouse wheel, drag and ZoomExtents change only the zoom factor and pan offset and then
 * request a redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace JalsaFen
{
    /// <summary>
    /// Vista 2D do perfil da torre: grade, hastes, gabarito e pés selecionados.
    /// </summary>
    public class PerfilView : FrameworkElement
    {

        /// <summary>
        /// Leg profiles keyed by label. larguras and cotas are parallel lists of horizontal
        /// distance and height in metres, drawn as one polyline in cor. Entries with null lists,
        /// fewer than two points or unequal counts are skipped at draw time. The label also decides
        /// which side the leg is drawn on.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, (System.Collections.Generic.List<double> larguras, System.Collections.Generic.List<double> cotas, System.Windows.Media.Color cor)> Perfis { get; set; } = new System.Collections.Generic.Dictionary<string, (System.Collections.Generic.List<double>, System.Collections.Generic.List<double>, System.Windows.Media.Color)>();
        /// <summary>
        /// Clearance points. Each one draws a width bar of largura centred on the axis at height
        /// alt, while its text shows alt_total. The outline orders points by alt_total, and
        /// PesSelecionados looks points up by pe, largura and alt_total.
        /// </summary>
        public System.Collections.Generic.List<(double largura, double alt, double alt_total, double pe, double ext)> PontosGabarito { get; set; } = new System.Collections.Generic.List<(double, double, double, double, double)>();
        /// <summary>
        /// Selected feet keyed by leg label. When finding the matching clearance point, the alt
        /// member here is compared against that point's alt_total, not its alt.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, (double pe, double largura, double alt)> PesSelecionados { get; set; } = new System.Collections.Generic.Dictionary<string, (double, double, double)>();
        /// <summary>
        /// Drawn as "Torre " followed by this text; null or empty draws nothing.
        /// </summary>
        public string NumeroTorre { get; set; } = "";
        
        public double PixelsPorUnidade { get; set; } = 10.0;
        public System.Windows.Point OrigemTela { get; set; } = new System.Windows.Point(400, 300); // Centro
        /// <summary>
        /// Half-extent of the grid in metres. The grid spans -LarguraMaxima to +LarguraMaxima, and
        /// the side labels are placed at fractions of it.
        /// </summary>
        public double LarguraMaxima { get; set; } = 25.0; // Larguras fixas da grade
        /// <summary>
        /// CotaMinima and CotaMaxima bound the grid vertically in metres; CotaMaxima also places
        /// the side labels and the tower number.
        /// </summary>
        public double CotaMinima { get; set; } = -5.0;
        public double CotaMaxima { get; set; } = 30.0;

        /// <summary>
        /// Scale applied innermost in OnRender, so it multiplies world pixels; the wheel handler
        /// keeps it within 0.2 to 10.
        /// </summary>
        private double _zoomFactor = 1.0;
        /// <summary>
        /// Pan in screen pixels, applied outside the scale transform, so drag deltas add to it
        /// directly without dividing by zoom.
        /// </summary>
        private System.Windows.Point _panOffset = new System.Windows.Point(0, 0);
        private System.Windows.Point _lastMousePosition;
        /// <summary>
        /// True only between left button down and up; MouseMove pans only while it is set.
        /// </summary>
        private bool _isPanning = false;

        public TipoTorre TipoDaTorre { get; set; } = TipoTorre.Monomastro;

        public PerfilView()
        {
            this.MouseWheel += PerfilView_MouseWheel;
            this.MouseLeftButtonDown += PerfilView_MouseLeftButtonDown;
            this.MouseMove += PerfilView_MouseMove;
            this.MouseLeftButtonUp += PerfilView_MouseLeftButtonUp;
            // Clips so zoomed or panned drawing stays within the element's bounds.
            this.ClipToBounds = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Fundo branco
            dc.DrawRectangle(System.Windows.Media.Brushes.White, null, new System.Windows.Rect(0, 0, ActualWidth, ActualHeight));

            // Configurar transformações (Zoom e Pan)
            dc.PushTransform(new TranslateTransform(ActualWidth / 2.0, ActualHeight / 2.0)); // Centro da tela
            // Transforms apply to points innermost first: a world pixel is scaled by zoom, shifted
            // by the pan, then moved to the centre. World (0,0) therefore lands at the element
            // centre plus _panOffset, and the wheel handler's pan formula relies on this order.
            dc.PushTransform(new TranslateTransform(_panOffset.X, _panOffset.Y));
            dc.PushTransform(new ScaleTransform(_zoomFactor, _zoomFactor));

            // Desenhar grade estilo CAD
            DesenharGrade(dc);

            // Desenhar linha central (eixo do poste)
            DesenharLinhaCentral(dc);

            // Desenhar Ré e Vante
            DesenharLabelsReVante(dc);
            DesenharNumeroTorre(dc);

            // Desenhar perfis das hastes
            if (TipoDaTorre == TipoTorre.CrossRope)
            {
                // CrossRope puts only leg F on the right; the standard view puts A and B on the
                // right.
                DesenharPerfisCR(dc);
            }
            else
            {
                DesenharPerfis(dc);
            }

            // Desenhar gabarito
            DesenharGabarito(dc);

            // One Pop for each of the three transforms pushed above.
            dc.Pop();
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Maps metres to world pixels at a fixed 10 px per metre, negating height because screen Y
        /// grows downward: (2, 3) gives (20, -30). The zoom, pan and centring transforms pushed in
        /// OnRender are then applied to the result.
        /// </summary>
        private System.Windows.Point ToScreen(double largura, double cota)
        {
            // largura: metros no plano (positivo para vante, negativo para ré)
            // cota: metros em altura
            double scale = 10.0; // 10 px por metro
            double x = largura * scale;
            double y = -cota * scale; // No screen Y é invertido
            return new System.Windows.Point(x, y);
        }

        private void DesenharGrade(DrawingContext dc)
        {
            var penFino = new System.Windows.Media.Pen(System.Windows.Media.Brushes.LightGray, 0.5);
            var penGrosso = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1.0);
            penFino.Freeze();
            penGrosso.Freeze();

            // Both loops step 1 m by repeated addition; with the defaults that gives 51 vertical
            // lines from -25 to 25 and 36 horizontal lines from -5 to 30. The 0.001 tolerance lets
            // the zero line still get the heavier pen despite floating-point accumulation.
            double stepLargura = 1.0; // 1 metro

            // Linhas verticais
            for (double lx = -LarguraMaxima; lx <= LarguraMaxima; lx += stepLargura)
            {
                var p1 = ToScreen(lx, CotaMinima);
                var p2 = ToScreen(lx, CotaMaxima);
                var pen = Math.Abs(lx) < 0.001 ? penGrosso : penFino;
                dc.DrawLine(pen, p1, p2);
            }

            // Linhas horizontais
            for (double cy = CotaMinima; cy <= CotaMaxima; cy += stepLargura)
            {
                var p1 = ToScreen(-LarguraMaxima, cy);
                var p2 = ToScreen(LarguraMaxima, cy);
                var pen = Math.Abs(cy) < 0.001 ? penGrosso : penFino;
                dc.DrawLine(pen, p1, p2);
            }
        }

        private void DesenharLinhaCentral(DrawingContext dc)
        {
            var penCentral = new System.Windows.Media.Pen(System.Windows.Media.Brushes.DarkGray, 2.0);
            // Dashes of 5 on and 3 off, measured in multiples of the 2 px pen width.
            penCentral.DashStyle = new System.Windows.Media.DashStyle(new double[] { 5, 3 }, 0);
            penCentral.Freeze();

            var p1 = ToScreen(0, CotaMinima);
            var p2 = ToScreen(0, CotaMaxima);
            dc.DrawLine(penCentral, p1, p2);
        }

        private void DesenharLabelsReVante(DrawingContext dc)
        {
            var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
            var brush = System.Windows.Media.Brushes.DarkGray;
            brush.Freeze();

            // CrossRope renames the two sides to left and right; their positions stay the same.
            string labelRe = TipoDaTorre == TipoTorre.CrossRope ? "ESQUERDA" : "RÉ";
            string labelVante = TipoDaTorre == TipoTorre.CrossRope ? "DIREITA" : "VANTE";

            // Ré (esquerda topo)
            var textoRe = new FormattedText(
                labelRe,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeface,
                14.0,
                brush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // DrawText places the text's top-left corner at the point. With the defaults, Ré sits
            // at (-20 m, 28.5 m), i.e. (-200, -285) px, and Vante at 15 m across at the same
            // height.
            var posRe = ToScreen(-LarguraMaxima * 0.8, CotaMaxima * 0.95);
            dc.DrawText(textoRe, posRe);

            // Vante (direita topo)
            var textVante = new FormattedText(
                labelVante,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeface,
                14.0,
                brush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            var posVante = ToScreen(LarguraMaxima * 0.6, CotaMaxima * 0.95);
            dc.DrawText(textVante, posVante);
        }

        private void DesenharNumeroTorre(DrawingContext dc)
        {
            if (string.IsNullOrEmpty(NumeroTorre)) return;

            var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
            var brush = System.Windows.Media.Brushes.DarkBlue;
            brush.Freeze();

            var textTorre = new FormattedText(
                "Torre " + NumeroTorre,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeface,
                16.0,
                brush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // With the default CotaMaxima of 30 the number sits at 25.5 m (-255 px), below the
            // side labels. Subtracting half the measured text width centres it on the axis.
            var pos = ToScreen(0, CotaMaxima * 0.85);
            // Centraliza o texto horizontalmente
            pos.X -= textTorre.Width / 2.0;
            dc.DrawText(textTorre, pos);
        }

        private void DesenharPerfis(DrawingContext dc)
        {
            foreach (var kvp in Perfis)
            {
                string label = kvp.Key;
                var (larguras, cotas, cor) = kvp.Value;

                if (larguras == null || cotas == null || larguras.Count < 2 || cotas.Count < 2) continue;
                if (larguras.Count != cotas.Count) continue;

                var pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(cor), 2.0);
                pen.Freeze();

                // Only labels A and B keep positive widths on the vante side; every other label is
                // mirrored to the ré side by negating its widths.
                bool isVante = (label == "A" || label == "B");
                var geometry = new System.Windows.Media.StreamGeometry();
                using (var context = geometry.Open())
                {
                    double wStart = isVante ? larguras[0] : -larguras[0];
                    // An open, unfilled figure: isFilled and isClosed are false and each LineTo is
                    // stroked, so only the line is drawn.
                    context.BeginFigure(ToScreen(wStart, cotas[0]), false, false);
                    for (int i = 1; i < larguras.Count; i++)
                    {
                        double wt = isVante ? larguras[i] : -larguras[i];
                        context.LineTo(ToScreen(wt, cotas[i]), true, false);
                    }
                }
                geometry.Freeze();
                dc.DrawGeometry(null, pen, geometry);

                // Label no final da haste
                int p_last = larguras.Count - 1;
                // The label goes at the last point of the lists, offset 5 px right and 10 px up in
                // world pixels, so the offset also grows with zoom.
                double wEnd = isVante ? larguras[p_last] : -larguras[p_last];
                var p_end = ToScreen(wEnd, cotas[p_last]);

                var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
                var ft = new FormattedText(
                    label,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    12,
                    new System.Windows.Media.SolidColorBrush(cor),
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                
                dc.DrawText(ft, new Point(p_end.X + 5, p_end.Y - 10));
            }
        }

        private void DesenharPerfisCR(DrawingContext dc)
        {
            foreach (var kvp in Perfis)
            {
                string label = kvp.Key;
                var (larguras, cotas, cor) = kvp.Value;

                if (larguras == null || cotas == null || larguras.Count < 2 || cotas.Count < 2) continue;
                if (larguras.Count != cotas.Count) continue;

                var pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(cor), 2.0);
                pen.Freeze();

                // Unlike DesenharPerfis, only label F is drawn on the right; A, B and all others
                // are mirrored to the left.
                bool isRight = (label == "F");
                var geometry = new System.Windows.Media.StreamGeometry();
                using (var context = geometry.Open())
                {
                    double wStart = isRight ? larguras[0] : -larguras[0];
                    context.BeginFigure(ToScreen(wStart, cotas[0]), false, false);
                    for (int i = 1; i < larguras.Count; i++)
                    {
                        double wt = isRight ? larguras[i] : -larguras[i];
                        context.LineTo(ToScreen(wt, cotas[i]), true, false);
                    }
                }
                geometry.Freeze();
                dc.DrawGeometry(null, pen, geometry);

                // Same polyline and end label as DesenharPerfis; only the side rule differs.
                int p_last = larguras.Count - 1;
                double wEnd = isRight ? larguras[p_last] : -larguras[p_last];
                var p_end = ToScreen(wEnd, cotas[p_last]);

                var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
                var ft = new FormattedText(
                    label,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    12,
                    new System.Windows.Media.SolidColorBrush(cor),
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                
                dc.DrawText(ft, new Point(p_end.X + 5, p_end.Y - 10));
            }
        }

        private void DesenharGabarito(DrawingContext dc)
        {
            // At least two points are needed to form an outline; the sorted copy below also
            // indexes its first element.
            if (PontosGabarito == null || PontosGabarito.Count < 2) return;

            var penLarg = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Magenta, 1.2);
            penLarg.Freeze();

            var penContorno = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Magenta, 2.0);
            penContorno.Freeze();

            var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);
            var textBrush = System.Windows.Media.Brushes.DarkMagenta;
            textBrush.Freeze();

            // Desenhar a linha de largura de cada ponto
            foreach (var ponto in PontosGabarito)
            {
                double larg = ponto.largura;
                double alt = ponto.alt;
                double altTotal = ponto.alt_total;
                double pe = ponto.pe;
                double ext = ponto.ext;

                // The bar is symmetric about the axis: largura 6 at alt 10 spans (-3, 10) to (3,
                // 10) m, i.e. (-30, -100) to (30, -100) px.
                double halfW = larg / 2.0;
                var pSquerda = ToScreen(-halfW, alt);
                var pDireita = ToScreen(halfW, alt);
                dc.DrawLine(penLarg, pSquerda, pDireita);

                // Invariant culture keeps the decimal separator a dot whatever the system locale.
                // The text shows alt_total, while the bar is drawn at alt, and PixelsPerDip is
                // fixed at 1.0 here.
                var ft = new FormattedText(
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "ALT {0:0.0} / LARG {1:0.00} / PE {2:0.0} / EXT {3:0.0}", altTotal, larg, pe, ext),
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    8.0,
                    textBrush,
                    1.0);
                // Placed 5 px past the bar's right end and vertically centred on it.
                dc.DrawText(ft, new Point(pDireita.X + 5, pDireita.Y - (ft.Height / 2.0)));
            }

            // Sorting a copy leaves PontosGabarito in the caller's order; points are ordered by
            // alt_total descending but plotted at alt.
            var listaOrdenada = new System.Collections.Generic.List<(double largura, double alt, double alt_total, double pe, double ext)>(PontosGabarito);
            listaOrdenada.Sort((a, b) => b.alt_total.CompareTo(a.alt_total));

            var shapeGeometry = new System.Windows.Media.StreamGeometry();
            using (var context = shapeGeometry.Open())
            {
                // Borda do lado esquerdo
                double wStart = listaOrdenada[0].largura / 2.0;
                // Traces the left edge from the first to the last sorted point, then the right
                // edge back from last to first, then returns to the start, closing the loop. For
                // width 4 at alt 10 and width 6 at alt 5, the path runs (-2,10), (-3,5), (3,5),
                // (2,10), (-2,10) in metres.
                var ptStart = ToScreen(-wStart, listaOrdenada[0].alt);
                context.BeginFigure(ptStart, false, false);
                for (int i = 1; i < listaOrdenada.Count; i++)
                {
                    double halfWi = listaOrdenada[i].largura / 2.0;
                    var ptLeft = ToScreen(-halfWi, listaOrdenada[i].alt);
                    context.LineTo(ptLeft, true, false);
                }

                // Borda do lado direito (em ordem inversa)
                for (int i = listaOrdenada.Count - 1; i >= 0; i--)
                {
                    double halfWi = listaOrdenada[i].largura / 2.0;
                    var ptRight = ToScreen(halfWi, listaOrdenada[i].alt);
                    context.LineTo(ptRight, true, false);
                }

                // Fechar figura conectando ao início
                context.LineTo(ptStart, true, false);
            }
            shapeGeometry.Freeze();
            // Drawn with no fill brush, so only the contour is stroked over the width bars and
            // texts drawn earlier.
            dc.DrawGeometry(null, penContorno, shapeGeometry);

            // Pés especiais selecionados
            foreach (var kvp in PesSelecionados)
            {
                string label = kvp.Key;
                double pe = kvp.Value.pe;
                double largura = kvp.Value.largura;
                double altOriginalSelecionada = kvp.Value.alt;

                // Each selected foot is matched to the first clearance point whose pe, largura and
                // alt_total are all within 0.01 of its stored values.
                var pontoMatch = PontosGabarito.FirstOrDefault(p =>
                    Math.Abs(p.pe - pe) < 0.01 &&
                    Math.Abs(p.largura - largura) < 0.01 &&
                    Math.Abs(p.alt_total - altOriginalSelecionada) < 0.01);

                // FirstOrDefault returns the all-zero default tuple when nothing matches, so that
                // tuple is treated as no match and the foot is skipped.
                if (pontoMatch.largura == 0 && pontoMatch.alt == 0 && pontoMatch.alt_total == 0 && pontoMatch.pe == 0 && pontoMatch.ext == 0) continue;

                double halfW = pontoMatch.largura / 2.0;
                double alt = pontoMatch.alt;

                // A, B and F mark the right edge of the outline; any other label marks the left
                // edge.
                bool isRight = (label == "A" || label == "B" || label == "F");
                var specialColor = System.Windows.Media.Colors.Magenta;
                var specialPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(specialColor), 3.0);
                specialPen.Freeze();

                Point dStart, dEnd;
                if (isRight)
                {
                    dStart = ToScreen(halfW, alt);
                    // A 2 m tick pointing outward from the outline edge at the matched point's
                    // alt: halfW 3 at alt 10 on the right runs from (3, 10) to (5, 10) m.
                    dEnd = ToScreen(halfW + 2.0, alt);
                }
                else
                {
                    dStart = ToScreen(-halfW, alt);
                    dEnd = ToScreen(-halfW - 2.0, alt);
                }
                dc.DrawLine(specialPen, dStart, dEnd);

                var sTypeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
                var ftLabel = new FormattedText(
                    "Pé " + label,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    sTypeface,
                    12.0,
                    new System.Windows.Media.SolidColorBrush(specialColor),
                    1.0);
                // The label starts 5 px to the right of the tick's outer end and is vertically
                // centred on it.
                var ptLabel = new Point(dEnd.X + 5, dEnd.Y - (ftLabel.Height / 2.0));
                dc.DrawText(ftLabel, ptLabel);
            }
        }

        private void PerfilView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var position = e.GetPosition(this);
            double oldZoom = _zoomFactor;

            // Zoom mais gradual e natural: 10% a cada rolagem
            double zoomMultiplier = e.Delta > 0 ? 1.1 : 0.9;
            // Any positive delta zooms in by 10% and any other delta, including zero, zooms out by
            // 10%; the size of the delta is ignored.
            _zoomFactor *= zoomMultiplier;
            // Clamped to 0.2 to 10. At a limit, zoomRatio becomes 1 and the pan below is left
            // unchanged.
            _zoomFactor = Math.Max(0.2, Math.Min(10.0, _zoomFactor));

            double zoomRatio = _zoomFactor / oldZoom;
            // Keeps the world point under the cursor fixed. With c as the cursor's offset from the
            // centre, screen = centre + pan + zoom·world, so new pan = c - (c - pan)·ratio.
            // Example: c = 100, pan 0, zoom going from 1 to 1.1 gives pan -10, and the point that
            // was at 100 is now at 1.1·100 - 10 = 100.
            _panOffset.X = (position.X - ActualWidth / 2.0) - ((position.X - ActualWidth / 2.0) - _panOffset.X) * zoomRatio;
            _panOffset.Y = (position.Y - ActualHeight / 2.0) - ((position.Y - ActualHeight / 2.0) - _panOffset.Y) * zoomRatio;

            InvalidateVisual();
            // Marking the event handled stops it from routing further up the element tree.
            e.Handled = true;
        }

        private void PerfilView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isPanning = true;
            _lastMousePosition = e.GetPosition(this);
            // Capturing keeps MouseMove and MouseLeftButtonUp arriving even if the pointer leaves
            // the element during a drag.
            this.CaptureMouse();
        }

        private void PerfilView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isPanning)
            {
                var pos = e.GetPosition(this);
                // Deltas are in screen pixels and the pan sits outside the scale transform, so
                // they are added unscaled and the content follows the pointer one-to-one at any
                // zoom.
                _panOffset.X += (pos.X - _lastMousePosition.X);
                _panOffset.Y += (pos.Y - _lastMousePosition.Y);
                // Stores the new position so the next move adds only its own delta.
                _lastMousePosition = pos;
                InvalidateVisual();
            }
        }

        private void PerfilView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isPanning = false;
            this.ReleaseMouseCapture();
        }

        public void ZoomExtents()
        {
            // Restores zoom 1 and zero pan, so world (0,0) returns to the element centre; the
            // drawn content is not measured.
            _zoomFactor = 1.0;
            _panOffset = new System.Windows.Point(0, 0);
            InvalidateVisual();
        }

        public void Atualizar()
        {
            // The data properties are plain CLR properties, so setting them or changing their
            // collections does not redraw; callers invoke this afterwards.
            InvalidateVisual();
        }
    }
}
