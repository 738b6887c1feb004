namespace JalsaFen;

/// <summary>Arquivo de pontos recusado pelo limite da versão de demonstração.</summary>
public class DemoLimiteException : Exception
{
    public DemoLimiteException(string mensagem) : base(mensagem) { }
}

/// <summary>
/// Limite da versão de demonstração para arquivos de pontos (nuvem XYZ).
/// O limite é fixo: nenhuma configuração o altera.
/// </summary>
public static class DemoLimiteService
{
    public const int MaxPontosArquivo = 5000;

    public static void ValidarArquivoPontos(List<TerrenoPonto> pontos)
    {
        // Exactly 5000 points are accepted; 5001 or more throw DemoLimiteException.
        if (pontos.Count > MaxPontosArquivo)
            throw new DemoLimiteException(
                $"A versão de demonstração aceita arquivos de até {MaxPontosArquivo} pontos. " +
                $"O arquivo selecionado tem {pontos.Count} pontos.");
    }
}
