/*
 * Short adapters that let callers keep their own helper names. Each one builds a fresh context
 * value, fills only the fields that call needs and passes it by ref to the shared routines in the
 * other partial parts. No state survives between calls, so every DXF call looks up layer "0" and
 * the "Arial" style in the document again. Autoportante wrappers share ContextoAuto, while the
 * cross-rope wrappers fill a ContextoDxfCross inline.
 */
using System.Globalization;
using System.Windows.Controls;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace JalsaFen
{
    // Nomes usados pelas chamadas, ligados às rotinas que já existem nas outras partes
    // (LerDouble, LerDoubleFormatado, FormatarDouble, ObterOuCriarLayer, Adicionar*Auto/Cross, Criar*Auto/Cross).
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Only the invariant culture is set on the context; every other field keeps its default.
        /// </summary>
        private static double OBJ_DBL(string t)
        {
            var a = new ContextoFormatacao { ciInv = CultureInfo.InvariantCulture };
            return LerDoubleFormatado(t, ref a);
        }

        /// <summary>
        /// Only a pt-BR culture is set on the context, and a new CultureInfo is built on each call.
        /// </summary>
        private static string OUT(double v)
        {
            var a = new ContextoFormatacao { ciBR = new CultureInfo("pt-BR") };
            return FormatarDouble(v, ref a);
        }

        /// <summary>
        /// The caller's culture goes into the field named ciInv, whatever culture it is.
        /// </summary>
        private static double ConverterParaDouble(string t, CultureInfo ci)
        {
            var a = new ContextoConversao { ciInv = ci };
            return LerDouble(t, ref a);
        }

        // ── DXF Autoportante ──
        private static Layer Layer0(DxfDocument dxf) => dxf.Layers.FirstOrDefault(l => l.Name == "0") ?? new Layer("0");

        /// <summary>
        /// Text height falls back to 0.6 when GlobaisSecoes.Autop_AlturaTexto is zero or negative,
        /// so 0 gives 0.6 and 1.2 stays 1.2. Both style fields get the same "Arial" style, which is
        /// null when the document has none. Layer "0" comes from dxf.Layers or, when it is absent,
        /// is a new Layer that this code does not add to the document.
        /// </summary>
        private static ContextoDxfAutoport ContextoAuto(DxfDocument dxf)
        {
            TextStyle estiloArial = dxf.TextStyles.FirstOrDefault(ts => ts.Name == "Arial");
            return new ContextoDxfAutoport
            {
                dxf = dxf,
                layer0 = Layer0(dxf),
                alturaTextoLetras = GlobaisSecoes.AlturaLetrasPes,
                estiloArialLetras = estiloArial,
                alturaTexto = GlobaisSecoes.Autop_AlturaTexto > 0 ? GlobaisSecoes.Autop_AlturaTexto : 0.6,
                estiloArial = estiloArial
            };
        }

        private static Layer ObterOuCriarLayerDXF(string nome, AciColor cor, ref DxfDocument dxf)
        {
            var a = ContextoAuto(dxf);
            return ObterOuCriarLayer(nome, cor, ref a);
        }

        private static void ColocarTextoNoFinalDoPe(double x, double y, string texto, Layer layer, ref DxfDocument dxf)
        {
            var a = ContextoAuto(dxf);
            AdicionarTextoLetrasAuto(x, y, texto, layer, ref a);
        }

        private static void ColocarTextoEmPosicaoSecResult(double x, double y, string texto, AciColor cor, ref DxfDocument dxf)
        {
            var a = ContextoAuto(dxf);
            AdicionarTextoAuto(x, y, texto, cor, ref a);
        }

        private static Polyline2D CriarPolilinhaVistaLongitudinal(double x, double y, bool direita, double largura, AciColor cor, ref DxfDocument dxf)
        {
            var a = ContextoAuto(dxf);
            return CriarGabaritoPeAuto(x, y, direita, largura, cor, ref a);
        }

        // ── DXF Cross-rope ──
        private static (Polyline2D, AciColor) CriarPolylineEstruturaESQDIR(List<double> listaCota, bool direitaPintura, AciColor corLinha, DxfDocument dxf)
        {
            // Only dxf and layer0 are set, so text height and style stay at their defaults on this
            // path.
            var a = new ContextoDxfCross { dxf = dxf, layer0 = Layer0(dxf) };
            return CriarPolylineCotaCross(listaCota, direitaPintura, corLinha, ref a);
        }

        private static Polyline2D CriarLinhasHorizontais(double x, double y, bool direita, double largura, AciColor cor, DxfDocument dxf)
        {
            var a = new ContextoDxfCross { dxf = dxf, layer0 = Layer0(dxf) };
            return CriarGabaritoPeCross(x, y, direita, largura, cor, ref a);
        }

        private static void EscreverTexto(double x, double y, string texto, AciColor cor, DxfDocument dxf, Layer camada, TextStyle estilo, double altura, double anguloGraus)
        {
            // Unlike the other cross-rope wrappers, layer0 here holds the caller's layer rather
            // than the document's layer "0".
            var a = new ContextoDxfCross { dxf = dxf, layer0 = camada, estiloArial = estilo, alturaTexto = altura };
            AdicionarTextoCross(x, y, texto, cor, ref a);
        }

        private static void EscreverTextoSimples(double x, double y, string texto, AciColor cor, DxfDocument dxf, Layer camada, TextStyle estilo, double altura, double anguloGraus)
        {
            // Fills the Letras style and height fields instead of the plain ones, matching the
            // Letras routine it calls.
            var a = new ContextoDxfCross { dxf = dxf, layer0 = camada, estiloArialLetras = estilo, alturaTextoLetras = altura };
            AdicionarTextoLetrasCross(x, y, texto, cor, ref a);
        }
    }
}
