using System.Linq;
using System.Windows.Media.Media3D;

namespace JalsaFen;

/// <summary>
/// Calcula as alturas dos cabos em um ponto de travessia usando a equação
/// da catenária. O resultado é devolvido em coordenadas locais.
/// </summary>
public static class CatenariaService
{
    /// <summary>
    /// Obtém tração e peso para um critério de estrutura, aplicando o override de vão básico
    /// baseado nos vãos reais do tramo:
    ///   VaoBasico = Sqrt( Sum(Li^3) / Sum(Li) )  de todos os vãos do tramo.
    /// </summary>
    public static (double Tracao, double Peso) ObterTracaoEPeso(
        string caminhoProjeto,
        string criterioNome,
        List<EstruturaLocada> sorted,
        Dictionary<string, CriterioModel> criteriosCache,
        List<CaboModel> cabos,
        double? tempPlotacaoOverride = null)
    {
        // A zero result makes Adicionar skip that cable, so it produces no height.
        if (string.IsNullOrEmpty(criterioNome) || string.IsNullOrEmpty(caminhoProjeto))
            return (0.0, 0.0);

        if (!criteriosCache.TryGetValue(criterioNome, out var criterio))
        {
            criterio = CriterioService.Carregar(caminhoProjeto, criterioNome);
            // A null result is stored as well, so a criterion that fails to load is not reloaded
            // while this cache lives.
            criteriosCache[criterioNome] = criterio;
        }

        if (criterio is null) return (0.0, 0.0);

        var cabo = cabos.FirstOrDefault(c => c.Nome == criterio.CaboSelecionado);
        if (cabo is null || cabo.Peso <= 0 || cabo.Ruptura <= 0 || cabo.Area <= 0)
            return (0.0, 0.0);

        // Override de VaoBasico pelos vãos reais do tramo.
        if (sorted.Count >= 2)
        {
            double s3 = 0, sumVaos = 0;
            for (int j = 0; j < sorted.Count - 1; j++)
            {
                double vao = sorted[j + 1].Progressiva - sorted[j].Progressiva;
                s3 += vao * vao * vao;
                sumVaos += vao;
            }
            // The computed ruling span is written into the cached criterion object itself, so
            // later lookups of the same name reuse it. Example: spans of 100 and 200 give
            // Sqrt((1e6 + 8e6) / 300) ≈ 173.2.
            if (sumVaos > 0) criterio.VaoBasico = Math.Sqrt(s3 / sumVaos);
        }

        var cargas = CalculoTracao.Calcular(
            tempPlotacaoOverride.HasValue ? criterio.ComTempPlotacao(tempPlotacaoOverride.Value) : criterio,
            cabo);
        return (cargas.HFinal, cabo.Peso);
    }

    /// <summary>
    /// Calcula as alturas Z (cota) de cada cabo da travessia em `progTravessia`,
    /// em coordenadas locais.
    /// </summary>
    public static List<(double AlturaZ, double DistLateral)> CalcularAlturasCabosTravessia(
        string caminhoProjeto,
        TravessiaData travessia,
        double progTravessia)
    {
        var resultado = new List<(double, double)>();

        var tramo = travessia.Tramo;
        if (tramo is null || tramo.Estruturas.Count < 2)
            return resultado;

        var sorted = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();

        int segIdx = -1;
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            // Both ends are inclusive, so a crossing exactly at a structure falls in the earlier
            // segment. A crossing outside the tramo yields an empty list.
            if (progTravessia >= sorted[i].Progressiva && progTravessia <= sorted[i + 1].Progressiva)
            { segIdx = i; break; }
        }
        if (segIdx < 0) return resultado;

        var e1 = sorted[segIdx];
        var e2 = sorted[segIdx + 1];

        double span     = e2.Progressiva - e1.Progressiva;
        // Structures at the same chainage would divide by zero, so the midpoint is used instead.
        double fracao   = span > 1e-6 ? (progTravessia - e1.Progressiva) / span : 0.5;

        double Interp(double v1, double v2) => v1 + fracao * (v2 - v1);

        // Helper: parâmetro das catenárias pela tração/peso conhecidos
        void Adicionar(Point3D p1, Point3D p2, double tracao, double peso, double distLateral)
        {
            if (peso <= 0 || tracao <= 0) return;
            double c    = tracao / peso;
            var pts     = GerarPontosCatenaria3D(p1, p2, c, 100);
            // With 100 segments the curve has 101 points, so the height is read at the nearest
            // whole percent of the span: fracao 0.347 reads point 35. A degenerate curve has only
            // two points, which the clamp covers.
            int idx     = Math.Clamp((int)Math.Round(fracao * 100), 0, pts.Count - 1);
            resultado.Add((pts[idx].Z, distLateral));
        }

        // Interp and Adicionar capture this variable and are only called below, so they both see
        // the clamped value.
        fracao = Math.Clamp(fracao, 0, 1);

        // Geometria em coordenadas LOCAIS — origem na (0,0,0)
        var localOrigin = new Point3D(0, 0, 0);
        var latDir1     = Plano3DGeometriaService.CalcularVetorLateral(sorted, segIdx);
        var latDir2     = Plano3DGeometriaService.CalcularVetorLateral(sorted, segIdx + 1);

        var g1 = Plano3DGeometriaService.CalcularGeometriaEstrutura(e1, latDir1, localOrigin);
        var g2 = Plano3DGeometriaService.CalcularGeometriaEstrutura(e2, latDir2, localOrigin);

        // Cache de critérios e catálogo de cabos
        var criteriosCache = new Dictionary<string, CriterioModel>();
        var cabos          = CaboCatalogo.Carregar();

        // Results carry no cable label. The order is F1, F2, F3, PR1, PR2. A cable skipped for
        // zero traction or weight, or for an absent criterion, is simply left out, and the later
        // entries move up.
        var (tracaoCondutor, pesoCondutor) = ObterTracaoEPeso(caminhoProjeto, tramo.Criterio,    sorted, criteriosCache, cabos);

        // Condutores das fases (F1, F2, F3)
        Adicionar(g1.Fixacao.F1, g2.Fixacao.F1, tracaoCondutor, pesoCondutor, Interp(e1.DistLateralFase1, e2.DistLateralFase1));
        Adicionar(g1.Fixacao.F2, g2.Fixacao.F2, tracaoCondutor, pesoCondutor, Interp(e1.DistLateralFase2, e2.DistLateralFase2));
        Adicionar(g1.Fixacao.F3, g2.Fixacao.F3, tracaoCondutor, pesoCondutor, Interp(e1.DistLateralFase3, e2.DistLateralFase3));

        // Pára-raios (usam critério próprio)
        if (!string.IsNullOrEmpty(tramo.CriterioPR1))
        {
            var (tracaoPr1, pesoPr1) = ObterTracaoEPeso(caminhoProjeto, tramo.CriterioPR1, sorted, criteriosCache, cabos);
            Adicionar(g1.Fixacao.PR1, g2.Fixacao.PR1, tracaoPr1, pesoPr1, Interp(e1.DistLateralPR2PR3, e2.DistLateralPR2PR3));
        }

        if (!string.IsNullOrEmpty(tramo.CriterioPR2))
        {
            var (tracaoPr2, pesoPr2) = ObterTracaoEPeso(caminhoProjeto, tramo.CriterioPR2, sorted, criteriosCache, cabos);
            // PR2 uses the negated PR lateral distance, which places it on the opposite side from
            // PR1.
            Adicionar(g1.Fixacao.PR2, g2.Fixacao.PR2, tracaoPr2, pesoPr2, Interp(-e1.DistLateralPR2PR3, -e2.DistLateralPR2PR3));
        }

        return resultado; // coordenadas locais
    }

    // ─── Catenária em 3D ──────────────────────────────────────────────────────

    /// <summary>
    /// Calcula o ponto 3D da catenária entre p1 e p2 na fração t ∈ [0,1].
    /// X e Y são interpolados linearmente; Z segue c·cosh(s/c),
    /// consistente com a geração de pontos 3D.
    /// </summary>
    public static Point3D PontoNaCatenaria3D(Point3D p1, Point3D p2, double c, double fracao)
    {
        double dx = p2.X - p1.X, dy = p2.Y - p1.Y, dz = p2.Z - p1.Z;
        double L  = (p2 - p1).Length; // comprimento da corda 3D

        // Without a positive parameter or a measurable chord, the point lies on the straight
        // chord.
        if (c <= 0 || Math.Abs(L) < 1e-9)
            return new Point3D(p1.X + fracao * dx, p1.Y + fracao * dy, p1.Z + fracao * dz);

        double sh1 = Math.Sinh(L / (2.0 * c));
        double lam = Math.Abs(sh1) > 1e-12 ? dz / (2.0 * c * sh1) : 0.0;
        // d locates the lowest point of the curve along the chord, chosen so that z is 0 at s = 0
        // and equals dz at s = L. With level ends, dz = 0 gives lam = 0 and d = L / 2, the middle
        // of the chord.
        double d   = L / 2.0 - c * Math.Log(lam + Math.Sqrt(lam * lam + 1.0));
        double a   = Math.Cosh(d / c);

        // s runs along the 3D chord length, not the horizontal distance.
        double s = L * fracao;
        // deslocamento Z em relação à cota de p1
        double z = c * (Math.Cosh((s - d) / c) - a);
        return new Point3D(p1.X + fracao * dx, p1.Y + fracao * dy, p1.Z + z);
    }

    /// <summary>
    /// Gera uma lista de pontos 3D ao longo da catenária entre dois pontos
    /// dados no espaço 3D. O parâmetro de tensão "c" define a curvatura.
    /// </summary>
    public static Point3DCollection GerarPontosCatenaria3D(Point3D p1, Point3D p2, double c, int segmentos = 100)
    {
        double L = (p2 - p1).Length;
        var lista = new Point3DCollection();

        // These are the same degenerate cases as in PontoNaCatenaria3D, and only the two end
        // points are returned.
        if (c <= 0 || Math.Abs(L) < 1e-9)
        {
            lista.Add(p1); lista.Add(p2);
            return lista;
        }

        double dz = p2.Z - p1.Z;
        double sh1 = Math.Sinh(L / (2 * c));
        double lambda = Math.Abs(sh1) > 1e-12 ? (dz / (2 * c * sh1)) : 0;
        double d = L / 2.0 - c * Math.Log(lambda + Math.Sqrt(lambda * lambda + 1.0));
        double a = Math.Cosh(d / c);

        // Produces segmentos + 1 points, the first at p1 and the last at p2.
        for (int i = 0; i <= segmentos; i++)
        {
            double t = (double)i / segmentos;
            double s = L * t; // distância ao longo da corda 3D

            // X e Y seguem a corda; Z segue c·cosh(s/c) a partir da cota de p1.
            double z = c * (Math.Cosh((s - d) / c) - a);

            lista.Add(new Point3D(
                p1.X + t * (p2.X - p1.X),
                p1.Y + t * (p2.Y - p1.Y),
                p1.Z + z));
        }

        return lista;
    }
}
