/*
 * Builds one row per structure listed in GridEstruturas, holding that structure's attributes along
 * with the coordinates of the grid entries just before and just after it. A three-slot sliding
 * window walks the grid: the first entry read gives the previous point, the second is copied into
 * the current row, and the third gives the next point. The index then steps back, so the middle
 * entry becomes the previous point of the next row. Numbers go to MatrizdeDados and
 * MatrizdeDadosDXF and text to MatrizTextos, all at row LinhasDados, starting from 1; CotasMatriz
 * is called when the walk ends.
 */
using ClosedXML.Excel;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen {
    /// <summary>
    /// Interaction logic for SecoesControl.xaml
    /// </summary>
    public partial class SecoesControl : System.Windows.Controls.UserControl {

        /// <summary>
        /// A zero in XAnteriorLoc or XAtualLoc marks that window slot as empty, so an entry whose X
        /// coordinate is exactly 0 reads as not yet filled. Example with entries A, B, C, D: A
        /// becomes the previous point and B fills row 1. C gives row 1 its next point, and j
        /// returns to B. B, C, D then fill row 2, and C, D fill row 3, whose next point stays zero
        /// because the grid ends. A gets no row of its own.
        /// </summary>
        private void Etapa001Locacao() {
            double XAnteriorLoc = 0;
            double YAnteriorLoc = 0;
            double XAtualLoc = 0;
            double YAtualLoc = 0;
            // j is the grid index actually read; it is separate from the loop counter i because
            // closing a row moves it backwards.
            int j = 0;
            // ContP counts portico entries met so far, and UltimoP holds the index last counted,
            // so the window coming back to that same index does not count it again.
            int LinhasDados = 1; int ContP = 0; int UltimoP = -1;
            // JanelaAux keeps the index of the entry copied into the current row; closing a row
            // sends j back to it.
            int JanelaAux = 0;
            // Only rows 0 to LinhaMatrizMax of MatrizdeDados and MatrizTextos are reset here;
            // these zeros are what leave columns 9 and 10 empty when the grid ends before a next
            // point is read.
            int numColunas = MatrizdeDados.GetLength(1);
            for (int i = 0; i <= LinhaMatrizMax; i++) {
                for (int o = 0; o < numColunas; o++) {
                    MatrizdeDados[i, o] = 0; MatrizTextos[i, o] = "";
                }
            }
            // The bound counts iterations, not entries: each row takes three reads, so at most 333
            // rows are closed before the loop stops.
            for (int i = 0; i < 1000; i++) {
                // Running past the last entry ends the walk, leaving any row in progress without a
                // next point.
                if (j >= (GridEstruturas.Items.Count)) {
                    break;
                }
                // Items are read through dynamic, so the property names below are resolved at run
                // time and a missing one throws.
                dynamic item = GridEstruturas.Items[j];
                string nomeP = item.TorreN?.ToString() ?? "";
                string tipoP = item.Tipo?.ToString() ?? "";
                double alturaP = Convert.ToDouble(item.Altura ?? "0");
                double coordPX = Convert.ToDouble(item.CoordenadaX ?? "0");
                double coordPY = Convert.ToDouble(item.CoordenadaY ?? "0");
                double cotaZP = Convert.ToDouble(item.CotaZ ?? "0");
                double progt = Convert.ToDouble(item.ProgT ?? "0");
                double angT = Convert.ToDouble(item.AngT ?? "0");
                double cotbme = Convert.ToDouble(item.CotaME ?? "0");
                double aflme = Convert.ToDouble(item.AFLME ?? "0");
                double HME = Convert.ToDouble(item.HME ?? "0");
                double cotbmd = Convert.ToDouble(item.CotaMD ?? "0");
                double aflmd = Convert.ToDouble(item.AFLMD ?? "0");
                double HMD = Convert.ToDouble(item.HMD ?? "0");
                double XPARA = Convert.ToDouble(item.PA ?? "0");
                double XPARB = Convert.ToDouble(item.PB ?? "0");
                double XPARC = Convert.ToDouble(item.PC ?? "0");
                double XPARD = Convert.ToDouble(item.PD ?? "0");
                double XAFA = Convert.ToDouble(item.AFA ?? "0");
                double XAFB = Convert.ToDouble(item.AFB ?? "0");
                double XAFC = Convert.ToDouble(item.AFC ?? "0");
                double XAFD = Convert.ToDouble(item.AFD ?? "0");
                double extensao = Convert.ToDouble(item.Extensao ?? "0");
                double dh = Convert.ToDouble(item.DH ?? "0");
                string textoPE = item.PeRef?.ToString() ?? "";
                double cotaPEREF = Convert.ToDouble(item.CotaPeRef ?? "0");
                double cta = Convert.ToDouble(item.CTA ?? "0");
                double ctb = Convert.ToDouble(item.CTB ?? "0");
                double ctc = Convert.ToDouble(item.CTC ?? "0");
                double ctd = Convert.ToDouble(item.CTD ?? "0");
                double xLargA = Convert.ToDouble(item.LargA ?? "0");
                double xLargB = Convert.ToDouble(item.LargB ?? "0");
                double xLargC = Convert.ToDouble(item.LargC ?? "0");
                double xLargD = Convert.ToDouble(item.LargD ?? "0");
               
 
                // An entry with an empty TorreN stops the walk just like the end of the grid.
                if (string.IsNullOrEmpty(nomeP)) {
                    break;
                }
                // Both spellings of the portico type are accepted; the first portico joins the
                // window like any other entry, while the second one ends the walk.
                if (tipoP == "Portico" || tipoP == "Pórtico") {
                    if (j != UltimoP) {
                        ContP += 1; UltimoP = j;
                    }
                    // For the first portico the three steps match the non-portico branches below:
                    // fill the previous slot, fill the current row, or close the row.
                    if (ContP == 1) {
                        if (XAnteriorLoc == 0) {
                            XAnteriorLoc = coordPX; YAnteriorLoc = coordPY;
                            MatrizdeDados[LinhasDados, 1] = XAnteriorLoc;
                            MatrizdeDados[LinhasDados, 2] = YAnteriorLoc;
                            j++;
                        } else if (XAtualLoc == 0) {
                            XAtualLoc = coordPX; YAtualLoc = coordPY;
                            MatrizTextos[LinhasDados, 3] = nomeP;
                            MatrizTextos[LinhasDados, 4] = tipoP;
                            MatrizdeDados[LinhasDados, 5] = alturaP;
                            MatrizdeDados[LinhasDados, 6] = coordPX;
                            MatrizdeDados[LinhasDados, 7] = coordPY;
                            MatrizdeDados[LinhasDados, 8] = cotaZP;
                            MatrizdeDados[LinhasDados, 33] = progt;
                            MatrizdeDados[LinhasDados, 34] = angT;

                            MatrizdeDadosDXF[LinhasDados, 11] = cotbme;
                            MatrizdeDadosDXF[LinhasDados, 12] = aflme;
                            MatrizdeDadosDXF[LinhasDados, 13] = HME;
                            MatrizdeDadosDXF[LinhasDados, 14] = cotbmd;
                            MatrizdeDadosDXF[LinhasDados, 15] = aflmd;
                            MatrizdeDadosDXF[LinhasDados, 16] = HMD;
                            MatrizdeDadosDXF[LinhasDados, 17] = XPARA;
                            MatrizdeDadosDXF[LinhasDados, 18] = XPARB;
                            MatrizdeDadosDXF[LinhasDados, 19] = XPARC;
                            MatrizdeDadosDXF[LinhasDados, 20] = XPARD;
                            MatrizdeDadosDXF[LinhasDados, 21] = XAFA;
                            MatrizdeDadosDXF[LinhasDados, 22] = XAFB;

                            MatrizdeDadosDXF[LinhasDados, 23] = XAFC;
                            MatrizdeDadosDXF[LinhasDados, 24] = XAFD;
                           
                            MatrizdeDadosDXF[LinhasDados, 25] = extensao;
                            MatrizdeDadosDXF[LinhasDados, 26] = dh;
                            MatrizTextos[LinhasDados, 27] = textoPE;
                            MatrizdeDadosDXF[LinhasDados, 28] = cotaPEREF;
                            MatrizdeDadosDXF[LinhasDados, 29] = cta;
                            MatrizdeDadosDXF[LinhasDados, 30] = ctb;
                            MatrizdeDadosDXF[LinhasDados, 31] = ctc;
                            MatrizdeDadosDXF[LinhasDados, 32] = ctd;

                            MatrizdeDadosDXF[LinhasDados, 35] = xLargA;
                            MatrizdeDadosDXF[LinhasDados, 36] = xLargB;
                            MatrizdeDadosDXF[LinhasDados, 37] = xLargC;
                            MatrizdeDadosDXF[LinhasDados, 38] = xLargD;

                            MatrizdeDadosDXF[LinhasDados, 33] = progt;
                            MatrizdeDadosDXF[LinhasDados, 34] = angT;
                            JanelaAux = j;
                            j++;

                        } else {

                            // Reaching this branch means both slots are already full, so this
                            // entry closes the row and j steps back to the middle entry.
                            if ((XAnteriorLoc != 0) && (XAtualLoc != 0)) {
                                XAtualLoc = coordPX; YAtualLoc = coordPY;
                                MatrizdeDados[LinhasDados, 9] = XAtualLoc;
                                MatrizdeDados[LinhasDados, 10] = YAtualLoc;
                                LinhasDados += 1;
                                XAnteriorLoc = 0; YAnteriorLoc = 0; XAtualLoc = 0; YAtualLoc = 0;
                                j = JanelaAux;
                            }
                        }

                    }
                    else if (ContP == 2) {
                        // The second portico becomes the next point of the row being filled and
                        // then ends the loop, so no later entry is read and this portico gets no
                        // row of its own.
                        XAtualLoc = coordPX; YAtualLoc = coordPY;
                        MatrizdeDados[LinhasDados, 9] = XAtualLoc;
                        MatrizdeDados[LinhasDados, 10] = YAtualLoc;
                        LinhasDados += 1;
                        break;
                    } else {
                        if ((XAnteriorLoc!= 0) && (XAtualLoc != 0)) {
                            MatrizdeDados[LinhasDados, 9] = XAtualLoc;
                            MatrizdeDados[LinhasDados, 10] = YAtualLoc;
                            LinhasDados += 1;
                            XAnteriorLoc = 0; YAnteriorLoc = 0; XAtualLoc = 0; YAtualLoc = 0;
                            j = JanelaAux;
                        }

                    }
                } else if (XAnteriorLoc == 0) {
                    // The first read of each window only records coordinates as the previous point
                    // of the row.
                    XAnteriorLoc = coordPX; YAnteriorLoc = coordPY;
                    MatrizdeDados[LinhasDados, 1] = XAnteriorLoc;
                    MatrizdeDados[LinhasDados, 2] = YAnteriorLoc;
                    j += 1;
                } else if (XAtualLoc == 0) {
                    // The second read copies the whole entry into row LinhasDados; progt and angT
                    // go to columns 33 and 34 of both MatrizdeDados and MatrizdeDadosDXF.
                    XAtualLoc = coordPX; YAtualLoc = coordPY;
                    MatrizTextos[LinhasDados, 3] = nomeP;
                    MatrizTextos[LinhasDados, 4] = tipoP;
                    MatrizdeDados[LinhasDados, 5] = alturaP;
                    MatrizdeDados[LinhasDados, 6] = coordPX;
                    MatrizdeDados[LinhasDados, 7] = coordPY;
                    MatrizdeDados[LinhasDados, 8] = cotaZP;
                    MatrizdeDados[LinhasDados, 33] = progt;
                    MatrizdeDados[LinhasDados, 34] = angT;

                    MatrizdeDadosDXF[LinhasDados, 11] = cotbme;
                    MatrizdeDadosDXF[LinhasDados, 12] = aflme;
                    MatrizdeDadosDXF[LinhasDados, 13] = HME;
                    MatrizdeDadosDXF[LinhasDados, 14] = cotbmd;
                    MatrizdeDadosDXF[LinhasDados, 15] = aflmd;
                    MatrizdeDadosDXF[LinhasDados, 16] = HMD;
                    MatrizdeDadosDXF[LinhasDados, 17] = XPARA;
                    MatrizdeDadosDXF[LinhasDados, 18] = XPARB;
                    MatrizdeDadosDXF[LinhasDados, 19] = XPARC;
                    MatrizdeDadosDXF[LinhasDados, 20] = XPARD;
                    MatrizdeDadosDXF[LinhasDados, 21] = XAFA;
                    MatrizdeDadosDXF[LinhasDados, 22] = XAFB;

                    MatrizdeDadosDXF[LinhasDados, 23] = XAFC;
                    MatrizdeDadosDXF[LinhasDados, 24] = XAFD;

                    MatrizdeDadosDXF[LinhasDados, 25] = extensao;
                    MatrizdeDadosDXF[LinhasDados, 26] = dh;
                    MatrizTextos[LinhasDados, 27] = textoPE;
                    MatrizdeDadosDXF[LinhasDados, 28] = cotaPEREF;
                    MatrizdeDadosDXF[LinhasDados, 29] = cta;
                    MatrizdeDadosDXF[LinhasDados, 30] = ctb;
                    MatrizdeDadosDXF[LinhasDados, 31] = ctc;
                    MatrizdeDadosDXF[LinhasDados, 32] = ctd;

                    MatrizdeDadosDXF[LinhasDados, 35] = xLargA;
                    MatrizdeDadosDXF[LinhasDados, 36] = xLargB;
                    MatrizdeDadosDXF[LinhasDados, 37] = xLargC;
                    MatrizdeDadosDXF[LinhasDados, 38] = xLargD;

                    MatrizdeDadosDXF[LinhasDados, 33] = progt;
                    MatrizdeDadosDXF[LinhasDados, 34] = angT;
                    // Saving j here lets the window restart from this entry, which becomes the
                    // previous point of the next row.
                    JanelaAux = j;
                    j++;

                } else {
                    // The third read closes the row: its coordinates become the next point, the
                    // row counter advances, both slots are emptied and j goes back to JanelaAux.
                    XAtualLoc = coordPX; YAtualLoc = coordPY;
                    MatrizdeDados[LinhasDados, 9] = XAtualLoc;
                    MatrizdeDados[LinhasDados, 10] = YAtualLoc;
                    LinhasDados += 1;
                    XAnteriorLoc = 0; YAnteriorLoc = 0; XAtualLoc = 0; YAtualLoc = 0;
                    j = JanelaAux;
                }
            }
            // CotasMatriz runs only after the loop, once every row for this pass has been written.
            CotasMatriz();
        }



    }
}
