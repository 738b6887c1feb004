/*
 * Finds which sag-tension condition governs a cable and its tension at the plotting temperature.
 * Calcular unpacks the models into Regente, which moves tensions between weights and temperatures
 * through Mudest, reached via MudestI (initial modulus and dilation) or MudestF (final values).
 * Resultado carries the governing case, reference tension and base loads; Flecha supplies the
 * catenary sag.
 */
using System;

namespace JalsaFen;

public static class CalculoTracao
{
    /// <summary>
    /// HFinal receives the plotting-temperature tension minus w times the sag, not the plain
    /// horizontal tension.
    /// </summary>
    public record Resultado(int Cri, double Href, double HFinal, double CargaBaseInicial, double CargaBaseFinal)
    {
        public string CondicaoGoverna => Cri switch
        {
            1 => "EDS governa",
            2 => "Carga Lim. Inicial governa",
            3 => "Carga Máx. Adm. governa",
            _ => "—"
        };
    }

    public static Resultado Calcular(CriterioModel crit, CaboModel cabo)
    {
        double V   = crit.VaoBasico;
        double t01 = crit.TempInicial, t02 = crit.TempMaxima;
        double v03 = crit.CargaLimInicial, v04 = crit.CargaMaxAdm, v05 = crit.TracaoEDS;
        double VM  = crit.VentoMax, eds = crit.TempEDS, tp = crit.TempPlotacao;
        double S   = cabo.Area, d = cabo.Diametro;
        double Ei  = cabo.ModElastInicial, Ef = cabo.ModElastFinal;
        double Ci  = cabo.CoefDilInicial,  Cf = cabo.CoefDilFinal;
        double crp = cabo.Creep, w = cabo.Peso, rup = cabo.Ruptura;

        return Regente(V, t01, t02, v03, v04, v05, VM, eds, tp, S, d, Ei, Ef, Ci, Cf, crp, w, rup);
    }

    private static Resultado Regente(
        double V, double t01, double t02, double v03, double v04, double v05,
        double VM, double eds, double tp,
        double S, double d,
        double Ei, double Ef, double Ci, double Cf,
        double crp, double w, double rup)
    {
        // Moves the EDS tension v05 from eds to eds - crp, treating creep as a temperature shift.
        double CargaBaseInicial = MudestF(w, w, eds, eds - crp, v05, Ef, S, V, Cf, rup);

        // whtmax = Sqr(w² + VM²·d²)
        double whtmax = Math.Sqrt(w * w + VM * d * (VM * d));
        double Href, CargaBaseFinal;
        int Cri;

        // Tension at t02 under wind; exceeding v04 means EDS cannot govern.
        double H1 = MudestI(w, whtmax, eds, t02, CargaBaseInicial, Ei, S, V, Ci, rup);
        if (H1 > v04)
        {
            // Carries v04 back to t01 without wind; above v03, the initial limit is tighter.
            if (MudestI(whtmax, w, t02, t01, v04, Ei, S, V, Ci, rup) > v03)
            {
                Cri = 2;
                Href = v03;
                // The governing limit is brought to eds and shifted by creep, replacing the
                // EDS-based CargaBaseInicial.
                double H1b = MudestI(w, w, t01, eds, v03, Ei, S, V, Ci, rup);
                CargaBaseFinal = MudestF(w, w, eds - crp, eds, H1b, Ef, S, V, Cf, rup);
                CargaBaseInicial = H1b;
            }
            else
            {
                Cri = 3;
                Href = v04;
                double H1b = MudestI(whtmax, w, t02, eds, v04, Ei, S, V, Ci, rup);
                CargaBaseFinal = MudestF(w, w, eds - crp, eds, H1b, Ef, S, V, Cf, rup);
                CargaBaseInicial = H1b;
            }
        }
        else if (MudestI(w, w, eds, t01, CargaBaseInicial, Ei, S, V, Ci, rup) > v03)
        {
            // The windy t02 check passed, but the still-air tension at t01 still exceeds v03.
            Cri = 2;
            Href = v03;
            double H1b = MudestI(w, w, t01, eds, v03, Ei, S, V, Ci, rup);
            CargaBaseFinal = MudestF(w, w, eds - crp, eds, H1b, Ef, S, V, Cf, rup);
            CargaBaseInicial = H1b;
        }
        else
        {
            // No limit is exceeded, so v05 itself is the final base load.
            Cri = 1;
            Href = v05;
            CargaBaseFinal = v05;
        }

        double HFinal = MudestF(w, w, eds, tp, CargaBaseFinal, Ef, S, V, Cf, rup);
        double flecha = Flecha(HFinal, w, V);
        double yMenorValor = HFinal - w * flecha;

        return new Resultado(Cri, Href, yMenorValor, CargaBaseInicial, CargaBaseFinal);
    }

    /// <summary>
    /// Tração com vento máximo na temperatura inicial, a partir da carga base inicial.
    /// </summary>
    public static double TracaoTangencialComVentoInicial(CriterioModel crit, CaboModel cabo)
    {
        // Runs the full calculation only for CargaBaseInicial, then carries it from eds to t01
        // under maximum wind.
        var res = Calcular(crit, cabo);
        double w = cabo.Peso;
        double whtmax = Math.Sqrt(w * w + crit.VentoMax * cabo.Diametro * (crit.VentoMax * cabo.Diametro));
        return MudestI(w, whtmax, crit.TempEDS, crit.TempInicial,
            res.CargaBaseInicial, cabo.ModElastInicial, cabo.Area,
            crit.VaoBasico, cabo.CoefDilInicial, cabo.Ruptura);
    }

    /// <summary>
    /// Catenary midspan sag (H/w)(cosh(V·w/2H) − 1); H=1000, w=1, V=200 gives about 5.0.
    /// </summary>
    public static double Flecha(double H, double w, double V)
    {
        double x0_5 = V / (2.0 * H / w);
        double cosh = (Math.Exp(x0_5) + Math.Exp(-x0_5)) / 2.0;
        return (H / w) * (cosh - 1.0);
    }

    /// <summary>
    /// The rupture fraction is only the starting guess for the root search.
    /// </summary>
    public static double MudestI(double w1, double w2, double t1, double t2, double H1,
        double E, double S, double V, double C, double rup) => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.3);

    public static double MudestF(double w1, double w2, double t1, double t2, double H1,
        double E, double S, double V, double C, double rup) => Mudest(w1, w2, t1, t2, H1, E, S, V, C, rup * 0.2);

    /// <summary>
    /// Solves H2³ + x·H2² − y = 0, the change-of-state cubic for the end tension.
    /// </summary>
    private static double Mudest(double w1, double w2, double t1, double t2, double H1,
        double E, double S, double V, double C, double H2)
    {
        double x = E * S * w1 * w1 * V * V / (24.0 * H1 * H1) + E * S * C * (t2 - t1) - H1;
        double y = E * S * w2 * w2 * V * V / 24.0;

        bool Menor = false, Maior = false;
        double F = 0;

        // Coarse steps of 0.5 move toward the root until F changes sign.
        for (int iter = 0; iter < 50000; iter++)
        {
            F = H2 * H2 * H2 + H2 * H2 * x - y;

            if (Math.Abs(F) <= 0.000001)
                return H2;
            if (F > 0)
            {
                Menor = true;
                H2 -= 0.5;
            }
            else
            {
                Maior = true;
                H2 += 0.5;
            }

            if (Menor && Maior)
            {
                // Flags reset so a fine walk in 0.001 steps stops at the next crossing, about
                // 0.001 from the root.
                Menor = Maior = false;
                // refinamento fino da busca
                for (int j = 0; j < 50000; j++)
                {
                    F = H2 * H2 * H2 + H2 * H2 * x - y;
                    if (Math.Abs(F) <= 0.000001)
                        return H2;
                    if (F > 0)
                    {
                        Menor = true;
                        H2 -= 0.001;
                    }
                    else
                    {
                        Maior = true;
                        H2 += 0.001;
                    }
                    if (Menor && Maior)
                        return H2;
                }
                return H2;
            }
        }

        // With no sign change in 50000 steps, the last unconverged guess is returned.
        return H2;
    }
}
