using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Point = System.Windows.Point;

namespace JalsaFen;

public partial class Plano3DControl : UserControl
{
    /// <summary>
    /// Nível 1: Torres.
    /// </summary>
    private const double DiametroTorre = 0.4;

    /// <summary>
    /// Nível 2: Detalhes da estrutura (isoladores, travessa).
    /// </summary>
    private const double EspessuraTravessa = 2.0;
    private const double EspessuraIsolador = 1.5;

    /// <summary>
    /// Nível 3: Condutores.
    /// </summary>
    private const double EspessuraCabo = 1.2;

    /// <summary>
    /// Nível 4: Terreno.
    /// </summary>
    private const double EspessuraTerreno = 1.5;

    /// <summary>
    /// Nível 4: Vértices horizontais.
    /// </summary>
    private const double RaioVertice = 0.5;
    /// <summary>
    /// This is the default zone until AtualizarEstruturas or AtualizarTravessias sets one.
    /// Whichever of the two runs last decides the zone.
    /// </summary>
    private int _zonaUtm = 23;

    private PerfilData? _perfil;
    private List<TramoLocado> _tramos = new List<TramoLocado>();
    private List<TravessiaData> _travessias = new List<TravessiaData>();

    /// <summary>
    /// Espelho em memória das polilinhas 3D dos cabos JÁ DESENHADOS na
    /// viewport — usada só para a Ferramenta de Medição do Plano 3D, que
    /// precisa saber "qual cabo está sob o cursor" sem ter que ir mexendo
    /// nas Visuals direto (que não guardam o que foram para você).
    /// Limpa a cada redesenho.
    /// </summary>
    private record CaboDesenhado(string Rotulo, Point3DCollection Pontos);

    private readonly List<CaboDesenhado> _cabosDesenhados = new List<CaboDesenhado>();

    /// <summary>
    /// Tudo que desenhei de destaque/marcador pra medição — guardado numa
    /// lista pra dar pra apagar só ESSAS peças depois, sem precisar redesenhar
    /// o cenário inteiro.
    /// </summary>
    private readonly List<Visual3D> _visualsMedicao = new List<Visual3D>();

    private bool _modoMedicao;
    private CaboDesenhado? _caboSelecionado1;

    private bool _modoCentroRotacao;
    private Point3D? _centroRotacaoAtual;

    /// <summary>
    /// Onde o mouse apertou pela última vez — pra eu poder diferenciar
    /// CLIQUE de ARRASTO depois que soltar o botão (no Helix os dois usam o
    /// mesmo botão esquerdo).
    /// </summary>
    private Point _pontoMouseDown;
    /// <summary>
    /// Pick radius on screen for both cable and terrain clicks.
    /// </summary>
    private const double ToleranciaCliquePx = 15;
    private const double ToleranciaArrastoPx = 4;

    // === Pontos 3D do terreno (pra definir o CENTRO DE ROTAÇÃO) ===
    private Point3DCollection _terrenoPontos3D = new Point3DCollection();

    /// <summary>
    /// Número fixo de segmentos por catenária.
    /// </summary>
    private const int SegmentosCatenaria = 60;
    /// <summary>
    /// Radius of the warning spheres placed on the lightning-rod cables.
    /// </summary>
    private const double RaioEsfera = 0.7;
    private static readonly System.Windows.Media.Color CorEsfera = System.Windows.Media.Colors.Orange;
    private static readonly System.Windows.Media.Color CorTravessia = System.Windows.Media.Color.FromRgb(255, 127, 0);

    public Plano3DControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Guardar aqui o perfil inteiro — em vez de só a polilinha de 3D pontos —
    /// é pra poder desenhar os VÉRTICES de alinhamento (número + ângulo de
    /// deflexão) por cima.
    /// </summary>
    public void AtualizarAlinhamento(PerfilData perfil)
    {
        _perfil = perfil;
        RedesenharTudo();
    }

    public void AtualizarEstruturas(List<TramoLocado> tramos, int zonaUtm)
    {
        _tramos = tramos;
        _zonaUtm = zonaUtm;
        RedesenharTudo();
    }

    public void AtualizarTravessias(List<TravessiaData> travessias, int zonaUtm)
    {
        _travessias = travessias;
        _zonaUtm = zonaUtm;
        RedesenharTudo();
    }

    /// <summary>
    /// Chamado quando a ABA do Plano 3D fica visível — o
    /// Helix não recalcula o zoom sozinho quando o painel estava escondido
    /// na hora em que os pontos eram desenhados.
    /// </summary>
    public void ZoomExtentsAtual()
    {
        // Before any redraw the viewport may have no children, so zooming is skipped.
        if (ViewportPlano3D.Children.Count > 0)
        {
            ViewportPlano3D.ZoomExtents(0);
        }
    }

    private void RedesenharTudo()
    {
        // Clearing the viewport also drops the measurement visuals, so the lists below must be
        // emptied to match.
        ViewportPlano3D.Children.Clear();

        // Sem luz nenhuma, o MeshGeometry3D (corpo da torre, esfera) fica
        // invisível — o Helix não inclui o DefaultLights sozinho quando a
        // viewport é limpa.
        ViewportPlano3D.Children.Add(new DefaultLights());

        _cabosDesenhados.Clear();
        _visualsMedicao.Clear();
        // Cable records from the previous drawing no longer exist, so a pending first selection
        // can't carry over.
        _caboSelecionado1 = null;

        // O terreno precisa guardar os pontos 3D enquanto o desenha, pra a
        // escolha do centro de rotação conseguir descobrir onde clicou (a viewport
        // em si não lembra dos pontos que você passou pra LinesVisual3D).
        _terrenoPontos3D = new Point3DCollection();

        // O marcador do centro de rotação é uma Visual que acaba de ser
        // APAGADA pela viewport (Children.Clear acima) — se eu não zerar a
        // referência aqui, DesenharMarcadorCentroRotacao depois ainda acha
        // que existe um marcador antigo e tenta remover um que já não está lá.
        _marcadorCentroRotacao = null;

        // Any half-done measurement is lost on a redraw, so the hint goes back to the first-cable
        // step.
        if (_modoMedicao)
        {
            txtHint.Text = "Clique no 1º cabo…";
        }

        if (_modoCentroRotacao)
        {
            txtHint.Text = "Clique num ponto do perfil do terreno…";
        }

        // A profile counts only if it has at least one vertex. Terrain points alone don't stop the
        // early return below, and then no terrain is drawn.
        bool temPerfil = _perfil != null && _perfil.Vertices.Count >= 1;
        bool temTramos = _tramos.Any(t => t.Estruturas.Count > 0);
        bool temTravessias = _travessias.Any(t => (t.Perfil != null && t.Perfil.Vertices.Count >= 1) || (t.Tramo?.Estruturas.Count ?? 0) > 0);

        painelVazio3D.Visibility = temPerfil || temTramos || temTravessias
            ? Visibility.Collapsed
            : Visibility.Visible;

        if (!temPerfil && !temTramos && !temTravessias) return;

        // A single origin is subtracted from every coordinate: terrain, vertices, structures and
        // travessias. This keeps all of them in one shared frame near zero.
        Point3D origem = Plano3DGeometriaService.ObterOrigem(_perfil, _tramos);

        if (_perfil != null && _perfil.Pontos.Count >= 2)
        {
            DesenharTerreno(_perfil, origem);
        }

        if (temPerfil)
        {
            DesenharVertices(_perfil!.Vertices, _perfil.Pontos, origem);
        }

        // All structures are drawn before any cable so that each span can look up attachment
        // points in fixacoesGlobais, including structures shared by several tramos.
        if (temTramos)
        {
            var cores = ObterCores();

            Dictionary<(long, long), Plano3DGeometriaService.PontosFixacao> fixacoesGlobais =
                DesenharEstruturasUnicas(_tramos, origem, cores);

            foreach (TramoLocado tramo in _tramos)
            {
                DesenharCabosDoTramo(tramo, fixacoesGlobais, cores);
            }
        }

        // Every role in a travessia gets the same color, so the whole crossing reads as one
        // object.
        var coresTravessia = (
            CorTravessia, CorTravessia, CorTravessia, CorTravessia, CorTravessia, CorTravessia, CorTravessia
        );

        foreach (var t in _travessias)
        {
            if (t.Perfil != null && t.Perfil.Pontos.Count >= 2)
            {
                DesenharTerreno(t.Perfil, origem, CorTravessia);
            }

            if (t.Perfil != null && t.Perfil.Vertices.Count >= 1)
            {
                DesenharVertices(t.Perfil.Vertices, t.Perfil.Pontos, origem, CorTravessia);
            }

            if (t.Tramo != null && t.Tramo.Estruturas.Count > 0)
            {
                // Aqui criamos uma lista com um tramo para reaproveitar o método antigo (cabos e estruturas)
                var listaTramo = new List<TramoLocado> { t.Tramo };
                // Each travessia tramo gets its own fixation dictionary, separate from the main
                // tramos.
                var fg = DesenharEstruturasUnicas(listaTramo, origem, coresTravessia);
                DesenharCabosDoTramo(t.Tramo, fg, coresTravessia);
            }
        }

        // The chosen rotation center survives a redraw. Its marker is recreated here because
        // Children.Clear removed the old one.
        if (_centroRotacaoAtual.HasValue)
        {
            DesenharMarcadorCentroRotacao(_centroRotacaoAtual.Value);
        }

        // Every redraw resets the camera to fit the whole scene.
        ViewportPlano3D.ZoomExtents(0);
    }

    /// <summary>
    /// Nível 4 — a linha do terreno.
    /// </summary>
    private void DesenharTerreno(
        PerfilData perfil,
        Point3D origem,
        Color? cor = null)
    {
        var pontos = new Point3DCollection();

        foreach (var p in Plano3DGeometriaService.CalcularPontosTerreno(perfil, origem))
        {
            pontos.Add(p);
            // This collection gathers points from the main terrain and from every travessia
            // terrain, so the rotation center can snap to either one.
            _terrenoPontos3D.Add(p); // usado pelo centro de rotação
        }

        ViewportPlano3D.Children.Add(new LinesVisual3D
        {
            Points = ParaSegmentosDePolilinha(pontos),
            Thickness = EspessuraTerreno,
            Color = cor ?? Color.FromRgb(109, 76, 46)
        });
    }

    /// <summary>
    /// Nível 4 — estaca de vértice de alinhamento: uma esferazinha + número +
    /// ângulo, mais simples que as estruturas do Nível 1-3 (o vértice de
    /// alinhamento é um ponto no terreno, não um objeto físico 3D de verdade).
    /// </summary>
    private void DesenharVertices(List<VerticeAlinhamento> vertices, List<PontoTerrenoPerfil> pontos, Point3D origem, Color? cor = null)
    {
        Color corVertice = cor ?? Color.FromRgb(205, 188, 44);

        foreach (VerticeAlinhamento v in vertices)
        {
            // The elevation comes from the profile point closest to the vertex's progressiva. With
            // no profile points the vertex sits at elevation 0, before origem.Z is subtracted.
            double cota = pontos.Count > 0 ? Plano3DGeometriaService.PontoMaisProximo(pontos, v.Progressiva).Cota : 0;

            var centro = new Point3D(v.X - origem.X, v.Y - origem.Y, cota - origem.Z);

            ViewportPlano3D.Children.Add(new SphereVisual3D
            {
                Center = centro,
                Radius = RaioVertice,
                Material = MaterialHelper.CreateMaterial(corVertice)
            });

            // Número sozinho quando não há deflexão, e o ângulo na
            // mesma linha entre parênteses quando há.
            string texto = Math.Abs(v.AnguloDeflexao) < 0.001
                ? v.Nome
                : $"{v.Nome} ({Plano3DGeometriaService.FormatarAngulo(v.AnguloDeflexao)})";

            ViewportPlano3D.Children.Add(new BillboardTextVisual3D
            {
                Text = texto,
                Position = new Point3D(centro.X, centro.Y, centro.Z + 1.0),
                Foreground = new SolidColorBrush(corVertice),
                FontSize = 12
            });
        }
    }

    private Dictionary<(long, long), Plano3DGeometriaService.PontosFixacao> DesenharEstruturasUnicas(
    List<TramoLocado> tramos,
    Point3D origem,
    (
        Color Estrutura,
        Color Condutor,
        Color Fase1,
        Color Fase2,
        Color Fase3,
        Color Pararaios1,
        Color Pararaios2) cores)
    {
        var estruturasUnicas = Plano3DGeometriaService.EstruturasUnicasGlobais(tramos);

        var fixacoesGlobais = new Dictionary<(long X, long Y), Plano3DGeometriaService.PontosFixacao>();

        // The lateral vector takes the whole list and an index, so it is computed from the
        // structure's position within estruturasUnicas.
        for (int i = 0; i < estruturasUnicas.Count; i++)
        {
            Vector3D lateralDireita = Plano3DGeometriaService.CalcularVetorLateral(estruturasUnicas, i);

            var fixacao = DesenharEstruturaIndividual(
                estruturasUnicas[i],
                lateralDireita,
                origem,
                cores);

            // Structures that produce the same PosKey share one entry, and the last one drawn
            // wins.
            fixacoesGlobais[Plano3DGeometriaService.PosKey(estruturasUnicas[i])] = fixacao;
        }

        return fixacoesGlobais;
    }

    private void DesenharCabosDoTramo(
        TramoLocado tramo,
        Dictionary<(long X, long Y), Plano3DGeometriaService.PontosFixacao> fixacoesGlobais,
        (
            Color Estrutura,
            Color Condutor,
            Color Fase1,
            Color Fase2,
            Color Fase3,
            Color Pararaios1,
            Color Pararaios2) cores)
    {
        if (tramo.Estruturas.Count < 2)
            return;

        // Reordena SÓ por cópia pra cálculo de comprimento de vão — não muda
        // a ORDEM das torres desenhadas (isso vem de 'fixacoesGlobais').
        var porCalculo = tramo.Estruturas
            .OrderBy(e => e.Progressiva)
            .ToList();

        // Lookup tração/peso dos critérios do tramo — calcula 1x por tramo e usa a partir daí.
        var criteriosCache = new Dictionary<string, CriterioModel>();
        var cabos = CaboCatalogo.Carregar();
        var caminhoProjeto = Globais.CaminhoProjetoAtivo;
        var (t1Cabo, p1Cabo) = CatenariaService.ObterTracaoEPeso(caminhoProjeto, tramo.Criterio, porCalculo, criteriosCache, cabos, null);
        // The catenary parameter is horizontal tension over weight per unit length, with a manual
        // tension taking the place of the criterion's. For example, 2000 over 1.0 gives c = 2000.
        // A weight of zero or less leaves c at 0, and the phase cables of this circuit are then
        // skipped below.
        double c1Cabo = p1Cabo > 0 ? (tramo.TracaoManualOverride ?? t1Cabo) / p1Cabo : 0;

        double c2Cabo = 0;
        // Circuit 2 and each lightning-rod cable are computed only when they have a criterion.
        // Otherwise their parameter stays 0 and their drawing is skipped.
        if (string.IsNullOrEmpty(tramo.CriterioCirc2) == false)
        {
            var (t2Cabo, p2Cabo) = CatenariaService.ObterTracaoEPeso(caminhoProjeto, tramo.CriterioCirc2, porCalculo, criteriosCache, cabos, null);
            if (p2Cabo > 0) c2Cabo = (tramo.TracaoManualOverrideCirc2 ?? t2Cabo) / p2Cabo;
        }

        // Critério dos 2 pararaios (PR1/PR2, cada um sua própria catenária) —
        // cada um usa a tração manual própria, se houver, senão a do critério.
        double cr1 = 0, cr2 = 0;

        if (string.IsNullOrEmpty(tramo.CriterioPR1) == false)
        {
            var (tPR1, pPR1) = CatenariaService.ObterTracaoEPeso(caminhoProjeto, tramo.CriterioPR1, porCalculo, criteriosCache, cabos, null);
            if (pPR1 > 0) cr1 = (tramo.TracaoManualOverridePR1 ?? tPR1) / pPR1;
        }

        if (string.IsNullOrEmpty(tramo.CriterioPR2) == false)
        {
            var (tPR2, pPR2) = CatenariaService.ObterTracaoEPeso(caminhoProjeto, tramo.CriterioPR2, porCalculo, criteriosCache, cabos, null);
            if (pPR2 > 0) cr2 = (tramo.TracaoManualOverridePR2 ?? tPR2) / pPR2;
        }

        // Spans join consecutive structures in progressiva order. The dictionary indexer throws
        // KeyNotFoundException if a structure's PosKey is absent, so every structure here must
        // already be in fixacoesGlobais, built from the same tramo list.
        for (int i = 0; i < porCalculo.Count - 1; i++)
        {
            EstruturaLocada e1 = porCalculo[i];
            EstruturaLocada e2 = porCalculo[i + 1];

            var f1 = fixacoesGlobais[Plano3DGeometriaService.PosKey(e1)];
            var f2 = fixacoesGlobais[Plano3DGeometriaService.PosKey(e2)];

            string intervalo = $"{e1.Numero}→{e2.Numero}";

            if (c1Cabo > 0)
            {
                DesenharCabo(f1.F1, f2.F1, c1Cabo, cores.Fase1, tramo.NomeTramo + " — Fase 1 (" + intervalo + ")");
                DesenharCabo(f1.F2, f2.F2, c1Cabo, cores.Fase2, tramo.NomeTramo + " — Fase 2 (" + intervalo + ")");
                DesenharCabo(f1.F3, f2.F3, c1Cabo, cores.Fase3, tramo.NomeTramo + " — Fase 3 (" + intervalo + ")");
            }

            // Circuit 2 is drawn only when both ends carry it. The null-forgiving reads of
            // C2F1..C2F3 rely on TemCircuito2 being true only when those points are set.
            if (c2Cabo > 0 && f1.TemCircuito2 && f2.TemCircuito2)
            {
                DesenharCabo(f1.C2F1!.Value, f2.C2F1!.Value, c2Cabo, cores.Fase1, tramo.NomeTramo + " — C2 Fase 1 (" + intervalo + ")");
                DesenharCabo(f1.C2F2!.Value, f2.C2F2!.Value, c2Cabo, cores.Fase2, tramo.NomeTramo + " — C2 Fase 2 (" + intervalo + ")");
                DesenharCabo(f1.C2F3!.Value, f2.C2F3!.Value, c2Cabo, cores.Fase3, tramo.NomeTramo + " — C2 Fase 3 (" + intervalo + ")");
            }

            if (cr1 > 0)
            {
                DesenharCabo(f1.PR1, f2.PR1, cr1, cores.Pararaios1, tramo.NomeTramo + " — Pararraios 1 (" + intervalo + ")");
                DesenharEsferas(tramo.EsferasPR1, e1, e2, f1.PR1, f2.PR1, cr1);
            }
            if (cr2 > 0)
            {
                DesenharCabo(f1.PR2, f2.PR2, cr2, cores.Pararaios2, tramo.NomeTramo + " — Pararraios 2 (" + intervalo + ")");
                DesenharEsferas(tramo.EsferasPR2, e1, e2, f1.PR2, f2.PR2, cr2);
            }
        }
    }

    /// <summary>
    /// Desenha cada esfera de sinalização que cai dentro do vão sobre a
    /// catenária do cabo pararaios, na posição proporcional à progressiva.
    /// </summary>
    private void DesenharEsferas(List<EsferaSinalizacao> esferas, EstruturaLocada e1, EstruturaLocada e2, Point3D p1, Point3D p2, double c)
    {
        double deltaP = e2.Progressiva - e1.Progressiva;
        // A zero or reversed span returns early, which also keeps the division below from dividing
        // by zero.
        if (deltaP <= 0) return;

        foreach (var esf in esferas)
        {
            // Both bounds are inclusive. A sphere sitting exactly on an intermediate structure's
            // progressiva passes in both adjacent spans, and it lands at the same attachment point
            // each time.
            if (esf.Progressiva < e1.Progressiva || esf.Progressiva > e2.Progressiva) continue;

            // Position along the span as a fraction from 0 to 1. With e1 at 100, e2 at 400 and the
            // sphere at 250, fator = 150 / 300 = 0.5.
            double fator = (esf.Progressiva - e1.Progressiva) / deltaP;
            var posEsfera = CatenariaService.PontoNaCatenaria3D(p1, p2, c, fator);

            ViewportPlano3D.Children.Add(new SphereVisual3D
            {
                Center = posEsfera,
                Radius = RaioEsfera,
                Material = MaterialHelper.CreateMaterial(CorEsfera)
            });
        }
    }

    /// <summary>
    /// Apenas Nível 1 e 2.
    /// </summary>
    private Plano3DGeometriaService.PontosFixacao DesenharEstruturaIndividual(
        EstruturaLocada est,
        Vector3D lateralDireita,
        Point3D origem,
        (
            Color Estrutura,
            Color Condutor,
            Color Fase1,
            Color Fase2,
            Color Fase3,
            Color Pararaios1,
            Color Pararaios2) cores)
    {
        var geometria = Plano3DGeometriaService.CalcularGeometriaEstrutura(est, lateralDireita, origem);

        // The same brush colors both the tower tube and its label.
        var brush = new SolidColorBrush(cores.Estrutura);

        ViewportPlano3D.Children.Add(new TubeVisual3D
        {
            Path = new Point3DCollection { geometria.Base, geometria.Topo },
            Diameter = DiametroTorre,
            ThetaDiv = 8,
            Fill = brush
        });

        foreach (var travessa in geometria.Travessas)
        {
            ViewportPlano3D.Children.Add(new LinesVisual3D
            {
                Points = new Point3DCollection { travessa.De, travessa.Para },
                Thickness = EspessuraTravessa,
                Color = cores.Estrutura
            });
        }

        foreach (var isolador in geometria.Isoladores)
        {
            ViewportPlano3D.Children.Add(new LinesVisual3D
            {
                Points = new Point3DCollection { isolador.De, isolador.Para },
                Thickness = EspessuraIsolador,
                Color = cores.Estrutura
            });
        }

        ViewportPlano3D.Children.Add(new BillboardTextVisual3D
        {
            Text = geometria.LabelTexto,
            Position = geometria.LabelPos,
            Foreground = brush,
            FontSize = 11
        });

        return geometria.Fixacao;
    }

    /// <summary>
    /// Apenas Nível 3.
    /// </summary>
    private void DesenharCabo(
        Point3D p1,
        Point3D p2,
        double c,
        Color cor,
        string rotulo)
    {
        var pontos = CatenariaService.GerarPontosCatenaria3D(
            p1, p2, c, SegmentosCatenaria);

        ViewportPlano3D.Children.Add(new LinesVisual3D
        {
            Points = ParaSegmentosDePolilinha(pontos),
            Thickness = EspessuraCabo,
            Color = cor
        });

        // The plain polyline is stored, not the paired segments, so cable picking tests each
        // sample point once.
        _cabosDesenhados.Add(new CaboDesenhado(rotulo, pontos));
    }

    /// <summary>
    /// O LinesVisual3D do Helix desenha os pontos aos PARES, cada par como
    /// um segmento independente — por isso a polilinha ponto1→2→3→4 vira
    /// os pares (i, i+1).
    /// </summary>
    private static Point3DCollection ParaSegmentosDePolilinha(Point3DCollection polilinha)
    {
        var segmentos = new Point3DCollection();

        // n polyline points become 2(n − 1) entries. For example, 4 points give 6 entries (3
        // segments). A polyline with 0 or 1 point gives an empty collection.
        for (int i = 0; i < polilinha.Count - 1; i++)
        {
            segmentos.Add(polilinha[i]);
            segmentos.Add(polilinha[i + 1]);
        }

        return segmentos;
    }

    private (Color Estrutura, Color Condutor, Color Fase1, Color Fase2, Color Fase3, Color Pararaios1, Color Pararaios2) ObterCores()
    {
        var config = ConfiguracoesService.Carregar(Globais.CaminhoProjetoAtivo);
        return (
            PaletaCores.Resolver(config.CorEstrutura),
            PaletaCores.Resolver(config.CorCondutor),
            PaletaCores.Resolver(config.CorFase1),
            PaletaCores.Resolver(config.CorFase2),
            PaletaCores.Resolver(config.CorFase3),
            PaletaCores.Resolver(config.CorPararaios1),
            PaletaCores.Resolver(config.CorPararaios2)
        );
    }

    private void btnMedirFases_Click(object sender, RoutedEventArgs e)
    {
        // The toggle is read before DesativarTodosOsModos resets both flags. Clicking the active
        // mode's button turns it off, and clicking the other mode's button switches to that mode.
        bool novoModo = !_modoMedicao;
        DesativarTodosOsModos();

        _modoMedicao = novoModo;
        if (_modoMedicao)
        {
            btnMedirFases.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(74, 46, 26));
            txtHint.Visibility = Visibility.Visible;
            txtHint.Text = "Clique no 1º cabo…";
        }
    }

    private void btnCentroRotacao_Click(object sender, RoutedEventArgs e)
    {
        // Same toggle pattern as measurement. Only one mode can be on at a time.
        bool novoModo = !_modoCentroRotacao;
        DesativarTodosOsModos();

        _modoCentroRotacao = novoModo;
        if (_modoCentroRotacao)
        {
            btnCentroRotacao.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(74, 46, 26));
            txtHint.Visibility = Visibility.Visible;
            txtHint.Text = "Clique num ponto do perfil do terreno…";
        }
    }

    private void btnAjustarTela_Click(object sender, RoutedEventArgs e)
    {
        ViewportPlano3D.ZoomExtents(0);
    }

    private void DesativarTodosOsModos()
    {
        _modoMedicao = false;
        btnMedirFases.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 46, 74));
        // Leaving a mode removes its magenta line and label. The rotation point and its marker
        // stay.
        LimparVisualsMedicao();
        _caboSelecionado1 = null;

        _modoCentroRotacao = false;
        btnCentroRotacao.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 46, 74));

        txtHint.Visibility = Visibility.Collapsed;
    }

    private void ViewportPlano3D_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _pontoMouseDown = e.GetPosition(ViewportPlano3D);
    }

    private void ViewportPlano3D_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Outside both modes the event is left alone so that Helix camera handling is unaffected.
        if (!_modoMedicao && !_modoCentroRotacao) return;

        // IMPORTANTE: eu uso PreviewMouseLeftButtonUp em vez de MouseDown —
        // no e.Handled=true do DOWN, o CameraController do Helix QUEBRA a
        // rotação normal. O EVENTO UP, no entanto, não quebra a rotação
        // (porque acontece depois), então eu uso só pra pegar o ponteiro.
        Point posUp = e.GetPosition(ViewportPlano3D);

        // A movement of up to 4 px still counts as a click. This threshold is separate from the 15
        // px radius used later to pick a cable or terrain point.
        if ((posUp - _pontoMouseDown).Length > ToleranciaArrastoPx)
        {
            // Foi um arrasto (a viewport reorientou a câmera) — não é clique.
            return;
        }

        // Measurement and rotation-center modes are exclusive, so at most one branch runs.
        if (_modoMedicao)
        {
            ProcessarCliqueMedicao(posUp);
            return;
        }

        ProcessarCliqueCentroRotacao(posUp);
    }

    private void ProcessarCliqueMedicao(Point pontoTela)
    {
        Point3D pontoNoCabo;
        CaboDesenhado? caboClicado = EncontrarCaboMaisProximo(pontoTela, out pontoNoCabo);

        if (caboClicado == null)
        {
            txtHint.Text = "Nenhum cabo nesse ponto — tente clicar bem sobre a linha.";
            return;
        }

        // The first click records cable 1 and marks the picked sample point. The second click
        // measures against it.
        if (_caboSelecionado1 == null)
        {
            // Começo de uma nova medição: apaga a linha/texto da anterior.
            LimparVisualsMedicao();

            _caboSelecionado1 = caboClicado;

            var marcador = new SphereVisual3D
            {
                Center = pontoNoCabo,
                Radius = DiametroTorre,
                Material = MaterialHelper.CreateMaterial(Colors.Magenta)
            };
            ViewportPlano3D.Children.Add(marcador);
            _visualsMedicao.Add(marcador);

            txtHint.Text = $"1º cabo: {caboClicado.Rotulo}\nClique no 2º cabo…";
            return;
        }

        // Each DesenharCabo call creates a new record, so identity tells apart two drawn spans.
        if (ReferenceEquals(caboClicado, _caboSelecionado1))
        {
            txtHint.Text = $"1º cabo: {_caboSelecionado1.Rotulo}\nEsse é o mesmo cabo — clique em outro.";
            return;
        }

        Point3D ponto1, ponto2;
        double distancia = GeometriaService.MenorDistanciaEntrePolilinhas(
            _caboSelecionado1.Pontos, caboClicado.Pontos, out ponto1, out ponto2);

        // The first-cable marker is removed before the result line and label are added.
        LimparVisualsMedicao();

        var linha = new LinesVisual3D
        {
            Points = new Point3DCollection { ponto1, ponto2 },
            Thickness = 2.5,
            Color = Colors.Magenta
        };
        ViewportPlano3D.Children.Add(linha);
        _visualsMedicao.Add(linha);

        // O texto da distância fica no meio da linha medida.
        var meio = new Point3D(
            (ponto1.X + ponto2.X) / 2,
            (ponto1.Y + ponto2.Y) / 2,
            (ponto1.Z + ponto2.Z) / 2);

        var texto = new BillboardTextVisual3D
        {
            Text = $"{distancia:F2} m",
            Position = meio,
            Foreground = new SolidColorBrush(Colors.Magenta),
            FontWeight = FontWeights.Bold,
            FontSize = 13
        };
        ViewportPlano3D.Children.Add(texto);
        _visualsMedicao.Add(texto);

        txtHint.Text =
            $"{_caboSelecionado1.Rotulo}\n×\n{caboClicado.Rotulo}\n" +
            $"Distância: {distancia:F2} m\n\nClique no 1º cabo pra medir de novo…";

        // The result stays on screen until the next first click clears it.
        _caboSelecionado1 = null;
    }

    private void ProcessarCliqueCentroRotacao(Point pontoTela)
    {
        Point3D? ponto = EncontrarPontoTerrenoMaisProximo(pontoTela);

        if (ponto == null)
        {
            txtHint.Text = "Nenhum ponto do terreno aí — clique bem sobre a linha marrom.";
            return;
        }

        _centroRotacaoAtual = ponto;

        // The fixed rotation point stays enabled after leaving the mode. Nothing here turns it
        // off.
        ViewportPlano3D.CameraController.FixedRotationPoint = ponto.Value;
        ViewportPlano3D.CameraController.FixedRotationPointEnabled = true;
        DesenharMarcadorCentroRotacao(ponto.Value);

        txtHint.Text = "Centro de rotação definido.\nClique em outro ponto do terreno pra mudar.";
    }

    private Point3D? EncontrarPontoTerrenoMaisProximo(Point pontoTela)
    {
        if (_terrenoPontos3D == null) return null;

        Point3D? melhor = null;
        double melhorDist = double.MaxValue;

        foreach (Point3D p3d in _terrenoPontos3D)
        {
            Point p2d = Viewport3DHelper.Point3DtoPoint2D(ViewportPlano3D.Viewport, p3d);
            double distancia = (p2d - pontoTela).Length;

            if (distancia < melhorDist)
            {
                melhorDist = distancia;
                melhor = p3d;
            }
        }

        // The nearest terrain point is measured in screen pixels from the current camera
        // projection. Beyond 15 px the click finds nothing.
        return melhorDist <= ToleranciaCliquePx ? melhor : null;
    }

    /// <summary>
    /// Esfera pequena no ponto onde eu cliquei no terreno. Só UMA por vez:
    /// antes de criar a nova, eu tiro a antiga pra não acumular uma pilha
    /// de esferas depois de vários cliques.
    /// </summary>
    private Visual3D? _marcadorCentroRotacao;

    private void DesenharMarcadorCentroRotacao(Point3D ponto)
    {
        // Only one center marker exists at a time. RedesenharTudo nulls this reference after
        // Children.Clear.
        if (_marcadorCentroRotacao != null)
        {
            ViewportPlano3D.Children.Remove(_marcadorCentroRotacao);
        }

        var marcador = new SphereVisual3D
        {
            Center = ponto,
            Radius = 0.55,
            Material = MaterialHelper.CreateMaterial(Colors.OrangeRed)
        };

        ViewportPlano3D.Children.Add(marcador);
        _marcadorCentroRotacao = marcador;
    }

    private void LimparVisualsMedicao()
    {
        foreach (Visual3D visual in _visualsMedicao)
        {
            ViewportPlano3D.Children.Remove(visual);
        }

        _visualsMedicao.Clear();
    }

    private CaboDesenhado? EncontrarCaboMaisProximo(Point pontoTela, out Point3D pontoMaisProximo)
    {
        CaboDesenhado? melhor = null;
        pontoMaisProximo = default;
        double melhorDist = double.MaxValue;

        foreach (CaboDesenhado cabo in _cabosDesenhados)
        {
            foreach (Point3D p3d in cabo.Pontos)
            {
                Point p2d = Viewport3DHelper.Point3DtoPoint2D(ViewportPlano3D.Viewport, p3d);
                double distancia = (p2d - pontoTela).Length;

                if (distancia < melhorDist)
                {
                    melhorDist = distancia;
                    melhor = cabo;
                    pontoMaisProximo = p3d;
                }
            }
        }

        // Only the sampled catenary points are tested, not the segments between them. A hit is
        // accepted if the nearest sample is within 15 px on screen.
        return melhorDist <= ToleranciaCliquePx ? melhor : null;
    }

    /// <summary>
    /// Exporta a cena do Plano 3D (perfil, tramos e travessias) para DXF
    /// via Plano3DDxfService. Nunca muda/salva nada do projeto — só escreve
    /// o arquivo escolhido no SaveFileDialog.
    /// </summary>
    private void btnExportarDxf_Click(object sender, RoutedEventArgs e)
    {
        // The same three presence checks as RedesenharTudo decide whether there is anything to
        // export.
        bool temPerfil = _perfil != null && _perfil.Vertices.Count >= 1;
        bool temTramos = _tramos.Any(t => t.Estruturas.Count > 0);
        bool temTravessias = _travessias.Any(t => (t.Perfil != null && t.Perfil.Vertices.Count >= 1) || (t.Tramo?.Estruturas.Count ?? 0) > 0);

        if (!temPerfil && !temTramos && !temTravessias)
        {
            MessageBox.Show("Não há dados no Plano 3D pra exportar.\nCarregue um perfil ou locação de estruturas antes.",
                "Exportar DXF 3D", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var sfd = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Exportar Plano 3D para DXF",
            Filter = "DXF (*.dxf)|*.dxf",
            DefaultExt = ".dxf",
            FileName = (Globais.NomeProjetoAtivo ?? "Projeto") + "_Plano3D",
            InitialDirectory = Globais.CaminhoProjetoAtivo
        };

        if (sfd.ShowDialog() != true) return;

        try
        {
            Plano3DDxfService.Exportar(
                sfd.FileName,
                _perfil,
                _tramos,
                Globais.CaminhoProjetoAtivo,
                _travessias);

            MessageBox.Show("DXF exportado com sucesso:\n" + sfd.FileName,
                "Exportar DXF 3D", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao exportar o DXF:\n" + ex.Message,
                "Exportar DXF 3D — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void btnExportarKml3D_Click(object sender, RoutedEventArgs e)
    {
        bool temPerfil = _perfil != null && _perfil.Vertices.Count >= 1;
        bool temTramos = _tramos.Any(t => t.Estruturas.Count > 0);
        bool temTravessias = _travessias.Any(t => (t.Perfil != null && t.Perfil.Vertices.Count >= 1) || (t.Tramo?.Estruturas.Count ?? 0) > 0);
        if (!temPerfil && !temTramos && !temTravessias)
        {
            MessageBox.Show("Não há dados no Plano 3D pra exportar.\nCarregue um perfil ou locação de estruturas antes.",
                "Exportar KML 3D", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The zone is chosen for each export, starting from the last zone received. The choice is
        // not stored back into _zonaUtm.
        var janela = new SelecionarZonaUtmWindow(_zonaUtm) { Owner = Window.GetWindow(this) };
        if (janela.ShowDialog() != true) return;
        int zona = janela.ZonaSelecionada;

        // A null project name falls back to "Projeto". This name also goes to the exporter.
        string nomeProjeto = Path.GetFileNameWithoutExtension(Globais.NomeProjetoAtivo ?? "Projeto");
        var sfd = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Exportar Plano 3D para KML",
            Filter = "Google Earth KML (*.kml)|*.kml",
            DefaultExt = ".kml",
            FileName = nomeProjeto + "_Plano3D",
            InitialDirectory = Globais.CaminhoProjetoAtivo
        };

        if (sfd.ShowDialog() != true) return;

        try
        {
            Plano3DKmlService.Exportar(
                sfd.FileName,
                _perfil,
                _tramos,
                Globais.CaminhoProjetoAtivo,
                zona,
                _travessias,
                nomeProjeto);

            MessageBox.Show("KML exportado com sucesso:\n" + sfd.FileName,
                "Exportar KML 3D", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao exportar o KML:\n" + ex.Message,
                "Exportar KML 3D — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
