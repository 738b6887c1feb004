#nullable disable

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using MIConvexHull;
using HelixToolkit.Wpf;


namespace JalsaFen
{
    /// <summary>
    /// Lógica interna para SecoesControl.xaml
    /// </summary>
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Copies one matrix row back into the grid item with the same index, so matrix rows and
        /// ListaEstruturas must stay aligned. An out-of-range row returns without change. Only the
        /// meio-de-encosta and peça-esticadora groups are written, each only when its trigger
        /// column is nonzero.
        /// </summary>
        private void AtualizarLinhaNoGridJanela(int linhaMatriz)
        {
            if (linhaMatriz < 0 || linhaMatriz >= this.ListaEstruturas.Count) return;

            // 2. Pega os Valores de Corda (Metros)
            double valCordaSE = MatrizdeDados[linhaMatriz, 21];
            double valCordaIE = MatrizdeDados[linhaMatriz, 22];
            double valCordaID = MatrizdeDados[linhaMatriz, 23];
            double valCordaSD = MatrizdeDados[linhaMatriz, 24];

            // 3. Pega os Valores de Cota (Metros) assumindo que sabemos quem é quem
            double cotaSE = MatrizdeDados[linhaMatriz, 17]; // Pé A
            double cotaIE = MatrizdeDados[linhaMatriz, 18]; // Pé B
            double cotaID = MatrizdeDados[linhaMatriz, 19]; // Pé C
            double cotaSD = MatrizdeDados[linhaMatriz, 20]; // Pé D

            // 4. Pega os AFLs Reais (Metros)
            double aflSE = MatrizdeDados[linhaMatriz, 29]; // AFA
            double aflIE = MatrizdeDados[linhaMatriz, 30]; // AFB
            double aflID = MatrizdeDados[linhaMatriz, 31]; // AFC
            double aflSD = MatrizdeDados[linhaMatriz, 32]; // AFD

            double progT = MatrizdeDados[linhaMatriz, 33];
            double angT = MatrizdeDados[linhaMatriz, 34];

            double peTorre = GlobaisSecoes.PeTorre;

            // 5. Monta a lista temporária apenas com os pés que são da torre
            // A ordem dentro dessa lista segue A -> B -> C -> D
            var pesDaTorre = new List<(double cota, double cordaMetros, string letra, double aflMetros)>();

            // Uses exact double equality, so a cota that differs from PeTorre by any rounding is
            // left out.
            if (cotaSE == peTorre) pesDaTorre.Add((cotaSE, valCordaSE, "A", aflSE));
            if (cotaIE == peTorre) pesDaTorre.Add((cotaIE, valCordaIE, "B", aflIE));
            if (cotaID == peTorre) pesDaTorre.Add((cotaID, valCordaID, "C", aflID));
            if (cotaSD == peTorre) pesDaTorre.Add((cotaSD, valCordaSD, "D", aflSD));


            //Valores Taludes Meio de encosta
            var apoioMeioEncosta = MatrizdeDados[linhaMatriz, 12];

            // Column IndicePC depends on NPe03, so AtualizarMapeamentoPesGlobais must have run
            // first. A value of exactly 0 skips the whole peça-esticadora update.
            var secaoPesPE = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePC];

            // 6. Atualiza os valores de meio de encosta quando há
            if (apoioMeioEncosta != 0)
            {

                // Triggered by column 12, the AFL of the left meio de encosta. An AFL of exactly 0
                // leaves these fields unchanged even if the other columns hold data.
                ListaEstruturas[linhaMatriz].ProgT = MatrizdeDados[linhaMatriz, 33];
                
                ListaEstruturas[linhaMatriz].CotaME = MatrizdeDados[linhaMatriz, 11];
                ListaEstruturas[linhaMatriz].AFLME = MatrizdeDados[linhaMatriz, 12];
                ListaEstruturas[linhaMatriz].HME = MatrizdeDados[linhaMatriz, 13];
                ListaEstruturas[linhaMatriz].CotaMD = MatrizdeDados[linhaMatriz, 14];
                ListaEstruturas[linhaMatriz].AFLMD = MatrizdeDados[linhaMatriz, 15];
                ListaEstruturas[linhaMatriz].HMD = MatrizdeDados[linhaMatriz, 16];
                ListaEstruturas[linhaMatriz].DH = MatrizdeDados[linhaMatriz, 26];
                
                // CTA and CTC take the same cotas as CotaME and CotaMD (columns 11 and 14). CTB
                // and CTD are not touched in this case.
                ListaEstruturas[linhaMatriz].CTA = MatrizdeDados[linhaMatriz, 11];
                ListaEstruturas[linhaMatriz].CTC = MatrizdeDados[linhaMatriz, 14];

                ListaEstruturas[linhaMatriz].LargA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGA];
                ListaEstruturas[linhaMatriz].LargC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGC];

            }

            //Valores Peça Esticadora Quando Há
            if (secaoPesPE != 0)
            {
                //Iguala Valores das Peças e atualiza a tabela.
                ListaEstruturas[linhaMatriz].Altura = MatrizdeDados[linhaMatriz, 5];
                ListaEstruturas[linhaMatriz].ProgT = MatrizdeDados[linhaMatriz, 33];
                ListaEstruturas[linhaMatriz].AngT = MatrizdeDados[linhaMatriz, 34];
                // These read through the mapped indices, so PA shows whichever of columns 17–20
                // NPe01 names. With NPe01 "C", PA comes from column 19 and AFA from column 23.
                ListaEstruturas[linhaMatriz].PA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePA];
                ListaEstruturas[linhaMatriz].PB = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePB];
                ListaEstruturas[linhaMatriz].PC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePC];
                ListaEstruturas[linhaMatriz].PD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePD];
                ListaEstruturas[linhaMatriz].AFA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceAFA];
                ListaEstruturas[linhaMatriz].AFB = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceAFB];
                ListaEstruturas[linhaMatriz].AFC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceAFC];
                ListaEstruturas[linhaMatriz].AFD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceAFD];
                ListaEstruturas[linhaMatriz].Extensao = MatrizdeDados[linhaMatriz, 25];
                ListaEstruturas[linhaMatriz].DH = MatrizdeDados[linhaMatriz, 26];
                // PeRef is the only field taken from the text matrix.
                ListaEstruturas[linhaMatriz].PeRef = MatrizTextos[linhaMatriz, 27];
                ListaEstruturas[linhaMatriz].CotaPeRef = MatrizdeDados[linhaMatriz, 28];

                ListaEstruturas[linhaMatriz].CTA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTA];
                ListaEstruturas[linhaMatriz].CTB = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTB];
                ListaEstruturas[linhaMatriz].CTC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTC];
                ListaEstruturas[linhaMatriz].CTD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTD];

                ListaEstruturas[linhaMatriz].LargA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGA];
                ListaEstruturas[linhaMatriz].LargB = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGB];
                ListaEstruturas[linhaMatriz].LargC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGC];
                ListaEstruturas[linhaMatriz].LargD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGD];


            }
        }


        // Helper interno da classe
        private int ObterIndicePePorLetra(string letra)
        {
            // A blank or null letter falls back to column 17, the same as "A".
            if (string.IsNullOrWhiteSpace(letra)) return 17;

            // Case and surrounding spaces are ignored, so " c " maps to 19. Any letter other than
            // A–D also maps to 17.
            letra = letra.Trim().ToUpperInvariant();
            switch (letra)
            {
                case "A": return 17;
                case "B": return 18;
                case "C": return 19;
                case "D": return 20;
                default: return 17; // Fallback seguro
            }
        }

        /// <summary>
        /// Must run before AtualizarLinhaNoGridJanela, which reads through these indices. Base
        /// columns are 17–20 for A–D; AF adds 4 (21–24), CT adds 12 (29–32) and LG adds 18 (35–38).
        /// With NPe02 "D" the results are IndicePB 20, IndiceAFB 24, IndiceCTB 32 and IndiceLGB 38.
        /// Two letters may map to the same column, since nothing here checks for duplicates.
        /// </summary>
        private void AtualizarMapeamentoPesGlobais()
        {
            // PEs Base
            GlobaisSecoes.IndicePA = ObterIndicePePorLetra(GlobaisSecoes.NPe01);
            GlobaisSecoes.IndicePB = ObterIndicePePorLetra(GlobaisSecoes.NPe02);
            GlobaisSecoes.IndicePC = ObterIndicePePorLetra(GlobaisSecoes.NPe03);
            GlobaisSecoes.IndicePD = ObterIndicePePorLetra(GlobaisSecoes.NPe04);

            // Afundamentos (Offset constante de 4)
            GlobaisSecoes.IndiceAFA = GlobaisSecoes.IndicePA + 4;
            GlobaisSecoes.IndiceAFB = GlobaisSecoes.IndicePB + 4;
            GlobaisSecoes.IndiceAFC = GlobaisSecoes.IndicePC + 4;
            GlobaisSecoes.IndiceAFD = GlobaisSecoes.IndicePD + 4;

            // Cotas de Solo 
            GlobaisSecoes.IndiceCTA = GlobaisSecoes.IndicePA + 12;
            GlobaisSecoes.IndiceCTB = GlobaisSecoes.IndicePB + 12;
            GlobaisSecoes.IndiceCTC = GlobaisSecoes.IndicePC + 12;
            GlobaisSecoes.IndiceCTD = GlobaisSecoes.IndicePD + 12;

            // Meia Largura do Pé
            GlobaisSecoes.IndiceLGA = GlobaisSecoes.IndicePA + 18;
            GlobaisSecoes.IndiceLGB = GlobaisSecoes.IndicePB + 18;
            GlobaisSecoes.IndiceLGC = GlobaisSecoes.IndicePC + 18;
            GlobaisSecoes.IndiceLGD = GlobaisSecoes.IndicePD + 18;

        }

        /// <summary>
        /// Estrutura SC
        /// </summary>
        /// <param name="linhaMatriz"></param>
        private void Desenho3DsecoesSC(int linhaMatriz)
        {


            // Builds terrain profiles along the four SC lines from point A, at each width from
            // LarguraInicialDXF to MaiorLarguraDXF. It then opens LocacaoSC without waiting, and
            // the grid row is refreshed only when that window closes.
            try
            {


                // Validação de segurança
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia DesenhoDXFestruturaSC.");
                    return;
                }


                // 1. Coleta de Dados da Matriz
                // -----------------------------------------------------------
                double zCentral = MatrizdeDados[linhaMatriz, 8];
                // Columns 6–7 are point A, column 8 is its cota and columns 9–10 are point B.
                // Columns 1–2 give the previous point, which becomes the profile start p1.
                double xA = MatrizdeDados[linhaMatriz, 6];
                double yA = MatrizdeDados[linhaMatriz, 7];
                double xB = MatrizdeDados[linhaMatriz, 9];
                double yB = MatrizdeDados[linhaMatriz, 10];

                double xAnterior = MatrizdeDados[linhaMatriz, 1];
                double yAnterior = MatrizdeDados[linhaMatriz, 2];

                // Interpolação dos extremos
                double z1 = InterpoladorTIN.InterpolarZ(xAnterior, yAnterior, triangulos);
                double z2 = InterpoladorTIN.InterpolarZ(xB, yB, triangulos);

                // p1 and p2 are the profile ends at the previous point and at B, each with its
                // ground Z taken from the TIN.
                Point3D p1 = new Point3D(xAnterior, yAnterior, z1);
                Point3D p2 = new Point3D(xB, yB, z2);
                // 2. Definição das linhas de corte (Variáveis LocacaoSC.cs)
                // -----------------------------------------------------------
                double cLinhaCorE = 0, yLinhaCorE = 0;
                double catCLinhaCorE = 0, cat3LinhaCorE = 0;
                double cLinhaCorD = 0, yLinhaCorD = 0;
                double catCLinhaCorD = 0, cat4LinhaCorD = 0;

                // =====================================================================================


                if (GlobaisSecoes.MaiorLarguraDXF == 0) GlobaisSecoes.MaiorLarguraDXF = 24;
                if (GlobaisSecoes.LarguraInicialDXF == 0) GlobaisSecoes.LarguraInicialDXF = 1;


                // Listas temporárias
                var listC1 = new List<double>(); var listY1 = new List<double>();
                var listC2 = new List<double>(); var listY2 = new List<double>();

                var listCat1 = new List<double>(); var listCat2 = new List<double>();
                var listCat3 = new List<double>(); var listCat4 = new List<double>();

                // Listas Globais (Planta e Perfil)
                GlobaisSecoes.PlantaP3.Clear();
                GlobaisSecoes.PlantaP4.Clear();
                GlobaisSecoes.PlantaP5.Clear();
                GlobaisSecoes.PlantaP6.Clear();

                GlobaisSecoes.PerfilP3.Clear();
                GlobaisSecoes.PerfilP4.Clear();
                GlobaisSecoes.PerfilP5.Clear();
                GlobaisSecoes.PerfilP6.Clear();


                // --- SEEDS: Usa o PONTO INICIAL (A), não o Centro ---
                GlobaisSecoes.PlantaP3.Add((xA, yA));
                GlobaisSecoes.PlantaP4.Add((xA, yA));
                GlobaisSecoes.PlantaP5.Add((xA, yA));
                GlobaisSecoes.PlantaP6.Add((xA, yA));

                GlobaisSecoes.PerfilP3.Add((xA, yA));
                GlobaisSecoes.PerfilP4.Add((xA, yA));
                GlobaisSecoes.PerfilP5.Add((xA, yA));
                GlobaisSecoes.PerfilP6.Add((xA, yA));
                // --------------------------------------------------

                listC1.Add(zCentral); listY1.Add(zCentral);
                listC2.Add(zCentral); listY2.Add(zCentral);
                listCat1.Add(0); listCat2.Add(0); listCat3.Add(0); listCat4.Add(0);

                // Steps by 1. If LarguraInicialDXF exceeds MaiorLarguraDXF, the loop never runs
                // and only the seed entries remain.
                for (double largura = GlobaisSecoes.LarguraInicialDXF; largura <= GlobaisSecoes.MaiorLarguraDXF; largura += 1.0)
                {

                    // 1. Cálculo das Cotas do Terreno
                    var cotas = CalcularCotasSC3D(linhaMatriz, largura);

                    double cotaT_A = cotas.cotaA;
                    double cotaT_B = cotas.cotaB;
                    double cotaT_C = cotas.cotaC;
                    double cotaT_D = cotas.cotaD;

                    // 2. Cálculo dos Deltas (Altura da Corda = Terreno - Z Central)
                    // Delta Negativo (Abaixo do Chão)
                    catCLinhaCorE = cotaT_A - zCentral;
                    cat3LinhaCorE = cotaT_B - zCentral;
                    catCLinhaCorD = cotaT_C - zCentral;
                    cat4LinhaCorD = cotaT_D - zCentral;

                    // 3. Cotas do Terreno nos quatro pés
                    cLinhaCorE = cotaT_A;
                    yLinhaCorE = cotaT_B;
                    cLinhaCorD = cotaT_C;
                    yLinhaCorD = cotaT_D;

                    // Populando Listas para Visualização 3D (Talude)
                    listC1.Add(cLinhaCorE); listY1.Add(yLinhaCorE);
                    listC2.Add(cLinhaCorD); listY2.Add(yLinhaCorD);

                    listCat1.Add(catCLinhaCorE);
                    listCat2.Add(cat3LinhaCorE);
                    listCat3.Add(catCLinhaCorD);
                    listCat4.Add(cat4LinhaCorD);

                    // =====================================================================
                    // GERAÇÃO DE PONTOS ESPERADOS
                    // =====================================================================

                    var ang = GlobaisSecoes.AngPernaSC;

                    // Uses the same call and arguments as CalcularCotasSC3D, so each stored XY is
                    // exactly where the cota for this width was interpolated.
                    CalcularTodosPontos3DSC(xA, yA, xB, yB, largura, ang, out var p3, out var p4, out var p5, out var p6);

                    // Preenche as 4 Plantas
                    GlobaisSecoes.PlantaP3.Add((p3.Item1, p3.Item2));
                    GlobaisSecoes.PlantaP4.Add((p4.Item1, p4.Item2));
                    GlobaisSecoes.PlantaP5.Add((p5.Item1, p5.Item2));
                    GlobaisSecoes.PlantaP6.Add((p6.Item1, p6.Item2));

                    // Preenche os 4 Perfis
                    GlobaisSecoes.PerfilP3.Add((p3.Item1, p3.Item2));
                    GlobaisSecoes.PerfilP4.Add((p4.Item1, p4.Item2));
                    GlobaisSecoes.PerfilP5.Add((p5.Item1, p5.Item2));
                    GlobaisSecoes.PerfilP6.Add((p6.Item1, p6.Item2));
                }

                // 4. Finaliza Listas
                // -----------------------------------------------------------
                //Janela função gera DXF, variável Janela Plano Secao DXF
                var torreInfo = new LocacaoSC.TorreInfo(
                    MatrizTextos[linhaMatriz, 3].ToString(),
                    "SC",
                    MatrizdeDados[linhaMatriz, 5],
                    xA, yA,
                    zCentral,
                    xB, yB
                );
                // 5. Exibição e Eventos
                // -----------------------------------------------------------
                var janelaLocacao = new LocacaoSC(
                                listC1, listY1, listC2, listY2,
                                listCat1, listCat2, listCat3, listCat4,
                                torreInfo,
                                p1, p2,
                                MatrizdeDados,
                                MatrizTextos, //LocacaoControl
                                triangulos,
                                linhaMatriz
                            );

                // Registra o evento ANTES de dar Show
                janelaLocacao.Closed += (s, args) =>
                {
                    // Reseta a variável global
                    GlobaisSecoes.VarPOSI = 30;
                    AtualizarLinhaNoGridJanela(linhaMatriz);
                    GridEstruturas.Items.Refresh();
                };

                // The Closed handler attached above resets VarPOSI to 30 and copies the row back
                // into the grid. Show does not wait, so this method returns while the window is
                // open.
                janelaLocacao.Show();

            }
            catch (Exception ex)
            {
                // Only errors raised while building the lists or opening the window land here. The
                // Closed handler runs later, outside this try.
                MessageBox.Show($"Erro em Desenho3DsecoesSC Linha {linhaMatriz}: {ex.Message}");
            }
        }      

        /// <summary>
        /// Helper para cálculo de cotas nas linhas de corte
        /// </summary>
        private (double cotaA, double cotaB, double cotaC, double cotaD) CalcularCotasSC3D(int linhaMatriz, double larguraAtual)
        {
            // 1. Extrai as coordenadas base da Matriz
            double x1_corda = MatrizdeDados[linhaMatriz, 6];
            double y1_corda = MatrizdeDados[linhaMatriz, 7];
            double zCentral = MatrizdeDados[linhaMatriz, 8];
            double x2_corda = MatrizdeDados[linhaMatriz, 9];
            double y2_corda = MatrizdeDados[linhaMatriz, 10];

            // The width is used as the distance from A, so these are the ground heights of the
            // four points Desenho3DsecoesSC stores for that width.
            double dist = larguraAtual;
            double ang = GlobaisSecoes.AngPernaSC;

            CalcularTodosPontos3DSC(
                x1_corda, y1_corda,
                x2_corda, y2_corda,
                dist, ang,
                out var p1_SE, out var p2_IE, out var p3_ID, out var p4_SD
            );

            // 3. Interpola Z no TIN (Terreno)
            // Agora passamos as coordenadas calculadas (p1, p2, p3, p4), não os dados brutos!
            double cotaT_A = InterpoladorTIN.InterpolarZ(p1_SE.Item1, p1_SE.Item2, triangulos);
            double cotaT_B = InterpoladorTIN.InterpolarZ(p2_IE.Item1, p2_IE.Item2, triangulos);
            double cotaT_C = InterpoladorTIN.InterpolarZ(p3_ID.Item1, p3_ID.Item2, triangulos);
            double cotaT_D = InterpoladorTIN.InterpolarZ(p4_SD.Item1, p4_SD.Item2, triangulos);

            return (cotaT_A, cotaT_B, cotaT_C, cotaT_D);
        }


        /// <summary>
        /// Calcula as coordenadas de planta e os pés do talude para a Estrutura SC.
        /// </summary>
        public static void CalcularTodosPontos3DSC(
            double x1, double y1, // Ponto A (Corda)
            double x2, double y2, // Ponto B (Corda)
            double dist, double ang, // Distância Torre e Ângulo do Talude (Graus)
            out (double X, double Y) p3, // Planta Prima (+)
            out (double X, double Y) p4, // Planta (-)
            out (double X, double Y) p5, // Planta Prima 2 (+)
            out (double X, double Y) p6  // Planta 2 (-)
            )
        {
            // 1. Calcula o Azimute Base (Vetor da Corda)
            // Usa atan2(y, x) para manter o quadrante matemático correto
            double dx = x2 - x1;
            double dy = y2 - y1;
            double azBase = Math.Atan2(dy, dx);

            // Converte o ângulo do talude para Radianos internamente
            double angRad = ang * Math.PI / 180.0;

            // --- SOLUÇÃO 1: PLANTA PRIMA (+), NÃO PRIMA (-) ---

            // 3. Projeta os pontos (Padrão SC)
            // +ang / -ang
            double azMaisAngDE = azBase + angRad;
            p3 = (x1 + dist * Math.Cos(azMaisAngDE),
                            y1 + dist * Math.Sin(azMaisAngDE));

            double azMenosangDE = azBase - angRad;
            p4 = (x1 + dist * Math.Cos(azMenosangDE),
                            y1 + dist * Math.Sin(azMenosangDE));

            // --- SOLUÇÃO 2: PLANTA PRIMA 2 (+), NÃO PRIMA 2 (-) --- 

            // 2. Soma 180° ao Azimute Base (complementar para o próximo lado)
            double azMaisAng180DE = (azBase + angRad) + Math.PI;
            p5 = (x1 + dist * Math.Cos(azMaisAng180DE), // Planta 3D Prima 2 (+)
                            y1 + dist * Math.Sin(azMaisAng180DE));

            double azMenosAng180DE = (azBase - angRad) + Math.PI;
            p6 = (x1 + dist * Math.Cos(azMenosAng180DE), // Planta 3D Prima 2 (-)
                            y1 + dist * Math.Sin(azMenosAng180DE));
        }

        /// <summary>
        /// Estrutura SD
        /// </summary>
        /// <param name="linhaMatriz"></param>
        private void Desenho3DsecoesSD(int linhaMatriz)
        {


            // Same flow as Desenho3DsecoesSC, except that the lines are turned by half of
            // AngDIReita and the LocacaoSD window is opened.
            try
            {

                // Validação de segurança
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia DesenhoDXFestruturaSD.");
                    return;
                }

                // 1. Coleta de Dados da Matriz
                // -----------------------------------------------------------
                double zCentral = MatrizdeDados[linhaMatriz, 8];
                double xA = MatrizdeDados[linhaMatriz, 6];
                double yA = MatrizdeDados[linhaMatriz, 7];
                double xB = MatrizdeDados[linhaMatriz, 9];
                double yB = MatrizdeDados[linhaMatriz, 10];

                double xAnterior = MatrizdeDados[linhaMatriz, 1];
                double yAnterior = MatrizdeDados[linhaMatriz, 2];

                // Interpolação dos extremos 
                double z1 = InterpoladorTIN.InterpolarZ(xAnterior, yAnterior, triangulos);
                double z2 = InterpoladorTIN.InterpolarZ(xB, yB, triangulos);

                Point3D p1 = new Point3D(xAnterior, yAnterior, z1);
                Point3D p2 = new Point3D(xB, yB, z2);

                // 2. Definição das linhas de corte (Variáveis LocacaoSC.cs)
                // -----------------------------------------------------------
                double cLinhaCorE = 0, yLinhaCorE = 0;
                double catCLinhaCorE = 0, cat3LinhaCorE = 0;
                double cLinhaCorD = 0, yLinhaCorD = 0;
                double catCLinhaCorD = 0, cat4LinhaCorD = 0;           



                // =====================================================================================

                //Desenho parede de perfil do talude
                if (GlobaisSecoes.MaiorLarguraDXF == 0) GlobaisSecoes.MaiorLarguraDXF = 24; //24
                if (GlobaisSecoes.LarguraInicialDXF == 0) GlobaisSecoes.LarguraInicialDXF = 1; //1



                // Listas temporárias para passar para a janela
                var listC1 = new List<double>(); var listY1 = new List<double>();
                var listC2 = new List<double>(); var listY2 = new List<double>();

                var listCat1 = new List<double>(); var listCat2 = new List<double>();
                var listCat3 = new List<double>(); var listCat4 = new List<double>();

                // Listas Globais (Planta e Perfil)
                GlobaisSecoes.PlantaP3.Clear();
                GlobaisSecoes.PlantaP4.Clear();
                GlobaisSecoes.PlantaP5.Clear();
                GlobaisSecoes.PlantaP6.Clear();

                GlobaisSecoes.PerfilP3.Clear();
                GlobaisSecoes.PerfilP4.Clear();
                GlobaisSecoes.PerfilP5.Clear();
                GlobaisSecoes.PerfilP6.Clear();


                // --- SEEDS: Usa o PONTO INICIAL (A), não o Centro ---
                GlobaisSecoes.PlantaP3.Add((xA, yA));
                GlobaisSecoes.PlantaP4.Add((xA, yA));
                GlobaisSecoes.PlantaP5.Add((xA, yA));
                GlobaisSecoes.PlantaP6.Add((xA, yA));

                GlobaisSecoes.PerfilP3.Add((xA, yA));
                GlobaisSecoes.PerfilP4.Add((xA, yA));
                GlobaisSecoes.PerfilP5.Add((xA, yA));
                GlobaisSecoes.PerfilP6.Add((xA, yA));
                // --------------------------------------------------

                listC1.Add(zCentral); listY1.Add(zCentral);
                listC2.Add(zCentral); listY2.Add(zCentral);
                // CATs (Zerados no ponto inicial)
                listCat1.Add(0); listCat2.Add(0); listCat3.Add(0); listCat4.Add(0);


                for (double largura = GlobaisSecoes.LarguraInicialDXF; largura <= GlobaisSecoes.MaiorLarguraDXF; largura += 1)
                {

                    // 1. Cálculo das Cotas do Terreno (Usando o método SD)
                    var cotas = CalcularCotasSD3D(linhaMatriz, largura);

                    double cotaT_A = cotas.cotaA;
                    double cotaT_B = cotas.cotaB;
                    double cotaT_C = cotas.cotaC;
                    double cotaT_D = cotas.cotaD;

                    // 2. Cálculo dos Deltas (Altura da Corda = Terreno - Z Central)
                    catCLinhaCorE = cotaT_A - zCentral;
                    cat3LinhaCorE = cotaT_B - zCentral;
                    catCLinhaCorD = cotaT_C - zCentral;
                    cat4LinhaCorD = cotaT_D - zCentral;

                    // 3. Cotas do Terreno nos quatro pés
                    cLinhaCorE = cotaT_A;
                    yLinhaCorE = cotaT_B;
                    cLinhaCorD = cotaT_C;
                    yLinhaCorD = cotaT_D;

                    // Populando Listas para Visualização 3D (Talude)
                    listC1.Add(cLinhaCorE); listY1.Add(yLinhaCorE);
                    listC2.Add(cLinhaCorD); listY2.Add(yLinhaCorD);

                    listCat1.Add(catCLinhaCorE);
                    listCat2.Add(cat3LinhaCorE);
                    listCat3.Add(catCLinhaCorD);
                    listCat4.Add(cat4LinhaCorD);

                    // =====================================================================
                    // GERAÇÃO DE PONTOS ESPERADOS
                    // =====================================================================

                    // Usa a lógica SD para as coordenadas projetadas 3D

                    var distFixaST = largura;
                    var ang = GlobaisSecoes.AngPernaSC;
                    // Half the angle is used, so AngDIReita 30 turns the lines by 15°.
                    var angDI = GlobaisSecoes.AngDIReita/2;

                    CalcularTodosPontos3DSD(
                        xA, yA, xB, yB,
                        distFixaST, ang, angDI,
                        out var p3, out var p4, out var p5, out var p6
                        );

                    // Guarda os pontos para fluxo DXF/3D
                    GlobaisSecoes.PlantaP3.Add((p3.Item1, p3.Item2));
                    GlobaisSecoes.PlantaP4.Add((p4.Item1, p4.Item2));
                    GlobaisSecoes.PlantaP5.Add((p5.Item1, p5.Item2));
                    GlobaisSecoes.PlantaP6.Add((p6.Item1, p6.Item2));

                    GlobaisSecoes.PerfilP3.Add((p3.Item1, p3.Item2));
                    GlobaisSecoes.PerfilP4.Add((p4.Item1, p4.Item2));
                    GlobaisSecoes.PerfilP5.Add((p5.Item1, p5.Item2));
                    GlobaisSecoes.PerfilP6.Add((p6.Item1, p6.Item2));
                }

                // 4. Finaliza Listas

                //Janela função gerar DXF 4 Pontos Torre
                var torreInfo = new LocacaoSD.TorreInfo(
                    MatrizTextos[linhaMatriz, 3].ToString(),
                    "SD",
                    MatrizdeDados[linhaMatriz, 5],
                    xA, yA,
                    zCentral,
                    xB, yB
                );

                var janelaLocacao = new LocacaoSD(
                                listC1, listY1, listC2, listY2,
                                listCat1, listCat2, listCat3, listCat4,
                                torreInfo,
                                p1, p2,
                                MatrizdeDados,
                                MatrizTextos, //LocacaoControl
                                triangulos,
                                linhaMatriz
                            ); // Janela DXF Final 


                // Registra o evento ANTES de dar Show
                janelaLocacao.Closed += (s, args) =>
                {
                    // Reseta a variável global
                    GlobaisSecoes.VarPOSI = 30;
                    AtualizarLinhaNoGridJanela(linhaMatriz);
                    GridEstruturas.Items.Refresh();
                };

                janelaLocacao.Show();

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro em Desenho3DsecoesSD Linha {linhaMatriz}: {ex.Message}");
            }
        }


        /// <summary>
        /// SD counterpart of CalcularCotasSC3D. It uses the same half-angle rotation as the drawing
        /// loop, so cotas and stored XY match for each width.
        /// </summary>
        private (double cotaA, double cotaB, double cotaC, double cotaD) CalcularCotasSD3D(int linhaMatriz, double larguraAtual)
        {
            // 1. Lê os dados do Centro Torre e da Corda da Linha atual
            double x1_corda = MatrizdeDados[linhaMatriz, 6];
            double y1_corda = MatrizdeDados[linhaMatriz, 7];
            double zCentral = MatrizdeDados[linhaMatriz, 8];
            double x2_corda = MatrizdeDados[linhaMatriz, 9];
            double y2_corda = MatrizdeDados[linhaMatriz, 10];

            double dist = larguraAtual;
            double ang = GlobaisSecoes.AngPernaSC;            
            double angDI = GlobaisSecoes.AngDIReita/2;

            CalcularTodosPontos3DSD(
                x1_corda, y1_corda,
                x2_corda, y2_corda,
                dist, ang, angDI,
                out var p1_SE, out var p2_IE, out var p3_ID, out var p4_SD
            );

            // 3. Interpola Z no TIN (Terreno)
            double cotaT_A = InterpoladorTIN.InterpolarZ(p1_SE.Item1, p1_SE.Item2, triangulos);
            double cotaT_B = InterpoladorTIN.InterpolarZ(p2_IE.Item1, p2_IE.Item2, triangulos);
            double cotaT_C = InterpoladorTIN.InterpolarZ(p3_ID.Item1, p3_ID.Item2, triangulos);
            double cotaT_D = InterpoladorTIN.InterpolarZ(p4_SD.Item1, p4_SD.Item2, triangulos);

            return (cotaT_A, cotaT_B, cotaT_C, cotaT_D);
        }



        /// <summary>
        /// Calcula as coordenadas de planta e os pés do talude para a Estrutura SD.
        /// </summary>
        public static void CalcularTodosPontos3DSD(
            double x1, double y1, // Ponto A (Centro Torre / Início da Corda)
            double x2, double y2, // Ponto B (Final da Corda)
            double dist, double ang, double anguloRotacao, // anguloRotacao = AngDIReita / 2
            out (double X, double Y) p3, // Planta Prima (+)
            out (double X, double Y) p4, // Planta (-)
            out (double X, double Y) p5, // Planta 2 Prima (+) (Oposto)
            out (double X, double Y) p6  // Planta 2 (-) (Oposto)
            )
        {
            // 1. O Segredo do SD: O Offset é rotacionado e NÃO soma 90° ao Azimute final.
            // Converte a rotação de offset para Radianos
            double angOffsetRad = anguloRotacao * Math.PI / 180.0;

            // Calcula o Offset Rotacionado (Usado apenas para achar o alvo do Azimute Base)
            double dxCorda = x2 - x1;
            double dyCorda = y2 - y1;

            // Standard counterclockwise rotation of the chord vector by anguloRotacao.
            double dxOffsetRotacionado = (dxCorda * Math.Cos(angOffsetRad)) - (dyCorda * Math.Sin(angOffsetRad));
            double dyOffsetRotacionado = (dxCorda * Math.Sin(angOffsetRad)) + (dyCorda * Math.Cos(angOffsetRad));

            // Constrói o Ponto Alvo Virtual (Origem + Offset Rotacionado)
            double xCentroAlvo = x1 + dxOffsetRotacionado;
            double yCentroAlvo = y1 + dyOffsetRotacionado;

            // 2. Calcula o Azimute Base EXATAMENTE olhando para esse Alvo Rotacionado
            double dxAlvo = xCentroAlvo - x1;
            double dyAlvo = yCentroAlvo - y1;
            double azBase = Math.Atan2(dyAlvo, dxAlvo);

            // 3. Converte o ângulo de abertura do talude para Radianos
            double angRad = ang * Math.PI / 180.0;

            // --- SOLUÇÃO 1: PLANTA PRIMA (+), NÃO PRIMA (-) ---

            double azMaisAngDE = azBase + angRad;
            // For a chord along +X with anguloRotacao 15 and ang 45, p3 lies at 60° and p4 at −30°
            // from +X, p5 at 240° and p6 at 150°, all at dist from A. A zero-length chord gives
            // azBase 0 whatever the rotation.
            p3 = (x1 + dist * Math.Cos(azMaisAngDE),
                            y1 + dist * Math.Sin(azMaisAngDE));

            double azMenosangDE = azBase - angRad;
            p4 = (x1 + dist * Math.Cos(azMenosangDE),
                            y1 + dist * Math.Sin(azMenosangDE));

            // --- SOLUÇÃO 2: PLANTA PRIMA 2 (+), NÃO PRIMA 2 (-) --- 

            double azMaisAng180DE = (azBase + angRad) + Math.PI;
            p5 = (x1 + dist * Math.Cos(azMaisAng180DE),
                            y1 + dist * Math.Sin(azMaisAng180DE));

            double azMenosAng180DE = (azBase - angRad) + Math.PI;
            p6 = (x1 + dist * Math.Cos(azMenosAng180DE),
                            y1 + dist * Math.Sin(azMenosAng180DE));
        }



    }
}
