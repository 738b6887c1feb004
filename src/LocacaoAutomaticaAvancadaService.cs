/*
 * Places structures along a profile between a fixed start and end by a least-cost search over
 * nodes, each a pair of a position and a candidate structure. Deflection vertices take anchor
 * candidates and grid points every passoBusca take suspension candidates. LocarLinhaInteira builds
 * the nodes and runs the search through melhor and Relaxar. It then rebuilds the cheapest path and
 * turns it into EstruturaLocada records with swing results and an optional log. Finally it
 * rechecks each section between anchors with the tension of that section's real ruling span.
 * XVertice gives the catenary low point that the weight span depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalsaFen;

/// <summary>
/// Locação automática avançada: programação dinâmica sobre as posições do perfil
/// (a cada "passo de busca", mais os vértices de deflexão), procurando a linha de
/// menor custo entre a estrutura inicial e a final. Ancoragem nos vértices,
/// suspensão nas demais posições. Cada vão atende Distância Cabo-Solo e Distância
/// a Obstáculos; cada estrutura, seus limites de vão médio/gravante e, na
/// suspensão, o ângulo de balanço.
/// </summary>
public static class LocacaoAutomaticaAvancadaService
{
    private const double Tol = 1e-6;

    /// <summary>
    /// Text fields are converted through V, so a blank or unparsable value becomes 0.
    /// </summary>
    public static CandidatoAvancado ParaCandidatoAvancado(EstruturaModel m) => new(
        m.Tipo, V(m.AlturaUtil), V(m.DistF1F2), V(m.DistF2F3), V(m.DistF3PR1), V(m.DistF3PR2),
        V(m.AlturaTotalPoste), V(m.CargaPoste), V(m.ComprimentoIsolador),
        V(m.DistLateralFase1), V(m.DistLateralFase2), V(m.DistLateralFase3), V(m.DistLateralPR2PR3),
        m.EhCircuitoDuplo, V(m.CustoEstrutura),
        V(m.MenorAngulo), V(m.MaiorAngulo), V(m.VaoMedioMenorAngulo), V(m.VaoMedioMaiorAngulo),
        V(m.VaoGravanteMenorAngulo), V(m.VaoGravanteMaiorAngulo), V(m.VaoGravanteMinimo));

    private static double V(string s) => LimitesEstruturaService.TryParseNum(s, out double v) ? v : 0;

    public static LocacaoAvancadaResultado LocarLinhaInteira(
        PerfilData perfil,
        CriterioModel criterio,
        CaboModel cabo,
        ParametrosVentoBalancoModel parametrosVento,
        double distCaboSolo,
        double vaoBasicoEstimado,
        PontoFixoAvancado estruturaInicial,
        int numeroInicial,
        PontoFixoAvancado estruturaFinal,
        List<CandidatoAvancado> candidatosSuspensao,
        List<CandidatoAvancado> candidatosAncoragem,
        double passoBusca,
        List<CorObstaculo> tabelaObstaculos,
        bool gerarLog,
        IProgress<double> progresso)
    {
        // The catenary parameter below divides the tension by Peso, so a zero weight is rejected
        // here.
        if (cabo.Peso <= 0)
            return LocacaoAvancadaResultado.Falha("Cabo do critério selecionado é inválido (peso unitário zero).");
        double p0 = estruturaInicial.Ponto.Progressiva, pf = estruturaFinal.Ponto.Progressiva;
        if (p0 >= pf)
            return LocacaoAvancadaResultado.Falha("O ponto final precisa ser à vante do ponto inicial.");

        // Posições candidatas: vértices de deflexão (ancoragem obrigatória) e a grade do passo de busca (suspensão).
        var posicoes = new List<(double Prog, double Angulo, List<CandidatoAvancado> Opcoes, bool Obrigatorio)>();
        // Only vertices strictly between the ends with a deflection above 0.001° become mandatory
        // anchor positions; each one needs at least one anchor candidate covering its absolute
        // angle, otherwise the whole run fails.
        foreach (var v in perfil.Vertices.Where(v => v.Progressiva > p0 + Tol && v.Progressiva < pf - Tol && Math.Abs(v.AnguloDeflexao) > 0.001))
        {
            double ang = Math.Abs(v.AnguloDeflexao);
            var opcoes = candidatosAncoragem.Where(c => c.CobreAngulo(ang)).ToList();
            if (opcoes.Count == 0)
                return LocacaoAvancadaResultado.Falha(
                    $"Nenhuma estrutura candidata de ancoragem cobre a deflexão de {ang:F2}° do vértice {v.Nome} (prog. {v.Progressiva:F1} m).");
            posicoes.Add((v.Progressiva, ang, opcoes, true));
        }
        var suspensoes = candidatosSuspensao.Where(c => c.CobreAngulo(0)).ToList();
        // Grid example: p0 = 0, passo 50, pf = 200 gives 50, 100 and 150; 200 is excluded because
        // it is not below pf - Tol. Points that coincide with a vertex or that
        // PosicaoAtendeObstaculo rejects are left out.
        for (int m = 1; p0 + m * passoBusca < pf - Tol; m++)
        {
            double prog = p0 + m * passoBusca;
            if (!posicoes.Any(v => Math.Abs(v.Prog - prog) < Tol) &&
                LocacaoAutomaticaService.PosicaoAtendeObstaculo(perfil, prog, tabelaObstaculos))
                posicoes.Add((prog, 0, suspensoes, false));
        }

        // Each position expands into one node per candidate structure, so n counts
        // position/structure combinations. After sorting, the start node is first and the end node
        // last, and both are mandatory.
        var nos = new List<No> { new(p0, estruturaInicial.Ponto.Cota, estruturaInicial.Ponto.UtmX, estruturaInicial.Ponto.UtmY,
            Math.Abs(estruturaInicial.AnguloDeflexao), estruturaInicial.Estrutura, true) };
        foreach (var p in posicoes.OrderBy(p => p.Prog))
        {
            double cota = LocacaoAutomaticaService.CotaNoPerfil(perfil, p.Prog);
            var xy = LocacaoAutomaticaService.UtmNoPerfil(perfil, p.Prog);
            nos.AddRange(p.Opcoes.Select(e => new No(p.Prog, cota, xy.X, xy.Y, p.Angulo, e, p.Obrigatorio)));
        }
        nos.Add(new No(pf, estruturaFinal.Ponto.Cota, estruturaFinal.Ponto.UtmX, estruturaFinal.Ponto.UtmY,
            Math.Abs(estruturaFinal.AnguloDeflexao), estruturaFinal.Estrutura, true));
        int n = nos.Count;
        // The list includes p0 and pf, so every node except the last has a mandatory position
        // ahead of it.
        var progsObrigatorias = nos.Where(x => x.Obrigatorio).Select(x => x.Prog).ToList();

        // c is the catenary parameter, horizontal tension over unit weight, for the estimated
        // ruling span; the whole search uses this single value.
        double c = LocacaoAutomaticaService.TracaoHorizontal(criterio, cabo, vaoBasicoEstimado) / cabo.Peso;
        var vento = EsforcoPosteCalculoService.CalcularVentoBase(parametrosVento.Kr, parametrosVento.Kd, parametrosVento.Hm,
            parametrosVento.N, parametrosVento.Vb, parametrosVento.Tc, parametrosVento.Alt);
        AnguloBalancoService.ResultadoBalanco Balanco(double vm, double vg) => AnguloBalancoService.Calcular(
            parametrosVento.Fe, vento.PressaoDinamicaQo, vento.VelocidadeProjetoVp, cabo.Diametro, vm, cabo.Peso, vg);
        // Nenhum vão passa de duas vezes o maior vão médio admitido pelas estruturas.
        double vaoMaximo = 2 * nos.Max(no => Math.Max(no.E.VaoMedioMenorAngulo, no.E.VaoMedioMaiorAngulo));

        // Vão médio e gravante da estrutura b entre os vãos a→b e b→d.
        (double Vm, double Vg) Vaos(No a, No b, No d) =>
            ((d.Prog - a.Prog) / 2, b.Prog - a.Prog - XVertice(a, b, c) + XVertice(b, d, c));

        // melhor[b][a]: menor custo das estruturas até a (inclusive) com o último vão a→b; e o nó antes de a.
        var melhor = new Dictionary<int, (double Custo, int Anterior)>[n];
        // The state is the pair of the last two nodes, because the mean and weight spans of b
        // depend on both neighbours. melhor[b][a] holds the cheapest way to reach b coming from a.
        for (int i = 0; i < n; i++) melhor[i] = new();
        // alcance is the farthest progressive reached by any expanded node. motivo keeps the first
        // clearance diagnosis from that node and is reset when alcance advances; both feed the
        // failure message.
        double alcance = p0;
        string motivo = null;
        for (int b = 0; b < n - 1; b++)
        {
            // Math.Max keeps the modulus from being zero when n < 100; progress is reported
            // roughly every 1% of nodes.
            if (b % Math.Max(1, n / 100) == 0) progresso.Report((double)b / n);
            // Nodes that no path reaches are skipped; the start node has no arrivals but always
            // expands.
            if (b > 0 && melhor[b].Count == 0) continue;
            var nb = nos[b];
            if (nb.Prog > alcance) { alcance = nb.Prog; motivo = null; }
            // A span may not jump past the next mandatory position. The final node is mandatory
            // and lies beyond every b in this loop, so First always finds one.
            double limite = Math.Min(nb.Prog + vaoMaximo, progsObrigatorias.First(p => p > nb.Prog + Tol));
            double vmm = nb.E.VmmEfetivo(nb.Angulo), vgMaximo = nb.E.VgMaximoEfetivo(nb.Angulo);
            // Balanço da suspensão: VG <= 0 arranca a cadeia; θmáx não passa do que a estrutura
            // admite no seu vão médio máximo com o vão gravante mínimo.
            double thetaLimite = nb.E.VaoGravanteMinimo > 0 ? Balanco(vmm, nb.E.VaoGravanteMinimo).ThetaMax : double.NaN;
            // Parte do vão gravante atrás de b (do vértice do vão a→b até b), por estrutura anterior a.
            var entradas = melhor[b].Select(x => (A: x.Key, x.Value.Custo, Atras: nb.Prog - nos[x.Key].Prog - XVertice(nos[x.Key], nb, c))).ToList();
            // Nodes are sorted by progressive, so the loop stops at the first node beyond the
            // allowed reach.
            for (int d = b + 1; d < n && nos[d].Prog <= limite + Tol; d++)
            {
                var nd = nos[d];
                double vao = nd.Prog - nb.Prog;
                // Nodes at the same position, one per candidate, give a zero span and are skipped.
                if (vao < Tol) continue;
                double frente = XVertice(nb, nd, c);
                // A predecessor a is kept when b's mean span and weight span stay within the
                // limits for its angle. A suspension also needs a positive weight span and a swing
                // within thetaLimite; when VaoGravanteMinimo is not positive, thetaLimite is NaN
                // and only Vg > 0 is checked.
                var validas = entradas.Where(x =>
                {
                    double vm = (nd.Prog - nos[x.A].Prog) / 2, vg = x.Atras + frente;
                    return vm <= vmm + Tol && vg <= vgMaximo + Tol && (!nb.E.EhSuspensao ||
                        vg > 0 && (double.IsNaN(thetaLimite) || Balanco(vm, vg).ThetaMax <= thetaLimite + Tol));
                }).ToList();
                // From the start node there is no predecessor to check; elsewhere, a span with no
                // valid predecessor cannot be used.
                if (b > 0 && validas.Count == 0) continue;
                // Clearance is tested only for spans the limits allow, and a diagnosis is computed
                // only from the farthest node reached.
                if (!LocacaoAutomaticaService.VaoAtendeClearance(perfil, nb.Prog, vao, nb.Topo, nd.Topo, c, distCaboSolo, tabelaObstaculos))
                {
                    if (nb.Prog == alcance)
                        motivo ??= LocacaoAutomaticaService.DiagnosticarFalhaVao(perfil, nb.Prog, vao, nb.Topo, nd.Topo, c, distCaboSolo, tabelaObstaculos);
                    continue;
                }
                // The start is stored with predecessor -1, which ends the path reconstruction.
                if (b == 0)
                    Relaxar(melhor[d], 0, nb.E.CustoEstrutura, -1);
                // The stored cost covers structures up to and including b; d's own cost is added
                // when d expands.
                foreach (var (a, custo, _) in validas)
                    Relaxar(melhor[d], b, custo + nb.E.CustoEstrutura, a);
            }
        }
        progresso.Report(1.0);

        if (melhor[n - 1].Count == 0)
            return LocacaoAvancadaResultado.Falha(
                $"Não foi possível locar a linha além da prog. {alcance:F1} m: " +
                (motivo ?? "nenhuma estrutura candidata atende aos limites de vão médio/gravante e ao ângulo de balanço") +
                ". Revise os parâmetros ou as estruturas candidatas.");

        // Reconstrução do caminho de menor custo, da estrutura final para trás.
        var caminho = new List<int> { n - 1 };
        // Reconstruction takes the cheapest predecessor of the final node and follows Anterior
        // back until -1. The final structure's cost is left out of these totals, but it is the
        // same on every path.
        for (int b = n - 1, a = melhor[b].MinBy(x => x.Value.Custo).Key; a >= 0; )
        {
            caminho.Add(a);
            int anterior = melhor[b][a].Anterior;
            b = a; a = anterior;
        }
        caminho.Reverse();
        var escolhidos = caminho.Select(i => nos[i]).ToList();

        var estruturas = new List<EstruturaLocada>();
        var balancos = new List<BalancoEstrutura>();
        var obrigatorios = new List<int>();
        var custoPorNumero = new Dictionary<int, double>();
        var log = new List<string>();
        if (gerarLog)
        {
            log.Add("LOG DE LOCAÇÃO — LOCAÇÃO AUTOMÁTICA AVANÇADA");
            log.Add($"Prog. {p0:F2} → {pf:F2} m, passo {passoBusca:F2} m, vão básico estimado {vaoBasicoEstimado:F1} m, " +
                    $"parâmetro da catenária {c:F1} m, distância cabo-solo {distCaboSolo:F2} m");
            log.Add($"{posicoes.Count} posições avaliadas, {n} combinações posição/estrutura, vão máximo {vaoMaximo:F1} m");
        }
        for (int i = 0; i < escolhidos.Count; i++)
        {
            var no = escolhidos[i];
            // Structures are numbered consecutively from numeroInicial along the path.
            int numero = numeroInicial + i;
            estruturas.Add(new EstruturaLocada
            {
                Numero = numero,
                Tipo = no.E.Tipo,
                AlturaUtil = no.E.AlturaUtil,
                DistF1F2 = no.E.DistF1F2,
                DistF2F3 = no.E.DistF2F3,
                DistF3PR1 = no.E.DistF3PR1,
                DistF3PR2 = no.E.DistF3PR2,
                Progressiva = no.Prog,
                CotaTerreno = no.Cota,
                UtmX = no.X,
                UtmY = no.Y,
                AlturaTotalPoste = no.E.AlturaTotalPoste,
                CargaPoste = no.E.CargaPoste,
                ComprimentoIsolador = no.E.ComprimentoIsolador,
                DistLateralFase1 = no.E.DistLateralFase1,
                DistLateralFase2 = no.E.DistLateralFase2,
                DistLateralFase3 = no.E.DistLateralFase3,
                DistLateralPR2PR3 = no.E.DistLateralPR2PR3,
                CircuitoDuplo = no.E.CircuitoDuplo,
            });
            // Both end structures are included here, so the total at the return covers every
            // chosen structure.
            custoPorNumero[numero] = no.E.CustoEstrutura;
            if (no.Obrigatorio) obrigatorios.Add(numero);
            // The fixed ends have a span on one side only, so no mean or weight span and no swing
            // are computed for them.
            if (i == 0 || i == escolhidos.Count - 1)
            {
                if (gerarLog) log.Add($"{numero,4} {no.E.Tipo,-10} prog. {no.Prog,10:F2} m  estrutura fixa  custo {no.E.CustoEstrutura:F2}");
                continue;
            }
            // Level example: neighbours at 0 and 700 with b at 300 and equal tops give Vm = 350
            // and Vg = 300 - 150 + 200 = 350.
            var (vm, vg) = Vaos(escolhidos[i - 1], no, escolhidos[i + 1]);
            // Only suspension structures get a swing angle record.
            if (no.E.EhSuspensao)
            {
                var r = Balanco(vm, vg);
                balancos.Add(new BalancoEstrutura(numero, no.E.Tipo, vm, vg, r.ThetaMedio, r.ThetaMax, r.ThetaMin));
            }
            if (gerarLog)
                log.Add($"{numero,4} {no.E.Tipo,-10} prog. {no.Prog,10:F2} m  VM={vm:F1} (máx {no.E.VmmEfetivo(no.Angulo):F1})  " +
                        $"VG={vg:F1} (máx {no.E.VgMaximoEfetivo(no.Angulo):F1})  custo {no.E.CustoEstrutura:F2}");
        }

        // Reverificação com a tração do Vão Básico real de cada trecho entre ancoragens.
        var avisos = new List<string>();
        for (int ini = 0, fim; ini < escolhidos.Count - 1; ini = fim)
        {
            // fim is the next mandatory node after ini; the last node is mandatory, so one is
            // always found.
            fim = escolhidos.FindIndex(ini + 1, x => x.Obrigatorio);
            var vaos = Enumerable.Range(ini, fim - ini).Select(i => escolhidos[i + 1].Prog - escolhidos[i].Prog).ToList();
            // Ruling span example: spans 300 and 400 give sqrt((27e6 + 64e6) / 700) ≈ 360.6 m.
            double vaoBasicoReal = Math.Sqrt(vaos.Sum(v => v * v * v) / vaos.Sum());
            double cReal = LocacaoAutomaticaService.TracaoHorizontal(criterio, cabo, vaoBasicoReal) / cabo.Peso;
            for (int i = ini; i < fim; i++)
            {
                No a = escolhidos[i], b = escolhidos[i + 1];
                // A failure here only adds a warning; the result is still returned as a success.
                if (!LocacaoAutomaticaService.VaoAtendeClearance(perfil, a.Prog, b.Prog - a.Prog, a.Topo, b.Topo, cReal, distCaboSolo, tabelaObstaculos))
                    avisos.Add($"O vão (Prog. {a.Prog:F1} → {b.Prog:F1} m) pode não atender à distância cabo-solo com a tração " +
                               $"recalculada pelo Vão Básico real ({vaoBasicoReal:F1} m).");
            }
        }

        return new LocacaoAvancadaResultado(true, null, avisos, estruturas, custoPorNumero.Values.Sum(), balancos,
            obrigatorios, custoPorNumero, log);
    }

    private static void Relaxar(Dictionary<int, (double Custo, int Anterior)> chegadas, int de, double custo, int anterior)
    {
        // Only a strictly lower cost replaces the stored arrival, so on a tie the first one is
        // kept.
        if (!chegadas.TryGetValue(de, out var atual) || custo < atual.Custo)
            chegadas[de] = (custo, anterior);
    }

    /// <summary>Distância do vértice da catenária (ponto mais baixo) ao apoio a, no vão a→b.</summary>
    private static double XVertice(No a, No b, double c)
    {
        double vao = b.Prog - a.Prog;
        // For equal tops asinh(0) is 0 and the low point sits mid-span, 150 m for a 300 m span. A
        // higher b moves it toward a and can place it outside the span, even at a negative
        // distance.
        return vao / 2 - c * Math.Asinh((b.Topo - a.Topo) / (2 * c * Math.Sinh(vao / (2 * c))));
    }

    private sealed record No(double Prog, double Cota, double X, double Y, double Angulo, CandidatoAvancado E, bool Obrigatorio)
    {
        /// <summary>
        /// Attachment height on the structure, used as the catenary end height in the span and
        /// clearance checks.
        /// </summary>
        public double Topo => Cota + E.AlturaUtil;
    }
}
