/*
 * Estimates a cable's strain from its tension, given as a percentage of EDS, by linear
 * interpolation in one of two fixed tables. It turns that strain into an equivalent temperature by
 * dividing it by a dilation coefficient. For CAA_ACSR the percentage is first scaled by
 * FatorReducaoAcsr, and the lookup uses the CA_AAC table.
 */
namespace JalsaFen
{
    public static class CreepEstimativaService
    {
        private static readonly (double percentEDS, double deformacaoLei)[] TabelaCA_AAC =
        {
            (10, 0.00015), (15, 0.00025), (20, 0.00035), (25, 0.0005), (30, 0.00065)
        };

        private static readonly (double percentEDS, double deformacaoLei)[] TabelaCAL_AAAC =
        {
            (10, 0.0001), (15, 0.00015), (20, 0.00023), (25, 0.00032), (30, 0.00042)
        };

        private const double RazaoModuloAcoAluminio = 2.9;

        /// <summary>
        /// Returns the ratio of the real area to the aluminium-equivalent area, with steel counted
        /// 2.9 times. For 100 aluminium and 20 steel this is 120 / (100 + 58) ≈ 0.759; no aluminium
        /// gives 0, and no steel gives 1.
        /// </summary>
        public static double FatorReducaoAcsr(double areaAluminio, double areaAco)
        {
            if (areaAluminio <= 0)
                return 0.0;
            if (areaAco <= 0)
                return 1.0;

            double areaTotal = areaAluminio + areaAco;
            double modularEquivAluminio = areaAluminio + RazaoModuloAcoAluminio * areaAco;
            return areaTotal / modularEquivAluminio;
        }

        /// <summary>
        /// Types other than CAL_AAAC use the CA_AAC table, and a zero factor (no aluminium) returns
        /// zero strain. For example, ACSR at 20% with factor 0.759 looks up 15.19%: t = 0.038, so
        /// the strain ≈ 0.00025 + 0.038 × 0.0001 = 0.0002538.
        /// </summary>
        public static double EstimarDeformacao(TipoConstrutivoCabo tipo, double percentEDS,
            double areaAluminio = 0, double areaAco = 0)
        {
            var tabela = tipo switch
            {
                TipoConstrutivoCabo.CA_AAC => TabelaCA_AAC,
                TipoConstrutivoCabo.CAL_AAAC => TabelaCAL_AAAC,
                TipoConstrutivoCabo.CAA_ACSR => TabelaCA_AAC,
                _ => TabelaCA_AAC
            };

            double tensaoRef = percentEDS;
            if (tipo == TipoConstrutivoCabo.CAA_ACSR)
            {
                double fator = FatorReducaoAcsr(areaAluminio, areaAco);
                if (fator <= 0)
                    return 0.0;
                tensaoRef = percentEDS * fator;
            }

            return InterpolarClamp(tabela, tensaoRef);
        }

        public static double EstimarTemperaturaEquivalente(TipoConstrutivoCabo tipo, double percentEDS,
            double coefDilFinal, double areaAluminio = 0, double areaAco = 0)
        {
            // A non-positive coefficient returns 0 instead of dividing; a strain of 0.0005 with a
            // coefficient of 0.000023 gives ≈ 21.7.
            if (coefDilFinal <= 0)
                return 0.0;

            double deformacao = EstimarDeformacao(tipo, percentEDS, areaAluminio, areaAco);
            return deformacao / coefDilFinal;
        }

        /// <summary>
        /// The tables must be sorted by ascending percentage. Inputs below the first row or above
        /// the last return that row's strain, and a NaN input fails every comparison and falls
        /// through to the last row.
        /// </summary>
        private static double InterpolarClamp((double percentEDS, double deformacao)[] tabela, double percentEDS)
        {
            if (percentEDS <= tabela[0].percentEDS)
                return tabela[0].deformacao;

            if (percentEDS >= tabela[^1].percentEDS)
                return tabela[^1].deformacao;

            for (int i = 0; i < tabela.Length - 1; i++)
            {
                double x0 = tabela[i].percentEDS;
                double y0 = tabela[i].deformacao;
                double x1 = tabela[i + 1].percentEDS;
                double y1 = tabela[i + 1].deformacao;

                if (percentEDS >= x0 && percentEDS <= x1)
                {
                    double t = (percentEDS - x0) / (x1 - x0);
                    return y0 + t * (y1 - y0);
                }
            }

            return tabela[^1].deformacao;
        }
    }
}
