/*
 * Immutable result record pairing a success flag and error text with lists, a total cost and a
 * per-number cost map.
 */
using System.Collections.Generic;

namespace JalsaFen
{
    public record LocacaoAvancadaResultado(
        bool Sucesso,
        string Erro,
        List<string> Avisos,
        List<EstruturaLocada> Estruturas,
        double CustoTotal,
        List<BalancoEstrutura> Balancos,
        List<int> NumerosPontosObrigatorios,
        Dictionary<int, double> CustoPorNumero,
        List<string> LogLinhas
    )
    {
        /// <summary>
        /// Sets Sucesso false and CustoTotal to zero, and gives each collection a new empty
        /// instance, so callers can iterate them without null checks.
        /// </summary>
        public static LocacaoAvancadaResultado Falha(string erro) =>
            new(
                false,
                erro,
                new List<string>(),
                new List<EstruturaLocada>(),
                0,
                new List<BalancoEstrutura>(),
                new List<int>(),
                new Dictionary<int, double>(),
                new List<string>()
            );
    }
}
