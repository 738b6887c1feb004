namespace JalsaFen
{
    /// <summary>
    /// Estrutura resultante da locação: tipo, posição UTM, cota do terreno e as distâncias
    /// da estrutura, com as alturas dos cabos derivadas delas.
    /// </summary>
    public class EstruturaLocada
    {
        public string Tipo { get; set; } = "";
        public int Numero { get; set; }

        public double AlturaUtil { get; set; }
        public double DistF3PR2 { get; set; }           // m
        public double DistF3PR1 { get; set; }           // m
        public double DistF2F3 { get; set; }            // m
        public double DistF1F2 { get; set; }            // m
        public double DistLateralPR2PR3 { get; set; }   // m
        public double DistLateralFase3 { get; set; }    // m
        public double DistLateralFase2 { get; set; }    // m
        public double DistLateralFase1 { get; set; }    // m

        public double Progressiva { get; set; }

        public double CotaTerreno { get; set; }          // m
        public double UtmX { get; set; }                // m
        public double UtmY { get; set; }                // m

        public double AlturaTotalPoste { get; set; }
        public double CargaPoste { get; set; }
        public double ComprimentoIsolador { get; set; }
        public bool CircuitoDuplo { get; set; }

        // Deslocamento vertical dos para-raios em relação ao cabo F3.
        public double OffsetPR1DoCaboF3 => DistF3PR1 + ComprimentoIsolador;
        public double OffsetPR2DoCaboF3 => DistF3PR2 + ComprimentoIsolador;

        public double AlturaCaboF3 => CotaTerreno + AlturaUtil + DistF1F2 + DistF2F3;
        public double AlturaCaboPR1 => AlturaCaboF3 + OffsetPR1DoCaboF3;
        public double AlturaCaboPR2 => AlturaCaboF3 + OffsetPR2DoCaboF3;
    }
}
