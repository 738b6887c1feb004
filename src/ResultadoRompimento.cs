/*
 * Estimates the tension reached in a line section when a conductor breaks, and the resulting cable
 * height over an obstacle. Calcular sorts the structures by progressive, derives the ruling span,
 * and gets the final horizontal tension from CalculoTracao. It then walks outward from each
 * structure, swinging the insulator strings span by span with Anx and Fnx to find the reduced
 * tension on each side. The lower tension of the two structures around the obstacle gives a
 * catenary, which is evaluated at the obstacle progressive.
 */
using System;
using System.Linq;

namespace JalsaFen
{
    /// <summary>
    /// Holds the governing tension, the cable elevation and clearance at the obstacle, and the
    /// progressive and attachment height (ground elevation plus AlturaUtil) of the two structures
    /// bounding the obstacle's span.
    /// </summary>
    public record ResultadoRompimento(
        double TracaoRomp,
        double CotaCaboObst,
        double Distancia,
        double Prog1,
        double H1,
        double Prog2,
        double H2);

    public static class RompimentoService
    {
        /// <summary>
        /// Returns null when there are fewer than two structures, the criterion or cable is
        /// missing, the cable weight is not positive, or the obstacle is not strictly inside the
        /// section.
        /// </summary>
        public static ResultadoRompimento? Calcular(
            TramoLocado tramo,
            double progressivaOBST,
            double cotaOBST,
            double compCad,
            double pesoCad,
            string caminhoProjeto)
        {
            var estruturas = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
            if (estruturas.Count < 2) return null;

            var criterio = CriterioService.Carregar(caminhoProjeto, tramo.Criterio);
            if (criterio == null) return null;

            var cabos = CaboCatalogo.Carregar();
            var cabo = cabos.FirstOrDefault(c => c.Nome == criterio.CaboSelecionado);
            if (cabo == null || cabo.Peso <= 0) return null;

            // Ruling span is sqrt(sum span³ / sum span); for spans 300 and 400 this is
            // sqrt(91e6/700) ≈ 360.6.
            double numerador = 0, denominador = 0;
            for (int i = 0; i < estruturas.Count - 1; i++)
            {
                double vao = estruturas[i + 1].Progressiva - estruturas[i].Progressiva;
                numerador += vao * vao * vao;
                denominador += vao;
            }
            if (denominador <= 0) return null;
            // Assigned on the loaded criterio before it is passed to CalculoTracao.Calcular.
            criterio.VaoBasico = Math.Sqrt(numerador / denominador);

            var tensoes = CalculoTracao.Calcular(criterio, cabo);
            double h = tensoes.HFinal;
            double w = cabo.Peso;
            double c = h / w;
            double A = cabo.Area;
            double E = cabo.ModElastFinal;

            int N = estruturas.Count;
            double[] AN = new double[N];
            for (int i = 0; i < N - 1; i++)
                AN[i] = estruturas[i + 1].Progressiva - estruturas[i].Progressiva;

            // L[i] is the horizontal distance from structure i to the catenary's lowest point in
            // span i, using the attachment height difference; it stays 0 when the denominator
            // vanishes.
            double[] L = new double[N];
            for (int i = 0; i < N - 1; i++)
            {
                double hn = AN[i];
                double hndes = (estruturas[i + 1].CotaTerreno + estruturas[i + 1].AlturaUtil) -
                               (estruturas[i].CotaTerreno + estruturas[i].AlturaUtil);
                double denom = 2 * c * Math.Sinh(hn / (2 * c));
                if (Math.Abs(denom) > 1e-12)
                    L[i] = hn / 2 - c * Math.Log(hndes / denom + Math.Sqrt(hndes / denom * (hndes / denom) + 1));
            }

            // AX[i] is the weight span at structure i, from the lowest point on its left to the
            // lowest point on its right; end structures get only their one side.
            double[] AX = new double[N];
            AX[0] = N > 1 ? L[0] : 0;
            for (int i = 1; i < N - 1; i++)
                AX[i] = AN[i - 1] - L[i - 1] + L[i];
            if (N >= 2) AX[N - 1] = AN[N - 2] - L[N - 2];

            // End structures get zero counts, so the swing loops below skip them.
            int[] NLE = new int[N], NLD = new int[N];
            for (int i = 0; i < N; i++)
            {
                bool ehExtremo = (i == 0) || (i == N - 1);
                NLE[i] = ehExtremo ? 0 : i;
                NLD[i] = ehExtremo ? 0 : N - 1 - i;
            }

            // Counts structures before the obstacle; with progressives 0, 300, 700 and an obstacle
            // at 450, NTRECHO is 2, so the obstacle lies between indices 1 and 2.
            int NTRECHO = 0;
            for (int i = 0; i < N; i++)
                if (estruturas[i].Progressiva < progressivaOBST) NTRECHO = i + 1;
            if (NTRECHO == 0 || NTRECHO >= N) return null;

            double[] trocaEsq = new double[N + 1];
            double[] trocaDir = new double[N + 1];

            for (int n = 1; n <= N; n++)
            {
                // At most seven spans to the right are chained, matching the eight-slot arrays.
                int ne = Math.Min(NLD[n - 1], 7);
                double[] ane = new double[8], vge = new double[8];
                for (int k = 1; k <= ne; k++)
                {
                    int an = n - 1 + k - 1;
                    if (an < N - 1) { ane[k] = AN[an]; vge[k] = AX[an]; }
                }

                double[] vgn = new double[8], fn = new double[8], gn = new double[8], dn = new double[9];
                vgn[ne] = h; vgn[0] = h; dn[ne + 1] = 0;
                if (NLD[n - 1] != 0)
                {
                    // Each pass lowers the far tension by 0.001 and recomputes back toward the
                    // structure until the tension at slot 0 falls below 0.5% of h; the slot-1
                    // value of the last pass is kept.
                    while (vgn[0] >= 0.005 * h)
                    {
                        for (int k = ne; k >= 0; k--)
                        {
                            if (k == ne) vgn[k] -= 0.001;
                            else vgn[k] = vgn[k + 1] - fn[k + 1];
                            double Cn = vgn[k] / w;
                            gn[k] = Anx(Cn, h, vgn[k], ane[k], c, A, E);
                            dn[k] = ane[k] + dn[k + 1] - gn[k];
                            // Keeps the displacement just under the string length so Fnx still
                            // yields a finite, nonzero force.
                            if (dn[k] >= compCad) dn[k] = compCad - 0.00001;
                            fn[k] = Fnx(w, vge[k], pesoCad, compCad, dn[k]);
                        }
                        dn[ne + 1] = 0;
                        trocaEsq[n] = vgn[1];
                    }
                }

                int nd = Math.Min(NLE[n - 1], 7);
                double[] and = new double[8], vgd = new double[8];
                for (int k = 1; k <= nd; k++)
                {
                    // Mirrors the right-hand chain, stepping leftward through AN and taking each
                    // span's right-end weight span.
                    int an = n - 1 - k;
                    if (an >= 0 && an < N - 1) { and[k] = AN[an]; vgd[k] = AX[an + 1]; }
                }

                double[] vgnd = new double[8], fnd = new double[8], gnd = new double[8], dnd = new double[9];
                vgnd[nd] = h; vgnd[0] = h; dnd[nd + 1] = 0;
                if (NLE[n - 1] != 0)
                {
                    while (vgnd[0] >= 0.005 * h)
                    {
                        for (int k = nd; k >= 0; k--)
                        {
                            if (k == nd) vgnd[k] -= 0.001;
                            else vgnd[k] = vgnd[k + 1] - fnd[k + 1];
                            double Cn = vgnd[k] / w;
                            gnd[k] = Anx(Cn, h, vgnd[k], and[k], c, A, E);
                            dnd[k] = and[k] + dnd[k + 1] - gnd[k];
                            if (dnd[k] >= compCad) dnd[k] = compCad - 0.00001;
                            fnd[k] = Fnx(w, vgd[k], pesoCad, compCad, dnd[k]);
                        }
                        dnd[nd + 1] = 0;
                        trocaDir[n - 1] = vgnd[1];
                    }
                }
            }

            double TE = trocaEsq[NTRECHO];
            double TD = trocaDir[NTRECHO];
            // A missing or nonpositive side result falls back to 50000.
            if (TE <= 0) TE = 50000;
            if (TD <= 0) TD = 50000;

            double TRACAO = Math.Min(TE, TD);
            int IP = NTRECHO - 1, JP = NTRECHO;
            double PI = estruturas[IP].Progressiva;
            double HNI = estruturas[IP].CotaTerreno + estruturas[IP].AlturaUtil;
            double PF = estruturas[JP].Progressiva;
            double HNF = estruturas[JP].CotaTerreno + estruturas[JP].AlturaUtil;
            double APN = PF - PI;
            double HNN = HNF - HNI;
            // Catenary parameter of the governing tension, used to rebuild the obstacle span's
            // curve and its height at the obstacle progressive.
            double CCCC = TRACAO / w;
            double SenhX = Math.Sinh(APN / (2 * CCCC));
            double XX = Math.Abs(SenhX) > 1e-12 ? HNN / (2 * CCCC * SenhX) : 0;
            double ASH = APN / 2 - CCCC * Math.Log(XX + Math.Sqrt(XX * XX + 1));
            double CSH = Math.Cosh(ASH / CCCC);
            double ANH = progressivaOBST - PI;
            double HNH = CCCC * (Math.Cosh((ANH - ASH) / CCCC) - CSH);
            double HATUAL = HNI + HNH;
            // Positive means the cable passes above the obstacle elevation.
            double DIST = HATUAL - cotaOBST;

            return new ResultadoRompimento(TRACAO, HATUAL, DIST, PI, HNI, PF, HNF);
        }

        /// <summary>
        /// Returns 2·Cn·asinh(val); it gives 0 when Hn or S·E is near zero.
        /// </summary>
        private static double Anx(double Cn, double H, double Hn, double An, double C, double S, double E)
        {
            if (Math.Abs(Hn) < 1e-12 || Math.Abs(S * E) < 1e-12) return 0;
            double val = (H / Hn) * Math.Sinh(An / (2 * C)) * (1 - (H / Hn) / (S * E));
            return 2 * Cn * Math.Log(val + Math.Sqrt(val * val + 1));
        }

        private static double Fnx(double w, double VGn, double PCn, double CompCad, double DN)
        {
            // Ratio at or below 1 (displacement equal to or beyond the string length, or negative)
            // yields no force; otherwise vertical load times d/sqrt(L²−d²).
            double ratio = CompCad / DN;
            if (ratio <= 1) return 0;
            return (w * VGn + PCn / 2) / Math.Sqrt(ratio * ratio - 1);
        }
    }
}
