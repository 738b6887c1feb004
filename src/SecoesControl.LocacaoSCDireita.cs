/*
 * Locates one structure row on the terrain on the right-hand side. For each of four legs in turn,
 * it tries the templates in GlobaisSecoes.ListaExtensaoAtual and raises PEFla in steps of 0.02
 * until that leg's afloramento (PEFla minus the terrain height at the leg) lies between the global
 * minimum and maximum. CalcularCotasPontosDIR01 gets the leg heights: it builds four points around
 * the station with CalcularTodosPontosDIR01, at half the current template width, and interpolates
 * their Z on the TIN. Results go into the shared MatrizdeDados row, and each later raise is also
 * added to the values already stored for the other legs. LimparDadosLocacao zeroes a row that
 * cannot be placed, and AtualizarLinhaNoGrid copies the row into ListaEstruturas and picks a
 * reference leg before the grid is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        #region "Locação"



        // L1 — Datum
        private void LocaEstruturaSCDIR01(int linhaMatriz)
        {
            // Any exception inside this block ends in the single catch below, which only shows a
            // message with the row number. Values already written to MatrizdeDados before the
            // exception are left as they are.
            try
            {
                // Without templates the four-leg search cannot run, so the method reports the row
                // and stops before reading or writing the matrix.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    MessageBox.Show($"ListaExtensaoAtual vazia. Linha {linhaMatriz} ");
                    return;
                }

                // --------------------------- --------------------------------------
                // Pr - Pré-processamento – vão anterior, PenetracaoReferencia (P00)
                // --------------------------- --------------------------------------
                double PontoEstacao = MatrizdeDados[linhaMatriz, 8];
                double xPontoEstacao = MatrizdeDados[linhaMatriz, 8];



                // --------------------------
                // (M0) — Entrada / Validação
                // --------------------------

                int MAX_TENTATIVAS = 500;
                // progressiva is the running sum of the raises accepted so far for this row. Each
                // accepted leg adds its totalIncremento, and the sum is written to column 26
                // (DR-DIST).
                double progressiva = 0;
                // dh is declared outside every loop, so raises made for one template or leg carry
                // over. The next PEFla then starts from the already raised level, not from the
                // station value.
                double dh = 0.0;
                // These locals hold the raised afloramento and PEFla values of the legs not being
                // placed. Each is written back to the matrix and then tested against AFLMAXIMO.
                double AFLDA = 0.0;
                double AFLDB = 0.0;
                double AFLDC = 0.0;
                double AFLDCG = 0.0;
                double AFLDAG = 0.0;
                double AFLDBG = 0.0;
                double PEFloraA, PEFloraB, PEFloraC;

                // The acceptance window for an afloramento is the closed range [AFLMINIMO,
                // AFLMAXIMO]. For example, with 0.10 and 0.50, a value of 0.50 is accepted and
                // 0.52 is rejected.
                double AFLMINIMO = GlobaisSecoes.AFLMinimoSC;
                double AFLMAXIMO = GlobaisSecoes.AFLMaximoSC;

                // Variáveis para controle de incremento de profundidade
                const double IncMinimo = 0.02;
                // totalIncremento counts how much PEFla has risen since the last accepted leg. It
                // is reset to 0 after each acceptance, so each leg adds only its own raise to
                // progressiva and to the other legs.
                double totalIncremento = 0.0;

                // PEFla is the foundation level tested against the target terrain height. Each
                // template recomputes it, and each 0.02 step below raises it.
                double PEFla = 0.0;

                // ✅ Capturar valores de validação da Matriz
                double validacaoLE = MatrizdeDados[linhaMatriz, 11];
                // Column 11 and column 17 (the PE stored for leg A) must both be zero for the row
                // to be located. A row that already holds a value in either is treated as done or
                // taken.
                double validacaoLD = MatrizdeDados[linhaMatriz, 17];

                // ✅ NOVA VALIDAÇÃO: Só loca se ambos os valores forem 0
                if (validacaoLE != 0 || validacaoLD != 0)
                {
                    // The method returns silently here. Unlike the other exits, it shows no
                    // message and does not touch the grid.
                    return; // Sai do método sem processar esta linha
                }

                // ============================================================
                // LOOP COMPLETO: 4 POSIÇÕES DE GABARITO
                // ============================================================
                for (int PosicaoGab = 1; PosicaoGab <= 4; PosicaoGab++)
                {
                    // encontrouSolucao is reset for every leg position. If it is still false after
                    // all templates are tried, the whole locate stops at the end of this
                    // iteration.
                    bool encontrouSolucao = false;

                    // ------------------------------------------------------------
                    // (B) LOOP: PERCORRER LISTA DE EXTENSÕES (GABARITOS COMPLETOS)
                    // ------------------------------------------------------------

                    foreach (var gabarito in GlobaisSecoes.ListaExtensaoAtual)
                    {
                        // The template supplies the width, the PE and the EXT for this attempt.
                        // Altura is read but not used by the search.
                        double Altura = gabarito.Altura;
                        // This global must be set before CalcularCotasPontosDIR01 is called,
                        // because that method takes half of LarguraAtual as the radius of the leg
                        // points. A wider template therefore samples the terrain farther from the
                        // station.
                        GlobaisSecoes.LarguraAtual = gabarito.Largura;
                        double PEFso = gabarito.PE;
                        // EXT is stored only when leg position 4 is accepted, in column 25.
                        double EXT = gabarito.EXT;

                        // ------------------------------------------------------------
                        // (A) Variáveis iniciais (único cálculo fora do grid)
                        // ------------------------------------------------------------

                        // ✅ VERSÃO OTIMIZADA (1 CHAMADA)
                        var (cotaA, cotaB, cotaC, cotaD) = CalcularCotasPontosDIR01(linhaMatriz);

                        // AJUSTE DIMENSIONAL AQUI
                        PEFla = PontoEstacao + dh + (GlobaisSecoes.PeTorre - PEFso);
                        // Just above, the four leg heights are recomputed for this template's
                        // width, and PEFla is set to station value + dh + (PeTorre − template PE).
                        // AjusteCota counts the 0.02 steps for this template only, because it is
                        // declared inside the template loop.
                        double AjusteCota = 0;

                        // Laço de ajuste até MAX_TENTATIVAS
                        while (AjusteCota < MAX_TENTATIVAS)
                        {

                            // AJUSTE DIMENSIONAL AQUI
                            double alvoEscolhido = 0;
                            // PosicaoGab 1–4 picks the terrain height of points p3, p4, p5 and p6
                            // in that order, as returned by CalcularCotasPontosDIR01.
                            switch (PosicaoGab)
                            {
                                case 1: alvoEscolhido = cotaA; break;
                                case 2: alvoEscolhido = cotaB; break;
                                case 3: alvoEscolhido = cotaC; break;
                                case 4: alvoEscolhido = cotaD; break;
                                default: alvoEscolhido = 0; break;
                            }

                            // Example: PEFla 102.30 and target 102.25 give afloramento 0.05. With
                            // a minimum of 0.10, three steps of 0.02 give 0.11, which is accepted.
                            double afloramento = PEFla - alvoEscolhido;


                            // Steps only ever raise PEFla, so an afloramento already above the
                            // maximum can never come back into range. The template is abandoned
                            // and the next one in the list is tried.
                            if (afloramento > AFLMAXIMO) { break; }

                            // Inside the window the leg is accepted. Its values are written to its
                            // own columns, and the same raise is applied to the other three legs.
                            if (afloramento >= AFLMINIMO && afloramento <= AFLMAXIMO)
                            {
                                // --------------------------------------
                                // LG-FS Largura da fundação Final torre
                                // --------------------------------------

                                switch (PosicaoGab)
                                {
                                    // Leg A writes its PE to column 17, its afloramento to 21, its
                                    // PEFla to 29 and its width to 35. Legs B, C and D use the
                                    // next column in each group.
                                    case 1:
                                        // Datum Descrição
                                        MatrizdeDados[linhaMatriz, 17] = PEFso;  // LF-PEA
                                        MatrizdeDados[linhaMatriz, 21] = afloramento;  // DR-ALTA
                                        progressiva += totalIncremento;
                                        // Column 26 always holds the running total, so the last
                                        // accepted leg leaves the total raise for the row.
                                        MatrizdeDados[linhaMatriz, 26] = progressiva;  //DR-DIST Distancia Remada

                                        // Registrar PEFla antes de atualizar o grid
                                        MatrizdeDados[linhaMatriz, 29] = PEFla; // DR-PEFlA Pé da Fundação Real 

                                        // The width is stored per leg, so different legs may end
                                        // up with different template widths.
                                        MatrizdeDados[linhaMatriz, 35] = GlobaisSecoes.LarguraAtual;

                                        // The whole structure rose by totalIncremento while leg A
                                        // was being fitted, so leg B's stored afloramento (22) and
                                        // PEFla (30) rise by the same amount. Legs C and D follow
                                        // below.
                                        AFLDAG = MatrizdeDados[linhaMatriz, 22] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 22] = AFLDAG;
                                        AFLDA = MatrizdeDados[linhaMatriz, 30] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 30] = AFLDA;

                                        // When leg B's raised afloramento exceeds the maximum, its
                                        // stored PE (column 18) is compared with
                                        // GlobaisSecoes.MaiorPe. At or below it, the raise counter
                                        // is reset and PosicaoGab is reassigned. Above it, the row
                                        // is cleared, redrawn in the grid and the method ends.
                                        if (AFLDAG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 1;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                // After LimparDadosLocacao zeroes the result
                                                // columns, the grid row is rewritten and the items
                                                // are refreshed, so the display matches the cleared
                                                // data before the return.
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        // The same raise is applied to leg C: afloramento in
                                        // column 23 and PEFla in column 31.
                                        AFLDBG = MatrizdeDados[linhaMatriz, 23] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 23] = AFLDBG;
                                        AFLDB = MatrizdeDados[linhaMatriz, 31] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 31] = AFLDB;

                                        if (AFLDBG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 2;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        // The same raise is applied to leg D: afloramento in
                                        // column 24 and PEFla in column 32.
                                        AFLDCG = MatrizdeDados[linhaMatriz, 24] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 24] = AFLDCG;
                                        AFLDC = MatrizdeDados[linhaMatriz, 32] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 32] = AFLDC;

                                        if (AFLDCG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 3;
                                                totalIncremento = 0;
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }
                                        break;

                                    // Leg B follows the same pattern as leg A. It writes columns
                                    // 18, 22, 30 and 36 for itself, then raises the stored values
                                    // of legs A, C and D.
                                    case 2:
                                        // Datum Descrição
                                        MatrizdeDados[linhaMatriz, 18] = PEFso;  // LF-PEB
                                        MatrizdeDados[linhaMatriz, 22] = afloramento;  // DR-ALTB
                                        progressiva += totalIncremento;
                                        MatrizdeDados[linhaMatriz, 26] = progressiva;  //DR-DIST Distancia Remada

                                        // Registrar PEFla antes de atualizar o grid
                                        MatrizdeDados[linhaMatriz, 30] = PEFla;

                                        MatrizdeDados[linhaMatriz, 36] = GlobaisSecoes.LarguraAtual;

                                        // Leg A's afloramento (21) and PEFla (29) are raised by
                                        // the amount leg B needed.
                                        AFLDA = MatrizdeDados[linhaMatriz, 21] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 21] = AFLDA;
                                        PEFloraA = MatrizdeDados[linhaMatriz, 29] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 29] = PEFloraA;

                                        if (AFLDA > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 0;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        // Leg C's afloramento (23) and PEFla (31) are raised and
                                        // checked against the maximum.
                                        AFLDBG = MatrizdeDados[linhaMatriz, 23] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 23] = AFLDBG;
                                        PEFloraB = MatrizdeDados[linhaMatriz, 31] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 31] = PEFloraB;

                                        if (AFLDBG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 2;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        // Leg D's afloramento (24) and PEFla (32) are raised and
                                        // checked against the maximum.
                                        AFLDCG = MatrizdeDados[linhaMatriz, 24] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 24] = AFLDCG;
                                        PEFloraC = MatrizdeDados[linhaMatriz, 32] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 32] = PEFloraC;

                                        if (AFLDCG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 3;
                                                totalIncremento = 0;
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }
                                        break;

                                    // Leg C writes columns 19, 23, 31 and 37 for itself, then
                                    // raises the stored values of legs A, B and D.
                                    case 3:
                                        // Datum Descrição
                                        MatrizdeDados[linhaMatriz, 19] = PEFso;  // LF-PEC
                                        MatrizdeDados[linhaMatriz, 23] = afloramento;  // DR-ALTC
                                        progressiva += totalIncremento;
                                        MatrizdeDados[linhaMatriz, 26] = progressiva;  //DR-DIST Distancia Remada

                                        // Registrar PEFla antes de atualizar o grid
                                        MatrizdeDados[linhaMatriz, 31] = PEFla;

                                        MatrizdeDados[linhaMatriz, 37] = GlobaisSecoes.LarguraAtual;

                                        // Leg A is raised first, then leg B (22, 30) and leg D
                                        // (24, 32), each followed by its own maximum check.
                                        AFLDA = MatrizdeDados[linhaMatriz, 21] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 21] = AFLDA;
                                        PEFloraA = MatrizdeDados[linhaMatriz, 29] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 29] = PEFloraA;

                                        if (AFLDA > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 0;
                                                totalIncremento = 0;
                                                break; // Sai do laço para atestar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        AFLDAG = MatrizdeDados[linhaMatriz, 22] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 22] = AFLDAG;
                                        PEFloraA = MatrizdeDados[linhaMatriz, 30] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 30] = PEFloraA;

                                        if (AFLDAG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 1;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        AFLDCG = MatrizdeDados[linhaMatriz, 24] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 24] = AFLDCG;
                                        PEFloraC = MatrizdeDados[linhaMatriz, 32] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 32] = PEFloraC;

                                        if (AFLDCG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 3;
                                                totalIncremento = 0;
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }
                                        break;

                                    // Leg D is the last position. Besides its own columns 20, 24,
                                    // 32 and 38, it is the only case that stores the template
                                    // extension, in column 25.
                                    case 4:
                                        // Datum Descrição
                                        MatrizdeDados[linhaMatriz, 20] = PEFso;  // LF-PED
                                        MatrizdeDados[linhaMatriz, 24] = afloramento;  // DR-ALTD
                                        MatrizdeDados[linhaMatriz, 25] = EXT;     // DR-EXTEN
                                        progressiva += totalIncremento;
                                        MatrizdeDados[linhaMatriz, 26] = progressiva;  //DR-DIST Distancia Remada

                                        // Registrar PEFla antes de atualizar o grid
                                        MatrizdeDados[linhaMatriz, 32] = PEFla;

                                        MatrizdeDados[linhaMatriz, 38] = GlobaisSecoes.LarguraAtual;

                                        // Legs A, B and C each get leg D's raise and are checked
                                        // in turn. An excess on any of them can still clear the
                                        // whole row.
                                        AFLDA = MatrizdeDados[linhaMatriz, 21] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 21] = AFLDA;
                                        PEFloraA = MatrizdeDados[linhaMatriz, 29] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 29] = PEFloraA;

                                        if (AFLDA > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 0;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        AFLDAG = MatrizdeDados[linhaMatriz, 22] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 22] = AFLDAG;
                                        PEFloraA = MatrizdeDados[linhaMatriz, 30] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 30] = PEFloraA;

                                        if (AFLDAG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 1;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // Última altura da lista também quebrou (lista completamente esgotada), ENTÃO ABORTA
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        AFLDBG = MatrizdeDados[linhaMatriz, 23] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 23] = AFLDBG;
                                        AFLDB = MatrizdeDados[linhaMatriz, 31] + totalIncremento;
                                        MatrizdeDados[linhaMatriz, 31] = AFLDB;

                                        if (AFLDBG > AFLMAXIMO)
                                        {
                                            // ✅ SE QUEBROU, VERIFICA PRÓXIMA ALTURA
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // ✅ NÃO PULOU! Continua para próxima altura
                                                PosicaoGab = 2;
                                                totalIncremento = 0;
                                                break; // Sai do laço para testar próxima altura
                                            }
                                            else
                                            {
                                                // ✅ SE QUEBROU, VERIFICA se aceita
                                                MessageBox.Show($"Locação abortada: afloramento acima do máximo, Linha  {linhaMatriz}");
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return; // Sai da rotina Sub_Locação_Estrutura_Padrão
                                            }
                                        }

                                        // This is the only path in this method that pushes a
                                        // successful result to the grid. Legs 1–3 change only
                                        // MatrizdeDados, and the display is updated once all four
                                        // legs are placed.
                                        AtualizarLinhaNoGrid(linhaMatriz);
                                        GridEstruturas.Items.Refresh();
                                        break;
                                }

                                // The flag ends the step loop for this template and lets the
                                // template loop stop at the first template that fits.
                                encontrouSolucao = true;
                                break;
                            }
                            else
                            {
                                // Below the minimum: the search moves up by 0.02. totalIncremento,
                                // PEFla and dh advance together, so the raise is tracked for this
                                // leg, for this attempt and for the templates and legs still to
                                // come.
                                totalIncremento += IncMinimo;
                                PEFla += IncMinimo;
                                dh += IncMinimo;
                                // With 500 steps of 0.02, one template can raise PEFla by at most
                                // 10.0 before the loop gives up on it.
                                AjusteCota++;
                            }
                        }

                        // --------------------------- --------------------------------------
                        // Finaliza Laço GABARITOS S1,S2,S3...
                        // --------------------------- --------------------------------------
                        if (encontrouSolucao)
                        {
                            // Resetting here means the next leg position starts counting its own
                            // raise from zero.
                            totalIncremento = 0;
                            break;
                        }

                        // Reaching the step limit only warns. The loop then moves on to the next
                        // template with dh already raised by the full amount.
                        if (AjusteCota >= MAX_TENTATIVAS)
                        {
                            MessageBox.Show($"ATENÇÃO: Limite de tentativas atingido Linha {linhaMatriz}.");
                        }
                    }
                    // --------------------------------------
                    // Se NÃO encontrou solução, avisa e sai
                    // --------------------------------------

                    if (!encontrouSolucao)
                    {

                        // The tower identifier for the message is read from column 3 of the row in
                        // MatrizTextos.
                        string ID = MatrizTextos[linhaMatriz, 3];

                        MessageBox.Show($"Não foi possível resolver Torre {ID}.");
                        // This return abandons the remaining leg positions. Columns written for
                        // the legs accepted earlier stay in the matrix, and the grid row is not
                        // refreshed.
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // The message names the row but not the exception, so the cause is not shown.
                MessageBox.Show($"Erro em LocaEstruturaSC Linha: {linhaMatriz}");
            }
        }

        // -----Encontrar abscissas no trecho terreno (em planta)-------
        private (double, double, double, double) CalcularCotasPontosDIR01(int linhaMatriz)
        {
            // Leitura dos dados de entrada na matriz
            double x1 = MatrizdeDados[linhaMatriz, 6];   // Abscissa Ponto Estação
            // Columns 6/7 hold the station point and 9/10 the forward point in plan. Only their
            // difference matters for direction; the station is the centre of the four points.
            double y1 = MatrizdeDados[linhaMatriz, 7];   // Ordenada Ponto Estação
            double x2 = MatrizdeDados[linhaMatriz, 9];   // Abscissa Ponto Vante
            double y2 = MatrizdeDados[linhaMatriz, 10];  // Ordenada Ponto Vante 
            // The legs lie on a circle whose radius is half the current template width. For a
            // width of 8.0, each point is 4.0 from the station in plan.
            double dist = GlobaisSecoes.LarguraAtual / 2;
            double ang = GlobaisSecoes.AngPernaSC;
            // Half of AngDIReita turns the forward direction before the leg angle is applied, so
            // the pattern is set on the bisector of that angle.
            double anguloRotacao = GlobaisSecoes.AngDIReita / 2;

            // ✅ CÁLCULO DE ABSCISSAS: O(1) COM CACHE
            CalcularTodosPontosDIR01(x1, y1, x2, y2, dist, ang, anguloRotacao, out (double x, double y) p3, out (double x, double y) p4, out (double x, double y) p5, out (double x, double y) p6);

            // ✅ Interpola Z usando TIN
            double p3z = InterpoladorTIN.InterpolarZ(p3.x, p3.y, triangulos);
            // Each leg point gets its terrain Z from the TIN held in triangulos. The four calls
            // are independent and use only the plan coordinates.
            double p4z = InterpoladorTIN.InterpolarZ(p4.x, p4.y, triangulos);
            double p5z = InterpoladorTIN.InterpolarZ(p5.x, p5.y, triangulos);
            double p6z = InterpoladorTIN.InterpolarZ(p6.x, p6.y, triangulos);

            // The tuple order p3, p4, p5, p6 is the order the caller maps to legs 1–4 (A–D), so
            // changing it would swap legs.
            return (p3z, p4z, p5z, p6z);

        }

        // ✅ MÉTODO OTIMIZADO: Calcula todos os pontos da borda circular com as mesmas item tuple de CalcularCotasPontosDIR01
        public static void CalcularTodosPontosDIR01(
            double x1, double y1,      // Centro comum
            double x2, double y2,      // Ponto de controle
            double dist, double ang, double anguloRotacao,
            out (double x, double y) p3, out (double x, double y) p4, out (double x, double y) p5, out (double x, double y) p6)
        {
            // =====================================
            // 🔥 CÁLCULOS ÚNICOS (FEITOS UMA VEZ)
            // =====================================
            double anguloRotacaoRad = anguloRotacao * Math.PI / 180.0;
            // Both angles arrive in degrees and are converted once. dx and dy are the forward
            // direction relative to the centre.
            double dx = x2 - x1;
            double dy = y2 - y1;

            // Rotação do ponto de controle
            double p2_rotX = dx * Math.Cos(anguloRotacaoRad) - dy * Math.Sin(anguloRotacaoRad);
            // This is a standard 2D rotation of the direction vector by anguloRotacao. For
            // example, (10, 0) turned by 90° becomes (0, 10).
            double p2_rotY = dx * Math.Sin(anguloRotacaoRad) + dy * Math.Cos(anguloRotacaoRad);

            // Ponto rotacionado e ângulo base
            double p2_rotacionadoX = x1 + p2_rotX;
            double p2_rotacionadoY = y1 + p2_rotY;
            double desviox = p2_rotacionadoX - x1;
            // The rotated point minus the centre is just the rotated vector, so anguloBase equals
            // the forward direction plus the rotation. If both input points coincide,
            // Math.Atan2(0, 0) gives 0, and the pattern faces the +x axis.
            double anguloBase = Math.Atan2(p2_rotacionadoY - y1, desviox);

            // Conversão do ângulo
            double anguloRad = ang * Math.PI / 180.0;

            // =====================================
            // 🚀 CÁLCULO DOS 4 PONTOS DA BORDA
            // =====================================

            // ⏰ Ponto 3: Horário (anguloBase + anguloRad)
            double angulo_p3 = anguloBase + anguloRad;
            // p3 lies at base + ang. Example: centre (0,0), forward (10,0), rotation 0, ang 45 and
            // dist 5 put p3 at about (3.54, 3.54).
            p3 = (
                x1 + dist * Math.Cos(angulo_p3),
                y1 + dist * Math.Sin(angulo_p3)
            );

            // 🔴 Ponto 4: Anti-horário (anguloBase - anguloRad)  
            double angulo_p4 = anguloBase - anguloRad;
            // p4 mirrors p3 across the base direction. With the same example it lies at about
            // (3.54, −3.54).
            p4 = (
                x1 + dist * Math.Cos(angulo_p4),
                y1 + dist * Math.Sin(angulo_p4)
            );

            // ⏰ Ponto 5: Oposto horário (anguloBase + anguloRad + Math.PI)
            double angulo_p5 = anguloBase + anguloRad + Math.PI;
            // Adding π puts p5 diametrically opposite p3, at about (−3.54, −3.54) in the example.
            p5 = (
                x1 + dist * Math.Cos(angulo_p5),
                y1 + dist * Math.Sin(angulo_p5)
            );

            // 🔴 Ponto 6: Oposto anti-horário (anguloBase - anguloRad + Math.PI)
            double angulo_p6 = anguloBase - anguloRad + Math.PI;
            // p6 is diametrically opposite p4, at about (−3.54, 3.54) in the example. The four
            // points form a rectangle centred on the station.
            p6 = (
                x1 + dist * Math.Cos(angulo_p6),
                y1 + dist * Math.Sin(angulo_p6)
            );
        }

        // ✅ Métodos auxiliares
        private void LimparDadosLocacao(int linhaMatriz)
        {
            // Only the ME/MD afloramentos (12, 15), the four leg PEs (17–20) and the four leg
            // afloramentos (21–24) are zeroed. Zero PEs at columns 17 let the row pass the entry
            // check again. Extension (25), distance (26), PEFla (29–32) and widths (35–38) keep
            // their last values.
            MatrizdeDados[linhaMatriz, 12] = 0;    // Afloramento ME
            MatrizdeDados[linhaMatriz, 15] = 0;    // Afloramento MD
            MatrizdeDados[linhaMatriz, 17] = 0;    // LD-PeA
            MatrizdeDados[linhaMatriz, 18] = 0;    // LD-PeB
            MatrizdeDados[linhaMatriz, 19] = 0;    // LD-PeC
            MatrizdeDados[linhaMatriz, 20] = 0;    // LD-PeD
            MatrizdeDados[linhaMatriz, 21] = 0;    // LD-AfloraA
            MatrizdeDados[linhaMatriz, 22] = 0;    // LD-AfloraB
            MatrizdeDados[linhaMatriz, 23] = 0;    // LD-AfloraC
            MatrizdeDados[linhaMatriz, 24] = 0;    // LD-AfloraD
        }

        /// <summary>
        /// Copies the results of one matrix row into the matching ListaEstruturas item for the
        /// grid. It also derives the reference leg and its foundation level from the four legs.
        /// </summary>
        private void AtualizarLinhaNoGrid(int linhaMatriz)
        {
            // The matrix row index is also the list index. An out-of-range row is ignored rather
            // than raising an exception.
            if (linhaMatriz < 0 || linhaMatriz >= ListaEstruturas.Count)
                return;

            // Obter afloramentos (mapeados como A, B, C, D)
            double afloraA = MatrizdeDados[linhaMatriz, 21];    // LD-AfloraA
            double afloraB = MatrizdeDados[linhaMatriz, 22];    // LD-AfloraB
            double afloraC = MatrizdeDados[linhaMatriz, 23];    // LD-AfloraC
            double afloraD = MatrizdeDados[linhaMatriz, 24];    // LD-AfloraD

            // Obter profundidades por perna (mapeados como A, B, C, D)
            double pa_A = MatrizdeDados[linhaMatriz, 17];      // LF-PEA -> A
            double pa_B = MatrizdeDados[linhaMatriz, 18];      // LF-PEB -> B
            double pa_C = MatrizdeDados[linhaMatriz, 19];      // LF-PEC -> C
            double pa_D = MatrizdeDados[linhaMatriz, 20];      // LF-PED -> D

            // Obter PEFloras (Pé da Fundação Real)
            double pefla_A = MatrizdeDados[linhaMatriz, 29];   // DR-PEFlA
            double pefla_B = MatrizdeDados[linhaMatriz, 30];   // DR-PEFlB
            double pefla_C = MatrizdeDados[linhaMatriz, 31];   // DR-PEFlC
            double pefla_D = MatrizdeDados[linhaMatriz, 32];   // DR-PEFlD

            // Obter larguras finais
            double largA = MatrizdeDados[linhaMatriz, 35];     // Fs-LargA
            double largB = MatrizdeDados[linhaMatriz, 36];     // Fs-LargB
            double largC = MatrizdeDados[linhaMatriz, 37];     // Fs-LargC
            double largD = MatrizdeDados[linhaMatriz, 38];     // Fs-LargD

            // A leg counts as a candidate reference only if its stored PE equals PeTorre.
            double peTorre = GlobaisSecoes.PeTorre;

            // Identificar referência
            string peRefRecalculado;
            double cotaPeRef;

            var lista = new List<(double profund, double aflora, string perna, double pefla)>();
            // The test is an exact double comparison, so a PE that differs from PeTorre by any
            // rounding is not a candidate.
            if (pa_A == peTorre) lista.Add((pa_A, afloraA, "A", pefla_A));
            if (pa_B == peTorre) lista.Add((pa_B, afloraB, "B", pefla_B));
            if (pa_C == peTorre) lista.Add((pa_C, afloraC, "C", pefla_C));
            if (pa_D == peTorre) lista.Add((pa_D, afloraD, "D", pefla_D));

            if (lista.Any())
            {
                // The candidate with the lowest afloramento becomes the reference. OrderBy is
                // stable, so on a tie the earlier leg in A–D order wins. Example: A and B both
                // match PeTorre with 0.30 and 0.20, so B is chosen and its PEFla (column 30)
                // becomes cotaPeRef.
                var selecionada = lista.OrderBy(c => c.aflora).First();
                peRefRecalculado = selecionada.perna;
                cotaPeRef = selecionada.pefla;
            }
            else
            {
                // When no leg has PE equal to PeTorre, all four legs compete on afloramento alone,
                // with the same tie rule.
                var selecionada = new List<(double profund, double aflora, string perna, double pefla)>
                {
                    (pa_A, afloraA, "A", pefla_A),
                    (pa_B, afloraB, "B", pefla_B),
                    (pa_C, afloraC, "C", pefla_C),
                    (pa_D, afloraD, "D", pefla_D)
                }.OrderBy(c => c.aflora).First();
                peRefRecalculado = selecionada.perna;
                cotaPeRef = selecionada.pefla;
            }

            // Verificar lado
            double cotaTerrnFinalME = MatrizdeDados[linhaMatriz, 13];
            // Which blocks below run depends on whether these two columns are nonzero. Both, one
            // or neither may apply.
            double cotaTerrnFinalMD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndicePB];

            // The ME block fills the left-side fields. CTA and CTC here take the raw ME/MD
            // heights, not the per-leg heights.
            if (cotaTerrnFinalME != 0)
            {
                // Lado ME - usar penetrações A, B e profundidades...
                ListaEstruturas[linhaMatriz].ProgT = MatrizdeDados[linhaMatriz, 33];
                ListaEstruturas[linhaMatriz].CotaME = MatrizdeDados[linhaMatriz, 11];
                ListaEstruturas[linhaMatriz].AFLME = MatrizdeDados[linhaMatriz, 12];
                ListaEstruturas[linhaMatriz].HME = MatrizdeDados[linhaMatriz, 13];
                ListaEstruturas[linhaMatriz].CotaMD = MatrizdeDados[linhaMatriz, 14];
                ListaEstruturas[linhaMatriz].AFLMD = MatrizdeDados[linhaMatriz, 15];
                ListaEstruturas[linhaMatriz].HMD = MatrizdeDados[linhaMatriz, 16];
                ListaEstruturas[linhaMatriz].DH = MatrizdeDados[linhaMatriz, 26];
                ListaEstruturas[linhaMatriz].CTA = MatrizdeDados[linhaMatriz, 11];
                ListaEstruturas[linhaMatriz].CTC = MatrizdeDados[linhaMatriz, 14];
                ListaEstruturas[linhaMatriz].LargA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGA];
                ListaEstruturas[linhaMatriz].LargC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceLGC];

                // On this side, the reference is shown as E when leg A was chosen and as F for any
                // other leg.
                if (peRefRecalculado == "A")
                    ListaEstruturas[linhaMatriz].PeRef = "E";
                else
                    ListaEstruturas[linhaMatriz].PeRef = "F";
            }

            // The MD block runs after the ME block. When both apply, its ProgT, DH, CTA, CTC,
            // LargA, LargC and PeRef replace the values just set.
            if (cotaTerrnFinalMD != 0)
            {
                // Lado MD - usar penetrações A, B e profundidades...
                ListaEstruturas[linhaMatriz].ProgT = MatrizdeDados[linhaMatriz, 33];
                ListaEstruturas[linhaMatriz].AngT = MatrizdeDados[linhaMatriz, 34];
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
                // Here PeRef is the leg letter itself, and CotaPeRef is the chosen leg's PEFla.
                ListaEstruturas[linhaMatriz].PeRef = peRefRecalculado;
                ListaEstruturas[linhaMatriz].CotaPeRef = cotaPeRef;
                // ✅ APENAS AS 4 COTAS (sem PE calculados)
                ListaEstruturas[linhaMatriz].CTA = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTA];   // Cn-PA
                ListaEstruturas[linhaMatriz].CTB = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTB];   // Cn-PB
                ListaEstruturas[linhaMatriz].CTC = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTC];   // Cn-PC
                ListaEstruturas[linhaMatriz].CTD = MatrizdeDados[linhaMatriz, GlobaisSecoes.IndiceCTD];   // Cn-PD

                ListaEstruturas[linhaMatriz].LargA = MatrizdeDados[linhaMatriz,GlobaisSecoes.IndiceLGA];
                ListaEstruturas[linhaMatriz].LargB = MatrizdeDados[linhaMatriz,GlobaisSecoes.IndiceLGB];
                ListaEstruturas[linhaMatriz].LargC = MatrizdeDados[linhaMatriz,GlobaisSecoes.IndiceLGC];
                ListaEstruturas[linhaMatriz].LargD = MatrizdeDados[linhaMatriz,GlobaisSecoes.IndiceLGD];
            }
        }
        #endregion
    }
}
