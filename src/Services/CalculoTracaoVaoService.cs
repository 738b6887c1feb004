/*
 * Finds the catenary parameter c for a cable hanging between two structures on a profile, so that
 * the curve through both structures also passes through a third picked point on the cable.
 * Calcular orders the structures, checks the geometry, then searches for the c where Residuo is
 * near zero, and derives tension and length from it.
 */
using System;

namespace JalsaFen;

public static class CalculoTracaoVaoService
{
    /// <summary>
    /// Tracao is Peso times the solved c, and ComprimentoCabo comes from the same c.
    /// </summary>
    public record Resultado(
        string NomeCabo,
        double Vao,
        double Tracao,
        double Peso,
        double ComprimentoCabo);

    public class PontosInvalidosException : Exception
    {
        public PontosInvalidosException(string mensagem) : base(mensagem) { }
    }

    public static Resultado Calcular(
        PontoPickadoPerfil pontoClicado1,
        PontoPickadoPerfil pontoClicado2,
        PontoPickadoPerfil pontoCabo,
        CaboModel cabo)
    {
        // Sorting by progressiva makes vao non-negative whatever order the structures were clicked
        // in.
        var (estEsq, estDir) = pontoClicado1.Progressiva <= pontoClicado2.Progressiva
            ? (pontoClicado1, pontoClicado2)
            : (pontoClicado2, pontoClicado1);

        double vao = estDir.Progressiva - estEsq.Progressiva;

        if (vao <= 0)
            throw new PontosInvalidosException(
                "As duas estruturas clicadas estão na mesma progressiva.");

        // The strict bounds keep x31 above zero, so sinh(x31/2c) in Residuo is never zero.
        if (pontoCabo.Progressiva <= estEsq.Progressiva ||
            pontoCabo.Progressiva >= estDir.Progressiva)
            throw new PontosInvalidosException(
                "O ponto do cabo precisa ficar entre as duas estruturas do vão.");

        double w = cabo.Peso;
        double desnivel = estDir.Cota - estEsq.Cota;
        double x31 = pontoCabo.Progressiva - estEsq.Progressiva;
        double y31 = pontoCabo.Cota - estEsq.Cota;

        // Twice the signed area of the triangle left structure, cable point, right structure. With
        // structures at (0,0) and (2,0) and the cable at (1,-1), the result is 2. It is positive
        // only when the cable point lies below the chord.
        double denPerp = estEsq.Progressiva * pontoCabo.Cota
                       + pontoCabo.Progressiva * estDir.Cota
                       + estDir.Progressiva * estEsq.Cota
                       - (estEsq.Progressiva * estDir.Cota
                          + pontoCabo.Progressiva * estEsq.Cota
                          + estDir.Progressiva * pontoCabo.Cota);

        if (denPerp <= 0)
            throw new PontosInvalidosException(
                "Ponto do cabo inválido — clique um pouco mais afastado da reta entre as estruturas.");

        const int MaxIteracoes = 100000;
        const double Tol = 0.01;

        // With w = 1, the first step is (25000 − 50000)/2 = −12500. Each later step is half the
        // previous one.
        double c = 25000.0 / w;    // palpite inicial
        double c1 = 50000.0 / w;   // palpite anterior
        double fc1 = Residuo(c1, vao, x31, desnivel, y31, estEsq.Progressiva, estDir.Progressiva);

        int i = 0;
        while (i < MaxIteracoes)
        {
            double fc = Residuo(c, vao, x31, desnivel, y31, estEsq.Progressiva, estDir.Progressiva);
            double dc = (c - c1) / 2.0;

            if (Math.Abs(fc) <= Tol)
                break;

            // A sign change means the root was passed, so the next half-step goes back toward it.
            if (fc > 0 && fc1 < 0 ||
                fc < 0 && fc1 > 0)
                dc = -dc;

            c1 = c;
            fc1 = fc;
            c += dc;
            // Prevents division by zero inside Residuo.
            if (c == 0)
            {
                dc /= 2.0;
                c -= dc;
            }
            i++;
        }

        if (i >= MaxIteracoes)
            throw new PontosInvalidosException(
                "Não foi possível resolver a catenária com esses pontos — tente clicar novamente.");

        double tracao = w * c;
        // Length of a level span, 2c·sinh(vao/2c), scaled by cosh(desnivel/vao).
        double comprimento = 2.0 * c * Math.Sinh(vao / (2.0 * c)) * Math.Cosh(desnivel / vao);

        return new Resultado(cabo.Nome, vao, tracao, w, comprimento);
    }

    /// <summary>
    /// Resíduo da equação da catenária:
    ///   fc = (2·prog1 + x31) / 2 − c · asinh(y31 / (2·c·sinh(x31 / 2c)))
    ///        − [(prog1 + prog2) / 2 − c · asinh(desnivel / (2·c·sinh(vao / 2c)))]
    /// </summary>
    private static double Residuo(double c, double vao, double x31, double desnivel, double y31,
                                   double prog1, double prog2)
    {
        double argVao = vao / (2.0 * c);
        double argXc = x31 / (2.0 * c);

        // Vertex abscissa found from the chord between the two structures.
        double progVertice = (prog1 + prog2) / 2.0
                            - c * Math.Asinh(desnivel / (2.0 * c * Math.Sinh(argVao)));

        // Vertex abscissa from the chord to the cable point, minus the vertex above. The result is
        // zero when one catenary fits all three points.
        return (prog1 + (prog1 + x31)) / 2.0
                - c * Math.Asinh(y31 / (2.0 * c * Math.Sinh(argXc)))
                - progVertice;
    }
}
