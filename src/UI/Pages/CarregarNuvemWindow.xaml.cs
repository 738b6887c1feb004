/*
 * Dialog that gathers three text files (terrain XYZ points, alignment vertices and optional
 * obstacles) plus a UTM zone, a lateral distance and a band width, then builds a terrain profile.
 * Each load button fills one field and shows either the count or the error in its label. The draw
 * button requires points and vertices and runs triangulation and profile generation off the UI
 * thread. It then stamps the zone and width, saves the result to the active project if there is
 * one, passes it to the main window and closes. SetOcupado disables the load and draw buttons
 * while the work runs.
 */
using Microsoft.Win32;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen;

public partial class CarregarNuvemWindow : Window
{
    /// <summary>
    /// The data fields stay null until their file loads. If a later load fails, the assignment
    /// never happens, so the previous list stays in place while the label shows the error.
    /// </summary>
    private readonly MainWindow               _mainWindow;
    private          List<TerrenoPonto>?      _pontosXYZ;
    private          List<VerticeAlinhamento>? _vertices;
    private          List<ObstaculoRaw>?      _obstaculosRaw;

    public CarregarNuvemWindow(MainWindow mainWindow)
    {
        InitializeComponent();
        _mainWindow = mainWindow;
        PopularZonas();
    }

    // ─── Combobox de zona UTM ────────────────────────────────────────────────

    private void PopularZonas()
    {
        // When zone 23 is in the list it starts selected. Otherwise nothing is selected, and
        // ZonaSelecionada falls back to 23.
        foreach (var (numero, nome) in UtmConverter.ZonasBrasil)
        {
            var item = new ComboBoxItem { Content = nome, Tag = numero };
            cmbZonaUtm.Items.Add(item);
            if (numero == 23) cmbZonaUtm.SelectedItem = item; // Padrão: zona 23
        }
    }

    /// <summary>
    /// Returns 23 when nothing is selected or when the Tag is not an int.
    /// </summary>
    private int ZonaSelecionada()
        => cmbZonaUtm.SelectedItem is ComboBoxItem { Tag: int n } ? n : 23;

    // ─── Botões ──────────────────────────────────────────────────────────────

    private void btnCarregarXYZ_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title  = "Arquivo de Pontos XYZ",
            Filter = "Arquivo de texto (*.txt;*.csv)|*.txt;*.csv|Todos (*.*)|*.*"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            _pontosXYZ  = Triangulador.CarregarArquivoXYZ(dlg.FileName);
            lblXYZ.Text = $"{_pontosXYZ.Count} pontos carregados — {Path.GetFileName(dlg.FileName)}";
        }
        catch (DemoLimiteException ex)
        {
            lblXYZ.Text = "Arquivo não permitido nesta versão de demonstração.";
            MessageBox.Show(ex.Message, "Versão de Demonstração",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            lblXYZ.Text = "Erro ao carregar: " + ex.Message;
        }
    }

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
            _vertices       = PerfilService.CarregarVertices(dlg.FileName);
            lblVertices.Text = $"{_vertices.Count} vértices carregados — {Path.GetFileName(dlg.FileName)}";
        }
        catch (Exception ex)
        {
            lblVertices.Text = "Erro ao carregar: " + ex.Message;
        }
    }

    private void btnCarregarObstaculos_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title  = "Arquivo de Obstáculos",
            Filter = "Arquivo de texto (*.txt;*.csv)|*.txt;*.csv|Todos (*.*)|*.*"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            _obstaculosRaw       = PerfilService.CarregarObstaculosRaw(dlg.FileName);
            lblObstaculos.Text   = $"{_obstaculosRaw.Count} obstáculos carregados — {Path.GetFileName(dlg.FileName)}";

            // Atualiza cores/nomes com os códigos detectados, preservando o que já existe
            CoresObstaculosService.SincronizarCodigos(
                _obstaculosRaw.Select(o => o.Codigo),
                Globais.CaminhoProjetoAtivo);
        }
        catch (Exception ex)
        {
            lblObstaculos.Text = "Erro ao carregar: " + ex.Message;
        }
    }

    private async void btnDesenharPerfil_Click(object sender, RoutedEventArgs e)
    {
        // Triangulation needs at least three points, and the alignment needs two vertices to form
        // a segment.
        if (_pontosXYZ is null || _pontosXYZ.Count < 3)
        {
            MessageBox.Show("Carregue o arquivo de pontos XYZ antes de desenhar.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_vertices is null || _vertices.Count < 2)
        {
            MessageBox.Show("Carregue o arquivo de vértices antes de desenhar.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        double distLateral = 5.0;
        // The comma is replaced so that "5,5" parses as 5.5. Negative input becomes 0, and text
        // that cannot be parsed keeps the 5.0 default.
        if (double.TryParse(txtDistLateral.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double v))
            distLateral = Math.Max(0, v);

        // Largura perfilada da faixa de plotagem (VBA: frmCarregarPerfil.txt_LarguraFaixaPerfil).
        double larguraFaixaPerfil = 10.0;
        if (double.TryParse(txtLarguraFaixaPerfil.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double vf))
            larguraFaixaPerfil = Math.Max(0, vf);

        int zonaUtm = ZonaSelecionada();

        SetOcupado(true);
        lblStatus.Text = "Gerando triangulação TIN…";

        PerfilData resultado;
        try
        {
            // Local copies are captured for the background lambda, so the work uses the lists that
            // existed when the button was clicked.
            var pontosXYZ  = _pontosXYZ;
            var vertices   = _vertices;
            var obstRaw    = _obstaculosRaw;

            // The await resumes on the UI thread, so the label and window code after this point
            // can touch controls.
            resultado = await Task.Run(() =>
            {
                var triangulos = Triangulador.GerarTriangulos(pontosXYZ);
                var perfil     = PerfilService.GerarPerfil(vertices, triangulos, distLateral);

                // Obstacles are projected only if some were loaded. They are placed against the
                // profile's own vertices and the same triangles.
                if (obstRaw is { Count: > 0 })
                    perfil.Obstaculos = PerfilService.ProjetarObstaculos(
                        obstRaw, perfil.Vertices, distLateral, triangulos);

                return perfil;
            });
        }
        catch (Exception ex)
        {
            // On failure the buttons are re-enabled and the window stays open, so the user can
            // retry. On success SetOcupado(false) is never called, because the window closes.
            SetOcupado(false);
            lblStatus.Text = "Erro: " + ex.Message;
            MessageBox.Show("Erro ao gerar o perfil:\n" + ex.Message,
                "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // These are set after the background work and before saving, so both values go into the
        // saved profile. Profile generation does not use them.
        resultado.ZonaUtmNumero    = zonaUtm;
        resultado.LarguraFaixaPerfil = larguraFaixaPerfil;

        // Persiste o perfil ao projeto para reuso.
        if (!string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            // A failed save only shows a warning. The profile is still passed to the main window.
            try
            {
                PerfilService.Salvar(Globais.CaminhoProjetoAtivo, resultado);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível salvar o perfil no projeto:\n" + ex.Message,
                    "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        _mainWindow.CarregarPerfil(resultado);
        Close();
    }

    private void btnEditarCores_Click(object sender, RoutedEventArgs e)
    {
        // Modal and owned by this dialog, so the colour editor stays on top and blocks this window
        // until it closes.
        var win = new EditarCoresObstaculosWindow { Owner = this };
        win.ShowDialog();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Only the progress bar and the load and draw buttons change here. The close and colour-editor
    /// buttons stay usable during the work.
    /// </summary>
    private void SetOcupado(bool ocupado)
    {
        progBar.Visibility         = ocupado ? Visibility.Visible : Visibility.Collapsed;
        btnDesenhar.IsEnabled      = !ocupado;
        btnCarregarXYZ.IsEnabled   = !ocupado;
        btnCarregarVertices.IsEnabled  = !ocupado;
        btnCarregarObstaculos.IsEnabled = !ocupado;
    }
}
