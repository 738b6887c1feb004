/*
 * Builds the elevation profiles around one structure row for two section types and opens a window
 * that receives them. For "SE" rows, four leg points are placed around the row's first plan point
 * at each width step, and for "CR" rows, two points are placed perpendicular to the line. Each
 * point's ground elevation is interpolated from the TIN in `triangulos`. The plan points go into
 * the shared `GlobaisSecoes.PlantaP*` and `PerfilP*` lists, and the elevations and their offsets
 * from the row's elevation go into local lists handed to `LocacaoSE` or `LocacaoCR`. When that
 * window closes, the grid row is refreshed.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace JalsaFen;

public partial class SecoesControl : UserControl
{
    /// <summary>
    /// Gathers the four-leg elevations for one row at every width from `LarguraInicialDXF` to
    /// `MaiorLarguraDXF`, fills the shared plan lists, and opens a `LocacaoSE` window with the
    /// results.
    /// </summary>
    private void Desenho3DsecoesSE(int linhaMatriz)
    {
        try
        {



            // A null or empty extension list stops here with a message, before any shared list is
            // cleared.
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual vazia DesenhoDXFestruturaSE.");
                return;
            }


            //-------------------------------------------------------------------------------------    
            double Z1PLANTASECAO = MatrizdeDados[linhaMatriz, 8];                    
            // Point 1 (columns 6, 7) is the centre the legs radiate from, and its elevation is
            // read as stored in column 8 above rather than interpolated. Point 2 (columns 9, 10)
            // only gives the direction.
            double X1PLANTASECAO = MatrizdeDados[linhaMatriz, 6];
            double Y1PLANTASECAO = MatrizdeDados[linhaMatriz, 7];
            double X2PLANTASECAO = MatrizdeDados[linhaMatriz, 9];
            double Y2PLANTASECAO = MatrizdeDados[linhaMatriz, 10];
            double XANTERIOR = MatrizdeDados[linhaMatriz, 1];
            double YANTERIOR = MatrizdeDados[linhaMatriz, 2];
            // The previous point (columns 1, 2) and point 2 take their elevations from the TIN,
            // not from the matrix.
            double ZANTERIOR = InterpoladorTIN.InterpolarZ(XANTERIOR, YANTERIOR, triangulos);
            double ZVANTE = InterpoladorTIN.InterpolarZ(X2PLANTASECAO, Y2PLANTASECAO, triangulos);

            Point3D pontoanterior3D = new Point3D(XANTERIOR, YANTERIOR, ZANTERIOR);
            Point3D pontovante3D = new Point3D(X2PLANTASECAO, Y2PLANTASECAO, ZVANTE);

            //-------------------------------------------------------------------------------------
            if (GlobaisSecoes.MaiorLarguraDXF == 0) { GlobaisSecoes.MaiorLarguraDXF = 24; }
            // Zero widths fall back to 1 for the start and, just above, 24 for the largest; these
            // values are written back to the globals, so they persist for later calls.
            if (GlobaisSecoes.LarguraInicialDXF == 0) { GlobaisSecoes.LarguraInicialDXF = 1; }

            //-------------------------------------------------------------------------------------
            List<double> Z3Cota = [];
            // Slot order follows the legs: `Z3Cota` holds p3, `Y3Cota` p4, `X3Cota` p5 and
            // `Z3Inferior` p6, whatever the names suggest.
            List<double> Y3Cota = [];
            List<double> X3Cota = [];
            List<double> Z3Inferior = [];

            // The deltas follow the same leg order: `Z3CotaDelta` p3, `Z3InferiorDelta` p4,
            // `X3CotaDelta` p5 and `X3InferiorDelta` p6.
            List<double> Z3CotaDelta = [];
            List<double> X3CotaDelta = [];
            List<double> Z3InferiorDelta = [];
            List<double> X3InferiorDelta = [];


            // The shared lists are emptied first, so they only ever describe the row being drawn
            // now.
            GlobaisSecoes.PlantaP3.Clear();
            GlobaisSecoes.PlantaP4.Clear();
            GlobaisSecoes.PlantaP5.Clear();
            GlobaisSecoes.PlantaP6.Clear();

            GlobaisSecoes.PerfilP3.Clear();
            GlobaisSecoes.PerfilP4.Clear();
            GlobaisSecoes.PerfilP5.Clear();
            GlobaisSecoes.PerfilP6.Clear();

            // Index 0 of every list is the centre itself, so entry k (k ≥ 1) belongs to width
            // `LarguraInicialDXF` + k − 1.
            GlobaisSecoes.PlantaP3.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PlantaP4.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PlantaP5.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PlantaP6.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP3.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP4.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP5.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP6.Add((X1PLANTASECAO, Y1PLANTASECAO));


            // The seed elevation is the centre's own, with delta 0, matching the centre seeded in
            // the plan lists.
            Z3Cota.Add(Z1PLANTASECAO);
            Y3Cota.Add(Z1PLANTASECAO);
            X3Cota.Add(Z1PLANTASECAO);
            Z3Inferior.Add(Z1PLANTASECAO);

            Z3CotaDelta.Add(0);
            X3CotaDelta.Add(0);
            Z3InferiorDelta.Add(0);
            X3InferiorDelta.Add(0);


            double LARGURASECAO;

            // The loop steps by 1. With the defaults 1 to 24 it runs 24 times, and every list ends
            // with 25 entries; if the start exceeds the largest width, only the seed remains.
            for (LARGURASECAO = GlobaisSecoes.LarguraInicialDXF; LARGURASECAO <= GlobaisSecoes.MaiorLarguraDXF; LARGURASECAO++)
            {
                // Places and interpolates the four legs at this width.
                var cotas = CalcularCotasSD3E(linhaMatriz, LARGURASECAO);

                // PROCESSA RESULTADO
                double cotaSup = cotas.cotaSuperior;
                double cotaInf = cotas.cotaInferior;
                double cotaSupInf = cotas.cotaSuperiorInferior;
                double cotaInfInf = cotas.cotaInferiorInferior;

                // Deltas
                Z3CotaDelta.Add(cotaSup - Z1PLANTASECAO);
                // Delta = leg elevation − centre elevation, e.g. a leg at 101.3 beside a centre at
                // 100.0 gives 1.3.
                Z3InferiorDelta.Add(cotaInf - Z1PLANTASECAO);
                X3CotaDelta.Add(cotaSupInf - Z1PLANTASECAO);
                X3InferiorDelta.Add(cotaInfInf - Z1PLANTASECAO);

                // Valores absolutos
                Z3Cota.Add(cotaSup);
                Y3Cota.Add(cotaInf);
                X3Cota.Add(cotaSupInf);
                Z3Inferior.Add(cotaInfInf);

                //---------------------------------   
                double LARGSECAO = LARGURASECAO;
                double ANGPERNA = GlobaisSecoes.AngPernaSC;           // Ângulo da perna em relação ao centro
                double ANGESQUERDA = GlobaisSecoes.AngESQuerda;
                double METADEESQUERDA = ANGESQUERDA / 2;
                // Uses the same matrix values and global angles as `CalcularCotasSD3E`, so these
                // plan points are the ones whose elevations were just stored.
                CalcularTodosPontos3DSE(X1PLANTASECAO, Y1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO, LARGSECAO, ANGPERNA, METADEESQUERDA,
                                             out (double X, double Y) p3, out (double X, double Y) p4, out (double X, double Y) p5, out (double X, double Y) p6);

                // The plan and profile lists receive identical points in the same order.
                GlobaisSecoes.PlantaP3.Add((p3.X, p3.Y));
                GlobaisSecoes.PlantaP4.Add((p4.X, p4.Y));
                GlobaisSecoes.PlantaP5.Add((p5.X, p5.Y));
                GlobaisSecoes.PlantaP6.Add((p6.X, p6.Y));

                // atualizar PerfilP3..P6
                GlobaisSecoes.PerfilP3.Add((p3.X, p3.Y));
                GlobaisSecoes.PerfilP4.Add((p4.X, p4.Y));
                GlobaisSecoes.PerfilP5.Add((p5.X, p5.Y));
                GlobaisSecoes.PerfilP6.Add((p6.X, p6.Y));

                //----------------------------------------
            }

            //-------------Grava LocacaoSE    --------------------
            //--------------------------------------------

            string ITN = MatrizTextos[linhaMatriz, 3].ToString();
            // The type tag and the text in column 3 identify the structure to the window, with the
            // height taken from column 5.
            string TipoCS = "SE";
            double alturaEstrutura = MatrizdeDados[linhaMatriz, 5];






            var torre = new LocacaoSE.TorreInfo(ITN, TipoCS, alturaEstrutura, X1PLANTASECAO, Y1PLANTASECAO,
                    Z1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO);



            // The window receives the local lists and the shared matrices and TIN; the global
            // `PlantaP*`/`PerfilP*` lists stay filled for it.
            LocacaoSE janelaDXF = new LocacaoSE(
                    Z3Cota, Y3Cota, X3Cota, Z3Inferior, Z3CotaDelta, Z3InferiorDelta, X3CotaDelta, X3InferiorDelta,
                    torre, pontoanterior3D, pontovante3D,
                    MatrizdeDados,
                    MatrizTextos,
                    triangulos,
                    linhaMatriz
                    );
            // On close, `VarPOSI` is set to 30 and the row and grid are refreshed. This runs after
            // this method has returned, so the catch below does not cover it.
            janelaDXF.Closed += (s, args) =>
            {
                GlobaisSecoes.VarPOSI = 30;
                AtualizarLinhaNoGridJanela(linhaMatriz);
                GridEstruturas.Items.Refresh();
            };
            janelaDXF.Show();

        }
        catch (Exception ex)
        {
            // Any exception while gathering or opening (e.g. a bad row index) is reported with the
            // row number and nothing more happens.
            MessageBox.Show($"Erro em Desenho3DsecoesSE Linha {linhaMatriz}: {ex.Message}");

        }
    }

    /// <summary>
    /// Computes the four leg points for one row and width, then returns their TIN elevations in the
    /// order p3, p4, p5, p6. Only values are returned; no shared list is touched.
    /// </summary>
    private (double cotaSuperior, double cotaInferior, double cotaSuperiorInferior, double cotaInferiorInferior) CalcularCotasSD3E(int linhaMatriz, double larguraAtual)
    {
        // Variáveis alteradas por instante

        double X1PLANTASECAO = MatrizdeDados[linhaMatriz, 6];
        double Y1PLANTASECAO = MatrizdeDados[linhaMatriz, 7];
        double X2PLANTASECAO = MatrizdeDados[linhaMatriz, 9];
        double Y2PLANTASECAO = MatrizdeDados[linhaMatriz, 10];
        double larg = larguraAtual;

        // These angles must match the ones read in the loop of `Desenho3DsecoesSE`, or the stored
        // elevations and plan points would describe different places.
        double ANGPERNA = GlobaisSecoes.AngPernaSC;           // Ângulo da perna em relação ao centro
        double ANGESQUERDA = GlobaisSecoes.AngESQuerda;
        double METADEESQUERDA = ANGESQUERDA / 2;

        // Chama método usando os parâmetros atuais passados
        CalcularTodosPontos3DSE(X1PLANTASECAO, Y1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO, larg, ANGPERNA, METADEESQUERDA,
                                     out (double X, double Y) p3, out (double X, double Y) p4, out (double X, double Y) p5, out (double X, double Y) p6);

        // Calcular cotas das 4 pernas
        double cotaSup = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, triangulos);
        // Each elevation is read from the TIN at a leg point, the same interpolation used for the
        // previous and forward points.
        double cotaInf = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, triangulos);
        double cotaSupInf = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, triangulos);
        double cotaInfInf = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, triangulos);

        // retornar somente valores, sem tocar no ItemGrade
        return (cotaSup, cotaInf, cotaSupInf, cotaInfInf);
    }

    #region CalcularTodosPontos3DSE
    /// <summary>
    /// Turns the direction from (x1,y1) to (x2,y2) clockwise by `anguloRotacao` degrees. It then
    /// sets four points at distance `dist` from (x1,y1) at bearings ±`ang` degrees from that
    /// direction, plus both of those turned by 180°. The length of the line has no effect; only its
    /// direction counts.
    /// </summary>
    public static void CalcularTodosPontos3DSE(double x1, double y1, double x2, double y2, double dist, double ang, double anguloRotacao,

                                                out (double X, double Y) p3,out (double X, double Y) p4,out (double X, double Y) p5,out (double X, double Y) p6)

    {
        // The negative angle in the standard rotation formula turns the vector clockwise, e.g.
        // half of an `AngESQuerda` of 30 turns it 15°.
        double rotFin = -anguloRotacao * Math.PI / 180.0;
        double dx = x2 - x1;
        double dy = y2 - y1;

        double x2Rot = dx * Math.Cos(rotFin) - dy * Math.Sin(rotFin);
        double y2Rot = dx * Math.Sin(rotFin) + dy * Math.Cos(rotFin);

        double x2t = x1 + x2Rot;
        double y2t = y1 + y2Rot;

        // Ângulo da linha (radianos)
        double difX = x2t - x1;
        // The bearing is that of the rotated vector; coincident points give `Atan2(0, 0)` = 0,
        // i.e. the +X direction.
        double anguloRadLinha = Math.Atan2(y2t - y1, difX);

        // Converter X graus para radianos
        double Xrad = ang * Math.PI / 180.0;

        // P3: lado +X
        double a1 = anguloRadLinha + Xrad;
        // Example: bearing 0, `ang` 45, `dist` 2 puts p3 at (x1 + 1.414, y1 + 1.414) and p4 at (x1
        // + 1.414, y1 − 1.414).
        p3 = (x1 + dist * Math.Cos(a1), y1 + dist * Math.Sin(a1));

        // P4: lado -X
        double a2 = anguloRadLinha - Xrad;
        p4 = (x1 + dist * Math.Cos(a2), y1 + dist * Math.Sin(a2));

        // P5: lado +X invertido
        double a3 = anguloRadLinha + Xrad + Math.PI;
        // Adding π mirrors p3 through (x1,y1), giving (x1 − 1.414, y1 − 1.414) in that example; p6
        // likewise mirrors p4.
        p5 = (x1 + dist * Math.Cos(a3), y1 + dist * Math.Sin(a3));

        // P6: lado -X invertido
        double a4 = anguloRadLinha - Xrad + Math.PI;
        p6 = (x1 + dist * Math.Cos(a4), y1 + dist * Math.Sin(a4));


    }
    #endregion



    /// <summary>
    /// Two-leg version for "CR" rows: left and right points perpendicular to the line at each
    /// width, sent to a `LocacaoCR` window.
    /// </summary>
    private void Desenho3DsecoesCR(int linhaMatriz)
    {
        try
        {


            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual vazia DesenhoDXFestruturaSC.");
                return;
            }


            //-------------------------------------------------------------------------------------    
            double Z1PLANTASECAO = MatrizdeDados[linhaMatriz, 8];                      //  H1
            // As in the SE version, the centre's elevation comes from column 8 and the previous
            // and forward elevations from the TIN.
            double X1PLANTASECAO = MatrizdeDados[linhaMatriz, 6];
            double Y1PLANTASECAO = MatrizdeDados[linhaMatriz, 7];
            double X2PLANTASECAO = MatrizdeDados[linhaMatriz, 9];
            double Y2PLANTASECAO = MatrizdeDados[linhaMatriz, 10];
            double XANTERIOR = MatrizdeDados[linhaMatriz, 1];
            double YANTERIOR = MatrizdeDados[linhaMatriz, 2];
            double ZANTERIOR = InterpoladorTIN.InterpolarZ(XANTERIOR, YANTERIOR, triangulos);
            double ZVANTE = InterpoladorTIN.InterpolarZ(X2PLANTASECAO, Y2PLANTASECAO, triangulos);

            Point3D pontoanterior3D = new Point3D(XANTERIOR, YANTERIOR, ZANTERIOR);
            Point3D pontovante3D = new Point3D(X2PLANTASECAO, Y2PLANTASECAO, ZVANTE);

            //-------------------------------------------------------------------------------------
            if (GlobaisSecoes.MaiorLarguraDXF == 0) { GlobaisSecoes.MaiorLarguraDXF = 24; }
            if (GlobaisSecoes.LarguraInicialDXF == 0) { GlobaisSecoes.LarguraInicialDXF = 1; }

            //-------------------------------------------------------------------------------------
            List<double> Z3Cota = [];
            List<double> Z3Inferior = [];

            List<double> Z3CotaDelta = [];
            List<double> Z3InferiorDelta = [];


            // Only the P3 and P5 lists are cleared and reseeded; P4 and P6 keep whatever they held
            // before.
            GlobaisSecoes.PlantaP3.Clear();
            GlobaisSecoes.PlantaP5.Clear();

            GlobaisSecoes.PerfilP3.Clear();
            GlobaisSecoes.PerfilP5.Clear();

            GlobaisSecoes.PlantaP3.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PlantaP5.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP3.Add((X1PLANTASECAO, Y1PLANTASECAO));
            GlobaisSecoes.PerfilP5.Add((X1PLANTASECAO, Y1PLANTASECAO));

            Z3Cota.Add(Z1PLANTASECAO);
            Z3Inferior.Add(Z1PLANTASECAO);

            Z3CotaDelta.Add(0);
            Z3InferiorDelta.Add(0);

            //-------------------------------------------------------------------------------------

            double LARGURASECAO;

            // Same width stepping as the SE loop, so with the defaults each list again ends with
            // 25 entries, index 0 being the centre.
            for (LARGURASECAO = GlobaisSecoes.LarguraInicialDXF; LARGURASECAO <= GlobaisSecoes.MaiorLarguraDXF; LARGURASECAO++)
            {
                // `cotaEsquerda` goes to `Z3Cota` and `cotaDireita` to `Z3Inferior`, each with its
                // offset from the centre elevation.
                var cotasCR = CalcularCotasCR3D(linhaMatriz, LARGURASECAO);

                Z3CotaDelta.Add(cotasCR.cotaEsquerda - Z1PLANTASECAO);
                Z3InferiorDelta.Add(cotasCR.cotaDireita - Z1PLANTASECAO);

                Z3Cota.Add(cotasCR.cotaEsquerda);
                Z3Inferior.Add(cotasCR.cotaDireita);

                //----------------------------------------
                double LARGSECAO = LARGURASECAO;
                // Must stay 90 to match `CalcularCotasCR3D`, which uses a fixed 90° as well.
                double ANGESQ = 90;           // Ângulo da perna em relação ao centro
                CalcularTodosPontos3DCR(X1PLANTASECAO, Y1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO, LARGSECAO, ANGESQ,
                                                out (double X, double Y) pEsquerda, out (double X, double Y) pDireita);

                // P3 carries the left points and P5 the right points.
                GlobaisSecoes.PlantaP3.Add((pEsquerda.X, pEsquerda.Y));
                GlobaisSecoes.PlantaP5.Add((pDireita.X, pDireita.Y));

                GlobaisSecoes.PerfilP3.Add((pEsquerda.X, pEsquerda.Y));
                GlobaisSecoes.PerfilP5.Add((pDireita.X, pDireita.Y));

            }

            //-------------Grava LocacaoCR    --------------------
            //--------------------------------------------

            string ITN = MatrizTextos[linhaMatriz, 3].ToString();
            string TipoCS = "CR";
            double alturaEstrutura = MatrizdeDados[linhaMatriz, 5];



            var torre = new LocacaoCR.TorreInfo(ITN, TipoCS, alturaEstrutura, X1PLANTASECAO, Y1PLANTASECAO,
                    Z1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO);

     

            // The window receives the two elevation lists and two delta lists in the same
            // left-then-right order.
            LocacaoCR janelaDXF = new LocacaoCR(
                Z3Cota, Z3Inferior, Z3CotaDelta, Z3InferiorDelta,
                torre, pontoanterior3D, pontovante3D,
                MatrizdeDados,
                MatrizTextos,
                triangulos,
                linhaMatriz
                );
            // Same close handling as the SE window: `VarPOSI` is set to 30 and the row and grid
            // are refreshed.
            janelaDXF.Closed += (s, args) =>
            {
                GlobaisSecoes.VarPOSI = 30;
                AtualizarLinhaNoGridJanela(linhaMatriz);
                GridEstruturas.Items.Refresh();
            };
            janelaDXF.Show();

        }
        catch (Exception ex)
        {
            MessageBox.Show($"Erro em Desenho3DsecoesSC Linha {linhaMatriz}: {ex.Message}");
        }
    }

    /// <summary>
    /// Places the left and right points at the given width and returns their TIN elevations, with
    /// no shared state changed.
    /// </summary>
    private (double cotaEsquerda, double cotaDireita) CalcularCotasCR3D(
                                                int linhaMatriz,
                                                double larguraAtual )
    {
        // Variáveis alteradas por instante

        double X1PLANTASECAO = MatrizdeDados[linhaMatriz, 6];
        double Y1PLANTASECAO = MatrizdeDados[linhaMatriz, 7];
        double X2PLANTASECAO = MatrizdeDados[linhaMatriz, 9];
        double Y2PLANTASECAO = MatrizdeDados[linhaMatriz, 10];
        double larg = larguraAtual;
        // A fixed 90° keeps both points square to the line, with no rotation step as in the SE
        // case.
        double ang = 90;    // Para seção CR são sempre apenas 90°.

        // Chama método usando os parâmetros atuais passados
        CalcularTodosPontos3DCR(X1PLANTASECAO, Y1PLANTASECAO, X2PLANTASECAO, Y2PLANTASECAO, larg, ang,
                                     out (double X, double Y) pEsquerda, out (double X, double Y) pDireita);

        // Calcular cotas das 2 pernas
        double cotaEsquerda = InterpoladorTIN.InterpolarZ(pEsquerda.X, pEsquerda.Y, triangulos);
        double cotaDireita = InterpoladorTIN.InterpolarZ(pDireita.X, pDireita.Y, triangulos);

        // retornar somente valores, sem tocar no ItemGrade
        return (cotaEsquerda, cotaDireita);
    }

    #region CalcularTodosPontos3DCR
    /// <summary>
    /// Places two points at distance `dist` from (x1,y1), at +`ang` and −`ang` degrees from the
    /// bearing of (x1,y1)→(x2,y2).
    /// </summary>
    public static void CalcularTodosPontos3DCR(double x1, double y1, double x2, double y2, double dist, double ang,

                                                out (double X, double Y) pEsquerda,out (double X, double Y) pDireita)

    {
        // Calcula ângulo entre os dois pontos da linha
        double difX = x2 - x1;

        // Coincident points give a bearing of 0 (+X), since `Atan2(0, 0)` is 0.
        double anguloRadLinha = Math.Atan2(y2 - y1, difX);

        // Converter X graus para radianos
        double Xrad = ang * Math.PI / 180.0;

        // P3: lado +X
        double a1 = anguloRadLinha + Xrad;
        // Example: a line pointing +X with `dist` 3 gives about (x1, y1 + 3) on the left.
        pEsquerda = (x1 + dist * Math.Cos(a1), y1 + dist * Math.Sin(a1));

        // P4: lado -X
        double a2 = anguloRadLinha - Xrad;
        // and about (x1, y1 − 3) on the right; the cosine of ±90° leaves only a tiny rounding
        // offset in X.
        pDireita = (x1 + dist * Math.Cos(a2), y1 + dist * Math.Sin(a2));

    }
    #endregion

}
