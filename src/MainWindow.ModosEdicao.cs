/*
 * Puts the profile canvas into measuring and point-picking modes, draws a cable rupture catenary
 * with its clearance marks, and edits the structures and tramos placed along the profile. The
 * mode-entry methods only set _toolAtual, the cross cursor, the status text and, for picks, a
 * callback, then return. Each structure or tramo edit follows the same order: change the structure
 * list, null the four TracaoManualOverride fields, save the tramo with PlotacaoService.Salvar,
 * then redraw with DesenharEstruturas. Moving a structure shares _estruturaMoverOrigem and
 * _tramoMoverOrigem with MoverEstruturaParaPonto, so both must be set before it runs.
 */
using Microsoft.Win32;
using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalsaFen;

public partial class MainWindow : Window
{
    // Tração em vão pick point callback (used by CurvaTramoWindow)
    private Action<PontoPickadoPerfil>? _callbackPickPontoTracaoVao;

    public void EntrarModoMedirDistanciaVertical()
    {
        // Clearing _medicaoPontoA makes the next click the first of a new pair. Clearing
        // snapCanvas also removes any tração em vão markers from view, while _marcadoresTracaoVao
        // still holds them until LimparMarcadoresTracaoVao runs.
        _medicaoPontoA = null;
        _toolAtual = CadTool.MedirDistVertical;
        cadBorder.Cursor = Cursors.Cross;
        snapCanvas.Children.Clear();
        AtualizarBotoesToolbar();
        SetStatus("Distância vertical: clique em dois pontos do perfil para medir a altura entre eles.");
    }

    public void EntrarModoMedirDistanciaHorizontal()
    {
        // Same setup as the vertical measurement; only the tool value and the status text differ.
        _medicaoPontoA = null;
        _toolAtual = CadTool.MedirDistHorizontal;
        cadBorder.Cursor = Cursors.Cross;
        snapCanvas.Children.Clear();
        AtualizarBotoesToolbar();
        SetStatus("Distância horizontal: clique em dois pontos do perfil para medir a progressiva entre eles.");
    }

    /// <summary>Pick a point on the terrain profile for the automatic tramo window.</summary>
    public void EntrarModoPickPontoTramoAuto(Action<PontoPickadoPerfil> callback, string instrucao)
    {
        // Unlike the measuring modes, the pick modes leave _medicaoPontoA, snapCanvas and the
        // toolbar buttons untouched. A new call replaces any callback stored earlier.
        _callbackPickPontoTramoAuto = callback;
        _toolAtual = CadTool.PickPontoTramoAuto;
        cadBorder.Cursor = Cursors.Cross;
        SetStatus(instrucao);
    }

    /// <summary>Pick an obstacle position (progressiva, cota) on the terrain profile.</summary>
    public void EntrarModoPickObstaculo(Action<double, double> callback, string instrucao)
    {
        _callbackPickObstaculo = callback;
        _toolAtual = CadTool.PickObstaculo;
        cadBorder.Cursor = Cursors.Cross;
        SetStatus(instrucao);
    }

    /// <summary>Pick a point on the terrain profile to define a tração em vão curve endpoint.</summary>
    public void EntrarModoPickPontoTracaoVao(Action<PontoPickadoPerfil> callback, string instrucao)
    {
        // The stored callback replaces any earlier one for this pick mode.
        _callbackPickPontoTracaoVao = callback;
        _toolAtual = CadTool.PickPontoTracaoVao;
        cadBorder.Cursor = Cursors.Cross;
        SetStatus(instrucao);
    }

    /// <summary>Draws a small yellow circle marker on the profile canvas at given progressiva/cota.</summary>

    private void DesenharMarcadorTracaoVao(double progressiva, double cota)
    {
        // Profile-to-canvas mapping: X is progressiva times _escalaH, and Y rises from BaseYCanvas
        // with vertical exaggeration _escalaV. Example: cota 550, _cotaMin 500, _escalaH 2,
        // _escalaV 10 gives cy = BaseYCanvas − 1000.
        double cx = progressiva * _escalaH;
        double cy = BaseYCanvas - (cota - _cotaMin) * _escalaH * _escalaV;
        // Radius and stroke are divided by _zoomFator, so they shrink in canvas units as zoom
        // grows; at _zoomFator 2 the radius is 3.
        double r = 6.0 / _zoomFator;

        var cross = new Ellipse
        {
            Width = r * 2,
            Height = r * 2,
            Stroke = Brushes.Yellow,
            StrokeThickness = 2.0 / _zoomFator,
            Fill = Brushes.Transparent
        };
        // Offsetting by r centres the circle on (cx, cy), because Canvas.SetLeft and SetTop place
        // the ellipse's top-left corner.
        Canvas.SetLeft(cross, cx - r);
        Canvas.SetTop(cross, cy - r);
        snapCanvas.Children.Add(cross);
        // Tracking each marker lets LimparMarcadoresTracaoVao remove just these ellipses without
        // clearing the rest of snapCanvas.
        _marcadoresTracaoVao.Add(cross);
    }

    /// <summary>Remove all tração em vão point markers from the snapCanvas.</summary>
    public void LimparMarcadoresTracaoVao()
    {
        foreach (var marker in _marcadoresTracaoVao)
            snapCanvas.Children.Remove(marker);
        // The list is emptied after the loop so a second call removes nothing twice.
        _marcadoresTracaoVao.Clear();
    }

    /// <summary>Draws a catenary skin on rompimentoCanvas showing tension separation.</summary>

    public void DesenharRompimento(ResultadoRompimento res, double distSeg, double progressivaOBST, double cotaOBST)
    {
        // Each call replaces the previous rupture drawing. _ultimoRompimento is reset so that, if
        // the catenary cannot be drawn, no DXF data from an earlier call remains.
        rompimentoCanvas.Children.Clear();
        _ultimoRompimento = null; // reset for this draw
        // Heights use this combined factor and horizontal positions use _escalaH alone, matching
        // DesenharMarcadorTracaoVao.
        double scale = _escalaH * _escalaV;
        var azul    = new SolidColorBrush(Color.FromRgb(0, 212, 255)); azul.Freeze();
        // pt-BR formatting gives labels a decimal comma, e.g. 3.456 prints as "3,46m".
        var pt      = CultureInfo.GetCultureInfo("pt-BR");

        // Draw catenary skin using the cable of the active tramo's critério
        double pesoCabo  = DesenharCatenaraRompimento(
                         res.Prog1, res.H1,
                         res.Prog2, res.H2,
                         res.TracaoRomp,
                         azul, scale);
        // Store DXF data for export
        if (pesoCabo > 0)
            _ultimoRompimento = new RompimentoDxfInfo(res, progressivaOBST, cotaOBST, distSeg, pesoCabo);

        // Vertical line at obstacle position (R1 and R2 heights)
        double cx = progressivaOBST * _escalaH;
        // cyT is the canvas Y of the obstacle point (R1); cyR2 is the canvas Y of the cable at the
        // obstacle (R2).
        double cyT = BaseYCanvas - (cotaOBST - _cotaMin) * scale;
        double cyR2 = BaseYCanvas - (res.CotaCaboObst - _cotaMin) * scale;

        var azul1w = new SolidColorBrush(Color.FromRgb(0, 212, 255)); azul1w.Freeze();
        var gold1  = new SolidColorBrush(Colors.Yellow);              gold1.Freeze();

        // The full set of marks is drawn only when res.Distancia exceeds distSeg. Example: cable
        // at 120, obstacle at 100, distSeg 6 puts the yellow triangle at cota 114 and labels DHO
        // as 14,00m.
        if (res.Distancia > distSeg)
        {
            // Linha vertical azul entre R1 e R2
            rompimentoCanvas.Children.Add(new Line { X1 = cx, Y1 = cyT, X2 = cx, Y2 = cyR2, Stroke = azul1w, StrokeThickness = 0.8 / _zoomFator });

            // Triângulos azuis nas duas alturas
            DrawTriangle(cyT, azul1w, false);
            DrawTriangle(cyR2, azul1w, false);

            // Triângulo amarelo na altura de segurança abaixo de R2
            double r2Y = BaseYCanvas - (res.CotaCaboObst - distSeg - _cotaMin) * scale;
            // The safety triangle sits distSeg below the cable height at the obstacle, not distSeg
            // above the obstacle.
            DrawTriangle(r2Y, gold1, true);

            // DHO label: 8px acima de R1
            double dhoVal = res.CotaCaboObst - cotaOBST - distSeg;
            // DHO here is cable height minus obstacle height minus distSeg. Labels sit 3.5
            // progressiva units right of the obstacle and 8 canvas units above their anchor.
            DrawLabel(dhoVal.ToString("F2", pt) + "m", (progressivaOBST + 3.5) * _escalaH, cyT - 8, azul1w);

            // DAO label: sempre em amarelo, 8px acima do triângulo de segurança
            DrawLabel(distSeg.ToString("F2", pt) + "m", (progressivaOBST + 3.5) * _escalaH, r2Y - 8, gold1);
        }
        else
        {
            // Sem ruptura: exibe só DHO em azul, 8px acima de R1
            double dho = res.Distancia;
            // In this branch the label shows res.Distancia as is, with no distSeg subtracted.
            DrawLabel(dho.ToString("F2", pt) + "m", (progressivaOBST + 3.5) * _escalaH, cyT - 8, azul1w);
        }
    }

    /// <summary>Catenary curve drawn on rompimentoCanvas (used for rompimento display).
    /// Returns the cable weight used, or 0 when nothing was drawn.</summary>
    private double DesenharCatenaraRompimento(double prog1, double h1, double prog2, double h2,
                                          double tracaoRomp, Brush cor, double scale)
    {
        // Returns 0 in three cases: no active tramo, a critério that fails to load, or a cable
        // missing from the catalog or with weight ≤ 0. DesenharRompimento reads 0 as "skip DXF
        // data".
        var tramo = GetTramoAtivo();
        if (tramo == null) return 0;

        // Get the critério cable weight
        var crit = CriterioService.Carregar(Globais.CaminhoProjetoAtivo, tramo.Criterio);
        if (crit == null) return 0;

        var cabos = CaboCatalogo.Carregar();
        // The critério's cable is matched by exact name, and the first catalog entry with that
        // name is used.
        var cabo = cabos.FirstOrDefault(c => c.Nome == crit.CaboSelecionado);
        if (cabo == null || cabo.Peso <= 0) return 0;
        // The catenary parameter is tension divided by weight per length; e.g. tracaoRomp 1500
        // with peso 0.5 gives 3000.
        double peso = cabo.Peso;

        // aKm = tracao / peso
        double aKm = tracaoRomp / peso;

        // Draw fresh catenary curve for rompimento using the actual critério
        DesenharCatenaraSpanToCanvas(rompimentoCanvas, prog1, h1, prog2, h2, aKm, cor, scale, null, 1.5);
        // Returning the weight lets the caller store it with the DXF info.
        return peso;
    }

    /// <summary>Draws a catenary span as a polyline on the given canvas.</summary>
    private void DesenharCatenaraSpanToCanvas(Canvas canvas, double prog1, double h1, double prog2, double h2,
                                                      double cCat, Brush cor, double scale,
                                                      DoubleCollection? dashArray = null, double thickness = 1.0)
    {
        // Spans may be uneven, so the curve's lowest point is found from dProg and dH rather than
        // assumed at mid-span.
        double dProg = prog2 - prog1;
        double dH   = h2 - h1;

        // Closed-form:
        // f = L/2 - c*asinh(dH/(2c*sinh(L/2c)))
        // c = tracao/peso (cCat); scale = _escalaH*_escalaV
        double arg    = Math.Sinh(dProg / (2 * cCat));
        // When sinh is near zero (a span of almost no length) bRaw is set to 0 instead of dividing
        // by zero; the vertex then falls at mid-span.
        double bRaw   = Math.Abs(arg) > 1e-12 ? dH / (2 * cCat * arg) : 0.0;
        // Math.Log(b + sqrt(b²+1)) is asinh(b), so f is the horizontal offset of the vertex from
        // prog1. With dH = 0, b is 0 and f = dProg/2.
        double f      = dProg / 2 - cCat * Math.Log(bRaw + Math.Sqrt(bRaw * bRaw + 1));
        // Subtracting cosh(f/c) makes y = 0 at t = 0, so the curve starts at h1. By the sinh
        // identity, y equals dH exactly at t = dProg.
        double hMin   = Math.Cosh(f / cCat);

        // Base Y in canvas coordinates for h1
        double baseY = BaseYCanvas - (h1 - _cotaMin) * scale;

        var poly = new Polyline { Stroke = cor, StrokeThickness = thickness };
        if (dashArray != null) poly.StrokeDashArray = dashArray;

        // 100 evaluation points; polyline for smooth curve
        for (int i = 0; i <= 100; i++)
        {
            // Example: level span of 100 with c 1000 gives f 50; at t 50, y = 1000·(1 −
            // cosh(0.05)) ≈ −1.25, a sag of 1.25 below h1.
            double t = dProg * i / 100.0;
            double y = cCat * (Math.Cosh((t - f) / cCat) - hMin);  // heights above h1
            // Negative y (sag) moves the point down on screen because canvas Y is subtracted from
            // baseY.
            poly.Points.Add(new Point((prog1 + t) * _escalaH, baseY - y * scale));
        }
        canvas.Children.Add(poly);
    }

    // ============================================================

    //  CRUD  ESTRUTURA  (Deletar, Atualizar, Mover)

    // ============================================================

    public void DeletarEstrutura(EstruturaLocada est, TramoLocado tramo)
    {
        // List.Remove drops the first matching entry. The overrides are cleared and the tramo is
        // saved even when est was not in the list.
        tramo.Estruturas.Remove(est);

        // Deletar: limpa TODOS os overrides da seção modificada para forçar
        // recálculo da catenária no DesenharEstruturas.
        tramo.TracaoManualOverride      = null;
        tramo.TracaoManualOverrideCirc2  = null;
        tramo.TracaoManualOverridePR1    = null;
        tramo.TracaoManualOverridePR2    = null;

        // The whole tramo is written again, together with all of its critérios.
        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramo.NomeTramo,
            tramo.Criterio,
            tramo.Estruturas,
            tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2);

        DesenharEstruturas();
        SetStatus($"Estrutura {est.Numero} ({est.Tipo}) deletada do tramo \"{tramo.NomeTramo}\".");
    }

    // ----------------------------------------------------------

    //  Atualizar estrutura: substitui in-place e redesenha

    // ----------------------------------------------------------

    public void AtualizarEstrutura(EstruturaLocada estAntiga, EstruturaLocada estNova, TramoLocado tramo)
    {
        // An unknown estAntiga ends the call with nothing saved or redrawn. The replacement keeps
        // the old slot and is not re-sorted by progressiva.
        int idx = tramo.Estruturas.IndexOf(estAntiga);
        if (idx < 0) return;
        tramo.Estruturas[idx] = estNova;

        // Atualizar: limpa overrides para forçar recálculo.
        tramo.TracaoManualOverride      = null;
        tramo.TracaoManualOverrideCirc2  = null;
        tramo.TracaoManualOverridePR1    = null;
        tramo.TracaoManualOverridePR2    = null;

        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramo.NomeTramo,
            tramo.Criterio,
            tramo.Estruturas,
            tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2);

        DesenharEstruturas();
        SetStatus($"Estrutura {estNova.Numero} ({estNova.Tipo}) atualizada.");
    }

    // ----------------------------------------------------------

    //  Mover estrutura: recalcula UTM e redesenha

    // ----------------------------------------------------------

    public void EntrarModoMoverEstrutura(EstruturaLocada est, TramoLocado tramo)
    {
        // Both fields are set first because MoverEstruturaParaPonto reads them. They are cleared
        // on cancel, on invalid input and after a numeric move, but stay set for the MoverPick2
        // click.
        _estruturaMoverOrigem = est;
        _tramoMoverOrigem     = tramo;

        // Pedimos o delta em metros OU o usuário clica no perfil para escolher a nova posição
        var dlg = new InputDialog(
            "Mover Estrutura",
            $"Deslocamento da estrutura {est.Numero} em metros " +
            $"(positivo = à vante, negativo = à ré).\n" +
            $"Deixe em branco e clique em OK para posicionar manualmente no perfil.",
            "") { Owner = this };

        if (dlg.ShowDialog() != true)
        {
            _estruturaMoverOrigem = null;
            _tramoMoverOrigem     = null;
            SetStatus("Movimentação cancelada.");
            return;
        }

        string entrada = dlg.Valor;
        // Blank input switches to MoverPick2 and keeps the origin fields so the later profile
        // click can complete the move.
        if (string.IsNullOrWhiteSpace(entrada))
        {
            // Deixa para o usuário clicar o novo ponto no perfil (MoverPick2)
            _toolAtual = CadTool.MoverPick2;
            cadBorder.Cursor = Cursors.Cross;
            AtualizarBotoesToolbar();
            SetStatus($"Clique na nova posição da estrutura {est.Numero} no perfil do terreno.");
            return;
        }

        // Replacing the comma lets "10,5" parse as 10.5 under the invariant culture.
        if (!double.TryParse(entrada.Replace(',', '.'),
                             System.Globalization.NumberStyles.Any,
                             System.Globalization.CultureInfo.InvariantCulture,
                             out double delta))
        {
            MessageBox.Show("Valor inválido. Informe um número (ex.: 10 ou -10).",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            _estruturaMoverOrigem = null;
            _tramoMoverOrigem     = null;
            return;
        }

        // Calcula nova progressiva
        double novaProgressiva = est.Progressiva + delta;
        // Without a profile the new progressiva is not clamped. With one, 95 + 10 on a 100-long
        // profile becomes 100.
        if (_perfilAtual != null)
            novaProgressiva = Math.Clamp(novaProgressiva, 0, _perfilAtual.ExtensaoTotal);

        // Busca a cota do terreno mais próxima da nova progressiva
        double novaCota = _perfilAtual?.Pontos
            .MinBy(p => Math.Abs(p.Progressiva - novaProgressiva))?.Cota ?? est.CotaTerreno;

        // The cota comes from the nearest profile vertex, not an interpolation. With no profile
        // the structure keeps its old terrain cota.
        MoverEstruturaParaPonto(novaProgressiva, novaCota);
        _estruturaMoverOrigem = null;
        _tramoMoverOrigem     = null;
    }

    private void MoverEstruturaParaPonto(double novaProgressiva, double novaCota)
    {
        // Without both origin fields the move is skipped silently.
        if (_estruturaMoverOrigem == null || _tramoMoverOrigem == null) return;

        // The structure object is changed in place, so the tramo list sees the new values without
        // reinsertion; the list order is not re-sorted here.
        _estruturaMoverOrigem.Progressiva = novaProgressiva;
        _estruturaMoverOrigem.CotaTerreno = novaCota;

        // Recalcula UTM por interpolação no perfil
        if (_perfilAtual != null)
        {
            // UTM is recomputed only when a profile exists; otherwise the old coordinates stay.
            var (utmX, utmY) = InterpolateUtm(novaProgressiva);
            _estruturaMoverOrigem.UtmX = utmX;
            _estruturaMoverOrigem.UtmY = utmY;
        }

        // Recalcula catenária do tramo inteiro
        _tramoMoverOrigem.TracaoManualOverride      = null;
        _tramoMoverOrigem.TracaoManualOverrideCirc2  = null;
        _tramoMoverOrigem.TracaoManualOverridePR1    = null;
        _tramoMoverOrigem.TracaoManualOverridePR2    = null;

        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            _tramoMoverOrigem.NomeTramo,
            _tramoMoverOrigem.Criterio,
            _tramoMoverOrigem.Estruturas,
            _tramoMoverOrigem.CriterioPR1, _tramoMoverOrigem.CriterioPR2, _tramoMoverOrigem.CriterioCirc2);

        DesenharEstruturas();
        SetStatus($"Estrutura {_estruturaMoverOrigem.Numero} movida para Prog. {novaProgressiva:F1} m.");
    }

    // ============================================================

    //  CRUD TRAMO  (Renumerar, Desmembrar, Unir)

    // ============================================================

    // ----------------------------------------------------------

    //  Renumerar: reatribui números a todas as estruturas do tramo

    // ----------------------------------------------------------

    public void RenumerarTramo(TramoLocado tramo, int inicioNum)
    {
        // Numbers follow progressiva order, but the tramo's own list keeps its order. Example:
        // inicioNum 10 with three structures gives 10, 11, 12, and _numEstrAtual becomes 13 if
        // this is the active tramo.
        var sorted = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
        for (int i = 0; i < sorted.Count; i++)
            sorted[i].Numero = inicioNum + i;

        // Atualiza contador de estruturas do tramo ativo
        if (tramo.NomeTramo == _tramoAtual)
            _numEstrAtual = inicioNum + sorted.Count;

        // Renumerar: limpa overrides para forçar recálculo da catenária
        tramo.TracaoManualOverride      = null;
        tramo.TracaoManualOverrideCirc2  = null;
        tramo.TracaoManualOverridePR1    = null;
        tramo.TracaoManualOverridePR2    = null;

        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramo.NomeTramo,
            tramo.Criterio,
            tramo.Estruturas,
            tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2);
        DesenharEstruturas();
        SetStatus($"Tramo \"{tramo.NomeTramo}\" renumerado a partir de {inicioNum}.");
    }

    // ----------------------------------------------------------

    //  Desmembrar: quebra o tramo em dois a partir da estrutura escolhida

    // ----------------------------------------------------------

    public void DesmembrarTramo(TramoLocado tramo, EstruturaLocada estruturaSplit)
    {
        var sorted = tramo.Estruturas.OrderBy(e => e.Progressiva).ToList();
        // Only a middle structure is accepted: with five sorted structures, idxDivisao must be 1
        // to 3. A structure not in the tramo gives −1 and is rejected too.
        int idxDivisao = sorted.IndexOf(estruturaSplit);
        if (idxDivisao <= 0 || idxDivisao >= sorted.Count - 1)
        {
            MessageBox.Show("Escolha uma estrutura intermediária do tramo — não pode ser a primeira nem a última.",
                "Desmembrar Tramo", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var confirm = MessageBox.Show(
            $"Quebrar o tramo \"{tramo.NomeTramo}\" em dois, a partir da estrutura {estruturaSplit.Numero}?\n\n" +
            $"A estrutura {estruturaSplit.Numero} ficará sendo a última do tramo à ré " +
            $"(que mantém o nome \"{tramo.NomeTramo}\") e também a primeira de um novo tramo à vante.",
            "Desmembrar Tramo", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (confirm != MessageBoxResult.Yes) return;

        var dlgNome = new InputDialog("Desmembrar Tramo", "Nome do novo tramo (à vante da estrutura escolhida):", "") { Owner = this };
        if (dlgNome.ShowDialog() != true) return;
        string novoNome = dlgNome.Valor;
        if (string.IsNullOrWhiteSpace(novoNome))
        {
            MessageBox.Show("Informe um nome válido para o novo tramo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Names are compared without case against the tramos in memory only.
        if (_tramosLocados.Any(t => t.NomeTramo.Equals(novoNome, StringComparison.OrdinalIgnoreCase)))
        {
            MessageBox.Show("Já existe um tramo com esse nome.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Split at E3 of E1–E5 (index 2): A = E1, E2, E3 and B = clone(E3), E4, E5. The clone
        // means later edits to the shared tower in one tramo do not change the other.
        var listaA = sorted.Take(idxDivisao + 1).ToList();
        var listaB = new List<EstruturaLocada> { ClonarEstrutura(estruturaSplit) };
        listaB.AddRange(sorted.Skip(idxDivisao + 1));

        // The tramo gets a new sorted list, so any reference to the old list, such as
        // _estruturasLocadas, must be re-pointed.
        tramo.Estruturas = listaA;
        tramo.TracaoManualOverride      = null;
        tramo.TracaoManualOverrideCirc2  = null;
        tramo.TracaoManualOverridePR1    = null;
        tramo.TracaoManualOverridePR2    = null;

        var novo = new TramoLocado
        {
            NomeTramo      = novoNome,
            Criterio       = tramo.Criterio,
            CriterioPR1    = tramo.CriterioPR1,
            CriterioPR2    = tramo.CriterioPR2,
            CriterioCirc2  = tramo.CriterioCirc2,
            Estruturas     = listaB,
        };
        _tramosLocados.Add(novo);

        // Both tramos are saved: the back one under its old name, the new one under novoNome.
        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramo.NomeTramo, tramo.Criterio, tramo.Estruturas,
            tramo.CriterioPR1, tramo.CriterioPR2, tramo.CriterioCirc2);
        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            novo.NomeTramo, novo.Criterio, novo.Estruturas,
            novo.CriterioPR1, novo.CriterioPR2, novo.CriterioCirc2);

        if (_tramoAtual == tramo.NomeTramo)
        {
            // The active structure list is re-pointed to the new list object; the next number is
            // the highest number plus 1, or 1 if the list is empty.
            _estruturasLocadas = tramo.Estruturas;
            _numEstrAtual      = _estruturasLocadas.Count > 0
                ? _estruturasLocadas.Max(e => e.Numero) + 1 : 1;
        }
        // The edit bar may not exist, so its tramo list is refreshed only when it does.
        _barraEdicao?.AtualizarListaTramos();
        DesenharEstruturas();
        SetStatus($"Tramo \"{tramo.NomeTramo}\" desmembrado — novo tramo \"{novo.NomeTramo}\" " +
            $"criado a partir da estrutura {estruturaSplit.Numero}.");
    }

    // ----------------------------------------------------------

    //  Unir: une dois tramos adjacentes (última de A == primeira de B)

    // ----------------------------------------------------------

    public void UnirTramos(TramoLocado tramoA, TramoLocado tramoB)
    {
        // Passing the same tramo twice is rejected before any sorting.
        if (ReferenceEquals(tramoA, tramoB))
        {
            MessageBox.Show("Selecione um tramo diferente do tramo ativo para unir.",
                "Unir Tramos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (tramoA.Estruturas.Count == 0 || tramoB.Estruturas.Count == 0)
        {
            MessageBox.Show("Os dois tramos precisam ter estruturas locadas.",
                "Unir Tramos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var sortedA = tramoA.Estruturas.OrderBy(e => e.Progressiva).ToList();
        var sortedB = tramoB.Estruturas.OrderBy(e => e.Progressiva).ToList();

        TramoLocado tramoA1, tramoB1;
        List<EstruturaLocada> ordA1, ordB1;
        // Adjacency allows 0.5 progressiva units of gap. A's end against B's start is tested
        // first, then the reverse, so tramoA1 is always the one behind. Example: A ends at 1200.2
        // and B starts at 1200.0 → A stays first.
        if (Math.Abs(sortedA[sortedA.Count - 1].Progressiva - sortedB[0].Progressiva) < 0.5)
        {
            tramoA1 = tramoA; ordA1 = sortedA; tramoB1 = tramoB; ordB1 = sortedB;
        }
        else if (Math.Abs(sortedB[sortedB.Count - 1].Progressiva - sortedA[0].Progressiva) < 0.5)
        {
            tramoA1 = tramoB; ordA1 = sortedB; tramoB1 = tramoA; ordB1 = sortedA;
        }
        else
        {
            MessageBox.Show(
                "Os tramos selecionados não são adjacentes — a última estrutura de um precisa coincidir " +
                "com a primeira do outro (torre compartilhada).",
                "Unir Tramos", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var confirm = MessageBox.Show(
            $"Unir os tramos \"{tramoA.NomeTramo}\" e \"{tramoB.NomeTramo}\" em um único tramo?\n\n" +
            $"O resultado manterá o nome \"{tramoA1.NomeTramo}\" (tramo à ré) e o tramo " +
            $"\"{tramoB1.NomeTramo}\" será descartado.",
            "Unir Tramos", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (confirm != MessageBoxResult.Yes) return;

        var listaFinal = new List<EstruturaLocada>(ordA1);
        // B's first structure is the shared tower, so it is skipped and A's copy, with its number
        // and data, is kept.
        listaFinal.AddRange(ordB1.Skip(1));

        tramoA1.Estruturas = listaFinal;
        tramoA1.TracaoManualOverride      = null;
        tramoA1.TracaoManualOverrideCirc2  = null;
        tramoA1.TracaoManualOverridePR1    = null;
        tramoA1.TracaoManualOverridePR2    = null;

        // B is removed from memory and its saved record deleted before A is saved with the merged
        // list.
        _tramosLocados.Remove(tramoB1);
        PlotacaoService.Excluir(CaminhoTramosAtivo, tramoB1.NomeTramo);

        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramoA1.NomeTramo, tramoA1.Criterio, tramoA1.Estruturas,
            tramoA1.CriterioPR1, tramoA1.CriterioPR2, tramoA1.CriterioCirc2);

        // If either tramo was active, the active state moves to the merged tramo, and the next
        // number is recomputed as in DesmembrarTramo.
        if (_tramoAtual == tramoA1.NomeTramo || _tramoAtual == tramoB1.NomeTramo)
        {
            _tramoAtual        = tramoA1.NomeTramo;
            _criterioTramo     = tramoA1.Criterio;
            _estruturasLocadas = tramoA1.Estruturas;
            _numEstrAtual      = _estruturasLocadas.Count > 0
                ? _estruturasLocadas.Max(e => e.Numero) + 1 : 1;
            lblTramoAtivoVal.Text = _tramoAtual;
        }
        _barraEdicao?.AtualizarListaTramos();
        DesenharEstruturas();
        SetStatus($"Tramos unidos em \"{tramoA1.NomeTramo}\" — \"{tramoB1.NomeTramo}\" descartado.");
    }

    // Clona uma estrutura preservando todos os campos.
    internal static EstruturaLocada ClonarEstrutura(EstruturaLocada e) => new()
    {
        Numero               = e.Numero,
        Tipo                 = e.Tipo,
        AlturaUtil           = e.AlturaUtil,
        DistF3PR2            = e.DistF3PR2,
        DistF3PR1            = e.DistF3PR1,
        DistF2F3             = e.DistF2F3,
        DistF1F2             = e.DistF1F2,
        DistLateralPR2PR3    = e.DistLateralPR2PR3,
        DistLateralFase3     = e.DistLateralFase3,
        DistLateralFase2     = e.DistLateralFase2,
        DistLateralFase1     = e.DistLateralFase1,
        Progressiva          = e.Progressiva,
        CotaTerreno          = e.CotaTerreno,
        UtmX                 = e.UtmX,
        UtmY                 = e.UtmY,
        AlturaTotalPoste     = e.AlturaTotalPoste,
        CargaPoste           = e.CargaPoste,
        ComprimentoIsolador  = e.ComprimentoIsolador,
        CircuitoDuplo        = e.CircuitoDuplo,
    };

    /// <summary>Wrapper público para redraw — usado por BarraEdicaoWindow para recalcular catenária.</summary>
    public void RedesenharTudo()
    {
        // Only redraws: nothing is saved and the overrides are left as they are.
        DesenharEstruturas();
    }

    // ----------------------------------------------------------

    //  Atualizar critério(s) de cabo(s) de todo um tramo

    // ----------------------------------------------------------

    public void AtualizarCriteriosTramo(TramoLocado tramo, string criterio,
                                         string critPR1, string critPR2, string critCirc2 = "")
    {
        // critCirc2 defaults to "", so callers that omit it clear the second-circuit critério and
        // save it empty.
        tramo.Criterio     = criterio;
        tramo.CriterioCirc2 = critCirc2;
        tramo.CriterioPR1  = critPR1;
        tramo.CriterioPR2  = critPR2;

        tramo.TracaoManualOverride      = null;
        tramo.TracaoManualOverrideCirc2  = null;
        tramo.TracaoManualOverridePR1    = null;
        tramo.TracaoManualOverridePR2    = null;

        // The saved values are the parameters, which match what was just assigned to the tramo.
        PlotacaoService.Salvar(
            CaminhoTramosAtivo,
            tramo.NomeTramo, criterio,
            tramo.Estruturas,
            critPR1, critPR2, critCirc2);

        DesenharEstruturas();
        SetStatus($"Critérios do tramo \"{tramo.NomeTramo}\" atualizados.");
    }

    private bool EncontrarEstruturaMaisProxima(double canvasX, out EstruturaLocada? est, out TramoLocado? tramo,
        TramoLocado? tramoFiltro = null)
    {
        // Matching uses the X distance alone. tol starts at 30/_zoomFator (15 at zoom 2) and
        // shrinks to each better distance, so the closest structure within range wins and ties
        // keep the first found.
        est  = null; tramo = null;
        double tol = 30.0 / _zoomFator;

        // The cast gives the conditional expression a common type; a non-null filter searches only
        // that tramo.
        var tramosAlvo = tramoFiltro == null ? _tramosLocados : (IEnumerable<TramoLocado>)new[] { tramoFiltro };

        foreach (var t in tramosAlvo)
        foreach (var e in t.Estruturas)
        {
            double d = Math.Abs(e.Progressiva * _escalaH - canvasX);
            if (d < tol) { tol = d; est = e; tramo = t; }
        }
        return est != null;
    }

    private bool EncontrarTramoNaPosicao(double canvasX, out TramoLocado? tramo,
        TramoLocado? excluir = null)
    {
        tramo = null;
        // Two passes: first the nearest structure within tolerance, then the first tramo whose
        // progressiva range contains the click. A shared tower at equal distance resolves to the
        // tramo that comes first in _tramosLocados.
        double tol = 30.0 / _zoomFator;

        // Primeiro: verificar se clicou em uma estrutura específica
        foreach (var t in _tramosLocados)
        {
            // excluir skips one tramo by reference in both passes.
            if (excluir != null && ReferenceEquals(t, excluir)) continue;
            foreach (var e in t.Estruturas)
            {
                double d = Math.Abs(e.Progressiva * _escalaH - canvasX);
                if (d < tol) { tol = d; tramo = t; }
            }
        }

        // Segundo: verificar se o canvasX cai dentro do range de qualquer tramo
        if (tramo == null)
        {
            foreach (var t in _tramosLocados)
            {
                if (excluir != null && ReferenceEquals(t, excluir)) continue;
                // Empty tramos are skipped because Min and Max throw on an empty sequence.
                if (t.Estruturas.Count == 0) continue;

                double progMin = t.Estruturas.Min(e => e.Progressiva) * _escalaH;
                double progMax = t.Estruturas.Max(e => e.Progressiva) * _escalaH;

                if (canvasX >= progMin && canvasX <= progMax)
                {
                    tramo = t;
                    // The range pass returns at the first containing tramo, so with overlapping
                    // ranges list order decides.
                    return true;
                }
            }
        }

        return tramo != null;
    }

}
