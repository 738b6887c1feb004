/*
 * Holds one structure definition as text, one string per key of the file that EstruturaService
 * reads and writes, so values pass through save and load unchanged and without parsing.
 * EhCircuitoDuplo is the only derived member; numeric fields default to "0" and the AlturaUtil and
 * distance fields to empty text.
 */
using System;

namespace JalsaFen
{
    public class EstruturaModel
    {
        /// <summary>
        /// True only when the trimmed text equals "SIM" in any case: " sim " gives true, while
        /// "Não", "S" or "" give false.
        /// </summary>
        public bool EhCircuitoDuplo =>
            CircuitoDuplo.Trim().Equals("SIM", StringComparison.OrdinalIgnoreCase);
        public string Tipo { get; set; } = "";
        public string AlturaUtil { get; set; } = "";
        public string Formacao { get; set; } = "";
        public string AlturaTotalPoste { get; set; } = "0";
        public string CargaPoste { get; set; } = "0";
        public string EngastamentoPoste { get; set; } = "0";
        public string ComprimentoIsolador { get; set; } = "0";
        public string TopoFaceA { get; set; } = "0";
        public string BaseFaceA { get; set; } = "0";
        public string TopoFaceB { get; set; } = "0";
        public string BaseFaceB { get; set; } = "0";

        public string DistF3PR2 { get; set; } = "";
        public string DistF3PR1 { get; set; } = "";
        public string DistF2F3 { get; set; } = "";
        public string DistF1F2 { get; set; } = "";

        public string DistLateralPR2PR3 { get; set; } = "";
        public string DistLateralFase3 { get; set; } = "";
        public string DistLateralFase2 { get; set; } = "";
        public string DistLateralFase1 { get; set; } = "";

        /// <summary>
        /// The default "Não" makes a new model read as single circuit through EhCircuitoDuplo.
        /// </summary>
        public string CircuitoDuplo { get; set; } = "Não";

        // Limites de ângulo e vão
        public string MenorAngulo { get; set; } = "0";
        public string MaiorAngulo { get; set; } = "0";
        public string VaoMedioMenorAngulo { get; set; } = "0";
        public string VaoMedioMaiorAngulo { get; set; } = "0";
        public string VaoGravanteMenorAngulo { get; set; } = "0";
        public string VaoGravanteMaiorAngulo { get; set; } = "0";
        public string CustoEstrutura { get; set; } = "0";
        public string VaoGravanteMinimo { get; set; } = "0";
    }
}
