/*
 * Finds the shortest distance between two 3D line segments. It solves for the closest parameters
 * on each segment and clamps them to the segment ends. It then runs that test on every pair of
 * segments from two polylines and keeps the closest pair of points found.
 */
using System.Windows.Media.Media3D;

namespace JalsaFen;

public static class GeometriaService
{
    /// <summary>
    /// Calcula a distância entre dois segmentos de reta no espaço 3D.
    /// Retorna a menor distância e os pontos mais próximos em cada segmento.
    /// </summary>
    public static double DistanciaSegmentoASegmento(
        Point3D p1, Point3D p2, // Segmento A
        Point3D p3, Point3D p4, // Segmento B
        out Point3D maisProximo1, out Point3D maisProximo2)
    {
        Vector3D u = p2 - p1;
        Vector3D v = p4 - p3;
        Vector3D w = p1 - p3;

        double a = Vector3D.DotProduct(u, u);
        double b = Vector3D.DotProduct(u, v);
        double c = Vector3D.DotProduct(v, v);
        double d = Vector3D.DotProduct(u, w);
        double e = Vector3D.DotProduct(v, w);

        // D is the squared length of the cross product of the two directions. When D is near zero
        // the segments are parallel, so s is fixed at 0 and p1 is projected onto B. Example: A
        // (0,0,0)-(2,0,0) and B (1,1,-1)-(1,1,1) give a=4, b=0, c=4, d=-2, e=2 and D=16. Then
        // sN=tN=8 and sc=tc=0.5, so the points (1,0,0) and (1,1,0) are 1 apart.
        double D = a * c - b * b;
        double sc, sN, sD = D;
        double tc, tN, tD = D;

        if (D < 1e-7)
        {
            sN = 0.0; sD = 1.0; tN = e; tD = c;
        }
        else
        {
            // If s falls before A's start it is set to 0; if it falls past A's end it is set to
            // sD. In either case t is recomputed as the projection of that endpoint of A onto B.
            sN = (b * e - c * d); tN = (a * e - b * d);
            if (sN < 0.0)
            {
                sN = 0.0;
                tN = e; tD = c;
            }
            else if (sN > sD)
            {
                sN = sD; tN = e + b; tD = c;
            }
        }

        // If t falls outside B it is clamped to 0 or tD. s is then recomputed as the projection of
        // that end of B onto A and clamped to the range [0, a].
        if (tN < 0.0)
        {
            tN = 0.0;
            if (-d < 0.0) sN = 0.0;
            else if (-d > a) sN = sD;
            else { sN = -d; sD = a; }
        }
        else if (tN > tD)
        {
            tN = tD;
            if ((-d + b) < 0.0) sN = 0;
            else if ((-d + b) > a) sN = sD;
            else { sN = (-d + b); sD = a; }
        }

        // Numerators below 1e-7 give a parameter of exactly 0, which skips the division.
        sc = (Math.Abs(sN) < 1e-7 ? 0.0 : sN / sD);
        tc = (Math.Abs(tN) < 1e-7 ? 0.0 : tN / tD);

        maisProximo1 = p1 + sc * u;
        maisProximo2 = p3 + tc * v;

        Vector3D dP = maisProximo2 - maisProximo1;
        return dP.Length;
    }

    /// <summary>
    /// Calcula a menor distância entre todos os segmentos de duas polilinhas.
    /// </summary>
    public static double MenorDistanciaEntrePolilinhas(
        Point3DCollection a, Point3DCollection b,
        out Point3D pontoA, out Point3D pontoB)
    {
        // The search starts from the distance between the first points, so each collection needs
        // at least one point. If either polyline has only one point there is no segment pair, and
        // that first-point distance is returned. Because the test is a strict <, the earliest pair
        // is kept on ties.
        pontoA = a[0];
        pontoB = b[0];
        double menor = (pontoB - pontoA).Length;

        for (int i = 0; i < a.Count - 1; i++)
        {
            for (int j = 0; j < b.Count - 1; j++)
            {
                double dist = DistanciaSegmentoASegmento(
                    a[i], a[i + 1], b[j], b[j + 1],
                    out var pA, out var pB);

                if (dist < menor)
                {
                    menor = dist;
                    pontoA = pA;
                    pontoB = pB;
                }
            }
        }

        return menor;
    }
}
