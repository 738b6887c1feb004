/*
 * Solves the steady-state heat balance of a conductor: convective loss Qc and radiative loss Qr
 * against solar gain Qs and Joule heating I²R, all in W/m. One entry point takes a current and
 * finds the conductor temperature by bisection on that balance. The other takes a temperature and
 * solves I = √((Qc+Qr−Qs)/R) directly. AC resistance is interpolated from two datasheet points or
 * built from material resistivity and metallic area, depending on the mode. Diameter is converted
 * from mm to m and resistance from Ω/km to Ω/m before any heat term is computed.
 */
using System;

namespace JalsaFen
{
    /// <summary>Entrada do cálculo térmico do condutor.</summary>
    public class DadosCondutorTermico
    {
        /// <summary>Diâmetro do condutor, em milímetros.</summary>
        public double Diametro { get; set; }
        /// <summary>
        /// PorDatasheet reads ResistenciaT1/T2 and Temperatura1/2; any other mode reads
        /// AreaMetalica and Material.
        /// </summary>
        public ModoResistenciaCA ModoResistencia { get; set; }

        // --- modo PorDatasheet ---
        /// <summary>Resistência, em Ohm/km, na temperatura 1.</summary>
        public double ResistenciaT1 { get; set; }
        /// <summary>Resistência, em Ohm/km, na temperatura 2.</summary>
        public double ResistenciaT2 { get; set; }
        /// <summary>Temperatura 1, em graus Celsius.</summary>
        public double Temperatura1 { get; set; } = 25;
        /// <summary>Temperatura 2, em graus Celsius.</summary>
        public double Temperatura2 { get; set; } = 75;

        // --- modo área metálica ---
        /// <summary>Área metálica do condutor, em mm².</summary>
        public double AreaMetalica { get; set; }
        public MaterialCondutorEletrico Material { get; set; }

        /// <summary>Emissividade do condutor.</summary>
        public double Emissividade { get; set; } = 0.5;
        /// <summary>Coeficiente de absorção de calor, usado para calcular a radiação solar incidente (Qs).</summary>
        public double AbsortividadeSolar { get; set; } = 0.5;
    }

    /// <summary>Entrada climática do cálculo térmico do condutor.</summary>
    public class DadosClimaTermico
    {
        public double TemperaturaAmbiente { get; set; } = 25;
        /// <summary>Em metros.</summary>
        public double Altitude { get; set; }
        /// <summary>Em metros por segundo.</summary>
        public double VelocidadeVento { get; set; } = 0.6;
        /// <summary>Em graus, em relação ao eixo do cabo.</summary>
        public double AnguloVento { get; set; } = 90;
        /// <summary>
        /// When false, Qs is zero and RadiacaoSolar is ignored.
        /// </summary>
        public bool ConsiderarSol { get; set; } = true;
        /// <summary>Radiação solar direta, em W/m², usada quando <see cref="ConsiderarSol"/> é verdadeiro.</summary>
        public double RadiacaoSolar { get; set; } = 1000;
    }

    /// <summary>Resultado do cálculo térmico do condutor.</summary>
    public class ResultadoTermico
    {
        /// <summary>
        /// False only when no solution exists; Mensagem is then set and every numeric field stays
        /// 0.
        /// </summary>
        public bool Sucesso { get; set; }
        public string? Mensagem { get; set; }
        public double TemperaturaConductor { get; set; }
        public double Corrente { get; set; }
        /// <summary>Perda de calor por convecção, em W/m.</summary>
        public double Qc { get; set; }
        /// <summary>Perda de calor por radiação, em W/m.</summary>
        public double Qr { get; set; }
        /// <summary>Radiação solar incidente, em W/m.</summary>
        public double Qs { get; set; }
        /// <summary>Resistência CA, em Ohm/km, na temperatura calculada.</summary>
        public double ResistenciaCA { get; set; }
        /// <summary>Perda por Joule, em W/m.</summary>
        public double PerdaJoule { get; set; }
    }

    /// <summary>
    /// Cálculo térmico do condutor.
    /// </summary>
    public static class CalculoTermicoService
    {
        /// <summary>
        /// Upper limit on bisection steps; halving a 300 °C bracket reaches the 1e-5 °C width test
        /// well before 200 steps.
        /// </summary>
        private const int MaxIteracoes = 200;
        private const double Tolerancia = 0.0001;
        /// <summary>
        /// Applied only in material/area mode, multiplying the resistance by 1.02.
        /// </summary>
        private const double FatorEncordoamento = 1.02;
        private const double TemperaturaReferenciaResistividade = 20;

        /// <summary>
        /// Calcula a temperatura do condutor em função da corrente prevista, por bisseção.
        /// </summary>
        public static ResultadoTermico CalcularTemperaturaPorCorrente(DadosCondutorTermico cond, DadosClimaTermico clima, double corrente)
        {
            double dM = cond.Diametro / 1000.0;
            double Qs = CalcularQs(cond, clima, dM);

            // Net heat loss at temperature tc. A positive value means losses exceed gains, so the
            // equilibrium temperature lies below tc.
            double Balanco(double tc)
            {
                double Qc = CalcularQc(cond, clima, tc, dM);
                double Qr = CalcularQr(cond, clima, tc, dM);
                double Rca = ResistenciaCA(cond, tc) / 1000.0;
                double perdaJoule = corrente * corrente * Rca;
                return Qc + Qr - Qs - perdaJoule;
            }

            double inferior = clima.TemperaturaAmbiente;
            double superior = clima.TemperaturaAmbiente + 300;

            // Losses already cover gains at ambient. Example: zero current with ConsiderarSol
            // false makes every term 0, so the balance is 0 and the ambient temperature is
            // returned.
            if (Balanco(inferior) >= 0)
                return Montar(cond, clima, inferior, corrente, Qs, dM);

            // Still gaining heat 300 °C above ambient, so no root lies inside the bracket.
            if (Balanco(superior) <= 0)
            {
                return new ResultadoTermico
                {
                    Sucesso = false,
                    Mensagem = "Corrente muito alta: o condutor não atinge equilíbrio térmico nem 300°C acima da ambiente. Verifique os dados informados."
                };
            }

            double solucao = inferior;
            for (int iteracao = 0; iteracao < MaxIteracoes; iteracao++)
            {
                // Example: with 25 °C ambient the bracket is [25, 325] and the first midpoint is
                // 175 °C.
                double meio = (inferior + superior) / 2.0;
                double balanco = Balanco(meio);
                solucao = meio;
                // Stops when the balance is within 0.0001 W/m or the bracket is narrower than 1e-5
                // °C; otherwise the half with the sign change is kept.
                if (Math.Abs(balanco) < Tolerancia || (superior - inferior) < 0.00001)
                    break;
                if (balanco > 0)
                    superior = meio;
                else
                    inferior = meio;
            }

            return Montar(cond, clima, solucao, corrente, Qs, dM);
        }

        /// <summary>
        /// Calcula a corrente admissível para não ultrapassar a temperatura máxima operacional do condutor.
        /// </summary>
        public static ResultadoTermico CalcularCorrentePorTemperatura(DadosCondutorTermico cond, DadosClimaTermico clima, double temperaturaMaxima)
        {
            double dM = cond.Diametro / 1000.0;
            double Qs = CalcularQs(cond, clima, dM);
            double Qc = CalcularQc(cond, clima, temperaturaMaxima, dM);
            double Qr = CalcularQr(cond, clima, temperaturaMaxima, dM);
            double Rca = ResistenciaCA(cond, temperaturaMaxima) / 1000.0;

            // Heat that Joule loss may add at the target temperature. Example: Qc+Qr = 30, Qs =
            // 10, Rca = 0.0001 Ω/m gives I = √(20/0.0001) ≈ 447.2 A.
            double restante = (Qc + Qr) - Qs;
            if (restante <= 0)
            {
                return new ResultadoTermico
                {
                    Sucesso = false,
                    Mensagem = "Nas condições informadas, o condutor já ultrapassa essa temperatura apenas com o aquecimento ambiente/solar, sem nenhuma corrente circulando."
                };
            }

            double corrente = Math.Sqrt(restante / Rca);
            return new ResultadoTermico
            {
                Sucesso = true,
                TemperaturaConductor = temperaturaMaxima,
                Corrente = corrente,
                Qc = Qc,
                Qr = Qr,
                Qs = Qs,
                ResistenciaCA = Rca * 1000.0,
                PerdaJoule = corrente * corrente * Rca
            };
        }

        /// <summary>
        /// Recomputes Qc, Qr and resistance at the final tc; Qs does not depend on temperature, so
        /// it is passed in.
        /// </summary>
        private static ResultadoTermico Montar(DadosCondutorTermico cond, DadosClimaTermico clima, double tc, double corrente, double qs, double dM)
        {
            double qc = CalcularQc(cond, clima, tc, dM);
            double qr = CalcularQr(cond, clima, tc, dM);
            double rca = ResistenciaCA(cond, tc) / 1000.0;
            return new ResultadoTermico
            {
                Sucesso = true,
                TemperaturaConductor = tc,
                Corrente = corrente,
                Qc = qc,
                Qr = qr,
                Qs = qs,
                ResistenciaCA = rca * 1000.0,
                PerdaJoule = corrente * corrente * rca
            };
        }

        private static double ResistenciaCA(DadosCondutorTermico cond, double tc)
        {
            if (cond.ModoResistencia == ModoResistenciaCA.PorDatasheet)
            {
                // Equal temperatures leave no slope to compute, so resistance is taken as constant
                // at ResistenciaT1.
                if (Math.Abs(cond.Temperatura2 - cond.Temperatura1) < 1e-9)
                    return cond.ResistenciaT1;
                double coef = (cond.ResistenciaT2 - cond.ResistenciaT1) / (cond.Temperatura2 - cond.Temperatura1);
                // Linear in temperature, extrapolating beyond the two points. Example: 0.10 Ω/km
                // at 25 °C and 0.12 at 75 °C give a slope of 0.0004, so 100 °C gives 0.13 Ω/km.
                return cond.ResistenciaT1 + coef * (tc - cond.Temperatura1);
            }

            double p20 = PropriedadesMaterialEletrico.Resistividade20(cond.Material);
            double coefTemp = PropriedadesMaterialEletrico.CoeficienteTemperatura(cond.Material);
            // Resistivity over area, times the stranding factor, times a linear correction from
            // the 20 °C reference using the material coefficient.
            return p20 * 1000.0 / cond.AreaMetalica * FatorEncordoamento * (1 + coefTemp * (tc - TemperaturaReferenciaResistividade));
        }

        private static double CalcularQs(DadosCondutorTermico cond, DadosClimaTermico clima, double dM)
        {
            if (!clima.ConsiderarSol)
                return 0;
            // Example: absorptivity 0.5, 1000 W/m² and a 0.03 m diameter give 15 W/m.
            return cond.AbsortividadeSolar * clima.RadiacaoSolar * dM;
        }

        private static double CalcularQr(DadosCondutorTermico cond, DadosClimaTermico clima, double tc, double dM)
        {
            // Kelvin divided by 100, so the fourth powers stay small; 75 °C becomes 3.48.
            double ti = (tc + 273.0) / 100.0;
            double ta = (clima.TemperaturaAmbiente + 273.0) / 100.0;
            return 17.8 * dM * cond.Emissividade * (Math.Pow(ti, 4) - Math.Pow(ta, 4));
        }

        private static double CalcularQc(DadosCondutorTermico cond, DadosClimaTermico clima, double tc, double dM)
        {
            double delta = tc - clima.TemperaturaAmbiente;
            // A conductor that is not hotter than the air has no convective loss.
            if (delta <= 0)
                return 0;

            // Air density, viscosity and conductivity are evaluated at the mean of conductor and
            // ambient temperatures; density also falls with altitude.
            double tm = (tc + clima.TemperaturaAmbiente) / 2.0;
            double v = clima.VelocidadeVento;
            double alt = clima.Altitude;

            double densidade = ((1.293 - 0.0001525 * alt + 6.379e-9 * alt * alt) / (1 + 0.00367 * tm));
            double viscosidade = 1.458e-06 * Math.Pow(tm + 273.0, 1.5) / (tm + 383.4);
            double condutividadeTermica = 0.02424 + 0.00007477 * tm - 4.407e-9 * tm * tm;

            // Convecção natural
            double pownat = 3.645 * Math.Sqrt(densidade) * Math.Pow(dM, 0.75) * Math.Pow(delta, 1.25);

            // With zero or negative wind only natural convection applies.
            if (v <= 0)
                return pownat;

            double reynolds = dM * densidade * v / viscosidade;
            double anguloRad = clima.AnguloVento * Math.PI / 180.0;
            // Wind-direction factor. At 90° the cosine is 0, cos 180° is −1 and sin 180° is 0, so
            // K = 1.194 − 0.194 = 1.0.
            double K = 1.194 - Math.Cos(anguloRad) + 0.194 * Math.Cos(2 * anguloRad) + 0.368 * Math.Sin(2 * anguloRad);

            double powangulo = (1.010 + 1.35 * Math.Pow(reynolds, 0.52)) * condutividadeTermica * K * delta;
            double powvelocidade = 0.754 * Math.Pow(reynolds, 0.6) * condutividadeTermica * K * delta;

            // The largest of the two forced-convection values and the natural-convection value is
            // used.
            return Math.Max(Math.Max(powangulo, powvelocidade), pownat);
        }
    }
}
