/*
 * Manages the active project and its tramos in the main window: loading a project's profile, saved
 * tramos and DXF layers, creating tramos, switching the canvas into structure or sphere insertion
 * modes, and temporarily editing a travessia in place of the main layout. Window_Loaded and
 * CarregarPerfil run the same load-and-draw sequence: plotação, then terrain, planta, 3D view and
 * saved travessias, then fit-to-view. The fields _tramoAtual, _criterioTramo, _estruturasLocadas
 * and _numEstrAtual describe the active tramo and are reset or replaced together. Entering
 * travessia edit stores them in the backup fields and redirects CaminhoTramosAtivo to the
 * travessia folder until the edit is left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;

namespace JalsaFen;

/// <summary>Janela principal: projeto ativo, tramos, inserção de estruturas/esferas e edição de travessias.</summary>
public partial class MainWindow : Window
{
    private CaboModel _caboAtual;
    private bool _atualizandoCarga;
    private PerfilData _perfilAtual;
    private List<CaboModel> _cabosCacheDesenho;
    private const double ZoomStep = 1.15;
    private const double ZoomMin = 0.05;
    private const double ZoomMax = 50d;
    private bool _isPanning;
    private Point _panStart;
    private CadTool _toolAtual;
    private const double BaseYCanvas = 2500d;
    private const double AlturaFaixaPlanta = 140d;
    private double _cotaMin;
    private bool _modoInsercao;
    private EstruturaLocada _estruturaPendente;
    private PontoTerrenoPerfil _snapPontoAtual;
    /// <summary>
    /// Pending first point of a measurement; null when none. Cleared on entering travessia edit so
    /// a measurement cannot start on one profile and end on another.
    /// </summary>
    private (double, double)? _medicaoPontoA;
    private InserirEstruturaWindow _janInserir;
    private double _esferaPendentePeso;
    private double _esferaPendenteDiametro;
    private int? _esferaPendenteDistribuirQtd;
    private InserirEsferaWindow _janInserirEsfera;
    private BarraEdicaoWindow _barraEdicao;
    private Action<EstruturaLocada, TramoLocado> _callbackSelecaoEstrutura;
    private bool _selecaoEstruturaTodosTramos;
    private Action<double, double> _callbackPickObstaculo;
    private Action<TramoLocado> _callbackSelecaoTramo;
    private Action<TramoLocado, CaboSelecionadoTramo> _callbackSelecionarCircuito;
    private Action<TramoLocado, CaboSelecionadoTramo, PontoPickadoPerfil, PontoPickadoPerfil, CaboModel> _callbackAjusteGraficoClique1;
    private Action<PontoPickadoPerfil> _callbackPickPontoTramoAuto;
    private TramoLocado _tramoExcluirSelecao;
    private (double prog, double cota)? _snapObstaculoAtual;
    private RompimentoDxfInfo _ultimoRompimento;
    private EstruturaLocada _estruturaMoverOrigem;
    private TramoLocado _tramoMoverOrigem;
    private bool _modoEdicaoTravessia;
    private TravessiaWindow _travessiaWindowAtiva;
    /// <summary>
    /// These three backups hold references to the main project's profile and lists while a
    /// travessia is edited, not copies. The travessia replaces the live fields with other objects,
    /// so the backed-up lists stay untouched.
    /// </summary>
    private PerfilData _perfilAtualBackupTravessia;
    private List<TramoLocado> _tramosLocadosBackupTravessia;
    private List<EstruturaLocada> _estruturasLocadasBackupTravessia;

    /// <summary>Pasta onde os tramos são salvos: a do projeto ou, em edição de travessia, a da travessia.</summary>
    private string CaminhoTramosAtivo => _modoEdicaoTravessia ? _caminhoTravessiaEmEdicao : Globais.CaminhoProjetoAtivo;

    private List<CaboModel> _cabos = new List<CaboModel>();
    private List<PolilinhaDxf> _interferenciasDxfUtm = new List<PolilinhaDxf>();
    private List<TextoDxf> _interferenciasTextosUtm = new List<TextoDxf>();
    private List<PolilinhaDxf> _dxfApoioPerfilPolilinhas = new List<PolilinhaDxf>();
    private List<TextoDxf> _dxfApoioPerfilTextos = new List<TextoDxf>();
    private Dictionary<string, CriterioModel> _criteriosCacheDesenho = new Dictionary<string, CriterioModel>();
    /// <summary>
    /// Initial view values: zoom factor 1 and a 40-unit pan offset on both axes.
    /// </summary>
    private double _zoomFator = 1d;
    private double _panOffsetX = 40d;
    private double _panOffsetY = 40d;
    private bool _mostrarGrade = true;
    private double _escalaH = 1d;
    private double _escalaV = 10d;
    private string _corFundoDesenhoHex = "#040F15";
    private ConfiguracoesProjeto _cfgTexto = new ConfiguracoesProjeto();
    /// <summary>
    /// An empty string means no tramo is active; the tramo label then shows "—".
    /// </summary>
    private string _tramoAtual = "";
    private string _criterioTramo = "";
    /// <summary>
    /// Number given to the next inserted structure, computed as the highest existing Numero plus 1,
    /// or 1 when the tramo has no structures.
    /// </summary>
    private int _numEstrAtual = 1;
    private List<TramoLocado> _tramosLocados = new List<TramoLocado>();
    /// <summary>
    /// Holds the same list instance as the active TramoLocado.Estruturas (see CriarNovoTramoAtivo
    /// and CarregarPlotacao), so structures added here are also in the tramo.
    /// </summary>
    private List<EstruturaLocada> _estruturasLocadas = new List<EstruturaLocada>();
    private readonly List<UIElement> _marcadoresTracaoVao = new List<UIElement>();
    private List<TravessiaData> _travessias = new List<TravessiaData>();
    private string _caminhoTravessiaEmEdicao = "";
    private string _tramoAtualBackupTravessia = "";
    private string _criterioTramoBackupTravessia = "";
    private int _numEstrAtualBackupTravessia = 1;
    private bool _painelExpandido = true;

    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Grid, zoom status, project labels, cables, criteria and palette are always set up.
    /// Everything after that needs both an open project and a loadable profile, and stops early
    /// without one.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        DesenharGrade(5000d, 3000d);
        AtualizarStatusZoom();
        AtualizarProjetoAtivo();
        CarregarCabos();
        CarregarListaCriterios();
        InicializarCoresPaleta();
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo)) return;

        CarregarConfiguracoes();
        _perfilAtual = PerfilService.Carregar(Globais.CaminhoProjetoAtivo);
        // Without a profile nothing is drawn, and the plotação is not loaded either.
        if (_perfilAtual is null) return;

        // Tramos are loaded into memory before the terrain and the other views are drawn.
        CarregarPlotacao();
        DesenharTerreno();
        plantaControl.AtualizarAlinhamento(_perfilAtual.Vertices, _perfilAtual.ZonaUtmNumero);
        plano3DControl.AtualizarAlinhamento(_perfilAtual);
        CarregarTravessiasSalvas();
        // Interference DXF is read only when the profile has a path and the file exists. The
        // planta and the strip are then refreshed with the polylines and texts.
        if (!string.IsNullOrEmpty(_perfilAtual.CaminhoDxfInterferencias) && File.Exists(_perfilAtual.CaminhoDxfInterferencias))
        {
            try
            {
                _interferenciasDxfUtm = InterferenciasDxfService.Carregar(_perfilAtual.CaminhoDxfInterferencias);
                _interferenciasTextosUtm = InterferenciasDxfService.CarregarTextos(_perfilAtual.CaminhoDxfInterferencias);
                plantaControl.AtualizarInterferenciasDxf(_interferenciasDxfUtm, _interferenciasTextosUtm, _perfilAtual.ZonaUtmNumero);
                DesenharFaixaPlanta();
            }
            catch
            {
            }
        }
        CarregarDxfApoioPerfilAtual();
        DesenharDxfApoioPerfil();
        // Fit-to-view is deferred until the window content has rendered. _perfilAtual is checked
        // again at that moment.
        ContentRendered += (_, _) =>
        {
            if (_perfilAtual is not null) EncaixarPerfil();
        };
    }

    private void TxtTitulo_Click(object sender, MouseButtonEventArgs e)
    {
        // Opens a web page in the default browser through the shell (UseShellExecute).
        Process.Start(new ProcessStartInfo("https://empresa.example/") { UseShellExecute = true });
    }

    /// <summary>
    /// Toggles the side panel between a 34-wide collapsed strip and a 340-wide panel (minimum 260).
    /// The flag is flipped last, so each branch reads the state before the click.
    /// </summary>
    private void HeaderPainel_Click(object sender, MouseButtonEventArgs e)
    {
        if (_painelExpandido)
        {
            tabControle.Visibility = Visibility.Collapsed;
            splitterPainel.Visibility = Visibility.Collapsed;
            colPainel.Width = new GridLength(34d);
            colPainel.MinWidth = 0d;
            txtHeaderPainel.Visibility = Visibility.Collapsed;
            iconChevronPainel.Kind = PackIconKind.ChevronRight;
        }
        else
        {
            tabControle.Visibility = Visibility.Visible;
            splitterPainel.Visibility = Visibility.Visible;
            colPainel.Width = new GridLength(340d);
            colPainel.MinWidth = 260d;
            txtHeaderPainel.Visibility = Visibility.Visible;
            iconChevronPainel.Kind = PackIconKind.ChevronLeft;
        }
        _painelExpandido = !_painelExpandido;
    }

    private void AtualizarProjetoAtivo()
    {
        txtProjetoAtivo.Text = "Projeto: " + Globais.NomeProjetoAtivo;
        lblProjetoAtivoVal.Text = Globais.NomeProjetoAtivo;
        txtCaminhoProjeto.Text = Globais.CaminhoProjetoAtivo;
    }

    private void btnNovoTramo_Click(object sender, RoutedEventArgs e)
    {
        // Two guards run in order, open project first and then loaded profile. The tramo is
        // created only when the dialog returns true, not on cancel or close.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Abra ou crie um projeto antes de criar um tramo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_perfilAtual is null)
        {
            MessageBox.Show("Carregue um perfil antes de criar um tramo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var win = new NovoTramoWindow(Globais.CaminhoProjetoAtivo) { Owner = this };
        if (win.ShowDialog() != true) return;
        CriarNovoTramoAtivo(win.NomeTramo, win.CriterioSelecionado, win.CriterioPR1Selecionado, win.CriterioPR2Selecionado, win.CriterioCirc2Selecionado);
    }

    /// <summary>Cria (ou recria) o tramo ativo, salva a plotação vazia e abre a janela de inserção de estruturas.</summary>
    public void CriarNovoTramoAtivo(string nomeTramo, string criterio, string critPR1, string critPR2, string critCirc2 = "")
    {
        // Any tramo with the same name is removed first, so reusing a name discards its structures
        // in memory. It is then saved with an empty structure list and the numbering restarts at
        // 1.
        _tramoAtual = nomeTramo;
        _criterioTramo = criterio;
        _numEstrAtual = 1;
        _tramosLocados.RemoveAll(t => t.NomeTramo == _tramoAtual);
        // A fresh list shared with the new TramoLocado, so later insertions land in this tramo.
        _estruturasLocadas = new List<EstruturaLocada>();
        _tramosLocados.Add(new TramoLocado
        {
            NomeTramo = _tramoAtual,
            Criterio = _criterioTramo,
            CriterioCirc2 = critCirc2,
            CriterioPR1 = critPR1,
            CriterioPR2 = critPR2,
            Estruturas = _estruturasLocadas
        });
        // Saves to CaminhoTramosAtivo, which is the travessia folder while a travessia is being
        // edited.
        PlotacaoService.Salvar(CaminhoTramosAtivo, _tramoAtual, _criterioTramo, _estruturasLocadas, critPR1, critPR2, critCirc2, null, null, null, null, null, null);
        DesenharEstruturas();
        lblTramoAtivoVal.Text = _tramoAtual;
        SetStatus($"Tramo \"{_tramoAtual}\" (Critério: {_criterioTramo}) criado.");
        // A new insertion window is opened on each call and replaces the previous reference in
        // _janInserir.
        _janInserir = new InserirEstruturaWindow(this, _tramoAtual, Globais.CaminhoProjetoAtivo) { Owner = this };
        RegistrarFechamentoJanInserir(_janInserir);
        _janInserir.AtualizarNumero(_numEstrAtual);
        _janInserir.Show();
    }

    /// <summary>Recarrega os tramos salvos do projeto e ativa o último.</summary>
    private void CarregarPlotacao()
    {
        // Clears all tramo state, then reloads from the project folder. The last tramo returned
        // becomes active. With no project open, everything stays empty and the label shows "—".
        _tramosLocados.Clear();
        _estruturasLocadas.Clear();
        _tramoAtual = "";
        _criterioTramo = "";
        _numEstrAtual = 1;
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo)) return;

        CarregarConfiguracoes();
        _tramosLocados = PlotacaoService.CarregarTodos(Globais.CaminhoProjetoAtivo);
        if (_tramosLocados.Count > 0)
        {
            var ultimo = _tramosLocados.Last();
            _tramoAtual = ultimo.NomeTramo;
            _criterioTramo = ultimo.Criterio;
            _estruturasLocadas = ultimo.Estruturas;
            // Example: structures numbered 1, 2 and 5 give 6 as the next number, so gaps are not
            // refilled.
            _numEstrAtual = _estruturasLocadas.Count > 0 ? _estruturasLocadas.Max(es => es.Numero) + 1 : 1;
        }
        lblTramoAtivoVal.Text = string.IsNullOrEmpty(_tramoAtual) ? "—" : _tramoAtual;
    }

    /// <summary>
    /// Entra em modo de inserção: o próximo clique no perfil vira uma EstruturaLocada.
    /// </summary>
    public void EntrarModoInsercao(EstruturaLocada template, InserirEstruturaWindow janela)
    {
        // Stores the template object itself. Mode flag and cross cursor mark that the next profile
        // click is a placement.
        _estruturaPendente = template;
        _janInserir = janela;
        _modoInsercao = true;
        cadBorder.Cursor = Cursors.Cross;
        SetStatus($"Tramo {_tramoAtual} — Clique no perfil para posicionar a estrutura #{_numEstrAtual}.");
    }

    public void EncerrarModoInsercao()
    {
        // Resets every piece of insertion state at once: pending template, snap point and its
        // drawing, the return button and the window reference.
        _modoInsercao = false;
        _estruturaPendente = null;
        _snapPontoAtual = null;
        snapCanvas.Children.Clear();
        cadBorder.Cursor = null;
        btnVoltarInsercao.Visibility = Visibility.Collapsed;
        _janInserir = null;
        SetStatus("Inserção de estruturas encerrada.");
    }

    /// <summary>Prepara a inserção de uma esfera de sinalização (possivelmente distribuída): o próximo clique no PR1 ou PR2 vira a esfera/esferas.</summary>
    public void EntrarModoInsercaoEsfera(double peso, double diametroM, int? distribuirQtd, InserirEsferaWindow janela)
    {
        // A null distribuirQtd means a single sphere on a clicked point. A value means that many
        // spheres spread over a clicked span, and the status text is chosen to match.
        _esferaPendentePeso = peso;
        _esferaPendenteDiametro = diametroM;
        _esferaPendenteDistribuirQtd = distribuirQtd;
        _janInserirEsfera = janela;
        _toolAtual = CadTool.InserirEsfera;
        cadBorder.Cursor = Cursors.Cross;
        AtualizarBotoesToolbar();
        SetStatus(distribuirQtd.HasValue
            ? $"Clique num vão do para-raios (PR1 ou PR2) para distribuir {distribuirQtd.Value} esferas."
            : "Clique no cabo para-raios (PR1 ou PR2) para inserir uma esfera de sinalização.");
    }

    public void EncerrarModoInsercaoEsfera()
    {
        // The tool is reset only if it is still InserirEsfera, so a tool picked in the meantime is
        // not overridden.
        _esferaPendenteDistribuirQtd = null;
        _janInserirEsfera = null;
        if (_toolAtual == CadTool.InserirEsfera)
        {
            _toolAtual = CadTool.Select;
            cadBorder.Cursor = null;
            AtualizarBotoesToolbar();
            SetStatus("Inserção de esferas encerrada.");
        }
    }

    /// <summary>Entra no modo de exclusão de esfera: o próximo clique perto de uma esfera no perfil a exclui.</summary>
    public void EntrarModoExcluirEsfera()
    {
        // Switches the CAD tool to sphere deletion and refreshes the toolbar buttons so they show
        // the new tool.
        _toolAtual = CadTool.ExcluirEsfera;
        cadBorder.Cursor = Cursors.Cross;
        AtualizarBotoesToolbar();
        SetStatus("Clique perto de uma esfera no perfil para excluí-la.");
    }

    /// <summary>Mostra o botão "Voltar à Inserção", deixando o perfil livre para zoom/pan.</summary>
    public void MostrarBotaoVoltarInsercao(InserirEstruturaWindow janela)
    {
        // Keeps the insertion window reference so the return button can show it again after free
        // zoom/pan.
        _janInserir = janela;
        btnVoltarInsercao.Visibility = Visibility.Visible;
        SetStatus("Dê zoom/pan no perfil e clique em 'Voltar à Inserção' quando terminar.");
    }

    private void btnVoltarInsercao_Click(object sender, RoutedEventArgs e)
    {
        // The edit bar takes priority over the insertion window. It is cleared after being shown,
        // so the next use of the button goes back to the insertion window.
        btnVoltarInsercao.Visibility = Visibility.Collapsed;
        if (_barraEdicao is not null)
        {
            // modo edição: volta pra barra de edição em vez da janela de inserção
            _barraEdicao.Show();
            _barraEdicao = null;
        }
        else
        {
            _janInserir?.Show();
            SetStatus("Janela de inserção restaurada.");
        }
    }

    /// <summary>Prepara o botão "Voltar à Barra" para retornar à barra de edição.</summary>
    public void MostrarBotaoVoltarBarra(BarraEdicaoWindow barra)
    {
        // The same button is reused, with its caption changed to point back to the edit bar.
        _barraEdicao = barra;
        btnVoltarInsercao.Content = "Voltar à Barra";
        btnVoltarInsercao.Visibility = Visibility.Visible;
        SetStatus("Dê zoom/pan no perfil e clique em 'Voltar à Barra' quando terminar.");
    }

    /// <summary>Abre a janela "Carregar Nuvem".</summary>
    private void btnCarregarNuvem_Click(object sender, RoutedEventArgs e)
    {
        // Without an open project only the status bar is updated and no window opens. The load
        // window calls back into CarregarPerfil.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            SetStatus("Abra um projeto antes de carregar uma nuvem de pontos.");
            return;
        }
        var win = new CarregarNuvemWindow(this) { Owner = this };
        win.ShowDialog();
    }

    /// <summary>Chamado pelo CarregarNuvemWindow quando o perfil é gerado: recarrega os tramos e redesenha perfil, planta e 3D.</summary>
    public void CarregarPerfil(PerfilData dados)
    {
        // Reload order: plotação, support DXF, terrain, planta, 3D and travessias. Fit-to-view is
        // queued at Background priority, so it runs after the pending layout and render work.
        _perfilAtual = dados;
        CarregarPlotacao();
        CarregarDxfApoioPerfilAtual();
        DesenharTerreno();
        DesenharDxfApoioPerfil();
        plantaControl.AtualizarAlinhamento(dados.Vertices, dados.ZonaUtmNumero);
        plano3DControl.AtualizarAlinhamento(dados);
        CarregarTravessiasSalvas();
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EncaixarPerfil));
        // F0 rounds the extension to whole metres, for example 1234.6 becomes "1235".
        string extStr = $"{dados.ExtensaoTotal:F0}";
        // With at least two vertices, the label shows first → last vertex name, for example "V1 →
        // V9". This replaces the tramo name shown by CarregarPlotacao.
        string vertStr = dados.Vertices.Count >= 2
            ? dados.Vertices[0].Nome + " → " + dados.Vertices[^1].Nome
            : "—";
        lblTramoAtivoVal.Text = vertStr;
        SetStatus($"Perfil desenhado: {dados.Pontos.Count} pontos, extensão {extStr} m.");
    }

    /// <summary>Abre a janela de Perfil de Travessia.</summary>
    private void btnPerfilTravessia_Click(object sender, RoutedEventArgs e)
    {
        // The travessia window is modeless (Show), so the main window stays usable while it is
        // open.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Abra ou crie um projeto antes de criar uma travessia.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var win = new TravessiaWindow(this) { Owner = this };
        win.Show();
    }

    /// <summary>
    /// Entra em modo de edição de uma travessia existente: salva o estado atual do tramo e desenha a
    /// travessia como se fosse o tramo ativo do projeto.
    /// </summary>
    public void EntrarModoEdicaoTravessia(TravessiaData travessia, TravessiaWindow janela)
    {
        // Only one travessia can be edited at a time. A second request is refused before any state
        // changes, which keeps the backups from being overwritten.
        if (_modoEdicaoTravessia)
        {
            MessageBox.Show("Já existe uma travessia em edição. Conclua a edição atual (botão \"Concluir Edição da Travessia\") antes de editar outra.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // salva o estado do tramo principal
        _perfilAtualBackupTravessia = _perfilAtual;
        // Backup of the whole active-tramo state. SairModoEdicaoTravessia is expected to restore
        // from these fields.
        _tramosLocadosBackupTravessia = _tramosLocados;
        _tramoAtualBackupTravessia = _tramoAtual;
        _criterioTramoBackupTravessia = _criterioTramo;
        _estruturasLocadasBackupTravessia = _estruturasLocadas;
        _numEstrAtualBackupTravessia = _numEstrAtual;

        // From here CaminhoTramosAtivo returns the travessia folder, so tramo saves go there
        // instead of the project.
        _modoEdicaoTravessia = true;
        // The folder is derived from the project path and the travessia name.
        _caminhoTravessiaEmEdicao = TravessiaService.CaminhoTravessia(Globais.CaminhoProjetoAtivo, travessia.Nome);
        _travessiaWindowAtiva = janela;

        // carrega a travessia como se fosse o tramo ativo
        _perfilAtual = travessia.Perfil;
        // The travessia's own Estruturas list becomes the live list, so insertions change
        // travessia.Tramo directly. The next number is worked out as for a loaded tramo.
        if (travessia.Tramo is not null)
        {
            _tramosLocados = new List<TramoLocado> { travessia.Tramo };
            _tramoAtual = travessia.Tramo.NomeTramo;
            _criterioTramo = travessia.Tramo.Criterio;
            _estruturasLocadas = travessia.Tramo.Estruturas;
            _numEstrAtual = _estruturasLocadas.Count > 0 ? _estruturasLocadas.Max(e => e.Numero) + 1 : 1;
        }
        else
        {
            // travessia sem tramo — sem estruturas ainda
            _tramosLocados = new List<TramoLocado>();
            _tramoAtual = "";
            _criterioTramo = "";
            _estruturasLocadas = new List<EstruturaLocada>();
            _numEstrAtual = 1;
        }

        // banner e limpa camadas que são do tramo principal
        txtBannerEdicaoTravessia.Text = "Editando travessia \"" + travessia.Nome + "\" — este NÃO é o traçado principal";
        bannerEdicaoTravessia.Visibility = Visibility.Visible;
        // Layers that belong to the main layout are cleared; the null-conditionals tolerate
        // canvases that do not exist.
        travessiasCanvas?.Children.Clear();
        snapCanvas?.Children.Clear();
        rompimentoCanvas?.Children.Clear();
        dxfApoioCanvas?.Children.Clear();
        _medicaoPontoA = null;

        CarregarDxfApoioPerfilAtual();
        DesenharTerreno();
        DesenharDxfApoioPerfil();
        DesenharMarcadoresTravessias();
        lblTramoAtivoVal.Text = string.IsNullOrEmpty(_tramoAtual) ? "—" : _tramoAtual;
        // Queued after the redraws, so the view fits the travessia's profile.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EncaixarPerfil));
        SetStatus("Editando travessia \"" + travessia.Nome + "\".");
    }

    /// <summary>
    /// Leaves travessia edit from the banner button, whichever window opened it.
    /// </summary>
    private void btnConcluirEdicaoTravessia_Click(object sender, RoutedEventArgs e) => SairModoEdicaoTravessia();

    /// <summary>Sai do modo de edição de travessia se ele foi aberto por esta janela.</summary>
    public void SairModoEdicaoTravessiaSeAtiva(TravessiaWindow janela)
    {
        // ReferenceEquals ensures that closing some other TravessiaWindow does not end an edit
        // started by a different window.
        if (_modoEdicaoTravessia && ReferenceEquals(_travessiaWindowAtiva, janela))
            SairModoEdicaoTravessia();
    }
}
