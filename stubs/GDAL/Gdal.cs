// Stand-in das ligações C# do GDAL (OSGeo.GDAL/OSR/OGR; nem GDAL nem MaxRev.Gdal.Core são servidos
// pelo registro de pacotes). Gdal.Open lê de fato um GeoTIFF com o BitMiracle.LibTiff.NET:
// tamanho, geotransformação (ModelTiepoint + ModelPixelScale), GDAL_NODATA e a banda 1 como float.
// As chamadas de configuração não fazem nada.
using System;
using System.Globalization;
using BitMiracle.LibTiff.Classic;

namespace OSGeo.GDAL
{
    public enum Access { GA_ReadOnly }

    public static class GdalConfiguration
    {
        public static void ConfigureGdal() { }
    }

    public static class Gdal
    {
        public static void AllRegister() { }

        public static void SetConfigOption(string chave, string valor) { }

        public static Dataset Open(string caminho, Access acesso)
        {
            var tif = Tiff.Open(caminho, "r");
            return tif == null ? null : new Dataset(tif);
        }
    }

    public class Dataset : IDisposable
    {
        private readonly Tiff _tif;

        internal Dataset(Tiff tif) => _tif = tif;

        public int RasterXSize => _tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
        public int RasterYSize => _tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();

        public void GetGeoTransform(double[] gt)
        {
            // Tie point (I, J, K, X, Y, Z) e escala do pixel (Sx, Sy, Sz), norte para cima; como o GDAL,
            // um raster PixelIsPoint (GTRasterTypeGeoKey 1025 = 2) desloca meio pixel até o canto
            var tie = _tif.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG)[1].ToDoubleArray();
            var escala = _tif.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG)[1].ToDoubleArray();
            var chaves = _tif.GetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG)?[1].ToShortArray() ?? new short[4];
            bool pontual = false;
            for (int k = 4; k + 3 < chaves.Length; k += 4)
                pontual |= chaves[k] == 1025 && chaves[k + 3] == 2;
            double meio = pontual ? 0.5 : 0;
            gt[0] = tie[3] - (tie[0] + meio) * escala[0];
            gt[1] = escala[0];
            gt[2] = 0;
            gt[3] = tie[4] + (tie[1] + meio) * escala[1];
            gt[4] = 0;
            gt[5] = -escala[1];
        }

        /// <summary>
        /// The band number is ignored: every band reads the first sample of each pixel of the same
        /// TIFF, whereas GDAL's GetRasterBand(n) gives band n.
        /// </summary>
        public Band GetRasterBand(int banda) => new Band(_tif);

        public void Dispose() => _tif.Dispose();
    }

    public class Band
    {
        private readonly Tiff _tif;

        internal Band(Tiff tif) => _tif = tif;

        public void GetNoDataValue(out double valor, out int temValor)
        {
            var campo = _tif.GetField(TiffTag.GDAL_NODATA);
            temValor = campo == null ? 0 : 1;
            valor = campo == null ? 0 : double.Parse(campo[1].ToString().Trim('\0', ' '), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// GDAL resamples the window into bufXSize by bufYSize and honours pixelSpace and
        /// lineSpace. Here pixels are copied one to one, with bufXSize used only as the row stride.
        /// </summary>
        public void ReadRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer,
            int bufXSize, int bufYSize, int pixelSpace, int lineSpace)
        {
            int largura = _tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int altura = _tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int bits = _tif.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 1;
            int amostras = _tif.GetField(TiffTag.SAMPLESPERPIXEL)?[0].ToInt() ?? 1;
            var formato = (SampleFormat)(_tif.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? (int)SampleFormat.UINT);
            int bytes = bits / 8;

            // Only 16- and 32-bit integers and 32-bit floats are read, and other types such as
            // 8-bit bytes or 64-bit doubles throw here, while GDAL reads them.
            float Amostra(byte[] b, int i) => (formato, bits) switch
            {
                (SampleFormat.IEEEFP, 32) => BitConverter.ToSingle(b, i * bytes),
                (SampleFormat.INT, 16) => BitConverter.ToInt16(b, i * bytes),
                (SampleFormat.UINT, 16) => BitConverter.ToUInt16(b, i * bytes),
                (SampleFormat.INT, 32) => BitConverter.ToInt32(b, i * bytes),
                (SampleFormat.UINT, 32) => BitConverter.ToUInt32(b, i * bytes),
                _ => throw new NotSupportedException($"Amostras {formato} de {bits} bits não suportadas.")
            };
            void Guardar(int x, int y, float z)
            {
                if (x >= xOff && x < xOff + xSize && y >= yOff && y < yOff + ySize)
                    buffer[(y - yOff) * bufXSize + (x - xOff)] = z;
            }

            if (_tif.IsTiled())
            {
                int tw = _tif.GetField(TiffTag.TILEWIDTH)[0].ToInt();
                int th = _tif.GetField(TiffTag.TILELENGTH)[0].ToInt();
                var tile = new byte[_tif.TileSize()];
                for (int ty = 0; ty < altura; ty += th)
                    for (int tx = 0; tx < largura; tx += tw)
                    {
                        _tif.ReadTile(tile, 0, tx, ty, 0, 0);
                        for (int y = 0; y < th; y++)
                            for (int x = 0; x < tw; x++)
                                Guardar(tx + x, ty + y, Amostra(tile, (y * tw + x) * amostras));
                    }
            }
            else
            {
                var linha = new byte[_tif.ScanlineSize()];
                for (int y = 0; y < altura; y++)
                {
                    _tif.ReadScanline(linha, y);
                    for (int x = 0; x < largura; x++)
                        Guardar(x, y, Amostra(linha, x * amostras));
                }
            }
        }
    }
}

namespace OSGeo.OSR
{
    public static class Osr
    {
        public static void SetPROJSearchPaths(string[] caminhos) { }
    }
}

namespace OSGeo.OGR
{
    // Só nomeado por um using em SecaoControl
    public static class Ogr { }
}
