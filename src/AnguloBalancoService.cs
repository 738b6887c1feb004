/*
 * Computes a mean angle in degrees from a ratio of two products, a spread that grows with vp, and
 * bounds two spreads either side of the mean. Calcular calls both helpers and packs all four
 * values into the record.
 */
namespace JalsaFen;

using static System.Math;

public static class AnguloBalancoService
{
    public static double ThetaMedio(double k, double q0, double diametroCabo,
                                    double vaoMedio, double pesoCabo, double vaoGravante)
    {
        // A non-positive weight or span yields 0 instead of dividing by zero or by a negative.
        if (pesoCabo <= 0 || vaoGravante <= 0)
            return 0;

        var tracao = k * q0 * diametroCabo * vaoMedio;
        var peso = pesoCabo * vaoGravante;

        // Converts radians to degrees; equal tracao and peso give atan(1) = 45.
        return Atan(tracao / peso) * 180 / Math.PI;
    }

    public static double DesvioPadrao(double vp)
        => 2.25 * (1 - Exp(-(vp * vp) / 230.0));

    public static ResultadoBalanco Calcular(double k, double q0, double vp,
                                            double diametroCabo, double vaoMedio,
                                            double pesoCabo, double vaoGravante)
    {
        var thetaMedio = ThetaMedio(k, q0, diametroCabo, vaoMedio, pesoCabo, vaoGravante);
        var desvio = DesvioPadrao(vp);
        // Max and min sit two deviations above and below the mean, so min can be negative.
        return new ResultadoBalanco(thetaMedio, desvio, thetaMedio + 2 * desvio, thetaMedio - 2 * desvio);
    }

    public record ResultadoBalanco(
        double ThetaMedio,
        double DesvioPadrao,
        double ThetaMax,
        double ThetaMin
    );
}
