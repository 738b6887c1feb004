/*
 * Stores the OpenTopography key in the global config folder, downloads a DEM GeoTIFF for a
 * latitude/longitude box into a temp file, and turns that raster into UTM terrain points.
 * LerPontos reads the file that BaixarGeoTiffAsync writes. It starts GDAL once through
 * GarantirGdal and samples the first band on a regular grid. It drops no-data and out-of-range
 * heights, and it can keep only the points inside a closed UTM outline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using OSGeo.GDAL;
using OSGeo.OSR;

namespace JalsaFen
{
    public static class OpenTopographyConfigService
    {
        private static string CaminhoArquivo
            => Path.Combine(Globais.CaminhoConfigGlobal, "OpenTopographyApiKey.txt");

        public static string CarregarApiKey()
        {
            // A missing file yields an empty string, and trimming drops any trailing newline.
            if (!File.Exists(CaminhoArquivo)) return "";
            return File.ReadAllText(CaminhoArquivo).Trim();
        }

        public static void SalvarApiKey(string apiKey)
        {
            // Creates the folder first so that the first save works when the folder does not exist
            // yet.
            Directory.CreateDirectory(Globais.CaminhoConfigGlobal);
            File.WriteAllText(CaminhoArquivo, apiKey.Trim());
        }
    }

    /// <summary>
    /// Consome a Global DEM API da OpenTopography e converte o retorno para
    /// pontos de terreno em UTM.
    /// </summary>
    public static class OpenTopographyService
    {
        private const string BaseUrl = "https://portal.opentopography.org/API/globaldem";
        private static bool _gdalInicializado;

        /// <summary>
        /// Baixa o GeoTIFF de elevação (WGS84) cobrindo o retângulo informado.
        /// </summary>
        public static async Task<string> BaixarGeoTiffAsync(
            string apiKey, double south, double north, double west, double east,
            string demType = "COP30")
        {
            // Coordinates go through Fmt so the decimal separator is a point whatever the current
            // culture; the key is URL-escaped.
            var url = $"{BaseUrl}?demtype={demType}" +
                      $"&south={Fmt(south)}&north={Fmt(north)}&west={Fmt(west)}&east={Fmt(east)}" +
                      $"&outputFormat=GTiff&API_Key={Uri.EscapeDataString(apiKey)}";

            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
            using var resp = await http.GetAsync(url);
            // On an error status, the numeric status code and the response body both go into the
            // exception message.
            if (!resp.IsSuccessStatusCode)
            {
                var corpo = await resp.Content.ReadAsStringAsync();
                throw new Exception($"Falha ao baixar dados de elevação da OpenTopography ({(int)resp.StatusCode}):\n{corpo}");
            }

            // A GUID name keeps concurrent downloads apart; this method never deletes the file.
            var caminhoTemp = Path.Combine(Path.GetTempPath(), $"dem_{Guid.NewGuid():N}.tif");
            await using (var fs = File.Create(caminhoTemp))
                await resp.Content.CopyToAsync(fs);

            return caminhoTemp;
        }

        /// <summary>
        /// Lê o GeoTIFF (WGS84) e devolve os pontos em UTM (Z=metros), amostrando
        /// o raster com passo uniforme até cerca de <paramref name="metaPontos"/> pontos
        /// e descartando os que ficam fora do contorno informado.
        /// </summary>
        public static List<TerrenoPonto> LerPontos(string caminhoGeoTiff, int zonaUtm,
            List<(double X, double Y)> contornoUtmClip = null, int metaPontos = 40000)
        {
            GarantirGdal();
            using var ds = Gdal.Open(caminhoGeoTiff, Access.GA_ReadOnly)
                ?? throw new Exception("Não foi possível abrir o GeoTIFF de elevação baixado.");

            int ox = ds.RasterXSize;
            int oy = ds.RasterYSize;
            var gt = new double[6];
            ds.GetGeoTransform(gt);

            var band = ds.GetRasterBand(1);
            band.GetNoDataValue(out double noDataLido, out int temNoData);

            var array = new float[ox * oy];
            band.ReadRaster(0, 0, ox, oy, array, ox, oy, 0, 0);

            // The stride makes the sampled grid hold about metaPontos points. A 3600 × 3600 raster
            // with the default 40000 gives ceil(sqrt(12960000 / 40000)) = 18, so every 18th row
            // and column is read, giving 200 × 200 points. Small rasters get a stride of 1, so
            // every pixel is read.
            int stride = Math.Max(1, (int)Math.Ceiling(Math.Sqrt((double)(ox * oy) / metaPontos)));

            Polygon contornoUtm = null;
            // The outline is used only when it has at least four points and its last point equals
            // its first, forming a closed ring; otherwise no clipping happens.
            if (contornoUtmClip != null && contornoUtmClip.Count >= 4)
            {
                var start = contornoUtmClip[0];
                var end = contornoUtmClip[^1];
                if (start.X == end.X && start.Y == end.Y)
                    contornoUtm = new Polygon(new LinearRing(contornoUtmClip.Select(p => new Coordinate(p.X, p.Y)).ToArray()));
            }
            var gf = new GeometryFactory();

            var pontos = new List<TerrenoPonto>();
            for (int ry = 0; ry < oy; ry += stride)
            {
                for (int px = 0; px < ox; px += stride)
                {
                    float z = array[ry * ox + px];
                    // Cells within 0.5 of the band's no-data value, or outside −1000 to 9000 m,
                    // are skipped.
                    if (temNoData == 1 && Math.Abs(z - noDataLido) < 0.5f) continue;
                    if (z < -1000f || z > 9000f) continue;

                    // The affine geotransform maps pixel column and row to longitude and latitude
                    // at the pixel's upper-left corner.
                    double lon = gt[0] + px * gt[1] + ry * gt[2];
                    double lat = gt[3] + px * gt[4] + ry * gt[5];

                    (double utmX, double utmY) = UtmConverter.ToUtm(lon, lat, zonaUtm, true);
                    if (contornoUtm != null && !contornoUtm.Contains(gf.CreatePoint(new Coordinate(utmX, utmY)))) continue;
                    pontos.Add(new TerrenoPonto(utmX, utmY, z));
                }
            }

            return pontos;
        }

        private static void GarantirGdal()
        {
            // After the first call this returns at once. Each setup step is tried separately, any
            // failure is ignored, and the flag is set anyway.
            if (_gdalInicializado) return;
            // Configura a pasta de dados do PROJ distribuída junto com o pacote nativo do GDAL.
            try { GdalConfiguration.ConfigureGdal(); } catch { }
            try { Gdal.AllRegister(); } catch { }
            try
            {
                // Points PROJ at the data folder shipped with the native GDAL package, but only if
                // that folder exists.
                var projPath = Path.Combine(AppContext.BaseDirectory, "runtimes", "win-x64", "native",
                    "maxrev.gdal.core.libshared");
                if (Directory.Exists(projPath))
                {
                    Osr.SetPROJSearchPaths(new[] { projPath });
                    Gdal.SetConfigOption("PROJ_DATA", projPath);
                }
            }
            catch { }
            _gdalInicializado = true;
        }

        private static string Fmt(double v) => v.ToString(CultureInfo.InvariantCulture);
    }

}
