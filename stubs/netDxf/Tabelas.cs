// Stand-in do netDxf: camadas, tipos de linha, estilos de texto e as coleções do documento,
// só com os membros que o JalsaFen usa.
using System.Collections;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf.Tables
{
    public abstract class TableObject
    {
        public string Name { get; }
        protected TableObject(string name) { Name = name; }
    }

    public class Layer : TableObject
    {
        public AciColor Color { get; set; } = AciColor.Default;
        public Linetype Linetype { get; set; } = Linetype.Continuous;
        /// <summary>Camada ligada; desligada, o grupo 62 vai negativo.</summary>
        internal bool Ligada { get; set; } = true;
        public Layer(string name) : base(name) { }
    }

    public class Linetype : TableObject
    {
        internal string Descricao { get; }
        /// <summary>Traços (positivos) e espaços (negativos), em unidades do desenho.</summary>
        internal List<double> Segmentos { get; }

        internal Linetype(string name, string descricao, params double[] segmentos) : base(name)
        {
            Descricao = descricao;
            Segmentos = segmentos.ToList();
        }

        internal static Linetype Continuous => new("Continuous", "Solid line");
        public static Linetype Dashed => new("DASHED", "Dashed __ __ __ __ __ __ __ __ __ __ __ __ __ _", 0.5, -0.25);
    }

    public class TextStyle : TableObject
    {
        internal string ArquivoFonte { get; set; }
        /// <summary>Família TrueType, gravada no XDATA "ACAD" do estilo como faz o AutoCAD.</summary>
        public string FontFamilyName { get; set; }

        public TextStyle(string name, string font) : base(name) { ArquivoFonte = font; }

        internal static TextStyle Default => new("Standard", "txt");
    }
}

namespace netDxf.Collections
{
    /// <summary>Tabela de nomes únicos (sem distinção de maiúsculas, como no DXF).</summary>
    public class TableObjects<T> : IEnumerable<T> where T : TableObject
    {
        private readonly List<T> _itens = new();

        public T this[string name] => _itens.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Acrescenta o item; se já houver um com o mesmo nome, devolve o existente.</summary>
        public T Add(T item)
        {
            T existente = this[item.Name];
            if (existente != null) return existente;
            _itens.Add(item);
            return item;
        }

        public IEnumerator<T> GetEnumerator() => _itens.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DrawingEntities
    {
        private readonly List<EntityObject> _entidades = new();

        public void Add(EntityObject entity) => _entidades.Add(entity);
        public IEnumerable<EntityObject> All => _entidades;
        public IEnumerable<Insert> Inserts => _entidades.OfType<Insert>();
    }
}
