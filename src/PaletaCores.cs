using System.Linq;
using System.Windows.Media;

namespace JalsaFen
{
    /// <summary>
    /// Paleta de cores disponíveis para os desenhos do CAD 2D.
    /// </summary>
    public static class PaletaCores
    {
        /// <summary>
        /// Resolver matches these names exactly and case-sensitively. Renaming an entry makes
        /// stored old names resolve to white.
        /// </summary>
        public static readonly (string Nome, Color Cor)[] Cores =
        {
            ("Branco", Colors.White),
            ("Amarelo", Colors.Yellow),
            ("Dourado", Color.FromRgb(205, 188, 44)),
            ("Laranja", Colors.Orange),
            ("Vermelho", Colors.Red),
            ("Rosa", Colors.HotPink),
            ("Magenta", Colors.Magenta),
            ("Roxo", Colors.Purple),
            ("Azul", Colors.Blue),
            ("Azul-claro", Colors.CornflowerBlue),
            ("Ciano", Colors.Cyan),
            ("Verde", Colors.Green),
            ("Verde-claro", Colors.LimeGreen),
            ("Cinza-claro", Colors.LightGray),
            ("Cinza", Colors.Gray),
            ("Cinza-escuro", Colors.DimGray),
            ("Preto", Colors.Black)
        };

        /// <summary>Resolve o nome de uma cor para <see cref="Colors"/>, retornando branco como padrão.</summary>
        public static Color Resolver(string nome)
        {
            var item = Cores.FirstOrDefault(p => p.Nome == nome);
            // A miss returns the default tuple, whose Nome is null. Null or unknown names
            // therefore yield white.
            return item.Nome != null ? item.Cor : Colors.White;
        }
    }

}
