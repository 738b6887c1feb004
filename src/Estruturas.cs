/*
 * Carries one row of stake-out data per structure, with every column nullable so a blank or
 * missing cell stays null instead of becoming zero. The class has only properties and no logic;
 * TorreN, Tipo and PeRef are the only text columns and all the rest are numbers.
 */
namespace JalsaFen
{
    public class Estruturas
    {
        // Dados da locação — uma linha para cada estrutura locada.
        public string? TorreN { get; set; }
        public string? Tipo { get; set; }
        public double? Altura { get; set; }
        public double? CoordenadaX { get; set; }
        public double? CoordenadaY { get; set; }
        public double? CotaZ { get; set; }
        public double? ProgT { get; set; }
        public double? AngT { get; set; }
        public double? CotaME { get; set; }
        public double? AFLME { get; set; }
        public double? HME { get; set; }
        public double? CotaMD { get; set; }
        public double? AFLMD { get; set; }
        public double? HMD { get; set; }
        public double? PA { get; set; }
        public double? PB { get; set; }
        public double? PC { get; set; }
        public double? PD { get; set; }
        public double? AFA { get; set; }
        public double? AFB { get; set; }
        public double? AFC { get; set; }
        public double? AFD { get; set; }
        public double? Extensao { get; set; }
        public double? DH { get; set; }
        /// <summary>
        /// PeRef is text, while its matching CotaPeRef is numeric, so the two are read and checked
        /// separately.
        /// </summary>
        public string? PeRef { get; set; }
        public double? CotaPeRef { get; set; }
        public double? CTA { get; set; }
        public double? CTB { get; set; }
        public double? CTC { get; set; }
        public double? CTD { get; set; }
        public double? LargA { get; set; }
        public double? LargB { get; set; }
        public double? LargC { get; set; }
        public double? LargD { get; set; }
    }
}
