using System;

namespace JalsaFen;

// ═════════════════════════════════════════════════════════════════════════════
// Cálculos do poste, apenas expressões matemáticas, emitindo:
//   (a) dimensões das faces A e B do poste (topo/base)
//   (b) esforço de vento por terço (ATP em kgf) e CTR
// ═════════════════════════════════════════════════════════════════════════════
public static class PosteCalculoService
{
    public const double NewtonParaKgf = 0.101972;

    public static ResultadoFaces Calcular(double alturaTotal, double carga)
    {
        if (carga < 300)
            throw new ArgumentException("Para calcular a Carga deve ser maior ou igual a 300 daN.");
        if (carga > 3000)
            throw new ArgumentException("Para calcular a Carga deve ser menor ou igual a 3000 daN.");

        double factor;
        // Bands are inclusive at their upper bound: 600 gives factor 0 and 601 gives factor 1.
        // Loads above 2700 (up to 3000) give 6.
        if      (carga <= 600)
            factor = 0;
        else if (carga <= 800)
            factor = 1;
        else if (carga <= 1000)
            factor = 2;
        else if (carga <= 1500)
            factor = 3;
        else if (carga <= 1800)
            factor = 3.5;
        else if (carga <= 2100)
            factor = 4;
        else if (carga <= 2400)
            factor = 4.5;
        else if (carga <= 2700)
            factor = 5;
        else
            factor = 6;

        // Values are in mm and divided by 1000 to give m. The top grows 28 mm (face A) or 20 mm
        // (face B) per factor step, and the base adds the same per unit of alturaTotal. For
        // example, carga 1200 gives factor 3, so topoFaceA is 0.224. With alturaTotal 12,
        // baseFaceA is (140 + 15·28)/1000 = 0.56.
        double topoFaceA  = (140.0 + factor * 28.0) / 1000.0;
        double topoFaceB  = (110.0 + factor * 20.0) / 1000.0;
        double baseFaceA  = (140.0 + (factor + alturaTotal) * 28.0) / 1000.0;
        double baseFaceB  = (110.0 + (factor + alturaTotal) * 20.0) / 1000.0;

        return new ResultadoFaces(
            TopoFaceA: topoFaceA,
            BaseFaceA: baseFaceA,
            TopoFaceB: topoFaceB,
            BaseFaceB: baseFaceB);
    }

    /// <summary>
    /// For example, alturaTotal 12 gives 1.8.
    /// </summary>
    public static double CalcularEngastamento(double alturaTotal) => alturaTotal * 0.1 + 0.6;

    public static double CalcularAlturaUtil(
        double alturaTotal,
        double engastamento,
        double distF1F2,
        double distF2F3,
        double distF3PR1)
        => alturaTotal - engastamento - distF1F2 - distF2F3 - distF3PR1;

    // 1.85 para locação 1, senão 2.2
    public static double CoeficienteArrastoPoste(int locacaoPoste) =>
        locacaoPoste == 1 ? 1.85 : 2.2;

    // Calcula ATP (kgf) e CTR (m) para cada um dos 3 terços do poste.
    public static ResultadoTercos CalcularAcaoVentoPorTerco(
        double alturaTotal,
        double engastamento,
        double topoFaceA, double baseFaceA,
        double topoFaceB, double baseFaceB,
        double pressaoDinamicaQo,
        double coefArrastoPoste)
    {
        // Larguras das faces a 1/3 e 2/3 entre topo e base.
        double larguraA1Terco = (topoFaceA / 2.0 + (baseFaceA - topoFaceA) / 2.0 / 3.0) * 2.0;
        // Width at two thirds of the way from the top toward the base.
        double larguraA2Tercos = (topoFaceA / 2.0 + (baseFaceA - topoFaceA) / 2.0 / 3.0 * 2.0) * 2.0;

        double larguraB1Terco = (topoFaceB / 2.0 + (baseFaceB - topoFaceB) / 2.0 / 3.0) * 2.0;
        double larguraB2Tercos = (topoFaceB / 2.0 + (baseFaceB - topoFaceB) / 2.0 / 3.0 * 2.0) * 2.0;

        double alturaTercos = alturaTotal / 3.0;

        // t3 starts at the top width, so Terco1 in the result is the top third and Terco3 is the
        // base third.
        var t3 = CalcularTerco(topoFaceB,       larguraB1Terco,  alturaTercos, alturaTercos * 2.0, larguraA1Terco / larguraB1Terco, pressaoDinamicaQo, coefArrastoPoste, engastamento);
        var t2 = CalcularTerco(larguraB1Terco,  larguraB2Tercos, alturaTercos, alturaTercos * 1.0, larguraA2Tercos / larguraB2Tercos, pressaoDinamicaQo, coefArrastoPoste, engastamento);
        var t1 = CalcularTerco(larguraB2Tercos, baseFaceB,       alturaTercos, 0.0,             baseFaceA / baseFaceB, pressaoDinamicaQo, coefArrastoPoste, engastamento);

        return new ResultadoTercos(Terco1: t3, Terco2: t2, Terco3: t1);
    }

    private static TercoPoste CalcularTerco(
        double topo, double baseTerco,
        double alturaTerco, double alturaTercosAbaixo,
        double secaoAB,
        double pressaoDinamicaQo,
        double coefArrastoPoste,
        double engastamento)
    {
        // Área e momento do trapézio
        double aTrap = (baseTerco - topo) / 2.0 * alturaTerco / 2.0;
        // Each side triangle's centroid lies at h/3 above the third's lower edge, so cMeio is
        // measured from that edge.
        double mTrap = alturaTerco / 3.0 * aTrap;

        // Área e momento do retângulo
        double aRet = topo * alturaTerco;
        double mRet = alturaTerco / 2.0 * aRet;

        // Área total pressionada e centro de pressão do terço
        double atpTor = aTrap + aRet + aTrap;
        double cMeio  = (mTrap + mRet + mTrap) / atpTor;

        // Distância resultante da origem do poste (somada às já percorridas pelos terços abaixo)
        double altResultante = alturaTercosAbaixo + cMeio;

        // secaoAB scales the area, which is built from face-B widths, by the ratio of the A width
        // to the B width at the third's lower edge.
        double forcaPE   = pressaoDinamicaQo * coefArrastoPoste * secaoAB * atpTor;
        double forcaKgf  = NewtonParaKgf * forcaPE;

        // Can be negative when the engastamento exceeds the pressure-centre height, for example in
        // the base third.
        double ctr = altResultante - engastamento;

        return new TercoPoste(AtpKgf: forcaKgf, Ctr: ctr);
    }

    public record ResultadoFaces(
        double TopoFaceA,
        double BaseFaceA,
        double TopoFaceB,
        double BaseFaceB);

    public record TercoPoste(
        // ATP (kgf) — resultante do vento sobre o terço.
        double AtpKgf,
        // CTR (m) — altura resultante descontado o engastamento.
        double Ctr);

    public record ResultadoTercos(TercoPoste Terco1, TercoPoste Terco2, TercoPoste Terco3);
}
