/*
 * Builds one structure-profile DXF drawing for a single row of the data matrices, starting from a
 * template DXF file that is loaded, extended and saved under a new name. The template path comes
 * from configured globals with fallbacks, and the output name comes from the row's text column 3.
 * Leg polylines come from the four elevation lists, and labels are placed at their ends. Then each
 * configured text slot is filled with values read from MatrizTextos, MatrizdeDados and
 * MatrizdeDadosDXF. A reference-leg circle and a magenta longitudinal view follow, and the file is
 * saved last, so any exception earlier leaves no output file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        // =============================================================
        // BLOCO 5 — Geração do DXF de Perfil de Estrutura (AUTOP)
        // Espelho do VBA: GerarDXFPerfilEstruturaAUTOP
        // =============================================================

        /// <summary>
        /// Gera um DXF de perfil de estrutura AUTOP usando o modelo
        /// DXF como base (carregado via DxfDocument.Load).
        /// Adiciona polilinhas dos pés + textos de cota/nome + vista longitudinal.
        /// </summary>
        private void GerarDXFPerfilEstruturaAUTOP(
        int linhaMatriz,
        List<double> listaCotaP3,
        List<double> listaCotaP4,
        List<double> listaCotaP5,
        List<double> listaCotaP6)
        {
            // Every step runs inside one try block, so a failure in loading, matrix indexing or
            // saving surfaces as a single message box instead of propagating to the caller.
            try
            {
                // 1. Carregar DXF modelo
                string caminho = Globais.CaminhoModelosGlobal;
                // An empty or whitespace-only configured template folder falls back to the fixed
                // default folder.
                if (string.IsNullOrWhiteSpace(caminho))
                    caminho = @"C:\SecaoLOC\Modelos";
                // Ensures a trailing backslash, so the same string can later serve as the output
                // folder fallback with a consistent form.
                if (!caminho.EndsWith("\\")) caminho += "\\";

                // The template file name is trimmed when configured, and a fixed default name is
                // used when it is blank.
                string arqModelo = string.IsNullOrWhiteSpace(GlobaisSecoes.ArqModeloSC)
                    ? "ARQUIVO.dxf"
                    : GlobaisSecoes.ArqModeloSC.Trim();

                string caminhoModelo = Path.Combine(caminho, arqModelo);
                // Stops before any drawing work when the template is absent; the user sees the
                // full path that was tried.
                if (!File.Exists(caminhoModelo))
                {
                    MessageBox.Show("Arquivo modelo não encontrado:\n" + caminhoModelo);
                    return;
                }

                // Caminho de saída: pasta do projeto Secoes
                string pastaProj = Globais.CaminhoSecoesProjeto;
                // With no project folder configured, the output is written next to the templates.
                if (string.IsNullOrWhiteSpace(pastaProj)) pastaProj = caminho;
                if (!pastaProj.EndsWith("\\")) pastaProj += "\\";

                // The output file is named after the structure text in column 3 of this row, or a
                // generic name when that cell is null; a file of the same name in the folder is
                // the target of the final Save.
                string nomeArq = (MatrizTextos[linhaMatriz, 3] ?? "Secao") + ".dxf";
                string caminhoSaida = Path.Combine(pastaProj, nomeArq);

                DxfDocument dxf = DxfDocument.Load(caminhoModelo);
                // Guards against Load returning null; in that case nothing is saved.
                if (dxf == null)
                {
                    MessageBox.Show("Falha ao carregar o DXF modelo:\n" + caminhoModelo);
                    return;
                }

                // 2. Estilo Arial para cotas dos pés
                TextStyle estiloArial = dxf.TextStyles
                    .FirstOrDefault(ts => ts.Name == "Arial");
                // Reuses an existing "Arial" text style from the template and only registers a new
                // one when the template lacks it, avoiding a duplicate style name.
                if (estiloArial == null)
                {
                    estiloArial = new TextStyle("Arial", "Arial.ttf");
                    dxf.TextStyles.Add(estiloArial);
                }

                // Circles and the cross-arm line are placed on the template's layer "0"; when the
                // template has none, a new layer object with that name is used.
                Layer layer0 = dxf.Layers.FirstOrDefault(l => l.Name == "0")
                                  ?? new Layer("0");

                // 3. Nomes dos pés para as layers
                string nPA = GlobaisSecoes.NPe01 ?? "A";
                string nPB = GlobaisSecoes.NPe02 ?? "B";
                string nPC = GlobaisSecoes.NPe03 ?? "C";
                string nPD = GlobaisSecoes.NPe04 ?? "D";

                // One layer per leg, named after the leg and colored from the leg's configured
                // color; the document is passed by reference so the helper can register layers in
                // it.
                Layer layerA = ObterOuCriarLayerDXF(nPA, ObterCorAci(GlobaisSecoes.CorPe01), ref dxf);
                Layer layerB = ObterOuCriarLayerDXF(nPB, ObterCorAci(GlobaisSecoes.CorPe02), ref dxf);
                Layer layerC = ObterOuCriarLayerDXF(nPC, ObterCorAci(GlobaisSecoes.CorPe03), ref dxf);
                Layer layerD = ObterOuCriarLayerDXF(nPD, ObterCorAci(GlobaisSecoes.CorPe04), ref dxf);

                // 4. Polilinhas dos pés
                var (polyA, layerUsadaA) = CriarPolylineCotaAuto(listaCotaP3, true, layerA);
                var (polyB, layerUsadaB) = CriarPolylineCotaAuto(listaCotaP4, true, layerB);
                var (polyC, layerUsadaC) = CriarPolylineCotaAuto(listaCotaP5, false, layerC);
                var (polyD, layerUsadaD) = CriarPolylineCotaAuto(listaCotaP6, false, layerD);

                // Null polylines are skipped, so a leg with no usable elevation data simply has no
                // line or label.
                if (polyA != null) dxf.Entities.Add(polyA);
                if (polyB != null) dxf.Entities.Add(polyB);
                if (polyC != null) dxf.Entities.Add(polyC);
                if (polyD != null) dxf.Entities.Add(polyD);

                // 5. Letras dos pés
                double alturaTexto = GlobaisSecoes.AlturaLetrasPes;
                TextStyle estiloArialCota = dxf.TextStyles
                    .FirstOrDefault(ts => ts.Name == "Arial");
                if (estiloArialCota == null)
                {
                    estiloArialCota = new TextStyle("Arial", "Arial.ttf");
                    dxf.TextStyles.Add(estiloArialCota);
                }

                // Posicionar textos sobre as polilinhas
                if (polyA != null && polyA.Vertexes.Count > 0)
                {
                    // Each leg label sits 0.5 drawing units above the last vertex of its polyline;
                    // legs without vertices get no label.
                    Polyline2DVertex ultimoVertA = polyA.Vertexes.Last();
                    ColocarTextoNoFinalDoPe(ultimoVertA.Position.X, ultimoVertA.Position.Y + 0.5, nPA, layerUsadaA, ref dxf);
                }
                if (polyB != null && polyB.Vertexes.Count > 0)
                {
                    Polyline2DVertex ultimoVertB = polyB.Vertexes.Last();
                    ColocarTextoNoFinalDoPe(ultimoVertB.Position.X, ultimoVertB.Position.Y + 0.5, nPB, layerUsadaB, ref dxf);
                }
                if (polyC != null && polyC.Vertexes.Count > 0)
                {
                    Polyline2DVertex ultimoVertC = polyC.Vertexes.Last();
                    ColocarTextoNoFinalDoPe(ultimoVertC.Position.X, ultimoVertC.Position.Y + 0.5, nPC, layerUsadaC, ref dxf);
                }
                if (polyD != null && polyD.Vertexes.Count > 0)
                {
                    Polyline2DVertex ultimoVertD = polyD.Vertexes.Last();
                    ColocarTextoNoFinalDoPe(ultimoVertD.Position.X, ultimoVertD.Position.Y + 0.5, nPD, layerUsadaD, ref dxf);
                }

                // 6. Textos das posições do deck
                double alturaTextoPosicao = GlobaisSecoes.Autop_AlturaTexto > 0
                    ? GlobaisSecoes.Autop_AlturaTexto : 0.6;

                // Formação, nomes, valores (espelho VBA linhas 1231-1378)
                string peReferencia = MatrizTextos[linhaMatriz, 27] ?? "";
                string numTorre = MatrizTextos[linhaMatriz, 3] ?? "";
                string tipoTorre = MatrizTextos[linhaMatriz, 4] ?? "";
                // MatrizdeDados is read with zero-based indices, so spreadsheet column 6 maps to
                // index 5 and column 9 maps to index 8.
                double alturaEstrut = MatrizdeDados[linhaMatriz, 5]; // 0-based: col6→[5]
                double progEstrut = MatrizdeDados[linhaMatriz, 33];
                double deflexEstrut = MatrizdeDados[linhaMatriz, 34];
                double elevacEstrut = MatrizdeDados[linhaMatriz, 8]; // 0-based: col9→[8]

                double deltaH = MatrizdeDadosDXF[linhaMatriz, 26];  // deltaH
                double formacaoEstrut = MatrizdeDadosDXF[linhaMatriz, 25];

                // Leg heights and outcrop heights are read through configurable column indices
                // held in GlobaisSecoes rather than fixed positions.
                double alturaPeA = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndicePA];
                double alturaPeB = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndicePB];
                double alturaPeC = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndicePC];
                double alturaPeD = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndicePD];
                double htPaOff = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceAFA];
                double htPbOff = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceAFB];
                double htPcOff = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceAFC];
                double htPdOff = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceAFD];

                _ = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTA];
                _ = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTB];
                _ = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTC];
                _ = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTD];
                _ = MatrizdeDadosDXF[linhaMatriz, 28]; // Incl
                _ = MatrizdeDados[linhaMatriz, 8];     // Elevac

                // Every text slot follows the same rule: it is drawn only when its configured X or
                // Y is non-zero, so a slot left at (0,0) is treated as unconfigured and the origin
                // cannot be used as a position.
                if (GlobaisSecoes.Autop_TorreNum_X != 0 || GlobaisSecoes.Autop_TorreNum_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_TorreNum_X, GlobaisSecoes.Autop_TorreNum_Y, numTorre, AciColor.Default, ref dxf);

                if (GlobaisSecoes.Autop_TorreTipo_X != 0 || GlobaisSecoes.Autop_TorreTipo_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_TorreTipo_X, GlobaisSecoes.Autop_TorreTipo_Y, tipoTorre, AciColor.Default, ref dxf);

                // Nome da estrutura anterior
                if (GlobaisSecoes.Autop_EstruturaRe_X != 0 || GlobaisSecoes.Autop_EstruturaRe_Y != 0)
                {
                    // The previous structure name is read from the row above, but only from row 2
                    // onward; rows 0 and 1 get an empty string, which is still drawn at the slot.
                    string nomeRe = linhaMatriz > 1
                        ? (MatrizTextos[linhaMatriz - 1, 3] ?? "")
                        : "";
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_EstruturaRe_X, GlobaisSecoes.Autop_EstruturaRe_Y, nomeRe, AciColor.Default, ref dxf);
                }
                // Nome da estrutura posterior
                if (GlobaisSecoes.Autop_EstruturaVante_X != 0 || GlobaisSecoes.Autop_EstruturaVante_Y != 0)
                {
                    // The next structure name comes from the row below while the row is before
                    // LinhaMatrizMax; the last row gets an empty string.
                    string nomeVante = linhaMatriz < LinhaMatrizMax
                        ? (MatrizTextos[linhaMatriz + 1, 3] ?? "")
                        : "";
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_EstruturaVante_X, GlobaisSecoes.Autop_EstruturaVante_Y, nomeVante, AciColor.Default, ref dxf);
                }

                // Valores técnicos
                if (GlobaisSecoes.Autop_AlturaEstrutura_X != 0 || GlobaisSecoes.Autop_AlturaEstrutura_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_AlturaEstrutura_X, GlobaisSecoes.Autop_AlturaEstrutura_Y, alturaEstrut.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_ProgEstrutura_X != 0 || GlobaisSecoes.Autop_ProgEstrutura_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_ProgEstrutura_X, GlobaisSecoes.Autop_ProgEstrutura_Y, progEstrut.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_DeflexaoEstrutura_X != 0 || GlobaisSecoes.Autop_DeflexaoEstrutura_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_DeflexaoEstrutura_X, GlobaisSecoes.Autop_DeflexaoEstrutura_Y, deflexEstrut.ToString("0.00") + "°", AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_ElevacaoEstrutura_X != 0 || GlobaisSecoes.Autop_ElevacaoEstrutura_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_ElevacaoEstrutura_X, GlobaisSecoes.Autop_ElevacaoEstrutura_Y, elevacEstrut.ToString("0.00"), AciColor.Default, ref dxf);

                // Alturas dos pés
                if (GlobaisSecoes.Autop_PeA_X != 0 || GlobaisSecoes.Autop_PeA_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_PeA_X, GlobaisSecoes.Autop_PeA_Y, alturaPeA.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_PeB_X != 0 || GlobaisSecoes.Autop_PeB_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_PeB_X, GlobaisSecoes.Autop_PeB_Y, alturaPeB.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_PeC_X != 0 || GlobaisSecoes.Autop_PeC_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_PeC_X, GlobaisSecoes.Autop_PeC_Y, alturaPeC.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_PeD_X != 0 || GlobaisSecoes.Autop_PeD_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_PeD_X, GlobaisSecoes.Autop_PeD_Y, alturaPeD.ToString("0.00"), AciColor.Default, ref dxf);

                // Alturas de aflorância
                if (GlobaisSecoes.Autop_AflorPeA_X != 0 || GlobaisSecoes.Autop_AflorPeA_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_AflorPeA_X, GlobaisSecoes.Autop_AflorPeA_Y, htPaOff.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_AflorPeB_X != 0 || GlobaisSecoes.Autop_AflorPeB_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_AflorPeB_X, GlobaisSecoes.Autop_AflorPeB_Y, htPbOff.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_AflorPeC_X != 0 || GlobaisSecoes.Autop_AflorPeC_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_AflorPeC_X, GlobaisSecoes.Autop_AflorPeC_Y, htPcOff.ToString("0.00"), AciColor.Default, ref dxf);
                if (GlobaisSecoes.Autop_AflorPeD_X != 0 || GlobaisSecoes.Autop_AflorPeD_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_AflorPeD_X, GlobaisSecoes.Autop_AflorPeD_Y, htPdOff.ToString("0.00"), AciColor.Default, ref dxf);
                // DeltaH
                if (GlobaisSecoes.Autop_DeltaH_X != 0 || GlobaisSecoes.Autop_DeltaH_Y != 0)
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_DeltaH_X, GlobaisSecoes.Autop_DeltaH_Y, deltaH.ToString("0.00"), AciColor.Default, ref dxf);

                // Formação da Estrutura (espelho VBA linhas 1346-1364)
                if (GlobaisSecoes.Autop_FormacaoEstrutura_X != 0 || GlobaisSecoes.Autop_FormacaoEstrutura_Y != 0)
                {
                    // Picks the height of whichever leg matches the reference name, testing A, B,
                    // C and D in that order. For example, formation 30 with reference matching leg
                    // B of height 1.5 gives "30.00-1.50"; with no match the height stays 0, giving
                    // "30.00-0.00".
                    double alturaCorreta = 0;
                    if (peReferencia.Equals(nPA, StringComparison.OrdinalIgnoreCase)) alturaCorreta = alturaPeA;
                    else if (peReferencia.Equals(nPB, StringComparison.OrdinalIgnoreCase)) alturaCorreta = alturaPeB;
                    else if (peReferencia.Equals(nPC, StringComparison.OrdinalIgnoreCase)) alturaCorreta = alturaPeC;
                    else if (peReferencia.Equals(nPD, StringComparison.OrdinalIgnoreCase)) alturaCorreta = alturaPeD;

                    string textoFormacao = string.Format("{0:0.00}-{1:0.00}", formacaoEstrut, alturaCorreta);
                    ColocarTextoEmPosicaoSecResult(GlobaisSecoes.Autop_FormacaoEstrutura_X, GlobaisSecoes.Autop_FormacaoEstrutura_Y, textoFormacao, AciColor.Default, ref dxf);
                }

                // 7. Círculo no pé da seção (raio configurável, cor amarela)
                double raioCirc = GlobaisSecoes.Autop_CircRaio > 0 ? GlobaisSecoes.Autop_CircRaio : 0.5;

                // A yellow circle is drawn only for the leg whose name matches the reference leg,
                // and only if that leg's circle position is configured with a non-zero coordinate.
                // If two legs resolve to the same name, both match.
                if (GlobaisSecoes.Autop_CircPA_X != 0 || GlobaisSecoes.Autop_CircPA_Y != 0)
                {
                    if (peReferencia.Equals(nPA, StringComparison.OrdinalIgnoreCase))
                    { Circle c = new Circle(new Vector2(GlobaisSecoes.Autop_CircPA_X, GlobaisSecoes.Autop_CircPA_Y), raioCirc) { Layer = layer0, Color = AciColor.Yellow }; dxf.Entities.Add(c); }
                }
                if (GlobaisSecoes.Autop_CircPB_X != 0 || GlobaisSecoes.Autop_CircPB_Y != 0)
                {
                    if (peReferencia.Equals(nPB, StringComparison.OrdinalIgnoreCase))
                    { Circle c = new Circle(new Vector2(GlobaisSecoes.Autop_CircPB_X, GlobaisSecoes.Autop_CircPB_Y), raioCirc) { Layer = layer0, Color = AciColor.Yellow }; dxf.Entities.Add(c); }
                }
                if (GlobaisSecoes.Autop_CircPC_X != 0 || GlobaisSecoes.Autop_CircPC_Y != 0)
                {
                    if (peReferencia.Equals(nPC, StringComparison.OrdinalIgnoreCase))
                    { Circle c = new Circle(new Vector2(GlobaisSecoes.Autop_CircPC_X, GlobaisSecoes.Autop_CircPC_Y), raioCirc) { Layer = layer0, Color = AciColor.Yellow }; dxf.Entities.Add(c); }
                }
                if (GlobaisSecoes.Autop_CircPD_X != 0 || GlobaisSecoes.Autop_CircPD_Y != 0)
                {
                    if (peReferencia.Equals(nPD, StringComparison.OrdinalIgnoreCase))
                    { Circle c = new Circle(new Vector2(GlobaisSecoes.Autop_CircPD_X, GlobaisSecoes.Autop_CircPD_Y), raioCirc) { Layer = layer0, Color = AciColor.Yellow }; dxf.Entities.Add(c); }
                }

                // 8. Vista longitudinal
                AciColor corLinha = AciColor.Magenta;

                // Column 26 of MatrizdeDadosDXF is read again here as the cross-arm top, the same
                // cell used earlier for the deltaH text.
                double elevacaoEst = MatrizdeDados[linhaMatriz, 8];
                double cotaPA = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTA];
                double cotaPB = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTB];
                double cotaPC = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTC];
                double cotaPD = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceCTD];
                double cotaTopoCruz = MatrizdeDadosDXF[linhaMatriz, 26];

                // Alturas das pontas em relação à elevação da estrutura
                double topoPA = cotaPA - elevacaoEst;
                double topoPB = cotaPB - elevacaoEst;
                double topoPC = cotaPC - elevacaoEst;
                double topoPD = cotaPD - elevacaoEst;

                // Meias larguras dos pés
                double lA = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceLGA] / 2.0;
                double lB = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceLGB] / 2.0;
                double lC = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceLGC] / 2.0;
                double lD = MatrizdeDadosDXF[linhaMatriz, GlobaisSecoes.IndiceLGD] / 2.0;

                // HGAB — dobro da diferença de PE entre as duas primeiras extensões
                if (GlobaisSecoes.ListaExtensaoAtual.Count >= 2)
                {
                    double pe0 = GlobaisSecoes.ListaExtensaoAtual[0].PE;
                    GlobaisSecoes.HGAB = (GlobaisSecoes.ListaExtensaoAtual[1].PE - pe0) * 2;
                }

                // INCL — diferença de largura entre as duas primeiras extensões
                if (GlobaisSecoes.ListaExtensaoAtual.Count >= 2)
                {
                    double largura0 = GlobaisSecoes.ListaExtensaoAtual[0].Largura;
                    GlobaisSecoes.INCL = GlobaisSecoes.ListaExtensaoAtual[1].Largura - largura0;
                }

                // The longitudinal view is drawn only when leg A's height is non-zero, and the
                // other legs' heights do not affect this check.
                if (alturaPeA != 0)
                {
                    // These checks test the raw configured names, not the letter fallbacks, so a
                    // leg whose name was defaulted is left out of the longitudinal view even
                    // though it got a layer and label.
                    if (GlobaisSecoes.NPe01 != null)
                    {
                        // Legs A and B are offset to positive X and legs C and D to negative X,
                        // each by a quarter of the leg width. The same boolean side flag as in the
                        // profile polylines is passed, and the full half-width is given as a
                        // separate argument.
                        Polyline2D linhaA = CriarPolilinhaVistaLongitudinal(lA / 2.0, topoPA, true, lA, corLinha, ref dxf);
                        dxf.Entities.Add(linhaA);
                    }
                    if (GlobaisSecoes.NPe02 != null)
                    {
                        Polyline2D linhaB = CriarPolilinhaVistaLongitudinal(lB / 2.0, topoPB, true, lB, corLinha, ref dxf);
                        dxf.Entities.Add(linhaB);
                    }
                    if (GlobaisSecoes.NPe03 != null)
                    {
                        Polyline2D linhaC = CriarPolilinhaVistaLongitudinal(-lC / 2.0, topoPC, false, lC, corLinha, ref dxf);
                        dxf.Entities.Add(linhaC);
                    }
                    if (GlobaisSecoes.NPe04 != null)
                    {
                        Polyline2D linhaD = CriarPolilinhaVistaLongitudinal(-lD / 2.0, topoPD, false, lD, corLinha, ref dxf);
                        dxf.Entities.Add(linhaD);
                    }

                    // Linha horizontal de referência
                    Polyline2D linhaCruzeta = new Polyline2D
                    {
                        Layer = layer0,
                        Color = corLinha,
                        Lineweight = Lineweight.W50
                    };
                    // The reference line is a fixed two-unit segment from X -1 to X 1 at the
                    // absolute cross-arm value, not made relative to the structure elevation as
                    // the leg tops are.
                    linhaCruzeta.Vertexes.Add(new Polyline2DVertex(new Vector2(-1.0, cotaTopoCruz)));
                    linhaCruzeta.Vertexes.Add(new Polyline2DVertex(new Vector2(1.0, cotaTopoCruz)));
                    dxf.Entities.Add(linhaCruzeta);
                }

                // 9. Salvar
                dxf.Save(caminhoSaida);
            }
            catch (Exception ex)
            {
                // The message includes the matrix row index, so the failing structure can be
                // found; no partial file is written unless Save itself started writing.
                MessageBox.Show($"Erro ao gerar DXF da seção (linha {linhaMatriz}): {ex.Message}");
            }
        }
    }
}
