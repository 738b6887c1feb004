/*
 * Produces a section drawing for one grid row and searches for a foundation placement on the
 * left-hand section. GerarDXFPerfilEstruturaCROSSROPE does the drawing. It loads a template DXF
 * and adds two profile polylines, side labels, value texts at configured positions and optional
 * limit lines. It then saves the result under the row's name. LocaEstruturaSCESQ walks the four
 * legs of a structure, trying each entry of GlobaisSecoes.ListaExtensaoAtual and raising the base
 * in 0.02 steps until the depth falls between the AFL limits, and writes the results into
 * MatrizdeDados. It gets ground levels through CalcularCotasPontosESQ01, which places four points
 * with CalcularTodosPontosESQ using GlobaisSecoes.LarguraAtual, so that width has to be set before
 * each call. Both routines report problems with message boxes instead of letting exceptions
 * escape.
 */
using Microsoft.Win32;
using MIConvexHull;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;



namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        /// <summary>
        /// Builds one section DXF for row linhaMatriz. listaCotaP3 feeds the left polyline and
        /// listaCotaP5 the right one, both through CriarPolylineEstruturaESQDIR. Every value text
        /// comes from MatrizTextos, MatrizdeDados and MatrizdeDadosDXF at that row, and every
        /// position comes from GlobaisSecoes, so those must be filled before the call. Nothing is
        /// returned; the only result is the saved file or a message box.
        /// </summary>
        private void GerarDXFPerfilEstruturaCROSSROPE(int linhaMatriz,
                                                      List<double> listaCotaP3,
                                                      List<double> listaCotaP5)
        {
            // Any exception from loading, drawing or saving lands in the catch at the end, so no
            // file is written when a step before the save throws.
            try
            {
                // ---------------------------------------------------------------------
                // 1) Carrega o DXF MODELO
                // ---------------------------------------------------------------------
                string pasta = Globais.CaminhoModelosGlobal;
                // A null, empty or whitespace-only folder setting falls back to a fixed local
                // folder.
                if (string.IsNullOrWhiteSpace(pasta))
                    pasta = @"C:\SecaoLOC\Modelos"; // fallback

                // The trailing backslash matters because caminhoSecoesProjeto may reuse this value
                // as its own fallback.
                if (!pasta.EndsWith("\\"))
                    pasta += "\\";

                // The template file name is trimmed of surrounding spaces; a blank setting falls
                // back to a fixed default name.
                string nomeArq = string.IsNullOrWhiteSpace(GlobaisSecoes.ArqModeloCR)
                                 ? "ARQUIVO.dxf"
                                 : GlobaisSecoes.ArqModeloCR.Trim();

                string caminhoModelo = Path.Combine(pasta, nomeArq);

                // A missing template stops the method after a message, before any document is
                // loaded or any output path is used.
                if (!File.Exists(caminhoModelo))
                {
                    System.Windows.MessageBox.Show("Arquivo modelo não encontrado:\n" + caminhoModelo);
                    return;
                }

                // Caminho de destino para salvar a seção 
                string caminhoSecoesProjeto = Globais.CaminhoSecoesProjeto;
                // With no project sections folder configured, the output file is written next to
                // the template.
                if (string.IsNullOrWhiteSpace(caminhoSecoesProjeto))
                    caminhoSecoesProjeto = pasta; // fallback: mesma pasta do modelo

                if (!caminhoSecoesProjeto.EndsWith("\\"))
                    caminhoSecoesProjeto += "\\";

                // Nome do DXF novo
                string nomeSecao = MatrizTextos[linhaMatriz, 3] ?? "Secao";
                // The output is named after column 3 of the row in MatrizTextos with .dxf
                // appended, and a null entry gives Secao.dxf. Two rows with the same name
                // therefore write to the same path.
                string nomeArqSecao = nomeSecao + ".dxf";
                string caminhoDxfSecao = Path.Combine(caminhoSecoesProjeto, nomeArqSecao);

                // The template is changed only in memory and saved under the section path, so the
                // template file is not rewritten unless both paths are the same.
                var dxf = netDxf.DxfDocument.Load(caminhoModelo);
                // A null document ends the method with a message, the same way as a missing
                // template.
                if (dxf == null)
                {
                    System.Windows.MessageBox.Show("Falha ao carregar o DXF modelo:\n" + caminhoModelo);
                    return;
                }

                // Estilo de texto padrão
                var estiloArial = dxf.TextStyles.FirstOrDefault(ts => ts.Name == "Arial");
                // Reuses a text style named exactly Arial if the template has one; otherwise it
                // creates one pointing at Arial.ttf and registers it in the document.
                if (estiloArial == null)
                {
                    estiloArial = new netDxf.Tables.TextStyle("Arial", "Arial.ttf");
                    dxf.TextStyles.Add(estiloArial);
                }
                // Entities go on the template's layer 0 when it exists; otherwise a new Layer
                // object named 0 is used.
                var layer0 = dxf.Layers.FirstOrDefault(l => l.Name == "0") ?? new netDxf.Tables.Layer("0");


                // ---------------------------------------------------------------------
                // 2) Dados gerais da linha
                // ---------------------------------------------------------------------
                string arrebPESQ = "E";
                // The letters E and F serve both as the labels drawn at the polyline ends and as
                // the codes compared with peReferencia for the formation text, so changing one of
                // them changes both uses.
                string arrebPDIR = "F";

                // Polyline na face esquerda (direitaPintura = false), vermelha
                var (polyEsq, corLinhaEsq) = CriarPolylineEstruturaESQDIR(
                    listaCotaP3,
                    direitaPintura: false,
                    corLinha: netDxf.AciColor.Red,
                    dxf
                );


                // Polyline na face direita (direitaPintura = true), azul
                var (polyDir, corLinhaDir) = CriarPolylineEstruturaESQDIR(
                    listaCotaP5,
                    direitaPintura: true,
                    corLinha: netDxf.AciColor.Blue,
                    dxf
                );




                // Adicionar polylines no DXF
                if (polyEsq != null)
                    dxf.Entities.Add(polyEsq);

                // Each polyline is added only when the helper returned one; the label steps below
                // repeat the null check and also require at least one vertex.
                if (polyDir != null)
                    dxf.Entities.Add(polyDir);


                // ---------------------------------------------------------------------
                // 3) Textos de estruturas (Arrebites, cotas, arrastes, etc.)
                // ---------------------------------------------------------------------

                // Altura e estilo padrão dos textos de arrebite

                double alturaTextoLetras = GlobaisSecoes.AlturaLetrasCR;

                // Resolves the style for the letter labels by the same rule as at the start: an
                // existing style named Arial, or a new one added to the document.
                var estiloArialLetras = dxf.TextStyles.FirstOrDefault(ts => ts.Name == "Arial");
                if (estiloArialLetras == null)
                {
                    estiloArialLetras = new netDxf.Tables.TextStyle("Arial", "Arial.ttf");
                    dxf.TextStyles.Add(estiloArialLetras);
                }

                // === Arrebites: últimos vértices das duas polylines ===

                // ESQUERDA
                if (polyEsq != null && polyEsq.Vertexes.Count > 0)
                {
                    // Only the final vertex of the left polyline is labelled; an empty vertex list
                    // skips the label.
                    var ultimoE = polyEsq.Vertexes.Last();

                    // Writes E at 0.5 drawing units to the right of and 0.5 above that vertex, in
                    // the polyline's colour and at height AlturaLetrasCR. For a last vertex at
                    // (12.0, 98.3) the text starts at (12.5, 98.8).
                    EscreverTextoSimples(
                        x: ultimoE.Position.X + 0.5,
                        y: ultimoE.Position.Y + 0.5,
                        texto: arrebPESQ,
                        cor: corLinhaEsq,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArialLetras,
                        altura: alturaTextoLetras,
                        anguloGraus: 0.0);
                }

                // DIREITA
                if (polyDir != null && polyDir.Vertexes.Count > 0)
                {
                    // The right polyline follows the same rule: only its last vertex is labelled,
                    // and only when it has one.
                    var ultimoD = polyDir.Vertexes.Last();

                    // Mirrors the left label but shifts 0.5 to the left, so for a last vertex at
                    // (-12.0, 97.1) F goes to (-12.5, 97.6).
                    EscreverTextoSimples(
                        x: ultimoD.Position.X - 0.5,   // para o lado oposto (negativo)
                        y: ultimoD.Position.Y + 0.5,
                        texto: arrebPDIR,
                        cor: corLinhaDir,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArialLetras,
                        altura: alturaTextoLetras,
                        anguloGraus: 0.0);
                }


                // ---------------------------------------------------------------------
                // 4) Textos internos da estrutura
                // ---------------------------------------------------------------------

                // Altura do texto da estrutura (usa valor definido na interface ou fallback 0.60 m)

                double alturaTexto = GlobaisSecoes.Cross_AlturaTexto > 0 ? GlobaisSecoes.Cross_AlturaTexto : 0.60;

                // Para escrever cada atribute em sua posição exata relativa aos grips do modelo
                string peReferencia = MatrizTextos[linhaMatriz, 27] ?? "";  // direção 'E' ou 'F'         
                // Column 3 of MatrizTextos also names the output file, so this tag and the file
                // name always carry the same text.
                string nomeTorre = MatrizTextos[linhaMatriz, 3] ?? "";  // Torre       
                string tipoTorre = MatrizTextos[linhaMatriz, 4] ?? "";  // tipo estruturaCSimbolo            
                // The numbers below are read once and printed with two decimals in the tag blocks.
                // ToString uses the current culture, so the decimal separator follows the
                // machine's regional settings.
                double alturaEstrutura = MatrizdeDados[linhaMatriz, 5];  // Altura estrutura        
                double kmProg = MatrizdeDados[linhaMatriz, 33];  // Progressiva            
                double elevacaoSimb = MatrizdeDados[linhaMatriz, 8];  // cota simbólica            
                // deltaH and, further down, engTotal read the same column 26 of MatrizdeDadosDXF.
                double deltaH = MatrizdeDadosDXF[linhaMatriz, 26];  // DeltaY total            
                double extensao = MatrizdeDadosDXF[linhaMatriz, 25];  // formação estrutura            
                // Both head values are printed as their own tags and also feed the formation text,
                // which picks one of them by peReferencia.
                double mCabecaEsq = MatrizdeDadosDXF[linhaMatriz, 13];  // mastro E            
                double mCabecaDir = MatrizdeDadosDXF[linhaMatriz, 16];  // mastro F            
                double mPeEsq = MatrizdeDadosDXF[linhaMatriz, 12];  // afloramento E            
                double mPeDir = MatrizdeDadosDXF[linhaMatriz, 15];  // afloramento F           
                // pCabecaEsq and pCabecaDir are not used by any text; they matter only for the
                // limit lines further down, where they are read again.
                double pCabecaEsq = MatrizdeDadosDXF[linhaMatriz, 11];  // prof soleira             
                double pCabecaDir = MatrizdeDadosDXF[linhaMatriz, 14];  // prof soleira             



                // ---------------------------------------------------------------------
                // Posicionamento de cada texto – Cross-Rope                          
                // ---------------------------------------------------------------------


                // TAG_TORRE_NUM
                if (GlobaisSecoes.Cross_TorreNum_X != 0.0 || GlobaisSecoes.Cross_TorreNum_Y != 0.0)
                {
                    // Each tag below is drawn only when its configured X or Y is non-zero, so a
                    // position left at (0, 0) turns that tag off. Every tag uses the default
                    // colour, layer 0, the Arial style and alturaTexto.
                    EscreverTexto(
                       x: GlobaisSecoes.Cross_TorreNum_X,
                       y: GlobaisSecoes.Cross_TorreNum_Y,
                       texto: nomeTorre,
                       cor: netDxf.AciColor.Default,
                       dxf: dxf,
                       camada: layer0,
                       estilo: estiloArial,
                       altura: alturaTexto,
                       anguloGraus: 0.0);
                }

                // TAG_TorreTipo
                if (GlobaisSecoes.Cross_TorreTipo_X != 0.0 || GlobaisSecoes.Cross_TorreTipo_Y != 0.0)
                {
                    // Writes the structure type taken from column 4 of MatrizTextos.
                    EscreverTexto(
                       x: GlobaisSecoes.Cross_TorreTipo_X,
                       y: GlobaisSecoes.Cross_TorreTipo_Y,
                       texto: tipoTorre,
                       cor: netDxf.AciColor.Default,
                       dxf: dxf,
                       camada: layer0,
                       estilo: estiloArial,
                       altura: alturaTexto,
                       anguloGraus: 0.0);
                }

                // TAG_EstruturaRE
                if (GlobaisSecoes.Cross_EstruturaRe_X != 0.0 || GlobaisSecoes.Cross_EstruturaRe_Y != 0.0)
                {
                    // Takes the name of the previous row. Rows 0 and 1 both get an empty text, so
                    // the name in row 0 never appears as a previous name.
                    string Est_Re = (linhaMatriz <= 1) ? "" : ((MatrizTextos[linhaMatriz - 1, 3] ?? ""));

                    EscreverTexto(
                       x: GlobaisSecoes.Cross_EstruturaRe_X,
                       y: GlobaisSecoes.Cross_EstruturaRe_Y,
                       texto: Est_Re,
                       cor: netDxf.AciColor.Default,
                       dxf: dxf,
                       camada: layer0,
                       estilo: estiloArial,
                       altura: alturaTexto,
                       anguloGraus: 0.0);
                }

                // TAG_EstruturaVante
                if (GlobaisSecoes.Cross_EstruturaVante_X != 0.0 || GlobaisSecoes.Cross_EstruturaVante_Y != 0.0)
                {
                    // Takes the name of the next row; at or beyond LinhaMatrizMax the text is
                    // empty and the next row is not read.
                    string Est_Vt = (linhaMatriz >= LinhaMatrizMax) ? "" : ((MatrizTextos[linhaMatriz + 1, 3] ?? ""));

                    EscreverTexto(
                       x: GlobaisSecoes.Cross_EstruturaVante_X,
                       y: GlobaisSecoes.Cross_EstruturaVante_Y,
                       texto: Est_Vt,
                       cor: netDxf.AciColor.Default,
                       dxf: dxf,
                       camada: layer0,
                       estilo: estiloArial,
                       altura: alturaTexto,
                       anguloGraus: 0.0);
                }

                // TAG_ALTURA_ESTRUTURA
                if (GlobaisSecoes.Cross_AlturaEstrutura_X != 0.0 || GlobaisSecoes.Cross_AlturaEstrutura_Y != 0.0)
                {
                    // For example, a height of 12.3 is printed as 12.30, or as 12,30 under a
                    // comma-decimal culture.
                    string Alt_Estr = alturaEstrutura.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_AlturaEstrutura_X,
                        y: GlobaisSecoes.Cross_AlturaEstrutura_Y,
                        texto: Alt_Estr,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_ProgEstrutura
                if (GlobaisSecoes.Cross_ProgEstrutura_X != 0.0 || GlobaisSecoes.Cross_ProgEstrutura_Y != 0.0)
                {
                    // The value from column 33 is printed as a plain two-decimal number, without
                    // any kilometre-and-metre formatting.
                    string Est_Prog = kmProg.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_ProgEstrutura_X,
                        y: GlobaisSecoes.Cross_ProgEstrutura_Y,
                        texto: Est_Prog,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_COTA_VERTICAL
                if (GlobaisSecoes.Cross_ElevacaoEstrutura_X != 0.0 || GlobaisSecoes.Cross_ElevacaoEstrutura_Y != 0.0)
                {
                    // The symbolic elevation from column 8 of MatrizdeDados is printed here; the
                    // limit lines below read the same cell again.
                    string Est_Cota = elevacaoSimb.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_ElevacaoEstrutura_X,
                        y: GlobaisSecoes.Cross_ElevacaoEstrutura_Y,
                        texto: Est_Cota,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_MASTRO_E
                if (GlobaisSecoes.Cross_MastroE_X != 0.0 || GlobaisSecoes.Cross_MastroE_Y != 0.0)
                {
                    // The left head value from column 13 of MatrizdeDadosDXF is printed as stored,
                    // with no sign change.
                    string Mast_E = mCabecaEsq.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_MastroE_X,
                        y: GlobaisSecoes.Cross_MastroE_Y,
                        texto: Mast_E,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_MASTRO_F
                if (GlobaisSecoes.Cross_MastroF_X != 0.0 || GlobaisSecoes.Cross_MastroF_Y != 0.0)
                {
                    string Mast_F = mCabecaDir.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_MastroF_X,
                        y: GlobaisSecoes.Cross_MastroF_Y,
                        texto: Mast_F,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_AFLORAMENTO_E
                if (GlobaisSecoes.Cross_AflorMastroE_X != 0.0 || GlobaisSecoes.Cross_AflorMastroE_Y != 0.0)
                {
                    // The outcrop values from columns 12 and 15 are printed as stored; a negative
                    // value keeps its minus sign.
                    string Afl_E = mPeEsq.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_AflorMastroE_X,
                        y: GlobaisSecoes.Cross_AflorMastroE_Y,
                        texto: Afl_E,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_AFLORAMENTO_F
                if (GlobaisSecoes.Cross_AflorMastroF_X != 0.0 || GlobaisSecoes.Cross_AflorMastroF_Y != 0.0)
                {
                    string Afl_F = mPeDir.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_AflorMastroF_X,
                        y: GlobaisSecoes.Cross_AflorMastroF_Y,
                        texto: Afl_F,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_DELTA_HORIZONTAL
                if (GlobaisSecoes.Cross_DeltaH_X != 0.0 || GlobaisSecoes.Cross_DeltaH_Y != 0.0)
                {
                    // Column 26 is printed here, and the engastamento line below uses the same
                    // number as its Y position.
                    string Delta_H = deltaH.ToString("0.00");

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_DeltaH_X,
                        y: GlobaisSecoes.Cross_DeltaH_Y,
                        texto: Delta_H,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }

                // TAG_FORMACAO_ESTRUTURA
                if (GlobaisSecoes.Cross_FormacaoEstrutura_X != 0.0 || GlobaisSecoes.Cross_FormacaoEstrutura_Y != 0.0)
                {
                    // Spz stays 0 when peReferencia is neither E nor F, including the empty
                    // default, so the second half of the text then reads 0.00.
                    double Spz = 0; // Salientes de Norte(Spz)
                    // The comparison ignores case, so e and f select the same sides as E and F.
                    if (peReferencia.Equals(arrebPESQ, StringComparison.OrdinalIgnoreCase))
                        Spz = mCabecaEsq;
                    else if (peReferencia.Equals(arrebPDIR, StringComparison.OrdinalIgnoreCase))
                        Spz = mCabecaDir;
                    // Joins the extension and the selected head value with a hyphen. For extensao
                    // 6.5, peReferencia f and mCabecaDir 1.2 the text is 6.50-1.20.
                    string Form_Estrutura = string.Format("{0:0.00}-{1:0.00}", extensao, Spz);

                    EscreverTexto(
                        x: GlobaisSecoes.Cross_FormacaoEstrutura_X,
                        y: GlobaisSecoes.Cross_FormacaoEstrutura_Y,
                        texto: Form_Estrutura,
                        cor: netDxf.AciColor.Default,
                        dxf: dxf,
                        camada: layer0,
                        estilo: estiloArial,
                        altura: alturaTexto,
                        anguloGraus: 0.0);
                }


                // === Gabarito – Cross-Rope === 

                // Limites de AFL

                var corParedeV = netDxf.AciColor.Magenta;

                elevacaoSimb = MatrizdeDados[linhaMatriz, 8];
                pCabecaEsq = MatrizdeDadosDXF[linhaMatriz, 11];
                pCabecaDir = MatrizdeDadosDXF[linhaMatriz, 14];
                // engTotal sets the vertical position of the engastamento line. It comes from the
                // same column 26 that was printed as the delta text.
                double engTotal = MatrizdeDadosDXF[linhaMatriz, 26];

                // Each side's limit level is its pCabeca value minus the symbolic elevation. For
                // pCabecaEsq 95.4 and elevacaoSimb 100.0, the left lines sit at about -4.6.
                double cotaFinalEsq = pCabecaEsq - elevacaoSimb;
                double cotaFinalDir = pCabecaDir - elevacaoSimb;

                // Columns 35 and 37 are halved here, and the start X passed below halves them
                // again. A column value of 4.0 therefore gives largBloco_E 2.0 and a left start at
                // X -1.0.
                double largBloco_E = MatrizdeDadosDXF[linhaMatriz, 35] / 2.0;
                double largBloco_F = MatrizdeDadosDXF[linhaMatriz, 37] / 2.0;

                // Limit lines are drawn only when DesenharGabarito equals SIM in any letter case;
                // a null setting counts as no.
                bool desenharGab = (GlobaisSecoes.DesenharGabarito?.Equals("SIM", StringComparison.OrdinalIgnoreCase) ?? false);

                if (desenharGab)
                {
                    // GABARITO – HORIZONTAIS
                    var polyHoriz_E = CriarLinhasHorizontais(-largBloco_E / 2.0,
                                                             cotaFinalEsq,
                                                             false,
                                                             largBloco_E,
                                                             corParedeV,
                                                             dxf);
                    // The returned entity is added without a null check, so CriarLinhasHorizontais
                    // has to return an entity for this branch to succeed.
                    dxf.Entities.Add(polyHoriz_E);

                    // The right side mirrors the left. It uses a positive start X of largBloco_F /
                    // 2 and true as the third argument, where the left side uses a negative start
                    // and false.
                    var polyHoriz_F = CriarLinhasHorizontais(largBloco_F / 2.0,
                                                             cotaFinalDir,
                                                             true,
                                                             largBloco_F,
                                                             corParedeV,
                                                             dxf);
                    dxf.Entities.Add(polyHoriz_F);


                    // ENGASTAMENTO TOTAL – eixo em 0.0
                    var polyEngTotal = new netDxf.Entities.Polyline2D();
                    // The engastamento line is a two-vertex polyline on layer 0, in the same
                    // magenta as the limit lines but with the heavier W50 lineweight.
                    polyEngTotal.Layer = layer0;
                    polyEngTotal.Color = corParedeV;
                    polyEngTotal.Lineweight = netDxf.Lineweight.W50;

                    // The line spans X -1.0 to 1.0 around the axis at Y engTotal, so its length is
                    // fixed at 2.0 whatever the block widths are.
                    polyEngTotal.Vertexes.Add(new netDxf.Entities.Polyline2DVertex(new netDxf.Vector2(-1.0, engTotal)));
                    polyEngTotal.Vertexes.Add(new netDxf.Entities.Polyline2DVertex(new netDxf.Vector2(1.0, engTotal)));
                    // This line is added only inside the SIM branch, so a file without limit lines
                    // has no engastamento line either.
                    dxf.Entities.Add(polyEngTotal);
                }

                // ---------------------------------------------------------------------
                // 5) Salvar DXF final
                // ---------------------------------------------------------------------
                dxf.Save(caminhoDxfSecao);
            }
            catch (Exception ex)
            {
                // The message shows the row index and the exception's message. The exception is
                // not rethrown, so callers cannot tell from the return that no file was written.
                System.Windows.MessageBox.Show(
                    $"Erro ao gerar DXF da seção (linha {linhaMatriz}): {ex.Message}");
            }
        }

        /// <summary>
        /// Searches a foundation placement for the four legs of row linhaMatriz on the left
        /// section. For each leg it writes PE, depth, base level and width into MatrizdeDados
        /// columns 17 to 38. It returns early, with the row untouched, when the extension list is
        /// empty or the row has a non-zero value in column 11 or 17. Failures end in a message box
        /// or a cleared row rather than an escaping exception.
        /// </summary>
        private void LocaEstruturaSCESQ(int linhaMatriz)
        {
            try
            {
                // A null or empty list ends the method at once, since there are then no PE and
                // width candidates to try.
                if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
                {
                    System.Windows.MessageBox.Show($"Lista ExtensaoAtual vazia. Linha {linhaMatriz}.");
                    return;
                }

                // Column 8 of MatrizdeDados is the starting level for every base computed below.
                double alturaTorre = MatrizdeDados[linhaMatriz, 8];

                // Caps the raise for each candidate at 500 steps of 0.02, which is 10.0 units
                // above the first base tried for that candidate.
                int MAX_TENTATIVAS_ACRESCIMO = 500;
                // acresTaliPe is the raise built up for the current leg. It is reset when a leg is
                // solved or sent back, so each leg's raise is passed on to the other legs once.
                double acresTaliPe = 0.0;
                // acresTotal sums the raise of every solved leg and is stored in column 26 after
                // each one.
                double acresTotal = 0.0;
                // ajusteCotaTopodoTalvegue is never reset in this method, so each later candidate
                // and each later leg starts from a base already raised by all earlier steps.
                double ajusteCotaTopodoTalvegue = 0.0;

                double AFLMinimoSC = GlobaisSecoes.AFLMinimoSC;
                double AFLMaximoSC = GlobaisSecoes.AFLMaximoSC;

                // The four aflor_ values only hold the sums that are written straight back to
                // their matrix cells.
                double aflor_medido_e = 0, aflor_medido_f = 0;
                double aflor_desligado_e = 0, aflor_desligado_f = 0;

                // Só aplica a lógica para linhas SEM AGs (11/17 zerados).
                double valorConsiderarAGs = MatrizdeDados[linhaMatriz, 11];
                double valorIluminarAGs = MatrizdeDados[linhaMatriz, 17];
                // Column 17 also receives leg 1's PE below. Once a row has been located with a
                // non-zero PE, a later call therefore returns here without recomputing.
                if (!(valorConsiderarAGs == 0.0 && valorIluminarAGs == 0.0))
                {
                    // com AG, não faz nada aqui.
                    return;
                }

                // percorre as 4 pernas da estrutura
                for (int perna = 1; perna <= 4; perna++)
                {
                    // This per-leg flag decides whether the for loop moves on to the next leg or
                    // the method gives up on this structure.
                    bool encontradaSolucao = false;

                    // Candidates are tried in list order and the first one that fits wins, so the
                    // list order sets the preference among PE and width pairs.
                    foreach (var dado in GlobaisSecoes.ListaExtensaoAtual)
                    {
                        // The width is stored globally before the levels are computed because
                        // CalcularCotasPontosESQ01 reads GlobaisSecoes.LarguraAtual to place the
                        // points. It keeps the last candidate's width when the loop ends.
                        GlobaisSecoes.LarguraAtual = dado.Largura;
                        // A candidate PE smaller than GlobaisSecoes.PeTorre raises the base below;
                        // a larger one lowers it.
                        double PE = dado.PE;

                        // *** Cálculo das 4 cotas de solo na seção esquerda ***
                        var (CotaSimb_OESQDire, CotaSimb_OESQEsq, CotaPata_OESQDire, CotaPata_OESQEsq)
                            = CalcularCotasPontosESQ01(linhaMatriz);

                        // The base for this candidate is the tower level plus the carried
                        // adjustment plus the gap between PeTorre and PE. With alturaTorre 100.0,
                        // no adjustment, PeTorre 3.0 and PE 2.0, the base is 101.0.
                        double baseCalc = alturaTorre + ajusteCotaTopodoTalvegue + (GlobaisSecoes.PeTorre - PE);

                        // The attempt counter is per candidate, so each candidate gets its own
                        // 500-step budget.
                        int tentativas = 0;

                        double cotaSoloForRef;
                        // Legs 1 and 2 use the two symbolic points and legs 3 and 4 the two pata
                        // points. These correspond to p3, p4, p5 and p6 of CalcularTodosPontosESQ.
                        switch (perna)
                        {
                            case 1: cotaSoloForRef = CotaSimb_OESQDire; break;
                            case 2: cotaSoloForRef = CotaSimb_OESQEsq; break;
                            case 3: cotaSoloForRef = CotaPata_OESQDire; break;
                            case 4: cotaSoloForRef = CotaPata_OESQEsq; break;
                            default: cotaSoloForRef = 0.0; break;
                        }

                        // Raises the base until the depth reaches AFLMinimoSC or goes past
                        // AFLMaximoSC. A candidate that already starts above the maximum is
                        // dropped at once, because raising only makes it deeper.
                        while (tentativas < MAX_TENTATIVAS_ACRESCIMO)
                        {
                            // Depth is the base minus the ground level at the leg's point.
                            // Continuing the example, a ground level of 99.5 gives a depth of 1.5.
                            double prof = baseCalc - cotaSoloForRef;

                            // Se a profundidade já passou do máximo,
                            // não adianta acrescentar mais corpo; sai do while desta PE.
                            if (prof > AFLMaximoSC)
                                break;

                            // Checa se a profundidade da tentativa está dentro da faixa AFL Min/Max
                            if (prof < AFLMinimoSC)
                            {
                                // Corpo ficou curto: aumentar corpo e tentar novamente
                                acresTaliPe += 0.02;
                                // Each step raises the base, the leg raise and the carried
                                // adjustment together. With AFLMinimoSC 2.0, the depth of 1.5
                                // needs about 25 steps, a raise of 0.50. A step can pass the
                                // maximum only when the two limits are less than 0.02 apart; the
                                // next check then drops the candidate.
                                baseCalc += 0.02;
                                ajusteCotaTopodoTalvegue += 0.02;
                                tentativas++;
                                continue;
                            }
                            else
                            {
                                // *** Solução encontrada dentro da faixa AFL Min/Max ***
                                switch (perna)
                                {
                                    // Leg 1 stores its PE in column 17, depth in 21, base in 29
                                    // and width in 35. Legs 2, 3 and 4 use the next column of each
                                    // group (18/22/30/36, and so on), and acresTotal goes to 26.
                                    case 1:
                                        // PEsp COTA SIMB ESQD => PerfSoloEsq
                                        MatrizdeDados[linhaMatriz, 17] = PE;
                                        MatrizdeDados[linhaMatriz, 21] = prof;
                                        acresTotal += acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 26] = acresTotal;
                                        MatrizdeDados[linhaMatriz, 29] = baseCalc;
                                        MatrizdeDados[linhaMatriz, 35] = GlobaisSecoes.LarguraAtual;

                                        // --- Teste PE01: segue para cota simbólica esquerda ---
                                        aflor_medido_e = MatrizdeDados[linhaMatriz, 22] + acresTaliPe;
                                        // Raising the base for this leg also deepens the other
                                        // legs, so the same raise is added to leg 2's depth column
                                        // 22 and base column 30. The next two tests do the same
                                        // for legs 3 and 4.
                                        MatrizdeDados[linhaMatriz, 22] = aflor_medido_e;
                                        aflor_desligado_e = MatrizdeDados[linhaMatriz, 30] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 30] = aflor_desligado_e;
                                        // When a raised depth passes the maximum, the stored PE of
                                        // that leg is compared with GlobaisSecoes.MaiorPe. At or
                                        // below it the leg is redone; above it the whole row is
                                        // cleared and the method ends.
                                        if (aflor_medido_e > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // This break leaves only the switch; the flag and
                                                // the break after it then end the while and the
                                                // foreach. perna is set one below the leg that went
                                                // over, so the for increment sends control to that
                                                // leg next, here leg 2. The remaining tests of this
                                                // case are skipped.
                                                perna = 1; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                // Clearing the row, redrawing its grid row and
                                                // refreshing the grid always go together before
                                                // giving up, so the grid shows the cleared state.
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        // --- Teste PE02: segue para cota simbólica direita ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 23] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 23] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 31] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 31] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 2; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        // --- Teste PE03: segue para cota de pata esquerda ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 24] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 24] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 32] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 32] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // There is no break here because this is the last
                                                // test of the case. perna 3 becomes leg 4 after the
                                                // increment.
                                                perna = 3; acresTaliPe = 0;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        // Ends case 1 after its tests, including the path that set
                                        // perna to 3 without a break.
                                        break;

                                    // Leg 2 follows leg 1 with its own column group and then
                                    // raises legs 1, 3 and 4.
                                    case 2:
                                        // PEsp COTA SIMB ESQE => PerfSoloEsq
                                        MatrizdeDados[linhaMatriz, 18] = PE;
                                        MatrizdeDados[linhaMatriz, 22] = prof;
                                        acresTotal += acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 26] = acresTotal;
                                        MatrizdeDados[linhaMatriz, 30] = baseCalc;
                                        MatrizdeDados[linhaMatriz, 36] = GlobaisSecoes.LarguraAtual;

                                        // --- Teste PE01: voltar para cota simbólica direita ---
                                        aflor_medido_e = MatrizdeDados[linhaMatriz, 21] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 21] = aflor_medido_e;
                                        aflor_desligado_e = MatrizdeDados[linhaMatriz, 29] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 29] = aflor_desligado_e;
                                        if (aflor_medido_e > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                // perna 0 makes the for increment restart at leg 1.
                                                // That leg is then searched again from the first
                                                // candidate, starting from the carried adjustment.
                                                perna = 0; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        // --- Teste PE02 ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 23] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 23] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 31] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 31] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 2; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }

                                        // --- Teste PE03 ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 24] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 24] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 32] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 32] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 3; acresTaliPe = 0;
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

                                    // Leg 3 writes its own group and then raises legs 1, 2 and 4.
                                    // Leg 2's PE in column 18 decides whether leg 2 can be redone.
                                    case 3:
                                        // PEsp COTA SIMB DIRD => PerfSoloDir
                                        MatrizdeDados[linhaMatriz, 19] = PE;
                                        MatrizdeDados[linhaMatriz, 23] = prof;
                                        acresTotal += acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 26] = acresTotal;
                                        MatrizdeDados[linhaMatriz, 31] = baseCalc;
                                        MatrizdeDados[linhaMatriz, 37] = GlobaisSecoes.LarguraAtual;

                                        // --- Teste PE01 ---
                                        aflor_medido_e = MatrizdeDados[linhaMatriz, 21] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 21] = aflor_medido_e;
                                        aflor_desligado_e = MatrizdeDados[linhaMatriz, 29] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 29] = aflor_desligado_e;
                                        if (aflor_medido_e > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 0; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }

                                        // --- Teste PE02 ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 22] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 22] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 30] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 30] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 1; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }

                                        // --- Teste PE03 ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 24] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 24] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 32] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 32] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 20] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 3; acresTaliPe = 0;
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

                                    // Leg 4 is the last leg. Besides its own columns, it stores
                                    // the candidate's EXT in column 25 and then raises legs 1, 2
                                    // and 3.
                                    case 4:
                                        // PEsp COTA SIMB DIRE => PerfSoloDir
                                        MatrizdeDados[linhaMatriz, 20] = PE;
                                        MatrizdeDados[linhaMatriz, 24] = prof;

                                        // Ext código legacy: PEsp Ext(0,25). Cotas Cabeça Est => PerfSoloEsq
                                        MatrizdeDados[linhaMatriz, 25] = dado.EXT;
                                        acresTotal += acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 26] = acresTotal;
                                        MatrizdeDados[linhaMatriz, 32] = baseCalc;
                                        MatrizdeDados[linhaMatriz, 38] = GlobaisSecoes.LarguraAtual;

                                        // --- Teste PE01. Cotas Cabeça Est => PerfSoloEsq ---
                                        aflor_medido_e = MatrizdeDados[linhaMatriz, 21] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 21] = aflor_medido_e;
                                        aflor_desligado_e = MatrizdeDados[linhaMatriz, 29] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 29] = aflor_desligado_e;
                                        if (aflor_medido_e > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 17] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 0; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }

                                        // --- Teste PE02. Cotas Cabeça Est => PerfSoloDir ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 22] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 22] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 30] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 30] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 18] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 1; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }

                                        // --- Teste PE03. Cotas Cabeça Est => PerfSoloDir ---
                                        aflor_medido_f = MatrizdeDados[linhaMatriz, 23] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 23] = aflor_medido_f;
                                        aflor_desligado_f = MatrizdeDados[linhaMatriz, 31] + acresTaliPe;
                                        MatrizdeDados[linhaMatriz, 31] = aflor_desligado_f;
                                        if (aflor_medido_f > AFLMaximoSC)
                                        {
                                            // Tenta próximo PE
                                            if (MatrizdeDados[linhaMatriz, 19] <= GlobaisSecoes.MaiorPe)
                                            {
                                                perna = 2; acresTaliPe = 0; break;
                                            }
                                            else
                                            {
                                                // Only this give-up path shows a message before
                                                // clearing the row; the other clearing paths are
                                                // silent.
                                                System.Windows.MessageBox.Show($"Não foi possível resolver Linha {linhaMatriz}.");
                                                LimparDadosLocacao(linhaMatriz);
                                                AtualizarLinhaNoGrid(linhaMatriz);
                                                GridEstruturas.Items.Refresh();
                                                return;
                                            }
                                        }
                                        // A leg 4 solution where no other leg goes over refreshes
                                        // the grid row here. Successful legs 1 to 3 do not refresh
                                        // it on their own.
                                        AtualizarLinhaNoGrid(linhaMatriz);
                                        GridEstruturas.Items.Refresh();
                                        break;
                                }

                                // Reached after every case, including those that reset perna, so
                                // the candidate loop always stops once a depth inside the range is
                                // found.
                                encontradaSolucao = true;
                                break;
                            }
                        }

                        if (encontradaSolucao)
                        {
                            // Resets the leg raise after a success so the next leg counts its own
                            // raise from zero; acresTotal keeps the running sum.
                            acresTaliPe = 0;
                            break; // Sai do foreach após encontrar solução para esta perna
                        }
                        else if (tentativas >= MAX_TENTATIVAS_ACRESCIMO)
                        {
                            // Shown for each candidate that used all 500 steps. The foreach then
                            // tries the next candidate, so this message does not end the method.
                            System.Windows.MessageBox.Show($"ATENÇÃO: Limite de tentativas atingido Linha ({linhaMatriz}).");
                        }
                    }

                    // Se não achou solução para a perna, encerra
                    if (!encontradaSolucao)
                    {
                        // Reached when no candidate fits this leg. Values already written for
                        // earlier legs stay in MatrizdeDados, and the row is not cleared.
                        string _txtEstaca = MatrizTextos[linhaMatriz, 3];
                        System.Windows.MessageBox.Show("Não foi possível resolver Torre " + _txtEstaca + ".");
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Only the row index is shown, not the exception. Any changes made to
                // MatrizdeDados before the error remain.
                System.Windows.MessageBox.Show($"Erro em LocaEstruturaSC Linha: {linhaMatriz}");
            }
        }

        /// <summary>
        /// Returns ground levels at the four leg points of the left section for row linhaMatriz, in
        /// the order symbolic right, symbolic left, pata right, pata left. The points depend on
        /// GlobaisSecoes.LarguraAtual, AngPernaSC and AngESQuerda, so the caller has to set the
        /// width first.
        /// </summary>
        private (double, double, double, double) CalcularCotasPontosESQ01(int linhaMatriz)
        {
            // 1) Lê os campos da MatrizdeDados
            double x1 = MatrizdeDados[linhaMatriz, 6];  // CentroEixo_E
            // Columns 6 and 7 give the centre shared by all four legs; columns 9 and 10 give a
            // second point that only sets the direction.
            double y1 = MatrizdeDados[linhaMatriz, 7];  // CentroEixo_N
                                                        // elev (cota simbólica) não é usada aqui
            double x2 = MatrizdeDados[linhaMatriz, 9];  // Perfil30_E
            double y2 = MatrizdeDados[linhaMatriz, 10]; // Perfil30_N

            // meia largura + ângulos
            double dist = GlobaisSecoes.LarguraAtual / 2.0;
            // Each point lies at half the current width from the centre, at AngPernaSC degrees on
            // either side of the rotated direction.
            double ang = GlobaisSecoes.AngPernaSC;      // ângulo das pernas
            // Only half of AngESQuerda is applied as rotation. With AngESQuerda 30 the axis turns
            // by 15 degrees, clockwise because CalcularTodosPontosESQ negates the angle.
            double anguloRot = GlobaisSecoes.AngESQuerda / 2.0;

            // 2) Chama o método que calcula os 4 pontos ESQ
            CalcularTodosPontosESQ(x1, y1, x2, y2, dist, ang, anguloRot,
                out var p3, out var p4, out var p5, out var p6);

            // 3) Interpola cotas nos 4 pontos
            double CotaSimb_OESQDire = InterpoladorTIN.InterpolarZ(p3.X, p3.Y, triangulos);
            // Each level is obtained from InterpoladorTIN.InterpolarZ with the class's triangulos
            // set, one call per point.
            double CotaSimb_OESQEsq = InterpoladorTIN.InterpolarZ(p4.X, p4.Y, triangulos);
            double CotaPata_OESQDire = InterpoladorTIN.InterpolarZ(p5.X, p5.Y, triangulos);
            double CotaPata_OESQEsq = InterpoladorTIN.InterpolarZ(p6.X, p6.Y, triangulos);

            return (CotaSimb_OESQDire,
                    CotaSimb_OESQEsq,
                    CotaPata_OESQDire,
                    CotaPata_OESQEsq);
        }

        /// <summary>
        /// Places four points on a circle of radius dist around (x1, y1). The direction from (x1,
        /// y1) to (x2, y2) is turned by -anguloRotacao degrees to give theta. p3 and p4 lie at
        /// theta plus and minus ang, and p5 and p6 directly opposite them. Angles are taken in
        /// degrees, and only the direction to the second point matters, not its distance.
        /// </summary>
        public static void CalcularTodosPontosESQ(
    double x1, double y1,
    double x2, double y2,
    double dist, double ang, double anguloRotacao,
    out (double X, double Y) p3, out (double X, double Y) p4,
    out (double X, double Y) p5, out (double X, double Y) p6)
        {
            // 1) Converte para radianos e rotaciona o eixo da linha
            double anguloRad = -anguloRotacao * Math.PI / 180.0;
            // When both points coincide, the vector is zero and Math.Atan2(0, 0) returns 0, so
            // theta then points along +X.
            double deltaX1 = x2 - x1;
            double deltaY1 = y2 - y1;

            // This is a 2D rotation of the direction vector. It keeps the vector's length, so
            // theta below equals the original bearing minus anguloRotacao, in radians.
            double newDeltaX1 = deltaX1 * Math.Cos(anguloRad) - deltaY1 * Math.Sin(anguloRad);
            double newDeltaY1 = deltaX1 * Math.Sin(anguloRad) + deltaY1 * Math.Cos(anguloRad);

            // Adding x1 and y1 here and subtracting them again below leaves just the rotated
            // vector.
            double newPX = x1 + newDeltaX1;
            double newPY = y1 + newDeltaY1;

            // 2) Calcula o ângulo de orientação (θ) no ponto 1
            double deltaX = newPX - x1;
            double deltaY = newPY - y1;
            // Atan2 returns theta between -π and π, measured from +X towards +Y.
            double theta = Math.Atan2(deltaY, deltaX);

            // 3) Converte ângulo-base 'ang' e gera 4 pontos 
            double angRad = ang * Math.PI / 180.0;

            // p3 => +ang
            double angPlus = theta + angRad;
            // Worked case: centre (0, 0), second point (10, 0), no rotation, ang 45 and dist 5.
            // This gives theta 0 and p3 at about (3.54, 3.54).
            p3 = (x1 + dist * Math.Cos(angPlus),
                  y1 + dist * Math.Sin(angPlus));

            // p4 => –ang
            double angMinus = theta - angRad;
            // In the same case p4 is about (3.54, -3.54), the mirror of p3 across the rotated
            // axis.
            p4 = (x1 + dist * Math.Cos(angMinus),
                  y1 + dist * Math.Sin(angMinus));

            // p5 => +ang + 180°
            double angPlus2 = angPlus + Math.PI;
            // Adding π puts p5 straight across the centre from p3, about (-3.54, -3.54) in the
            // example.
            p5 = (x1 + dist * Math.Cos(angPlus2),
                  y1 + dist * Math.Sin(angPlus2));

            // p6 => –ang + 180°
            double angMinus2 = angMinus + Math.PI;
            // p6 is opposite p4, at about (-3.54, 3.54). The four points thus form a rectangle
            // centred on (x1, y1), which is a square when ang is 45.
            p6 = (x1 + dist * Math.Cos(angMinus2),
                  y1 + dist * Math.Sin(angMinus2));
        }
    }
}
