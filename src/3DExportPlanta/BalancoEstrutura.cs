/*
 * Immutable positional record grouping a number, a type string and five double values.
 */
namespace JalsaFen
{
    public record BalancoEstrutura(
        int Numero,
        string Tipo,
        double VaoMedio,
        double VaoGravante,
        double ThetaMedio,
        double ThetaMax,
        double ThetaMin
    );
}
