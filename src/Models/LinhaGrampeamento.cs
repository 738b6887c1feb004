namespace JalsaFen;

/// <summary>
/// Representa uma linha do grampeamento com todos os dados por vão.
/// </summary>
public record LinhaGrampeamento(
    int       Torre1,
    int       Torre2,
    string    NomeTramo,
    double    Vao,
    double    Desnivel,
    double    VaoBasico,
    string    CaboUsado,
    bool      EhSuspensao,
    string    NomeCriterio,
    CriterioModel Criterio,
    CaboModel     Cabo,
    double[]      Temperaturas,
    double[]      FlechaVD,
    double[]      VarVD,
    double[]      FlechaVH,
    double[]      VarVH,
    double[]      CorrecaoGramp,
    double[]      VarGramp);
