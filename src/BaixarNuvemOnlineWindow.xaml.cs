/*
 * Collects an area outline from a DXF file, an axis-vertex file, an API key and a UTM zone,
 * downloads an elevation GeoTIFF for a padded latitude/longitude box around that outline, and
 * reads it into terrain points clipped by the outline. One action button drives two stages, chosen
 * by _modoConfirmacao. In the search stage it downloads the points, previews the outline on the
 * plan control and switches to confirmation. In the confirmation stage it triangulates the points,
 * builds the profile, saves it when a project path is set, passes it to the main window and
 * closes. The fields _contornoUtm, _vertices and _pontosBaixados are filled by the earlier steps
 * and read by the later ones, and the Back button returns to the search stage and discards the
 * downloaded points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace JalsaFen
{
    /// <summary>
    /// Baixa dados de elevação do Copernicus DEM (GLO-30) via OpenTopography
    /// e importa como pontos de terreno — substituindo o importador de LiDAR
    /// para projetos onde o LiDAR ainda não está disponível.
    ///
    /// Fluxo:
    ///   1. Pega a área de trabalho de um DXF (contorno fechado ou retângulo delimitador).
    ///   2. Consulta a API da OpenTopography para o bbox.
    ///   3. Lê os pixels do GeoTIFF recebido e converte para TerrenoPonto.
    ///   4. Dispara o mesmo fluxo de triangulação + perfil que o importador de LiDAR usa.
    /// </summary>
    public partial class BaixarNuvemOnlineWindow : Window
    {
        /// <summary>
        /// The main window receives the finished profile, and the plan control shows and clears the
        /// outline preview.
        /// </summary>
        private readonly MainWindow _mainWindow;
        private readonly PlantaControl _plantaControl;

        /// <summary>
        /// Null until a DXF loads and after a failed load. When set, its last point equals its
        /// first, whether it came from a closed polyline or from the five-point bounding rectangle.
        /// </summary>
        private List<(double E, double N)>? _contornoUtm;   // contorno para máscara de pontos
        private List<VerticeAlinhamento>? _vertices;
        /// <summary>
        /// Set only after a successful search and cleared by Back. Confirmation does nothing while
        /// it is null.
        /// </summary>
        private List<TerrenoPonto>? _pontosBaixados;        // preview antes da confirmação
        /// <summary>
        /// False means the action button searches, and true means it confirms and builds the
        /// profile.
        /// </summary>
        private bool _modoConfirmacao = false;

        // ==============================================================
        // Inicialização
        // ==============================================================

        public BaixarNuvemOnlineWindow(MainWindow mainWindow, PlantaControl plantaControl)
        {
            InitializeComponent();
            _mainWindow   = mainWindow;
            _plantaControl= plantaControl;

            PopularZonas();
            // Prefills the stored key. BuscarPontosAsync saves the key again before every
            // download.
            txtApiKey.Text = OpenTopographyConfigService.CarregarApiKey();
        }

        private void PopularZonas()
        {
            foreach (var (num, desc) in UtmConverter.ZonasBrasil)
            {
                var item = new System.Windows.Controls.ComboBoxItem { Content = desc, Tag = num };
                cmbZonaUtm.Items.Add(item);
                // Zone 23 is preselected only if it appears in the zone list.
                if (num == 23) cmbZonaUtm.SelectedItem = item;
            }
        }

        /// <summary>
        /// Falls back to 23 when nothing is selected or the Tag is not an int, so both stages
        /// always get a zone number.
        /// </summary>
        private int ZonaSelecionada()
            => cmbZonaUtm.SelectedItem is System.Windows.Controls.ComboBoxItem cb
               && cb.Tag is int z
               ? z : 23;

        // ==============================================================
        // Abrir link da OpenTopography no navegador
        // ==============================================================

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true so the URL opens in the default browser instead of
            // being run as an executable. Handled stops the hyperlink's host from navigating
            // itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        // ==============================================================
        // Selecionar contorno DXF
        // ==============================================================

        private void btnSelecionarArea_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title  = "Selecionar arquivo DXF de contorno da área",
                Filter = "Arquivo DXF (*.dxf)|*.dxf|Todos os arquivos (*.*)|*.*"
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                var polilinhas = InterferenciasDxfService.Carregar(dlg.FileName);
                // All points from every polyline are flattened here only to check that geometry
                // exists and to build the fallback rectangle.
                List<(double E, double N)> todosOsPontos = polilinhas.SelectMany(p => p.Pontos).ToList();

                if (todosOsPontos.Count < 2)
                    throw new Exception("O DXF não contém nenhuma linha ou polilinha.");

                // Preferimos a polilinha fechada maior.
                var fechada = polilinhas
                    .Where(p => p.Pontos.Count >= 4
                             && p.Pontos[0] == p.Pontos[^1])
                    .OrderByDescending(p => p.Pontos.Count)
                    .FirstOrDefault();

                if (fechada != null)
                {
                    _contornoUtm = fechada.Pontos;
                    lblArea.Text = $"{_contornoUtm.Count} vértices (contorno fechado) — {Path.GetFileName(dlg.FileName)}";
                    return;
                }

                // Fallback: retângulo delimitador.
                var o = todosOsPontos.Min(p => p.E);
                var l = todosOsPontos.Max(p => p.E);
                var s = todosOsPontos.Min(p => p.N);
                var n = todosOsPontos.Max(p => p.N);

                _contornoUtm = new List<(double E, double N)>
                {
                    (o, s), (l, s), (l, n), (o, n), (o, s)
                };
                lblArea.Text = "Contorno fechado não encontrado — usando retângulo delimitador do DXF (" +
                               Path.GetFileName(dlg.FileName) + ")";
            }
            catch (Exception ex)
            {
                // Clearing the outline on failure makes the search refuse to run until a valid DXF
                // is loaded.
                _contornoUtm = null;
                lblArea.Text = "Erro ao carregar: " + ex.Message;
            }
        }

        // ==============================================================
        // Selecionar vértices do eixo
        // ==============================================================

        private void btnCarregarVertices_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title  = "Arquivo de Vértices",
                Filter = "Arquivo de texto (*.txt;*.csv)|*.txt;*.csv|Todos (*.*)|*.*"
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                _vertices = PerfilService.CarregarVertices(dlg.FileName);
                lblVertices.Text = $"{_vertices.Count} vértices carregados — {Path.GetFileName(dlg.FileName)}";
            }
            catch (Exception ex)
            {
                // As with the outline, a failed load leaves no vertices, so the search is blocked.
                _vertices = null;
                lblVertices.Text = "Erro ao carregar: " + ex.Message;
            }
        }

        // ==============================================================
        // Botão principal: Buscar Pontos OU Confirmar Área (dependendo do modo)
        // ==============================================================

        private async void btnAcao_Click(object sender, RoutedEventArgs e)
        {
            // The same button handles both stages. SetOcupado disables it during each await, which
            // prevents a second click from re-entering.
            if (_modoConfirmacao)
                await ConfirmarEDesenharAsync();
            else
                await BuscarPontosAsync();
        }

        private async Task BuscarPontosAsync()
        {
            var apiKey = txtApiKey.Text.Trim();
            if (string.IsNullOrEmpty(apiKey))
            {
                MessageBox.Show("Informe sua API Key da OpenTopography.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_contornoUtm == null || _contornoUtm.Count < 3)
            {
                MessageBox.Show("Selecione o arquivo DXF com o contorno da área.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_vertices == null || _vertices.Count < 2)
            {
                MessageBox.Show("Carregue o arquivo de vértices do eixo.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The key is saved before the download, so it is remembered even if the request fails.
            OpenTopographyConfigService.SalvarApiKey(apiKey);
            var zonaUtm = ZonaSelecionada();

            // Bbox geográfico (com 3% de margem — generosa o suficiente para não cortar o traçado).
            // A seleção final por contorno/máscara acontece depois do download.
            var contorno = _contornoUtm;

            double latMin = double.MaxValue, latMax = double.MinValue;
            double lonMin = double.MaxValue, lonMax = double.MinValue;

            // The box is built only from the outline's vertices, each converted to geographic
            // coordinates in the selected zone.
            foreach (var (E, N) in contorno)
            {
                var (lon, lat) = UtmConverter.FromUtm(E, N, zonaUtm);
                latMin = Math.Min(latMin, lat); latMax = Math.Max(latMax, lat);
                lonMin = Math.Min(lonMin, lon); lonMax = Math.Max(lonMax, lon);
            }

            // The margin is 3% of the span, with a floor of 0.001 degrees. A span of 0.05° gives
            // 0.0015, and a span of 0.02° gives 0.0006, which is raised to 0.001.
            double margemLat = Math.Max((latMax - latMin) * 0.03, 0.001);
            double margemLon = Math.Max((lonMax - lonMin) * 0.03, 0.001);
            latMin -= margemLat; latMax += margemLat;
            lonMin -= margemLon; lonMax += margemLon;

            SetOcupado(true);
            lblStatus.Text = "Baixando dados de elevação da OpenTopography…";

            string? caminhoTiff = null;
            try
            {
                // Download no thread de fundo
                caminhoTiff = await OpenTopographyService.BaixarGeoTiffAsync(
                    apiKey, latMin, latMax, lonMin, lonMax);

                lblStatus.Text = "Lendo grade de elevação…";

                // Reading the grid runs on the thread pool so the window stays responsive. The
                // local contorno is captured so the read always uses the outline the box came
                // from.
                var pontos = await Task.Run(() =>
                    OpenTopographyService.LerPontos(caminhoTiff, zonaUtm, contorno));

                // Limpa o arquivo temporário
                try { File.Delete(caminhoTiff); } catch { }

                // At least three points are needed to form a triangle for the later triangulation.
                if (pontos.Count < 3)
                    throw new Exception("Nenhum ponto de elevação válido dentro da área selecionada.");

                // The points are kept for ConfirmarEDesenharAsync, which runs on the next click of
                // the same button.
                _pontosBaixados = pontos;

                // Mostra o contorno na planta ANTES de confirmar — usuário vê se a área está certa
                _plantaControl.MostrarContornoPreview(contorno, zonaUtm);

                // Entra em modo de confirmação (botão muda de função)
                EntrarModoConfirmacao(pontos.Count);
            }
            catch (Exception ex)
            {
                lblStatus.Text = "Erro: " + ex.Message;
                MessageBox.Show("Erro ao buscar pontos:\n" + ex.Message, "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally { SetOcupado(false); }
        }

        // ==============================================================
        // Confirmação de área + fluxo idêntico ao LiDAR
        // ==============================================================

        private void EntrarModoConfirmacao(int qtdPontos)
        {
            // The inputs are locked below so the outline, vertices and zone stay the ones the
            // stored points were downloaded with.
            _modoConfirmacao = true;

            lblStatus.Text = $"{qtdPontos} pontos baixados. " +
                             "Confira o contorno destacado na " +
                             "Planta Baixa do Traçado — é essa a área correta?";

            // Trava os campos de entrada (já baixamos)
            btnSelecionarArea.IsEnabled  = false;
            btnCarregarVertices.IsEnabled= false;
            txtApiKey.IsEnabled          = false;
            cmbZonaUtm.IsEnabled         = false;

            // Mostra botão Voltar e muda o texto do botão principal
            btnVoltar.Visibility = Visibility.Visible;
            btnAcao.Content      = "Confirmar Área";
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the search stage. The downloaded points are discarded, so confirming
            // again requires a new download.
            _modoConfirmacao   = false;
            _pontosBaixados    = null;

            _plantaControl.LimparContornoPreview();

            lblStatus.Text = "";
            btnSelecionarArea.IsEnabled   = true;
            btnCarregarVertices.IsEnabled = true;
            txtApiKey.IsEnabled           = true;
            cmbZonaUtm.IsEnabled          = true;

            btnVoltar.Visibility = Visibility.Collapsed;
            btnAcao.Content      = "Buscar Pontos";
        }

        private async Task ConfirmarEDesenharAsync()
        {
            // Guard for a confirmation without downloaded points or vertices.
            if (_pontosBaixados == null || _vertices == null) return;

            SetOcupado(true);
            lblStatus.Text = "Gerando triangulação TIN…";

            // Reading the zone again is consistent because the zone combo has been locked since
            // the search.
            var zonaUtm = ZonaSelecionada();

            PerfilData perfil;
            try
            {
                // The fields are copied to locals so the background work does not read window
                // fields.
                var pontos   = _pontosBaixados;
                var vertices = _vertices;

                // Triangulation and profile generation both run off the UI thread.
                perfil = await Task.Run(() =>
                {
                    var triangulos = Triangulador.GerarTriangulos(pontos);
                    return PerfilService.GerarPerfil(vertices, triangulos, 5.0);
                });
            }
            catch (Exception ex)
            {
                // There is no finally here, so busy state is reset only on error. On success the
                // window closes while still busy.
                SetOcupado(false);
                lblStatus.Text = "Erro: " + ex.Message;
                MessageBox.Show("Erro ao gerar o perfil:\n" + ex.Message,
                    "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The zone and strip width are set on the profile after it is created and before it is
            // saved.
            perfil.ZonaUtmNumero     = zonaUtm;
            perfil.LarguraFaixaPerfil= 10.0;

            // Saving happens only when a project path is set. A save error is reported, but the
            // profile is still loaded into the main window.
            if (!string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            {
                try { PerfilService.Salvar(Globais.CaminhoProjetoAtivo, perfil); }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao salvar o perfil:\n" + ex.Message,
                        "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // The preview is cleared before handing off, so the outline does not stay on the plan.
            _plantaControl.LimparContornoPreview();
            _mainWindow.CarregarPerfil(perfil);
            Close();
        }

        // ==============================================================
        // Botões inferiores
        // ==============================================================

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Closing through this button also removes any outline preview left on the plan
            // control.
            _plantaControl.LimparContornoPreview();
            Close();
        }

        // ==============================================================
        // Utilitário
        // ==============================================================

        private void SetOcupado(bool ocupado)
        {
            // While busy, the progress bar shows and the action, Back and Close buttons are
            // disabled, so neither stage can be started twice at once.
            progBar.Visibility = ocupado ? Visibility.Visible : Visibility.Collapsed;
            btnAcao.IsEnabled  = !ocupado;
            btnVoltar.IsEnabled= !ocupado;
            btnFechar.IsEnabled= !ocupado;
        }
    }
}
