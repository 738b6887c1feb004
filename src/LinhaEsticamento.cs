namespace JalsaFen;

/// <summary>Um vão da tabela de esticamento, com flechas e trações por temperatura.</summary>
public record LinhaEsticamento(
    int Torre1, int Torre2, string NomeTramo,
    double Vao, double Desnivel, double VaoBasico,
    double[] TracaoVao, double[] TracaoTang, double[] FlechaVao, double VariacaoGrau,
    string NomeCriterio, CriterioModel Criterio, CaboModel Cabo, int NumEsferasTramo);
