namespace JalsaFen;

/// <summary>Linha do gabarito de uma estrutura: altura, largura, pé e extensão.</summary>
public class DadosGabarito
{
    /// <summary>
    /// Plain settable values with no validation; each defaults to zero.
    /// </summary>
    public double Altura { get; set; }
    public double Largura { get; set; }
    public double PE { get; set; }
    public double EXT { get; set; }
}
