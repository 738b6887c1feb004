/*
 * Computes tower elevations and runs the "Etapa 02" placement pass over the shared MatrizdeDados
 * and MatrizTextos arrays, and reads the configuration files the screen starts with. The pass
 * takes each filled row in turn and builds two vectors from the back-sight point (columns 1–2)
 * through the tower (6–7) to the forward point (9–10). It classifies the turn at the tower as
 * aligned, right or left, then loads the template text file named after the row's tower type. That
 * load sets GlobaisSecoes.TipoLocacao and ListagemGabarito, which are read right afterwards to
 * find the row's height and copy its dimensions into globals. It then dispatches on VarPOSI to the
 * placement, DXF or 3D routine for that side. The configuration half keeps a small text file
 * holding the path of the last section configuration, so the next start can load that file again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static JalsaFen.GlobaisSecoes;
using System.Globalization;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Interpolates a ground elevation for each tower point (columns 6 and 7) from the TIN in
        /// triangulos. It writes the result to column 8 and to the matching ListaEstruturas item,
        /// then refreshes the grid once after the loop.
        /// </summary>
        private void CotasMatriz()
        {
            try
            {
                for (int i = 1; i <= LinhaMatrizMax; i++)
                {
                    double est = MatrizdeDados[i, 3];
                    double px = MatrizdeDados[i, 6];
                    double py = MatrizdeDados[i, 7];

                    // A row with X and Y both zero marks the end of the data, so the loop stops
                    // there; a real point at exactly (0,0) would also end the pass.
                    if (px == 0 && py == 0) break;

                    double z = InterpoladorTIN.InterpolarZ(px, py, triangulos);
                    // NaN is how the interpolator reports a point outside every triangle; that row
                    // keeps its old column 8 value, a message is shown, and the loop carries on
                    // with the next row.
                    if (!double.IsNaN(z))
                    {
                        MatrizdeDados[i, 8] = z;

                        // Matrix rows start at 1 and the list starts at 0, so row i maps to index
                        // i-1; the guard skips the list update when the list has fewer items than
                        // filled rows, instead of throwing.
                        if (i - 1 < ListaEstruturas.Count)
                        {
                            ListaEstruturas[i - 1].CotaZ = z;
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Ponto fora da malha TIN na linha {i}");
                    }
                }

                // Needed because the CotaZ changes are made directly on the items, and the grid
                // does not redraw them on its own.
                GridEstruturas.Items.Refresh();
            }
            catch (Exception ex)
            {
                // Any exception ends the whole pass, but rows already written keep their new
                // elevations.
                MessageBox.Show("Erro ao calcular cotas: " + ex.Message);
            }
        }

        // NOVA SUB PRINCIPAL: Etapa002_Locacao - com ALINHAMENTO, GABARITO e progressbar
        private void Etapa002Locacao()
        {
            // Works in two passes. It first counts the contiguous filled rows, to get a total for
            // the percentage. It then calls ProcessarAlinhamentoLinha for each of those rows and
            // yields to the dispatcher between rows, so the bar and status text repaint.
            try
            {
                // Contar quantas linhas existem (entre 1 e LinhaMatrizMax, com RE preenchido)
                int countLinhas = 0;
                // The end of the data is taken from the back-sight columns 1 and 2 here, not from
                // the tower columns 6 and 7 that CotasMatriz uses.
                for (int i = 1; i <= LinhaMatrizMax; i++)
                {
                    if (MatrizdeDados[i, 1] == 0 && MatrizdeDados[i, 2] == 0)
                        break;
                    countLinhas++;
                }

                // With no rows the method resets the bar and returns from inside the try, so the
                // closing "Locação Finalizada" message is not shown either.
                if (countLinhas == 0)
                {
                    BarraEstatus.Text = "Não há linhas para processar na Etapa 02.";
                    ProgressBarLocacao.Minimum = 0;
                    ProgressBarLocacao.Maximum = 100;
                    ProgressBarLocacao.Value = 0;
                    return;
                }

                // Inicializa a progressbar (% = (i/total)*100)
                ProgressBarLocacao.Minimum = 0;
                ProgressBarLocacao.Maximum = 100;
                ProgressBarLocacao.Value = 0;
                BarraEstatus.Text = "Iniciando Etapa 02 de Locação..."; // Mensagem aqui

                // Processar linha a linha
                int i_atual = 1; // Começa na linha 1 (lembre que matriz começa em 1)
                // contador only limits the count; i_atual is the row actually processed, and both
                // advance by one each time, so they stay equal.
                for (int contador = 1; contador <= countLinhas; contador++)
                {
                    // Verifica se ainda há dados válidos na linha
                    if (MatrizdeDados[i_atual, 1] == 0 && MatrizdeDados[i_atual, 2] == 0)
                        break; // Linha vazia = para

                    // Chamar a função que processa o alinhamento
                    ProcessarAlinhamentoLinha(i_atual);

                    // Atualiza a progressbar e mensagem na statusbar
                    double progressPercent = ((double)i_atual / countLinhas) * 100;
                    // Example: with countLinhas = 4, rows 1 to 4 give 25, 50, 75 and 100; i_atual
                    // never exceeds countLinhas in this loop.
                    if (progressPercent > 100) progressPercent = 100; // Segurança extra
                    ProgressBarLocacao.Value = progressPercent;
                    BarraEstatus.Text = $"Processando Etapa 02: linha {i_atual} de {countLinhas}"; // Mensagem aqui
                    // The loop runs on the UI thread, so without this pump the bar and status text
                    // would only show their final values.
                    DoEvents();

                    // Advanced after the row is processed, so at the end it is one past the last
                    // row handled.
                    i_atual++;

                    // Segurança para não estourar o máximo de linhas
                    if (i_atual > LinhaMatrizMax)
                        break;
                }

                // Garante que a barra fique em 100% no final
                ProgressBarLocacao.Value = 100;
                // Example: four rows processed leave i_atual at 5, so the message shows 4.
                BarraEstatus.Text = $"Etapa 02 concluída! Linhas processadas: {i_atual - 1}"; // Mensagem aqui
            }
            catch (Exception ex)
            {
                // An exception in any row stops the remaining rows; the bar keeps whatever value
                // it had reached.
                BarraEstatus.Text = "Erro na Etapa 02.";
                MessageBox.Show("Erro na Etapa 02 de Locação: " + ex.Message);
            }

            
            // Runs after both a finished pass and a caught error; it does not run after the early
            // return for an empty matrix.
            if (GlobaisSecoes.DesenhoDXF == false) {MessageBox.Show("Locação Finalizada"); }
        }
        private void DoEvents()
        {
            // Invoke is synchronous, so queuing an empty delegate at Background priority waits
            // until the dispatcher has handled all pending work of higher priority, such as render
            // and input, and then returns.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
        /// <summary>
        /// Builds v1 from the back-sight point to the tower and v2 from the tower to the forward
        /// point, and measures the deflection between them (0° when straight on). Example: RE
        /// (0,0), tower (10,0), forward (20,10) give v1 = (10,0) and v2 = (10,10); the cross
        /// product is 100 &gt; 0 and the angle is acos(100 / (10 × 14.142)) = 45°, so the result is
        /// AnguloEsquerda with 45.
        /// </summary>
        public ResultadoAlinhamento VerificarAlinhamentoComDirecao(double VarCoordXRe, double VarCoordYRe,
                                                          double VarCoordTorreX, double VarCoordTorreY,
                                                          double VarCoordVanteX, double VarCoordVanteY,
                                                          double toleranciaAngulo = 1.0)
        {
            try
            {
                double vetor1X = VarCoordTorreX - VarCoordXRe;
                double vetor1Y = VarCoordTorreY - VarCoordYRe;

                double vetor2X = VarCoordVanteX - VarCoordTorreX;
                double vetor2Y = VarCoordVanteY - VarCoordTorreY;

                // A leg whose X and Y both differ by less than 0.001 has no usable direction, so
                // the row is treated as aligned instead of dividing by a near-zero length.
                if (Math.Abs(vetor1X) < 0.001 && Math.Abs(vetor1Y) < 0.001)
                    return new ResultadoAlinhamento(StatusAlinhamento.Alinhado, 0);

                if (Math.Abs(vetor2X) < 0.001 && Math.Abs(vetor2Y) < 0.001)
                    return new ResultadoAlinhamento(StatusAlinhamento.Alinhado, 0);

                // The sign of the z-component gives the turn direction: positive means
                // counterclockwise (to the left) in axes with X to the right and Y up, negative or
                // zero means to the right.
                double produtoVetorial = vetor1X * vetor2Y - vetor1Y * vetor2X;

                double anguloGraus = CalcularAnguloEntreVetores(vetor1X, vetor1Y, vetor2X, vetor2Y);

                // Deflections below the tolerance (1° by default) count as straight, and the angle
                // reported is 0, not the small measured value.
                if (anguloGraus < toleranciaAngulo)
                    return new ResultadoAlinhamento(StatusAlinhamento.Alinhado, 0);

                if (produtoVetorial > 0)
                    return new ResultadoAlinhamento(StatusAlinhamento.AnguloEsquerda, anguloGraus);
                else
                    return new ResultadoAlinhamento(StatusAlinhamento.AnguloDireita, anguloGraus);

            }
            catch (Exception)
            {
                // Any failure is reported as aligned with angle 0, so the caller takes the aligned
                // path instead of stopping.
                return new ResultadoAlinhamento(StatusAlinhamento.Alinhado, 0);
            }
        }

        /// <summary>
        /// Returns the unsigned angle between the two vectors, from 0 to 180 degrees, using
        /// acos(dot / (|v1|·|v2|)). Example: (1,0) and (0,1) have dot 0, so the result is 90.
        /// </summary>
        private double CalcularAnguloEntreVetores(double v1x, double v1y, double v2x, double v2y)
        {
            double dotProduct = v1x * v2x + v1y * v2y;
            double mag1 = Math.Sqrt(v1x * v1x + v1y * v1y);
            double mag2 = Math.Sqrt(v2x * v2x + v2y * v2y);

            if (mag1 == 0 || mag2 == 0)
                return 0;

            double cosAngle = dotProduct / (mag1 * mag2);

            // Rounding can push the ratio just past ±1 for parallel vectors, and Math.Acos returns
            // NaN outside [-1, 1], so the value is clamped first.
            cosAngle = Math.Max(-1, Math.Min(1, cosAngle));

            double angleRad = Math.Acos(cosAngle);
            return angleRad * 180.0 / Math.PI;
        }
        /// <summary>
        /// Reads the three points of one row, classifies the turn and hands the row to the matching
        /// section routine. The right and left routines also receive the deflection angle.
        /// </summary>
        public void ProcessarAlinhamentoLinha(int linhaMatriz)
        {
            double varCoordRE_X = MatrizdeDados[linhaMatriz, 1];
            double varCoordRE_Y = MatrizdeDados[linhaMatriz, 2];
            double varCoordTorre_X = MatrizdeDados[linhaMatriz, 6];
            double varCoordTorre_Y = MatrizdeDados[linhaMatriz, 7];
            double varCoordVante_X = MatrizdeDados[linhaMatriz, 9];
            double varCoordVante_Y = MatrizdeDados[linhaMatriz, 10];

            // Skips the row only when both the back-sight point and the tower are at the origin; a
            // zero forward point alone still goes through classification.
            if (varCoordRE_X == 0 && varCoordRE_Y == 0 &&
                varCoordTorre_X == 0 && varCoordTorre_Y == 0)
                return;

            var resultado = VerificarAlinhamentoComDirecao(
                  varCoordRE_X, varCoordRE_Y,
                varCoordTorre_X, varCoordTorre_Y,
                varCoordVante_X, varCoordVante_Y);

            // The three statuses are all handled; TipoLocacaoTorre is assigned only after the
            // section routine has returned.
            switch (resultado.Status)
            {
                case StatusAlinhamento.Alinhado:
                    SecaoAlinhada(linhaMatriz);
                    GlobaisSecoes.TipoLocacaoTorre = "ALINHADA";
                    break;

                case StatusAlinhamento.AnguloDireita:
                    LocacaoDireita(linhaMatriz,resultado.Angulo);
                    GlobaisSecoes.TipoLocacaoTorre = "ADIREITA";
                    break;

                case StatusAlinhamento.AnguloEsquerda:
                    LocacaoEsquerda(linhaMatriz, resultado.Angulo);
                    GlobaisSecoes.TipoLocacaoTorre = "AESQUERDA";
                    break;
            }
        }

        /// <summary>
        /// Handles a row whose line runs straight through the tower. It loads the template for the
        /// row's tower type, finds the template entry whose height equals column 5 and copies that
        /// entry into GlobaisSecoes. It then calls the SC or CR routine chosen by VarPOSI,
        /// according to the TipoLocacao that the template file set.
        /// </summary>
        private void SecaoAlinhada(int linhaMatriz)
        {
            try
            {
                string varNUMTORRE = MatrizTextos[linhaMatriz, 3]; // C
                string varTIPOSC = MatrizTextos[linhaMatriz, 4];   // D

                double varALT = MatrizdeDados[linhaMatriz, 5];     // E
                double varCoordPCX = MatrizdeDados[linhaMatriz, 6];
                double varCoordPCY = MatrizdeDados[linhaMatriz, 7];
                double varCSPT = MatrizdeDados[linhaMatriz, 8];    // I
                double varCoordVX = MatrizdeDados[linhaMatriz, 9];
                double varCoordVY = MatrizdeDados[linhaMatriz, 10];

                // ==========================================
                // 1. Configura caminho do gabarito
                // ==========================================
                string caminhoGabaritosProjeto = (Globais.CaminhoGabaritosProjeto);

                // These globals are set before the template is loaded, so they hold this row's
                // values even when loading fails and the method returns early.
                GlobaisSecoes.TIPOSC = varTIPOSC;
                GlobaisSecoes.CotaPCTorre = varCSPT;

                // An empty or blank project path falls back to a fixed folder, and a trailing
                // backslash is added so the folder string has one consistent form.
                if (string.IsNullOrWhiteSpace(caminhoGabaritosProjeto))
                {
                    caminhoGabaritosProjeto = "C:\\SecaoLOC\\Gabaritos";
                }
                if (!caminhoGabaritosProjeto.EndsWith("\\"))
                {
                    caminhoGabaritosProjeto += "\\";
                }

                // Loading replaces ListagemGabarito and TipoLocacao, so both must be read only
                // after this call.
                bool gabaritoCarregado = BuscarECarregarGabarito(caminhoGabaritosProjeto, varTIPOSC);

                if (!gabaritoCarregado)
                {
                    MessageBox.Show("Torre Tipo '" + varTIPOSC + "' não localizada");
                    return;
                }

                // ==========================================
                // 2. Lógica para AUTOPORTANTE ou CROSSROPE
                // ==========================================
                if (GlobaisSecoes.TipoLocacao == "AUTOPORTANTE")
                {
                    bool alturaEncontrada = false;

                    // Heights are compared with exact double equality, so the template must hold
                    // the same value as column 5 once parsed; for example 16.0 and 16 match, but
                    // 15.999 does not. Only the first match is used.
                    foreach (var dados in GlobaisSecoes.ListagemGabarito)
                    {
                        if (dados.Altura == varALT)
                        {
                            GlobaisSecoes.HTorre = dados.Altura;
                            GlobaisSecoes.LTorre = dados.Largura;
                            GlobaisSecoes.PeTorre = dados.PE;
                            GlobaisSecoes.ExTorre = dados.EXT;
                            alturaEncontrada = true;

                            // Collects every template entry sharing the matched entry's EXT value;
                            // ToList evaluates it at once, while ExTorre holds this row's value.
                            GlobaisSecoes.ListaExtensaoAtual =
                            GlobaisSecoes.ListagemGabarito.Where(g => g.EXT == GlobaisSecoes.ExTorre).ToList();
                            // VarPOSI values other than 1, 2 and 3 do nothing, yet the height
                            // still counts as found.
                            switch (GlobaisSecoes.VarPOSI)
                            {
                                case 1:
                                    LocaEstruturaSC(linhaMatriz); // Chama a função LocaEstruturaSC com parâmetros diretos
                                    break;
                                case 2:
                                    DesenhoDXFestruturaSC(linhaMatriz); // Chama a função DesenhoDXFestruturaSC com parâmetros diretos
                                    break;
                                case 3:
                                    // In mode 3 only the clicked row is drawn, so a full pass
                                    // calls the 3D routine at most once.
                                    if (GlobaisSecoes.LinhaClicada == linhaMatriz)
                                    {                                      
                                        Desenho3DsecoesSC(linhaMatriz); // Chama a função Desenho3DsecoesSC
                                    }
                                    break;
                            }
                            break;
                        }
                    }

                    if (!alturaEncontrada)
                    {
                        MessageBox.Show($"ALTURA {varALT} NÃO ENCONTRADA no Gabarito! Verifique o arquivo de gabarito.");
                        // The early return leaves the globals set above as they are for whatever
                        // runs next.
                        return; // Sai da função para não tentar seção direita/esquerda
                    }
                }
                else if (GlobaisSecoes.TipoLocacao == "CROSSROPE")
                {
                    bool alturaEncontrada = false;

                    foreach (var dados in GlobaisSecoes.ListagemGabarito)
                    {
                        if (dados.Altura == varALT)
                        {
                            GlobaisSecoes.HTorre = dados.Altura;
                            GlobaisSecoes.LTorre = dados.Largura;
                            GlobaisSecoes.PeTorre = dados.PE;
                            GlobaisSecoes.ExTorre = dados.EXT;

                            alturaEncontrada = true;

                            GlobaisSecoes.ListaExtensaoAtual =
                            GlobaisSecoes.ListagemGabarito.Where(g => g.EXT == GlobaisSecoes.ExTorre).ToList();
                            // Same dispatch as the free-standing branch, but calls the CR
                            // routines.
                            switch (GlobaisSecoes.VarPOSI)
                            {
                                case 1:
                                    // DesenharGabarito is set to "SIM" before LocaEstruturaCR
                                    // runs; the other modes leave it as it is.
                                    GlobaisSecoes.DesenharGabarito = "SIM";
                                    LocaEstruturaCR(linhaMatriz); // Chama a função LocaEstruturaCR com parâmetros diretos
                                    break;
                                case 2:
                                    DesenhoDXFestruturaCR(linhaMatriz); // Chama a função DesenhoDXFestruturaCR com parâmetros diretos
                                    break;
                                case 3:
                                    if (GlobaisSecoes.LinhaClicada == linhaMatriz)
                                    {
                                        Desenho3DsecoesCR(linhaMatriz); // Chama a função Desenho3DsecoesCR
                                    }
                                    break;
                            }
                            break;
                        }
                    }

                    if (!alturaEncontrada)
                    {
                        MessageBox.Show($"ALTURA {varALT} NÃO ENCONTRADA no gabarito! Verifique o arquivo de gabarito.");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {              
                // The row number is reported but the exception text is not.
                MessageBox.Show($"Erro em SecaoAlinhada Linha: {linhaMatriz}");
            }
        }

        /// <summary>
        /// Same flow as SecaoAlinhada for a right-hand turn. It first stores the deflection angle
        /// in AngDIReita and in column 34 of the row. Only free-standing templates are handled; a
        /// template of another type results in no placement and no message.
        /// </summary>
        private void LocacaoDireita(int linhaMatriz, double angulo)
        {
            try
            {
                string varNUMTORRE = MatrizTextos[linhaMatriz, 3]; // C
                string varTIPOSC = MatrizTextos[linhaMatriz, 4];   // D

                double varALT = MatrizdeDados[linhaMatriz, 5];     // E
                double varCoordPCX = MatrizdeDados[linhaMatriz, 6];
                double varCoordPCY = MatrizdeDados[linhaMatriz, 7];
                double varCSPT = MatrizdeDados[linhaMatriz, 8];    // I
                double varCoordVX = MatrizdeDados[linhaMatriz, 9];
                double varCoordVY = MatrizdeDados[linhaMatriz, 10];

                GlobaisSecoes.AngDIReita = angulo;
                // Written before the template is loaded, so column 34 holds the angle even if the
                // template or height lookup fails.
                MatrizdeDados[linhaMatriz, 34] = GlobaisSecoes.AngDIReita;
                double varCotaVante = MatrizdeDados[linhaMatriz, 11];
                double varCotaBasePC = MatrizdeDados[linhaMatriz, 17]; // Caso Base PC

                string caminhoGabaritosProjeto = (Globais.CaminhoGabaritosProjeto);

                GlobaisSecoes.TIPOSC = varTIPOSC;
                GlobaisSecoes.CotaPCTorre = varCSPT;

                if (string.IsNullOrWhiteSpace(caminhoGabaritosProjeto))
                {
                    caminhoGabaritosProjeto = "C:\\SecaoLOC\\Gabaritos";
                }
                if (!caminhoGabaritosProjeto.EndsWith("\\"))
                {
                    caminhoGabaritosProjeto += "\\";
                }

                // Same lookup and normalised folder as the aligned case; the failure message ends
                // in "DIR" so it can be told apart.
                bool gabaritoCarregado = BuscarECarregarGabarito(caminhoGabaritosProjeto, varTIPOSC);

                if (!gabaritoCarregado)
                {
                    MessageBox.Show("Torre Tipo '" + varTIPOSC + "' não localizada DIR");
                    return;
                }

                if (GlobaisSecoes.TipoLocacao == "AUTOPORTANTE")
                {
                    bool alturaEncontrada = false;

                    foreach (var dados in GlobaisSecoes.ListagemGabarito)
                    {
                        // Exact height match, first entry only, as in the aligned case.
                        if (dados.Altura == varALT)
                        {
                            GlobaisSecoes.HTorre = dados.Altura;
                            GlobaisSecoes.LTorre = dados.Largura;
                            GlobaisSecoes.PeTorre = dados.PE;
                            GlobaisSecoes.ExTorre = dados.EXT;
                            alturaEncontrada = true;


                            // As in the aligned case, gathers all entries with the matched EXT
                            // value.
                            GlobaisSecoes.ListaExtensaoAtual =
                            GlobaisSecoes.ListagemGabarito.Where(g => g.EXT == GlobaisSecoes.ExTorre).ToList();
                            switch (GlobaisSecoes.VarPOSI)
                            {
                                case 1:
                                    LocaEstruturaSCDIR01(linhaMatriz); // Chama a função LocaEstruturaSCDIR01 com parâmetros diretos
                                    break;
                                case 2:
                                    DesenhoDXFestruturaDIR(linhaMatriz); // Chama a função DesenhoDXFestruturaDIR com parâmetros diretos
                                    break;
                                case 3:
                                    // Mode 3 shows a notice and then draws only when this row is
                                    // the clicked one.
                                    if (GlobaisSecoes.LinhaClicada == linhaMatriz)
                                    {                                      
                                        MessageBox.Show("Locação Direita");
                                        Desenho3DsecoesSD(linhaMatriz); // Chama a função Desenho3DsecoesSD
                                    }
                                    break;
                            }
                            break;
                        }
                    }

                    if (!alturaEncontrada)
                    {
                        MessageBox.Show($"ALTURA {varALT} NÃO ENCONTRADA no Gabarito!");
                        return; // Sai da função para não tentar seção direita/esquerda
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches any error in this row; the pass carries on with the next row.
                MessageBox.Show("Erro em Secaoa a Direita: " + ex.Message);
            }


        }

        /// <summary>
        /// Mirror of LocacaoDireita for a left-hand turn: the angle goes to AngESQuerda, and the
        /// matching ESQ and SE routines are called.
        /// </summary>
        private void LocacaoEsquerda(int linhaMatriz, double angulo)
        {
            try
            {
                string varNUMTORRE = MatrizTextos[linhaMatriz, 3]; // C
                string varTIPOSC = MatrizTextos[linhaMatriz, 4];   // D
                double varALT = MatrizdeDados[linhaMatriz, 5];     // E
                double varCoordPCX = MatrizdeDados[linhaMatriz, 6]; // G
                double varCoordPCY = MatrizdeDados[linhaMatriz, 7]; // H
                double varCSPT = MatrizdeDados[linhaMatriz, 8];    // I
                double varCoordVX = MatrizdeDados[linhaMatriz, 9];  // J
                double varCoordVY = MatrizdeDados[linhaMatriz, 10]; // K

                GlobaisSecoes.AngESQuerda = angulo;
                // Column 34 is the same slot the right-hand case writes, so it holds the
                // deflection for either side, and the turn's direction is not recorded in it.
                MatrizdeDados[linhaMatriz, 34] = GlobaisSecoes.AngESQuerda;

                double varCotaVante = MatrizdeDados[linhaMatriz, 11];
                double varCotaBasePC = MatrizdeDados[linhaMatriz, 17]; // Caso Base PC

                string caminhoGabaritosProjeto = (Globais.CaminhoGabaritosProjeto);

                GlobaisSecoes.TIPOSC = varTIPOSC;
                GlobaisSecoes.CotaPCTorre = varCSPT;

                if (string.IsNullOrWhiteSpace(caminhoGabaritosProjeto))
                {
                    caminhoGabaritosProjeto = "C:\\SecaoLOC\\Gabaritos";
                }
                if (!caminhoGabaritosProjeto.EndsWith("\\"))
                {
                    caminhoGabaritosProjeto += "\\";
                }

                // Loads the template for this tower type, as in the other two cases.
                bool gabaritoCarregado = BuscarECarregarGabarito(caminhoGabaritosProjeto, varTIPOSC);

                if (!gabaritoCarregado)
                {
                    MessageBox.Show("Torre Tipo '" + varTIPOSC + "' não localizada ESQ");
                    return;
                }

                if (GlobaisSecoes.TipoLocacao == "AUTOPORTANTE")
                {
                    bool alturaEncontrada = false;

                    foreach (var dados in GlobaisSecoes.ListagemGabarito)
                    {
                        // Exact height match, first entry only.
                        if (dados.Altura == varALT)
                        {
                            GlobaisSecoes.HTorre = dados.Altura;
                            GlobaisSecoes.LTorre = dados.Largura;
                            GlobaisSecoes.PeTorre = dados.PE;
                            GlobaisSecoes.ExTorre = dados.EXT;
                            alturaEncontrada = true;

                            GlobaisSecoes.ListaExtensaoAtual =
                            GlobaisSecoes.ListagemGabarito.Where(g => g.EXT == GlobaisSecoes.ExTorre).ToList();
                            switch (GlobaisSecoes.VarPOSI)
                            {
                                case 1:
                                    LocaEstruturaSCESQ(linhaMatriz); // Chama a função LocaEstruturaSCESQ com parâmetros diretos
                                    break;
                                case 2:
                                    DesenhoDXFestruturaESQ(linhaMatriz); // Chama a função DesenhoDXFestruturaESQ com parâmetros diretos
                                    break;
                                case 3:
                                    // Mode 3 draws only the clicked row, after a notice.
                                    if (GlobaisSecoes.LinhaClicada == linhaMatriz)
                                    {                                        
                                        MessageBox.Show("Locação Esquerda");
                                        Desenho3DsecoesSE(linhaMatriz); // Chama a função Desenho3DsecoesSE
                                    }
                                    break;
                            }
                            break;
                        }
                    }

                    if (!alturaEncontrada)
                    {
                        MessageBox.Show($"ALTURA {varALT} NÃO ENCONTRADA no gabarito! Verifique o arquivo de gabarito.ESQ");
                        return; // Sai da função para não tentar seção direita/esquerda
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches any error in this row; the pass carries on with the next row.
                MessageBox.Show("Erro em Secaoa a Esquerda: " + ex.Message);
            }


        }
        /// <summary>
        /// Opens the free-standing template window without blocking this control, since Show
        /// returns at once.
        /// </summary>
        private void SecAutoport_Click(object sender, RoutedEventArgs e)
        {
            CriarGabarito formGabarito = new CriarGabarito();

            formGabarito.Show();
        }

        /// <summary>
        /// Opens the cross-rope window the same way, without blocking.
        /// </summary>
        private void SecCrossRope_Click(object sender, RoutedEventArgs e)
        {
            CriarCrossRope CriarCrossRopeForm = new CriarCrossRope();
            CriarCrossRopeForm.Show();
        }
        // Método auxiliar para carregar o gabarito automaticamente
        private bool BuscarECarregarGabarito(string pastaGabaritos, string tipoTorre)
        {
            // Looks only at top-level *.txt files in the folder and loads the first whose name
            // without extension equals the tower type, ignoring case; for example type "s1"
            // matches "S1.txt". A null or unmatched type returns false.
            try
            {
                if (!Directory.Exists(pastaGabaritos))
                {
                    MessageBox.Show("Pasta de gabaritos não encontrada: " + pastaGabaritos);
                    return false;
                }

                string[] arquivos = Directory.GetFiles(pastaGabaritos, "*.txt");

                foreach (string caminhoCompleto in arquivos)
                {
                    string nomeArquivo = Path.GetFileNameWithoutExtension(caminhoCompleto);

                    if (nomeArquivo.Equals(tipoTorre, StringComparison.OrdinalIgnoreCase))
                    {
                        CarregarDadosGabarito(caminhoCompleto);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao buscar gabarito: " + ex.Message);
                return false;
            }
        }

        // Método para carregar e processar os dados do gabarito
        private void CarregarDadosGabarito(string caminhoArquivo)
        {
            // The first line of the file is the location type. Lines beginning with known labels
            // set single global values, lines starting with "ALT " become entries, and all other
            // lines are ignored. The entry list and type are stored only at the end, so an
            // exception part-way keeps the previous list while some globals may already have
            // changed.
            try
            {
                List<DadosGabarito> dadosTemp = new List<DadosGabarito>();
                string tipoLocacao = string.Empty;
                bool primeiraLinha = true;

                foreach (string linha in File.ReadAllLines(caminhoArquivo))
                {
                    if (primeiraLinha)
                    {
                        // Stored locally and applied at the end, not assigned to the global here.
                        tipoLocacao = linha.Trim();

                        primeiraLinha = false;
                    }
                    else if (linha.Trim().StartsWith("Angulo Perna"))
                    {
                        // Processa a linha do ângulo da perna
                        string angleStr = linha.Trim().Replace("Angulo Perna", "").Trim();

                        // A comma is turned into a dot before parsing with the invariant culture,
                        // so "12,5" and "12.5" both give 12.5.
                        if (double.TryParse(angleStr.Replace(",", "."),
                                            System.Globalization.NumberStyles.Any,
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            out double angulo))
                        {
                            GlobaisSecoes.AngPernaSC = angulo;
                            // This assignment lasts only while the remaining lines are read,
                            // because the first-line type overwrites TipoLocacao after the loop.
                            GlobaisSecoes.TipoLocacao = "AUTOPORTANTE"; // Muda o tipo de locação para Autoportante
                        }
                        else
                        {
                            // On a parse failure the value is set to 0 and a message is shown; the
                            // rest of the file is still read.
                            GlobaisSecoes.AngPernaSC = 0; // Valor padrão se falhar
                            MessageBox.Show("Erro ao converter ângulo da perna: " + angleStr);
                        }
                        continue;
                    }
                    else if (linha.Trim().StartsWith("Menor Pê"))
                    {
                        string menorPeStr = linha.Trim().Replace("Menor Pê", "").Trim();
                        // Same comma-to-dot parsing; an invalid value becomes 0 and a message is
                        // shown.
                        if (double.TryParse(menorPeStr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double menorPe))
                        {
                            GlobaisSecoes.MenorPe = menorPe;
                        }
                        else
                        {
                            GlobaisSecoes.MenorPe = 0;
                            MessageBox.Show("Erro ao converter Menor Pê: " + menorPeStr);
                        }
                        continue;
                    }
                    else if (linha.Trim().StartsWith("DistMastros ="))
                    {
                        string distStr = linha.Trim().Replace("DistMastros =", "").Trim();
                        // Same parsing for the value after "DistMastros ="; an invalid value
                        // becomes 0.
                        if (double.TryParse(distStr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double distMastros))
                        {
                            GlobaisSecoes.DistMastros = distMastros;
                        }
                        else
                        {
                            GlobaisSecoes.DistMastros = 0;
                            MessageBox.Show("Erro ao converter DistMastros =: " + distStr);
                        }
                        continue;
                    }
                    else if (linha.Trim().StartsWith("QuantAlturas ="))
                    {
                        string quantStr = linha.Trim().Replace("QuantAlturas =", "").Trim();
                        // The count is kept as a double, like the other values.
                        if (double.TryParse(quantStr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double quant))
                        {
                            GlobaisSecoes.QuantAlturaCROSS = quant;
                        }
                        else
                        {
                            GlobaisSecoes.QuantAlturaCROSS = 0;
                            MessageBox.Show("Erro ao converter QuantAlturas =: " + quantStr);
                        }
                        continue;
                    }
                    else if (linha.Trim().StartsWith("Maior Pê"))
                    {
                        string maiorPeStr = linha.Trim().Replace("Maior Pê", "").Trim();

                        // Same parsing for "Maior Pê"; an invalid value becomes 0.
                        if (double.TryParse(maiorPeStr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double maiorPe))
                        {
                            GlobaisSecoes.MaiorPe = maiorPe;
                        }
                        else
                        {
                            GlobaisSecoes.MaiorPe = 0;
                            MessageBox.Show("Erro ao converter Maior Pê: " + maiorPeStr);
                        }
                        continue;
                    }

                    // Processa a linha do ângulo do mastro (Crossrope)
                    else if (linha.Trim().StartsWith("Angulo Mastro ="))
                    {
                        string anguloMastroStr = linha.Trim().Replace("Angulo Mastro =", "").Trim();

                        if (double.TryParse(anguloMastroStr.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double anguloMastro))
                        {
                            GlobaisSecoes.AnguloMastroCR = anguloMastro;
                            // Like the leg-angle label, this type only lasts until the first-line
                            // value overwrites TipoLocacao after the loop.
                            GlobaisSecoes.TipoLocacao = "CROSSROPE";
                        }
                        else
                        {
                            GlobaisSecoes.AnguloMastroCR = 0;
                            MessageBox.Show("Erro ao converter ângulo Mastro: " + anguloMastroStr);
                        }
                        continue;
                    }
                    // Processa as linhas de dados do gabarito

                    else if (linha.Trim().StartsWith("ALT "))
                    {
                        // Lines that fail to parse come back as null and are skipped, so the list
                        // holds only valid entries.
                        DadosGabarito dados = ProcessarLinhaGabarito(linha);
                        if (dados != null)
                        {
                            dadosTemp.Add(dados);
                        }
                    }
                }
                // Atualiza as variáveis globais da classe Secoes
                GlobaisSecoes.TipoLocacao = tipoLocacao;
                GlobaisSecoes.ListagemGabarito = dadosTemp;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao carregar gabarito: " + ex.Message);
            }
        }

        // Método auxiliar para processar uma linha do gabarito
        private DadosGabarito ProcessarLinhaGabarito(string linha)
        {
            // Splits on single spaces, dropping empty parts, and needs at least eight parts. It
            // reads the numbers at positions 1, 3, 5 and 7 as Altura, Largura, PE and EXT; the
            // labels at even positions are not checked. Example: "ALT 16.0 L 1,780 Pe 1.600 Ext
            // 16.0" gives 16, 1.78, 1.6 and 16.
            try
            {
                // Only the space character separates parts, so a line separated by tabs stays one
                // part and is rejected as too short.
                string[] partes = linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (debugMode)
                {
                    System.Windows.MessageBox.Show($"Linha: {linha}\nPartes: {partes.Length}",
                        "Debug", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Verifica o tipo de locação (baseado no tipoLocacao da classe)
                if (GlobaisSecoes.TipoLocacao == "CROSSROPE")
                {
                    // Para Cross Rope - 4 valores: Altura, Largura, PE, EXT
                    if (partes.Length >= 8)
                    {
                        DadosGabarito dados = new DadosGabarito
                        {
                            Altura = ConverterParaDouble(partes[1]),      // ALT 16.0
                            Largura = ConverterParaDouble(partes[3]),     // L 0.425
                            PE = ConverterParaDouble(partes[5]),          // Pe 1.600
                            EXT = ConverterParaDouble(partes[7])          // Ext 16.0
                        };

                        return dados;
                    }
                    else
                    {
                        if (debugMode)
                        {
                            System.Windows.MessageBox.Show("Formato inválido: " + linha, "Erro",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // A short line returns null and the caller leaves it out of the list.
                        return null;
                    }
                }
                else
                {
                    // Para Autoportante - Altura, Largura, PE, EXT
                    if (partes.Length >= 8)
                    {
                        DadosGabarito dados = new DadosGabarito
                        {
                            Altura = ConverterParaDouble(partes[1]),      // ALT 16.0

                            Largura = ConverterParaDouble(partes[3]),     // L 1.780

                            PE = ConverterParaDouble(partes[5]),          // Pe 1.600

                            EXT = ConverterParaDouble(partes[7])          // Ext 16.0
                        };

                        if (debugMode)
                        {
                            System.Windows.MessageBox.Show(
                                $"Dados criados:\n" +
                                $"Altura: {dados.Altura}\n" +
                                $"Largura: {dados.Largura}\n" +
                                $"PE: {dados.PE}","Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        return dados;
                    }
                    else
                    {
                        if (debugMode)
                        {
                            System.Windows.MessageBox.Show("Formato inválido: " + linha, "Erro",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // A number that will not parse makes ConverterParaDouble throw; the error is shown
                // and null is returned, so only that line is lost.
                System.Windows.MessageBox.Show("Erro: " + ex.Message, "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }
        // Método auxiliar para converter strings com vírgula para double
        private double ConverterParaDouble(string valor)
        {
            // Replaces commas with dots and parses with the invariant culture; it throws on null
            // or malformed text instead of returning a default.
            return double.Parse(valor.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates the four configured folders, including any missing parent folders, and does
        /// nothing for folders that already exist. It then shows the paths on screen. A null or
        /// empty path makes CreateDirectory throw, and nothing here catches it.
        /// </summary>
        private void CarregarCONFIG_CFG()
        {
            // 1. Garantir que os diretórios existam
            Directory.CreateDirectory(Globais.CaminhoConfigGlobal);
            Directory.CreateDirectory(Globais.CaminhoModelosGlobal);
            Directory.CreateDirectory(Globais.CaminhoGabaritosProjeto);
            Directory.CreateDirectory(Globais.CaminhoSecoesProjeto);

            // 2. Atribuir os valores aos campos de texto da tela
            PastaConfiguracoes.Text = Globais.CaminhoConfigGlobal;
            PastaGabaritos.Text = Globais.CaminhoGabaritosProjeto;
            PastaModelos.Text = Globais.CaminhoModelosGlobal;
            PastaSecoes.Text = Globais.CaminhoSecoesProjeto;

        }

        // ==========================================
        // ROTINA DE LEITURA DE CONFIGURAÇÕES
        // ==========================================

        private void LerConfiguracoes()
        {
            // Loading order: the shared free-standing and cross-rope settings first, then the
            // screen fields for them. Then one section configuration, tried in this order: the
            // path remembered in ConfigSECAO_atual.txt, then ConfigSECAO.sc, then ConfigSECAO.cfg.
            // CaminhoConfigSecaoAtual is only updated when one of these loads.
            try
            {
                string pastaConfig = ObterPastaConfig();

                // 1. Continua carregando SEMPRE as configurações fixas (compartilhadas)
                CarregarConfigAutop(pastaConfig);
                CarregarConfigCross(pastaConfig);

                // 2. Atualiza a tela com os dados recém-caregados do Autoportante e Cross
                AtualizarTelaAutopDeGlobais();
                AtualizarTelaCrossDeGlobais();

                // ========================================================
                // 3. LÓGICA ISOLADA DE STARTUP PARA AS CONFIGURAÇÕES DE SEÇÃO
                // ========================================================

                // Pegamos o caminho do arquivo que GRAVA a memória do TxtConfigSecaoAtual
                string caminhoParaCarregarNoStartup = ObterConfigSecaoParaCarregarNaInicializacao();

                // A missing remembered file and a missing default .sc file both land in the else
                // branch.
                if (File.Exists(caminhoParaCarregarNoStartup))
                {
                    // Carrega as configurações usando o caminho do arquivo salvo
                    CarregarConfigSecaoDeArquivo(caminhoParaCarregarNoStartup);

                    // Se achou o arquivo na Última Configuração, preenche os TextBox da aba Gabaritos
                    AtualizarTelaGabaritosDeGlobais();
                    GlobaisSecoes.CaminhoConfigSecaoAtual = caminhoParaCarregarNoStartup;
                }
                else
                {
                    // Fallback de segurança caso o arquivo de memória tenha sido apagado do disco
                    string caminhoConfigSecao = Path.Combine(pastaConfig, "ConfigSECAO.cfg");
                    if (File.Exists(caminhoConfigSecao))
                    {
                        CarregarConfigSecaoDeArquivo(caminhoConfigSecao);
                        AtualizarTelaGabaritosDeGlobais();
                        GlobaisSecoes.CaminhoConfigSecaoAtual = caminhoConfigSecao;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Nenhum arquivo de configuração de seção foi encontrado para carregar. Por favor, grave um novo.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // The label update below sits outside the try, so it runs even after an error
                // here.
                System.Windows.MessageBox.Show($"Erro ao ler configurações: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Atualiza o texto do label "Última gravação:" ao final do carregamento
            AtualizarTextoConfigSecaoAtualNaUI();
        }
        // ==========================================
        // MÉTODOS AUXILIARES DE APOIO PARA LEITURA
        // ==========================================
        private string ObterPastaConfig()
        {
            // Same fallback and trailing-backslash rule as the template folder; every
            // configuration path is built from this result.
            string cfgPath = Globais.CaminhoConfigGlobal;
            if (string.IsNullOrWhiteSpace(cfgPath))
            {
                cfgPath = "C:\\SecaoLOC\\Configuracoes";
            }
            if (!cfgPath.EndsWith("\\"))
            {
                cfgPath += "\\";
            }
            return cfgPath;
        }

        // Caminho do arquivo de registro da última configuração usada
        private string CaminhoArquivoRegistroSecaoAtual()
        {
            // The file holds one line of text, the full path of the last section configuration.
            string pasta = ObterPastaConfig();
            return Path.Combine(pasta, "ConfigSECAO_atual.txt");
        }

        // Salva o caminho da configuração atual no estado interno e grava em ConfigSECAO_atual.txt
        private void SalvarArquivoConfigSecaoAtual(string caminhoCfg)
        {
            try
            {
                // The global is set before writing, so if the write fails the session uses the new
                // path while the next start still reads the old one.
                GlobaisSecoes.CaminhoConfigSecaoAtual = caminhoCfg;
                File.WriteAllText(CaminhoArquivoRegistroSecaoAtual(), caminhoCfg);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Erro ao salvar arquivo atual de seção:\n{ex.Message}");
            }
        }

        // Decide qual arquivo deve ser carregado silenciosamente na inicialização do sistema
        private string ObterConfigSecaoParaCarregarNaInicializacao()
        {
            // Trim removes any line break around the saved path. An empty path, or one pointing to
            // a deleted file, falls through to the default name.
            string pasta = ObterPastaConfig();
            string registro = CaminhoArquivoRegistroSecaoAtual();

            // 1. Se existir o arquivo de memória
            if (File.Exists(registro))
            {
                string caminhoSalvo = File.ReadAllText(registro).Trim();
                if (!string.IsNullOrEmpty(caminhoSalvo) && File.Exists(caminhoSalvo))
                {
                    return caminhoSalvo;
                }
            }

            // 2. Se for a primeira vez rodando, usa o padrão ConfigSECAO.sc
            return Path.Combine(pasta, "ConfigSECAO.sc");
        }

        // Atualiza visualmente o nome do arquivo salvo na label "Última gravação:"
        private void AtualizarTextoConfigSecaoAtualNaUI()
        {
            // Shows only the file name of the current configuration, or clears the label when no
            // path is set.
            try
            {
                // The control can still be null if this runs before the visual tree is built.
                if (TxtConfigSecaoAtual == null) return;

                if (!string.IsNullOrWhiteSpace(GlobaisSecoes.CaminhoConfigSecaoAtual))
                {
                    TxtConfigSecaoAtual.Text = Path.GetFileName(GlobaisSecoes.CaminhoConfigSecaoAtual);
                }
                else
                {
                    TxtConfigSecaoAtual.Text = string.Empty;
                }
            }
            catch { }
        }
    }
}
