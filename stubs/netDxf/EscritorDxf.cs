// Stand-in do netDxf: gravação do DXF ASCII AC1018 (AutoCAD 2004), com handles, donos e marcadores de
// subclasse; as tabelas e o dicionário raiz mínimos que o AutoCAD e o ezdxf exigem.
using System.Globalization;
using System.Text;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    internal sealed class EscritorDxf
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly StringBuilder _sb = new();
        private readonly Dictionary<string, string> _registrosBloco = new(StringComparer.OrdinalIgnoreCase);
        private int _proximoHandle = 1;

        public string Escrever(DxfDocument doc)
        {
            // Blocos das inserções (recursivamente) e as camadas, tipos de linha e estilos em uso.
            var blocos = new ListaBlocos();
            blocos.Coletar(doc.Entities.All);
            var todas = doc.Entities.All.Concat(blocos.SelectMany(b => b.Entities)).ToList();
            var camadas = new TableObjects<Layer>();
            foreach (var l in doc.Layers.Concat(todas.Select(e => e.Layer))) camadas.Add(l);
            var tipos = new TableObjects<Linetype>();
            foreach (var t in doc.Linetypes.Concat(camadas.Select(l => l.Linetype))) tipos.Add(t);
            var estilos = new TableObjects<TextStyle>();
            foreach (var s in doc.TextStyles.Concat(todas.OfType<Text>().Select(t => t.Style))
                                            .Concat(todas.OfType<MText>().Select(t => t.Estilo))) estilos.Add(s);

            Secao("CLASSES", () => { });
            Secao("TABLES", () =>
            {
                // The VPORT table is empty, while netDxf writes the document's viewports,
                // including the *Active one.
                Tabela("VPORT", 0, _ => { });
                var fixos = new[] { new Linetype("ByBlock", ""), new Linetype("ByLayer", "") };
                Tabela("LTYPE", tipos.Count() + 2, h =>
                {
                    foreach (var t in fixos.Concat(tipos))
                    {
                        Registro("LTYPE", h, "AcDbLinetypeTableRecord", t.Name);
                        G(3, Txt(t.Descricao)); G(72, 65); G(73, t.Segmentos.Count); G(40, t.Segmentos.Sum(Math.Abs));
                        foreach (double s in t.Segmentos) { G(49, s); G(74, 0); }
                    }
                });
                Tabela("LAYER", camadas.Count(), h =>
                {
                    foreach (var l in camadas)
                    {
                        Registro("LAYER", h, "AcDbLayerTableRecord", l.Name);
                        G(62, (l.Ligada ? 1 : -1) * (l.Color.Index is > 0 and < 256 ? l.Color.Index : 7));
                        if (l.Color.CorVerdadeira) G(420, Rgb(l.Color));
                        // Every layer gets lineweight -3 (Default) here, while netDxf writes each
                        // layer's own lineweight.
                        G(6, Txt(l.Linetype.Name)); G(370, -3);
                    }
                });
                Tabela("STYLE", estilos.Count(), h =>
                {
                    foreach (var s in estilos)
                    {
                        Registro("STYLE", h, "AcDbTextStyleTableRecord", s.Name);
                        // Height, width factor, oblique angle and last height are fixed values
                        // here, whereas netDxf writes those of each TextStyle.
                        G(40, 0.0); G(41, 1.0); G(50, 0.0); G(71, 0); G(42, 2.5); G(3, Txt(s.ArquivoFonte)); G(4, "");
                        if (s.FontFamilyName != null) { G(1001, "ACAD"); G(1000, Txt(s.FontFamilyName)); G(1071, 0); }
                    }
                });
                Tabela("VIEW", 0, _ => { });
                Tabela("UCS", 0, _ => { });
                Tabela("APPID", 1, h => Registro("APPID", h, "AcDbRegAppTableRecord", "ACAD"));
                Tabela("DIMSTYLE", 1, h => Registro("DIMSTYLE", h, "AcDbDimStyleTableRecord", "Standard"));
                Tabela("BLOCK_RECORD", blocos.Count() + 2, h =>
                {
                    foreach (string nome in new[] { "*Model_Space", "*Paper_Space" }.Concat(blocos.Select(b => b.Name)))
                        _registrosBloco[nome] = Registro("BLOCK_RECORD", h, "AcDbBlockTableRecord", nome);
                });
            });
            Secao("BLOCKS", () =>
            {
                Bloco("*Model_Space", new Vector3(), new List<EntityObject>(), 0, papel: false);
                Bloco("*Paper_Space", new Vector3(), new List<EntityObject>(), 0, papel: true);
                foreach (var b in blocos) Bloco(b.Name, b.Origin, b.Entities, b.Name.StartsWith('*') ? 1 : 0, papel: false);
            });
            Secao("ENTITIES", () =>
            {
                foreach (var e in doc.Entities.All) Entidade(e, _registrosBloco["*Model_Space"]);
            });
            // Only the root dictionary and an empty ACAD_GROUP are written, while netDxf also
            // writes the layouts, their dictionary and other objects.
            Secao("OBJECTS", () =>
            {
                string raiz = Novo(), grupos = Novo();
                G(0, "DICTIONARY"); G(5, raiz); G(330, "0"); G(100, "AcDbDictionary"); G(281, 1);
                G(3, "ACAD_GROUP"); G(350, grupos);
                G(0, "DICTIONARY"); G(5, grupos); G(330, raiz); G(100, "AcDbDictionary"); G(281, 1);
            });
            G(0, "EOF");

            // O HEADER vem primeiro, mas $HANDSEED só é conhecido no fim.
            string corpo = _sb.ToString();
            _sb.Clear();
            // The header holds only three variables and always names AC1018, whereas netDxf writes
            // the document's own version and its full set of drawing variables.
            Secao("HEADER", () =>
            {
                G(9, "$ACADVER"); G(1, "AC1018");
                G(9, "$DWGCODEPAGE"); G(3, "ANSI_1252");
                G(9, "$HANDSEED"); G(5, Novo());
            });
            return _sb + corpo;
        }

        private void Bloco(string nome, Vector3 origem, List<EntityObject> entidades, int flags, bool papel)
        {
            string dono = _registrosBloco[nome];
            G(0, "BLOCK"); G(5, Novo()); G(330, dono); G(100, "AcDbEntity");
            if (papel) G(67, 1);
            G(8, "0"); G(100, "AcDbBlockBegin"); G(2, Txt(nome)); G(70, flags); P(10, origem); G(3, Txt(nome)); G(1, "");
            foreach (var e in entidades) Entidade(e, dono);
            G(0, "ENDBLK"); G(5, Novo()); G(330, dono); G(100, "AcDbEntity");
            if (papel) G(67, 1);
            G(8, "0"); G(100, "AcDbBlockEnd");
        }

        private void Entidade(EntityObject e, string dono)
        {
            string tipo = e switch
            {
                Line => "LINE", Point => "POINT", Circle => "CIRCLE", Arc => "ARC", Polyline2D => "LWPOLYLINE", Polyline3D => "POLYLINE",
                Text => "TEXT", MText => "MTEXT", Insert => "INSERT", _ => "HATCH"
            };
            string h = Comum(tipo, e, dono);
            switch (e)
            {
                case Line l:
                    G(100, "AcDbLine"); P(10, l.StartPoint); P(11, l.EndPoint);
                    break;
                case Point p:
                    G(100, "AcDbPoint"); P(10, p.Position);
                    break;
                case Circle c:
                    G(100, "AcDbCircle"); P(10, c.Center); G(40, c.Radius);
                    break;
                case Arc a:
                    G(100, "AcDbCircle"); P(10, a.Center); G(40, a.Radius); G(100, "AcDbArc"); G(50, a.StartAngle); G(51, a.EndAngle);
                    break;
                case Polyline2D pl:
                    G(100, "AcDbPolyline"); G(90, pl.Vertexes.Count); G(70, pl.IsClosed ? 1 : 0);
                    foreach (var v in pl.Vertexes) { G(10, v.Position.X); G(20, v.Position.Y); if (v.Bulge != 0) G(42, v.Bulge); }
                    break;
                case Polyline3D pl:
                    G(100, "AcDb3dPolyline"); P(10, new Vector3()); G(70, 8);
                    foreach (var v in pl.Vertexes)
                    {
                        Comum("VERTEX", e, h);
                        G(100, "AcDbVertex"); G(100, "AcDb3dPolylineVertex"); P(10, v); G(70, 32);
                    }
                    Comum("SEQEND", e, h);
                    break;
                case Text t:
                    int hor = (int)t.Alignment % 4, ver = (int)t.Alignment / 4;
                    G(100, "AcDbText"); P(10, t.Position); G(40, t.Height); G(1, Txt(t.Value));
                    if (t.Rotation != 0) G(50, t.Rotation);
                    G(7, Txt(t.Style.Name));
                    if (hor != 0) G(72, hor);
                    if (hor != 0 || ver != 0) P(11, t.Position);
                    G(100, "AcDbText");
                    if (ver != 0) G(73, ver);
                    break;
                case MText m:
                    G(100, "AcDbMText"); P(10, m.Position); G(40, m.Altura); G(71, m.Anexo);
                    string resto = m.Value;
                    for (; resto.Length > 250; resto = resto[250..]) G(3, Txt(resto[..250]));
                    G(1, Txt(resto)); G(7, Txt(m.Estilo.Name));
                    break;
                case Insert i:
                    G(100, "AcDbBlockReference"); G(2, Txt(i.Block.Name)); P(10, i.Position);
                    G(41, i.Scale.X); G(42, i.Scale.Y); G(43, i.Scale.Z); G(50, i.Rotation);
                    break;
                case Hatch ha:
                    G(100, "AcDbHatch"); P(10, new Vector3()); P(210, new Vector3(0, 0, 1));
                    G(2, ha.Pattern.Name); G(70, 1); G(71, ha.Associative ? 1 : 0); G(91, ha.BoundaryPaths.Count);
                    foreach (var caminho in ha.BoundaryPaths)
                    {
                        G(92, 1); G(93, caminho.Edges.Count);
                        // Every edge is cast to an arc, so only arc edges can be written, while
                        // netDxf also writes line, polyline, ellipse and spline edges.
                        foreach (HatchBoundaryPath.Arc a in caminho.Edges)
                        {
                            G(72, 2); G(10, a.Center.X); G(20, a.Center.Y); G(40, a.Radius);
                            G(50, a.StartAngle); G(51, a.EndAngle); G(73, a.IsCounterclockwise ? 1 : 0);
                        }
                        G(97, 0);
                    }
                    G(75, 0); G(76, 1); G(98, 0);
                    break;
            }
        }

        /// <summary>Cabeçalho comum: tipo, handle, dono, camada, cor e espessura (quando não ByLayer).</summary>
        private string Comum(string tipo, EntityObject e, string dono)
        {
            string h = Novo();
            G(0, tipo); G(5, h); G(330, dono); G(100, "AcDbEntity"); G(8, Txt(e.Layer.Name));
            if (!e.Color.IsByLayer) G(62, e.Color.Index);
            if (e.Color.CorVerdadeira) G(420, Rgb(e.Color));
            if (e.Lineweight != Lineweight.ByLayer) G(370, (int)e.Lineweight);
            return h;
        }

        private void Secao(string nome, Action conteudo)
        {
            G(0, "SECTION"); G(2, nome);
            conteudo();
            G(0, "ENDSEC");
        }

        private void Tabela(string nome, int quantidade, Action<string> registros)
        {
            string h = Novo();
            G(0, "TABLE"); G(2, nome); G(5, h); G(330, "0"); G(100, "AcDbSymbolTable"); G(70, quantidade);
            if (nome == "DIMSTYLE") G(100, "AcDbDimStyleTable");
            registros(h);
            G(0, "ENDTAB");
        }

        private string Registro(string tipo, string dono, string subclasse, string nome)
        {
            string h = Novo();
            G(0, tipo); G(tipo == "DIMSTYLE" ? 105 : 5, h); G(330, dono);
            G(100, "AcDbSymbolTableRecord"); G(100, subclasse); G(2, Txt(nome)); G(70, 0);
            return h;
        }

        private string Novo() => (_proximoHandle++).ToString("X");
        private void G(int codigo, string valor) => _sb.Append(codigo).Append("\r\n").Append(valor).Append("\r\n");
        private void G(int codigo, int valor) => G(codigo, valor.ToString(Inv));
        private void G(int codigo, double valor) => G(codigo, valor.ToString("0.0###############", Inv));
        private void P(int codigo, Vector3 v) { G(codigo, v.X); G(codigo + 10, v.Y); G(codigo + 20, v.Z); }
        private static int Rgb(AciColor c) => c.R << 16 | c.G << 8 | c.B;

        /// <summary>DXF até AC1018 usa a página ANSI_1252: os acentos (0xA0-0xFF, iguais no Latin-1) vão
        /// como bytes, o resto fora do ASCII como \U+XXXX.</summary>
        private static string Txt(string s)
        {
            var b = new StringBuilder();
            foreach (char c in s ?? "") b.Append(c < 128 || c is >= '\u00A0' and <= '\u00FF' ? c.ToString() : $"\\U+{(int)c:X4}");
            return b.ToString();
        }

        /// <summary>Blocos das inserções, cada nome uma vez, na ordem em que aparecem.</summary>
        private sealed class ListaBlocos : List<Block>
        {
            public void Coletar(IEnumerable<EntityObject> entidades)
            {
                foreach (var ins in entidades.OfType<Insert>())
                {
                    if (this.Any(b => string.Equals(b.Name, ins.Block.Name, StringComparison.OrdinalIgnoreCase))) continue;
                    Add(ins.Block);
                    Coletar(ins.Block.Entities);
                }
            }
        }
    }
}
