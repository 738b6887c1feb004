// Stand-in do netDxf: o documento DXF. Save grava DXF ASCII (texto) AC1018 (AutoCAD 2004) e Load lê DXF ASCII
// de qualquer versão; só com os membros que o JalsaFen usa.
using netDxf.Collections;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        public DrawingEntities Entities { get; } = new();
        public TableObjects<Layer> Layers { get; } = new();
        public TableObjects<Linetype> Linetypes { get; } = new();
        public TableObjects<TextStyle> TextStyles { get; } = new();

        public DxfDocument()
        {
            Layers.Add(new Layer("0"));
            Linetypes.Add(Linetype.Continuous);
            TextStyles.Add(TextStyle.Default);
        }

        public void Save(string file) => File.WriteAllText(file, new EscritorDxf().Escrever(this), System.Text.Encoding.Latin1);

        public static DxfDocument Load(string file) => LeitorDxf.Ler(file);
    }
}
