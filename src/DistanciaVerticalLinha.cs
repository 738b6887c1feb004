namespace JalsaFen;

/// <summary>Obstáculo da Tabela 5 da NBR-5422 (item 7.2.4.1).</summary>
public class DistanciaVerticalObstaculo
{
    public string Nome { get; set; } = "";
    public double Kg { get; set; }
    public double? AlturaTabela { get; set; }
    public double PbVTabela { get; set; }

    /// <summary>
    /// A null AlturaTabela is shown as "-". The number uses the current culture.
    /// </summary>
    public string AlturaTexto => AlturaTabela?.ToString("0.0") ?? "-";
}

/// <summary>Parcelas e distâncias verticais de segurança calculadas para um obstáculo.</summary>
public class DistanciaVerticalLinha
{
    public string Nome { get; set; } = "";
    public double Kg { get; set; }
    public string AlturaTexto { get; set; } = "";
    /// <summary>
    /// Distances and parcels are in metres. The service stores them rounded to 2 decimals.
    /// </summary>
    public double PbV { get; set; }
    public double PeTip { get; set; }
    public double PeLim { get; set; }
    public double DVtipN { get; set; }
    public double DVlimN { get; set; }
    public double DVtipS { get; set; }
    public double DVlimS { get; set; }
}
