using System.Globalization;
using System.IO;
using System.Text;

namespace JalsaFen
{
    /// <summary>
    /// Parametros do calculo de Vento e Balanco.
    /// </summary>
    public class ParametrosVentoModel
    {
        // Inputs de "Condutor Simples" / "Condutor Multiplo" (termo 1/T1)
        public double Kr { get; set; }   // Coeficiente de Arrasto
        public double N { get; set; }   // Número de Condutores por Fase
        public double Kd { get; set; }   // Desvio dos Isoladores
        // Inputs de "Vento Transversal" (termo 2/T2)
        public double Vb { get; set; }   // Velocidade Base do Vento
        public double Fe { get; set; }   // Fator de Efeito de Rajada
        public double Hm { get; set; }   // Altura maxima do trecho
        public double Tc { get; set; }   // Tempo_Convercao (fator de conversao de tempo)
        public double Alt { get; set; }  // Altura livre (expoente do perfil logaritmico do vento)
        public double Ks { get; set; }   // Ks (coeficiente do decaimento logaritmico da velocidade)
        public double Cxc { get; set; }  // Cxc (coeficiente de arrasto do condutor)
        // Inputs do cálculo de Isoladores
        public double Cxi { get; set; }  // Cxi (coeficiente de arrasto dos isoladores da ancoragem)
        public double NumCabosFase { get; set; }  // Numero de cabos por fase (multiplica a area dos isoladores)
        public double AnguloIncidenciaVento { get; set; }  // Angulo de incidencia do vento sobre os condutores (graus)
        public double AreaIsolador { get; set; }  // Area de referencia do isolador (m2)
        public double NumCircuitos { get; set; }  // Num_Circuitos (numero de circuitos na estrutura)
    }

    /// <summary>
    /// Parâmetros de ENTRADA do cálculo de Vento e Balanço, persistidos
    /// em arquivo na pasta do projeto atual.
    /// </summary>
    public class ParametrosVentoBalancoModel
    {
        /// <summary>Kr — Coeficiente de arrasto dos condutores (-).</summary>
        public double Kr { get; set; }
        /// <summary>N — Número de condutores por fase (-).</summary>
        public double N { get; set; }
        /// <summary>Kd — Coeficiente de arrasto dos isoladores (-).</summary>
        public double Kd { get; set; }
        /// <summary>Vb — Velocidade base do vento (km/h).</summary>
        public double Vb { get; set; }
        /// <summary>Fe — Fator de efeito de rajada (-).</summary>
        public double Fe { get; set; }
        /// <summary>Hm — Altura máxima do trecho acima do solo (m).</summary>
        public double Hm { get; set; }
        /// <summary>Tc — Fator de conversão de unidades/tempo do vento (-).</summary>
        public double Tc { get; set; }
        /// <summary>Altura livre — expoente do perfil logarítmico do vento (-).</summary>
        public double Alt { get; set; }
    }

    public static class ParametrosVentoBalancoService
    {
        /// <summary>
        /// One fixed file per project folder. Saving overwrites the previous values.
        /// </summary>
        private const string NomeArquivo = "ParametrosVentoBalanco.dat";

        public static string CaminhoArquivo(string caminhoProjeto)
            => Path.Combine(caminhoProjeto, NomeArquivo);

        public static bool Existe(string caminhoProjeto)
            => File.Exists(CaminhoArquivo(caminhoProjeto));

        public static void Salvar(string caminhoProjeto, ParametrosVentoBalancoModel p)
        {
            // One key=value per line in invariant culture, matching what Carregar parses.
            var linhas = new[]
            {
                "Kr=" + F(p.Kr),
                "N=" + F(p.N),
                "Kd=" + F(p.Kd),
                "Vb=" + F(p.Vb),
                "Fe=" + F(p.Fe),
                "Hm=" + F(p.Hm),
                "Tc=" + F(p.Tc),
                "Alt=" + F(p.Alt),
            };
            File.WriteAllLines(CaminhoArquivo(caminhoProjeto), linhas, Encoding.UTF8);
        }

        public static ParametrosVentoBalancoModel Carregar(string caminhoProjeto)
        {
            var p = new ParametrosVentoBalancoModel();
            var caminho = CaminhoArquivo(caminhoProjeto);
            // A missing file yields all-zero parameters.
            if (!File.Exists(caminho)) return p;

            foreach (var linha in File.ReadAllLines(caminho, Encoding.UTF8))
            {
                var idx = linha.IndexOf('=');
                // Lines with no '=' or with an empty key are skipped.
                if (idx <= 0) continue;
                var chave = linha[..idx].Trim();
                var val = linha[(idx + 1)..].Trim();
                // Unknown keys are ignored and missing keys stay 0. With a duplicate key, the last
                // line wins.
                switch (chave)
                {
                    case "Kr": p.Kr = D(val); break;
                    case "N": p.N = D(val); break;
                    case "Kd": p.Kd = D(val); break;
                    case "Vb": p.Vb = D(val); break;
                    case "Fe": p.Fe = D(val); break;
                    case "Hm": p.Hm = D(val); break;
                    case "Tc": p.Tc = D(val); break;
                    case "Alt": p.Alt = D(val); break;
                }
            }

            return p;
        }

        private static string F(double v) => v.ToString(CultureInfo.InvariantCulture);
        private static double D(string s)
            => double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
    }

}
