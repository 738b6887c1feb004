/*
 * A plain data holder for Progressiva, Peso and Diametro values, with no logic.
 */
namespace JalsaFen
{
    public class EsferaSinalizacao
    {
        public double Progressiva { get; set; }
        public double Peso { get; set; }
        public double Diametro { get; set; }
    }
}
