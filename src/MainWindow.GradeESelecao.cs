/*
 * Hit-tests the profile drawing and draws its background grid. EncontrarCircuitoNaPosicao turns a
 * canvas click into a span (tramo) and cable by trying three tests in order: nearness to a
 * structure, then nearness to a catenary curve through EncontrarCurvaNaPosicao, then falling
 * inside a span's horizontal extent. Both search methods read the shared drawing state
 * _tramosLocados, _escalaH, _escalaV, _zoomFator, _cotaMin and BaseYCanvas. Those fields must
 * match the current drawing for the hit tests to line up with what is on screen. DesenharGrade
 * rebuilds gradeCanvas on its own, independent of the hit tests.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace JalsaFen
{
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
        /// <summary>
        /// Returns true with the span and cable found at canvas point (cx, cy), using the first of
        /// three tests that matches. It returns false with tramo null when none of them match.
        /// </summary>
        private bool EncontrarCircuitoNaPosicao(double cx, double cy, out TramoLocado tramo, out CaboSelecionadoTramo cabo)
        {
            tramo = null;
            cabo = CaboSelecionadoTramo.Condutor1;

            // A fixed screen distance of 30 pixels, divided by the zoom so that it becomes a
            // canvas distance. For example, at zoom 2 the tolerance is 15 canvas units.
            const double PIXEL_TOLERANCE = 30.0;
            double larguraTolerancia = PIXEL_TOLERANCE / (this._zoomFator);

            TramoLocado? tramoMaisProximoVertical = null;

            // This pass checks only horizontal distance, so cy is ignored. The tolerance shrinks
            // to each closer hit, so the span owning the nearest structure wins. On equal
            // distances the earlier span in the list is kept, because the test uses a strict
            // less-than.
            foreach (var t in _tramosLocados)
            {
                foreach (var e in t.Estruturas)
                {
                    double xEstrutura = e.Progressiva * this._escalaH;
                    double dist = Math.Abs(xEstrutura - cx);
                    if (dist < larguraTolerancia)
                    {
                        larguraTolerancia = dist;
                        tramoMaisProximoVertical = t;
                    }
                }
            }

            if (tramoMaisProximoVertical != null)
            {
                tramo = tramoMaisProximoVertical;
                // A hit near a structure always reports Condutor1, whatever cable is nearest
                // vertically.
                cabo = CaboSelecionadoTramo.Condutor1;
                return true;
            }

            // 2. CONTINUAR para a lógica de curvas
            if (EncontrarCurvaNaPosicao(cx, cy,
                out TramoLocado curvatramo, out CaboSelecionadoTramo curvacabo,
                out _, out _, out _, out _))
            {
                if (curvatramo != null)
                {
                    tramo = curvatramo;
                    cabo = curvacabo;
                    return true;
                }
            }

            // 3. CURSOR NO CORPO: Tolerância horizontal grande
            foreach (var t in _tramosLocados)
            {
                // Spans with no structures are skipped here, because Min and Max throw on an empty
                // sequence.
                if (t.Estruturas.Count == 0) continue;
                double tramoMinX = t.Estruturas.Min(e => e.Progressiva) * _escalaH;
                double tramoMaxX = t.Estruturas.Max(e => e.Progressiva) * _escalaH;
                // The first span in list order whose structure range contains cx wins, even if
                // spans overlap.
                if (cx >= tramoMinX && cx <= tramoMaxX)
                {
                    tramo = t;
                    cabo = CaboSelecionadoTramo.Condutor1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the catenary curve nearest to the click within 20 screen pixels, checked
        /// vertically at the click's progressive. It returns true only when some curve is inside
        /// that tolerance. The out values then give the span, the cable, the two bounding
        /// structures and the attachment offsets used for that curve. Otherwise the out values keep
        /// their defaults of null and zero.
        /// </summary>
        private bool EncontrarCurvaNaPosicao(double cx, double cy,
            out TramoLocado tramo, out CaboSelecionadoTramo cabo,
            out EstruturaLocada estEsq, out EstruturaLocada estDir,
            out double alturaExtra1, out double alturaExtra2)
        {
            tramo = null;
            cabo = CaboSelecionadoTramo.Condutor1;
            estEsq = null;
            estDir = null;
            alturaExtra1 = 0;
            alturaExtra2 = 0;

            double scale = _escalaH * _escalaV;
            double TOL_COTA = 20.0 / _zoomFator;

            // The best distance found so far starts at the tolerance, so only curves closer than
            // 20/zoom canvas units can win.
            double menorDistCurva = TOL_COTA;
            double progressivaClick = cx / _escalaH;

            TramoLocado? melhorTramo = null;
            CaboSelecionadoTramo melhorCabo = CaboSelecionadoTramo.Condutor1;
            EstruturaLocada? melhorEsq = null, melhorDir = null;
            double melhorExtra1 = 0, melhorExtra2 = 0;

            foreach (var t in _tramosLocados)
            {
                // A curve needs at least two structures. Sorting by progressive makes neighbours
                // in the list consecutive structures along the line.
                if (t.Estruturas.Count < 2) continue;

                var estOrdenadas = t.Estruturas.OrderBy(e => e.Progressiva).ToList();

                var (tracaoBase, pesoBase) = CarregarDadosParaCatenaria(estOrdenadas, t.Criterio);

                // A manual tension override, when set, replaces the tension read from the
                // criterion. The curve parameter is tension divided by weight, and it stays null
                // unless both are positive.
                double tracaoEfetivaBase = t.TracaoManualOverride ?? tracaoBase;
                double? kc = (tracaoEfetivaBase > 0 && pesoBase > 0) ? (tracaoEfetivaBase / pesoBase) : (double?)null;

                double? kc2 = null;
                if (!string.IsNullOrEmpty(t.CriterioCirc2))
                {
                    var (tracaoBase2, pesoBase2) = CatenariaService.ObterTracaoEPeso(
                        Globais.CaminhoProjetoAtivo, t.CriterioCirc2,
                        estOrdenadas, _criteriosCacheDesenho,
                        _cabosCacheDesenho ?? CaboCatalogo.Carregar());
                    double tracaoEfetiva2 = t.TracaoManualOverrideCirc2 ?? tracaoBase2;
                    if (tracaoEfetiva2 > 0 && pesoBase2 > 0)
                        kc2 = tracaoEfetiva2 / pesoBase2;
                }

                double? k1 = null, k2 = null;
                if (!string.IsNullOrEmpty(t.CriterioPR1))
                {
                    var (tracaoBasePR1, pesoBasePR1) = CatenariaService.ObterTracaoEPeso(
                        Globais.CaminhoProjetoAtivo, t.CriterioPR1,
                        estOrdenadas, _criteriosCacheDesenho,
                        _cabosCacheDesenho ?? CaboCatalogo.Carregar());
                    double tracaoEfetivaPR1 = t.TracaoManualOverridePR1 ?? tracaoBasePR1;
                    if (tracaoEfetivaPR1 > 0 && pesoBasePR1 > 0)
                        k1 = tracaoEfetivaPR1 / pesoBasePR1;
                }
                if (!string.IsNullOrEmpty(t.CriterioPR2))
                {
                    var (tracaoBasePR2, pesoBasePR2) = CatenariaService.ObterTracaoEPeso(
                        Globais.CaminhoProjetoAtivo, t.CriterioPR2,
                        estOrdenadas, _criteriosCacheDesenho,
                        _cabosCacheDesenho ?? CaboCatalogo.Carregar());
                    double tracaoEfetivaPR2 = t.TracaoManualOverridePR2 ?? tracaoBasePR2;
                    if (tracaoEfetivaPR2 > 0 && pesoBasePR2 > 0)
                        k2 = tracaoEfetivaPR2 / pesoBasePR2;
                }

                // A span is skipped when no cable has a usable tension-to-weight ratio.
                if (!kc.HasValue && !kc2.HasValue && !k1.HasValue && !k2.HasValue) continue;

                for (int i = 0; i < estOrdenadas.Count - 1; i++)
                {
                    var e1 = estOrdenadas[i];
                    var e2 = estOrdenadas[i + 1];

                    // Testa um cabo e atualiza o melhor resultado
                    void TestarCabo(CaboSelecionadoTramo tipo, double? k, double alturaExtraE1, double alturaExtraE2)
                    {
                        // A cable with no ratio is not tested. Every successful test updates the
                        // best-result variables captured from the enclosing method.
                        if (!k.HasValue) return;

                        // ✅ Para F2/F3, as duas estruturas estão deslocadas com a ferragem
                        double cotaEsq = e1.CotaTerreno + e1.AlturaUtil + alturaExtraE1;
                        // Attachment elevation is ground elevation plus useful height plus the
                        // extra offset. A larger extra offset therefore moves the attachment point
                        // upward on the drawing.
                        double cotaDir = e2.CotaTerreno + e2.AlturaUtil + alturaExtraE2;

                        double cotaVertice = CotaNaCatenaria(
                            e1.Progressiva, cotaEsq,
                            e2.Progressiva, cotaDir,
                            k.Value, progressivaClick);

                        // Converts the curve elevation to canvas Y and measures its vertical
                        // distance from the click. For example, with BaseYCanvas 1000, elevation
                        // 120, _cotaMin 100 and scale 2, the curve sits at Y 960, so a click at cy
                        // 955 gives a distance of 5.
                        double distCurva = Math.Abs(BaseYCanvas - (cotaVertice - _cotaMin) * scale - cy);

                        if (distCurva < menorDistCurva)
                        {
                            menorDistCurva = distCurva;
                            melhorTramo = t;
                            melhorCabo = tipo;
                            melhorEsq = e1;
                            melhorDir = e2;
                            melhorExtra1 = alturaExtraE1;
                            melhorExtra2 = alturaExtraE2;
                        }
                    }

                    // Only the span between e1 and e2 that contains the click is tested. A click
                    // exactly on a structure falls inside both neighbouring spans, and because the
                    // comparison is strict, the earlier span keeps the win on a tie.
                    if (progressivaClick < e1.Progressiva || progressivaClick > e2.Progressiva) continue;

                    // 1. Topo normal
                    TestarCabo(CaboSelecionadoTramo.Condutor1, kc, 0, 0);

                    // 2. F1 (Sempre a uma DistF1F2 de altura)
                    TestarCabo(CaboSelecionadoTramo.Condutor1, kc, e1.DistF1F2, e2.DistF1F2);

                    // ✅ 3. F2 (A DistF1F2 + DistF2F3 de altura)
                    TestarCabo(CaboSelecionadoTramo.Condutor1, kc, e1.DistF1F2 + e1.DistF2F3, e2.DistF1F2 + e2.DistF2F3);

                    // 4. Circuito duplo
                    if (e1.CircuitoDuplo && e2.CircuitoDuplo)
                    {
                        // Second-circuit curves are tested only when both structures are
                        // double-circuit.
                        TestarCabo(CaboSelecionadoTramo.Condutor2, kc2, 0, 0);
                        TestarCabo(CaboSelecionadoTramo.Condutor2, kc2, e1.DistF1F2, e2.DistF1F2);
                        TestarCabo(CaboSelecionadoTramo.Condutor2, kc2, e1.DistF1F2 + e1.DistF2F3, e2.DistF1F2 + e2.DistF2F3);
                    }

                    // 5. Cabos F3
                    // O F3 é o ponto mais baixo. A sua altura total é DistF1F2 + DistF2F3
                    TestarCabo(CaboSelecionadoTramo.PR1, k1,
                        e1.DistF1F2 + e1.DistF2F3 + e1.OffsetPR1DoCaboF3,
                        e2.DistF1F2 + e2.DistF2F3 + e2.OffsetPR1DoCaboF3);
                    TestarCabo(CaboSelecionadoTramo.PR2, k2,
                        e1.DistF1F2 + e1.DistF2F3 + e1.OffsetPR2DoCaboF3,
                        e2.DistF1F2 + e2.DistF2F3 + e2.OffsetPR2DoCaboF3);
                }
            }

            tramo = melhorTramo;
            cabo = melhorCabo;
            estEsq = melhorEsq;
            estDir = melhorDir;
            alturaExtra1 = melhorExtra1;
            alturaExtra2 = melhorExtra2;
            // Success is decided by whether any curve beat the tolerance.
            return tramo != null;
        }

        /// <summary>
        /// Clears gradeCanvas and then draws vertical and horizontal lines every ZoomMax units over
        /// a largura by altura area. Clearing first stops a redraw from stacking duplicate lines.
        /// </summary>
        private void DesenharGrade(double largura = 5000, double altura = 3000)
        {
            gradeCanvas.Children.Clear();
            for (double x = 0; x <= largura; x += ZoomMax)
            {
                // Lines at exact multiples of 250 are drawn thicker with BrushGradeEi. For
                // example, with a step of 50, every fifth line is heavy. If the step does not
                // divide 250, such lines occur only where x happens to land on a multiple.
                bool isEi = (x % 250 == 0);
                var l = new Line
                {
                    X1 = x,
                    Y1 = 0,
                    X2 = x,
                    Y2 = altura,
                    Stroke = isEi ? BrushGradeEi : BrushGrade,
                    StrokeThickness = isEi ? 0.8 : 0.4
                };
                gradeCanvas.Children.Add(l);
            }
            for (double y = 0; y <= altura; y += ZoomMax)
            {
                bool isEi = (y % 250 == 0);
                var l = new Line
                {
                    X1 = 0,
                    Y1 = y,
                    X2 = largura,
                    Y2 = y,
                    Stroke = isEi ? BrushGradeEi : BrushGrade,
                    StrokeThickness = isEi ? 0.8 : 0.4
                };
                gradeCanvas.Children.Add(l);
            }
        }
	}
}
