/*
 * Computes wind pressure on a cable span from region, terrain category, reference speeds, cable
 * height, span, cable diameter, temperature and altitude. It also saves and loads those inputs as
 * key|value lines in a file under the global configuration folder. Calcular turns the inputs into
 * intermediate factors and final pressures, each rounded on output. Salvar writes every field with
 * enum names and invariant-culture numbers, so Carregar can read back what Salvar wrote.
 */
using System;
using System.Globalization;
using System.IO;

namespace JalsaFen;

/// <summary>
/// Holds the inputs that Calcular reads and that Salvar and Carregar persist; a new instance has
/// every number at zero.
/// </summary>
public sealed class PressaoVento2024Input
{
    public RegiaoVento2024 Regiao;
    public CategoriaTerreno2024 CategoriaTerreno;
    public double VRMax;
    public double VRRed;
    public double AlturaCabo;
    public double Vao;
    public double DiametroCaboMm;
    public double Temperatura;
    public double Altitude;
}

/// <summary>
/// Holds rounded factors and pressures; Q0 and Vento values are in kgf/m² after conversion from Pa.
/// </summary>
public sealed class PressaoVento2024Resultado
{
    public double Ktur, Kint, VPMax, VPRed, VP30sMax, VP30sRed;
    public double Mu, Cx, GC, GL;
    public double Q0Max, Q0Red, VentoMax, VentoRed;
}

public static class PressaoVento2024Service
{
    private const double PaParaKgfM2 = 0.101972;
    private static string CaminhoArquivo =>
        Path.Combine(Globais.CaminhoConfigGlobal, "PressaoVento2024.cal");

    public static PressaoVento2024Resultado Calcular(PressaoVento2024Input e)
    {
        // Maps the region to a speed multiplier; any unlisted enum value falls back to 1.00.
        double ktur = e.Regiao switch
        {
            RegiaoVento2024.NorteNordeste      => 1.16,
            RegiaoVento2024.SudesteCentroOeste => 1.12,
            RegiaoVento2024.Sul                => 1.08,
            _                                  => 1.00
        };

        double kint = e.CategoriaTerreno switch
        {
            CategoriaTerreno2024.A => 1.17,
            CategoriaTerreno2024.B => 1.22,
            CategoriaTerreno2024.C => 1.30,
            CategoriaTerreno2024.D => 1.48,
            _                      => 1.00
        };

        // With Sul (1.08) and VRMax 30, vpMax is 32.4; terrain B (1.22) then gives vp30sMax
        // 39.528.
        double vpMax = ktur * e.VRMax,  vpRed = ktur * e.VRRed;
        double vp30sMax = kint * vpMax, vp30sRed = kint * vpRed;
        // Scales 1.225 by the ratio 288.15 over the absolute temperature in kelvin and by an
        // exponential decay with altitude.
        double mu = 1.225 * (288.15 / (e.Temperatura + 273.15)) * Math.Exp(-0.00012 * e.Altitude);
        double cx = e.DiametroCaboMm >= 15 ? 1.0 : 1.2;

        // Heights below 10 are clamped to 10 so the logarithm stays positive. With height 5 and
        // terrain B, gc is 0.3733·ln 10 + 0.9762 ≈ 1.8358.
        double altLim = Math.Max(e.AlturaCabo, 10);
        double gc = e.CategoriaTerreno switch
        {
            CategoriaTerreno2024.A => 0.2914 * Math.Log(altLim) + 1.0468,
            CategoriaTerreno2024.B => 0.3733 * Math.Log(altLim) + 0.9762,
            CategoriaTerreno2024.C => 0.4936 * Math.Log(altLim) + 0.9124,
            CategoriaTerreno2024.D => 0.6153 * Math.Log(altLim) + 0.8144,
            _ => 1.0
        };

        // The cubic runs for spans from 200 up to just under 800. At 200 it gives about 1.0003. At
        // 500 it gives about 0.9165.
        double gl = e.Vao switch
        {
            < 200  => 1.0,
            >= 800 => 0.858,
            _      => 1.693e-10 * Math.Pow(e.Vao, 3) - 1.093e-07 * Math.Pow(e.Vao, 2)
                      - 0.0002686 * e.Vao + 1.057
        };

        double q0MaxPa = 0.5 * mu * vp30sMax * vp30sMax;
        double q0RedPa = 0.5 * mu * vp30sRed * vp30sRed;
        // Converts both dynamic pressures from Pa to kgf/m² before rounding.
        double q0Max = q0MaxPa * PaParaKgfM2, q0Red = q0RedPa * PaParaKgfM2;

        // VentoMax and VentoRed multiply the unrounded q0, cx, gc and gl, so they can differ
        // slightly from the product of the rounded fields.
        return new PressaoVento2024Resultado
        {
            Ktur=ktur, Kint=kint,
            VPMax=Math.Round(vpMax,2), VPRed=Math.Round(vpRed,2),
            VP30sMax=Math.Round(vp30sMax,2), VP30sRed=Math.Round(vp30sRed,2),
            Mu=Math.Round(mu,3), Cx=cx,
            GC=Math.Round(gc,4), GL=Math.Round(gl,4),
            Q0Max=Math.Round(q0Max,2), Q0Red=Math.Round(q0Red,2),
            VentoMax=Math.Round(q0Max*cx*gc*gl,2), VentoRed=Math.Round(q0Red*cx*gc*gl,2)
        };
    }

    /// <summary>
    /// Returns null when the file is absent, so callers can tell it apart from a file that has no
    /// valid values.
    /// </summary>
    public static PressaoVento2024Input? Carregar()
    {
        if (!File.Exists(CaminhoArquivo)) return null;
        var i = new PressaoVento2024Input();
        foreach (var l in File.ReadAllLines(CaminhoArquivo))
        {
            // Splits at the first '|' only; lines without one are skipped, and unknown keys are
            // ignored because no case matches them.
            var x = l.IndexOf('|'); if (x < 0) continue;
            var k = l[..x]; var v = l[(x + 1)..];
            switch (k)
            {
                // Invalid enum text falls back to Sul or B. A key missing from the file leaves
                // that field at its default.
                case "Regiao":           i.Regiao = ParseEnum(v, RegiaoVento2024.Sul); break;
                case "CategoriaTerreno": i.CategoriaTerreno = ParseEnum(v, CategoriaTerreno2024.B); break;
                case "VRMax":           i.VRMax = ParseDouble(v); break;
                case "VRRed":           i.VRRed = ParseDouble(v); break;
                case "AlturaCabo":      i.AlturaCabo = ParseDouble(v); break;
                case "Vao":             i.Vao = ParseDouble(v); break;
                case "DiametroCaboMm":  i.DiametroCaboMm = ParseDouble(v); break;
                case "Temperatura":     i.Temperatura = ParseDouble(v); break;
                case "Altitude":        i.Altitude = ParseDouble(v); break;
            }
        }
        return i;
    }

    public static void Salvar(PressaoVento2024Input e)
    {
        // Creates the folder first so the write does not fail on a first save.
        Directory.CreateDirectory(Globais.CaminhoConfigGlobal);
        var lines = new[] {
            $"Regiao|{e.Regiao}",       $"CategoriaTerreno|{e.CategoriaTerreno}",
            "VRMax|" + FormatDouble(e.VRMax), "VRRed|" + FormatDouble(e.VRRed),
            "AlturaCabo|" + FormatDouble(e.AlturaCabo), "Vao|" + FormatDouble(e.Vao),
            "DiametroCaboMm|" + FormatDouble(e.DiametroCaboMm),
            "Temperatura|" + FormatDouble(e.Temperatura), "Altitude|" + FormatDouble(e.Altitude)
        };
        File.WriteAllLines(CaminhoArquivo, lines);
    }

    /// <summary>
    /// Text that does not parse becomes 0; the invariant culture keeps '.' as the decimal separator
    /// that FormatDouble writes.
    /// </summary>
    private static double ParseDouble(string v) =>
        double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out var r) ? r : 0;
    private static string FormatDouble(double v) => v.ToString(CultureInfo.InvariantCulture);
    private static T ParseEnum<T>(string v, T p) where T : struct =>
        Enum.TryParse<T>(v, out var r) ? r : p;
}
