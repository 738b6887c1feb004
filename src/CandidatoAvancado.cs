/*
 * Describes a candidate structure by its geometry, cost and two angle-dependent span limits, and
 * pairs a picked profile point with a chosen structure and deflection angle. VmmEfetivo and
 * VgMaximoEfetivo hand the angle and the limits at the range ends to
 * LimitesEstruturaService.InterpolarLimite, while CobreAngulo checks that an angle lies within the
 * range.
 */
using System;

namespace JalsaFen
{
    public record CandidatoAvancado(
        string Tipo,
        double AlturaUtil,
        double DistF1F2, double DistF2F3, double DistF3PR1, double DistF3PR2,
        double AlturaTotalPoste, double CargaPoste, double ComprimentoIsolador,
        double DistLateralFase1, double DistLateralFase2, double DistLateralFase3, double DistLateralPR2PR3,
        bool CircuitoDuplo, double CustoEstrutura,
        double MenorAngulo, double MaiorAngulo,
        double VaoMedioMenorAngulo, double VaoMedioMaiorAngulo,
        double VaoGravanteMenorAngulo, double VaoGravanteMaiorAngulo,
        double VaoGravanteMinimo)
    {
        /// <summary>True se o candidato for de suspensão.</summary>
        public bool EhSuspensao => ComprimentoIsolador > 0;

        /// <summary>
        /// Passes the mean span limits at MenorAngulo and MaiorAngulo to the shared interpolation.
        /// </summary>
        public double VmmEfetivo(double angulo) =>
            LimitesEstruturaService.InterpolarLimite(angulo, MenorAngulo, MaiorAngulo,
                VaoMedioMenorAngulo, VaoMedioMaiorAngulo);

        public double VgMaximoEfetivo(double angulo) =>
            LimitesEstruturaService.InterpolarLimite(angulo, MenorAngulo, MaiorAngulo,
                VaoGravanteMenorAngulo, VaoGravanteMaiorAngulo);

        public bool CobreAngulo(double anguloAbsoluto)
        {
            // The range ends are sorted here, so the check holds even if MenorAngulo exceeds
            // MaiorAngulo.
            var mi = Math.Min(MenorAngulo, MaiorAngulo);
            var ma = Math.Max(MenorAngulo, MaiorAngulo);
            // The 1e-6 tolerance still admits ends reached by floating-point rounding, e.g. range
            // 0..30 accepts 30.0000005.
            return anguloAbsoluto >= mi - 1e-6 && anguloAbsoluto <= ma + 1e-6;
        }
    }

    /// <summary>
    /// AnguloDeflexao defaults to 0 when omitted.
    /// </summary>
    public record PontoFixoAvancado(PontoPickadoPerfil Ponto, CandidatoAvancado Estrutura, double AnguloDeflexao = 0);
}
