// Stand-in do netDxf: leitura de DXF ASCII (R12 a R2018) nas entidades que o JalsaFen lê: LINE, POINT,
// CIRCLE, ARC, LWPOLYLINE, POLYLINE/VERTEX/SEQEND (2D e 3D), TEXT, MTEXT e INSERT, com camadas, tipos de
// linha, estilos e blocos. As demais entidades são ignoradas; DXF binário não é lido.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    internal static class LeitorDxf
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Um objeto do DXF: o valor do grupo 0 e os grupos que o seguem.</summary>
        private sealed class Objeto
        {
            public string Tipo;
            public readonly List<(int Cod, string Val)> Grupos = new();
            public string S(int cod) => Grupos.FirstOrDefault(g => g.Cod == cod).Val;
            public double D(int cod, double padrao = 0) => S(cod) is string s ? Num(s) : padrao;
            public int I(int cod, int padrao = 0) => (int)D(cod, padrao);
            public Vector3 P(int cod) => new(D(cod), D(cod + 10), D(cod + 20));
        }

        public static DxfDocument Ler(string caminho)
        {
            // R2007+ é UTF-8; as versões anteriores usam a página de código ANSI.
            byte[] bytes = File.ReadAllBytes(caminho);
            string texto;
            // The encoding is guessed from the bytes alone, strict UTF-8 first and Latin-1 on
            // failure, whereas netDxf takes the code page from $DWGCODEPAGE for files older than
            // R2007.
            try { texto = new UTF8Encoding(false, true).GetString(bytes); }
            catch (DecoderFallbackException) { texto = Encoding.Latin1.GetString(bytes); }
            string[] linhas = texto.TrimStart('\uFEFF').Split('\n');

            var objetos = new List<Objeto>();
            for (int i = 0; i + 1 < linhas.Length; i += 2)
            {
                int cod = int.Parse(linhas[i], NumberStyles.Integer, Inv);
                string val = Decodificar(linhas[i + 1].TrimEnd('\r'));
                if (cod == 0) objetos.Add(new Objeto { Tipo = val.Trim() });
                else if (objetos.Count > 0) objetos[^1].Grupos.Add((cod, val));
                if (cod == 0 && val.Trim() == "EOF") break;
            }

            var doc = new DxfDocument();
            var blocos = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
            var insercoes = new List<(Insert Ins, string Bloco)>();
            string secao = null;
            Block bloco = null;
            for (int i = 0; i < objetos.Count; i++)
            {
                var o = objetos[i];
                switch (o.Tipo)
                {
                    case "SECTION": secao = o.S(2)?.Trim(); continue;
                    case "ENDSEC": secao = null; continue;
                    case "BLOCK":
                        bloco = new Block(o.S(2).Trim()) { Origin = o.P(10) };
                        blocos[bloco.Name] = bloco;
                        continue;
                    case "ENDBLK": bloco = null; continue;
                }
                // Only table records, model-space entities and block contents are read. The HEADER
                // variables are skipped, while netDxf loads them into the document.
                if (secao == "TABLES") LerRegistro(doc, o);
                else if (secao == "ENTITIES" || bloco != null)
                {
                    var e = LerEntidade(doc, objetos, ref i, insercoes);
                    if (e == null) continue;
                    // Paper-space entities outside blocks are dropped here, while netDxf keeps
                    // them in their layouts.
                    if (bloco != null) bloco.Entities.Add(e);
                    else if (o.I(67) != 1) doc.Entities.Add(e);   // 67 = 1: espaço do papel
                }
            }
            foreach (var (ins, nome) in insercoes)
                ins.Block = blocos.TryGetValue(nome, out var b) ? b : new Block(nome);
            return doc;
        }

        private static void LerRegistro(DxfDocument doc, Objeto o)
        {
            string nome = o.S(2)?.Trim();
            switch (o.Tipo)
            {
                // Only the dash lengths (group 49) are kept, while netDxf also reads the text and
                // shape elements of complex linetypes.
                case "LTYPE" when !nome.Equals("ByLayer", StringComparison.OrdinalIgnoreCase)
                               && !nome.Equals("ByBlock", StringComparison.OrdinalIgnoreCase):
                    doc.Linetypes.Add(new Linetype(nome, o.S(3) ?? "",
                        o.Grupos.Where(g => g.Cod == 49).Select(g => Num(g.Val)).ToArray()));
                    break;
                case "LAYER":
                    var camada = doc.Layers.Add(new Layer(nome));
                    camada.Color = Cor(o, 7);
                    camada.Ligada = o.I(62) >= 0;
                    string tipo = o.S(6)?.Trim() ?? "Continuous";
                    camada.Linetype = doc.Linetypes[tipo] ?? doc.Linetypes.Add(new Linetype(tipo, ""));
                    break;
                case "STYLE" when nome != "":
                    var estilo = doc.TextStyles.Add(new TextStyle(nome, ""));
                    estilo.ArquivoFonte = o.S(3) ?? "";
                    estilo.FontFamilyName = o.S(1000);
                    break;
            }
        }

        private static EntityObject LerEntidade(DxfDocument doc, List<Objeto> objetos, ref int i,
            List<(Insert, string)> insercoes)
        {
            var o = objetos[i];
            EntityObject e;
            switch (o.Tipo)
            {
                case "LINE": e = new Line(o.P(10), o.P(11)); break;
                case "POINT": e = new Point(o.P(10)); break;
                case "CIRCLE": e = new Circle(default, o.D(40)) { Center = o.P(10) }; break;
                case "ARC": e = new Arc { Center = o.P(10), Radius = o.D(40), StartAngle = o.D(50), EndAngle = o.D(51) }; break;
                case "LWPOLYLINE":
                    var lw = new Polyline2D { IsClosed = (o.I(70) & 1) == 1 };
                    foreach (var (cod, val) in o.Grupos)
                        if (cod == 10) lw.Vertexes.Add(new Polyline2DVertex(Num(val), 0));
                        else if (cod == 20) lw.Vertexes[^1].Position = new Vector2(lw.Vertexes[^1].Position.X, Num(val));
                        else if (cod == 42) lw.Vertexes[^1].Bulge = Num(val);
                    e = lw;
                    break;
                case "POLYLINE":
                    var vertices = new List<Objeto>();
                    while (objetos[i + 1].Tipo == "VERTEX") vertices.Add(objetos[++i]);
                    if (objetos[i + 1].Tipo == "SEQEND") i++;
                    int flags = o.I(70);
                    // These are dropped here, whereas netDxf reads them as PolygonMesh and
                    // PolyfaceMesh entities.
                    if ((flags & (16 | 64)) != 0) return null;   // malhas de polígonos e polifaces
                    vertices.RemoveAll(v => (v.I(70) & 16) != 0);
                    e = (flags & 8) != 0
                        ? new Polyline3D(vertices.Select(v => v.P(10)))
                        : new Polyline2D(vertices.Select(v => new Polyline2DVertex(v.D(10), v.D(20)) { Bulge = v.D(42) }))
                            { IsClosed = (flags & 1) == 1 };
                    break;
                case "TEXT":
                    int hor = o.I(72), ver = o.I(73);
                    e = new Text(o.S(1) ?? "", (hor != 0 || ver != 0) && o.S(11) != null ? o.P(11) : o.P(10), o.D(40))
                        { Rotation = o.D(50), Alignment = (TextAlignment)(hor + 4 * ver), Style = Estilo(doc, o.S(7)) };
                    break;
                case "MTEXT":
                    e = new MText
                    {
                        Value = string.Concat(o.Grupos.Where(g => g.Cod == 3).Select(g => g.Val)) + o.S(1),
                        Position = o.P(10), Altura = o.D(40), Anexo = o.I(71, 1), Estilo = Estilo(doc, o.S(7))
                    };
                    break;
                case "INSERT":
                    var ins = new Insert
                    {
                        Position = o.P(10), Scale = new Vector3(o.D(41, 1), o.D(42, 1), o.D(43, 1)), Rotation = o.D(50)
                    };
                    insercoes.Add((ins, o.S(2).Trim()));
                    // The ATTRIB entries are skipped up to SEQEND, while netDxf reads them into
                    // the insert's Attributes.
                    if (o.I(66) == 1) while (objetos[i].Tipo != "SEQEND") i++;   // atributos
                    e = ins;
                    break;
                default: return null;
            }
            string camada = o.S(8)?.Trim() ?? "0";
            e.Layer = doc.Layers[camada] ?? doc.Layers.Add(new Layer(camada));
            e.Color = Cor(o, 256);
            if (o.S(370) != null) e.Lineweight = (Lineweight)o.I(370);
            return e;
        }

        private static TextStyle Estilo(DxfDocument doc, string nome)
        {
            nome = nome?.Trim() ?? "Standard";
            return doc.TextStyles[nome] ?? doc.TextStyles.Add(new TextStyle(nome, ""));
        }

        /// <summary>Cor verdadeira (420) quando há; senão o índice ACI (62, negativo = camada desligada).</summary>
        private static AciColor Cor(Objeto o, short padrao)
        {
            if (o.S(420) is string rgb)
            {
                int v = (int)Num(rgb);
                return new AciColor((byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            return new AciColor(o.S(62) is string idx ? (short)Math.Abs(Num(idx)) : padrao);
        }

        private static double Num(string s) => double.Parse(s, NumberStyles.Float, Inv);

        private static string Decodificar(string s) => s.Contains("\\U+")
            ? Regex.Replace(s, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString())
            : s;
    }
}
