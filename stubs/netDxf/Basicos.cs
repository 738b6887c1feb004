// Stand-in do netDxf: vetores, cores ACI e espessuras de linha, só com os membros que o JalsaFen usa.

namespace netDxf
{
    public struct Vector2
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Vector2(double x, double y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    /// <summary>Espessura em centésimos de milímetro (grupo 370).</summary>
    public enum Lineweight { ByLayer = -1, W50 = 50 }

    /// <summary>
    /// Cor do AutoCAD: índice ACI (0 = ByBlock, 256 = ByLayer) ou cor verdadeira RGB, que é gravada
    /// com o índice ACI mais próximo (grupo 62) e o RGB exato (grupo 420).
    /// </summary>
    public class AciColor
    {
        internal short Index { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        internal bool CorVerdadeira { get; }
        public bool IsByLayer => Index == 256;

        public AciColor(short index)
        {
            Index = index;
            (R, G, B) = Paleta(index);
        }

        public AciColor(byte r, byte g, byte b)
        {
            (R, G, B, CorVerdadeira) = (r, g, b, true);
            int melhor = int.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                var (pr, pg, pb) = Paleta(i);
                int d = (pr - r) * (pr - r) + (pg - g) * (pg - g) + (pb - b) * (pb - b);
                if (d < melhor) { melhor = d; Index = i; }
            }
        }

        public static AciColor ByLayer => new(256);
        public static AciColor Default => new(7);
        public static AciColor Red => new(1);
        public static AciColor Yellow => new(2);
        public static AciColor Green => new(3);
        public static AciColor Cyan => new(4);
        public static AciColor Blue => new(5);
        public static AciColor Magenta => new(6);

        /// <summary>Paleta padrão do AutoCAD: 1-9 fixas, 10-249 em 24 matizes de 15° com 5 brilhos
        /// (cheia e pastel), 250-255 cinzas.</summary>
        internal static (byte, byte, byte) Paleta(int i)
        {
            int[][] fixas = { new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 },
                              new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 },
                              new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
            if (i is < 10 or > 255) { var f = fixas[i is > 0 and < 10 ? i : 0]; return ((byte)f[0], (byte)f[1], (byte)f[2]); }
            if (i >= 250) { byte c = (byte)(51 + (i - 250) * 204 / 5); return (c, c, c); }
            int v = new[] { 255, 165, 127, 76, 38 }[(i % 10) / 2];
            int h = (i / 10 - 1) * 15, setor = h / 60;
            int sobe = v * (h % 60) / 60, desce = v * (60 - h % 60) / 60;
            int[] rgb = setor switch
            {
                0 => new[] { v, sobe, 0 }, 1 => new[] { desce, v, 0 }, 2 => new[] { 0, v, sobe },
                3 => new[] { 0, desce, v }, 4 => new[] { sobe, 0, v }, _ => new[] { v, 0, desce }
            };
            if (i % 2 == 1) for (int k = 0; k < 3; k++) rgb[k] = (rgb[k] + v) / 2;
            return ((byte)rgb[0], (byte)rgb[1], (byte)rgb[2]);
        }
    }
}

namespace netDxf.Header
{
    /// <summary>Versão que DxfDocument.Save grava: AutoCAD 2004 (AC1018), a primeira com cor RGB.</summary>
    public enum DxfVersion { AutoCad2004 }
}
