using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace JalsaFen;

/// <summary>
/// Lógica de geometria 3D, extraída do ViewModel para testabilidade.
/// Nunca 2D expandido para 3D — matemática direta em coordenadas tridimensionais.
/// </summary>
public static class Plano3DGeometriaService
{
    /// <summary>Ponto de origem para coordenadas relativas.</summary>
    public static Point3D ObterOrigem(PerfilData? perfil, List<TramoLocado> tramos)
    {
        if (perfil != null && perfil.Vertices.Count > 0)
        {
            var v0  = perfil.Vertices[0];
            double cotaMin = perfil.Pontos.Count > 0 ? perfil.Pontos.Min(p => p.Cota) : 0;
            return new Point3D(v0.X, v0.Y, cotaMin);
        }
        var primeira = tramos.SelectMany(t => t.Estruturas).FirstOrDefault(e => e.UtmX != 0 || e.UtmY != 0);
        return primeira != null
            ? new Point3D(primeira.UtmX, primeira.UtmY, primeira.CotaTerreno)
            : new Point3D(0, 0, 0);
    }

    /// <summary>Converte pontos de terreno UTM em coordenadas relativas 3D.</summary>
    public static List<Point3D> CalcularPontosTerreno(PerfilData perfil, Point3D origem)
    {
        var pontos = new List<Point3D>(perfil.Pontos.Count);
        foreach (var p in perfil.Pontos)
        {
            var (x, y) = InterpolarUtm(perfil.Vertices, p.Progressiva);
            pontos.Add(new Point3D(x - origem.X, y - origem.Y, p.Cota - origem.Z));
        }
        return pontos;
    }

    /// <summary>Formata ângulo de deflexão em DD°MM' E/D.</summary>
    public static string FormatarAngulo(double anguloDeflexao)
    {
        bool esquerda = anguloDeflexao > 0;
        double abs    = Math.Abs(anguloDeflexao);
        int graus     = (int)abs;
        int minutos   = (int)((abs - graus) * 60);
        return $"{graus}°{minutos:D2}' {(esquerda ? "E" : "D")}";
    }

    /// <summary>
    /// Extrai estruturas únicas dos tramos (sobrecarga de continuidade na junção).
    /// </summary>
    public static List<EstruturaLocada> EstruturasUnicasGlobais(List<TramoLocado> tramos)
    {
        var vistos  = new HashSet<(long, long)>();
        var result  = new List<EstruturaLocada>();
        foreach (var e in tramos.SelectMany(t => t.Estruturas).OrderBy(e => e.Progressiva))
            if (vistos.Add(PosKey(e)))
                result.Add(e);
        return result;
    }

    /// <summary>Chave de posição (resolução de 5cm).</summary>
    public static (long X, long Y) PosKey(EstruturaLocada e) =>
        ((long)Math.Round(e.UtmX * 20), (long)Math.Round(e.UtmY * 20));

    /// <summary>Vetor lateral médio (perpendicular à linha) no índice i.</summary>
    public static Vector3D CalcularVetorLateral(List<EstruturaLocada> sorted, int i)
    {
        Vector3D vDir;
        if (sorted.Count == 1)
            vDir = new Vector3D(1, 0, 0);
        else if (i == 0)
            vDir = new Vector3D(sorted[1].UtmX - sorted[0].UtmX, sorted[1].UtmY - sorted[0].UtmY, 0);
        else if (i == sorted.Count - 1)
            vDir = new Vector3D(sorted[i].UtmX - sorted[i - 1].UtmX, sorted[i].UtmY - sorted[i - 1].UtmY, 0);
        else
            vDir = new Vector3D(sorted[i + 1].UtmX - sorted[i - 1].UtmX, sorted[i + 1].UtmY - sorted[i - 1].UtmY, 0);

        if (vDir.Length < 1e-9) vDir = new Vector3D(1, 0, 0);
        vDir.Normalize();
        return new Vector3D(vDir.Y, -vDir.X, 0);
    }

    /// <summary>Calcula geometria 3D completa de uma estrutura.</summary>
    /// <remarks>
    /// Suspensão (<c>ComprimentoIsolador &gt; 0</c>): a travessa de cada fase fica
    /// <c>ComprimentoIsolador</c> acima da fase e o isolador liga a ponta da travessa
    /// à ponta da fase.
    /// Retenção: os cabos de fase vão direto à ponta da travessa — sem isolador.
    /// </remarks>
    public static EstruturaGeometria3D CalcularGeometriaEstrutura(EstruturaLocada est,
                                                            Vector3D  lateralDireita,
                                                            Point3D   origem)
    {
        double zF1 = est.CotaTerreno + est.AlturaUtil;
        double zF2 = zF1 + est.DistF1F2;
        double zF3 = zF2 + est.DistF2F3;

        double zPR1Local = zF3 + est.OffsetPR1DoCaboF3;
        double zPR2Local = zF3 + est.OffsetPR2DoCaboF3;

        bool suspensao = est.ComprimentoIsolador > 0;

        double zTopo = Math.Max(Math.Max(zPR1Local, zPR2Local), zF3 + est.ComprimentoIsolador);

        double bx = est.UtmX - origem.X, by = est.UtmY - origem.Y;
        var travessas  = new List<SegmentoLinha>();
        var isoladores = new List<SegmentoLinha>();

        Point3D Base(double z) => new(bx, by, z - origem.Z);
        Point3D Ponta(double lateral, double z) => new(
            bx + lateralDireita.X * lateral, by + lateralDireita.Y * lateral, z - origem.Z);

        void Travessa(double lateral, double z) => travessas.Add(new(Base(z), Ponta(lateral, z)));

        // Fase: travessa no topo do isolador; em suspensão, isolador até a altura da fase.
        Point3D EngateFase(double lateral, double alturaFase)
        {
            double zOutriggerFase = alturaFase + est.ComprimentoIsolador;
            Travessa(lateral, zOutriggerFase);
            if (!suspensao)
                return Ponta(lateral, zOutriggerFase);     // retenção: fase na ponta da travessa

            var pontaIso = Ponta(lateral, zOutriggerFase);
            var pontaFase = Ponta(lateral, alturaFase);
            isoladores.Add(new(pontaIso, pontaFase));
            return pontaFase;                              // cabo de fase até aqui
        }

        Point3D f1Eng = EngateFase(est.DistLateralFase1, zF1);
        Point3D f2Eng = EngateFase(est.DistLateralFase2, zF2);
        Point3D f3Eng = EngateFase(est.DistLateralFase3, zF3);

        Point3D? c2f1Eng = null, c2f2Eng = null, c2f3Eng = null;
        if (est.CircuitoDuplo)
        {
            // Circuito 2 espelhado no lado oposto: direto ao braço em retenção,
            // com isolador em suspensão.
            c2f1Eng = EngateFase(-est.DistLateralFase1, zF1);
            c2f2Eng = EngateFase(-est.DistLateralFase2, zF2);
            c2f3Eng = EngateFase(-est.DistLateralFase3, zF3);
        }

        Travessa(est.DistLateralPR2PR3, zPR1Local);
        Point3D pr1 = Ponta(est.DistLateralPR2PR3, zPR1Local);
        Travessa(-est.DistLateralPR2PR3, zPR2Local);
        Point3D pr2 = Ponta(-est.DistLateralPR2PR3, zPR2Local);

        var fix = new PontosFixacao(f1Eng, f2Eng, f3Eng, pr1, pr2, c2f1Eng, c2f2Eng, c2f3Eng);
        return new EstruturaGeometria3D(
            Base(est.CotaTerreno), Base(zTopo),
            travessas, isoladores, fix,
            Base(zTopo + 3.0), $"{est.Numero}-{est.Tipo}");
    }

    /// <summary>Interpola coordenadas UTM em uma progressiva dada.</summary>
    public static (double utmX, double utmY) InterpolarUtm(
        List<VerticeAlinhamento> verts, double progressiva)
    {
        if (verts.Count == 0)  return (0, 0);
        if (verts.Count == 1)  return (verts[0].X, verts[0].Y);
        if (progressiva <= verts[0].Progressiva) return (verts[0].X, verts[0].Y);
        if (progressiva >= verts[^1].Progressiva) return (verts[^1].X, verts[^1].Y);

        for (int i = 0; i < verts.Count - 1; i++)
        {
            var v1 = verts[i]; var v2 = verts[i + 1];
            if (progressiva >= v1.Progressiva && progressiva <= v2.Progressiva)
            {
                double t = (progressiva - v1.Progressiva) / (v2.Progressiva - v1.Progressiva);
                return (v1.X + t * (v2.X - v1.X), v1.Y + t * (v2.Y - v1.Y));
            }
        }
        return (verts[^1].X, verts[^1].Y);
    }

    /// <summary>
    /// Cruzamento entre eixo principal e linha de travessia.
    /// Retorna tanto a progressiva de intersecção quanto as tangentes (dirX/dirY)
    /// do principal (ponto P1) e da travessia (ponto P2), normalizadas (módulo 1).
    /// Se inexistente, retorna false.
    /// </summary>
    /// <remarks>
    /// As tangentes são necessárias para converter o afastamento LATERAL da travessia em
    /// um DESVIO NA PROGRESSIVA (ao longo do eixo principal). Isso vale para QUALQUER
    /// curvatura (retilíneo, curva, S) do principal e da travessia, e para cruzamentos
    /// de qualquer ângulo — não apenas ortogonais.
    /// </remarks>
    public static bool EncontrarCruzamentoAlinhamentos(
        List<VerticeAlinhamento> principal,
        List<VerticeAlinhamento> travessia,
        out double progPrincipal,
        out double progTravessia,
        out double tanPrincipalX, out double tanPrincipalY,
        out double tanTravessiaX, out double tanTravessiaY)
    {
        for (int i = 0; i < principal.Count - 1; i++)
        {
            var pA = principal[i];
            var pB = principal[i + 1];
            double alongP = Math.Sqrt((pB.X - pA.X) * (pB.X - pA.X) + (pB.Y - pA.Y) * (pB.Y - pA.Y));
            if (alongP < 1e-9) continue;

            for (int j = 0; j < travessia.Count - 1; j++)
            {
                var tA = travessia[j];
                var tB = travessia[j + 1];

                if (InterseccaoSegmentos(
                        pA.X, pA.Y, pB.X, pB.Y,
                        tA.X, tA.Y, tB.X, tB.Y,
                        out double t, out double u))
                {
                    double alongT = Math.Sqrt((tB.X - tA.X) * (tB.X - tA.X) + (tB.Y - tA.Y) * (tB.Y - tA.Y));
                    if (alongT < 1e-9) continue;

                    progPrincipal   = pA.Progressiva + t * (pB.Progressiva - pA.Progressiva);
                    progTravessia   = tA.Progressiva + u * (tB.Progressiva - tA.Progressiva);
                    tanPrincipalX   = (pB.X - pA.X) / alongP;
                    tanPrincipalY   = (pB.Y - pA.Y) / alongP;
                    tanTravessiaX   = (tB.X - tA.X) / alongT;
                    tanTravessiaY   = (tB.Y - tA.Y) / alongT;
                    return true;
                }
            }
        }
        progPrincipal = 0; progTravessia = 0; tanPrincipalX = 1; tanPrincipalY = 0; tanTravessiaX = 0; tanTravessiaY = 1;
        return false;
    }

    /// <summary>
    /// Converte o afastamento LATERAL (distância ortogonal até a travessia) em DESVIO NA
    /// PROGRESSIVA (ao longo do eixo principal) via projeção pela tangente do principal:
    ///     distLateral = desvioNaProgressiva * (tangentePrincipal · perpendiculorTravessia)
    /// onde <c>(tangentePrincipal · perpendiculorTravessia) = perpX * tanPrincipalX + perpY * tanPrincipalY</c>.
    /// Retorna o próprio afastamento caso as duas tangentes sejam (quase) paralelas.
    /// Funciona para qualquer combinação de curvatura (retilíneo, curva, S) e qualquer ângulo.
    /// </summary>
    public static double DesvioProgressivaPorAfastamentoLateral(
        double tanPrincipalX, double tanPrincipalY,
        double tanTravessiaX, double tanTravessiaY,
        double distLateral)
    {
        double cross = tanPrincipalX * tanTravessiaY - tanPrincipalY * tanTravessiaX;
        if (Math.Abs(cross) < 0.05) return distLateral;
        return distLateral / cross;
    }

    private static bool InterseccaoSegmentos(
        double x1, double y1, double x2, double y2,
        double x3, double y3, double x4, double y4,
        out double t, out double u)
    {
        t = u = 0;
        double d = (x2 - x1) * (y4 - y3) - (y2 - y1) * (x4 - x3);
        if (Math.Abs(d) < 1e-9) return false;
        t = ((x3 - x1) * (y4 - y3) - (y3 - y1) * (x4 - x3)) / d;
        u = ((x3 - x1) * (y2 - y1) - (y3 - y1) * (x2 - x1)) / d;
        return t >= 0 && t <= 1 && u >= 0 && u <= 1;
    }

    /// <summary>Busca o terreno mais próximo de uma progressiva (O(log n)).</summary>
    public static PontoTerrenoPerfil PontoMaisProximo(
        List<PontoTerrenoPerfil> pontos, double progressiva)
    {
        int lo = 0, hi = pontos.Count - 1;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (pontos[mid].Progressiva < progressiva) lo = mid + 1;
            else                                        hi = mid;
        }
        // lo é o primeiro ponto >= progressiva; confere também lo-1
        if (lo > 0 &&
            Math.Abs(pontos[lo - 1].Progressiva - progressiva) <=
            Math.Abs(pontos[lo].Progressiva     - progressiva))
            return pontos[lo - 1];
        return pontos[lo];
    }

    // ── Tipos ─────────────────────────────────────────────────────────────────
    public record PontosFixacao(
        Point3D F1, Point3D F2, Point3D F3,
        Point3D PR1, Point3D PR2,
        Point3D? C2F1 = null, Point3D? C2F2 = null, Point3D? C2F3 = null)
    {
        public bool TemCircuito2 => C2F1.HasValue && C2F2.HasValue && C2F3.HasValue;
    }

    public record EstruturaGeometria3D(
        Point3D                      Base,
        Point3D                      Topo,
        List<SegmentoLinha>          Travessas,
        List<SegmentoLinha>          Isoladores,
        PontosFixacao                Fixacao,
        Point3D                      LabelPos,
        string?                      LabelTexto);

    public record SegmentoLinha(Point3D De, Point3D Para);
}
