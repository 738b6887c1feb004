/*
 * Plain preferences holder whose values, including numeric ones such as VaoBasicoEstimado and
 * PassoBusca, are kept as strings defaulting to empty. Its two candidate lists start empty rather
 * than null.
 */
using System.Collections.Generic;

namespace JalsaFen;

public class LocacaoAutomaticaAvancadaPreferenciasModel
{
    public string Criterio { get; set; } = "";
    public string NomeTramo { get; set; } = "";
    public string VaoBasicoEstimado { get; set; } = "";
    public string DistCaboSolo { get; set; } = "";
    public string PassoBusca { get; set; } = "";
    public string EstruturaInicial { get; set; } = "";
    public string NumeroInicial { get; set; } = "";
    public string EstruturaFinal { get; set; } = "";
    public List<string> CandidatasSuspensao { get; set; } = new();
    public List<string> CandidatasAncoragem { get; set; } = new();
}
