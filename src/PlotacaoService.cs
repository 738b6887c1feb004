/*
 * Saves and loads a line section's plotting data as a pipe-delimited UTF-8 text file in a "Tramos"
 * subfolder of the project folder, one file per section name. Salvar writes a [TRAMO] block of
 * key=value lines, an [ESTRUTURAS] block with one 19-field row per structure, and an [ESFERAS]
 * block of rows tagged PR1 or PR2. Carregar reads the same layout back line by line, using two
 * flags to track the current section. CaminhoArquivo is the one place that builds the file path,
 * so saving, loading and deleting agree on it. ListarNomes and CarregarTodos enumerate the
 * folder's .dat files, skipping one named "locacao".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JalsaFen;

/// <summary>
/// Lê e grava os arquivos de plotação (.dat) na pasta "Tramos" dentro da pasta do projeto.
/// Formato: texto delimitado por pipe — cabeçalho com metadados e uma linha por estrutura.
/// </summary>
public static class PlotacaoService
{
    private const string PastaTramos = "Tramos";
    /// <summary>
    /// Invariant culture keeps '.' as the decimal point on both write and read, so a file saved
    /// under one system locale parses the same under another.
    /// </summary>
    private static readonly CultureInfo CI = CultureInfo.InvariantCulture;

    /// <summary>
    /// Example: project "C:\p" and section "T1" give "C:\p\Tramos\T1.dat" on Windows.
    /// </summary>
    public static string CaminhoArquivo(string caminhoProjeto, string nomeTramo) =>
        Path.Combine(caminhoProjeto, PastaTramos, nomeTramo + ".dat");

    // ── Gravar ────────────────────────────────────────────────────────────────

    public static void Salvar(
        string caminhoProjeto, string nomeTramo,
        string criterio,
        IEnumerable<EstruturaLocada> estruturas,
        string criterioPR1 = "", string criterioPR2 = "", string criterioCirc2 = "",
        double? tracaoManual = null, double? tracaoManualCirc2 = null,
        double? tracaoManualPR1 = null, double? tracaoManualPR2 = null,
        IEnumerable<EsferaSinalizacao>? esferasPR1 = null,
        IEnumerable<EsferaSinalizacao>? esferasPR2 = null)
    {
        // CreateDirectory does nothing when the folder already exists, so the first save creates
        // it and later saves are unaffected.
        Directory.CreateDirectory(Path.Combine(caminhoProjeto, PastaTramos));

        // Passing false replaces any existing file completely, and the using declaration flushes
        // and closes the writer when the method ends.
        using var w = new StreamWriter(CaminhoArquivo(caminhoProjeto, nomeTramo), false, System.Text.Encoding.UTF8);

        w.WriteLine("[TRAMO]");
        w.WriteLine($"Nome={nomeTramo}");
        w.WriteLine($"Criterio={criterio}");
        w.WriteLine($"CriterioCirc2={criterioCirc2}");
        w.WriteLine($"CriterioPR1={criterioPR1}");
        w.WriteLine($"CriterioPR2={criterioPR2}");
        // A null override is written as an empty value, and Carregar's TryParse then fails on the
        // empty text and restores null, so "no override" survives a round trip. A value of 1234.5
        // is written as "1234.5000".
        w.WriteLine($"TracaoManual={tracaoManual?.ToString("F4", CI) ?? ""}");
        w.WriteLine($"TracaoManualCirc2={tracaoManualCirc2?.ToString("F4", CI) ?? ""}");
        w.WriteLine($"TracaoManualPR1={tracaoManualPR1?.ToString("F4", CI) ?? ""}");
        w.WriteLine($"TracaoManualPR2={tracaoManualPR2?.ToString("F4", CI) ?? ""}");
        w.WriteLine();

        w.WriteLine("[ESTRUTURAS]");
        foreach (var s in estruturas)
        {
            // The field order here is the file format, because Carregar reads each field by
            // position; any reordering or insertion must be mirrored there. UTM coordinates get
            // three decimals and other numbers four, and CircuitoDuplo is written as "1" or "0".
            w.WriteLine(string.Join("|", new[]
            {
                s.Numero.ToString(CI),
                s.Tipo,
                s.AlturaUtil.ToString("F4", CI),
                s.DistF3PR2.ToString("F4", CI),
                s.DistF3PR1.ToString("F4", CI),
                s.DistF2F3.ToString("F4", CI),
                s.DistF1F2.ToString("F4", CI),
                s.Progressiva.ToString("F4", CI),
                s.CotaTerreno.ToString("F4", CI),
                s.UtmX.ToString("F3", CI),
                s.UtmY.ToString("F3", CI),
                s.AlturaTotalPoste.ToString("F4", CI),
                s.CargaPoste.ToString("F4", CI),
                s.DistLateralPR2PR3.ToString("F4", CI),
                s.DistLateralFase3.ToString("F4", CI),
                s.DistLateralFase2.ToString("F4", CI),
                s.DistLateralFase1.ToString("F4", CI),
                s.ComprimentoIsolador.ToString("F4", CI),
                s.CircuitoDuplo ? "1" : "0"
            }));
        }

        w.WriteLine();
        w.WriteLine("[ESFERAS]");
        // A null sphere list writes no rows, which leaves the [ESFERAS] header with nothing under
        // it.
        foreach (var e in esferasPR1 ?? Enumerable.Empty<EsferaSinalizacao>())
            w.WriteLine(string.Join("|", new[] { "PR1", e.Progressiva.ToString("F4", CI), e.Peso.ToString("F4", CI), e.Diametro.ToString("F4", CI) }));
        foreach (var e in esferasPR2 ?? Enumerable.Empty<EsferaSinalizacao>())
            w.WriteLine(string.Join("|", new[] { "PR2", e.Progressiva.ToString("F4", CI), e.Peso.ToString("F4", CI), e.Diametro.ToString("F4", CI) }));
    }

    // ── Carregar ──────────────────────────────────────────────────────────────

    public static TramoLocado? Carregar(string caminhoProjeto, string nomeTramo)
    {
        var caminho = CaminhoArquivo(caminhoProjeto, nomeTramo);
        if (!File.Exists(caminho)) return null;

        string nome = "", criterio = "", criterioCirc2 = "", criterioPR1 = "", criterioPR2 = "";
        double? tracaoManual = null, tracaoManualCirc2 = null, tracaoManualPR1 = null, tracaoManualPR2 = null;
        var estruturas = new List<EstruturaLocada>();
        var esferasPR1 = new List<EsferaSinalizacao>();
        var esferasPR2 = new List<EsferaSinalizacao>();
        bool secaoEstruturas = false, secaoEsferas = false;

        // The whole file is read into memory and then scanned once from top to bottom.
        foreach (var linha in File.ReadAllLines(caminho, System.Text.Encoding.UTF8))
        {
            // Section headers only switch the two flags. The key=value prefixes below are matched
            // in every section, not just under [TRAMO].
            if (linha == "[TRAMO]") { secaoEstruturas = false; secaoEsferas = false; continue; }
            if (linha == "[ESTRUTURAS]") { secaoEstruturas = true; secaoEsferas = false; continue; }
            if (linha == "[ESFERAS]") { secaoEstruturas = false; secaoEsferas = true; continue; }

            // Each Substring offset is the length of its prefix, e.g. 12 for "CriterioPR1=".
            // "Criterio=" cannot match a "CriterioCirc2=" line, because their ninth characters
            // differ.
            if (linha.StartsWith("Nome=")) { nome = linha.Substring(5); continue; }
            if (linha.StartsWith("CriterioCirc2=")) { criterioCirc2 = linha.Substring(14); continue; }
            if (linha.StartsWith("Criterio="))     { criterio     = linha.Substring(9);  continue; }
            if (linha.StartsWith("CriterioPR1=")) { criterioPR1 = linha.Substring(12); continue; }
            if (linha.StartsWith("CriterioPR2=")) { criterioPR2 = linha.Substring(12); continue; }
            // An empty or unparseable value yields null, the same as an absent override.
            if (linha.StartsWith("TracaoManualCirc2=")) { tracaoManualCirc2 = double.TryParse(linha.Substring(18), System.Globalization.NumberStyles.Any, CI, out double v8) ? v8 : (double?)null; continue; }
            if (linha.StartsWith("TracaoManualPR1="))   { tracaoManualPR1   = double.TryParse(linha.Substring(16), System.Globalization.NumberStyles.Any, CI, out double v9) ? v9 : (double?)null; continue; }
            if (linha.StartsWith("TracaoManualPR2="))   { tracaoManualPR2   = double.TryParse(linha.Substring(16), System.Globalization.NumberStyles.Any, CI, out double v10) ? v10 : (double?)null; continue; }
            if (linha.StartsWith("TracaoManual=")) { tracaoManual = double.TryParse(linha.Substring(13), System.Globalization.NumberStyles.Any, CI, out double v) ? v : (double?)null; continue; }

            // This skips the blank separator lines that Salvar writes before the row parsing
            // below.
            if (string.IsNullOrWhiteSpace(linha)) continue;

            // A sphere row needs at least four fields, and each number falls back to 0 if it
            // cannot be parsed. A tag other than PR1 or PR2 drops the row.
            if (secaoEsferas)
            {
                var c = linha.Split('|');
                if (c.Length >= 4)
                {
                    var esf = new EsferaSinalizacao
                    {
                        Progressiva = double.TryParse(c[1], NumberStyles.Any, CI, out double ev) ? ev : 0,
                        Peso        = double.TryParse(c[2], NumberStyles.Any, CI, out double ew) ? ew : 0,
                        Diametro    = double.TryParse(c[3], NumberStyles.Any, CI, out double ed) ? ed : 0,
                    };
                    if      (c[0] == "PR1") esferasPR1.Add(esf);
                    else if (c[0] == "PR2") esferasPR2.Add(esf);
                }
                // Continuing here keeps sphere rows from ever being parsed as structure rows.
                continue;
            }

            // Lines outside [ESTRUTURAS], such as unknown keys in the header, are ignored.
            if (!secaoEstruturas || string.IsNullOrWhiteSpace(linha)) continue;
            var p = linha.Split('|');
            // The first nine fields are required. Rows with 9 to 18 fields still load, with the
            // missing trailing numbers set to 0 and CircuitoDuplo set to false; for example, a
            // 9-field row loads with UtmX = 0.
            if (p.Length < 9) continue;
            // CircuitoDuplo is true only when field 18, after trimming, is exactly "1".
            estruturas.Add(new EstruturaLocada
            {
                Numero          = int.TryParse(p[0], out int num) ? num : 0,
                Tipo            = p[1],
                AlturaUtil      = double.TryParse(p[2], NumberStyles.Any, CI, out double au) ? au : 0,
                DistF3PR2       = double.TryParse(p[3], NumberStyles.Any, CI, out double f3) ? f3 : 0,
                DistF3PR1       = double.TryParse(p[4], NumberStyles.Any, CI, out double f1) ? f1 : 0,
                DistF2F3        = double.TryParse(p[5], NumberStyles.Any, CI, out double f23) ? f23 : 0,
                DistF1F2        = double.TryParse(p[6], NumberStyles.Any, CI, out double f12) ? f12 : 0,
                Progressiva     = double.TryParse(p[7], NumberStyles.Any, CI, out double pr) ? pr : 0,
                CotaTerreno     = double.TryParse(p[8], NumberStyles.Any, CI, out double ct) ? ct : 0,
                UtmX            = p.Length > 9  && double.TryParse(p[9],  NumberStyles.Any, CI, out double ux) ? ux : 0,
                UtmY            = p.Length > 10 && double.TryParse(p[10], NumberStyles.Any, CI, out double uy) ? uy : 0,
                AlturaTotalPoste     = p.Length > 11 && double.TryParse(p[11], NumberStyles.Any, CI, out double at) ? at : 0,
                CargaPoste           = p.Length > 12 && double.TryParse(p[12], NumberStyles.Any, CI, out double cp) ? cp : 0,
                DistLateralPR2PR3    = p.Length > 13 && double.TryParse(p[13], NumberStyles.Any, CI, out double dl1) ? dl1 : 0,
                DistLateralFase3     = p.Length > 14 && double.TryParse(p[14], NumberStyles.Any, CI, out double dl3) ? dl3 : 0,
                DistLateralFase2     = p.Length > 15 && double.TryParse(p[15], NumberStyles.Any, CI, out double dl2) ? dl2 : 0,
                DistLateralFase1     = p.Length > 16 && double.TryParse(p[16], NumberStyles.Any, CI, out double dl4) ? dl4 : 0,
                ComprimentoIsolador  = p.Length > 17 && double.TryParse(p[17], NumberStyles.Any, CI, out double ci) ? ci : 0,
                CircuitoDuplo        = p.Length > 18 && p[18].Trim() == "1",
            });
        }

        // NomeTramo comes from the Nome= line rather than the nomeTramo argument, and stays empty
        // if the file has no such line.
        return new TramoLocado
        {
            NomeTramo = nome, Criterio = criterio, CriterioCirc2 = criterioCirc2,
            CriterioPR1 = criterioPR1, CriterioPR2 = criterioPR2,
            Estruturas = estruturas, TracaoManualOverride = tracaoManual,
            TracaoManualOverrideCirc2 = tracaoManualCirc2,
            TracaoManualOverridePR1 = tracaoManualPR1,
            TracaoManualOverridePR2 = tracaoManualPR2,
            EsferasPR1 = esferasPR1, EsferasPR2 = esferasPR2
        };
    }

    // ── Listar todos os tramos salvos na pasta ────────────────────────────────

    public static List<string> ListarNomes(string caminhoProjeto)
    {
        var pasta = Path.Combine(caminhoProjeto, PastaTramos);
        // A missing Tramos folder gives an empty list instead of an exception.
        if (!Directory.Exists(pasta)) return new List<string>();

        // The "locacao" exclusion is an exact, case-sensitive match. Names are ordered with the
        // default string comparer.
        return Directory.GetFiles(pasta, "*.dat")
            .Select(Path.GetFileNameWithoutExtension)
            .Where(n => n != null && n != "locacao")
            .Select(n => n!)
            .OrderBy(n => n)
            .ToList();
    }

    public static void Excluir(string caminhoProjeto, string nomeTramo)
    {
        var caminho = CaminhoArquivo(caminhoProjeto, nomeTramo);
        // A missing file is ignored silently, so deleting twice is harmless.
        if (File.Exists(caminho)) File.Delete(caminho);
    }

    /// <summary>Carrega todos os tramos salvos na pasta do projeto.</summary>
    public static List<TramoLocado> CarregarTodos(string caminhoProjeto)
    {
        var resultado = new List<TramoLocado>();
        foreach (var nome in ListarNomes(caminhoProjeto))
        {
            // Each call re-reads its file from disk. A null result, for example when a file
            // disappears between listing and loading, is skipped rather than added.
            var t = Carregar(caminhoProjeto, nome);
            if (t != null) resultado.Add(t);
        }
        return resultado;
    }
}
