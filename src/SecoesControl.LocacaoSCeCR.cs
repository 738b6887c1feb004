/*
 * Places a structure at one row of MatrizdeDados against the terrain model `triangulos` and builds
 * terrain profiles for a drawing. For each leg (four in LocaEstruturaSC, two in LocaEstruturaCR),
 * the placement walks GlobaisSecoes.ListaExtensaoAtual in order and stops at the first
 * DadosGabarito entry whose clearance lies between the configured minimum and maximum, raising a
 * shared level in 0.02 steps while the clearance is too low. Before each elevation lookup the loop
 * writes the entry's width into GlobaisSecoes.LarguraAtual, because CalcularCotasPontos and
 * CalcularCotasCR read that global to place their points. Those helpers place points around the
 * base (columns 6 and 7) using the direction towards the next point (columns 9 and 10), then
 * interpolate heights from the TIN. Results go into fixed columns of the row and are then shown
 * through AtualizarLinhaNoGrid and GridEstruturas; DesenhoDXFestruturaCR samples side profiles
 * relative to column 8 for GerarDXFPerfilEstruturaCROSSROPE.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts.Extensions;
using Mapsui.Projections;
using NetTopologySuite.Geometries;
using OSGeo.OGR;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        #region TOquePincipal

        /// <summary>
        /// Locates four legs one after another. A leg succeeds when AFLMinimoSC &lt;= level -
        /// terrain &lt;= AFLMaximoSC. Raising the level for one leg also lifts the values already
        /// stored for the other three legs, so each of those is re-checked against the maximum. If
        /// one of them now exceeds the maximum, the loop index is reset so that leg is located
        /// again, or the row is cleared when that leg's stored PE is above MaiorPe.
        /// </summary>
        private void LocaEstruturaSC(int linhaMatriz)
        {
            try
            {
                #region Validação de Segurança

                // Without entries the leg loops would find nothing to try, so the method stops
                // before touching the row.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia. Verifique a filtragem na função LocacaoAlinhada.");
                    return;
                }

                #endregion Validação de Segurança

                #region Variáveis Iniciais

                // Column 8 is the base level that every DELTA_H starts from; PE_Est3_4 holds the
                // same column.
                double PE_Est1_2 = MatrizdeDados[linhaMatriz, 8];
                double PE_Est3_4 = MatrizdeDados[linhaMatriz, 8];

                // Limite de tentativas para Cota Menor que AFL (para evitar loop infinito)
                int Lim_iter_Menor_AFL = 500;

                // Raise added while locating the current leg. It carries across entries that fail
                // and is reset to zero only after a leg succeeds or a leg is re-queued, so it is
                // the amount to add to the other legs' stored values.
                double acrescimoCota = 0.0;
                double cota1 = 0.0;
                double cota2 = 0.0;
                double cota3 = 0.0;
                double cota4 = 0.0;

                // tempDeltaH1 sums the raises of every located leg in this call and is written to
                // column 26; the other three are scratch values for the propagated columns.
                double tempDeltaH1 = 0;
                double tempDeltaH2 = 0;
                double tempDeltaH3 = 0;
                double tempDeltaH4 = 0;

                double tempExt1 = 0;
                double tempExt2 = 0;
                double tempExt3 = 0;
                double tempExt4 = 0;

                double DELTA_H = 0.0;

                // Total raise over the whole call. It is never reset, so later legs and later
                // entries start from the level already reached by earlier ones.
                double DeltaH_Rebaixamento = 0.0;

                // Accepted clearance window for SC; a clearance equal to either bound counts as a
                // success.
                double AFMincalculado = GlobaisSecoes.AFLMinimoSC;
                double AFMaxcalculado = GlobaisSecoes.AFLMaximoSC;

                string Torre_Atual = MatrizTextos[linhaMatriz, 3];

                #endregion Variáveis Iniciais

                // Loop dos 4 estais (lances)
                for (int perna = 1; perna <= 4; perna++)
                {
                    // Set only when the current leg is stored; a leg that stays false after all
                    // entries ends the method.
                    bool estaiPerna = false;

                    // Loop de tentativas de PE (Gabaritos)
                    foreach (DadosGabarito estruturaSelecionada in GlobaisSecoes.ListaExtensaoAtual)
                    {
                        // Se passou pelo filtro, é uma estrutura válida com altura maior que o PEReal
                        double aux_altura = estruturaSelecionada.Altura;
                        // Must be set before CalcularCotasPontos, which halves this global to get
                        // the point distance; after the method ends it keeps the width of the last
                        // entry tried.
                        GlobaisSecoes.LarguraAtual = estruturaSelecionada.Largura;
                        double aux_PE = estruturaSelecionada.PE;

                        // Recomputed for each entry because the point positions depend on the
                        // entry's width; all four heights come back, and only the current leg's
                        // height is used.
                        var (p1, p2, p3, p4) = CalcularCotasPontos(linhaMatriz);
                        // Example: column 8 = 100.0, no raise yet, PeTorre = 3.0 and entry PE =
                        // 2.0 give DELTA_H = 100.0 + 0 + 1.0 = 101.0.
                        DELTA_H = PE_Est1_2 + DeltaH_Rebaixamento + (GlobaisSecoes.PeTorre - estruturaSelecionada.PE);

                        // Picks the terrain height under the leg being located; legs 1 to 4 map to
                        // p1 to p4 in the order CalcularCotasPontos returns them.
                        double cotaTest = p1;
                        if (perna == 1) cotaTest = p1;
                        if (perna == 2) cotaTest = p2;
                        if (perna == 3) cotaTest = p3;
                        if (perna == 4) cotaTest = p4;
                        int Iter = 0;
                        // At most 500 steps of 0.02, so one entry can raise the level by about
                        // 10.0 before the search moves to the next entry.
                        while (Iter < Lim_iter_Menor_AFL)
                        {
                            // Clearance of this leg. Example: DELTA_H 101.0 over terrain 100.5
                            // gives 0.5; with a minimum of 0.58 it takes about four raises to
                            // enter the window.
                            double cota_sem_torre = DELTA_H - cotaTest;

                            // Raising only increases the clearance, so a value above the maximum
                            // cannot be corrected here. The next entry is tried, and no limit
                            // warning appears because Iter is below the limit.
                            if (cota_sem_torre > AFMaxcalculado) break;

                            // All three accumulators move together so that DELTA_H, the running
                            // per-leg raise and the global raise stay consistent.
                            if (cota_sem_torre < AFMincalculado)
                            {
                                acrescimoCota += 0.02;
                                DELTA_H += 0.02;
                                DeltaH_Rebaixamento += 0.02;
                                Iter++;
                            }
                            else
                            {
                                // Each case stores this leg's PE, clearance, level and width in
                                // its own columns. It then adds the raise to the clearance columns
                                // (21 to 24) and level columns (29 to 32) of the other legs,
                                // checking each raised clearance against the maximum.
                                switch (perna)
                                {
                                    case 1:
                                        // Leg 1 uses column 17 for PE, 21 for clearance, 29 for
                                        // level and 35 for width; legs 2 to 4 shift these by one
                                        // column each.
                                        MatrizdeDados[linhaMatriz, 17] = aux_PE;
                                        cota1 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 21] = cota1;
                                        tempDeltaH1 += acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 26] = tempDeltaH1;
                                        MatrizdeDados[linhaMatriz, 29] = DELTA_H;
                                        MatrizdeDados[linhaMatriz, 35] = GlobaisSecoes.LarguraAtual;

                                        // Leg 2's stored clearance goes up by the same raise
                                        // because the shared level rose under it as well.
                                        tempExt1 = MatrizdeDados[linhaMatriz, 22] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 22] = tempExt1;
                                        tempDeltaH2 = MatrizdeDados[linhaMatriz, 30] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 30] = tempDeltaH2;
                                        // A raised clearance above the maximum means that leg must
                                        // be located again. This is allowed only while its stored
                                        // PE (columns 17 to 20) is at most MaiorPe; otherwise the
                                        // row is cleared.
                                        if (tempExt1 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // The for loop increments perna after this pass, so
                                                // setting it to k makes leg k+1 the next one
                                                // located; here leg 2 is redone.
                                                perna = 1;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            // The leg cannot be placed again, so the row's
                                            // location data is cleared and the grid is refreshed
                                            // before leaving.
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt2 = MatrizdeDados[linhaMatriz, 23] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 23] = tempExt2;
                                        tempDeltaH3 = MatrizdeDados[linhaMatriz, 31] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 31] = tempDeltaH3;
                                        if (tempExt2 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 3 is the next to be located again.
                                                perna = 2;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt3 = MatrizdeDados[linhaMatriz, 24] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 24] = tempExt3;
                                        tempDeltaH4 = MatrizdeDados[linhaMatriz, 32] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 32] = tempDeltaH4;
                                        if (tempExt3 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // No break is needed here because the switch's
                                                // closing break follows straight after.
                                                perna = 3;
                                                acrescimoCota = 0.0;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        break;

                                    // Same pattern for leg 2; its own raise is propagated to legs
                                    // 1, 3 and 4.
                                    case 2:
                                        MatrizdeDados[linhaMatriz, 18] = aux_PE;
                                        cota2 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 22] = cota2;
                                        tempDeltaH1 += acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 26] = tempDeltaH1;
                                        MatrizdeDados[linhaMatriz, 30] = DELTA_H;
                                        MatrizdeDados[linhaMatriz, 36] = GlobaisSecoes.LarguraAtual;

                                        tempExt1 = MatrizdeDados[linhaMatriz, 21] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 21] = tempExt1;
                                        tempDeltaH2 = MatrizdeDados[linhaMatriz, 29] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 29] = tempDeltaH2;
                                        if (tempExt1 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Zero makes the loop increment to 1, so leg 1 is
                                                // located again.
                                                perna = 0;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt2 = MatrizdeDados[linhaMatriz, 23] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 23] = tempExt2;
                                        tempDeltaH3 = MatrizdeDados[linhaMatriz, 31] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 31] = tempDeltaH3;
                                        if (tempExt2 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Setting 2 makes leg 3 the next leg, which it would
                                                // be anyway after leg 2.
                                                perna = 2;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt3 = MatrizdeDados[linhaMatriz, 24] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 24] = tempExt3;
                                        tempDeltaH4 = MatrizdeDados[linhaMatriz, 32] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 32] = tempDeltaH4;
                                        if (tempExt3 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Setting 3 from leg 2 makes the next pass locate
                                                // leg 4.
                                                perna = 3;
                                                acrescimoCota = 0.0;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        break;

                                    // Same pattern for leg 3; its raise is propagated to legs 1, 2
                                    // and 4.
                                    case 3:
                                        MatrizdeDados[linhaMatriz, 19] = aux_PE;
                                        cota3 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 23] = cota3;
                                        tempDeltaH1 += acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 26] = tempDeltaH1;
                                        MatrizdeDados[linhaMatriz, 31] = DELTA_H;
                                        MatrizdeDados[linhaMatriz, 37] = GlobaisSecoes.LarguraAtual;

                                        tempExt1 = MatrizdeDados[linhaMatriz, 21] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 21] = tempExt1;
                                        tempDeltaH2 = MatrizdeDados[linhaMatriz, 29] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 29] = tempDeltaH2;
                                        if (tempExt1 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 1 is located again on the next pass.
                                                perna = 0;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt2 = MatrizdeDados[linhaMatriz, 22] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 22] = tempExt2;
                                        tempDeltaH3 = MatrizdeDados[linhaMatriz, 30] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 30] = tempDeltaH3;
                                        if (tempExt2 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 2 is located again on the next pass.
                                                perna = 1;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt3 = MatrizdeDados[linhaMatriz, 24] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 24] = tempExt3;
                                        tempDeltaH4 = MatrizdeDados[linhaMatriz, 32] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 32] = tempDeltaH4;
                                        if (tempExt3 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 3;
                                                acrescimoCota = 0.0;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        break;

                                    // The last leg also stores the entry's EXT in column 25 and
                                    // refreshes the grid once its propagation checks pass.
                                    case 4:
                                        MatrizdeDados[linhaMatriz, 20] = aux_PE;
                                        cota4 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 24] = cota4;
                                        tempExt4 = estruturaSelecionada.EXT;
                                        MatrizdeDados[linhaMatriz, 25] = tempExt4;
                                        tempDeltaH1 += acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 26] = tempDeltaH1;
                                        MatrizdeDados[linhaMatriz, 32] = DELTA_H;
                                        MatrizdeDados[linhaMatriz, 38] = GlobaisSecoes.LarguraAtual;

                                        tempExt1 = MatrizdeDados[linhaMatriz, 21] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 21] = tempExt1;
                                        tempDeltaH2 = MatrizdeDados[linhaMatriz, 29] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 29] = tempDeltaH2;
                                        if (tempExt1 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 1 is located again on the next pass.
                                                perna = 0;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt2 = MatrizdeDados[linhaMatriz, 22] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 22] = tempExt2;
                                        tempDeltaH3 = MatrizdeDados[linhaMatriz, 30] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 30] = tempDeltaH3;
                                        if (tempExt2 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 2 is located again on the next pass.
                                                perna = 1;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        tempExt3 = MatrizdeDados[linhaMatriz, 23] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 23] = tempExt3;
                                        tempDeltaH4 = MatrizdeDados[linhaMatriz, 31] + acrescimoCota;
                                        MatrizdeDados[linhaMatriz, 31] = tempDeltaH4;
                                        if (tempExt3 > AFMaxcalculado)
                                        {
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // Leg 3 is located again on the next pass.
                                                perna = 2;
                                                acrescimoCota = 0.0;
                                                break; // Break switch
                                            }
                                            // This overflow path is the only one that shows a
                                            // message before clearing the row.
                                            MessageBox.Show($"Locação abortada: afloramento acima do máximo Linha {linhaMatriz}");
                                            LimparDadosLocacao(linhaMatriz);
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();
                                            return;
                                        }

                                        // The row is pushed to the grid only after leg 4; earlier
                                        // legs' values show up here or through a clearing path.
                                        AtualizarLinhaNoGrid(linhaMatriz);
                                        GridEstruturas.Items.Refresh();

                                        break;
                                }
                                // Also set on the re-queue paths, so the foreach ends and the for
                                // loop continues from the reset perna.
                                estaiPerna = true;
                                break; // Break while
                            }
                        } // fim do while
                        if (estaiPerna == true)
                        {
                            // Clears the raise so the next leg's propagation starts from zero.
                            acrescimoCota = 0.0;
                            break; // Break foreach
                        }
                        // The limit for this entry was reached; the warning is shown and the next
                        // entry is tried with the raise kept.
                        if (Iter >= Lim_iter_Menor_AFL)
                            MessageBox.Show($"ATENÇÃO: Limite de tentativas atingido ({Lim_iter_Menor_AFL}) Linha {linhaMatriz}.");
                    } // Fim do foreach de gabaritos

                    // No entry fitted this leg. Columns already written for earlier legs stay in
                    // the row, and the grid is not refreshed here.
                    if (estaiPerna == false)
                    {
                        string Torre_Tentada = MatrizTextos[linhaMatriz, 03];
                        MessageBox.Show($"Não foi possível resolver Torre " + Torre_Tentada + ".");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad row index into the matrices, ends up here with
                // its full text.
                MessageBox.Show($"Erro em LocaEstruturaSC Linha {linhaMatriz}\n\n{ex}");
            }
        }

        /// <summary>
        /// Returns terrain heights at the four leg points around the row's base. It reads the
        /// global width, so callers set GlobaisSecoes.LarguraAtual first; column 8 is read but not
        /// used in the result.
        /// </summary>
        private (double p1, double p2, double p3, double p4)
    CalcularCotasPontos(int linhaMatriz)
        {
            double pos_X_Est1 = MatrizdeDados[linhaMatriz, 06];
            double pos_Y_Est1 = MatrizdeDados[linhaMatriz, 07];
            double PE_Est1_2 = MatrizdeDados[linhaMatriz, 08];
            double pos_X_Est2 = MatrizdeDados[linhaMatriz, 09];
            double pos_Y_Est2 = MatrizdeDados[linhaMatriz, 10];

            // Each leg point lies half the entry's width from the base; a width of 10 puts the
            // points 5 units away.
            double distAB = GlobaisSecoes.LarguraAtual / 2;
            // The leg angle is measured on both sides of the base-to-next direction and of its
            // reverse.
            double angAB = GlobaisSecoes.AngPernaSC;

            // The helper's outputs named p3 to p6 arrive here as P1t to P4t, and callers see them
            // as p1 to p4.
            CalcularTodosPontos(pos_X_Est1, pos_Y_Est1, pos_X_Est2, pos_Y_Est2,
                 distAB, angAB,
                out var P1t, out var P2t, out var P3t, out var P4t);

            // Heights come from the TIN in `triangulos`; whatever InterpolarZ returns outside the
            // surface flows unchanged into the clearance test.
            double c1 = InterpoladorTIN.InterpolarZ(P1t.x, P1t.y, triangulos);
            double c2 = InterpoladorTIN.InterpolarZ(P2t.x, P2t.y, triangulos);
            double c3 = InterpoladorTIN.InterpolarZ(P3t.x, P3t.y, triangulos);
            double c4 = InterpoladorTIN.InterpolarZ(P4t.x, P4t.y, triangulos);

            return (c1, c2, c3, c4);
        }

        /// <summary>
        /// Recebe ponto A e ponto B, calcula os 4 pontos em torno de A, à distância dist:
        /// P3 e P4 nas direções azimute AB ± ang
        /// P5 e P6 nas direções opostas (± ang + 180°)
        /// </summary>
        public static void CalcularTodosPontos(
      double x1, double y1, double x2, double y2,
      double dist, double ang,
      out (double x, double y) p3,
      out (double x, double y) p4,
      out (double x, double y) p5,
      out (double x, double y) p6)
        {
            // Vetor da base AB
            double dx = x2 - x1;
            // The angle comes from Atan2 on dy and dx, so it is counterclockwise from the +X axis
            // rather than a north-based bearing. When both points coincide, Atan2(0, 0) gives 0
            // and the points are laid out around the +X axis.
            double dy = y2 - y1;
            double azimute = Math.Atan2(dy, dx);

            // The caller passes degrees; Math.Cos and Math.Sin need radians.
            double angleRad = ang * Math.PI / 180.0;
            // P3: azimute + ang
            double a1 = azimute + angleRad;
            // Example: A = (0, 0), B = (10, 0), dist = 5, ang = 45 gives p3 = (3.54, 3.54) and p4
            // = (3.54, -3.54).
            p3 = (x1 + dist * Math.Cos(a1),
                       y1 + dist * Math.Sin(a1));

            // P4: azimute - ang
            double a2 = azimute - angleRad;
            p4 = (x1 + dist * Math.Cos(a2),
                       y1 + dist * Math.Sin(a2));

            // P5: azimute + ang + 180°
            double a3 = azimute + angleRad + Math.PI;
            // With the same example, 225° gives p5 = (-3.54, -3.54) and 135° gives p6 = (-3.54,
            // 3.54), mirroring p3 and p4 through A.
            p5 = (x1 + dist * Math.Cos(a3),
                       y1 + dist * Math.Sin(a3));

            // P6: azimute - ang + 180°
            double a4 = azimute - angleRad + Math.PI;
            p6 = (x1 + dist * Math.Cos(a4),
                       y1 + dist * Math.Sin(a4));
        }

        /// <summary>
        /// Two-side version of the search using the CR clearance window. On top of that window, the
        /// raise accumulated over both sides must not exceed DH_Maximo, or the method stops with a
        /// message.
        /// </summary>
        private void LocaEstruturaCR(int linhaMatriz)
        {
            try
            {
                // Without entries there is nothing to try, so the row is left untouched.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show($"ListaExtensaoAtual vazia. Linha {linhaMatriz}.");
                    return;
                }

                double PE_Est1_2 = MatrizdeDados[linhaMatriz, 08];
                double PE_Est3_4 = MatrizdeDados[linhaMatriz, 08];
                double QuantAlturaCROSS = GlobaisSecoes.QuantAlturaCROSS;
                double DistMastros = GlobaisSecoes.DistMastros;
                // Upper bound on the accumulated raise; for example QuantAlturaCROSS = 3 and
                // DistMastros = 2.5 allow 7.5.
                double DH_Maximo = QuantAlturaCROSS * DistMastros;
                double acrescimoCota = 0.0;
                double cota1 = 0.0;
                double cota2 = 0.0;
                double tempDeltaH2 = 0;
                // Accumulates the raises of both sides and is never reset inside the call; this
                // value is compared with DH_Maximo and stored in column 26.
                double tempExt = 0;
                double tempExt2 = 0;
                double DELTA_H = 0.0;
                double DeltaH_Rebaixamento = 0.0;

                // Limite de tentativas para Cota Menor que AFL (para evitar loop infinito)
                int Lim_iter_Menor_AFL = 500;

                double AFMincalculado = GlobaisSecoes.AFLMinimoCR;
                double AFMaxcalculado = GlobaisSecoes.AFLMaximoCR;

                // Side 1 uses the left point and side 2 the right point returned by
                // CalcularCotasCR.
                for (int perna = 1; perna <= 2; perna++)
                {
                    bool estaiPerna = false;

                    // Loop de tentativas de PE (Gabaritos)
                    foreach (DadosGabarito Gaba_Selec in GlobaisSecoes.ListaExtensaoAtual)
                    {
                        // Se passou pelo filtro, é uma estrutura válida com altura maior que o PEReal
                        double aux_altura = Gaba_Selec.Altura;
                        // Must precede CalcularCotasCR, which halves this global to place the side
                        // points.
                        GlobaisSecoes.LarguraAtual = Gaba_Selec.Largura;
                        double aux_PE = Gaba_Selec.PE;

                        var (LadoEsquerdo, LadoDireito) = CalcularCotasCR(linhaMatriz);
                        // Same level formula as the SC search: base column 8, plus the raise so
                        // far, plus PeTorre minus the entry's PE.
                        DELTA_H = PE_Est1_2 + DeltaH_Rebaixamento + (GlobaisSecoes.PeTorre - Gaba_Selec.PE);

                        double cotaTest = LadoEsquerdo;
                        if (perna == 1) cotaTest = LadoEsquerdo;
                        if (perna == 2) cotaTest = LadoDireito;

                        int Iter = 0;
                        // Same bound as in the SC search: about 10.0 of raise per entry at 0.02
                        // per step.
                        while (Iter < Lim_iter_Menor_AFL)
                        {
                            double cota_sem_torre = DELTA_H - cotaTest;

                            // A clearance above the maximum cannot be lowered by raising, so the
                            // next entry is tried.
                            if (cota_sem_torre > AFMaxcalculado) break;

                            // Too low: raise by one 0.02 step and test again.
                            if (cota_sem_torre < AFMincalculado)
                            {
                                acrescimoCota += 0.02;
                                DELTA_H += 0.02;
                                DeltaH_Rebaixamento += 0.02;
                                Iter++;
                            }
                            else //Acertou o centro
                            {
                                // Each side stores its height, PE, clearance and width. It then
                                // adds the raise to the other side's clearance and level and
                                // re-checks that clearance against the maximum.
                                switch (perna)
                                {
                                    case 1:
                                        // Side 1 uses column 13 for height, 17 for PE, 12 for
                                        // clearance, 11 for level and 35 for width.
                                        MatrizdeDados[linhaMatriz, 13] = aux_altura;
                                        MatrizdeDados[linhaMatriz, 17] = aux_PE;
                                        cota1 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 12] = cota1;
                                        MatrizdeDados[linhaMatriz, 35] = GlobaisSecoes.LarguraAtual;
                                        tempExt += acrescimoCota;

                                        // The check runs before anything else is stored for this
                                        // side, but the height, PE, clearance and width above are
                                        // already written when it fails.
                                        if (tempExt > DH_Maximo)
                                        {
                                            System.Windows.MessageBox.Show($"Não Resolvido DeltaH muito elevado {tempExt} Linha {linhaMatriz} ");
                                            return;
                                        }
                                        else
                                        {
                                            MatrizdeDados[linhaMatriz, 26] = tempExt;
                                            MatrizdeDados[linhaMatriz, 11] = DELTA_H;

                                            // Side 2's clearance (column 15) and level (column 14)
                                            // rise with the shared level.
                                            tempDeltaH2 = MatrizdeDados[linhaMatriz, 15] + acrescimoCota;
                                            MatrizdeDados[linhaMatriz, 15] = tempDeltaH2;
                                            tempExt2 = MatrizdeDados[linhaMatriz, 14] + acrescimoCota;
                                            MatrizdeDados[linhaMatriz, 14] = tempExt2;
                                            if (tempDeltaH2 > AFMaxcalculado)
                                            {
                                                // Column 18 is compared with DH_Maximo here. Setting
                                                // perna to 1 makes side 2 the next pass, which is
                                                // the normal order anyway.
                                                if (MatrizdeDados[linhaMatriz, 18] <= DH_Maximo)
                                                {
                                                    perna = 1;
                                                    acrescimoCota = 0.0;
                                                }
                                                else
                                                {
                                                    // Clears the PE and clearance columns of both sides
                                                    // and refreshes the grid; other columns written in
                                                    // this call keep their values.
                                                    MatrizdeDados[linhaMatriz, 17] = 0;
                                                    MatrizdeDados[linhaMatriz, 18] = 0;
                                                    MatrizdeDados[linhaMatriz, 12] = 0;
                                                    MatrizdeDados[linhaMatriz, 15] = 0;
                                                    AtualizarLinhaNoGrid(linhaMatriz);
                                                    GridEstruturas.Items.Refresh();
                                                    return;
                                                }
                                            }

                                        }
                                        break;

                                    case 2:
                                        // Side 2 uses column 16 for height, 19 for PE, 15 for
                                        // clearance, 14 for level and 37 for width, and stores the
                                        // entry's EXT in column 25.
                                        MatrizdeDados[linhaMatriz, 16] = aux_altura;
                                        MatrizdeDados[linhaMatriz, 19] = aux_PE;
                                        cota2 = cota_sem_torre;
                                        MatrizdeDados[linhaMatriz, 15] = cota2;
                                        MatrizdeDados[linhaMatriz, 37] = GlobaisSecoes.LarguraAtual;
                                        var estruturaAtual = Gaba_Selec;          //Grava EXT
                                        double tempExt1 = estruturaAtual.EXT;
                                        MatrizdeDados[linhaMatriz, 25] = tempExt1;
                                        tempExt += acrescimoCota;

                                        // The same cumulative limit applies, now including side
                                        // 1's raise.
                                        if (tempExt > DH_Maximo)
                                        {
                                            System.Windows.MessageBox.Show($"Não Resolvido DeltaH muito elevado {tempExt} Linha {linhaMatriz} ");
                                            return;
                                        }
                                        else
                                        {
                                            MatrizdeDados[linhaMatriz, 26] = tempExt;
                                            MatrizdeDados[linhaMatriz, 14] = DELTA_H;

                                            // Side 1's clearance (column 12) and level (column 11)
                                            // rise with the shared level.
                                            tempDeltaH2 = MatrizdeDados[linhaMatriz, 12] + acrescimoCota;
                                            MatrizdeDados[linhaMatriz, 12] = tempDeltaH2;
                                            tempExt2 = MatrizdeDados[linhaMatriz, 11] + acrescimoCota;
                                            MatrizdeDados[linhaMatriz, 11] = tempExt2;
                                            if (tempDeltaH2 > AFMaxcalculado)
                                            {
                                                // If column 17 is within DH_Maximo, zero makes the
                                                // loop increment to 1, so side 1 is located again;
                                                // otherwise both sides are cleared.
                                                if (MatrizdeDados[linhaMatriz, 17] <= DH_Maximo)
                                                {
                                                    perna = 0;
                                                    acrescimoCota = 0.0;
                                                    break; // Break switch
                                                }
                                                else
                                                {
                                                    MatrizdeDados[linhaMatriz, 17] = 0;
                                                    MatrizdeDados[linhaMatriz, 18] = 0;
                                                    MatrizdeDados[linhaMatriz, 12] = 0;
                                                    MatrizdeDados[linhaMatriz, 15] = 0;
                                                    AtualizarLinhaNoGrid(linhaMatriz);
                                                    GridEstruturas.Items.Refresh();
                                                    return;
                                                }
                                            }

                                            // The grid is refreshed once side 2 passes its checks.
                                            AtualizarLinhaNoGrid(linhaMatriz);
                                            GridEstruturas.Items.Refresh();

                                        }
                                        break;
                                }
                                // Also set on the re-queue path, so the foreach ends and the for
                                // loop continues from the reset perna.
                                estaiPerna = true;
                                break; // Break while
                            }
                        } // fim do while
                        if (estaiPerna == true)
                        {
                            // Clears the raise so the next side's propagation starts from zero.
                            acrescimoCota = 0.0;
                            break; // Break foreach
                        }
                        // The limit was hit for this entry; the warning is shown and the next
                        // entry is tried with the raise kept.
                        if (Iter >= Lim_iter_Menor_AFL)
                            MessageBox.Show($"ATENÇÃO: Limite de tentativas atingido ({Lim_iter_Menor_AFL}) Linha {linhaMatriz}.");
                    } // Fim do foreach de gabaritos

                    // No entry fitted this side; values stored for side 1 stay in the row.
                    if (estaiPerna == false)
                    {
                        string Torre_Tentada = MatrizTextos[linhaMatriz, 3];
                        System.Windows.MessageBox.Show($"Não foi possível resolver Torre " + Torre_Tentada + ".");
                        return;
                    }
                }
            }

            catch (Exception)
            {
                // The exception text is not shown, only the row index.
                System.Windows.MessageBox.Show($"Não foi possível resolver Erro  Linha {linhaMatriz}.");
            }
        }

        /// <summary>
        /// Returns terrain heights at the left and right points, each half the current global width
        /// from the base and perpendicular to the base-to-next direction; column 8 is read but not
        /// used here.
        /// </summary>
        private (double pt1, double pt2)
          CalcularCotasCR(int linhaMatriz)
        {
            double pos_X_Base = MatrizdeDados[linhaMatriz, 6];
            double pos_Y_Base = MatrizdeDados[linhaMatriz, 7];
            double SobreAltura = MatrizdeDados[linhaMatriz, 08];
            double pos_X_Vante = MatrizdeDados[linhaMatriz, 9];
            double pos_Y_Vante = MatrizdeDados[linhaMatriz, 10];

            // Example: a width of 8 places each side point 4 units from the base.
            double dist = GlobaisSecoes.LarguraAtual / 2;
            // 90 degrees puts both points on the line perpendicular to the base-to-next direction.
            double azimute = (90);

            CalcularDoisPontosCR(pos_X_Base, pos_Y_Base, pos_X_Vante, pos_Y_Vante,
                                   dist, azimute,
                                   out var P1, out var P2);

            // Left height first, right height second; LocaEstruturaCR relies on that order for
            // sides 1 and 2.
            double c1 = InterpoladorTIN.InterpolarZ(P1.x, P1.y, triangulos);
            double c2 = InterpoladorTIN.InterpolarZ(P2.x, P2.y, triangulos);

            return (c1, c2);
        }

        /// <summary>
        /// Example: base (0, 0), next (0, 10), dist 4, ang 90. The base direction is 90°, so the
        /// left point is at 180°, giving (-4, 0), and the right point is at 0°, giving (4, 0).
        /// </summary>
        public static void CalcularDoisPontosCR(double x1, double y1, double x2, double y2, // Sem PE, apenas geometria
                                                      double dist, double ang,       // ang = 90
                                                      out (double x, double y) pEsquerda,
                                                      out (double x, double y) pDireita)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            // Atan2 measures counterclockwise from +X, so adding the angle turns to the left of
            // the direction of travel in a frame where Y points up.
            double angBase = Math.Atan2(dy, dx);        // Azimute da Base
            double angRad = ang * Math.PI / 180.0;      // 90 graus p/ lados

            // P1 (Esquerda): 90 graus positivo
            double azimuteP1 = angBase + angRad;
            // Left point: base direction plus the angle.
            pEsquerda = (x1 + dist * Math.Cos(azimuteP1),
                              y1 + dist * Math.Sin(azimuteP1));
            // P2 (Direita): 90 graus oposto
            double anguloP2 = angBase - angRad;
            // Right point: base direction minus the angle, the mirror of the left point across the
            // base line.
            pDireita = (x1 + dist * Math.Cos(anguloP2),
                              y1 + dist * Math.Sin(anguloP2));
        }

        /// <summary>
        /// Builds the left and right terrain profiles of a row as heights relative to column 8,
        /// sampled at whole-unit steps from LarguraInicialDXF up to MaiorLarguraCR, and passes both
        /// lists to GerarDXFPerfilEstruturaCROSSROPE.
        /// </summary>
        private void DesenhoDXFestruturaCR(int linhaMatriz)
        {
            try
            {
                #region Validação de Segurança

                // The profile itself does not use the entries, but the method stops early when the
                // list is empty.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show("ListaExtensaoAtual vazia. Verifique a filtragem na função DesenhoDXFestruturaCR.");
                    return;
                }

                #endregion Validação de Segurança

                #region Variáveis Iniciais

                // Column 8 is the reference height; every sampled value is stored as the terrain
                // height minus this value.
                double posBaseMastro = MatrizdeDados[linhaMatriz, 08];
                double DeltaCota_L = 0;
                double DeltaCota_R = 0;

                // Zero settings are replaced by 20 and 1 in the globals themselves, so later calls
                // also see the replaced values.
                if (GlobaisSecoes.MaiorLarguraCR == 0) GlobaisSecoes.MaiorLarguraCR = 20;
                if (GlobaisSecoes.LarguraInicialDXF == 0) GlobaisSecoes.LarguraInicialDXF = 1;
                // Inicializa listas SEMPRE com 0 na primeira posição 
                List<double> ListaDeltaTerr_L = new List<double>() { 0 };
                // Both lists start with one 0 entry ahead of the samples, so with a start of 1 and
                // steps of 1, index i holds the sample at distance i.
                List<double> ListaDeltaTerr_R = new List<double>() { 0 };
                // With the defaults, distances 1 to 20 are sampled, so each list ends with 21
                // entries. If the start is above the maximum, no sample is taken and each list
                // holds only the leading 0.
                for (double GradeLarg = GlobaisSecoes.LarguraInicialDXF; GradeLarg <= GlobaisSecoes.MaiorLarguraCR; GradeLarg++)
                {
                    // The sample distance is passed directly, not halved and not taken from
                    // GlobaisSecoes.LarguraAtual.
                    var (cota_dxf_L, cota_dxf_R) = CalcularCotasCRDXF(linhaMatriz, GradeLarg);
                    // Example: terrain at 102.3 with column 8 at 100.0 gives 2.3; a negative value
                    // means the ground lies below the reference.
                    DeltaCota_L = cota_dxf_L - posBaseMastro;
                    DeltaCota_R = cota_dxf_R - posBaseMastro;
                    ListaDeltaTerr_L.Add(DeltaCota_L);
                    ListaDeltaTerr_R.Add(DeltaCota_R);
                }
                // Runs only after both lists are complete; an exception in any sample skips the
                // drawing and shows only the message.
                GerarDXFPerfilEstruturaCROSSROPE(linhaMatriz, ListaDeltaTerr_L, ListaDeltaTerr_R);
                #endregion Variáveis Iniciais
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro em DesenhoDXFestruturaSC Linha {linhaMatriz}: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns terrain heights at the full given distance to the left and right of the base,
        /// perpendicular to the base-to-next direction; column 8 is read but not used.
        /// </summary>
        private (double pt1, double pt2)
          CalcularCotasCRDXF(int linhaMatriz, double larguraAtual)
        {
            double pos_X_Base = MatrizdeDados[linhaMatriz, 06];
            double pos_Y_Base = MatrizdeDados[linhaMatriz, 7];
            double SobreAltura = MatrizdeDados[linhaMatriz, 08];
            double pos_X_Vante = MatrizdeDados[linhaMatriz, 09];
            double pos_Y_Vante = MatrizdeDados[linhaMatriz, 10];

            // Unlike CalcularCotasCR, the distance is not halved, so a value of 5 samples 5 units
            // from the base on each side.
            double dist = larguraAtual;
            double azimute = (90);

            // Left height first, right height second, matching the left and right lists in
            // DesenhoDXFestruturaCR.
            CalcularTodosPontosDXFCR(pos_X_Base, pos_Y_Base, pos_X_Vante, pos_Y_Vante,
                                                 dist, azimute,
                                                out var P1, out var P2);

            double c1 = InterpoladorTIN.InterpolarZ(P1.x, P1.y, triangulos);
            double c2 = InterpoladorTIN.InterpolarZ(P2.x, P2.y, triangulos);

            return (c1, c2);
        }

        /// <summary>
        /// Same geometry as CalcularDoisPontosCR. Example: base (0, 0), next (10, 0), dist 3, ang
        /// 90 gives left (0, 3) and right (0, -3).
        /// </summary>
        public static void CalcularTodosPontosDXFCR(double x1, double y1, double x2, double y2,
                                                            double dist, double ang,
                                                            out (double x, double y) pEsquerda,
                                                            out (double x, double y) pDireita)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            // When base and next coincide, Atan2(0, 0) returns 0, so the side points fall on the Y
            // axis through the base.
            double angBase = Math.Atan2(dy, dx);      // Azimute da Base
            double angRad = ang * Math.PI / 180.0;    // ang passado em graus

            // P1 (Esquerda): Azimute base + 90 graus
            double azimuteP1 = angBase + angRad;
            // Left point: the base direction rotated counterclockwise by the angle.
            pEsquerda = (x1 + dist * Math.Cos(azimuteP1),
                         y1 + dist * Math.Sin(azimuteP1));

            // P2 (Direita): Azimute base - 90 graus
            double azimuteP2 = angBase - angRad;
            // Right point: the base direction rotated clockwise by the angle.
            pDireita = (x1 + dist * Math.Cos(azimuteP2),
                        y1 + dist * Math.Sin(azimuteP2));
        }

        #endregion TOquePincipal
    }
}
