/*
 * Converts between UTM easting and northing and geographic longitude and latitude in degrees,
 * using transverse Mercator series expansions on the GRS80 ellipsoid with a scale factor of 0.9996
 * and a false easting of 500,000 m. FromUtm finds the footpoint latitude from the meridian arc and
 * then corrects latitude and longitude. ToUtm runs the forward series. Both default to the
 * southern hemisphere. The zone list feeds the crossing window's UTM combo box.
 */
using System;

namespace JalsaFen;

public static class UtmConverter
{
    private const double A  = 6378137.0;
    private const double F  = 1.0 / 298.257222101;
    private const double K0 = 0.9996;
    private const double E0 = 500000.0;

    public static (double Lon, double Lat) FromUtm(double easting, double northing, int zone, bool isSouth = true)
    {
        // In the southern hemisphere, the 10,000,000 m false northing is removed before computing
        // the meridian arc.
        double N0 = isSouth ? 10000000.0 : 0.0;
        double e2 = 2 * F - F * F;
        double ep2 = e2 / (1 - e2);

        double x = easting - E0;
        double M = (northing - N0) / K0;
        double mu = M / (A * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));

        double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
        // Series for the footpoint latitude, meaning the latitude whose meridian arc equals M.
        double phi1 = mu + (3 * e1 / 2 - 27 * e1 * e1 * e1 / 32) * Math.Sin(2 * mu)
                         + (21 * e1 * e1 / 16 - 55 * e1 * e1 * e1 * e1 / 32) * Math.Sin(4 * mu)
                         + (151 * e1 * e1 * e1 / 96) * Math.Sin(6 * mu)
                         + (1097 * e1 * e1 * e1 * e1 / 512) * Math.Sin(8 * mu);

        double sinPhi = Math.Sin(phi1);
        double cosPhi = Math.Cos(phi1);
        double tanPhi = Math.Tan(phi1);
        double N1 = A / Math.Sqrt(1 - e2 * sinPhi * sinPhi);
        double T1 = tanPhi * tanPhi;
        double C1 = ep2 * cosPhi * cosPhi;
        double R1 = A * (1 - e2) / Math.Pow(1 - e2 * sinPhi * sinPhi, 1.5);
        // D is the scaled distance from the central meridian, and the latitude and longitude
        // series below are powers of it.
        double D = x / (N1 * K0);

        double lat = phi1 - (N1 * tanPhi / R1) * (D * D / 2
                   - (5 + 3 * T1 + 10 * C1 - 4 * C1 * C1 - 9 * ep2) * D * D * D * D / 24
                   + (61 + 90 * T1 + 298 * C1 + 45 * T1 * T1 - 252 * ep2 - 3 * C1 * C1) * D * D * D * D * D * D / 720);

        // The central meridian in degrees is zone × 6 − 183; zone 23 gives −45°.
        double lon0 = (zone * 6 - 183) * Math.PI / 180.0;
        double lon = (D - (1 + 2 * T1 + C1) * D * D * D / 6
                   + (5 - 2 * C1 + 28 * T1 - 3 * C1 * C1 + 8 * ep2 + 24 * T1 * T1) * D * D * D * D * D / 120) / cosPhi;

        // Converts from radians and returns longitude first, then latitude.
        return ((lon0 + lon) * 180.0 / Math.PI, lat * 180.0 / Math.PI);
    }

    /// <summary>
    /// Converte uma coordenada geografica de volta para o sistema planimetrico UTM
    /// daquela zona — a operacao inversa de FromUtm.
    /// </summary>
    public static (double Easting, double Northing) ToUtm(double lon, double lat, int zone, bool isSouth = true)
    {
        double e2 = 2 * F - F * F;
        double ep2 = e2 / (1 - e2);

        double phi = lat * Math.PI / 180.0;
        double lam = lon * Math.PI / 180.0;
        // Uses the same central meridian formula as FromUtm, so a point round-trips only when the
        // same zone is given to both.
        double lam0 = (zone * 6 - 183) * Math.PI / 180.0;

        double sinPhi = Math.Sin(phi), cosPhi = Math.Cos(phi), tanPhi = Math.Tan(phi);
        double N = A / Math.Sqrt(1 - e2 * sinPhi * sinPhi);
        double T = tanPhi * tanPhi;
        double C = ep2 * cosPhi * cosPhi;
        double dl = (lam - lam0) * cosPhi;

        double M = A * ((1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256) * phi
                     - (3 * e2 / 8 + 3 * e2 * e2 / 32 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(2 * phi)
                     + (15 * e2 * e2 / 256 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(4 * phi)
                     - (35 * e2 * e2 * e2 / 3072) * Math.Sin(6 * phi));

        double easting = E0 + K0 * N * (dl
                + (1 - T + C) * Math.Pow(dl, 3) / 6
                + (5 - 18 * T + T * T + 72 * C - 58 * ep2) * Math.Pow(dl, 5) / 120);

        double northing = K0 * (M + N * tanPhi * (dl * dl / 2
                + (5 - T + 9 * C + 4 * C * C) * Math.Pow(dl, 4) / 24
                + (61 - 58 * T + T * T + 600 * C - 330 * ep2) * Math.Pow(dl, 6) / 720));

        // Adds the southern false northing so the northing stays positive below the equator.
        if (isSouth) northing += 10000000.0;

        return (easting, northing);
    }

    // Zonas UTM (hemisferio sul) mais usadas no Brasil — escolhidas manualmente pelo usuario.
    public static readonly (int Numero, string Rotulo)[] ZonasBrasil =
    {
        (18, "Zona 18S  (Acre / extremo oeste)"),
        (19, "Zona 19S  (Rondônia / AM-Oeste)"),
        (20, "Zona 20S  (Mato Grosso / RO)"),
        (21, "Zona 21S  (MT / MS / GO / TO)"),
        (22, "Zona 22S  (SP-Oeste / PR / RS-Oeste)"),
        (23, "Zona 23S  (SP / RJ / MG / ES)"),
        (24, "Zona 24S  (BA / CE / PA-Leste)"),
        (25, "Zona 25S  (Nordeste / PE / AL / PB)"),
    };
}
