/*
 * Computes the horizontal effort at the top of a pole for one EsforcoPosteLinha and compares it
 * with the pole's capacity. CalcularVentoBase turns wind parameters into design speed and dynamic
 * pressure, and that result must be passed into Calcular. Calcular sums wind on the pole thirds,
 * insulators, conductors and shield wires, plus line-angle tension. Each moment is divided by one
 * reference height, giving an equivalent top force scaled by Ks. Calcular writes diameters,
 * tensions and the effort into linha, then calls CalcularCapacidade, which can also be rerun alone
 * after nominal load or elastic limit change.
 */
using System;

namespace JalsaFen;

public static class EsforcoPosteCalculoService
{
    // ── Vento base (NBR 5422 / Kr·Kd·Hm^(1/n)·Vb) ──────────────────────────

    public record VentoBase(double VelocidadeProjetoVp, double PressaoDinamicaQo);

    public static VentoBase CalcularVentoBase(ParametrosVentoModel p)
        => CalcularVentoBase(p.Kr, p.Kd, p.Hm, p.N, p.Vb, p.Tc, p.Alt);

    public static VentoBase CalcularVentoBase(double kr, double kd, double hm, double n, double vb, double tc, double alt)
    {
        // With hm = 10 the height factor is 1, so vp = kr·kd·vb.
        double vp = kr * kd * Math.Pow(hm / 10.0, 1.0 / n) * vb;
        // Air density from temperature and altitude; at tc = 0 and alt = 0 the second factor is 1
        // and ro = 1.293.
        double ro = (1.293 / (1.0 + 0.00367 * tc)) * ((16000.0 + 64.0 * tc - alt) / (16000.0 + 64.0 * tc + alt));
        // ½·ρ·V² gives pressure in N/m², converted to kgf by the shared factor.
        double qo = 0.5 * ro * vp * vp * PosteCalculoService.NewtonParaKgf;
        return new VentoBase(vp, qo);
    }

    // ── Motor principal: calcula esforco do poste para uma linha ────────────

    public static void Calcular(
        ParametrosVentoModel p, VentoBase ventoBase,
        EsforcoPosteLinha linha,
        CriterioModel criterioCondutor, CaboModel caboCondutor,
        CriterioModel? criterioParaRaios, CaboModel? caboParaRaios,
        CriterioModel? criterioParaRaios2 = null, CaboModel? caboParaRaios2 = null)
    {
        double qo = ventoBase.PressaoDinamicaQo;
        // Squared sine of the incidence angle: 90° gives full drag, 0° removes all cable wind.
        double sinDrag = Math.Pow(Math.Sin(p.AnguloIncidenciaVento * Math.PI / 180.0), 2);

        linha.DiamCaboCondutor = caboCondutor.Diametro;
        bool temPR1 = criterioParaRaios != null && caboParaRaios != null;
        linha.DiamCaboParaRaios = temPR1 ? caboParaRaios!.Diametro : 0;
        // A second shield wire counts only when DistF3PR2 > 0 and both its criterion and cable are
        // supplied.
        bool temPR2 = linha.DistF3PR2 > 0 && criterioParaRaios2 != null && caboParaRaios2 != null;
        linha.DiamCaboParaRaios2 = temPR2 ? caboParaRaios2!.Diametro : 0;

        // Forças de vento por condutor (kgf/m)
        double Fc  = qo * p.Cxc * p.Fe * linha.VaoMedio * linha.DiamCaboCondutor * sinDrag * p.NumCabosFase;
        // Shield-wire forces are not multiplied by cables per phase or circuits, unlike Fc.
        double Fpr = temPR1 ? qo * p.Cxc * p.Fe * linha.VaoMedio * linha.DiamCaboParaRaios * sinDrag : 0;
        double Fpr2 = temPR2 ? qo * p.Cxc * p.Fe * linha.VaoMedio * linha.DiamCaboParaRaios2 * sinDrag : 0;
        double Fiso = qo * p.Cxi * p.AreaIsolador;

        double ctr = PosteCalculoService.CoeficienteArrastoPoste(linha.LocacaoPoste);

        // Ação do vento no poste — por terços
        var acp = PosteCalculoService.CalcularAcaoVentoPorTerco(
            linha.AlturaTotal, linha.Engastamento,
            linha.TopoFaceA, linha.BaseFaceA, linha.TopoFaceB, linha.BaseFaceB,
            qo, ctr);

        // Tração horizontal do cabo
        double TtC = CalculoTracao.TracaoTangencialComVentoInicial(criterioCondutor, caboCondutor);
        // The rounded tension is stored and reused below, so rounding feeds into the moments.
        linha.TracaoMaximaCondutor = Math.Round(TtC, 3);
        double TtPR = temPR1 ? CalculoTracao.TracaoTangencialComVentoInicial(criterioParaRaios!, caboParaRaios!) : 0;
        linha.TracaoMaximaParaRaios = temPR1 ? Math.Round(TtPR, 3) : 0;
        double TtPR2 = temPR2 ? CalculoTracao.TracaoTangencialComVentoInicial(criterioParaRaios2!, caboParaRaios2!) : 0;
        linha.TracaoMaximaParaRaios2 = temPR2 ? Math.Round(TtPR2, 3) : 0;

        // Two equal tensions deviating by angle θ give a resultant of 2·T·sin(θ/2); at θ = 60°
        // that is exactly T.
        double ang = Math.Sin(linha.Angulo / 2.0 * Math.PI / 180.0);
        double Mtrac_c  = 2 * linha.TracaoMaximaCondutor * ang * p.NumCabosFase * p.NumCircuitos;
        double Mtrac_pr = temPR1 ? 2 * linha.TracaoMaximaParaRaios * ang * p.NumCircuitos : 0;
        double Mtrac_pr2 = temPR2 ? 2 * linha.TracaoMaximaParaRaios2 * ang * p.NumCircuitos : 0;

        double f1Tot = linha.AlturaUtil;
        double f2Tot = f1Tot + linha.DistF1F2;
        double f3Tot = f2Tot + linha.DistF2F3;
        // Shield-wire height adds the insulator length above the third phase.
        double pr1Tot = f3Tot + linha.DistF3PR1 + linha.ComprimentoIsolador;
        double pr2Tot = f3Tot + linha.DistF3PR2 + linha.ComprimentoIsolador;
        // Common lever arm dividing every moment: exposed height above the embedment less 0.2.
        double Htotal = linha.AlturaTotal - linha.Engastamento - 0.2;

        double Mtrecho = (acp.Terco1.AtpKgf * acp.Terco1.Ctr + acp.Terco2.AtpKgf * acp.Terco2.Ctr + acp.Terco3.AtpKgf * acp.Terco3.Ctr) / Htotal;
        double Miso    = (Fiso * f1Tot + Fiso * f2Tot + Fiso * f3Tot) / Htotal;
        double MvenCond = (Fc * f1Tot + Fc * f2Tot + Fc * f3Tot) * p.NumCircuitos / Htotal;
        double MvenPR1 = temPR1 ? Fpr * pr1Tot / Htotal : 0;
        double MvenPR2 = temPR2 ? Fpr2 * pr2Tot / Htotal : 0;
        // A zero angle skips tension entirely, leaving only wind terms.
        double Mtracao = Math.Abs(linha.Angulo) > 1e-9
            ? (Mtrac_c * f1Tot + Mtrac_c * f2Tot + Mtrac_c * f3Tot + Mtrac_pr * pr1Tot + Mtrac_pr2 * pr2Tot) / Htotal
            : 0;

        double eff = p.Ks * (Mtrecho + Miso + MvenCond + MvenPR1 + MvenPR2 + Mtracao);

        // Rounded to whole units before the capacity check uses it.
        linha.EsforcoCalculado = Math.Round(eff, 0);

        // Carga nominal dimensionada: se não foi setada externamente
        if (linha.CargaNominalDimensionada <= 0 && linha.CargaPosteCatalogo > 0)
        {
            // Catalog load is used only when no positive nominal load was set beforehand.
            linha.CargaNominalDimensionada = linha.CargaPosteCatalogo;
        }

        // Capacidade e percentual
        CalcularCapacidade(linha);
    }

    /// <summary>Calcula capacidade efetiva e percentual de aplicação na linha.</summary>
    public static void CalcularCapacidade(EsforcoPosteLinha linha)
    {
        double esforco = linha.EsforcoCalculado;       // daN
        double cargaNom = linha.CargaNominalDimensionada; // daN
        double limEl = linha.LimiteElastico;            // fator (0..1)

        // Capacidade efetiva: para locação 1, limite elástico * carga nominal / 2
        double capacidade = linha.LocacaoPoste == 1
            ? limEl * cargaNom / 2.0
            : limEl * cargaNom;

        linha.CapacidadeEfetiva = capacidade;
        // Null when capacity is not positive. Example: limEl 1, load 1000, locação 1 gives 500;
        // effort 600 gives 120%.
        linha.PercentualAplicacao = capacidade > 0 ? (esforco / capacidade) * 100.0 : null;
        // Overloaded only above 100%; a null percentage is never overloaded.
        linha.Sobrecarregado = linha.PercentualAplicacao.HasValue && linha.PercentualAplicacao.Value > 100;
    }
}
