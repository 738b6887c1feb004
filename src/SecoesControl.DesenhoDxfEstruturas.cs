using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Xml.Schema;
using System.Xml.XPath;
using ClosedXML.Excel;
using MaterialDesignThemes.Wpf;
using Mapsui.Nts;
using Mapsui.Projections;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
    //---------------------------------------------------------------------------------------------------------
    // FUNÇÃO: Atualizar Tela com Globais de Gabaritos
    //---------------------------------------------------------------------------------------------------------
        private void AtualizarTelaGabaritosDeGlobais()
        {
            // Values are formatted with the pt-BR culture and the "0.00" pattern, so 12.3456 shows
            // as "12,35" with a comma separator. Any code that reads these boxes back must parse
            // with the same culture, or the comma is misread.
            var culture = new System.Globalization.CultureInfo("pt-BR");

            // AUTOP
            Autop_TorreNum_X.Text = GlobaisSecoes.Autop_TorreNum_X.ToString("0.00", culture);
            // Each box gets the global with the same name, one line per value. Nothing loops over
            // them, so a new Autop global needs its own line here.
            Autop_TorreNum_Y.Text = GlobaisSecoes.Autop_TorreNum_Y.ToString("0.00", culture);
            Autop_TorreTipo_X.Text = GlobaisSecoes.Autop_TorreTipo_X.ToString("0.00", culture);
            Autop_TorreTipo_Y.Text = GlobaisSecoes.Autop_TorreTipo_Y.ToString("0.00", culture);
            Autop_AlturaEstrutura_X.Text = GlobaisSecoes.Autop_AlturaEstrutura_X.ToString("0.00", culture);
            Autop_AlturaEstrutura_Y.Text = GlobaisSecoes.Autop_AlturaEstrutura_Y.ToString("0.00", culture);
            Autop_ProgEstrutura_X.Text = GlobaisSecoes.Autop_ProgEstrutura_X.ToString("0.00", culture);
            Autop_ProgEstrutura_Y.Text = GlobaisSecoes.Autop_ProgEstrutura_Y.ToString("0.00", culture);
            Autop_DeflexaoEstrutura_X.Text = GlobaisSecoes.Autop_DeflexaoEstrutura_X.ToString("0.00", culture);
            Autop_DeflexaoEstrutura_Y.Text = GlobaisSecoes.Autop_DeflexaoEstrutura_Y.ToString("0.00", culture);
            Autop_ElevacaoEstrutura_X.Text = GlobaisSecoes.Autop_ElevacaoEstrutura_X.ToString("0.00", culture);
            Autop_ElevacaoEstrutura_Y.Text = GlobaisSecoes.Autop_ElevacaoEstrutura_Y.ToString("0.00", culture);
            Autop_PeA_X.Text = GlobaisSecoes.Autop_PeA_X.ToString("0.00", culture);
            Autop_PeA_Y.Text = GlobaisSecoes.Autop_PeA_Y.ToString("0.00", culture);
            Autop_PeB_X.Text = GlobaisSecoes.Autop_PeB_X.ToString("0.00", culture);
            Autop_PeB_Y.Text = GlobaisSecoes.Autop_PeB_Y.ToString("0.00", culture);
            Autop_PeC_X.Text = GlobaisSecoes.Autop_PeC_X.ToString("0.00", culture);
            Autop_PeC_Y.Text = GlobaisSecoes.Autop_PeC_Y.ToString("0.00", culture);
            Autop_PeD_X.Text = GlobaisSecoes.Autop_PeD_X.ToString("0.00", culture);
            Autop_PeD_Y.Text = GlobaisSecoes.Autop_PeD_Y.ToString("0.00", culture);
            Autop_AflorPeA_X.Text = GlobaisSecoes.Autop_AflorPeA_X.ToString("0.00", culture);
            Autop_AflorPeA_Y.Text = GlobaisSecoes.Autop_AflorPeA_Y.ToString("0.00", culture);
            Autop_AflorPeB_X.Text = GlobaisSecoes.Autop_AflorPeB_X.ToString("0.00", culture);
            Autop_AflorPeB_Y.Text = GlobaisSecoes.Autop_AflorPeB_Y.ToString("0.00", culture);
            Autop_AflorPeC_X.Text = GlobaisSecoes.Autop_AflorPeC_X.ToString("0.00", culture);
            Autop_AflorPeC_Y.Text = GlobaisSecoes.Autop_AflorPeC_Y.ToString("0.00", culture);
            Autop_AflorPeD_X.Text = GlobaisSecoes.Autop_AflorPeD_X.ToString("0.00", culture);
            Autop_AflorPeD_Y.Text = GlobaisSecoes.Autop_AflorPeD_Y.ToString("0.00", culture);
            Autop_DeltaH_X.Text = GlobaisSecoes.Autop_DeltaH_X.ToString("0.00", culture);
            Autop_DeltaH_Y.Text = GlobaisSecoes.Autop_DeltaH_Y.ToString("0.00", culture);
            Autop_FormacaoEstrutura_X.Text = GlobaisSecoes.Autop_FormacaoEstrutura_X.ToString("0.00", culture);
            Autop_FormacaoEstrutura_Y.Text = GlobaisSecoes.Autop_FormacaoEstrutura_Y.ToString("0.00", culture);
            Autop_CircPA_X.Text = GlobaisSecoes.Autop_CircPA_X.ToString("0.00", culture);
            Autop_CircPA_Y.Text = GlobaisSecoes.Autop_CircPA_Y.ToString("0.00", culture);
            Autop_CircPB_X.Text = GlobaisSecoes.Autop_CircPB_X.ToString("0.00", culture);
            Autop_CircPB_Y.Text = GlobaisSecoes.Autop_CircPB_Y.ToString("0.00", culture);
            Autop_CircPC_X.Text = GlobaisSecoes.Autop_CircPC_X.ToString("0.00", culture);
            Autop_CircPC_Y.Text = GlobaisSecoes.Autop_CircPC_Y.ToString("0.00", culture);
            Autop_CircPD_X.Text = GlobaisSecoes.Autop_CircPD_X.ToString("0.00", culture);
            Autop_CircPD_Y.Text = GlobaisSecoes.Autop_CircPD_Y.ToString("0.00", culture);
            Autop_AlturaTexto.Text = GlobaisSecoes.Autop_AlturaTexto.ToString("0.00", culture);
            Autop_CircRaio.Text = GlobaisSecoes.Autop_CircRaio.ToString("0.00", culture);
            Autop_EstruturaRe_X.Text = GlobaisSecoes.Autop_EstruturaRe_X.ToString("0.00", culture);
            Autop_EstruturaRe_Y.Text = GlobaisSecoes.Autop_EstruturaRe_Y.ToString("0.00", culture);
            Autop_EstruturaVante_X.Text = GlobaisSecoes.Autop_EstruturaVante_X.ToString("0.00", culture);
            Autop_EstruturaVante_Y.Text = GlobaisSecoes.Autop_EstruturaVante_Y.ToString("0.00", culture);

            // CROSS
            Cross_TorreNum_X.Text = GlobaisSecoes.Cross_TorreNum_X.ToString("0.00", culture);
            // The Cross set has no Deflexao, Pe, AflorPe, Circ or CircRaio fields. Its leg values
            // are MastroE/MastroF and their Aflor pairs.
            Cross_TorreNum_Y.Text = GlobaisSecoes.Cross_TorreNum_Y.ToString("0.00", culture);
            Cross_TorreTipo_X.Text = GlobaisSecoes.Cross_TorreTipo_X.ToString("0.00", culture);
            Cross_TorreTipo_Y.Text = GlobaisSecoes.Cross_TorreTipo_Y.ToString("0.00", culture);
            Cross_AlturaEstrutura_X.Text = GlobaisSecoes.Cross_AlturaEstrutura_X.ToString("0.00", culture);
            Cross_AlturaEstrutura_Y.Text = GlobaisSecoes.Cross_AlturaEstrutura_Y.ToString("0.00", culture);
            Cross_ProgEstrutura_X.Text = GlobaisSecoes.Cross_ProgEstrutura_X.ToString("0.00", culture);
            Cross_ProgEstrutura_Y.Text = GlobaisSecoes.Cross_ProgEstrutura_Y.ToString("0.00", culture);
            Cross_ElevacaoEstrutura_X.Text = GlobaisSecoes.Cross_ElevacaoEstrutura_X.ToString("0.00", culture);
            Cross_ElevacaoEstrutura_Y.Text = GlobaisSecoes.Cross_ElevacaoEstrutura_Y.ToString("0.00", culture);
            Cross_MastroE_X.Text = GlobaisSecoes.Cross_MastroE_X.ToString("0.00", culture);
            Cross_MastroE_Y.Text = GlobaisSecoes.Cross_MastroE_Y.ToString("0.00", culture);
            Cross_MastroF_X.Text = GlobaisSecoes.Cross_MastroF_X.ToString("0.00", culture);
            Cross_MastroF_Y.Text = GlobaisSecoes.Cross_MastroF_Y.ToString("0.00", culture);
            Cross_AflorMastroE_X.Text = GlobaisSecoes.Cross_AflorMastroE_X.ToString("0.00", culture);
            Cross_AflorMastroE_Y.Text = GlobaisSecoes.Cross_AflorMastroE_Y.ToString("0.00", culture);
            Cross_AflorMastroF_X.Text = GlobaisSecoes.Cross_AflorMastroF_X.ToString("0.00", culture);
            Cross_AflorMastroF_Y.Text = GlobaisSecoes.Cross_AflorMastroF_Y.ToString("0.00", culture);
            Cross_DeltaH_X.Text = GlobaisSecoes.Cross_DeltaH_X.ToString("0.00", culture);
            Cross_DeltaH_Y.Text = GlobaisSecoes.Cross_DeltaH_Y.ToString("0.00", culture);
            Cross_FormacaoEstrutura_X.Text = GlobaisSecoes.Cross_FormacaoEstrutura_X.ToString("0.00", culture);
            Cross_FormacaoEstrutura_Y.Text = GlobaisSecoes.Cross_FormacaoEstrutura_Y.ToString("0.00", culture);
            Cross_AlturaTexto.Text = GlobaisSecoes.Cross_AlturaTexto.ToString("0.00", culture);
            Cross_EstruturaRe_X.Text = GlobaisSecoes.Cross_EstruturaRe_X.ToString("0.00", culture);
            Cross_EstruturaRe_Y.Text = GlobaisSecoes.Cross_EstruturaRe_Y.ToString("0.00", culture);
            Cross_EstruturaVante_X.Text = GlobaisSecoes.Cross_EstruturaVante_X.ToString("0.00", culture);
            Cross_EstruturaVante_Y.Text = GlobaisSecoes.Cross_EstruturaVante_Y.ToString("0.00", culture);
        }

    //---------------------------------------------------------------------------------------------------------
    // FUNÇÃO: Desenho DXF estruturas
    //---------------------------------------------------------------------------------------------------------
        private void DesenhoDXFestruturaDIR(int linhaMatriz)
        {
            // Everything, including DXF generation, runs inside this try. Any exception ends in a
            // message box and is not rethrown, so the caller never sees the failure. Because
            // drawing happens only after the loop, a failure while computing cotas draws nothing.
            try
            {

                // A null or empty list stops here with a message, before any cota is computed or
                // drawn.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia. Verifique a filtragem na função DesenhoDXFestruturaSC.");
                    return;
                }

                // Column 8 of the row is the reference cota subtracted from every interpolated Z
                // below.
                double cotaTapume = MatrizdeDados[linhaMatriz, 8];

                // Vamos acumular os resultados para cada LarguraAtual
                double cotaRelObraPE1;
                double cotaRelObraPE2;
                double cotaRelObraPE3;
                double cotaRelObraPE4;

                double cotaRelTapumePE1 = 0;
                double cotaRelTapumePE2 = 0;
                double cotaRelTapumePE3 = 0;
                double cotaRelTapumePE4 = 0;

                // Only an exact zero is replaced, and negative values pass through unchanged. The
                // defaults are written back into GlobaisSecoes, so they persist for every later
                // call and for any other code reading these globals.
                if (GlobaisSecoes.MaiorLarguraDXF == 0)
                {
                    GlobaisSecoes.MaiorLarguraDXF = 24;
                }
                if (GlobaisSecoes.LarguraInicialDXF == 0)
                {
                    GlobaisSecoes.LarguraInicialDXF = 1;
                }

                // Prepara as listas que conterão os resultados de cada iteração
                var cotaRelTapumeLista_PE1 = new List<double> { 0 };
                // Each list starts with a 0 entry ahead of the computed values, so index 0 is not
                // a width result. With start 1 and maximum 24, the loop runs 24 times and each
                // list holds 25 items, item k belonging to width k. The counter is a double
                // stepped by 1. A start of 0.5 gives widths 0.5, 1.5, ..., 23.5. A start above the
                // maximum runs no iteration and leaves only the leading 0 in each list.
                var cotaRelTapumeLista_PE2 = new List<double> { 0 };
                var cotaRelTapumeLista_PE3 = new List<double> { 0 };
                var cotaRelTapumeLista_PE4 = new List<double> { 0 };

                // Loop de LarguraInicialDXF até MaiorLarguraDXF calculando os pontos e cotas para cada medida
                for (double i = GlobaisSecoes.LarguraInicialDXF; i <= GlobaisSecoes.MaiorLarguraDXF; i++)
                {
                    // Chama a função que faz praticamente tudo: retorna 4 cotas
                    var (cota1, cota2, cota3, cota4) = CalcularCotasDIRDXF(
                        linhaMatriz: linhaMatriz,
                        larguraAtual: i
                    );

                    // Ajusta pelas cotas
                    cotaRelObraPE1 = cota1;
                    cotaRelObraPE2 = cota2;
                    cotaRelObraPE3 = cota3;
                    cotaRelObraPE4 = cota4;

                    // The result is positive where the terrain at the leg point is above the
                    // column-8 cota. For example, Z 102.40 with cotaTapume 100.00 gives 2.40.
                    cotaRelTapumePE1 = cotaRelObraPE1 - cotaTapume;
                    cotaRelTapumePE2 = cotaRelObraPE2 - cotaTapume;
                    cotaRelTapumePE3 = cotaRelObraPE3 - cotaTapume;
                    cotaRelTapumePE4 = cotaRelObraPE4 - cotaTapume;

                    // Values are appended in width order. Index n (n ≥ 1) therefore holds the
                    // width LarguraInicialDXF + n − 1.
                    cotaRelTapumeLista_PE1.Add(cotaRelTapumePE1);
                    cotaRelTapumeLista_PE2.Add(cotaRelTapumePE2);
                    cotaRelTapumeLista_PE3.Add(cotaRelTapumePE3);
                    cotaRelTapumeLista_PE4.Add(cotaRelTapumePE4);
                }

                // Agora criou-se as quatro listas na memória. Chamamos a função DXF para desenhar
                // em que cada lista contrubui com um pé da estrutura.
                GerarDXFPerfilEstruturaAUTOP(
                    linhaMatriz,
                    cotaRelTapumeLista_PE1,
                    cotaRelTapumeLista_PE2,
                    cotaRelTapumeLista_PE3,
                    cotaRelTapumeLista_PE4
                );

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro em DesenhoDXFestruturaSC Linha {linhaMatriz}: {ex.Message}");
            }

        }

        /// <summary>
        /// Faz toda a parte de cálculo e conversões de cotas, para cada largura atual.
        /// Resultado: 4 cotas (PE1, PE2, PE3, PE4).
        /// </summary>
        private (double cotaPE1, double cotaPE2, double cotaPE3, double cotaPE4) CalcularCotasDIRDXF(
            int linhaMatriz,
            double larguraAtual
        )
        {
            //----------------------------------------------------------------
            // 1) Leitura de campos da matriz de dados / Globais
            //----------------------------------------------------------------
            double xEstacao = MatrizdeDados[linhaMatriz, 6];
            // Columns 6 and 7 are the station point, and 9 and 10 the Vante point. The
            // station-to-Vante direction sets the base direction of the four legs.
            double yEstacao = MatrizdeDados[linhaMatriz, 7];
            double cotaTapume = MatrizdeDados[linhaMatriz, 8];

            double xVante=MatrizdeDados[linhaMatriz, 9];
            double yVante= MatrizdeDados[linhaMatriz, 10];

            // Tamanho de cada perna
            double Distancia = larguraAtual;

            // The leg length equals the current width, so all four points lie on a circle of
            // radius larguraAtual centred on the station.
            double angPernaE = GlobaisSecoes.AngPernaSC;
            // The global angle is halved before use, so AngDIReita 90 turns the base direction by
            // 45 degrees.
            double angDIR = GlobaisSecoes.AngDIReita/2;

            //----------------------------------------------------------------
            // 2) Calcular pontos 3,4,5,6
            //----------------------------------------------------------------
            CalcularTodosPontosDIRDXF(
                xEstacao, yEstacao,
                xVante, yVante,
                Distancia,
                angPernaE,
                angDIR,
                out var p3, out var p4, out var p5, out var p6
            );

            //----------------------------------------------------------------
            // 3) Interpolar Z para cada um dos 4 pontos
            //----------------------------------------------------------------
            double cotaRelObraPE1 = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, triangulos);
            // Each Z comes from the TIN in triangulos at that leg's plane coordinates. The order
            // PE1..PE4 follows p3..p6 and must match the order of the lists built by the caller.
            double cotaRelObraPE2 = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, triangulos);
            double cotaRelObraPE3 = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, triangulos);
            double cotaRelObraPE4 = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, triangulos);

            // Retorna como Tuple
            return (cotaRelObraPE1, cotaRelObraPE2, cotaRelObraPE3, cotaRelObraPE4);
        }

        /// <summary>
        /// Calcula os 4 pontos das pernas (PE1, PE2, PE3, PE4) a partir do ponto central,
        /// com a direção base rotacionada por anguloRotacao.
        /// Mapeamento: p3 -> PE1, p4 -> PE2, p5 -> PE3, p6 -> PE4.
        /// </summary>
        public static void CalcularTodosPontosDIRDXF(
            double x1, double y1, double x2, double y2,
            double dist, double ang, double anguloRotacao,
            out (double X, double Y) p3,
            out (double X, double Y) p4,
            out (double X, double Y) p5,
            out (double X, double Y) p6
        )
        {
            // 1) Converte anguloRotacao para radianos (rotação anti-horária)
            double rad = anguloRotacao * Math.PI / 180.0;

            // 2) Rotaciona (x2, y2) em torno de (x1, y1) pelo ângulo de rotação
            double deltaX = x2 - x1;
            // This is a standard 2D rotation about the station, counterclockwise for positive rad.
            // The vector length is kept and only its bearing changes.
            double deltaY = y2 - y1;

            double rotX = deltaX * Math.Cos(rad) - deltaY * Math.Sin(rad);
            double rotY = deltaX * Math.Sin(rad) + deltaY * Math.Cos(rad);

            double rotatedX2 = x1 + rotX;
            double rotatedY2 = y1 + rotY;

            // Agora o vetor base é (rotatedX2, rotatedY2) - (x1, y1).
            // Calcula o ângulo base (da perna que está rotacionada).
            double dx = rotatedX2 - x1;
            double dy = rotatedY2 - y1;
            // baseAngle is the station-to-Vante bearing plus rad, returned by Atan2 in the range
            // −π to π. If station and Vante coincide, the rotated vector is (0, 0), Atan2 gives 0,
            // and the base direction is the +X axis whatever the rotation.
            double baseAngle = Math.Atan2(dy, dx);

            // Converte ang (ângulo da perna) para radianos
            double angRad = ang * Math.PI / 180.0;

            //-----------------------------------------------------------------
            // Perna Quadrante 1 (p3) e Perna Quadrante 2 (p4)
            //-----------------------------------------------------------------
            // Perna no 1º sentido = baseAngle + angRad
            double newAngle1 = baseAngle + angRad;
            // Worked example: station (0,0), Vante (10,0), AngDIReita 90, AngPernaSC 30 and width
            // 2. These give baseAngle 45° and legs at 75°, 15°, 255° and 195°. p3 is about (0.518,
            // 1.932) and p4 about (1.932, 0.518).
            p3 = (
                x1 + dist * Math.Cos(newAngle1),
                y1 + dist * Math.Sin(newAngle1)
            );

            // Perna no 2º sentido = baseAngle - angRad
            double newAngle2 = baseAngle - angRad;
            p4 = (
                x1 + dist * Math.Cos(newAngle2),
                y1 + dist * Math.Sin(newAngle2)
            );

            //-----------------------------------------------------------------
            // Perna Quadrante 3 (p5) e Perna Quadrante 4 (p6): opostas, somando π
            //-----------------------------------------------------------------
            double newAngle3 = baseAngle + angRad + Math.PI; // ... + π
            // Adding π reflects the leg through the station, p5 = 2·station − p3. So p3/p5 and
            // p4/p6 are always diametrically opposite on the circle.
            p5 = (
                x1 + dist * Math.Cos(newAngle3),
                y1 + dist * Math.Sin(newAngle3)
            );

            double newAngle4 = baseAngle - angRad + Math.PI; // ... + π
            p6 = (
                x1 + dist * Math.Cos(newAngle4),
                y1 + dist * Math.Sin(newAngle4)
            );
        }


        /// <summary>
        /// Same flow as the DIR method, except that the cotas come from the clockwise calculation
        /// below. Its lists go to the same GerarDXFPerfilEstruturaAUTOP call.
        /// </summary>
        private void DesenhoDXFestruturaESQ(int linhaMatriz)
        {
            // As in the DIR method, any exception, including one from DXF generation, is reported
            // here and not rethrown.
            try
            {

                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia. Verifique a filtragem na função DesenhoDXFestruturaSC.");
                    return;
                }

                // The same column-8 reference cota is subtracted from each interpolated Z in the
                // loop.
                double cotaTapume = MatrizdeDados[linhaMatriz, 8];

                // Vamos acumular os resultados para cada LarguraAtual
                double cotaRelObraPE1;
                double cotaRelObraPE2;
                double cotaRelObraPE3;
                double cotaRelObraPE4;

                double cotaRelTapumePE1 = 0;
                double cotaRelTapumePE2 = 0;
                double cotaRelTapumePE3 = 0;
                double cotaRelTapumePE4 = 0;

                // These defaults are written to the same globals the DIR and SC methods use.
                // Whichever method runs first with a zero value fixes 24 and 1 for all of them.
                if (GlobaisSecoes.MaiorLarguraDXF == 0)
                {
                    GlobaisSecoes.MaiorLarguraDXF = 24;
                }
                if (GlobaisSecoes.LarguraInicialDXF == 0)
                {
                    GlobaisSecoes.LarguraInicialDXF = 1;
                }

                // Prepara as listas que conterão os resultados de cada iteração
                var cotaRelTapumeLista_PE1 = new List<double> { 0 };
                // The lists are seeded with 0 as in the DIR method, so index 0 is not a width
                // result.
                var cotaRelTapumeLista_PE2 = new List<double> { 0 };
                var cotaRelTapumeLista_PE3 = new List<double> { 0 };
                var cotaRelTapumeLista_PE4 = new List<double> { 0 };

                // Loop de LarguraInicialDXF até MaiorLarguraDXF calculando os pontos e cotas para cada medida
                for (double i = GlobaisSecoes.LarguraInicialDXF; i <= GlobaisSecoes.MaiorLarguraDXF; i++)
                {
                    // Chama a função que faz praticamente tudo: retorna 4 cotas
                    var (cota1, cota2, cota3, cota4) = CalcularCotasESQDXF(
                        linhaMatriz: linhaMatriz,
                        larguraAtual: i
                    );

                    // Ajusta pelas cotas
                    cotaRelObraPE1 = cota1;
                    cotaRelObraPE2 = cota2;
                    cotaRelObraPE3 = cota3;
                    cotaRelObraPE4 = cota4;

                    // Positive means the leg point's terrain is above the reference cota.
                    cotaRelTapumePE1 = cotaRelObraPE1 - cotaTapume;
                    cotaRelTapumePE2 = cotaRelObraPE2 - cotaTapume;
                    cotaRelTapumePE3 = cotaRelObraPE3 - cotaTapume;
                    cotaRelTapumePE4 = cotaRelObraPE4 - cotaTapume;

                    cotaRelTapumeLista_PE1.Add(cotaRelTapumePE1);
                    cotaRelTapumeLista_PE2.Add(cotaRelTapumePE2);
                    cotaRelTapumeLista_PE3.Add(cotaRelTapumePE3);
                    cotaRelTapumeLista_PE4.Add(cotaRelTapumePE4);
                }

                // Agora criou-se as quatro listas na memória. Chamamos a função DXF para desenhar
                // em que cada lista contrubui com um pé da estrutura.
                GerarDXFPerfilEstruturaAUTOP(
                    linhaMatriz,
                    cotaRelTapumeLista_PE1,
                    cotaRelTapumeLista_PE2,
                    cotaRelTapumeLista_PE3,
                    cotaRelTapumeLista_PE4
                );

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro em DesenhoDXFestruturaSC Linha {linhaMatriz}: {ex.Message}");
            }

        }

        /// <summary>
        /// Faz toda a parte de cálculo e conversões de cotas, para cada largura atual.
        /// Resultado: 4 cotas (PE1, PE2, PE3, PE4).
        /// </summary>
        private (double cotaPE1, double cotaPE2, double cotaPE3, double cotaPE4) CalcularCotasESQDXF(
            int linhaMatriz,
            double larguraAtual
        )
        {
            //----------------------------------------------------------------
            // 1) Leitura de campos da matriz de dados / Globais
            //----------------------------------------------------------------
            double xEstacao = MatrizdeDados[linhaMatriz, 6];
            // Column 8 is read here but only the plane coordinates feed the point calculation.
            double yEstacao = MatrizdeDados[linhaMatriz, 7];
            double cotaTapume = MatrizdeDados[linhaMatriz, 8];

            double xVante=MatrizdeDados[linhaMatriz, 9];
            double yVante= MatrizdeDados[linhaMatriz, 10];

            // Tamanho de cada perna
            double Distancia = larguraAtual;

            double angPernaE = GlobaisSecoes.AngPernaSC;
            // The angle is halved here, and the sign is applied inside CalcularTodosPontosESQDXF.
            // A positive AngESQuerda therefore gives a clockwise turn, with 90 turning the base by
            // −45 degrees.
            double angESQ = GlobaisSecoes.AngESQuerda/2;

            //----------------------------------------------------------------
            // 2) Calcular pontos 3,4,5,6
            //----------------------------------------------------------------
            CalcularTodosPontosESQDXF(
                xEstacao, yEstacao,
                xVante, yVante,
                Distancia,
                angPernaE,
                angESQ,
                out var p3, out var p4, out var p5, out var p6
            );

            //----------------------------------------------------------------
            // 3) Interpolar Z para cada um dos 4 pontos
            //----------------------------------------------------------------
            double cotaRelObraPE1 = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, triangulos);
            // PE1..PE4 follow p3..p6, in the same order as the DIR path.
            double cotaRelObraPE2 = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, triangulos);
            double cotaRelObraPE3 = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, triangulos);
            double cotaRelObraPE4 = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, triangulos);

            // Retorna como Tuple
            return (cotaRelObraPE1, cotaRelObraPE2, cotaRelObraPE3, cotaRelObraPE4);
        }

        /// <summary>
        /// Calcula os 4 pontos das pernas (PE1, PE2, PE3, PE4) a partir do ponto central,
        /// com a direção base rotacionada por -anguloRotacao.
        /// Mapeamento: p3 -> PE1, p4 -> PE2, p5 -> PE3, p6 -> PE4.
        /// </summary>
        public static void CalcularTodosPontosESQDXF(
            double x1, double y1, double x2, double y2,
            double dist, double ang, double anguloRotacao,
            out (double X, double Y) p3,
            out (double X, double Y) p4,
            out (double X, double Y) p5,
            out (double X, double Y) p6
        )
        {
            // 1) Converte anguloRotacao para radianos (rotação horária ~ -anguloRotacao)
            double rad = -anguloRotacao * Math.PI / 180.0;

            // 2) Rotaciona (x2, y2) em torno de (x1, y1) pelo ângulo de rotação
            double deltaX = x2 - x1;
            // rad is negated, so the same rotation matrix turns the vector clockwise. With Vante
            // at (10,0) relative to the station and AngESQuerda 90, the base direction becomes
            // −45°.
            double deltaY = y2 - y1;

            double rotX = deltaX * Math.Cos(rad) - deltaY * Math.Sin(rad);
            double rotY = deltaX * Math.Sin(rad) + deltaY * Math.Cos(rad);

            double rotatedX2 = x1 + rotX;
            double rotatedY2 = y1 + rotY;

            // Agora o vetor base é (rotatedX2, rotatedY2) - (x1, y1).
            // Calcula o ângulo base (da perna que está rotacionada).
            double dx = rotatedX2 - x1;
            double dy = rotatedY2 - y1;
            // If station and Vante coincide, Atan2(0, 0) gives 0 and the rotation has no effect.
            double baseAngle = Math.Atan2(dy, dx);

            // Converte ang (ângulo da perna) para radianos
            double angRad = ang * Math.PI / 180.0;

            //-----------------------------------------------------------------
            // Perna Quadrante 1 (p3) e Perna Quadrante 2 (p4)
            //-----------------------------------------------------------------
            // Perna no 1º sentido = baseAngle + angRad
            double newAngle1 = baseAngle + angRad;
            // Example with Vante at (10,0), AngESQuerda 90, AngPernaSC 30 and width 2: legs at
            // −15°, −75°, 165° and 105°. p3 is about (1.932, −0.518).
            p3 = (
                x1 + dist * Math.Cos(newAngle1),
                y1 + dist * Math.Sin(newAngle1)
            );

            // Perna no 2º sentido = baseAngle - angRad
            double newAngle2 = baseAngle - angRad;
            p4 = (
                x1 + dist * Math.Cos(newAngle2),
                y1 + dist * Math.Sin(newAngle2)
            );

            //-----------------------------------------------------------------
            // Perna Quadrante 3 (p5) e Perna Quadrante 4 (p6): opostas, somando π
            //-----------------------------------------------------------------
            double newAngle3 = baseAngle + angRad + Math.PI; // ... + π
            // Adding π places p5 opposite p3 through the station, and p6 opposite p4.
            p5 = (
                x1 + dist * Math.Cos(newAngle3),
                y1 + dist * Math.Sin(newAngle3)
            );

            double newAngle4 = baseAngle - angRad + Math.PI; // ... + π
            p6 = (
                x1 + dist * Math.Cos(newAngle4),
                y1 + dist * Math.Sin(newAngle4)
            );
        }



        /// <summary>
        /// No side rotation is applied in this flow. The legs are placed symmetrically around the
        /// plain station-to-Vante direction.
        /// </summary>
        private void DesenhoDXFestruturaSC(int linhaMatriz)
        {
            try
            {
                // Null or empty list stops before any calculation, with nothing drawn.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia DesenhoDXFestruturaSC.");
                    return;
                }

                // The reference cota is subtracted from every interpolated Z, as in the DIR and
                // ESQ flows.
                double cotaTapume = MatrizdeDados[linhaMatriz, 8];

                // Variáveis para guardar resultados temporários
                double cotaRelObraPE1;
                double cotaRelObraPE2;
                double cotaRelObraPE3;
                double cotaRelObraPE4;

                double cotaRelTapumePE1 = 0;
                double cotaRelTapumePE2 = 0;
                double cotaRelTapumePE3 = 0;
                double cotaRelTapumePE4 = 0;

                // Garante que valores mínimos
                if (GlobaisSecoes.MaiorLarguraDXF == 0)
                {
                    // This default and the one below persist in the shared globals, as in the
                    // other two flows.
                    GlobaisSecoes.MaiorLarguraDXF = 24;
                }
                if (GlobaisSecoes.LarguraInicialDXF == 0)
                {
                    GlobaisSecoes.LarguraInicialDXF = 1;
                }

                // Listas para acumular resultados de cada iteração
                var cotaRelTapumeLista_PE1 = new List<double> { 0 };
                // Seeded with 0, so each list holds one item more than the number of widths. With
                // widths 1 to 24 that is 25 items.
                var cotaRelTapumeLista_PE2 = new List<double> { 0 };
                var cotaRelTapumeLista_PE3 = new List<double> { 0 };
                var cotaRelTapumeLista_PE4 = new List<double> { 0 };

                // Laço principal
                for (double i = GlobaisSecoes.LarguraInicialDXF; i <= GlobaisSecoes.MaiorLarguraDXF; i++)
                {
                    // Chama a função que retorna 4 cotas
                    var (cota1, cota2, cota3, cota4) = CalcularCotasSCDXF(
                        linhaMatriz: linhaMatriz,
                        larguraAtual: i
                    );

                    // Ajusta pelas cotas
                    cotaRelObraPE1 = cota1;
                    cotaRelObraPE2 = cota2;
                    cotaRelObraPE3 = cota3;
                    cotaRelObraPE4 = cota4;

                    // Positive where the terrain at the leg point is above the column-8 cota.
                    cotaRelTapumePE1 = cotaRelObraPE1 - cotaTapume;
                    cotaRelTapumePE2 = cotaRelObraPE2 - cotaTapume;
                    cotaRelTapumePE3 = cotaRelObraPE3 - cotaTapume;
                    cotaRelTapumePE4 = cotaRelObraPE4 - cotaTapume;

                    cotaRelTapumeLista_PE1.Add(cotaRelTapumePE1);
                    cotaRelTapumeLista_PE2.Add(cotaRelTapumePE2);
                    cotaRelTapumeLista_PE3.Add(cotaRelTapumePE3);
                    cotaRelTapumeLista_PE4.Add(cotaRelTapumePE4);
                }

                // Agora criou-se as quatro listas na memória. Chamamos a função DXF para desenhar
                // em que cada lista contrubui com um pé da estrutura.
                GerarDXFPerfilEstruturaAUTOP(
                    linhaMatriz,
                    cotaRelTapumeLista_PE1,
                    cotaRelTapumeLista_PE2,
                    cotaRelTapumeLista_PE3,
                    cotaRelTapumeLista_PE4
                );

            }
            catch (Exception ex)
            {
                // A failure anywhere in the try, including drawing, ends here and is not rethrown.
                MessageBox.Show($"Erro em DesenhoDXFestruturaSC Linha {linhaMatriz}: {ex.Message}");
            }

        }

        /// <summary>
        /// Faz toda a parte de cálculo e conversões de cotas, para cada largura atual
        /// </summary>
        /// <param name="linhaMatriz">Índice da linha atual no loop principal</param>
        /// <param name="larguraAtual">Valor i do laço (LarguraInicialDXF até a MaiorLarguraDXF)</param>
        /// <returns>Tupla com os 4 valores: (PE1, PE2, PE3, PE4)</returns>
        private (double cotaPE1, double cotaPE2, double cotaPE3, double cotaPE4) CalcularCotasSCDXF(
            int linhaMatriz,
            double larguraAtual
        )
        {
            // 1) Leitura de campos
            double xEstacao = MatrizdeDados[linhaMatriz, 6];
            double yEstacao = MatrizdeDados[linhaMatriz, 7];
            double cotaTapume = MatrizdeDados[linhaMatriz, 8];

            // The direction from the station (columns 6, 7) to Vante (columns 9, 10) is the base
            // for all four legs.
            double xVante=MatrizdeDados[linhaMatriz, 9];
            double yVante= MatrizdeDados[linhaMatriz, 10];

            // Ex.: 'largura'
            double Distancia = larguraAtual;

            // Only the leg angle is read. There is no halved side angle here, unlike the DIR and
            // ESQ paths.
            double angPernaE = GlobaisSecoes.AngPernaSC;

            // 2) Calcular pontos 3,4,5,6
            CalcularTodosPontosDXF(
                xEstacao, yEstacao,
                xVante, yVante, 
                Distancia,
                angPernaE,
                out var p3, out var p4, out var p5, out var p6
            );

            // 3) Interpolar Z
            double cotaRelObraPE1 = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, triangulos);
            // PE1..PE4 follow p3..p6. The caller's list order depends on this.
            double cotaRelObraPE2 = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, triangulos);
            double cotaRelObraPE3 = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, triangulos);
            double cotaRelObraPE4 = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, triangulos);

            // Retorna como Tuple
            return (cotaRelObraPE1, cotaRelObraPE2, cotaRelObraPE3, cotaRelObraPE4);
        }

        /// <summary>
        /// Calcula os 4 pontos das pernas (PE1, PE2, PE3, PE4) a partir do ponto central.
        /// Mapeamento: p3 -> PE1, p4 -> PE2, p5 -> PE3, p6 -> PE4.
        /// </summary>
        public static void CalcularTodosPontosDXF(
            double x1, double y1, double x2, double y2,
            double dist, double ang,
            out (double X, double Y) p3,
            out (double X, double Y) p4,
            out (double X, double Y) p5,
            out (double X, double Y) p6
        )
        {
            // 1) Ângulo central entre (x1,y1) e (x2,y2)
            double dx = x2 - x1;
            double dy = y2 - y1;
            // If station and Vante coincide, Atan2(0, 0) returns 0 and the legs are measured from
            // the +X axis.
            double baseAngle = Math.Atan2(dy, dx);

            // Converte ang (graus) -> radianos
            double angRad = ang * Math.PI / 180.0;

            // Perna 1 (p3)
            // -> angulo = baseAngle + angRad
            double newAngle1 = baseAngle + angRad;
            // Worked example: station (0,0), Vante (0,5), ang 30 and dist 1. These give base 90°
            // and legs at 120°, 60°, 300° and 240°. p3 is about (−0.5, 0.866) and p4 about (0.5,
            // 0.866).
            p3 = (
                x1 + dist * Math.Cos(newAngle1),
                y1 + dist * Math.Sin(newAngle1)
            );

            // Perna 2 (p4)
            // -> angulo = baseAngle - angRad
            double newAngle2 = baseAngle - angRad;
            p4 = (
                x1 + dist * Math.Cos(newAngle2),
                y1 + dist * Math.Sin(newAngle2)
            );

            // Perna 3 (p5)
            // -> angulo = baseAngle + angRad + π
            double newAngle3 = baseAngle + angRad + Math.PI;
            // p5 = 2·station − p3, so it is always opposite p3. p6 is likewise opposite p4.
            p5 = (
                x1 + dist * Math.Cos(newAngle3),
                y1 + dist * Math.Sin(newAngle3)
            );

            // Perna 4 (p6)
            // -> angulo = baseAngle - angRad + π
            double newAngle4 = baseAngle - angRad + Math.PI;
            p6 = (
                x1 + dist * Math.Cos(newAngle4),
                y1 + dist * Math.Sin(newAngle4)
            );
        }


    }
}
