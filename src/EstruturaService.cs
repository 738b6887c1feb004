/*
 * Stores EstruturaModel objects as text files in an "Estrutura" subfolder of a project path, one
 * key=value line per field. Salvar builds the file name from Tipo plus a digits-only extension, so
 * two models with the same Tipo and the same digits write to the same file and the later one
 * replaces the earlier. ListarArquivos returns the paths in that folder, and Carregar turns one
 * path back into a model. The folder layout is the only thing the methods share.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalsaFen
{
    public static class EstruturaService
    {
        private static string PastaEstruturas(string caminhoProjeto)
            => Path.Combine(caminhoProjeto, "Estrutura");

        /// <summary>
        /// Keeps only the characters char.IsDigit accepts (any Unicode decimal digit) and cuts to
        /// four: "10.5" gives "105", "12.345" gives "1234", and text with no digits gives "".
        /// </summary>
        public static string GerarExtensao(string alturaUtil)
        {
            string digits = new string(alturaUtil.Where(char.IsDigit).ToArray());
            if (digits.Length > 4) digits = digits[..4];
            return digits;
        }

        /// <summary>
        /// The flag picks which field feeds the extension: Tipo "N3" with AlturaUtil "10.5" gives
        /// "&lt;projeto&gt;\Estrutura\N3.105".
        /// </summary>
        private static string CaminhoArquivo(string caminhoProjeto, EstruturaModel e, bool usarAlturaTotalParaExtensao = false)
        {
            string extensao = GerarExtensao(usarAlturaTotalParaExtensao ? e.AlturaTotalPoste : e.AlturaUtil);
            return Path.Combine(PastaEstruturas(caminhoProjeto), $"{e.Tipo}.{extensao}");
        }

        /// <summary>
        /// Creates the folder first so the write cannot fail on a missing directory;
        /// File.WriteAllLines replaces any existing file of the same name.
        /// </summary>
        public static void Salvar(string caminhoProjeto, EstruturaModel e, bool usarAlturaTotalParaExtensao = false)
        {
            Directory.CreateDirectory(PastaEstruturas(caminhoProjeto));
            // Every key written here has a matching case in Carregar, so a saved model loads back
            // with the same values.
            string[] linhas = [
                $"Tipo={e.Tipo}",
                $"AlturaUtil={e.AlturaUtil}",
                $"Formacao={e.Formacao}",
                $"AlturaTotalPoste={e.AlturaTotalPoste}",
                $"CargaPoste={e.CargaPoste}",
                $"EngastamentoPoste={e.EngastamentoPoste}",
                $"ComprimentoIsolador={e.ComprimentoIsolador}",
                $"TopoFaceA={e.TopoFaceA}",
                $"BaseFaceA={e.BaseFaceA}",
                $"TopoFaceB={e.TopoFaceB}",
                $"BaseFaceB={e.BaseFaceB}",
                $"DistF3PR2={e.DistF3PR2}",
                $"DistF3PR1={e.DistF3PR1}",
                $"DistF2F3={e.DistF2F3}",
                $"DistF1F2={e.DistF1F2}",
                $"DistLateralPR2PR3={e.DistLateralPR2PR3}",
                $"DistLateralFase3={e.DistLateralFase3}",
                $"DistLateralFase2={e.DistLateralFase2}",
                $"DistLateralFase1={e.DistLateralFase1}",
                $"CircuitoDuplo={(e.EhCircuitoDuplo ? "SIM" : "Não")}",
                $"MenorAngulo={e.MenorAngulo}",
                $"MaiorAngulo={e.MaiorAngulo}",
                $"VaoMedioMenorAngulo={e.VaoMedioMenorAngulo}",
                $"VaoMedioMaiorAngulo={e.VaoMedioMaiorAngulo}",
                $"VaoGravanteMenorAngulo={e.VaoGravanteMenorAngulo}",
                $"VaoGravanteMaiorAngulo={e.VaoGravanteMaiorAngulo}",
                $"CustoEstrutura={e.CustoEstrutura}",
                $"VaoGravanteMinimo={e.VaoGravanteMinimo}"
            ];
            File.WriteAllLines(CaminhoArquivo(caminhoProjeto, e, usarAlturaTotalParaExtensao), linhas);
        }

        public static EstruturaModel? Carregar(string caminhoArquivo)
        {
            if (!File.Exists(caminhoArquivo)) return null;
            var m = new EstruturaModel();
            foreach (string linha in File.ReadAllLines(caminhoArquivo))
            {
                // Splits on the first '=', so a value may itself contain '='.
                int sep = linha.IndexOf('=');
                // Lines without '=' are skipped, not treated as errors.
                if (sep < 0) continue;
                var key = linha[..sep];
                var val = linha[(sep + 1)..];
                // Keys match exactly, case-sensitive and untrimmed, so "Tipo = x" is ignored;
                // unknown keys are ignored, and when a key repeats the last line wins. Keys absent
                // from the file keep the model defaults.
                switch (key)
                {
                    case "Tipo":            m.Tipo            = val; break;
                    case "AlturaUtil":      m.AlturaUtil      = val; break;
                    case "Formacao":        m.Formacao        = val; break;
                    case "AlturaTotalPoste":     m.AlturaTotalPoste     = val; break;
                    case "CargaPoste":          m.CargaPoste           = val; break;
                    case "EngastamentoPoste":    m.EngastamentoPoste    = val; break;
                    case "ComprimentoIsolador": m.ComprimentoIsolador  = val; break;
                    case "TopoFaceA":       m.TopoFaceA       = val; break;
                    case "BaseFaceA":       m.BaseFaceA       = val; break;
                    case "TopoFaceB":       m.TopoFaceB       = val; break;
                    case "BaseFaceB":       m.BaseFaceB       = val; break;
                    case "DistF3PR2":       m.DistF3PR2       = val; break;
                    case "DistF3PR1":       m.DistF3PR1       = val; break;
                    case "DistF2F3":        m.DistF2F3        = val; break;
                    case "DistF1F2":        m.DistF1F2        = val; break;
                    case "DistLateralPR2PR3": m.DistLateralPR2PR3 = val; break;
                    case "DistLateralFase3":  m.DistLateralFase3  = val; break;
                    case "DistLateralFase2":  m.DistLateralFase2  = val; break;
                    case "DistLateralFase1":  m.DistLateralFase1  = val; break;
                    case "CircuitoDuplo":     m.CircuitoDuplo     = val; break;
                    case "MenorAngulo":            m.MenorAngulo            = val; break;
                    case "MaiorAngulo":            m.MaiorAngulo            = val; break;
                    case "VaoMedioMenorAngulo":    m.VaoMedioMenorAngulo    = val; break;
                    case "VaoMedioMaiorAngulo":    m.VaoMedioMaiorAngulo    = val; break;
                    case "VaoGravanteMenorAngulo": m.VaoGravanteMenorAngulo = val; break;
                    case "VaoGravanteMaiorAngulo": m.VaoGravanteMaiorAngulo = val; break;
                    case "CustoEstrutura":    m.CustoEstrutura    = val; break;
                    case "VaoGravanteMinimo": m.VaoGravanteMinimo = val; break;
                }
            }
            return m;
        }

        public static List<string> ListarArquivos(string caminhoProjeto)
        {
            string pasta = PastaEstruturas(caminhoProjeto);
            // A missing folder yields an empty list instead of an exception.
            if (!Directory.Exists(pasta)) return [];
            // Returns full paths of all files regardless of extension, sorted with the default
            // string comparer, which is culture-sensitive.
            return Directory.GetFiles(pasta).OrderBy(f => f).ToList();
        }
    }
}
