using System.Globalization;

namespace JalsaFen;

/// <summary>
/// Linear interpolation of structure limits by angle, with inputs that may come as text.
/// </summary>
public static class LimitesEstruturaService
{
    // Formato de entrada do usuário: ponto ou vírgula como separador decimal.
    public static bool TryParseNum(string? texto, out double valor)
        => double.TryParse(texto?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out valor);

    // Interpola o limite a partir de strings (vindas de TextBox), fazendo o parse.
    public static double? InterpolarLimite(double anguloAtual,
                                           string? menorAnguloStr, string? maiorAnguloStr,
                                           string? limiteMenorStr, string? limiteMaiorStr)
    {
        // Any unparsable field returns null rather than a default limit.
        if (!TryParseNum(menorAnguloStr, out double menorAngulo)) return null;
        if (!TryParseNum(maiorAnguloStr, out double maiorAngulo)) return null;
        if (!TryParseNum(limiteMenorStr, out double limiteMenor)) return null;
        if (!TryParseNum(limiteMaiorStr, out double limiteMaior)) return null;
        return InterpolarLimite(anguloAtual, menorAngulo, maiorAngulo, limiteMenor, limiteMaior);
    }

    // Interpola o limite com números puros (a UI já faz o parse dos TextBox antes).
    // Se os ângulos forem iguais, o intervalo é degenerado (divisão por zero): retorna
    // o limite menor diretamente, sem erro.
    public static double InterpolarLimite(double anguloAtual,
                                          double menorAngulo, double maiorAngulo,
                                          double limiteMenor, double limiteMaior)
    {
        if (Math.Abs(maiorAngulo - menorAngulo) < 1e-9) return limiteMenor;
        // Clamping keeps the result between the two limits, and Min/Max allow the angles in either
        // order. Example: angles 0..30, limits 100..70; angle 10 gives fraction 1/3 and 90, and
        // angle 45 clamps to 30 and gives 70.
        double fracao = (Math.Clamp(anguloAtual, Math.Min(menorAngulo, maiorAngulo), Math.Max(menorAngulo, maiorAngulo))
                         - menorAngulo) / (maiorAngulo - menorAngulo);
        return limiteMenor + fracao * (limiteMaior - limiteMenor);
    }

    // Percentual que o valor atual representa em relação ao máximo interpolado (0-100+).
    public static double? PercentualAplicacao(double anguloAtual, double valorAtual,
                                              string? menorAnguloStr, string? maiorAnguloStr,
                                              string? limiteMenorStr, string? limiteMaiorStr)
    {
        var maximo = InterpolarLimite(anguloAtual, menorAnguloStr, maiorAnguloStr, limiteMenorStr, limiteMaiorStr);
        // A null, zero or negative maximum yields null instead of a division by zero.
        if (maximo is null or <= 0) return null;
        return (valorAtual / maximo.Value) * 100.0;
    }

    // Percentual que o ângulo atual representa no intervalo menorAngulo..maiorAngulo (0-100+).
    public static double? PercentualAngulo(double anguloAtual,
                                           string? menorAnguloStr, string? maiorAnguloStr)
    {
        if (!TryParseNum(menorAnguloStr, out double menorAngulo)) return null;
        if (!TryParseNum(maiorAnguloStr, out double maiorAngulo)) return null;
        if (Math.Abs(maiorAngulo - menorAngulo) < 1e-9) return null;
        // No clamp here, so angles outside the interval give values below 0 or above 100.
        return ((anguloAtual - menorAngulo) / (maiorAngulo - menorAngulo)) * 100.0;
    }
}
