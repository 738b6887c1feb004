using System.IO;

namespace JalsaFen;

// ─────────────────────────────────────────────────────────────────────────────
//  LocacaoService.cs  –  C# 14 / .NET 10
//
//  Calcula VM / VG / VGX para cada estrutura e persiste/recarrega locacao.dat.
//
//  Fórmulas:
//    VM  = (Vs_ant + Vs_prox) / 2
//    c   = H / w
//    XK  = P1 + (P2−P1)/2 − c · ln(sinh2 + √(sinh2² + 1))
//    VG  = distância entre os pontos XK dos vãos adjacentes
//    VGX = idem, com a catenária na temperatura de Vão X
// ─────────────────────────────────────────────────────────────────────────────

/// <summary>Serviço de cálculo de locação global (VM/VG/VGX) e persistência.</summary>
public static class LocacaoService
{
    private const double TolProg = 0.5;

    private static readonly System.Globalization.CultureInfo Inv =
        System.Globalization.CultureInfo.InvariantCulture;

    // ── Cálculo principal ────────────────────────────────────────────────////

    /// <summary>
    /// Mescla estruturas de todos os tramos, deduplicando em progressiva ± 0.5 m.
    /// Ordena por progressiva.
    /// </summary>
    public static List<EstruturaGlobal> Mesclar(List<TramoLocado> tramos,
        string caminhoProjeto, double? tempVgX = null)
    {
        if (tramos.Count == 0)
            return [];

        // Coleta todas as estruturas de todos os tramos
        var todas = tramos
            .SelectMany(t => t.Estruturas.Select(e => (Est: e, Tramo: t)))
            .OrderBy(x => x.Est.Progressiva)
            .ToList();

        // Deduplica: mesma progressiva (±0.5m) → mantém a primeira
        var unicas = new List<(double Prog, EstruturaLocada Est, TramoLocado Tramo)>();
        foreach (var (est, tramo) in todas)
        {
            // Each structure is compared only with the last one kept. For 0, 0.4, 0.8, the 0.4 is
            // dropped but 0.8 is kept. Because OrderBy is stable, among tied progressives the
            // structure from the earlier tramo wins.
            if (unicas.Count > 0 &&
                Math.Abs(unicas[^1].Prog - est.Progressiva) < TolProg)
                continue;
            unicas.Add((est.Progressiva, est, tramo));
        }

        int n = unicas.Count;

        // Helper local: VG para cada estrutura dado um vetor xk
        // VG[i] = distância entre os pontos XK dos vãos adjacentes
        // unicas[i].Prog < unicas[i+1].Prog strictly (dedup eliminou duplicatas < TolProg)
        double[] CalcularVgs(double[] xk)
        {
            var result = new double[n];
            for (int i = 0; i < n; i++)
            {
                bool temAnt  = i > 0;
                bool temProx = i < n - 1;
                double ownProg = unicas[i].Prog;
                // Interior structures use the XK of both adjacent spans. The first and last
                // structures use their own progressive in place of the missing neighbour. For
                // progressives 0, 100, 200 with XK at 50 and 150, VG is 50, 100, 50. A lone
                // structure gets NaN.
                result[i] = (temAnt, temProx) switch
                {
                    (true,  true)  => xk[i] - xk[i - 1],   // middle
                    (true,  false) => ownProg - xk[i - 1],  // última
                    (false, true)  => xk[i]   - ownProg,    // primeira
                    _              => double.NaN             // único
                };
            }
            return result;
        }

        if (n == 0)
            return [];

        // ── VM: meio do vão entre estruturas adjacentes ───────────────────────
        var vm = new double[n];
        for (int i = 0; i < n; i++)
        {
            // VM is half the sum of the adjacent spans, and end structures get half of their
            // single span. For 0, 100, 250 this gives VM = 50, 125, 75.
            double dist = 0;
            if (i > 0) dist += unicas[i].Prog - unicas[i - 1].Prog;
            if (i < n - 1) dist += unicas[i + 1].Prog - unicas[i].Prog;
            vm[i] = dist / 2.0;
        }

        // ── Classifica vãos (Atirantado / Reduzido) ───────────────────────────
        var xk = new double[Math.Max(0, n - 1)];
        var xkVgX = new double[Math.Max(0, n - 1)];

        for (int i = 0; i < n - 1; i++)
        {
            var e1 = unicas[i].Est;
            var e2 = unicas[i + 1].Est;
            double meioVao = (e1.Progressiva + e2.Progressiva) / 2;

            // Helper: computa XK para um temp dado (ou retorna o meio do vão se tramo/crit indisponível)
            double ComputarXK(double? temp) // local-helper
            {
                // A match needs both ends to be consecutive structures of one tramo. A span
                // joining two tramos falls back to the mid-span.
                var tramoVao = EncontrarTramoDoVao(tramos, e1.Progressiva, e2.Progressiva);
                if (tramoVao == null) return meioVao; // sem dados → point load

                var (H, w) = CarregarCatenaria(tramoVao.Criterio, caminhoProjeto, temp);

                // Non-positive H or w means the criterion or cable data is missing, and would also
                // make c invalid.
                if (H <= 0 || w <= 0) return meioVao; // sem dados → point load

                return CalcularXK(
                    e1.Progressiva, e1.CotaTerreno + e1.AlturaUtil,
                    e2.Progressiva, e2.CotaTerreno + e2.AlturaUtil,
                    H / w);
            }

            xk[i] = ComputarXK(null);
            // Without tempVgX the array stays NaN and is never read, because vgxArr is null and
            // VGX becomes NaN.
            xkVgX[i] = tempVgX.HasValue ? ComputarXK(tempVgX) : double.NaN;
        }

        // ── VG / VGX = distância entre os pontos XK adjacentes ───────────────
        var vgArr = CalcularVgs(xk);
        var vgxArr = tempVgX.HasValue ? CalcularVgs(xkVgX) : null;

        // ── Monta lista final ─────────────────────────────────────────────────
        var resultado = new List<EstruturaGlobal>(n);
        for (int i = 0; i < n; i++)
        {
            resultado.Add(new EstruturaGlobal
            {
                Estrutura = unicas[i].Est,
                NomeTramo = unicas[i].Tramo.NomeTramo,
                VM = vm[i],
                VG = vgArr[i],
                VGX = vgxArr != null ? vgxArr[i] : double.NaN,
                Vao = i < n - 1 ? unicas[i + 1].Prog - unicas[i].Prog : 0,
            });
        }

        return resultado;
    }

    // ── Persistência ─────────────────────────────────────────────────────────

    /// <summary>Salva locacao.dat em Tramos/.</summary>
    public static void Salvar(string caminhoProjeto, List<EstruturaGlobal> locacao)
    {
        var dir = Path.Combine(caminhoProjeto, "Tramos");
        Directory.CreateDirectory(dir);

        var caminho = Path.Combine(dir, "locacao.dat");
        using var sw = new StreamWriter(caminho, false, System.Text.Encoding.UTF8);

        // Column order must match the indices read in Carregar, which skips this header and needs
        // at least 9 fields. VGX is not written.
        sw.WriteLine("Num|Tipo|Progressiva|Cota|AltUtil|VM|VG|Vao|Tramo");
        foreach (var eg in locacao)
        {
            var e = eg.Estrutura;
            sw.WriteLine(string.Join('|',
                e.Numero,
                e.Tipo,
                e.Progressiva.ToString("F3", Inv),
                e.CotaTerreno.ToString("F3", Inv),
                e.AlturaUtil.ToString("F3", Inv),
                double.IsNaN(eg.VM) ? "" : eg.VM.ToString("F2", Inv),
                double.IsNaN(eg.VG) ? "" : eg.VG.ToString("F2", Inv),
                eg.Vao == 0 ? "" : eg.Vao.ToString("F3", Inv),
                eg.NomeTramo));
        }
    }

    /// <summary>Carrega locacao.dat.</summary>
    public static List<EstruturaGlobal> Carregar(string caminhoProjeto,
        List<TramoLocado> tramos)
    {
        var caminho = Path.Combine(caminhoProjeto, "Tramos", "locacao.dat");
        if (!File.Exists(caminho)) return [];

        // map progressiva→(UtmX,UtmY) dos tramos locados
        var mapaUtm = new Dictionary<long, (double X, double Y)>();
        foreach (var tramo in tramos)
            foreach (var e in tramo.Estruturas)
            {
                // The key is progressive in millimetres, matching the F3 precision written by
                // Salvar, so reloaded rows hit the same key. TryAdd keeps the first tramo's
                // coordinates for a shared progressive.
                long key = (long)Math.Round(e.Progressiva * 1000);
                mapaUtm.TryAdd(key, (e.UtmX, e.UtmY));
            }

        var resultado = new List<EstruturaGlobal>();
        bool primeira = true;

        foreach (var linha in File.ReadAllLines(caminho,
            System.Text.Encoding.UTF8))
        {
            if (primeira) { primeira = false; continue; }
            if (string.IsNullOrWhiteSpace(linha)) continue;

            var p = linha.Split('|');
            if (p.Length < 9) continue;

            // An unparseable progressive becomes 0.
            double prog = double.TryParse(p[2], System.Globalization.NumberStyles.Any, Inv, out var _pr) ? _pr : 0;
            // An unmatched progressive leaves UTM at (0, 0).
            mapaUtm.TryGetValue((long)Math.Round(prog * 1000), out var utm);

            var est = new EstruturaLocada
            {
                Numero = int.TryParse(p[0], out var pn) ? pn : 0,
                Tipo = p[1],
                Progressiva = prog,
                CotaTerreno = double.TryParse(p[3], System.Globalization.NumberStyles.Any, Inv, out var _ct) ? _ct : 0,
                AlturaUtil = double.TryParse(p[4], System.Globalization.NumberStyles.Any, Inv, out var _au) ? _au : 0,
                UtmX = utm.X,
                UtmY = utm.Y,
            };

            resultado.Add(new EstruturaGlobal
            {
                Estrutura = est,
                NomeTramo = p[8],
                VM = string.IsNullOrEmpty(p[5]) ? double.NaN : double.TryParse(p[5], System.Globalization.NumberStyles.Any, Inv, out var _vm) ? _vm : double.NaN,
                VG = string.IsNullOrEmpty(p[6]) ? double.NaN : double.TryParse(p[6], System.Globalization.NumberStyles.Any, Inv, out var _vg) ? _vg : double.NaN,
                Vao = string.IsNullOrEmpty(p[7]) ? 0 : double.TryParse(p[7], System.Globalization.NumberStyles.Any, Inv, out var _va) ? _va : 0,
            });
        }

        return resultado;
    }

    // ── Helpers ──────────────────────────────────────────────────────────////

    private static TramoLocado? EncontrarTramoDoVao(
        List<TramoLocado> tramos, double p1, double p2)
    {
        foreach (var tramo in tramos)
        {
            // Sorts a copy, so the tramo's own list keeps its order.
            var ordenadas = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            for (int i = 0; i < ordenadas.Count - 1; i++)
            {
                if (Math.Abs(ordenadas[i].Progressiva - p1) < TolProg
                 && Math.Abs(ordenadas[i + 1].Progressiva - p2) < TolProg)
                    return tramo;
            }
        }
        return null;
    }

    /// <summary>
    /// Carrega H (tração final) e w (peso do cabo) do critério, com temperatura opcional.
    /// </summary>
    private static (double H, double w) CarregarCatenaria(
        string nomeCrit, string caminho, double? tempPlotacaoOverride = null)
    {
        if (string.IsNullOrEmpty(nomeCrit) || string.IsNullOrEmpty(caminho)) return (0, 0);

        var crit = CriterioService.Carregar(caminho, nomeCrit);
        if (crit == null) return (0, 0);

        var cabo = CaboCatalogo.Carregar().FirstOrDefault(c => c.Nome == crit.CaboSelecionado);
        if (cabo == null || cabo.Peso <= 0) return (0, 0);

        // Aplica temperatura efetiva
        if (tempPlotacaoOverride.HasValue)
            crit = crit.ComTempPlotacao(tempPlotacaoOverride.Value);

        var cat = CalculoTracao.Calcular(crit, cabo);
        return (cat.HFinal, cabo.Peso);
    }

    /// <summary>
    /// CalculaFlecha: calcula XK (ponto baixo da catenária).
    /// c = H / w.
    /// XK = P1 + (P2−P1)/2 − c·ln(sinh2 + √(sinh2² + 1))
    /// </summary>
    private static double CalcularXK(
        double p1, double h1, double p2, double h2, double c)
    {
        double d = p2 - p1;
        double dh = h2 - h1;

        // sinh(d / (2c)) — zero-guard: só divide se sinh ≠ 0
        double sinhHalf = Math.Sinh(d / (2 * c));
        // When d/(2c) is near zero (coincident ends), the division is skipped and sinh2 = 0, which
        // puts XK at the mid-span.
        double sinh2 = Math.Abs(sinhHalf) > 1e-12 ? dh / (2 * c * sinhHalf) : 0;

        // ln(x + √(x² + 1)) is asinh(x), so XK is the mid-span shifted by c·asinh(sinh2). With
        // equal heights dh = 0, sinh2 = 0 and ln(1) = 0, so XK lands exactly on the mid-span. A
        // higher h2 gives sinh2 > 0, which moves XK toward p1.
        return p1 + d / 2 - c * Math.Log(sinh2 + Math.Sqrt(sinh2 * sinh2 + 1));
    }
}
