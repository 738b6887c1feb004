using System.Collections.Generic;
using System.Linq;

namespace JalsaFen;

/// <summary>
/// Locação "Preencher tudo": percorre o perfil longitudinal de ponta a ponta
/// (torre inicial → catenárias → torre final) encaixando estruturas candidatas
/// até o Maior Vão permitido e testando cada vão contra Distância Cabo-Solo
/// e Distância a Obstáculos, como se o operador pressionasse
/// "Nova torre" várias vezes seguidas.
/// </summary>
public static class LocacaoAutomaticaService
{
    // Passo da redução de vão quando a estrutura "ideal" não cabe
    // (Maior→Menor Vão) antes de promover para a próxima estrutura candidata.
    private const double PassoReducaoVao = 10.0;
    // Teto de segurança do loop de reverificação por Vão Básico real — impede
    // um loop infinito caso o cálculo nunca estabilize.
    private const int MaxIteracoesReverificacao = 200;

    /// <summary>
    /// Bad input or no fitting candidate returns a failure. Clearance problems found after
    /// placement come back only as a warning in a successful result.
    /// </summary>
    public static LocacaoAutoResultado Executar(
        PerfilData perfil,
        CriterioModel criterio,
        CaboModel cabo,
        double distCaboSolo,
        double maiorVao,
        double menorVao,
        double vaoBasicoEstimado,
        PontoFixoAuto inicial,
        int numeroInicial,
        PontoFixoAuto final,
        List<CandidatoEstrutura> candidatos,
        List<CorObstaculo> tabelaObstaculos = null)
    {
        // The cable weight divides H to give the catenary parameter, so a zero weight is rejected
        // first.
        if (cabo.Peso <= 0)
            return LocacaoAutoResultado.Falha("Cabo do critério selecionado é inválido (peso unitário zero).");
        if (candidatos.Count == 0)
            return LocacaoAutoResultado.Falha("Selecione ao menos uma estrutura candidata para as torres intermediárias.");
        if (inicial.Ponto.Progressiva >= final.Ponto.Progressiva)
            return LocacaoAutoResultado.Falha("O ponto final precisa ser à vante do ponto inicial.");
        // Menor Vão must be positive, which also guarantees that each greedy step advances.
        if (menorVao <= 0 || maiorVao <= 0 || maiorVao < menorVao)
            return LocacaoAutoResultado.Falha("Maior Vão e Menor Vão inválidos.");
        // Candidatas em ordem crescente de altura: ordem de tentativa do
        // algoritmo guloso e lista de promoção para estrutura mais alta.
        var candidatosOrdenados = candidatos.OrderBy(c => c.AlturaUtil).ToList();

        // Torre 0: a estrutura final do trecho anterior (ou ponto inicial indicado).
        var torres = new List<TorreAuto>
        {
            new TorreAuto
            {
                Numero = numeroInicial,
                Progressiva = inicial.Ponto.Progressiva,
                CotaTerreno = inicial.Ponto.Cota,
                UtmX = inicial.Ponto.UtmX,
                UtmY = inicial.Ponto.UtmY,
                Estrutura = inicial.Estrutura
            }
        };

        double progFinal = final.Ponto.Progressiva;
        int numeroAuto = numeroInicial;

        // When the final point is within Maior Vão of the start, no intermediate tower is placed.
        // If that span fails clearance, the reverification can only warn, because there is no
        // penultimate tower to move.
        if (progFinal - inicial.Ponto.Progressiva > maiorVao)
        {
            double tracaoVaoBasico = TracaoHorizontal(criterio, cabo, vaoBasicoEstimado);
            double cReal = tracaoVaoBasico / cabo.Peso;

            var ultima = torres[0];
            while (true)
            {
                double vaoUltimaParaFinal = progFinal - ultima.Progressiva;
                bool restanteCoberto = vaoUltimaParaFinal <= maiorVao;

                // Vão final exato (degrau 2): só tenta se dentro dos limites e, é
                // claro, se realmente atender ao clearance.
                if (restanteCoberto)
                {
                    double topoUltimaTmp = ultima.CotaTerreno + ultima.Estrutura.AlturaUtil;
                    double topoFinalTmp = final.Ponto.Cota + final.Estrutura.AlturaUtil;
                    // The final span needs both at least Menor Vão and clearance; otherwise
                    // another tower is placed before it.
                    if (vaoUltimaParaFinal >= menorVao &&
                        VaoAtendeClearance(perfil, ultima.Progressiva, vaoUltimaParaFinal,
                            topoUltimaTmp, topoFinalTmp, cReal, distCaboSolo, tabelaObstaculos))
                        break;
                }

                TorreAuto encaixe = null;
                // Teto do vão nesta tentativa: o Maior Vão permitido, mas deixando
                // o vão da nova torre até o ponto final com pelo menos o Menor Vão
                // (senão viraria uma sobra não encaixável).
                double vaoMaximoTentativa = vaoUltimaParaFinal - menorVao;
                double vaoTentado = System.Math.Min(maiorVao, vaoMaximoTentativa);

                // Só tenta o degrau 1 se o teto ainda permite algo acima do mínimo.
                if (vaoTentado >= menorVao)
                {
                    // Degrau 1: tenta cada candidata, em ordem de altura crescente,
                    // com o vão recuando de "maior vão" até "menor vão".
                    while (vaoTentado >= menorVao && encaixe == null)
                    {
                        foreach (var candidato in candidatosOrdenados)
                        {
                            double progTentada = ultima.Progressiva + vaoTentado;
                            double cotaTentada = CotaNoPerfil(perfil, progTentada);
                            double topoUltima = ultima.CotaTerreno + ultima.Estrutura.AlturaUtil;
                            double topoTentada = cotaTentada + candidato.AlturaUtil;
                            if (PosicaoAtendeObstaculo(perfil, progTentada, tabelaObstaculos) &&
                                VaoAtendeClearance(perfil, ultima.Progressiva, vaoTentado,
                                    topoUltima, topoTentada, cReal, distCaboSolo, tabelaObstaculos))
                            {
                                var xy = UtmNoPerfil(perfil, progTentada);
                                encaixe = new TorreAuto
                                {
                                    Numero = ++numeroAuto,
                                    Progressiva = progTentada,
                                    CotaTerreno = cotaTentada,
                                    UtmX = xy.X,
                                    UtmY = xy.Y,
                                    Estrutura = candidato,
                                };
                                break;
                            }
                        }
                        if (encaixe == null)
                            vaoTentado -= PassoReducaoVao;
                    }
                }

                // Breaking here accepts the last span even if it failed clearance or was shorter
                // than Menor Vão in the test above. Only the reverification can still move the
                // penultimate tower or raise a warning.
                if (encaixe == null)
                {
                    // Última sobra: o ponto final já está dentro do Maior Vão da
                    // última torre; a reverificação abaixo trata o último vão.
                    if (restanteCoberto)
                        break;

                    // Nenhuma candidata encaixa em vão algum entre Menor e Maior Vão.
                    return LocacaoAutoResultado.Falha(
                        "Não foi possível locar o tramo: o vão caiu abaixo do Menor Vão permitido mesmo " +
                        "testando todas as estruturas candidatas. Revise os parâmetros ou a pré-seleção de estruturas.");
                }

                torres.Add(encaixe);
                ultima = encaixe;
            }
        }

        // Torre final: a estrutura do ponto final indicado.
        torres.Add(new TorreAuto
        {
            Numero = numeroAuto + 1,
            Progressiva = final.Ponto.Progressiva,
            CotaTerreno = final.Ponto.Cota,
            UtmX = final.Ponto.UtmX,
            UtmY = final.Ponto.UtmY,
            Estrutura = final.Estrutura,
        });

        // Reverificação pelo Vão Básico real: as torres foram decididas com a
        // tração do Vão Básico estimado; agora o Vão Básico definitivo do
        // alinhamento é recalculado e cada vão é testado de novo. Loop até
        // estabilizar: troca por estrutura mais alta quando um vão deixa de
        // atender ao clearance, ajusta a penúltima torre no último vão e gera
        // aviso quando não há mais nada a fazer.
        double vaoBasicoReal = CalcularVaoBasicoReal(torres);
        string avisoVaoAcima = null;
        if (vaoBasicoReal > 0.0)
        {
            double tracaoReal = TracaoHorizontal(criterio, cabo, vaoBasicoReal);
            double cRealFinal = tracaoReal / cabo.Peso;
            for (int iteracao = 0; iteracao < MaxIteracoesReverificacao; iteracao++)
            {
                bool mudou = false;
                // Reset on every pass, so only warnings from the last pass survive. Within a pass,
                // a later warning overwrites an earlier one.
                avisoVaoAcima = null;
                for (int i = 0; i < torres.Count - 1; i++)
                {
                    var ta = torres[i];
                    var tb = torres[i + 1];
                    double vao = tb.Progressiva - ta.Progressiva;
                    double topoA = ta.CotaTerreno + ta.Estrutura.AlturaUtil;
                    double topoB = tb.CotaTerreno + tb.Estrutura.AlturaUtil;
                    if (VaoAtendeClearance(perfil, ta.Progressiva, vao, topoA, topoB,
                            cRealFinal, distCaboSolo, tabelaObstaculos))
                        continue;

                    // The final structure is fixed, so the last span cannot be resolved by raising
                    // tb.
                    bool ultimoVao = (i + 1 == torres.Count - 1);
                    if (ultimoVao)
                    {
                        // Último vão: a estrutura final é fixa, então tenta
                        // reposicionar a penúltima torre antes de gerar o aviso.
                        if (TentarRecuarPenultimaTorre(torres, i, perfil, cRealFinal, distCaboSolo,
                                menorVao, maiorVao, candidatosOrdenados, tabelaObstaculos))
                        {
                            mudou = true;
                        }
                        else
                        {
                            avisoVaoAcima =
                                $"O último vão (Prog. {ta.Progressiva:F1} → {tb.Progressiva:F1} m) pode não " +
                                $"atender à distância cabo-solo com a tração recalculada pelo Vão Básico real, mesmo após tentar recuar a penúltima torre dentro dos limites de Maior/Menor Vão. Revise a estrutura final ou os parâmetros.";
                        }
                        continue;
                    }

                    // Raising tb also changes the span from tb to the next tower. The same pass
                    // tests that span next with the new height, because it reads torres[i] again.
                    // The match uses height and type, and the next candidate may have the same
                    // height with a different type.
                    int idxAtual = candidatosOrdenados.FindIndex(c => c.AlturaUtil == tb.Estrutura.AlturaUtil && c.Tipo == tb.Estrutura.Tipo);
                    if (idxAtual >= 0 && idxAtual + 1 < candidatosOrdenados.Count)
                    {
                        tb.Estrutura = candidatosOrdenados[idxAtual + 1];
                        mudou = true;
                    }
                    else
                    {
                        avisoVaoAcima =
                            $"O vão (Prog. {ta.Progressiva:F1} → {tb.Progressiva:F1} m) pode não atender à " +
                            $"distância cabo-solo e não há estrutura candidata mais alta disponível.";
                    }
                }
                // Ends when a full pass changes nothing, or after MaxIteracoesReverificacao
                // passes.
                if (!mudou)
                    break;
            }
        }

        var estruturas = torres.Select(t => new EstruturaLocada
        {
            Numero = t.Numero,
            Tipo = t.Estrutura.Tipo,
            AlturaUtil = t.Estrutura.AlturaUtil,
            DistF1F2 = t.Estrutura.DistF1F2,
            DistF2F3 = t.Estrutura.DistF2F3,
            DistF3PR1 = t.Estrutura.DistF3PR1,
            DistF3PR2 = t.Estrutura.DistF3PR2,
            Progressiva = t.Progressiva,
            CotaTerreno = t.CotaTerreno,
            UtmX = t.UtmX,
            UtmY = t.UtmY,
            AlturaTotalPoste = t.Estrutura.AlturaTotalPoste,
            CargaPoste = t.Estrutura.CargaPoste,
            ComprimentoIsolador = t.Estrutura.ComprimentoIsolador,
            DistLateralFase1 = t.Estrutura.DistLateralFase1,
            DistLateralFase2 = t.Estrutura.DistLateralFase2,
            DistLateralFase3 = t.Estrutura.DistLateralFase3,
            DistLateralPR2PR3 = t.Estrutura.DistLateralPR2PR3,
            CircuitoDuplo = t.Estrutura.CircuitoDuplo,
        }).ToList();

        return new LocacaoAutoResultado(true, null, avisoVaoAcima, estruturas);
    }

    /// <summary>
    /// Tração horizontal H calculada com uma cópia do critério ajustada para o
    /// Vão Básico informado.
    /// </summary>
    internal static double TracaoHorizontal(CriterioModel criterio, CaboModel cabo, double vaoBasico)
    {
        // A new model is built so the caller's criterio keeps its own VaoBasico. Only the fields
        // listed here are carried over.
        var avaliacao = new CriterioModel
        {
            VaoBasico = vaoBasico,
            TempInicial = criterio.TempInicial, TempMaxima = criterio.TempMaxima, TempEDS = criterio.TempEDS, TempPlotacao = criterio.TempPlotacao,
            CargaLimInicial = criterio.CargaLimInicial, CargaMaxAdm = criterio.CargaMaxAdm, TracaoEDS = criterio.TracaoEDS,
            VentoMax = criterio.VentoMax, VentoRed = criterio.VentoRed, CaboSelecionado = criterio.CaboSelecionado,
        };
        return CalculoTracao.Calcular(avaliacao, cabo).HFinal;
    }

    /// <summary>
    /// Vão Básico (regulador): raiz da soma dos cubos dos vãos dividida pela soma
    /// dos vãos entre torres consecutivas.
    /// </summary>
    private static double CalcularVaoBasicoReal(List<TorreAuto> torres)
    {
        // Worked example: spans of 100, 100 and 300 m give sqrt((1e6 + 1e6 + 2.7e7) / 500) =
        // sqrt(58000) ≈ 240.8 m. That is above the mean of 166.7 m, because long spans dominate.
        if (torres.Count < 2) return 0;
        double somaCubo = 0, somaVao = 0;
        for (int i = 0; i < torres.Count - 1; i++)
        {
            double vao = torres[i + 1].Progressiva - torres[i].Progressiva;
            somaCubo += vao * vao * vao;
            somaVao += vao;
        }
        // Returns 0 when there are fewer than two towers or no positive total span, and the caller
        // then skips the reverification.
        if (somaVao <= 0) return 0;
        return System.Math.Sqrt(somaCubo / somaVao);
    }

    /// <summary>
    /// Verifica, contra <see cref="AlturaCatenaria"/>, se o vão entre dois apoios
    /// respeita Distância Cabo-Solo e, quando informada a tabela, Distância a
    /// Obstáculos.
    /// </summary>
    internal static bool VaoAtendeClearance(
        PerfilData perfil, double progInicioVao, double vao,
        double topo1, double topo2, double c, double distCaboSolo,
        List<CorObstaculo> tabelaObstaculos = null)
    {
        double progFimVao = progInicioVao + vao;

        // Relies on perfil.Pontos being sorted by progressive: the loop stops at the first point
        // at or past the far support. Points exactly at the supports are not tested. For the
        // ground, meeting the minimum exactly counts as a failure, while an obstacle at exactly
        // its minimum passes.
        foreach (var ponto in perfil.Pontos)
        {
            if (ponto.Progressiva <= progInicioVao) continue;
            if (ponto.Progressiva >= progFimVao) break;
            double yCabo = AlturaCatenaria(ponto.Progressiva - progInicioVao, vao, topo1, topo2, c);
            if (yCabo - ponto.Cota <= distCaboSolo)
                return false;
        }

        if (tabelaObstaculos != null)
        {
            // Obstacles are scanned in full rather than stopping at the span end, and are checked
            // only when a table is given.
            foreach (var obst in perfil.Obstaculos)
            {
                if (obst.Progressiva <= progInicioVao) continue;
                if (obst.Progressiva >= progFimVao) continue;
                double yCabo = AlturaCatenaria(obst.Progressiva - progInicioVao, vao, topo1, topo2, c);
                double topoObj = obst.Cota + obst.Altura;
                double distMinima = CoresObstaculosService.ResolverDistancia(obst.Codigo, tabelaObstaculos);
                if ((yCabo - topoObj) < distMinima)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Mesmo teste de <see cref="VaoAtendeClearance"/>, mas devolvendo o motivo
    /// da primeira falha encontrada (ponto do terreno ou obstáculo).
    /// </summary>
    internal static string DiagnosticarFalhaVao(
        PerfilData perfil, double progInicioVao, double vao,
        double topo1, double topo2, double c, double distCaboSolo,
        List<CorObstaculo> tabelaObstaculos = null)
    {
        // Keep the order and comparisons identical to VaoAtendeClearance, so the reason returned
        // is the one that made that test fail.
        double progFimVao = progInicioVao + vao;

        foreach (var ponto in perfil.Pontos)
        {
            if (ponto.Progressiva <= progInicioVao) continue;
            if (ponto.Progressiva >= progFimVao) break;
            double yCabo = AlturaCatenaria(ponto.Progressiva - progInicioVao, vao, topo1, topo2, c);
            double folga = yCabo - ponto.Cota;
            if (folga <= distCaboSolo)
                return $"distância cabo-solo insuficiente na prog. {ponto.Progressiva:F1} m " +
                    $"(folga {folga:F1} m, mínimo {distCaboSolo:F1} m)";
        }

        if (tabelaObstaculos != null)
        {
            foreach (var obst in perfil.Obstaculos)
            {
                if (obst.Progressiva <= progInicioVao) continue;
                if (obst.Progressiva >= progFimVao) continue;
                double yCabo = AlturaCatenaria(obst.Progressiva - progInicioVao, vao, topo1, topo2, c);
                double topoObj = obst.Cota + obst.Altura;
                double distMinima = CoresObstaculosService.ResolverDistancia(obst.Codigo, tabelaObstaculos);
                double folga = yCabo - topoObj;
                if (folga < distMinima)
                    return $"obstáculo cód. {obst.Codigo} na prog. {obst.Progressiva:F1} m — cabo passaria " +
                        $"{folga:F1} m acima do topo, mínimo exigido {distMinima:F1} m";
            }
        }
        // Reached only when both checks pass, that is, when the span actually meets clearance.
        return "vão não atende à distância cabo-solo/obstáculo (motivo não identificado)";
    }

    // Rejeita uma posição de torre mais perto de um obstáculo do que a distância
    // mínima de estrutura da tabela; sem tabela, toda posição é aceita.
    internal static bool PosicaoAtendeObstaculo(
        PerfilData perfil, double progressiva, List<CorObstaculo> tabelaObstaculos)
    {
        if (tabelaObstaculos == null) return true;
        foreach (var obst in perfil.Obstaculos)
        {
            double distMinima = CoresObstaculosService.ResolverDistanciaEstrutura(obst.Codigo, tabelaObstaculos);
            // An obstacle with no positive structure distance never blocks a position. Distance is
            // measured along the progressive only.
            if (distMinima <= 0) continue;
            if (System.Math.Abs(obst.Progressiva - progressiva) < distMinima)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Desloca a torre <paramref name="indicePenultima"/> à vante em passos de
    /// <see cref="PassoReducaoVao"/>, sem ultrapassar o Maior Vão a partir da
    /// torre anterior nem deixar menos que o Menor Vão até a torre final, e aceita
    /// a primeira posição e candidata (em ordem de altura) em que ambos os vãos
    /// vizinhos atendem Distância Cabo-Solo/Obstáculo.
    /// </summary>
    private static bool TentarRecuarPenultimaTorre(
        List<TorreAuto> torres, int indicePenultima, PerfilData perfil, double cReal,
        double distCaboSolo, double menorVao, double maiorVao,
        List<CandidatoEstrutura> candidatosOrdenados,
        List<CorObstaculo> tabelaObstaculos)
    {
        // Index 0 is the fixed start tower, so with no intermediate tower there is nothing to
        // move.
        if (indicePenultima <= 0) return false;
        var torreAnterior = torres[indicePenultima - 1];
        var torreAtual = torres[indicePenultima];
        var torreFinal = torres[indicePenultima + 1];
        double progFinal = torreFinal.Progressiva;

        double topoAnterior = torreAnterior.CotaTerreno + torreAnterior.Estrutura.AlturaUtil;
        double topoFinal = torreFinal.CotaTerreno + torreFinal.Estrutura.AlturaUtil;

        // Worked example: with the previous tower at 0, Maior Vão 400, the final tower at 450 and
        // Menor Vão 80, progMax = min(400, 370) = 370.
        double progMax = System.Math.Min(torreAnterior.Progressiva + maiorVao, progFinal - menorVao);
        // Only forward moves are tried, starting one step past the current position. The tower is
        // changed in place, so the caller's list sees the new position and structure, and its
        // Numero stays the same.
        for (double prog = torreAtual.Progressiva + PassoReducaoVao; prog <= progMax + 1e-6; prog += PassoReducaoVao)
        {
            double vaoAnterior = prog - torreAnterior.Progressiva;
            double vaoPosterior = progFinal - prog;
            if (vaoAnterior < menorVao || vaoPosterior < menorVao) continue;
            double cota = CotaNoPerfil(perfil, prog);
            if (!PosicaoAtendeObstaculo(perfil, prog, tabelaObstaculos)) continue;

            foreach (var candidato in candidatosOrdenados)
            {
                double topoCandidato = cota + candidato.AlturaUtil;
                if (!VaoAtendeClearance(perfil, torreAnterior.Progressiva, vaoAnterior, topoAnterior, topoCandidato,
                        cReal, distCaboSolo, tabelaObstaculos))
                    continue;
                if (!VaoAtendeClearance(perfil, prog, vaoPosterior, topoCandidato, topoFinal,
                        cReal, distCaboSolo, tabelaObstaculos))
                    continue;

                var xy = UtmNoPerfil(perfil, prog);
                torreAtual.Progressiva = prog;
                torreAtual.CotaTerreno = cota;
                torreAtual.UtmX = xy.X;
                torreAtual.UtmY = xy.Y;
                torreAtual.Estrutura = candidato;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Altura da catenária num ponto x (distância da torre inicial) entre apoios
    /// de alturas topo1 e topo2, com parâmetro c = H / peso.
    /// </summary>
    internal static double AlturaCatenaria(double x, double vao, double topo1, double topo2, double c)
    {
        double desnivel = topo2 - topo1;
        double senoHip = System.Math.Sinh(vao / (2.0 * c));
        // The guard keeps a zero-length span from dividing by zero, and the vertex then sits at
        // mid-span.
        double razao = System.Math.Abs(senoHip) > 1e-12 ? desnivel / (2.0 * c * senoHip) : 0.0;
        double xVertice = vao / 2.0 - c * System.Math.Asinh(razao);
        double coshApoio = System.Math.Cosh(xVertice / c);
        // Worked example: with equal tops, vao 200 m and c 1000 m, xVertice is 100 and the midspan
        // height is topo1 − 1000·(cosh 0.1 − 1) ≈ topo1 − 5.0 m. At x = 0 the result is topo1, and
        // at x = vao it is topo2.
        return topo1 + c * (System.Math.Cosh((x - xVertice) / c) - coshApoio);
    }

    /// <summary>
    /// Cota do terreno em uma progressiva arbitrária por interpolação linear entre
    /// os pontos do perfil. Fora dos extremos do perfil devolve a primeira/última
    /// cota.
    /// </summary>
    internal static double CotaNoPerfil(PerfilData perfil, double progressiva)
    {
        var pontos = perfil.Pontos;
        // An empty profile gives 0. Relies on points being sorted by progressive, and two points
        // at the same progressive give the first one's cota.
        if (pontos.Count == 0) return 0;
        if (progressiva <= pontos[0].Progressiva) return pontos[0].Cota;
        if (progressiva >= pontos[^1].Progressiva) return pontos[^1].Cota;
        for (int i = 0; i < pontos.Count - 1; i++)
        {
            var p1 = pontos[i];
            var p2 = pontos[i + 1];
            if (progressiva >= p1.Progressiva && progressiva <= p2.Progressiva)
            {
                double dProg = p2.Progressiva - p1.Progressiva;
                double t = dProg > 1e-9 ? (progressiva - p1.Progressiva) / dProg : 0;
                return p1.Cota + t * (p2.Cota - p1.Cota);
            }
        }
        return pontos[^1].Cota;
    }

    /// <summary>
    /// Interpola (X, Y) UTM em uma progressiva arbitrária ao longo dos vértices do
    /// alinhamento, para obter o XY exato de cada torre encaixada.
    /// </summary>
    internal static (double X, double Y) UtmNoPerfil(PerfilData perfil, double progressiva)
    {
        // Interpolates linearly between vertices by their progressives. Positions outside the
        // vertex range take the nearest end vertex.
        var vertices = perfil.Vertices;
        if (vertices.Count == 0) return (0, 0);
        if (vertices.Count == 1) return (vertices[0].X, vertices[0].Y);
        if (progressiva <= vertices[0].Progressiva)
            return (vertices[0].X, vertices[0].Y);
        if (progressiva >= vertices[^1].Progressiva)
            return (vertices[^1].X, vertices[^1].Y);
        for (int i = 0; i < vertices.Count - 1; i++)
        {
            var v1 = vertices[i];
            var v2 = vertices[i + 1];
            if (progressiva >= v1.Progressiva && progressiva <= v2.Progressiva)
            {
                double t = (progressiva - v1.Progressiva) / (v2.Progressiva - v1.Progressiva);
                return (v1.X + t * (v2.X - v1.X), v1.Y + t * (v2.Y - v1.Y));
            }
        }
        return (vertices[^1].X, vertices[^1].Y);
    }

    /// <summary>
    /// A mutable class, so the reverification can replace Estrutura and move a tower in place.
    /// </summary>
    private sealed class TorreAuto
    {
        public int Numero;
        public double Progressiva, CotaTerreno, UtmX, UtmY;
        public CandidatoEstrutura Estrutura = null!;
    }
}
