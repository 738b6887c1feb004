using System.Collections.Generic;

namespace JalsaFen;

/// <summary>
/// Tramo locado: as estruturas que foram plotadas em um perfil (seção transversal/travessia).
/// </summary>
public class TramoLocado
{
    /// <summary>Nome do tramo.</summary>
    public string NomeTramo { get; set; } = "";

    public List<EstruturaLocada> Estruturas { get; set; } = new();

    /// <summary>Esferas de sinalização dos PR1 e PR2.</summary>
    public List<EsferaSinalizacao> EsferasPR1 { get; set; } = new();
    public List<EsferaSinalizacao> EsferasPR2 { get; set; } = new();

    public string Criterio { get; set; } = "";
    public string CriterioCirc2 { get; set; } = "";
    public string CriterioPR1 { get; set; } = "";
    public string CriterioPR2 { get; set; } = "";

    public double? TracaoManualOverride { get; set; }
    public double? TracaoManualOverrideCirc2 { get; set; }
    public double? TracaoManualOverridePR1 { get; set; }
    public double? TracaoManualOverridePR2 { get; set; }
}
