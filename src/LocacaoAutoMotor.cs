/*
 * Immutable records for automatic structure placement: picked profile points, candidate structure
 * dimensions, fixed points pairing the two, and a result carrying a success flag, error, warning
 * and placed structures.
 */
using System.Collections.Generic;

namespace JalsaFen;

public record PontoPickadoPerfil(double Progressiva, double Cota, double UtmX, double UtmY);
public record CandidatoEstrutura(
    string Tipo, double AlturaUtil, double DistF1F2, double DistF2F3, double DistF3PR1, double DistF3PR2,
    double AlturaTotalPoste = 0, double CargaPoste = 0, double ComprimentoIsolador = 0,
    double DistLateralFase1 = 0, double DistLateralFase2 = 0, double DistLateralFase3 = 0, double DistLateralPR2PR3 = 0, bool CircuitoDuplo = false);
public record PontoFixoAuto(PontoPickadoPerfil Ponto, CandidatoEstrutura Estrutura);
public record LocacaoAutoResultado(bool Sucesso, string Erro, string Aviso, List<EstruturaLocada> Estruturas)
{
    /// <summary>
    /// A failure carries the error text, a null warning and an empty, non-null structure list, so
    /// callers can iterate it without a null check.
    /// </summary>
    public static LocacaoAutoResultado Falha(string erro) => new(false, erro, null, new List<EstruturaLocada>());
}
