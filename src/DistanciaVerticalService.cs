/*
 * Computes the vertical safety distances of a conductor over obstacles and writes the matching
 * calculation report as Portuguese text. A line starts from a catalog entry through CriarLinha,
 * which fills it with zero-voltage parcels. RecomputarParcelas then overwrites PeTip, PeLim and
 * the four DV values in place from the real voltage, overvoltage and FCA. The report methods only
 * read those stored results, so they must run after the recompute. The no-shield-wire case builds
 * a separate line whose electrical parcels add the own line's stored values to those of the
 * crossed line.
 */
namespace JalsaFen;

/// <summary>
/// Cálculo e memorial das Distâncias Verticais de Segurança (DV) para travessias de cabo sobre
/// obstáculos, conforme item 7.2 da NBR-5422.
/// </summary>
public static class DistanciaVerticalService
{
    // Parcelas de segurança típica e limite [m].
    private const double PsTip = 0.9;
    /// <summary>
    /// PsTip enters DVtip,n twice: directly, and through DVlim,n + PsTip. PsLim enters DVlim,n and
    /// DVtip,s. Both report texts print 0,90 and 0,60 as literals, so a change here must be
    /// repeated there.
    /// </summary>
    private const double PsLim = 0.6;

    /// <summary>
    /// Pe = 2.174 * (e^(A/B) - 1), onde A = KCS*sqrt2*tensão*sobretensão/sqrt3 e
    /// B = 1080*FCA*0.922*Kg.
    /// </summary>
    private static double CalcularPe(double kcs, double tensaoKv, double sobretensaoPu, double fca, double kg)
    {
        // Pe grows exponentially with a/b. Higher KCS, voltage or overvoltage raise it, and higher
        // FCA or Kg lower it. Example with KCS 1.35, 230 kV, 2.0 p.u., FCA 1 and Kg 1.18: a ≈
        // 507.0, b ≈ 1175.0 and a/b ≈ 0.4315, so Pe ≈ 2.174 × 0.5396 ≈ 1.17 m. A zero voltage or
        // overvoltage makes a zero and Pe exactly 0. A zero FCA or Kg makes b zero and the
        // quotient infinite or NaN.
        var a = kcs * Math.Sqrt(2) * tensaoKv * sobretensaoPu / Math.Sqrt(3);
        var b = 1080.0 * fca * 0.922 * kg;
        return 2.174 * (Math.Exp(a / b) - 1);
    }

    /// <summary>
    /// Cria a linha própria a partir do catálogo, com parcelas calculadas usando valores neutros
    /// (Tensão = 0 kV, Sobretensão = 0 p.u., FCA = 1, Kg = do catálogo).
    /// </summary>
    public static DistanciaVerticalLinha CriarLinha(DistanciaVerticalObstaculo obstaculo)
    {
        // Only the name, Kg, height text and tabulated PbV are copied from the catalog entry. The
        // line is a new object, so later recomputes write to it and not to Catalogo.
        var linha = new DistanciaVerticalLinha
        {
            Nome = obstaculo.Nome,
            Kg = obstaculo.Kg,
            AlturaTexto = obstaculo.AlturaTexto,
            PbV = obstaculo.PbVTabela,
        };
        // Zero voltage makes both Pe values 0, so the DVs become fixed offsets from PbV. For the
        // roads entry (PbV 5.9): DVlim,n = 6.50, DVtip,n = max(6.8, 7.4) = 7.40, DVtip,s = 6.50
        // and DVlim,s = 5.90.
        RecomputarParcelas(linha, 0, 0, 1);
        return linha;
    }

    /// <summary>
    /// Recalcula PeTip/PeLim/DV* a partir dos dados informados.
    /// </summary>
    public static void RecomputarParcelas(DistanciaVerticalLinha linha, double tensaoKv, double sobretensaoPu, double fca)
    {
        // KCS 1.35 gives the typical parcel and 1.25 the limit one. With positive a and b, the
        // typical value is the larger, since Pe rises with KCS.
        var peTip = CalcularPe(1.35, tensaoKv, sobretensaoPu, fca, linha.Kg);
        var peLim = CalcularPe(1.25, tensaoKv, sobretensaoPu, fca, linha.Kg);

        // All sums use the unrounded Pe values; only the stored results are rounded to
        // centimetres. DVtip,s pairs peTip with the limit safety parcel, and DVlim,s has no safety
        // parcel.
        var dvLimN = linha.PbV + PsLim + peLim;
        var dvInterN1 = linha.PbV + PsTip + peTip;
        // This equals PbV + 1.5 + peLim, so the first candidate wins only when peTip exceeds peLim
        // by more than 0.6 m.
        var dvInterN2 = dvLimN + PsTip;
        var dvS = linha.PbV + PsLim + peTip;
        var dvLimS = linha.PbV + peLim;

        linha.PeTip = Math.Round(peTip, 2);
        linha.PeLim = Math.Round(peLim, 2);
        // Only the larger nominal candidate is stored; the report rebuilds both to print them.
        linha.DVtipN = Math.Round(Math.Max(dvInterN1, dvInterN2), 2);
        linha.DVlimN = Math.Round(dvLimN, 2);
        linha.DVtipS = Math.Round(dvS, 2);
        linha.DVlimS = Math.Round(dvLimS, 2);
    }

    /// <summary>
    /// Builds the memorial from values already stored in linha. tensaoKv, sobretensaoPu and fca are
    /// only printed, so they must match the last RecomputarParcelas call, or the header disagrees
    /// with the figures.
    /// </summary>
    public static string GerarTextoDescritivo(DistanciaVerticalLinha linha, double tensaoKv, double sobretensaoPu, double fca)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        // Formats to two decimals in invariant culture, then swaps the point for a comma, so 5.9
        // prints as 5,90 on any machine culture.
        string F(double v) => v.ToString("F2", inv).Replace('.', ',');

        // Both nominal candidates are rebuilt from the stored, already rounded PeTip and DVlimN,
        // so each printed sum matches its printed terms.
        var dvTipSoma = Math.Round(linha.PbV + PsTip + linha.PeTip, 2);
        var dvTipResultado = Math.Round(linha.DVlimN + PsTip, 2);

        var s =
$"Tensão: {F(tensaoKv)} kV Nominal\n" +
$"Sobretensão de Manobra: {F(sobretensaoPu)} p.u.\n" +
$"FCA Manobra: {F(fca)}\n" +
"\nMEMORIAL DE CÁLCULO\n\n" +
"No item 7.2 da NBR-5422 (2024) é apresentada a fórmula que é utilizada para o cálculo das distâncias verticais de segurança dos cabos condutores a diversos tipos de obstáculos. " +
"É discriminado o cálculo para distância de segurança em condição de corrente nominal (regime permanente) e em regime de sobrecorrente (emergência). " +
"Abaixo são reproduzidos os dois casos:\n\n" +
"Conforme item 7.2.2.1 da NBR-5422 (2024), a distância vertical de segurança na temperatura típica nominal de projeto deve ser o maior dos dois valores:\n\n" +
"DVtip,n = PbV + PStip + Petip,n\n" +
"DVtip,n = DVlim,n + 0,90\n\n" +
"Onde:\n" +
"DVtip,n é a distância vertical de segurança típica nominal [m];\n" +
"DVlim,n é a distância vertical de segurança limite nominal [m];\n" +
"DVlim,n = PbV + PSlim + Pelim\n\n" +
"Onde:\n" +
"PbV é a parcela básica (altura do obstáculo) + 0,6m\n" +
"PS é a parcela de segurança, típica (PStip = 0,9m) e limite (PSlim = 0,6m).\n\n" +
"Conforme itens 7.2.3.1 e 7.2.3.2 da NBR-5422 (2024), as distâncias verticais de segurança em regime de sobrecorrente devem ser calculadas por:\n" +
"DVtip,s = PbV + PSlim + Petip,s\n" +
"DVlim,s = PbV + Pelim\n\n" +
"Onde:\n" +
"DVtip,s é a distância vertical de segurança típica em sobrecorrente [m];\n" +
"DVlim,s é a distância vertical de segurança limite em sobrecorrente [m].\n\n" +
"Parcela elétrica:\n" +
"Conforme apresentado no item 7.2.5, a parcela elétrica é igual ao espaçamento necessário para suportar uma sobretensão de frente lenta. Essa parcela é calculada da seguinte forma:\n\n" +
"Pe = dft,fl, para condição típica utiliza-se KCS = 1,35 e para condição de limite utiliza-se KCS = 1,25.\n\n" +
$"A Tabela 5 do item 7.2.4.1 da NBR-5422 (2024) apresenta os valores dos parâmetros para a travessia sobre {linha.Nome.ToLowerInvariant()}, conforme apresentado a seguir:\n" +
$"kg = {F(linha.Kg)}; PbV = {F(linha.PbV)}m;\n\n" +
$"{$"Substituindo os valores obtidos para {linha.Nome.ToLowerInvariant()} (kg = {F(linha.Kg)}; PbV = {F(linha.PbV)}m; Petip = {F(linha.PeTip)}m; Pelim = {F(linha.PeLim)}m):\n\n"}" +
$"Regime de corrente nominal:\n" +
$"DVlim,n = PbV + PSlim + Pelim = {F(linha.PbV)} + 0,60 + {F(linha.PeLim)} = {F(linha.DVlimN)}m\n\n" +
$"DVtip,n = PbV + PStip + Petip,n = {F(linha.PbV)} + 0,90 + {F(linha.PeTip)} = {F(dvTipSoma)}m\n" +
$"DVtip,n = DVlim,n + 0,90 = {F(linha.DVlimN)} + 0,90 = {F(dvTipResultado)}m\n" +
$"DVtip,n = maior valor entre os dois = {F(linha.DVtipN)}m\n\n" +
$"Regime de sobrecorrente:\n" +
$"DVtip,s = PbV + PSlim + Petip,s = {F(linha.PbV)} + 0,60 + {F(linha.PeTip)} = {F(linha.DVtipS)}m\n" +
$"DVlim,s = PbV + Pelim = {F(linha.PbV)} + {F(linha.PeLim)} = {F(linha.DVlimS)}m\n\n" +
$"Distância mínima de Segurança:\n" +
$"•\tRegime de corrente nominal: Dvtip,n {F(linha.DVtipN)}m / Dvlim,n {F(linha.DVlimN)}m\n" +
$"•\tRegime de sobrecorrente: Dvtip,s {F(linha.DVtipS)}m / Dvlim,s {F(linha.DVlimS)}m\n" +
"\n" +
$"Ressalta-se que, para tal estudo, adotou-se valores típicos de FCA e sobretensão de manobra, sendo utilizado {F(fca)} e {F(sobretensaoPu)} p.u., respectivamente.\n";

        return s;
    }

    // ------------------------------------------------------------------
    // Travessia sem cabo para-raios — item 7.2.5.2 da NBR-5422 (2024).
    // ------------------------------------------------------------------

    public const string NomeSemPararaios = "LT sem para-raios (fase-fase — item 7.2.5.2)";

    /// <summary>
    /// Monta a linha "sem para-raios" segundo item 7.2.5.2: parcelas elétricas são
    /// a soma das parcelas da linha própria e da linha atravessada. PbV/Kg ficam idênticos à própria.
    /// </summary>
    public static DistanciaVerticalLinha CalcularLinhaSemPararaios(
        DistanciaVerticalLinha linhaPropria,
        double tensaoAtravessadaKv,
        double sobretensaoAtravessadaPu,
        double fca)
    {
        // The crossed line's parcels reuse the own line's Kg and the shared FCA; only voltage and
        // overvoltage belong to the crossed line.
        var peTipAtr = CalcularPe(1.35, tensaoAtravessadaKv, sobretensaoAtravessadaPu, fca, linhaPropria.Kg);
        var peLimAtr = CalcularPe(1.25, tensaoAtravessadaKv, sobretensaoAtravessadaPu, fca, linhaPropria.Kg);

        // These add a rounded stored own parcel to an unrounded crossed one. linhaPropria must be
        // recomputed first, or the zero parcels left by CriarLinha are summed instead.
        var peTipTotal = linhaPropria.PeTip + peTipAtr;
        var peLimTotal = linhaPropria.PeLim + peLimAtr;

        // These are the RecomputarParcelas formulas applied to the combined parcels. The result is
        // a new line, and linhaPropria is not modified.
        var dvLimN = linhaPropria.PbV + PsLim + peLimTotal;
        var dvInterN1 = linhaPropria.PbV + PsTip + peTipTotal;
        var dvInterN2 = dvLimN + PsTip;
        var dvS = linhaPropria.PbV + PsLim + peTipTotal;
        var dvLimS = linhaPropria.PbV + peLimTotal;

        return new DistanciaVerticalLinha
        {
            Nome = NomeSemPararaios,
            Kg = linhaPropria.Kg,
            AlturaTexto = linhaPropria.AlturaTexto,
            PbV = linhaPropria.PbV,
            PeTip = Math.Round(peTipTotal, 2),
            PeLim = Math.Round(peLimTotal, 2),
            DVtipN = Math.Round(Math.Max(dvInterN1, dvInterN2), 2),
            DVlimN = Math.Round(dvLimN, 2),
            DVtipS = Math.Round(dvS, 2),
            DVlimS = Math.Round(dvLimS, 2),
        };
    }

    /// <summary>
    /// Gera o memorial de cálculo da travessia sob linha sem cabo para-raios.
    /// </summary>
    public static string GerarTextoDescritivoSemPararaios(
        DistanciaVerticalLinha linhaPropria,
        DistanciaVerticalLinha linhaTotal,
        double tensaoKv,
        double sobretensaoPu,
        double fca,
        double tensaoAtravessadaKv,
        double sobretensaoAtravessadaPu)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        string F(double v) => v.ToString("F2", inv).Replace('.', ',');

        // The crossed parcels are recovered as total minus own rather than recomputed: a total
        // PeTip of 2.35 with an own value of 1.17 prints as 1,18. linhaTotal must therefore come
        // from CalcularLinhaSemPararaios for this same linhaPropria.
        var peTipAtr = Math.Round(linhaTotal.PeTip - linhaPropria.PeTip, 2);
        var peLimAtr = Math.Round(linhaTotal.PeLim - linhaPropria.PeLim, 2);

        // As in the single-line memorial, both candidates come from rounded stored values, and the
        // printed maximum is the stored DVtipN.
        var dvTipSoma = Math.Round(linhaTotal.PbV + PsTip + linhaTotal.PeTip, 2);
        var dvTipResultado = Math.Round(linhaTotal.DVlimN + PsTip, 2);

        var s =
$"Tensão da linha própria: {F(tensaoKv)} kV Nominal — Sobretensão de Manobra: {F(sobretensaoPu)} p.u.\n" +
$"Tensão da linha atravessada (sem para-raios): {F(tensaoAtravessadaKv)} kV — Sobretensão de Manobra: {F(sobretensaoAtravessadaPu)} p.u.\n" +
$"FCA Manobra (comum às duas linhas): {F(fca)}\n" +
"\nMEMORIAL DE CÁLCULO — TRAVESSIA SOB LINHA DE TRANSMISSÃO SEM CABO PARA-RAIOS\n\n" +
"Conforme item 7.2.5.2 da NBR-5422 (2024), quando a linha de transmissão atravessada por baixo não possui cabo para-raios, a parcela elétrica para o cálculo da distância vertical de segurança deve ser igual à soma das parcelas elétricas de ambas as linhas, cada uma calculada conforme 7.2.5.1:\n\n" +
$"Linha própria (kg = {F(linhaPropria.Kg)}; PbV = {F(linhaPropria.PbV)}m):\n" +
$"Petip,n (própria) = {F(linhaPropria.PeTip)}m\n" +
$"Pelim (própria) = {F(linhaPropria.PeLim)}m\n\n" +
$"Linha atravessada, sem para-raios (kg = {F(linhaPropria.Kg)}, mesma Tabela 5):\n" +
$"Petip,n (atravessada) = {F(peTipAtr)}m\n" +
$"Pelim (atravessada) = {F(peLimAtr)}m\n\n" +
$"Parcela elétrica combinada:\n" +
$"Petip,n = {F(linhaPropria.PeTip)} + {F(peTipAtr)} = {F(linhaTotal.PeTip)}m\n" +
$"Pelim = {F(linhaPropria.PeLim)} + {F(peLimAtr)} = {F(linhaTotal.PeLim)}m\n\n" +
$"Substituindo nas fórmulas de 7.2.2 e 7.2.3 (PbV = {F(linhaTotal.PbV)}m):\n\n" +
$"Regime de corrente nominal:\n" +
$"DVlim,n = PbV + PSlim + Pelim = {F(linhaTotal.PbV)} + 0,60 + {F(linhaTotal.PeLim)} = {F(linhaTotal.DVlimN)}m\n" +
$"DVtip,n = PbV + PStip + Petip,n = {F(linhaTotal.PbV)} + 0,90 + {F(linhaTotal.PeTip)} = {F(dvTipSoma)}m\n" +
$"DVtip,n = DVlim,n + 0,90 = {F(linhaTotal.DVlimN)} + 0,90 = {F(dvTipResultado)}m\n" +
$"DVtip,n = maior valor entre os dois = {F(linhaTotal.DVtipN)}m\n\n" +
$"Regime de sobrecorrente:\n" +
$"DVtip,s = PbV + PSlim + Petip,s = {F(linhaTotal.PbV)} + 0,60 + {F(linhaTotal.PeTip)} = {F(linhaTotal.DVtipS)}m\n" +
$"DVlim,s = PbV + Pelim = {F(linhaTotal.PbV)} + {F(linhaTotal.PeLim)} = {F(linhaTotal.DVlimS)}m\n\n" +
$"Distância mínima de Segurança (travessia sem para-raios):\n" +
$"•\tRegime de corrente nominal: Dvtip,n {F(linhaTotal.DVtipN)}m / Dvlim,n {F(linhaTotal.DVlimN)}m\n" +
$"•\tRegime de sobrecorrente: Dvtip,s {F(linhaTotal.DVtipS)}m / Dvlim,s {F(linhaTotal.DVlimS)}m\n\n" +
$"Ressalta-se que, para tal estudo, adotou-se FCA = {F(fca)} (comum às duas linhas), sobretensão de manobra de {F(sobretensaoPu)} p.u. para a linha própria e {F(sobretensaoAtravessadaPu)} p.u. para a linha atravessada.\n";

        return s;
    }

    // Catálogo de obstáculos da Tabela 5 da NBR-5422 (item 7.2.4.1). AlturaTabela nula
    // indica altura não tabelada.
    public static readonly IReadOnlyList<DistanciaVerticalObstaculo> Catalogo = new List<DistanciaVerticalObstaculo>
    {
        new() { Nome = "Locais acessíveis apenas a pedestres", Kg = 1.47, AlturaTabela = 3.9, PbVTabela = 4.2 },
        new() { Nome = "Locais onde circulam máquinas agrícolas", Kg = 1.18, AlturaTabela = 4.0, PbVTabela = 4.4 },
        new() { Nome = "Rodovias, ruas e avenidas", Kg = 1.18, AlturaTabela = 5.4, PbVTabela = 5.9 },
        new() { Nome = "Ferrovias não eletrificadas", Kg = 1.18, AlturaTabela = 6.4, PbVTabela = 6.9 },
        new() { Nome = "Ferrovias eletrificadas ou com previsão de eletrificação", Kg = 1.40, AlturaTabela = 9.7, PbVTabela = 10.2 },
        new() { Nome = "Suporte de linha pertencente à ferrovia", Kg = 1.18, AlturaTabela = null, PbVTabela = 1.9 },
        new() { Nome = "Águas navegáveis", Kg = 1.47, AlturaTabela = null, PbVTabela = 4.2 },
        new() { Nome = "Águas não navegáveis", Kg = 1.47, AlturaTabela = 3.6, PbVTabela = 4.2 },
        new() { Nome = "Linhas de energia elétrica com cabo para-raios", Kg = 1.45, AlturaTabela = null, PbVTabela = 0.8 },
        new() { Nome = "Linhas de telecomunicações", Kg = 1.45, AlturaTabela = null, PbVTabela = 0.8 },
        new() { Nome = "Vegetação de preservação permanente", Kg = 1.18, AlturaTabela = null, PbVTabela = 2.1 },
        new() { Nome = "Cultura agrícola permanente", Kg = 1.18, AlturaTabela = null, PbVTabela = 2.1 },
        new() { Nome = "Instalações transportadoras (por exemplo, teleféricos)", Kg = 1.18, AlturaTabela = null, PbVTabela = 1.0 },
    };
}
