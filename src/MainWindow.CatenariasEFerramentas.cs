/*
 * Draws the profile view onto WPF canvases and hosts the toolbar handlers that open the
 * calculation tools. Drawing maps progressiva to canvas x with _escalaH, and maps elevation to
 * canvas y as BaseYCanvas minus (cota − _cotaMin) times _escalaH·_escalaV, so higher ground sits
 * higher on screen. The structure drawing and both catenary routines add up the same structure
 * heights (terrain, AlturaUtil, phase distances, shield-wire offsets), so the curves meet the
 * points drawn on each structure. Export, summary and section handlers share _tramosLocados,
 * _perfilAtual and Globais.CaminhoProjetoAtivo. They merge all tramos with LocacaoService.Mesclar
 * and validate the result before using it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalsaFen;

public partial class MainWindow : Window
{
    /// <summary>
    /// Draws clearance curves for each pair of consecutive structures in the sorted list, using the
    /// one catenary parameter c for every span. Each curve starts at CotaTerreno + AlturaUtil at
    /// each end and is lowered by the soil distance (red, long dashes) or the vegetation distance
    /// (green, short dashes). Example: terrain 100, AlturaUtil 12 and a soil distance of 6 give a
    /// curve that starts at 106 on that structure.
    /// </summary>
    private void DesenharCatenarasVerificacao(List<EstruturaLocada> sorted, double c, bool somenteCircuitoDuplo = false)
    {
        // A single structure forms no span, so nothing is drawn.
        if (sorted.Count < 2) return;
        // The vertical factor multiplies the horizontal scale, so _escalaV works as a vertical
        // exaggeration on top of it.
        double escala = _escalaH * _escalaV;

        // Empty or unparseable text gives 0, and the checks below then skip that curve completely.
        double distSolo = ParsearMetros(txtDistCaboSolo.Text);
        double distMata = ParsearMetros(txtDistCaboMata.Text);
        var brushSolo = new SolidColorBrush(Colors.Red);
        var brushMata = new SolidColorBrush(Colors.Green);
        var dashSolo = new DoubleCollection { 6, 3 };
        var dashMata = new DoubleCollection { 2, 3 };

        for (int i = 0; i < sorted.Count - 1; i++)
        {
            var anc  = sorted[i];
            var pon  = sorted[i + 1];
            // In double-circuit mode a span is drawn only when both of its end structures are
            // flagged CircuitoDuplo.
            if (somenteCircuitoDuplo && !(anc.CircuitoDuplo && pon.CircuitoDuplo)) continue;
            // This is the same height DesenharEstrutura uses for its top point (yTopo).
            double yf3Anc = anc.CotaTerreno + anc.AlturaUtil;
            double yf3Pon = pon.CotaTerreno + pon.AlturaUtil;

            if (distSolo > 0)
                DesenharCatenaraSpan(anc.Progressiva, yf3Anc - distSolo,
                                     pon.Progressiva, yf3Pon - distSolo,
                                     c, brushSolo, escala, dashSolo, 0.8);
            if (distMata > 0)
                DesenharCatenaraSpan(anc.Progressiva, yf3Anc - distMata,
                                     pon.Progressiva, yf3Pon - distMata,
                                     c, brushMata, escala, dashMata, 0.8);
        }
    }

    /// <summary>
    /// Accepts either comma or dot as the decimal separator by turning commas into dots before an
    /// invariant-culture parse, so "6,5" becomes 6.5. Empty or invalid input returns 0.
    /// </summary>
    private static double ParsearMetros(string texto)
    {
        if (string.IsNullOrWhiteSpace(texto)) return 0;
        return double.TryParse(texto.Replace(',', '.'), System.Globalization.NumberStyles.Any,
               System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;
    }

    /// <summary>
    /// Returns padrao when the text is null, does not parse, or parses to zero or a negative value,
    /// so a configured size can never be non-positive.
    /// </summary>
    private static double ParsearFonteConfig(string? texto, double padrao)
    {
        return double.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out double valor) && valor > 0
            ? valor
            : padrao;
    }

    /// <summary>
    /// PR1 and PR2 are drawn independently, each only when its criterion name is set, and each can
    /// carry its own manual tension.
    /// </summary>
    private void DesenharCatenarasPararaios(List<EstruturaLocada> sorted, TramoLocado tramo)
    {
        if (!string.IsNullOrEmpty(tramo.CriterioPR1))
            DesenharCatenariaPararaios(sorted, tramo, tramo.CriterioPR1, true, tramo.TracaoManualOverridePR1);
        if (!string.IsNullOrEmpty(tramo.CriterioPR2))
            DesenharCatenariaPararaios(sorted, tramo, tramo.CriterioPR2, false, tramo.TracaoManualOverridePR2);
    }

    /// <summary>
    /// Draws one shield wire span by span and marks its signal spheres on the curve. The catenary
    /// parameter is tension divided by cable weight. For example, 1200 / 0.4 gives c = 3000. The
    /// end heights add the phase distances and the PR offset to the top height, matching yPR1/yPR2
    /// in DesenharEstrutura.
    /// </summary>
    private void DesenharCatenariaPararaios(List<EstruturaLocada> sorted, TramoLocado tramo, string criterioNome, bool isPR1, double? tracaoManualOverride)
    {
        if (sorted.Count < 2) return;

        // Extrai parâmetros do critério: tração base e peso do cabo
        var (trac, pesoCabo) = CarregarDadosParaCatenaria(sorted, criterioNome);
        // A manual override, when present, replaces the criterion's tension; the cable weight
        // still comes from the criterion.
        double tracaoEfetiva = tracaoManualOverride ?? trac;
        // Guards the division below: a zero or negative tension or weight would give an infinite
        // or inverted curve, so nothing is drawn.
        if (tracaoEfetiva <= 0 || pesoCabo <= 0) return;

        double c = tracaoEfetiva / pesoCabo;
        double escala = _escalaH * _escalaV;
        var brush = new SolidColorBrush(isPR1 ? CorPararaios1 : CorPararaios2);
        var brushEsfera = new SolidColorBrush(Colors.Orange);

        // Desenha catenária de span em span diretamente (sem gap)
        var esferas = isPR1 ? tramo.EsferasPR1 : tramo.EsferasPR2;
        // Each span is drawn between the exact attachment points of its two structures, so
        // neighbouring spans share an endpoint and join without a gap.
        for (int i = 0; i < sorted.Count - 1; i++)
        {
            var anc = sorted[i];
            var pon = sorted[i + 1];
            double ypefAnc = anc.CotaTerreno + anc.AlturaUtil + anc.DistF1F2 + anc.DistF2F3
                + (isPR1 ? anc.OffsetPR1DoCaboF3 : anc.OffsetPR2DoCaboF3);
            double ypefPon = pon.CotaTerreno + pon.AlturaUtil + pon.DistF1F2 + pon.DistF2F3
                + (isPR1 ? pon.OffsetPR1DoCaboF3 : pon.OffsetPR2DoCaboF3);
            DesenharCatenaraSpan(anc.Progressiva, ypefAnc,
                                 pon.Progressiva, ypefPon,
                                 c, brush, escala);

            // Bolas de sinalização entre o span atual
            foreach (var esf in esferas)
            {
                // The bounds are inclusive, so a sphere whose progressiva equals a structure's
                // progressiva falls inside both neighbouring spans.
                if (esf.Progressiva < anc.Progressiva || esf.Progressiva > pon.Progressiva) continue;
                // The sphere's height is read from the same catenary that was just drawn for this
                // span, so the ball sits on the drawn line.
                double y = CotaNaCatenaria(anc.Progressiva, ypefAnc,
                                           pon.Progressiva, ypefPon, c, esf.Progressiva);
                double sx = esf.Progressiva * _escalaH;
                // Canvas y grows downward, so the height above _cotaMin is subtracted from the
                // base. Example: cota 120, _cotaMin 100 and escala 2 place the ball 40 px above
                // BaseYCanvas.
                double sy = BaseYCanvas - (y - _cotaMin) * escala;
                var ball = new Ellipse { Width = 10, Height = 10, Fill = brushEsfera,
                                         Stroke = Brushes.Black, StrokeThickness = 0.3 };
                // Shifting by half of the 10 px diameter centres the ball on the point.
                Canvas.SetLeft(ball, sx - 5);
                Canvas.SetTop(ball, sy - 5);
                estruturasCanvas.Children.Add(ball);
            }
        }
    }

    /// <summary>
    /// Returns half the sum of the spans on each side of structure idx. Example: progressivas 0,
    /// 100 and 250 give (100 + 150) / 2 = 125 for idx 1. An end structure has only one neighbour,
    /// so idx 0 gives 100 / 2 = 50, and a single-element list gives 0.
    /// </summary>
    internal static double CalcularVaoMedio(List<EstruturaLocada> sorted, int idx)
    {
        double soma = 0;
        if (idx > 0)               soma += sorted[idx].Progressiva - sorted[idx - 1].Progressiva;
        if (idx < sorted.Count - 1) soma += sorted[idx + 1].Progressiva - sorted[idx].Progressiva;
        return soma / 2.0;
    }

    /// <summary>
    /// Draws one structure as a vertical stack of points measured upward from its terrain
    /// elevation, then stacks the configured text labels beside it. When vaoMedio is not passed it
    /// defaults to 0, so it prints as "0,00". The gravity spans default to NaN and print the
    /// "XX,XX" placeholder instead.
    /// </summary>
    private void DesenharEstrutura(EstruturaLocada est, double vaoMedio = 0, double vaoGravante = double.NaN, double vaoGravanteTemp = double.NaN)
    {
        // Places a 2.5 px dot centred on the point by offsetting it by half its size.
        void AddCircle(double es, double hm, SolidColorBrush brush)
        {
            var dot = new Ellipse { Width = 2.5, Height = 2.5, Fill = brush };
            Canvas.SetLeft(dot, es - 1.25);
            Canvas.SetTop(dot, hm - 1.25);
            AdicionarEstrutura(dot);
        }
        double escala = _escalaH * _escalaV;
        double x  = est.Progressiva * _escalaH;
        // Each level is found by subtracting the scaled height from the level below, because
        // canvas y decreases upward. Both PR offsets are measured from the yF2 level.
        double yTerreno = BaseYCanvas - (est.CotaTerreno - _cotaMin) * escala;
        double yTopo    = yTerreno - est.AlturaUtil * escala;
        double yF1 = yTopo - est.DistF1F2 * escala;
        double yF2 = yF1  - est.DistF2F3 * escala;
        double yPR1 = yF2 - est.OffsetPR1DoCaboF3 * escala;
        double yPR2 = yF2 - est.OffsetPR2DoCaboF3 * escala;

        var brushEst  = new SolidColorBrush(CorEstrutura);
        var brushText = new SolidColorBrush(CorTextos);
        var brushCond = new SolidColorBrush(CorCondutor);
        var brushF1   = new SolidColorBrush(CorFase1);
        var brushF2   = new SolidColorBrush(CorFase2);
        var brushF3   = new SolidColorBrush(CorFase3);
        var brushPR1  = new SolidColorBrush(CorPararaios1);
        var brushPR2  = new SolidColorBrush(CorPararaios2);

        // Linha vertical: terreno → topo
        var vTerreno = new Line { X1 = x, Y1 = yTerreno, X2 = x, Y2 = yTopo, Stroke = brushEst, StrokeThickness = 1.5 };
        AdicionarEstrutura(vTerreno);

        // Haste do topo até F3 (condutores)
        var hasteF3 = new Line { X1 = x, Y1 = yTopo, X2 = x, Y2 = yF2, Stroke = brushCond, StrokeThickness = 1.0 };
        AdicionarEstrutura(hasteF3);

        // Condutores F1, F2, F3 no eixo da estrutura
        AddCircle(x, yTopo, brushF1);
        AddCircle(x, yF1, brushF2);
        AddCircle(x, yF2, brushF3);

        // Haste PR1 a partir de F3
        var hastePR1 = new Line { X1 = x, Y1 = yF2, X2 = x, Y2 = yPR1, Stroke = brushPR1, StrokeThickness = 1.0 };
        AdicionarEstrutura(hastePR1);
        AddCircle(x, yPR1, brushPR1);

        // Haste PR2 a partir de F3
        var hastePR2 = new Line { X1 = x, Y1 = yF2, X2 = x, Y2 = yPR2, Stroke = brushPR2, StrokeThickness = 1.0 };
        AdicionarEstrutura(hastePR2);
        AddCircle(x, yPR2, brushPR2);

        // Textos rotacionados -90°, lendo de baixo para cima, empilhados da esquerda para direita
        double yBottom = Math.Min(yPR1, yPR2);
        var ci = CultureInfo.GetCultureInfo("pt-BR");
        // Font size falls back to 7, and line spacing falls back to the font size plus 3.
        double fontSize = ParsearFonteConfig(_cfgTexto.TamanhoFontePerfil, 7);
        double espacamento = ParsearFonteConfig(_cfgTexto.EspacamentoLinhasPerfil, fontSize + 3);
        string vgStr  = double.IsNaN(vaoGravante)     ? "XX,XX" : vaoGravante.ToString("F2", ci);
        string vmStr  = double.IsNaN(vaoMedio)        ? "XX,XX" : vaoMedio.ToString("F2", ci);
        string vgTStr = double.IsNaN(vaoGravanteTemp) ? "XX,XX" : vaoGravanteTemp.ToString("F2", ci);
        // The reference temperature is shown in the VG(...) label so that the
        // temperature-dependent gravity span can be told apart from the plain one.
        string vgTRef = TemperaturaVaoGravanteConfig().ToString("0.##", ci);

        var linhas = new List<string>();
        var primeiraParte = new List<string>();
        if (_cfgTexto.MostrarNumero) primeiraParte.Add(est.Numero.ToString());
        if (_cfgTexto.MostrarTipo) primeiraParte.Add(est.Tipo);
        // Number and type are joined by a space, then joined with Hu and total height by " - ",
        // and the load is added after " / ". Example: "12 T - Hu=10,5 - 12 / 600".
        string linha1 = string.Join(" ", primeiraParte);
        if (!string.IsNullOrEmpty(linha1)) linhas.Add(linha1);
        if (_cfgTexto.MostrarAlturaUtil) linhas.Add($"Hu={est.AlturaUtil.ToString("0.##", ci)}");
        if (_cfgTexto.MostrarAlturaTotalPoste) linhas.Add(est.AlturaTotalPoste.ToString("0.##", ci));
        string linha2 = string.Join(" - ", linhas);
        if (_cfgTexto.MostrarCargaPoste)
        {
            string carga = est.CargaPoste.ToString("0.##", ci);
            linha2 = string.IsNullOrEmpty(linha2) ? carga : linha2 + " / " + carga;
        }
        var linhasTexto = new List<string>();
        if (!string.IsNullOrEmpty(linha2)) linhasTexto.Add(linha2);
        if (_cfgTexto.MostrarAlturaUtilLinha) linhasTexto.Add($"Hu= {est.AlturaUtil.ToString("0.##", ci)}");
        if (_cfgTexto.MostrarCoordX) linhasTexto.Add($"X= {est.UtmX.ToString("F3", ci)}");
        if (_cfgTexto.MostrarCoordY) linhasTexto.Add($"Y= {est.UtmY.ToString("F2", ci)}");
        if (_cfgTexto.MostrarCota) linhasTexto.Add($"Cota= {est.CotaTerreno.ToString("F2", ci)}");
        if (_cfgTexto.MostrarVaoMedio) linhasTexto.Add($"VM={vmStr}");
        if (_cfgTexto.MostrarVaoGravante) linhasTexto.Add($"VG={vgStr}");
        if (_cfgTexto.MostrarVaoGravanteTemp) linhasTexto.Add($"VG({vgTRef})={vgTStr}");
        for (int linhaIndex = 0; linhaIndex < linhasTexto.Count; linhaIndex++)
        {
            // fileira counts rows from the bottom, so in horizontal mode the first label goes
            // highest. With three labels, index 0 gets fileira 2 and sits three spacings above
            // yBottom − 6.
            int fileira = linhasTexto.Count - 1 - linhaIndex;
            var tb = new TextBlock { Text = linhasTexto[linhaIndex], Foreground = brushText, FontSize = fontSize };
            if (_cfgTexto.TextoVerticalPerfil)
            {
                // The rotation is applied about the block's top-left corner, so the text reads
                // upward from yBottom − 6, and each label becomes its own column, stepped right by
                // espacamento.
                tb.RenderTransform = new RotateTransform(-90);
                Canvas.SetLeft(tb, x + 3 + linhaIndex * espacamento);
                Canvas.SetTop(tb, yBottom - 6);
            }
            else
            {
                Canvas.SetLeft(tb, x + 3);
                Canvas.SetTop(tb, yBottom - 6 - (fileira + 1) * espacamento);
            }
            AdicionarEstrutura(tb);
        }
    }

    /// <summary>Interpola X,Y UTM para uma progressiva dentro do alinhamento.</summary>
    private (double utmX, double utmY) InterpolateUtm(double progressiva)
    {
        // Requires a loaded profile, since the null-forgiving access fails otherwise. The vertex
        // list is read in order and treated as ascending by progressiva.
        var verts = _perfilAtual!.Vertices;
        if (verts.Count == 0) return (0, 0);
        if (verts.Count == 1) return (verts[0].X, verts[0].Y);
        // Values outside the alignment are clamped to the first or last vertex instead of being
        // extrapolated.
        if (progressiva <= verts[0].Progressiva) return (verts[0].X, verts[0].Y);
        if (progressiva >= verts[^1].Progressiva) return (verts[^1].X, verts[^1].Y);

        for (int i = 0; i < verts.Count - 1; i++)
        {
            var a = verts[i];
            var b = verts[i + 1];
            if (progressiva >= a.Progressiva && progressiva <= b.Progressiva)
            {
                // t is the fraction along the bracketing segment. Example: vertices at
                // progressivas 0 → (100,200) and 50 → (200,200) give t = 0.5 at 25, which returns
                // (150,200).
                double t = (progressiva - a.Progressiva) / (b.Progressiva - a.Progressiva);
                return (a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
            }
        }
        // Reached only when no consecutive pair brackets the value.
        return (verts[^1].X, verts[^1].Y);
    }

    /// <summary>
    /// Draws a lateral terrain line as dashed segments using the cotaMin and baseY passed in, with
    /// the same combined vertical scale as the main profile.
    /// </summary>
    private void DesenharPerfilLateral(Canvas canvas, List<PontoTerrenoPerfil> pontos, Color cor, double cotaMin, double baseY)
    {
        if (pontos.Count < 2) return;

        var brush = new SolidColorBrush(cor);
        // One frozen brush and one dash collection are shared by every segment of this line.
        brush.Freeze();
        var dash = new DoubleCollection { 8, 4 };

        // Cada iteração desenha o trecho entre dois pontos; trechos sem dados válidos (gap > 3m)
        // simplesmente não são desenhados, criando a lacuna automaticamente
        for (int i = 0; i < pontos.Count - 1; i++)
        {
            var p1 = pontos[i];
            var p2 = pontos[i + 1];

            // Example: points at 10.0 and 14.5 are 4.5 apart, which is more than 3, so that
            // stretch is left blank.
            if (p2.Progressiva - p1.Progressiva > 3.0) continue; // lacuna: pula sem desenhar

            var line = new System.Windows.Shapes.Line
            {
                X1 = p1.Progressiva * _escalaH,
                Y1 = baseY - (p1.Cota - cotaMin) * _escalaH * _escalaV,
                X2 = p2.Progressiva * _escalaH,
                Y2 = baseY - (p2.Cota - cotaMin) * _escalaH * _escalaV,
                Stroke = brush,
                StrokeThickness = 0.7,
                StrokeDashArray = dash
            };
            canvas.Children.Add(line);
        }
    }

    /// <summary>Formata graus em dd°mm'ss" com direção E/D.</summary>
    private static string FormatarAnguloDMS(double graus)
    {
        // Only strictly positive angles are labelled "E"; zero and negative angles get "D".
        bool east = graus > 0;
        graus = Math.Abs(graus);
        int d = (int)graus;
        double resto1 = (graus - d) * 60.0;
        int m = (int)resto1;
        // Example: −45.2575 gives 45 degrees, 15.45 → 15 minutes and 0.45 × 60 = 27 seconds, so
        // "45°15'27\" D". Seconds are rounded, while degrees and minutes are truncated.
        double resto2 = (resto1 - m) * 60.0;
        int s = (int)Math.Round(resto2, 0);
        return $"{d}°{m:D2}'{s:F0}\" {(east ? "E" : "D")}";
    }

    private void btnExportar_Click(object sender, RoutedEventArgs e)
    {
        // Export is allowed when there is either located tramos or a loaded profile; only when
        // both are missing does it stop.
        if (_tramosLocados.Count == 0 && _perfilAtual == null)
        {
            SetStatus("Nenhum dado para exportar. Carregue um projeto primeiro.");
            return;
        }
        new ExportarDxfWindow(this).ShowDialog();
    }

    /// <summary>
    /// Returns the window's own list rather than a copy, so callers see and share later changes.
    /// </summary>
    public List<TramoLocado> GetTramosLocados() => _tramosLocados;

    /// <summary>
    /// Constrói as <see cref="EstruturaGlobal"/> a partir da locação atual (todos os tramos),
    /// já no formato usado pelo módulo de Seções (EstruturaDisponivelNomes/Progressiva/CotaTerreno/…).
    /// Retorna null e preenche <paramref name="mensagemErro"/> quando a locação está incompleta.
    /// </summary>
    public List<EstruturaGlobal>? ObterLocacaoParaSecoes(out string mensagemErro)
    {
        // Uses the same checks and merge as the location summary. Validation errors are joined one
        // per line into mensagemErro, and null is returned.
        mensagemErro = "";
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            mensagemErro = "Nenhum projeto carregado. Abra um projeto antes de carregar a tabela.";
            return null;
        }
        if (_tramosLocados.Count == 0)
        {
            mensagemErro = "Nenhum tramo encontrado. Crie ao menos um tramo com estruturas.";
            return null;
        }
        var ordenado = LocacaoService.Mesclar(_tramosLocados, Globais.CaminhoProjetoAtivo!);
        var val = ResumoLocacaoService.Validar(_tramosLocados, ordenado);
        if (val.Erros.Count > 0)
        {
            mensagemErro = string.Join("\n", val.Erros);
            return null;
        }
        return ordenado;
    }

    /// <summary>
    /// Retorna os vértices do alinhamento (FID, X, Y, Progressiva) na mesma ordem do perfil,
    /// para que a aba Seções possa avaliar seus critérios (ex.: intersecção com a caixa de proximidades).
    /// Null se não houver perfil carregado.
    /// </summary>
    public List<VerticeAlinhamento>? ObterVerticesAlinhamentoParaSecoes() => _perfilAtual?.Vertices;

    /// <summary>True se há um perfil (alinhamento) carregado na janela principal.</summary>
    public bool TemPerfilCarregado => _perfilAtual != null && _perfilAtual.Pontos.Count >= 2;

    /// <summary>
    /// Builds a new colour set on each call. Terrain is fixed to green regardless of the screen
    /// colour, and the obstacle table is loaded from the active project each time.
    /// </summary>
    public DxfCores GetDxfCores() => new DxfCores
    {
        Terreno      = Color.FromRgb(0, 224, 64),  // forçado verde para DXF
        LatEsq       = Colors.Red,
        LatDir       = Colors.Yellow,
        Estrutura    = CorEstrutura,
        Condutor     = CorCondutor,
        Fase1        = CorFase1,
        Fase2        = CorFase2,
        Fase3        = CorFase3,
        Pararraios1  = CorPararaios1,
        Pararraios2  = CorPararaios2,
        Solo         = Colors.Red,
        Mata         = Colors.Green,
        TabelaObstaculos = CoresObstaculosService.Carregar(Globais.CaminhoProjetoAtivo)
    };

    /// <summary>
    /// Each include flag removes its data by passing an empty tramo list, a null profile or zero
    /// verification distances. Interferences and crossings are sent only together with the profile,
    /// while the last rupture result is always sent.
    /// </summary>
    public void ExportarDxf(string caminhoSaida,
                            bool incluirPerfil, bool incluirTramos, bool incluirCatenarias,
                            bool incluirVerificacao, bool incluirAnotacoes,
                            double escalaH = 1.0, double escalaV = 10.0,
                            double altTexto = 8.0)
    {
        var tramos = incluirTramos ? _tramosLocados : new List<TramoLocado>();
        var perfil = incluirPerfil ? _perfilAtual : null;
        double distSolo = incluirVerificacao ? ParsearMetros(txtDistCaboSolo.Text) : 0;
        double distMata = incluirVerificacao ? ParsearMetros(txtDistCaboMata.Text) : 0;

        System.Collections.Generic.List<EstruturaGlobal>? resumo = null;
        // The merged location is computed and saved to the project whenever tramos exist, even
        // when incluirTramos is false. The reference temperature is passed only when the
        // temperature-dependent gravity-span label is enabled.
        if (_tramosLocados.Count > 0 && !string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            resumo = LocacaoService.Mesclar(
                _tramosLocados,
                Globais.CaminhoProjetoAtivo!,
                _cfgTexto.MostrarVaoGravanteTemp ? TemperaturaVaoGravanteConfig() : null);
            // An empty merge result is not saved.
            if (resumo.Count > 0)
                LocacaoService.Salvar(Globais.CaminhoProjetoAtivo!, resumo);
        }

        DxfExportService.Exportar(
            caminhoSaida: caminhoSaida,
            tramos: tramos,
            perfil: perfil,
            caminhoProjeto: Globais.CaminhoProjetoAtivo,
            distCaboSolo: distSolo,
            distCaboMata: distMata,
            escalaH: escalaH,
            escalaV: escalaV,
            altTexto: altTexto,
            cores: GetDxfCores(),
            locacao: resumo,
            rompimento: _ultimoRompimento,
            interferenciasDxf: incluirPerfil ? _interferenciasDxfUtm : null,
            interferenciasTextos: incluirPerfil ? _interferenciasTextosUtm : null,
            travessias: incluirPerfil ? _travessias : null);

        SetStatus($"DXF exportado: {System.IO.Path.GetFileName(caminhoSaida)}");
    }

    private void btnSair_Click(object sender, RoutedEventArgs e) => Close();
    private void btnSelTramo_Click(object sender, RoutedEventArgs e) => AbrirBarraEdicao();

    /// <summary>
    /// Checks the project and tramos, merges and validates them, and only then asks for the output
    /// file. Validation errors stop the process before any dialog opens.
    /// </summary>
    private void btnResumoLocacao_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        { MessageBox.Show("Nenhum projeto carregado. Abra um projeto antes de gerar o resumo.", "Resumo da Locação", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        if (_tramosLocados.Count == 0)
        { MessageBox.Show("Nenhum tramo encontrado. Crie ao menos um tramo com estruturas.", "Resumo da Locação", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        var ordenado = LocacaoService.Mesclar(_tramosLocados, Globais.CaminhoProjetoAtivo!);

        // Validação
        var val = ResumoLocacaoService.Validar(_tramosLocados, ordenado);
        if (val.Erros.Count > 0)
        {
            MessageBox.Show("Não é possível gerar o resumo:\n\n" + string.Join("\n", val.Erros),
                "Resumo da Locação — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        var dlg = new SaveFileDialog
        {
            Title  = "Salvar Resumo da Locação",
            Filter = "Excel (*.xlsx)|*.xlsx",
            DefaultExt = ".xlsx",
            FileName = (Globais.NomeProjetoAtivo ?? "Resumo") + "_locacao",
            InitialDirectory = Globais.CaminhoProjetoAtivo!
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The merged location is saved to the project before the spreadsheet is generated.
            // Because both calls are inside the try block, a failure in either one is shown as an
            // error message.
            LocacaoService.Salvar(Globais.CaminhoProjetoAtivo!, ordenado);
            ResumoLocacaoService.Gerar(dlg.FileName, ordenado,
                Globais.NomeProjetoAtivo ?? "", _perfilAtual?.Vertices, Globais.CaminhoProjetoAtivo!);
            SetStatus($"Resumo gerado: {System.IO.Path.GetFileName(dlg.FileName)}");
            MessageBox.Show("Arquivo gerado com sucesso:\n" + dlg.FileName, "Resumo da Locação",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao gerar o resumo:\n" + ex.Message, "Resumo da Locação — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Opens the tension tables as a modal dialog for all located tramos, once a project is open
    /// and at least one tramo exists.
    /// </summary>
    private void btnTabelaEsticamento_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto carregado.", "Tabelas de Esticamento",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_tramosLocados.Count == 0)
        {
            MessageBox.Show("Nenhum tramo encontrado. Crie ao menos um tramo com estruturas locadas.",
                "Tabelas de Esticamento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var win = new TabelaEsticamentoWindow(
            _tramosLocados,
            Globais.CaminhoProjetoAtivo!,
            Globais.NomeProjetoAtivo ?? "");
        win.Owner = this;
        win.ShowDialog();
    }

    /// <summary>
    /// Uses the same precondition pattern as the tension tables, opening the clamping window
    /// modally.
    /// </summary>
    private void btnGrampeamento_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto carregado.", "Grampeamento",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_tramosLocados.Count == 0)
        {
            MessageBox.Show("Nenhum tramo encontrado. Crie ao menos um tramo com estruturas locadas.",
                "Grampeamento", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var win = new GrampeamentoWindow(
            _tramosLocados,
            Globais.CaminhoProjetoAtivo!,
            Globais.NomeProjetoAtivo ?? "");
        win.Owner = this;
        win.ShowDialog();
    }

    private void btnTracoesFlechas_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto carregado.", "Trações e Flechas",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The tool needs at least one criterion saved in the project, so an empty criteria list
        // stops it here.
        if (CriterioService.ListarNomes(Globais.CaminhoProjetoAtivo!).Count == 0)
        {
            MessageBox.Show("Nenhum critério cadastrado. Cadastre um critério na aba Critério antes de continuar.",
                "Trações e Flechas", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var win = new TracoesFlechasWindow(Globais.CaminhoProjetoAtivo!);
        win.Owner = this;
        win.ShowDialog();
    }

    private void btnCalcVentos_Click(object sender, RoutedEventArgs e)
    {
        var win = new PressaoVentosWindow();
        win.Owner = this;
        // The wind fields are overwritten only when the dialog returns true; a cancelled dialog
        // leaves them unchanged.
        if (win.ShowDialog() == true)
        {
            txtVentoMax.Text = FormatCampo(win.VentoMaximoResultado);
            txtVentoRed.Text = FormatCampo(win.VentoReduzidoResultado);
        }
    }

    private void btnCalcVentos2024_Click(object sender, RoutedEventArgs e)
    {
        var win = new PressaoVentos2024Window();
        win.Owner = this;
        if (win.ShowDialog() == true)
        {
            // Same handling as the other wind calculator: results are copied into the wind fields
            // only when the dialog is confirmed.
            txtVentoMax.Text = FormatCampo(win.VentoMaximoResultado);
            txtVentoRed.Text = FormatCampo(win.VentoReduzidoResultado);
        }
    }

    private void btnDistanciasVerticais2024_Click(object sender, RoutedEventArgs e)
    {
        var win = new DistanciasVerticaisWindow();
        win.Owner = this;
        win.ShowDialog();
    }

    private void btnEsforcoPostes_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto carregado. Abra um projeto antes de calcular os esforços dos postes.",
                "Cálculo de Esforços dos Postes DT", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Unlike the other tramo tools, this one opens even with no tramos. The callback lets the
        // window trigger RedesenharTudo on the main canvas.
        var win = new EsforcoPostesWindow(_tramosLocados, Globais.CaminhoProjetoAtivo!,
            Globais.NomeProjetoAtivo ?? "", _perfilAtual?.Vertices,
            () => RedesenharTudo());
        win.Owner = this;
        win.ShowDialog();
    }

    private void btnCalculoTermico_Click(object sender, RoutedEventArgs e)
    {
        var win = new CalculoTermicoWindow();
        win.Owner = this;
        win.ShowDialog();
    }

    /// <summary>
    /// Checks run in order (project, profile, criteria, structure files), and the first failure
    /// shows its own warning.
    /// </summary>
    private void btnLocacaoAutomatica_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto carregado.", "Locação Automática",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_perfilAtual == null)
        {
            MessageBox.Show("Carregue um perfil antes de fazer a locação automática.",
                "Locação Automática", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // 1. Verificar critérios
        if (CriterioService.ListarNomes(Globais.CaminhoProjetoAtivo!).Count == 0)
        {
            MessageBox.Show(
                "Nenhum critério cadastrado. Cadastre um critério na aba Critério antes de continuar.",
                "Locação Automática", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // 2. Verificar estruturas
        var estruturas = EstruturaService.ListarArquivos(Globais.CaminhoProjetoAtivo!);
        if (estruturas.Count == 0)
        {
            MessageBox.Show(
                "Nenhuma estrutura cadastrada. Cadastre estruturas antes de continuar.",
                "Locação Automática", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // 3. Abrir janela (não modal)
        var win = new LocacaoOtimizadaWindow(this, Globais.CaminhoProjetoAtivo!);
        win.Owner = this; // fica acima da MainWindow, mas não bloqueia
        // Show rather than ShowDialog keeps the main window usable, while Owner keeps this window
        // above it.
        win.Show();
    }
}
