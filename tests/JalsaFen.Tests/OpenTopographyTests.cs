/*
 * Writes a 3×3 floating-point GeoTIFF in geographic coordinates with LibTiff. It then checks that
 * OpenTopographyService.LerPontos converts each pixel to UTM zone 23, drops the pixel holding the
 * declared no-data value and the pixel outside the given contour, and returns the rest in
 * row-then-column order. The writing helper registers the GeoTIFF tags before opening the file and
 * restores the previous tag extender afterwards.
 */
using BitMiracle.LibTiff.Classic;

namespace JalsaFen.Tests;

public class OpenTopographyTests
{
    // Grade 3x3 em WGS84, canto superior esquerdo em (-45°, -20°), passo 0,001°:
    // o meridiano -45° é o central do fuso 23.
    private const double Lon0 = -45, Lat0 = -20, Passo = 0.001;

    [Fact]
    public void LerPontosDescartaNoDataEPontoForaDoContorno()
    {
        var pasta = Directory.CreateTempSubdirectory().FullName;
        var tif = Path.Combine(pasta, "dem.tif");
        // The elevation is 700 + 10·row + column, except pixel (1,0), which holds the same value
        // the file declares as no-data.
        float Cota(int px, int ry) => px == 1 && ry == 0 ? 0f : 700 + 10 * ry + px;
        EscreverGeoTiff(tif, Cota);

        // Contorno com o canto sudeste cortado: a célula (2,2) fica fora
        var contorno = new[] { (-45.0005, -19.9995), (-44.9975, -19.9995), (-44.9975, -20.0012),
                               (-44.9988, -20.0025), (-45.0005, -20.0025), (-45.0005, -19.9995) }
            .Select(g => { var (e, n) = UtmConverter.ToUtm(g.Item1, g.Item2, 23, true); return (X: e, Y: n); })
            .ToList();

        var pontos = OpenTopographyService.LerPontos(tif, 23, contorno);

        var esperados = new List<(double X, double Y, double Z)>();
        for (int ry = 0; ry < 3; ry++)
            for (int px = 0; px < 3; px++)
            {
                // The expected list skips the no-data pixel and the pixel cut off by the contour,
                // and keeps the same row-then-column order.
                if ((px, ry) is (1, 0) or (2, 2)) continue;
                // Pixel (px, ry) sits px steps east and ry steps south of the tie-point corner,
                // since latitude falls as the row grows.
                var (e, n) = UtmConverter.ToUtm(Lon0 + px * Passo, Lat0 - ry * Passo, 23, true);
                esperados.Add((e, n, Cota(px, ry)));
            }
        Assert.Equal(esperados.Count, pontos.Count);
        for (int i = 0; i < pontos.Count; i++)
        {
            Assert.Equal(esperados[i].X, pontos[i].X, 6);
            Assert.Equal(esperados[i].Y, pontos[i].Y, 6);
            Assert.Equal(esperados[i].Z, pontos[i].Z, 6);
        }
        // The first kept pixel lies at longitude −45, the zone-23 central meridian, where the UTM
        // easting is the false easting 500000.
        Assert.Equal(500000, pontos[0].X, 6); // sobre o meridiano central
        Directory.Delete(pasta, true);
    }

    private static void EscreverGeoTiff(string caminho, Func<int, int, float> cota)
    {
        // The previous extender is kept so the new one can chain to it and so it can be put back
        // once the file is written.
        Tiff.TiffExtendProc anterior = null;
        anterior = Tiff.SetTagExtender(t =>
        {
            // LibTiff does not know these GeoTIFF and GDAL tags by default; merging their field
            // info lets SetField accept them.
            t.MergeFieldInfo(new[]
            {
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELTIEPOINTTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, false, true, "ModelTiepoint"),
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELPIXELSCALETAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, false, true, "ModelPixelScale"),
                new TiffFieldInfo(TiffTag.GDAL_NODATA, -1, -1, TiffType.ASCII, FieldBit.Custom, false, false, "GDALNoData"),
            }, 3);
            anterior?.Invoke(t);
        });
        using (var t = Tiff.Open(caminho, "w"))
        {
            t.SetField(TiffTag.IMAGEWIDTH, 3);
            t.SetField(TiffTag.IMAGELENGTH, 3);
            t.SetField(TiffTag.BITSPERSAMPLE, 32);
            t.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            t.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);
            t.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            t.SetField(TiffTag.ROWSPERSTRIP, 3);
            // The tie point maps raster (0,0) to (Lon0, Lat0), and the pixel scale gives the step
            // along both axes.
            t.SetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG, 6, new double[] { 0, 0, 0, Lon0, Lat0, 0 });
            t.SetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG, 3, new double[] { Passo, Passo, 0 });
            t.SetField(TiffTag.GDAL_NODATA, "0");
            for (int ry = 0; ry < 3; ry++)
            {
                // Each scanline holds three 4-byte floats, written with BitConverter in the
                // machine's byte order.
                var linha = new byte[12];
                for (int px = 0; px < 3; px++)
                    BitConverter.GetBytes(cota(px, ry)).CopyTo(linha, 4 * px);
                t.WriteScanline(linha, ry);
            }
        }
        // Putting the previous extender back keeps the GeoTIFF tag registration from reaching
        // other Tiff.Open calls.
        Tiff.SetTagExtender(anterior);
    }
}
