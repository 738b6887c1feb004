/*
 * Holds mutable state that the whole process shares through static members. Globais keeps a fixed
 * base folder, the active project's name and path, folder paths derived from both, and the last
 * tension-per-span result. GlobaisSecoes keeps span and tension values, camera and view values,
 * gabarito listings, grid selection, tower drawing parameters and DXF text positions. Any code can
 * read or overwrite these, and every change is seen at once by all readers. The project-relative
 * paths follow whatever CaminhoProjetoAtivo holds when they are read, so it has to be set before
 * they are used.
 */
using static JalsaFen.CalculoTracaoVaoService;

namespace JalsaFen;

/// <summary>
/// Variáveis globais do sistema.
/// </summary>
public static class Globais
{
    /// <summary>
    /// A limit on project name length. The auto-property setter below does not enforce it, so any
    /// check against it happens wherever the constant is read.
    /// </summary>
    public const int TamanhoMaxNomeProjeto = 10;
    /// <summary>
    /// A fixed absolute Windows path. Every global folder below (Projetos, Config, Modelos) is
    /// built on it.
    /// </summary>
    public const string CaminhoBase = @"C:\JalsaFen-DEMO\";

    public static string NomeProjetoAtivo   { get; set; } = "";
    public static string CaminhoProjetoAtivo { get; set; } = "";

    // ── Pastas derivadas do projeto ativo (calculadas dinamicamente) ──────
    public static string CaminhoPastaProjetos  => Path.Combine(CaminhoBase, "Projetos");
    public static string CaminhoConfigGlobal   => Path.Combine(CaminhoBase, "Config");
    public static string CaminhoModelosGlobal  => Path.Combine(CaminhoBase, "Modelos");
    /// <summary>
    /// These two folders are built from CaminhoProjetoAtivo instead of CaminhoBase. Because they
    /// are expression-bodied, they are recomputed on every read, so switching the active project
    /// changes them with no refresh.
    /// </summary>
    public static string CaminhoGabaritosProjeto => Path.Combine(CaminhoProjetoAtivo, "Gabaritos");
    public static string CaminhoSecoesProjeto    => Path.Combine(CaminhoProjetoAtivo, "Secoes");

    /// <summary>
    /// This is null until a result is assigned, so readers must check for null before using it.
    /// </summary>
    public static CalculoTracaoVaoService.Resultado? UltimoResultadoTracaoVao { get; set; }
}

/// <summary>
/// A non-static class that declares only static members. Every instance therefore shares the same
/// values.
/// </summary>
public class GlobaisSecoes
{
    // ----------Variáveis Gerais--------------------------------
    public static double VAR_0000;      // VÃO
    public static double VAR_0001;       // ÂNGULO
    public static double VAR_0002; // TRAÇÃO HORIZONTAL
    public static double VAR_0003;       // COMPRIMENTO DE CORDA
    public static double VAR_0004; // TRAÇÃO TANGENCIAL
    public static double VAR_0005;       // FLECHA MSN
    public static double VAR_0006;       // TRAÇÃO INICIAL
    public static double VAR_EDS;       // INICIAL OU SOBRE PARAMETRO EDS
    public static double VAR_0008;       // INICIAL OU SOBRE PARAMETRO CONTROLE
    public static double VAR_0009;     // INICIAL OU SOBRE PARAMETRO ROMPIMENTO
    public static double VAR_0010;     // FINAL OU SOBRE PARAMETRO CONTROLE
    public static double VAR_0011;     // FINAL OU SOBRE PARAMETRO ROMPIMENTO
    /// <summary>
    /// The angle is kept in degrees, and multiplying by 2π/360 converts it to radians before taking
    /// the cosine. For example, 60° becomes π/3 with cosine 0.5.
    /// </summary>
    public static double VAR_0012; // CTAH*COS(CTA*2*PI()/360)
    public static double VAR_0013; // CTAH*SIN
    public static double VAR_0014;
    public static double VAR_0015;
    public static double VAR_0016; // REL
    public static double VAR_0102;       //temporaria
    public static double VAR_0103;       //flecha
    public static double FlechaSVIHTemp001; // Flecha SVIH
    public static double FlechaSVFHTemp001;
    public static double TracaoTangInicial001; //  Tração Tangencial Inicial
    public static double TracaoHorizInicial001; // Tração Horizontal Inicial
    public static double FlechaSVITTemp001; //  Flecha SVIT
    public static double TracaoTangVentoMaxInicial001; // Tração Tangencial Vento_Max Inicial
    public static double TracaoHorizVentoMaxInicial001;
    public static double PesoVirtualVentoMaxInicial001;
    public static double FlechaVMInicialTemp001;
    public static double TracaoTangFinal001;
    public static double TracaoHorizFinal001;
    public static double FlechaSVFTTemp001;
    public static double TracaoTangVentoMaxFinal001;
    public static double TracaoHorizVentoMaxFinal001;
    public static double PesoVirtualVentoMaxFianl001;
    public static double FlechaVMFinalTemp001;
    public static int Cri;
    public static int Href;
    public static double trac2;
    public static double DistPlanta;
    public static double DistVista3D;
    public static double MoverHorizontal;
    public static double MoverVertical;
    public static double InversoMV;
    public static double InversoMH;
    public static double NearDistancia;
    public static double FarDistancia;
    public static double MoverHorizontal3D;
    public static double MoverVertical3D;
    public static double PosicaoCameraZ;
    public static double LookDirX001;
    public static double LookDirY001;
    public static double LookDirZ001;
    public static double VisaoCamera3D;
    public static double EstatusB;
    public static double DistanciaCamera3D;

    // ── Configurações de Locação ──────────────────────────────────────────

    public static string TipoLocacao;
    /// <summary>
    /// This has no initializer, so it reads as null until something assigns it.
    /// </summary>
    public static string TipoLocacaoTorre { get; set; }

    // ── Listagens do Gabarito ─────────────────────────────────────────────
    public static List<DadosGabarito> ListagemGabarito  { get; set; } = [];
    public static List<DadosGabarito> ListaExtensaoAtual { get; set; } = [];

    // Índices nos arrays da listagem
    public static int IndicePA = 17, IndicePB = 18, IndicePC = 19, IndicePD = 20;
    public static int IndiceAFA = 21, IndiceAFB = 22, IndiceAFC = 23, IndiceAFD = 24;
    public static int IndiceCTA = 29, IndiceCTB = 30, IndiceCTC = 31, IndiceCTD = 32;
    public static int IndiceLGA = 35, IndiceLGB = 36, IndiceLGC = 37, IndiceLGD = 38;

    // ── Seleção no DataGrid ───────────────────────────────────────────────
    public static int LinhaClicada         { get; set; } = -1;
    /// <summary>
    /// Both selections are typed as object, so readers have to cast them to the concrete type they
    /// expect.
    /// </summary>
    public static object? EstruturaSelecionada { get; set; } = null;
    public static object? TorreSelecionada      { get; set; } = null;

    public static double HGAB = 0, INCL = 0;
    /// <summary>
    /// This flag is stored as text and not as a bool. Any test against it must match the exact
    /// spelling, such as "NAO".
    /// </summary>
    public static string DesenharGabarito = "NAO";

    /// <summary>
    /// These string fields have no initializer and start as null, unlike the colour fields below,
    /// which have defaults.
    /// </summary>
    public static string TIPOSC;
    public static string POSPe01;
    public static string POSPe02;
    public static string POSPe03;
    public static string POSPe04;
    public static string NPe01;
    public static string NPe02;
    public static string NPe03;
    public static string NPe04;

    /// <summary>
    /// The default colours alternate across the four feet: feet 1 and 3 share one name, and feet 2
    /// and 4 share another.
    /// </summary>
    public static string CorPe01 = "Vermelho";
    public static string CorPe02 = "Cian";
    public static string CorPe03 = "Vermelho";
    public static string CorPe04 = "Cian";

    public static double AlturaLetrasPes = 0.4;

    public static string ArqModeloSC;
    public static double AFLMinimoSC;
    public static double AFLMaximoSC;
    public static double AngPernaSC;
    public static double AngESQuerda;
    public static double AngDIReita;
    public static double MenorPe;
    public static double MaiorPe;
    public static double AlturaLetrasCR = 0.6;

    /// <summary>
    /// The numeric tower and cross-rope parameters start at 0 until they are assigned.
    /// </summary>
    public static double ComprSC;
    public static double CotaPCTorre;
    public static string TIPOCR;
    public static string ArqModeloCR;
    public static double AFLMinimoCR;
    public static double AFLMaximoCR;
    public static double AnguloMastroCR;
    public static double QuantAlturaCROSS;
    public static double DistMastros;
    public static double ComprCR;
    public static double HTorre;
    public static double LTorre;
    public static double PeTorre;
    public static double ExTorre;
    public static double EspessuraLinhaAuto = 0.3;
    public static double EspessuraLinhaCR = 0.3;
    /// <summary>
    /// DesenhoDXF, LarguraAtual and the width fields below start at false or 0. They only take
    /// meaning after drawing code has written them.
    /// </summary>
    public static bool DesenhoDXF = false;
    public static double LarguraAtual = 0.0;

    public static int VarPOSI = 0;
    public static double LarguraInicialDXF = 0;
    public static double MaiorLarguraDXF = 0;
    public static double MaiorLarguraCR = 0;

    /// <summary>
    /// Each list holds (X, Y) pairs for one drawing series in plan view. Every list starts empty.
    /// </summary>
    public static List<(double X, double Y)> PlantaP3 { get; set; } = [];
    public static List<(double X, double Y)> PlantaP4 { get; set; } = [];
    public static List<(double X, double Y)> PlantaP5 { get; set; } = [];
    public static List<(double X, double Y)> PlantaP6 { get; set; } = [];

    /// <summary>
    /// These are the matching profile series, also stored as (X, Y) pairs and starting empty.
    /// </summary>
    public static List<(double X, double Y)> PerfilP3 { get; set; } = [];
    public static List<(double X, double Y)> PerfilP4 { get; set; } = [];
    public static List<(double X, double Y)> PerfilP5 { get; set; } = [];

    public static List<(double X, double Y)> PerfilP6 { get; set; } = [];

    // ── Posições dos textos DXF — SC Autoportante ─────────────────────────
    public static double Autop_TorreNum_X, Autop_TorreNum_Y;
    public static double Autop_TorreTipo_X, Autop_TorreTipo_Y;
    public static double Autop_AlturaEstrutura_X, Autop_AlturaEstrutura_Y;
    public static double Autop_ProgEstrutura_X, Autop_ProgEstrutura_Y;
    public static double Autop_DeflexaoEstrutura_X, Autop_DeflexaoEstrutura_Y;
    public static double Autop_ElevacaoEstrutura_X, Autop_ElevacaoEstrutura_Y;
    public static double Autop_PeA_X, Autop_PeA_Y;
    public static double Autop_PeB_X, Autop_PeB_Y;
    public static double Autop_PeC_X, Autop_PeC_Y;
    public static double Autop_PeD_X, Autop_PeD_Y;
    public static double Autop_AflorPeA_X, Autop_AflorPeA_Y;
    public static double Autop_AflorPeB_X, Autop_AflorPeB_Y;
    public static double Autop_AflorPeC_X, Autop_AflorPeC_Y;
    public static double Autop_AflorPeD_X, Autop_AflorPeD_Y;
    public static double Autop_DeltaH_X, Autop_DeltaH_Y;
    public static double Autop_FormacaoEstrutura_X, Autop_FormacaoEstrutura_Y;
    public static double Autop_CircPA_X, Autop_CircPA_Y;
    public static double Autop_CircPB_X, Autop_CircPB_Y;
    public static double Autop_CircPC_X, Autop_CircPC_Y;
    public static double Autop_CircPD_X, Autop_CircPD_Y;
    public static double Autop_AlturaTexto;
    public static double Autop_CircRaio;
    public static double Autop_EstruturaRe_X, Autop_EstruturaRe_Y;
    public static double Autop_EstruturaVante_X, Autop_EstruturaVante_Y;

    // ── Posições dos textos DXF — SC CR Achatado ──────────────────────────
    public static double Cross_TorreNum_X, Cross_TorreNum_Y;
    public static double Cross_TorreTipo_X, Cross_TorreTipo_Y;
    public static double Cross_AlturaEstrutura_X, Cross_AlturaEstrutura_Y;
    public static double Cross_ProgEstrutura_X, Cross_ProgEstrutura_Y;
    public static double Cross_ElevacaoEstrutura_X, Cross_ElevacaoEstrutura_Y;
    public static double Cross_MastroE_X, Cross_MastroE_Y;
    public static double Cross_MastroF_X, Cross_MastroF_Y;
    public static double Cross_AflorMastroE_X, Cross_AflorMastroE_Y;
    public static double Cross_AflorMastroF_X, Cross_AflorMastroF_Y;
    public static double Cross_DeltaH_X, Cross_DeltaH_Y;
    public static double Cross_FormacaoEstrutura_X, Cross_FormacaoEstrutura_Y;
    public static double Cross_AlturaTexto;
    public static double Cross_EstruturaRe_X, Cross_EstruturaRe_Y;
    public static double Cross_EstruturaVante_X, Cross_EstruturaVante_Y;

    /// <summary>
    /// This has no initializer, so it stays null until a section configuration path is assigned.
    /// </summary>
    public static string CaminhoConfigSecaoAtual { get; set; }
}
