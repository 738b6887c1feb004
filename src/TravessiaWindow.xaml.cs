/*
 * Lets the user build or reopen the profile of a crossing and hand it to the main window for
 * structure placement. To create one, the user loads XYZ terrain points and XY alignment vertices;
 * the points are triangulated, a profile is cut along the vertices, tagged with the chosen UTM
 * zone, saved in the active project, and the name is locked. Loading instead restores a saved
 * profile, tramo and zone. The shared state _perfilAtual and _tramoAtual drives the status labels
 * and the preview. The edit buttons put the main window into crossing edit mode, and the main
 * window reports back through NotificarEdicaoConcluida.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace JalsaFen;

public partial class TravessiaWindow : Window
{
    /// <summary>
    /// Used to refresh the saved crossing list, read the main profile for the crossing marker, and
    /// enter or leave crossing edit mode.
    /// </summary>
    private readonly MainWindow _mainWindow;

    // Estado: o que esta janela esta construindo / examinando agora.
    private List<TerrenoPonto>?     _pontosXYZ;
    /// <summary>
    /// The raw XYZ points and XY vertices are read only by btnCriarJanelaPerfil_Click; the profile
    /// and tramo below come either from that method or from a saved crossing.
    /// </summary>
    private List<VerticeAlinhamento>? _verticesXY;
    private PerfilData?             _perfilAtual;
    private TramoLocado?            _tramoAtual;

    public TravessiaWindow(MainWindow mainWindow)
    {
        InitializeComponent();
        _mainWindow = mainWindow;
        PopularZonas();
        // The preview scales to the canvas's actual size, so it is redrawn on every resize; before
        // the first layout the size is zero and DesenharPreview returns early.
        previewCanvas.SizeChanged += (_, _) => DesenharPreview();
    }

    // ─────────────────────────────────────────────
    //  Zonas UTM
    // ─────────────────────────────────────────────

    private void PopularZonas()
    {
        foreach (var (numero, rotulo) in UtmConverter.ZonasBrasil)
        {
            var item = new ComboBoxItem { Content = rotulo, Tag = numero };
            cmbZonaUtm.Items.Add(item);
            // Zone 23 is preselected, and ZonaSelecionada falls back to 23 when nothing is
            // selected or the Tag is not an int.
            if (numero == 23) cmbZonaUtm.SelectedItem = item;
        }
    }

    private int ZonaSelecionada() => cmbZonaUtm.SelectedItem is ComboBoxItem { Tag: int n } ? n : 23;

    // ─────────────────────────────────────────────
    //  Pre-requisitos: carregar XYZ / XY (Perfil)
    // ─────────────────────────────────────────────

    private void btnCarregarXYZ_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title  = "Arquivo de Pontos XYZ da Travessia",
            Filter = "Arquivo de texto (*.txt;*.csv)|*.txt;*.csv|Todos (*.*)|*.*"
        };
        // Cancelling leaves any previously loaded points untouched.
        if (dialog.ShowDialog() != true) return;
        try
        {
            // The field is assigned only if parsing succeeds, so a failed load keeps the earlier
            // point list.
            _pontosXYZ = Triangulador.CarregarArquivoXYZ(dialog.FileName);
            lblXYZ.Text = $"{_pontosXYZ.Count} pontos carregados — {System.IO.Path.GetFileName(dialog.FileName)}";
        }
        catch (DemoLimiteException ex)
        {
            // The more specific DemoLimiteException is caught before the general handler, so it
            // gets an information dialog as well as the label text.
            lblXYZ.Text = "Arquivo não permitido nesta versão de demonstração.";
            MessageBox.Show(ex.Message, "Versão de Demonstração", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) { lblXYZ.Text = "Erro ao carregar: " + ex.Message; }
    }

    private void btnCarregarXY_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title  = "Arquivo de Pontos XY (eixo) da Travessia",
            Filter = "Arquivo de texto (*.txt;*.csv)|*.txt;*.csv|Todos (*.*)|*.*"
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            _verticesXY = PerfilService.CarregarVertices(dialog.FileName);
            lblXY.Text = $"{_verticesXY.Count} pontos carregados — {System.IO.Path.GetFileName(dialog.FileName)}";
        }
        catch (Exception ex) { lblXY.Text = "Erro ao carregar: " + ex.Message; }
    }

    // ─────────────────────────────────────────────
    //  Janela Perfil
    // ─────────────────────────────────────────────

    private void btnCarregarJanelaPerfil_Click(object sender, RoutedEventArgs e)
    {
        // With no active project, the button does nothing and shows no message.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo)) return;

        var nomes = TravessiaService.ListarNomes(Globais.CaminhoProjetoAtivo);
        if (nomes.Count == 0)
        {
            MessageBox.Show("Nenhuma travessia salva neste projeto ainda.", "Atenção",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var seletor = new SelecionarTravessiaWindow(nomes) { Owner = this };
        if (seletor.ShowDialog() != true || seletor.NomeSelecionado is null) return;

        // A null result means the saved crossing could not be read, which is reported as an error.
        var data = TravessiaService.Carregar(Globais.CaminhoProjetoAtivo, seletor.NomeSelecionado);
        if (data is null)
        {
            MessageBox.Show("Não foi possível carregar essa travessia.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        txtNome.Text = data.Nome;
        _perfilAtual = data.Perfil;
        _tramoAtual  = data.Tramo;
        // The loaded name identifies the saved crossing, so it is locked just as it is after
        // creation.
        txtNome.IsEnabled = false;

        // The combo item is matched by its Tag; if the saved zone is not in the list, the current
        // selection stays as it is.
        if (_perfilAtual is not null)
        {
            foreach (var item in cmbZonaUtm.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag is int n && n == _perfilAtual.ZonaUtmNumero)
                {
                    cmbZonaUtm.SelectedItem = item;
                    break;
                }
            }
        }

        AtualizarStatusLabels();
        DesenharPreview();
    }

    private void btnCriarJanelaPerfil_Click(object sender, RoutedEventArgs e)
    {
        // The name is trimmed and upper-cased; TravessiaAtualParaEdicao does the same, so the name
        // used for editing matches the saved one.
        var nome = txtNome.Text.Trim().ToUpper();
        if (string.IsNullOrEmpty(nome))
        {
            MessageBox.Show("Informe o nome da travessia.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtNome.Focus();
            return;
        }
        // At least three points are needed to form a triangle, and at least two vertices to form
        // an alignment.
        if (_pontosXYZ is null || _pontosXYZ.Count < 3)
        {
            MessageBox.Show("Carregue o arquivo de Pontos XYZ antes de criar o perfil.", "Atenção",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (_verticesXY is null || _verticesXY.Count < 2)
        {
            MessageBox.Show("Carregue o arquivo de Pontos XY antes de criar o perfil.", "Atenção",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show("Nenhum projeto aberto.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            var triangulos = Triangulador.GerarTriangulos(_pontosXYZ);
            var perfil = PerfilService.GerarPerfil(_verticesXY, triangulos, 0);
            // The zone is stored on the profile so that loading it later can restore the combo
            // selection.
            perfil.ZonaUtmNumero = ZonaSelecionada();
            // The profile is kept in memory before saving, so if saving throws, the generated
            // profile still stays in the window.
            _perfilAtual = perfil;

            TravessiaService.SalvarPerfil(Globais.CaminhoProjetoAtivo, nome, perfil);
            txtNome.IsEnabled = false; // nome virou identificador — nao muda mais

            // Refreshes the main window's list of saved crossings so the new one appears there.
            _mainWindow.CarregarTravessiasSalvas();
            AtualizarStatusLabels();
            DesenharPreview();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao gerar o perfil da travessia:\n" + ex.Message, "Erro",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ─────────────────────────────────────────────
    //  Janela Novo Tramo / Barra de Edicao
    // ─────────────────────────────────────────────

    private void btnNovoTramoTravessia_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidarPerfilGerado()) return;

        var dialog = new NovoTramoWindow(Globais.CaminhoProjetoAtivo) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        // Edit mode is entered first, so that the new tramo is created against this crossing and
        // the main window knows which window to notify.
        _mainWindow.EntrarModoEdicaoTravessia(TravessiaAtualParaEdicao(), this);
        _mainWindow.CriarNovoTramoAtivo(dialog.NomeTramo, dialog.CriterioSelecionado,
            dialog.CriterioPR1Selecionado, dialog.CriterioPR2Selecionado, dialog.CriterioCirc2Selecionado);
    }

    private void btnBarraEdicaoTravessia_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidarPerfilGerado()) return;
        // The edit bar works on an existing tramo, so one must have been created or loaded.
        if (_tramoAtual is null)
        {
            MessageBox.Show("Crie o tramo desta travessia primeiro (botão \"Novo Tramo\").", "Atenção",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        _mainWindow.EntrarModoEdicaoTravessia(TravessiaAtualParaEdicao(), this);
        _mainWindow.AbrirBarraEdicao();
    }

    private bool ValidarPerfilGerado()
    {
        if (_perfilAtual is null)
        {
            MessageBox.Show("Gere ou carregue o perfil da travessia antes (\"Criar Janela Perfil\" ou \"Carregar Janela Perfil\").",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The null-forgiving operator relies on callers having passed ValidarPerfilGerado first.
    /// </summary>
    private TravessiaData TravessiaAtualParaEdicao() =>
        new() { Nome = txtNome.Text.Trim().ToUpper(), Perfil = _perfilAtual!, Tramo = _tramoAtual };

    /// <summary>Chamado pelo MainWindow quando o pedreiro encerra a edicao da travessia (Concluir/Cancelar).</summary>
    public void NotificarEdicaoConcluida(TramoLocado tramoFinal)
    {
        _tramoAtual = tramoFinal;
        AtualizarStatusLabels();
        DesenharPreview();
        // Brings this window back to the front after editing in the main window.
        Activate();
    }

    // ─────────────────────────────────────────────
    //  Status + Preview do perfil
    // ─────────────────────────────────────────────

    private void AtualizarStatusLabels()
    {
        lblStatusPerfil.Text = _perfilAtual is null
            ? "Nenhum perfil gerado ainda."
            : $"Perfil: {_perfilAtual.Pontos.Count} pontos, extensão {_perfilAtual.ExtensaoTotal:F0} m.";

        // A tramo with no structures shows the same text as having no tramo.
        lblStatusTramo.Text = (_tramoAtual is null || _tramoAtual.Estruturas.Count == 0)
            ? "Nenhuma estrutura locada nesta travessia."
            : $"Tramo \"{_tramoAtual.NomeTramo}\": {_tramoAtual.Estruturas.Count} estrutura(s) locada(s).";
    }

    /// <summary>
    /// Desenha o perfil da Travessia em destaque + o cruzamento da travessia atual com
    /// o Principal (laranja) + as estruturas ja locadas nela (laranja claro), todas na escala da mesma
    /// janela — o pedreiro ve tudo de uma vez, tanto se esta criando a travessia quanto revendo.
    /// </summary>
    private void DesenharPreview()
    {
        previewCanvas.Children.Clear();

        // With fewer than two points there is no segment to draw, so the placeholder text is
        // shown.
        if (_perfilAtual is null || _perfilAtual.Pontos.Count < 2)
        {
            txtPreviewVazio.Visibility = Visibility.Visible;
            return;
        }
        txtPreviewVazio.Visibility = Visibility.Collapsed;

        double w = previewCanvas.ActualWidth;
        double h = previewCanvas.ActualHeight;
        // Skips drawing while the canvas is too small, for example before layout; the SizeChanged
        // handler redraws later.
        if (w < 10 || h < 10) return;

        var pts = _perfilAtual.Pontos;
        double progMin = pts.Min(p => p.Progressiva);
        double progMax = pts.Max(p => p.Progressiva);
        double cotaMin = pts.Min(p => p.Cota);
        double cotaMax = pts.Max(p => p.Cota);
        // A 30 px margin is kept on each side, and Math.Max with 1 avoids dividing by zero for a
        // zero-length or flat profile. For example, w = 660 and chainages 0 to 1200 give escalaX =
        // 600 / 1200 = 0.5, so Px(600) = 30 + 300 = 330.
        double escalaX = (w - 60) / Math.Max(progMax - progMin, 1);
        double escalaY = (h - 60) / Math.Max(cotaMax - cotaMin, 1);
        double Px(double prog) => 30 + (prog - progMin) * escalaX;
        // Canvas Y grows downward, so elevation is subtracted from the bottom: cotaMin maps to h -
        // 30 and cotaMax to 30.
        double Py(double cota) => h - 30 - (cota - cotaMin) * escalaY;

        // Curva do perfil da Travessia — cor de destaque neste modo.
        var corTerrenoTrav = new SolidColorBrush(Color.FromRgb(0x00, 0xE0, 0x40));
        // Freezing makes the brush immutable so all the segments can share it.
        corTerrenoTrav.Freeze();
        for (int i = 0; i < pts.Count - 1; i++)
        {
            previewCanvas.Children.Add(new Line
            {
                X1 = Px(pts[i].Progressiva), Y1 = Py(pts[i].Cota),
                X2 = Px(pts[i + 1].Progressiva), Y2 = Py(pts[i + 1].Cota),
                Stroke = corTerrenoTrav, StrokeThickness = 1.5
            });
        }

        // Draws a circle centred on the scaled point with a white outline, and an optional label
        // placed above the circle.
        void MarcarPonto(double prog, double cota, Brush cor, double raio, string? rotulo)
        {
            var ellipse = new Ellipse { Width = raio * 2, Height = raio * 2, Fill = cor, Stroke = Brushes.White, StrokeThickness = 1 };
            double px = Px(prog), py = Py(cota);
            Canvas.SetLeft(ellipse, px - raio); Canvas.SetTop(ellipse, py - raio);
            previewCanvas.Children.Add(ellipse);
            if (rotulo is not null)
            {
                var txt = new TextBlock { Text = rotulo, Foreground = cor, FontSize = 10, FontWeight = FontWeights.Bold };
                Canvas.SetLeft(txt, px - 8); Canvas.SetTop(txt, py - raio - 16);
                previewCanvas.Children.Add(txt);
            }
        }

        MarcarPonto(pts[0].Progressiva, pts[0].Cota, Brushes.White, 4, "Início");
        MarcarPonto(pts[^1].Progressiva, pts[^1].Cota, Brushes.White, 4, "Fim");

        // Cruzamentos desta Travessia com o traco principal.
        var perfilPrincipal = _mainWindow.PerfilAtual;
        // The marker is drawn only when both alignments have at least two vertices and a crossing
        // is found; only the chainage along this crossing is used.
        if (perfilPrincipal is not null && perfilPrincipal.Vertices.Count >= 2 && _perfilAtual.Vertices.Count >= 2
            && Plano3DGeometriaService.EncontrarCruzamentoAlinhamentos(perfilPrincipal.Vertices, _perfilAtual.Vertices,
                out _, out double progNaTravUmCruz, out _, out _, out _, out _))
        {
            // The elevation comes from the profile point nearest that chainage, not from
            // interpolation.
            double cotaNoCruz = Plano3DGeometriaService.PontoMaisProximo(pts, progNaTravUmCruz).Cota;
            var corCruz = new SolidColorBrush(Color.FromRgb(0xFF, 0x7F, 0x00));
            corCruz.Freeze();
            MarcarPonto(progNaTravUmCruz, cotaNoCruz, corCruz, 5, "Cruzamento c/ Principal");
        }

        // Estruturas ja locadas nesta Travessia.
        if (_tramoAtual is not null)
        {
            var corEstrutura = new SolidColorBrush(Color.FromRgb(0xFF, 0xA5, 0x00));
            corEstrutura.Freeze();
            // Each structure is placed at its chainage and terrain elevation and labelled with its
            // number.
            foreach (var est in _tramoAtual.Estruturas.OrderBy(e => e.Progressiva))
                MarcarPonto(est.Progressiva, est.CotaTerreno, corEstrutura, 4.5, est.Numero.ToString());
        }
    }

    // Se a janela for fechada com edicao em andamento, descarta — nao salva.
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        => _mainWindow.SairModoEdicaoTravessiaSeAtiva(this);
}
