/*
 * Holds a set of calculation inputs as settable numeric properties plus the CaboSelecionado text,
 * and can produce a copy that differs only in TempPlotacao.
 */
namespace JalsaFen;

public class CriterioModel
{
    // Vão básico
    public double VaoBasico { get; set; }

    // Temperaturas
    public double TempInicial { get; set; }
    public double TempMaxima  { get; set; }
    public double TempEDS     { get; set; }
    public double TempPlotacao{ get; set; }
    
    // Cargas
    public double CargaLimInicial { get; set; }
    public double CargaMaxAdm     { get; set; }
    public double TracaoEDS       { get; set; }
    public double VentoMax        { get; set; }

    public double VentoRed { get; set; }
 
    /// <summary>
    /// Starts as an empty string, so it is not null unless a caller sets it so.
    /// </summary>
    public string CaboSelecionado { get; set; } = string.Empty;

    /// <summary>
    /// Returns a new object and leaves this one unchanged. It copies every property except
    /// TempPlotacao, which takes temp.
    /// </summary>
    public CriterioModel ComTempPlotacao(double temp)
    {
        return new CriterioModel
        {
            VaoBasico = VaoBasico,
            TempInicial = TempInicial,
            TempMaxima = TempMaxima,
            TempEDS = TempEDS,
            TempPlotacao = temp,
            CargaLimInicial = CargaLimInicial,
            CargaMaxAdm = CargaMaxAdm,
            TracaoEDS = TracaoEDS,
            VentoMax = VentoMax,
            VentoRed = VentoRed,
            CaboSelecionado = CaboSelecionado
        };
    }
}
