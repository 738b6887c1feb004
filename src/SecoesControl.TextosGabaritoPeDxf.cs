/*
 * Turns section data into netDxf drawing entities. It reads numbers from text that may use a comma
 * decimal, maps Portuguese colour names to ACI colours, and builds elevation polylines, text
 * labels and foot-template strokes. The helpers come in two parallel families, Auto and Cross.
 * Each takes a context struct by ref that the caller must fill first with the DxfDocument, layer,
 * text heights and styles. Text helpers add their entity to the document themselves, while
 * polyline builders only return the polyline, so the caller must add it.
 */
using ClosedXML.Excel;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IOPath = System.IO.Path;

namespace JalsaFen {
    public partial class SecoesControl : UserControl {

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ContextoConversao {
            public System.Globalization.CultureInfo ciInv;
        }

        /// <summary>
        /// Blank or whitespace text gives 0 without parsing. Otherwise commas become dots and the
        /// result is parsed with the culture in ciInv, so "12,5" is read as "12.5". Text that still
        /// is not a number after the replacement makes double.Parse throw.
        /// </summary>
        private static double LerDouble(string t, ref SecoesControl.ContextoConversao a)
        {
            if (string.IsNullOrWhiteSpace(t))
            {
                return 0d;
            }

            return double.Parse(t.Replace(",", "."), a.ciInv);
        }

        // ── Utilitários DXF ────────────────────────────────────────────────────────
        internal static AciColor ObterCorAci(string nomeCor) {
            // Null is treated as an empty name and matching ignores case. "branco" and any unknown
            // name both give AciColor.Default.
            switch ((nomeCor ?? "").ToLowerInvariant()) {
                case "vermelho": return AciColor.Red;
                case "cian": return AciColor.Cyan;
                case "verde": return AciColor.Green;
                case "amarelo": return AciColor.Yellow;
                case "azul": return AciColor.Blue;
                case "magenta": return AciColor.Magenta;
                case "branco": return AciColor.Default;
                default: return AciColor.Default;
            }
        }

        /// <summary>
        /// Fewer than two values give a null polyline, because one vertex draws nothing. The caller
        /// must check for null.
        /// </summary>
        internal static (Polyline2D poly, Layer layer) CriarPolylineCotaAuto(
            System.Collections.Generic.List<double> listaCota, bool direita, Layer layer) {
            if (listaCota == null || listaCota.Count < 2)
                return ((Polyline2D)null, layer);

            var poly = new Polyline2D {
                Layer = layer, Color = AciColor.ByLayer, IsClosed = false,
                Lineweight = (Lineweight)(int)Math.Round(GlobaisSecoes.EspessuraLinhaAuto * 100)
            };

            for (int i = 0; i < listaCota.Count; i++) {
                // X is the list index, mirrored to negative for the left side, and Y is the stored
                // value. For [10, 11, 12] on the left this gives (0,10), (-1,11), (-2,12).
                double x = direita ? i : -i;
                double y = listaCota[i];
                poly.Vertexes.Add(new Polyline2DVertex(new Vector2(x, y)));
            }
            return (poly, layer);
        }

        private static Layer ObterOuCriarLayer(string nome, AciColor cor, ref SecoesControl.ContextoDxfAutoport a) {
            // Layer names are compared with ==, so the match is case-sensitive and the first match
            // wins.
            Layer layer = System.Linq.Enumerable.FirstOrDefault<netDxf.Tables.Layer>(a.dxf.Layers, x => x.Name == nome);
            if (layer == null) {
                layer = new Layer(nome) { Color = cor };
                a.dxf.Layers.Add(layer);
            } else {
                // An existing layer has its colour overwritten by the newly requested colour.
                layer.Color = cor;
            }
            return layer;
        }
        private static void AdicionarTextoLetrasAuto(double posX, double posY, string conteudo, Layer layer, ref SecoesControl.ContextoDxfAutoport a)
        {
            // Null, empty or whitespace content adds nothing.
            if (string.IsNullOrWhiteSpace(conteudo)) return;

            // The text is centred on the point with the letter height and style. Its colour is
            // ByLayer, so it follows the given layer's colour.
            var txt = new Text(conteudo, new Vector2(posX, posY), a.alturaTextoLetras)
            {
                Layer = layer,
                Color = AciColor.ByLayer,
                Alignment = netDxf.Entities.TextAlignment.BottomCenter,
                Style = a.estiloArialLetras
            };
            a.dxf.Entities.Add(txt);
        }

        private static void AdicionarTextoAuto(double posX, double posY, string conteudo, AciColor cor, ref SecoesControl.ContextoDxfAutoport a)
        {
            if (string.IsNullOrWhiteSpace(conteudo)) return;

            // The text is placed on layer0 with an explicit colour, anchored at its bottom-left
            // corner.
            var txt = new Text(conteudo, new Vector2(posX, posY), a.alturaTexto)
            {
                Layer = a.layer0,
                Color = cor,
                Alignment = netDxf.Entities.TextAlignment.BottomLeft,
                Style = a.estiloArial
            };
            a.dxf.Entities.Add(txt);
        }

        private static Polyline2D CriarGabaritoPeAuto(double x, double y, bool direita, double larguraPe, AciColor cor, ref SecoesControl.ContextoDxfAutoport a)
        {
            var poly = new Polyline2D { Layer = a.layer0, Color = cor, Lineweight = Lineweight.W50 };
            // The stroke starts half the foot width out from x, on the side chosen by direita. For
            // x=0, larguraPe=4 and the right side, xIni=2 and xExt=4.
            double xIni = direita ? x + larguraPe / 2 : x - larguraPe / 2;
            double xExt = direita ? xIni + 2 : xIni - 2;
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xIni, y)));
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xExt, y)));
            // The rising stroke leans back toward x by INCL and climbs HGAB. On the right side
            // with xIni=2 it ends at (2-INCL, y+HGAB).
            double xInclinado = direita ? xIni - GlobaisSecoes.INCL : xIni + GlobaisSecoes.INCL;
            // Repeating the start vertex makes the open polyline retrace back to xIni. The rising
            // stroke then leaves from the same point as the 2-unit horizontal one.
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xIni, y)));
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xInclinado, y + GlobaisSecoes.HGAB)));
            return poly;
        }

        #region scoesAutoport

        // ── Classes utilitárias ────────────────────────────────────────────────────
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ContextoDxfAutoport {
            /// <summary>
            /// The document that the text helpers add their entities to.
            /// </summary>
            public netDxf.DxfDocument dxf;
            public double alturaTextoLetras;
            public netDxf.Tables.TextStyle estiloArialLetras;
            public double alturaTexto;
            public netDxf.Tables.Layer layer0;
            public netDxf.Tables.TextStyle estiloArial;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ContextoFormatacao {
            public System.Globalization.CultureInfo ciInv;
            public System.Globalization.CultureInfo ciBR;
        }

        /// <summary>
        /// Same parsing as LerDouble: blank text gives 0, and commas become dots before parsing
        /// with ciInv.
        /// </summary>
        private static double LerDoubleFormatado(string t, ref SecoesControl.ContextoFormatacao a) {
            if (string.IsNullOrWhiteSpace(t)) {
                return 0d;
            }

            return double.Parse(t.Replace(",", "."), a.ciInv);
        }

        private static string FormatarDouble(double v, ref SecoesControl.ContextoFormatacao a) {
            // The value is rounded to two decimals and written with ciBR's separators. For
            // example, 3.456 becomes 3.46 in that culture's format.
            return v.ToString("0.00", a.ciBR);
        }

        #endregion

        /// <summary>
        /// Carries an alignment status and an angle. The angle defaults to 0 when the constructor
        /// is not given one.
        /// </summary>
        public class ResultadoAlinhamento {
            public StatusAlinhamento Status { get; set; }
            public double Angulo { get; set; }
            public ResultadoAlinhamento(
                StatusAlinhamento status,
                double angulo = 0.0
                ) {
                Status = status;
                Angulo = angulo;
            }
        }

        #region secCrossDxf
        // ── Utilitários ────────────────────────────────────────────────────────────
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ContextoDxfCross
        {
            public Layer layer0;
            public double alturaTextoLetras;
            public TextStyle estiloArialLetras;
            public DxfDocument dxf;
            public double alturaTexto;
            public TextStyle estiloArial;
        }

        private static (Polyline2D poly, AciColor cotaCor) CriarPolylineCotaCross(
            System.Collections.Generic.List<double> listaCota, bool direita, AciColor cor, ref SecoesControl.ContextoDxfCross a) {
            // Returns a null polyline and the unchanged colour when there are fewer than two
            // values.
            if (listaCota == null || listaCota.Count < 2)
                return ((Polyline2D)null, cor);

            // Unlike the Auto builder, this one draws on layer0 with an explicit colour and takes
            // its thickness from EspessuraLinhaCR.
            var poly = new Polyline2D {
                Layer = a.layer0, Color = cor, IsClosed = false,
                Lineweight = (Lineweight)(int)Math.Round(GlobaisSecoes.EspessuraLinhaCR * 100)
            };

            for (int i = 0; i < listaCota.Count; i++) {
                double x = direita ? i : -i;
                double y = listaCota[i];
                poly.Vertexes.Add(new Polyline2DVertex(new Vector2(x, y)));
            }
            return (poly, cor);
        }

        private static void AdicionarTextoLetrasCross(double posX, double posY, string conteudo, AciColor cor, ref SecoesControl.ContextoDxfCross a)
        {
            if (string.IsNullOrWhiteSpace(conteudo)) return;

            // The text is centred at the point with the letter style, on layer0 in the given
            // colour.
            var txt = new Text(conteudo, new Vector2(posX, posY), a.alturaTextoLetras)
            {
                Layer = a.layer0,
                Color = cor,
                Alignment = netDxf.Entities.TextAlignment.BottomCenter,
                Style = a.estiloArialLetras
            };
            a.dxf.Entities.Add(txt);
        }

        private static void AdicionarTextoCross(double posX, double posY, string conteudo, AciColor cor, ref SecoesControl.ContextoDxfCross a)
        {
            if (string.IsNullOrWhiteSpace(conteudo)) return;

            // The text is anchored bottom-left on layer0 with the regular height and style.
            var txt = new Text(conteudo, new Vector2(posX, posY), a.alturaTexto)
            {
                Layer = a.layer0,
                Color = cor,
                Alignment = netDxf.Entities.TextAlignment.BottomLeft,
                Style = a.estiloArial
            };
            a.dxf.Entities.Add(txt);
        }

        private static Polyline2D CriarGabaritoPeCross(double x, double y, bool direita, double larguraPe, AciColor cor, ref SecoesControl.ContextoDxfCross a)
        {
            var poly = new Polyline2D { Layer = a.layer0, Color = cor, Lineweight = Lineweight.W50 };
            double xIni = direita ? x + larguraPe / 2 : x - larguraPe / 2;
            double xExt = direita ? xIni + 2 : xIni - 2;
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xIni, y)));
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xExt, y)));
            // Here the rising stroke leans outward by a fixed 1, the same way as the extension,
            // and climbs a fixed 4. For xIni=2 on the right it ends at (3, y+4).
            double xInclinado = direita ? xIni + 1 : xIni - 1;
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xIni, y)));
            poly.Vertexes.Add(new Polyline2DVertex(new Vector2(xInclinado, y + 4)));
            return poly;
        }

        #endregion
    }
}
