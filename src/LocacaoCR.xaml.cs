using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace JalsaFen
{
    /// <summary>
    /// Janela de locação da torre: exibe a planta e o perfil longitudinal
    /// com os eixos dos pés ("P3"/"P5"), permitindo ao usuário escolher pés de
    /// referência, alturas e elevação do terreno.
    /// </summary>
    public partial class LocacaoCR : Window
    {
        // ---------- Dados carregados pelo chamador ----------
        private readonly double[,] _matrizdeDados;
        private readonly List<(TerrenoPonto V0, TerrenoPonto V1, TerrenoPonto V2)> _triangulos;
        private readonly IReadOnlyList<double> _cotaP3;
        private readonly IReadOnlyList<double> _cotaP5;
        private readonly IReadOnlyList<double> _cotaP3p;
        private readonly IReadOnlyList<double> _cotaP5p;
        private readonly TorreInfo _info;
        private readonly Point3D _pontoEstruturaAnterior;
        private readonly Point3D _pontoEstruturaVante;

        // Parâmetros Adicionais necessários para cálculo de afloramento
        private readonly double[,] _matrizdeDadosPrincipal; // Referência à matriz principal de dados
        private readonly int _linhaMatriz; // Índice da linha na matriz principal (para acesso correto)

        // Cotas e larguras calculadas dos pés (coluna → valor), gravadas na matriz principal somente ao Salvar
        private readonly Dictionary<int, double> _valoresPendentes = new();

        // Matriz de textos (usada para acessar o valor do Pé de Referência selecionado - col 27)
        private string[,] _matrizTextos;

        // ---------- Construtor: dados vindos da janela principal ----------
        /// <summary>
        /// Construtor da janela chamado a partir da Janela Principal, recebendo todos os dados necessários para exibição.
        /// </summary>
        public LocacaoCR(
            IReadOnlyList<double> cotaP3,
            IReadOnlyList<double> cotaP5,
            IReadOnlyList<double> cotaP3p,
            IReadOnlyList<double> cotaP5p,
            TorreInfo info,
            Point3D pontoEstruturaAnterior,
            Point3D pontoEstruturaVante,
            double[,] matrizdeDados,
            string[,] matrizTextos,
            List<(TerrenoPonto V0, TerrenoPonto V1, TerrenoPonto V2)> triangulos,
            int linhaMatriz)
        {
            InitializeComponent();
            PerfilViewControl.TipoDaTorre = TipoTorre.CrossRope;

            _cotaP3 = cotaP3 ?? throw new ArgumentNullException(nameof(cotaP3));
            _cotaP5 = cotaP5 ?? throw new ArgumentNullException(nameof(cotaP5));
            _cotaP3p = cotaP3p ?? throw new ArgumentNullException(nameof(cotaP3p));
            _cotaP5p = cotaP5p ?? throw new ArgumentNullException(nameof(cotaP5p));
            _info = info ?? throw new ArgumentNullException(nameof(info));
            _pontoEstruturaAnterior = pontoEstruturaAnterior;
            _pontoEstruturaVante = pontoEstruturaVante;
            _matrizdeDados = matrizdeDados ?? throw new ArgumentNullException(nameof(matrizdeDados));
            _matrizTextos = matrizTextos; // Recebe a matriz de textos
            _triangulos = triangulos ?? throw new ArgumentNullException(nameof(triangulos));

            // This is the same array as _matrizdeDados. Arrays are reference types, so writes made
            // on Salvar land in the caller's matrix and are also seen by later reads in
            // CalcularCotasPontos.
            _matrizdeDadosPrincipal = matrizdeDados;
            _linhaMatriz = linhaMatriz;

            this.Title = $"Torre {_info.Numero} — {_info.Tipo}";

            // Drawing waits for Loaded. The parameterless constructor never attaches this handler,
            // so a window built that way draws nothing.
            this.Loaded += LocacaoCR_Loaded;
        }

        // ---------- Construtor padrão (XAML) ----------
        /// <summary>
        /// Construtor padrão. Útil quando o form é inicializado "vazio".
        /// </summary>
        public LocacaoCR()
        {
            // Necessário — inicializa os componentes definidos no XAML
            InitializeComponent();

            // Inicializa com valores-padrão
            _cotaP3 = new List<double>();
            _cotaP5 = new List<double>();
            _cotaP3p = new List<double>();
            _cotaP5p = new List<double>();
            _info = new TorreInfo("N/A", "N/A", 0, 0, 0, 0, 0, 0);
            _pontoEstruturaAnterior = new Point3D(0, 0, 0);
            _pontoEstruturaVante = new Point3D(0, 0, 0);
            _matrizdeDados = new double[0, 0];
            _triangulos = new List<(TerrenoPonto V0, TerrenoPonto V1, TerrenoPonto V2)>();
        }

        // ===============================================================
        // =====================  CONFIGURAÇÕES  =========================
        // ===============================================================

        /// <summary>
        /// Rotina principal chamada ao carregar a janela; desenha planta e perfil e realiza os demais passos de inicializacão.
        /// </summary>
        private void LocacaoCR_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: the profile reads the control's actual size, which is known only
            // once Loaded fires. The gabarito step then fills the combos and draws on top of that
            // profile.
            DesenharPlanta();
            DesenharPerfil();
            CarregarDesenharGabarito();

            // Inicialmente, nenhum Pé de Referência selecionado
            RbPeA.IsChecked = false;
            RbPeC.IsChecked = false;
        }

        /// <summary>
        /// Bottão SALVAR na tela de Locação (LocacaoCR.xaml)
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Verifica se a matriz de dados principal está disponível
                if (_matrizdeDadosPrincipal == null)
                {
                    MessageBox.Show("Matriz de dados principal não está disponível.");
                    return;
                }

                // Obtém o número de linhas da matriz via GetLength(0)
                int totalLinhas = _matrizdeDadosPrincipal.GetLength(0);

                // Verifica se o índice é válido
                if (_linhaMatriz < 0 || _linhaMatriz >= totalLinhas)
                {
                    MessageBox.Show("Índice de linha da matriz inválido.");
                    return;
                }

                // Obtém o valor TEXTO do item selecionado (não SelectedValue, que é o double)
                string peSelecionado = ObterPeReferenciaSelecionado();
                // Nothing is written when no reference foot is chosen. Both buttons are cleared so
                // the user must choose again.
                if (string.IsNullOrEmpty(peSelecionado))
                {
                    MessageBox.Show("Por favor, selecione um Pé de Referência (E ou F).", "Pé de Referência não selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Limpa seleção para forçar usuário a escolher
                    RbPeA.IsChecked = false;
                    RbPeC.IsChecked = false;
                    return;
                }

                // Cotas e larguras calculadas dos pés
                foreach (var (coluna, valor) in _valoresPendentes)
                    _matrizdeDadosPrincipal[_linhaMatriz, coluna] = valor;

                // Atualiza a célula [_linhaMatriz, 28] com o cota dos pés P3 ou P5
                if (RbPeA.IsChecked == true)
                {
                    // Column 28 gets a copy of column 29 (or 31 for pé C) as it stands before this
                    // save. The reference letter itself goes into the text matrix in column 27.
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 29]; //texto é gravado na coluna28, mas deve ter cota_pe3
                }

                if (RbPeC.IsChecked == true)
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 28] = _matrizdeDadosPrincipal[_linhaMatriz, 31]; //texto é gravado na coluna28, mas deve ter cota_pe5
                }

                // Atualiza a célula [_linhaMatriz, 27] com o VALOR TEXTO do Pé de Referência selecionado
                if (_matrizTextos != null)
                {
                    _matrizTextos[_linhaMatriz, 27] = peSelecionado;
                }

                double alturaSelecionada, peA, peC, afA = 0, afC = 0, elevacao;
                // Altura torre
                var alturaItem = TxtAlturaTorre.SelectedItem;
                if (alturaItem is double)
                {
                    alturaSelecionada = (double)alturaItem;
                    // Column 5 receives the selected tower height.
                    _matrizdeDadosPrincipal[_linhaMatriz, 5] = alturaSelecionada;
                }


                // Afloramento A2 (valor recalculado ou manual) - Guardado na coluna 13
                if (double.TryParse(TxtPeA2.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out afA))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 13] = afA;
                }

                // Afloramento C2 (valor recalculado ou manual) - Guardado na Coluna 16
                if (double.TryParse(TxtPeC2.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out afC))
                {
                    _matrizdeDadosPrincipal[_linhaMatriz, 16] = afC;
                }

                // Pé A 
                alturaItem = CmbPeA.SelectedItem;
                if (alturaItem is double)
                {
                    peA = (double)alturaItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 17] = peA; // Coluna com a "chapa" do pé A selecionado.

                    // Guarda o valor do afloramento
                    if (double.TryParse(TxtPeA.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out afA))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 12] = afA;
                    }
                }

                // Pé C
                alturaItem = CmbPeC.SelectedItem;
                if (alturaItem is double)
                {
                    peC = (double)alturaItem;
                    _matrizdeDadosPrincipal[_linhaMatriz, 19] = peC; // Coluna com a "chapa" do pé C selecionado

                    // Guarda o valor do afloramento
                    if (double.TryParse(TxtPeC.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out afC))
                    {
                        _matrizdeDadosPrincipal[_linhaMatriz, 15] = afC;
                    }
                }


                // Elevação do terreno
                if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out elevacao))
                {
                    // Column 26 receives the terrain elevation typed by the user.
                    _matrizdeDadosPrincipal[_linhaMatriz, 26] = elevacao;
                }

                // Sinal para salvar o gabarito
                GlobaisSecoes.DesenharGabarito = "SIM";

                // Fecha a janela 
                this.Close();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erro ao salvar locação: " + ex.Message);
            }
        }

        /// <summary>
        /// Retorna o valor (texto) do RadioButton selecionado para "Pé de Referência".
        /// </summary>
        /// <returns>"E" para Pé A, "F" para Pé C, ou <c>null</c> se nada está selecionado.</returns>
        private string ObterPeReferenciaSelecionado()
        {
            // Pé A is tested first, so it wins if both buttons report checked. "E" maps to P3 and
            // "F" to P5 throughout this window.
            if (RbPeA.IsChecked == true) return "E";
            if (RbPeC.IsChecked == true) return "F";
            return null; 
        }

        // ===============================================================
        // =========================  PLANTA  ============================
        // ===============================================================

        /// <summary>
        /// Desenha a vista em planta (3D) com os eixos dos pés e o ponto da estrutura.
        /// </summary>
        /// <remarks>
        /// A planta é desenhada em 3D apenas para gerar efeito visual, porém os dados são 2D;
        /// as coordenadas Z são convertidas em cotas e os eixos são representados por "tubos",
        /// grelha de referência é adicionada para referência de posicionamento em relação ao solo (Planta 3D).
        /// </remarks>
        private void DesenharPlanta()
        {
            if (GlobaisSecoes.PlantaP3 == null || GlobaisSecoes.PlantaP3.Count < 2)
            {
                MessageBox.Show("Listas de planta vazias ou com poucos pontos. Verifique se os dados foram calculados.");
                return;
            }

            // Each XY point needs its own cota. If the counts differ, nothing is drawn, and the
            // viewport keeps whatever it held before.
            if (_cotaP3.Count != GlobaisSecoes.PlantaP3.Count || _cotaP5.Count != GlobaisSecoes.PlantaP5.Count)
            {
                MessageBox.Show("Erro: As listas de cotas e coordenadas XY têm tamanhos diferentes.");
                return;
            }

            // The viewport is rebuilt from scratch. Lights must be re-added after the clear, or
            // the models render unlit.
            ViewportPlanta.Children.Clear();
            ViewportPlanta.Children.Add(new DefaultLights());

            // Mapeia os pés (E=P3, F=P5)
            var eixos = new Dictionary<string, (IReadOnlyList<(double, double)> coords, IReadOnlyList<double> cotas, Color cor)>
            {
                { "E", (GlobaisSecoes.PlantaP3, _cotaP3, Colors.Red) },
                { "F", (GlobaisSecoes.PlantaP5, _cotaP5, Colors.Blue) }
            };

            // Centraliza a grade e marcadores no ponto da torre
            Point3D centro = new Point3D(_info.X, _info.Y, _info.Z);

            // Grade de referência
            GridLinesVisual3D grade = new GridLinesVisual3D()
            {
                Width = 100,
                Length = 100,
                MinorDistance = 5,
                MajorDistance = 10,
                Thickness = 0.05,
                Fill = Brushes.LightGray
            };
            // The 100 × 100 grid is centred on the tower by translation, so its lines fall every 5
            // m with major lines every 10 m around the tower point.
            grade.Transform = new TranslateTransform3D(centro.X, centro.Y, centro.Z);
            ViewportPlanta.Children.Add(grade);

            // Desenha os eixos (P3, P5)
            foreach (var eixo in eixos)
            {
                string nome = eixo.Key;
                var (coords, cotas, cor) = eixo.Value;

                DesenharEixo3D(coords, cotas, cor);

                var ptFinal = coords[coords.Count - 1];
                double cotaFinal = cotas[cotas.Count - 1];
                // The label sits 0.5 above the last point of the axis so it does not overlap the
                // tube.
                AdicionarLabel(ptFinal.Item1, ptFinal.Item2, cotaFinal + 0.5, nome, cor); // Coloca label no último ponto do eixo
            }


            // Marcadores (ponto da estrutura e linha de eixo) centralizados em torno da torre
            // Ponto da estrutura (esfera vermelha)
            Point3D pontoEstruturaReal = new Point3D(_info.X, _info.Y, _info.Z);
            ViewportPlanta.Children.Add(new SphereVisual3D()
            {
                Center = pontoEstruturaReal,
                Radius = 0.2,
                Material = MaterialHelper.CreateMaterial(Colors.Red)
            });
            ViewportPlanta.Children.Add(new BillboardTextVisual3D()
            {
                Text = _info.Numero,
                Position = new Point3D(_info.X, _info.Y, _info.Z + 0.5),
                Foreground = Brushes.Black,
                FontSize = 14
            });

            // Linha de eixo ré-vante (atravessando a estrutura)
            DesenharLinhaDeEixo(_pontoEstruturaAnterior, pontoEstruturaReal, _pontoEstruturaVante);

            // Ajusta o zoom
            ViewportPlanta.ZoomExtents();
        }

        // --------------------  AUXILIARES 3D  --------------------

        /// <summary>
        /// Desenha um eixo (P3 / P5) a partir de pontos XY e cotas Z usando um tubo (TubeVisual3D).
        /// </summary>
        private void DesenharEixo3D(IReadOnlyList<(double X, double Y)> pontosXY, IReadOnlyList<double> cotasZ, Color cor)
        {
            // A tube needs at least two points for a path. With fewer, the axis is silently
            // skipped.
            if (pontosXY == null || pontosXY.Count < 2 || cotasZ == null || cotasZ.Count < 2)
                return;

            // Verifica divergência de tamanho
            if (pontosXY.Count != cotasZ.Count)
            {
                MessageBox.Show("Erro: Tamanhos diferentes entre pontosXY ("
                                + pontosXY.Count + ") e cotasZ (" + cotasZ.Count + ")");
                return;
            }

            // Constrói coleção 3D
            Point3DCollection pontos3D = new Point3DCollection();
            for (int i = 0; i < pontosXY.Count; i++)
            {
                var (x, y) = pontosXY[i];
                double z = cotasZ[i];
                pontos3D.Add(new Point3D(x, y, z));
            }

            // Cria o tubo
            ViewportPlanta.Children.Add(new TubeVisual3D()
            {
                Path = pontos3D,
                Diameter = 0.3,
                ThetaDiv = 12,
                Fill = new SolidColorBrush(cor)
            });
        }

        /// <summary>
        /// Adiciona um rótulo de texto na planta 3D (Billboard faz o texto sempre de frente para a câmera).
        /// </summary>
        private void AdicionarLabel(double x, double y, double z, string texto, Color cor)
        {
            ViewportPlanta.Children.Add(new BillboardTextVisual3D()
            {
                Text = texto,
                Position = new Point3D(x, y, z),
                Foreground = new SolidColorBrush(cor),
                FontSize = 12
            });
        }

        /// <summary>
        /// Desenha a linha de eixo (ré-vante) que atravessa a estrutura, com uma seta de orientação a vante.
        /// </summary>
        /// <param name="pRe">Ponto de referência de ré (Point3D).</param>
        /// <param name="pTorre">Ponto de localização da torre (Point3D).</param>
        /// <param name="pVante">Ponto de referência de vante (Point3D).</param>
        private void DesenharLinhaDeEixo(Point3D pRe, Point3D pTorre, Point3D pVante)
        {
            // Comprimento entre a torre e o ponto de vante
            double deltaX = pVante.X - pTorre.X;
            double deltaY = pVante.Y - pTorre.Y;
            double compDxf = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            // The tower and vante points coincide (or nearly so), and the direction vector would
            // divide by zero.
            if (compDxf < 0.001) return;

            // Vetor unitário: aponta estritamente Torre -> Vante (o que define o Azimute a Vante)
            double ux = deltaX / compDxf;
            double uy = deltaY / compDxf;

            // The line spans 20 m on each side of the tower, 40 m in total. Example: tower (0, 0)
            // and vante (30, 40) give u = (0.6, 0.8), so the ends are (12, 16) and (−12, −16).
            double tamanhoEixo = 20.0; // Extensão solicitada

            // 1. Pontos finais da reta contínua para RESPEITAR O COMPRIMENTO E CENTRALIZAÇÃO (Torre no meio)
            Point3D pVanteAjustado = new Point3D(pTorre.X + (ux * tamanhoEixo), pTorre.Y + (uy * tamanhoEixo), pTorre.Z);
            Point3D pReAjustado = new Point3D(pTorre.X - (ux * tamanhoEixo), pTorre.Y - (uy * tamanhoEixo), pTorre.Z);

            // 2. Desenha a Linha de Eixo Principal (Preta e contínua cruzando a torre)
            Point3DCollection linhaEixoOficial = new Point3DCollection
            {
                pReAjustado,  // 🔥 Usa a mesma ponta que o arco
                pTorre,   // passa pela torre
                pTorre,   // passa pela torre
                pVanteAjustado   // 🔥 Usa a mesma ponta que o arco
            };

            ViewportPlanta.Children.Add(new LinesVisual3D
            {
                Points = linhaEixoOficial,
                Thickness = 3,
                Color = Colors.Black
            });

            // 3. Configuração da Bússola: Arco Vermelho com Setinha na Ponta
            // Definimos um comprimento natural e visível para o arco (ex: 3 metros)
            double comprimentoArco = 3.0;

            // Partimos do fim da linha de orientação (a chegada da reta)
            Point3D pontaArcoFim = pVanteAjustado;

            // Calculamos o início do arco voltando 3 metros na direção inversa (Torre -> Vante)
            Point3D pontaArcoInicio = new Point3D(
                pVanteAjustado.X - (ux * comprimentoArco),
                pVanteAjustado.Y - (uy * comprimentoArco),
                pVanteAjustado.Z
            );

            // Desenha a seta vermelha de orientação
            ViewportPlanta.Children.Add(new ArrowVisual3D
            {
                Point1 = pontaArcoInicio,
                Point2 = pontaArcoFim,
                Diameter = 0.5,
                ThetaDiv = 12,
                Fill = Brushes.Red
            });
        }

        // ===============================================================
        // =========================  PERFIL  ============================
        // ===============================================================

        /// <summary>
        /// Atualiza o desenho do perfil longitudinal com os dados atuais (pés + gabarito).
        /// </summary>
        private void DesenharPerfil()
        {
            PerfilViewControl.Perfis.Clear();

            var eixos = new Dictionary<string,
                (IReadOnlyList<double>, Color)>
            {
                { "E", (_cotaP3p, Colors.Red) },
                { "F", (_cotaP5p, Colors.Blue) }
            };

            // Enumerable.Min and Max throw on an empty sequence, so both profile lists need at
            // least one value here. The 1 m margins keep the curves off the plot border.
            double cotaMinima = Math.Min(_cotaP3p.Min(), _cotaP5p.Min());
            double cotaMaxima = Math.Max(_cotaP3p.Max(), _cotaP5p.Max());
            cotaMinima -= 1.0; // espaçamento de 1m abaixo
            cotaMaxima += 1.0; // espaçamento de 1m acima

            PerfilViewControl.LarguraMaxima = GlobaisSecoes.MaiorLarguraDXF; // Considerando - GlobaisSecoes.MaiorLarguraDXF
            PerfilViewControl.CotaMinima = cotaMinima;
            PerfilViewControl.CotaMaxima = cotaMaxima;

            PerfilViewControl.NumeroTorre = _info.Numero;

            // ActualWidth and ActualHeight are 0 before layout. This runs from Loaded, so the
            // centre is taken from the real size.
            PerfilViewControl.OrigemTela = new Point(
                PerfilViewControl.ActualWidth / 2.0,
                PerfilViewControl.ActualHeight / 2.0);

            // Adiciona os perfis 
            foreach (var eixo in eixos)
            {
                string nome = eixo.Key;
                var (cotas, cor) = eixo.Value;

                if (cotas != null && cotas.Count >= 2)
                {
                    // The horizontal axis is the sample index. Five cotas give X = 0, 1, 2, 3, 4.
                    List<double> vals = new List<double>(cotas.Count);
                    for (int i = 0; i < cotas.Count; i++)
                    {
                        vals.Add(i);
                    }

                    PerfilViewControl.Perfis[nome] = (vals, cotas.ToList(), cor);
                }
            }

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Adapta o tamanho do perfil no formulário.
        /// </summary>
        // Ajusta o zoon do FORM
        private void ZoomExtents_Click(object sender, RoutedEventArgs e)
        {
            PerfilViewControl.ZoomExtents();
        }

        // ===============================================================
        // =========================  GABARITO  ==========================
        // ===============================================================

        /// <summary>
        /// Preenche as combo‑boxes de altura e pés com base nos dados do gabarito reconhecidos no sistema.
        /// </summary>
        private void CarregarDesenharGabarito()
        {
            // Verificações de segurança
            if (GlobaisSecoes.ListagemGabarito == null || GlobaisSecoes.ListagemGabarito.Count == 0)
            {
                MessageBox.Show("ListagemGabarito está vazia. Verifique o carregamento do gabarito.");
                return;
            }
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show("ListaExtensaoAtual está vazia. Verifique o filtro pela extensão (EXT).");
                return;
            }

            // Preenche o campo com o tipo da torre
            TxtTorreTipo.Text = GlobaisSecoes.TIPOSC;

            // Heights are distinct and ascending. The tower's own height is preselected only if it
            // appears exactly in the list, otherwise the lowest one is used.
            var alturasUnicas = GlobaisSecoes.ListagemGabarito.Select(g => g.Altura).Distinct().OrderBy(a => a).ToList();
            TxtAlturaTorre.ItemsSource = alturasUnicas;
            if (alturasUnicas.Contains(_info.Altura))
            {
                TxtAlturaTorre.SelectedItem = _info.Altura;
            }
            else
            {
                TxtAlturaTorre.SelectedIndex = alturasUnicas.Count > 0 ? 0 : -1;
            }

            // Pés disponíveis na extensão atual
            var pesUnicosAtual = GlobaisSecoes.ListaExtensaoAtual.Select(g => g.PE).Distinct().OrderBy(p => p).ToList();

            CmbPeA.ItemsSource = pesUnicosAtual;
            CmbPeC.ItemsSource = pesUnicosAtual;

            // Seleciona o PE da torre se existir na lista, caso contrário seleciona o primeiro
            if (pesUnicosAtual.Contains(GlobaisSecoes.PeTorre))
            {
                CmbPeA.SelectedItem = GlobaisSecoes.PeTorre;
                CmbPeC.SelectedItem = GlobaisSecoes.PeTorre;
            }
            else if (pesUnicosAtual.Count > 0)
            {
                CmbPeA.SelectedIndex = 0; // Seleciona o primeiro PE da lista filtrada
                CmbPeC.SelectedIndex = 0; // Seleciona o primeiro PE da lista filtrada
            }

            // Inicialmente, nenhum Pé de Referência selecionado
            RbPeA.IsChecked = false;
            RbPeC.IsChecked = false;

            // Handlers are attached only after the initial ItemsSource and selections are set, so
            // those assignments do not trigger a redraw. The first drawing is done explicitly
            // below.
            TxtAlturaTorre.SelectionChanged += ComboBoxPe_SelectionChanged;

            // Agora, a alteração de qualquer um dos dois valores redesenha o gabarito.
            CmbPeA.SelectionChanged += ComboBoxPe_SelectionChanged;
            CmbPeC.SelectionChanged += ComboBoxPe_SelectionChanged;

            // Ligar o evento de mudança na Elevação
            TxtElevacao.TextChanged += TxtElevacao_TextChanged;

            // Precisa desenhar os Gabaritos
            RecalcularAfloramentos(); // Garante que os valores reais sejam calculados antes de desenhar
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();           
        }

        // ---------------------  AÇÕES MANUAIS  ------------------------

        // Recalcula os afloramnetos, desenha os gabaritos magentas e atualiza os afloramentos
        private void TxtElevacao_TextChanged(object sender, TextChangedEventArgs e)
        {
            RedesenharGabarito();
        }
        private void AlturaOuPe_Changed(object sender, SelectionChangedEventArgs e)
        {
            // 1. Recalcula os valores reais da torre e dos pés do terreno (NÃO mexe em _matrizdeDados)
            RecalcularAfloramentos();

            // 2. Desenha o gabarito otimista magenta independente do terreno
            DesenharGabaritoMagenta();
        }

        /// <summary>
        /// Recalcula os afloramentos dos pés selecionados com base na altura da torre e nos dados reais do terreno
        /// no ponto de locação atual. Atualiza apenas os textos de exibição na interface.
        /// </summary>
        private void RecalcularAfloramentos()
        {
            // Without a selected height, the texts keep their previous values.
            if (TxtAlturaTorre.SelectedItem == null) return;

            double alturaSelecionada = (double)TxtAlturaTorre.SelectedItem;
            double? peSelecionadoA = CmbPeA.SelectedItem as double?;
            double? peSelecionadoC = CmbPeC.SelectedItem as double?;

            // Calcula os valores na lateral direita para os pés E e F
            TxtPeA.Text = peSelecionadoA.HasValue ? CalcularAfloramento(alturaSelecionada, peSelecionadoA.Value, "E").ToString("0.##") : "";
            TxtPeC.Text = peSelecionadoC.HasValue ? CalcularAfloramento(alturaSelecionada, peSelecionadoC.Value, "F").ToString("0.##") : "";
        }

        /// <summary>
        /// Calcula o afloramento necessário para um Pé de Engrenagem (E ou F) no ponto de locação.
        /// Conecta os santos dados do gabarito lido no EXCEL com os dados de terreno calculados no ponto.
        /// </summary>
        private double CalcularAfloramentoNovo(double altura, double pe, string nomePe)
        {
            double alturaRef = altura;
            // A parseable text in the height combo overrides the altura argument.
            if (double.TryParse(TxtAlturaTorre.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double h))
            {
                alturaRef = h;
            }

            double elevacao = 0;
            if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double e))
            {
                elevacao = e;
            }

            // == Acha a altura do Gabarito do pé selecionado==
            var item = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == pe);
            if (item == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe} WAS");
                return 0;
            }

            GlobaisSecoes.LarguraAtual = item.Largura;
            double alturaGabarito = item.Altura;

            // == Vai calcular o considerado cota do pé
            // Encontra o PTS_TERRENO selecionado e calcula as cotas dos pés
            var pts = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);
            double cotaP3 = pts.P3;  // Cota do P3 (esquerda / E)
            double cotaP5 = pts.P5;  // Cota do P5 (direita / F)

            // Define qual cota real usar com base no nomePe
            double cotaParaCalculo;
            // Any name other than "E" or "F" uses a cota of 0.
            cotaParaCalculo = nomePe == "E" ? cotaP3 : (nomePe == "F" ? cotaP5 : 0.0);

            // == Atualiza a chapa do pé ==
            double afloramento = alturaRef - alturaGabarito + GlobaisSecoes.CotaPCTorre - cotaParaCalculo + elevacao;

            if (nomePe == "E")
            {
                // Stores the foot cota (terrain + afloramento, 103.0 in the example above) and the
                // width. They stay in _valoresPendentes and reach the main matrix only when Salvar
                // is pressed. A later recalculation overwrites the same keys.
                _valoresPendentes[11] = cotaP3 + afloramento;
                _valoresPendentes[35] = GlobaisSecoes.LarguraAtual;
            }
            if (nomePe == "F")
            {
                _valoresPendentes[14] = cotaP5 + afloramento;
                _valoresPendentes[37] = GlobaisSecoes.LarguraAtual;
            }

            // Replica a altura computado do afloramento
            return afloramento;
        }

        /// <summary>
        /// Calcula o afloramento necessário para um Pé de Engrenagem (E ou F) no ponto de locação (Com Base no Perfil - DXF).
        /// Conecta os santos dados do gabarito (Excel) com os dados de terreno calculados no ponto (DXF/TIN).
        /// </summary>
        private double CalcularAfloramento(double altura, double pe, string nomePe)
        {
            // -1. Sanity check na lista que deve ter sido preenchida anteormente
            if (GlobaisSecoes.ListaExtensaoAtual == null || GlobaisSecoes.ListaExtensaoAtual.Count == 0)
            {
                MessageBox.Show($"ListaExtensaoAtual está vazia ao calcular afloramento para pé {nomePe}");
                return 0;
            }

            // 0. Altura adicional (Elevação)
            double elevacao = 0;
            if (double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double e))
            {
                elevacao = e;
            }

            // 1. PRIMEIRO: Encontra o PE correspondente na ListaExtensaoAtual (Excel)
            var item = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.Altura == altura && g.PE == pe);
            if (item == null)
            {
                MessageBox.Show($"Não encontrado item com Altura={altura} e PE={pe}");
                return 0;
            }

            GlobaisSecoes.LarguraAtual = item.Largura;

            // 2. Calcula as cotas do terreno nos pés P3 e P5

            var pts = CalcularCotasPontos(GlobaisSecoes.LinhaClicada);

            double cotaP3 = pts.P3;  // Cota do P3 (esquerda / E)
            double cotaP5 = pts.P5;  // Cota do P5 (direita / F)

            double cotaParaCalculo;


            // 3. Define qual cota usar com base no nomePe
            cotaParaCalculo = nomePe switch
            {
                "E" => cotaP3,  // P3 (esquerda)
                "F" => cotaP5,  // P5 (direita)
                _ => 0.0
            };

            // (COTA DO PC DA TORRE - COTA DO TERRENO NO PÉ) + ELEVACAO
            double afloramento = (GlobaisSecoes.CotaPCTorre - cotaParaCalculo) + elevacao;

            return afloramento;
        }

        // --------------------  GABARITO MAGENTA  ---------------------

        /// <summary>
        /// Desenha o gabarito magenta da torre com base na altura selecionada e na elevação informada,
        /// usando os valores "otimistas" de ListaExtensaoAtual como referência de altura mínima para cada Pé.
        /// </summary>
        private void DesenharGabaritoMagenta()
        {
            PerfilViewControl.PontosGabarito.Clear();

            if (TxtAlturaTorre.SelectedItem == null) return;
            double alturaTorre = (double)TxtAlturaTorre.SelectedItem;
            double elevacao = 0;
            // A failed parse leaves elevacao at 0, because TryParse always sets its out value.
            double.TryParse(TxtElevacao.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out elevacao);

            // Pega Todos os Pes do Gabarito da Lista Atual.
            var listaParaPlotar = GlobaisSecoes.ListaExtensaoAtual.OrderBy(g => g.Altura).ToList();

            if (listaParaPlotar.Count == 0) return;

            foreach (var item in listaParaPlotar)
            {
                // Cota visual do gabarito: diferença entre a altura da torre e a do pé, mais a elevação
                double cotaVisual = (alturaTorre - item.Altura) + elevacao;

                PerfilViewControl.PontosGabarito.Add((
                    item.Largura,
                    cotaVisual,
                    item.Altura,
                    item.PE, // Pé correspondente (Excel PE - Perfil do pé designado)
                    item.EXT // Extensão correspondente (Excel EXT)
                ));
            }

            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Atualiza os afloramentos (P3 e P5) com base nas seleções atuais de altura e pés.
        /// - Mantivemos os nomes "A" e "C" para correspondência direta com os componentes internos do painel;
        ///   no cálculo, correspondem aos pés "E" e "F".
        /// </summary>
        private void AtualizarAfloramentos()
        {
            // Without a selected height, the foot texts are left unchanged.
            if (TxtAlturaTorre.SelectedItem == null) return;

            double altura = (double)TxtAlturaTorre.SelectedItem;

            // PÉ A
            double peA;
            if (CmbPeA.SelectedItem is double)
            {
                peA = (double)CmbPeA.SelectedItem;
                double afloramentoA = CalcularAfloramentoNovo(altura, peA, "E");
                TxtPeA.Text = afloramentoA.ToString("F2");
            }
            else
            {
                TxtPeA.Text = string.Empty;
            }

            // PÉ C
            double peC;
            if (CmbPeC.SelectedItem is double)
            {
                peC = (double)CmbPeC.SelectedItem;
                double afloramentoC = CalcularAfloramentoNovo(altura, peC, "F");
                TxtPeC.Text = afloramentoC.ToString("F2");
            }
            else
            {
                TxtPeC.Text = string.Empty;
            }
        }


        /// <summary>
        /// Altera o Gabarito ao trocar a seleção de altura ou dos PÉS.
        /// </summary>
        private void ComboBoxPe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RedesenharGabarito();
        }
        private void BtDesenhar_Click(object sender, RoutedEventArgs e)
        {
            RedesenharGabarito();
        }
        private void RedesenharGabarito()
        {
            DesenharGabaritoMagenta();
            AtualizarPesSelecionadosNoGabarito();
            AtualizarAfloramentos();
        }
        /// <summary>
        /// Atualiza no gabarito as linhas de referência dos PÉS selecionados.
        /// </summary>
        private void AtualizarPesSelecionadosNoGabarito()
        {
            // Limpa a lista anterior para redesenhar as linhas de referência
            PerfilViewControl.PesSelecionados.Clear();

            // The profile is still refreshed, so stale foot lines are removed even when no height
            // is selected.
            if (TxtAlturaTorre.SelectedItem == null)
            {
                PerfilViewControl.Atualizar();
                return;
            }

            double altura = (double)TxtAlturaTorre.SelectedItem;

            AdicionarPeSelecionado("E", CmbPeA, altura); // Pé E (P3)

            AdicionarPeSelecionadoC("F", CmbPeC, altura); // Pé F (P5)

            // Atualiza o desenho com as linhas de referência
            PerfilViewControl.Atualizar();
        }

        /// <summary>
        /// Adiciona o Pé E selecionado na combo‑box para ser desenhado no perfil (linha de referência).
        /// </summary>
        private void AdicionarPeSelecionado(string nomePe, ComboBox cmbPe, double alturaSelecionada)
        {
            if (cmbPe.SelectedItem is double peSelecionado)
            {
                // Busca o item correspondente na ListaExtensaoAtual para obter a Largura
                var item = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == peSelecionado);
                if (item != null)
                {
                    // Adiciona ao dicionário para desenhar a linha de referência
                    PerfilViewControl.PesSelecionados[nomePe] = (peSelecionado, item.Largura, item.Altura);
                }

                // TxtPeA2 shows the gabarito height of the chosen foot. On Salvar, its text is
                // stored in column 13.
                TxtPeA2.Text = item.Altura.ToString("F2");

            }
        }
        private void AdicionarPeSelecionadoC(string nomePe, ComboBox cmbPe, double alturaSelecionada)
        {
            if (cmbPe.SelectedItem is double peSelecionado)
            {
                // Busca o item correspondente na ListaExtensaoAtual para obter a Largura
                var item = GlobaisSecoes.ListaExtensaoAtual.FirstOrDefault(g => g.PE == peSelecionado);
                if (item != null)
                {
                    // Adiciona ao dicionário para desenhar a linha de referência
                    PerfilViewControl.PesSelecionados[nomePe] = (peSelecionado, item.Largura, item.Altura);
                }

                // TxtPeC2 shows the gabarito height of the chosen foot. On Salvar, its text is
                // stored in column 16.
                TxtPeC2.Text = item.Altura.ToString("F2");

            }
        }

        // ===============================================================
        // ========================  GEOMETRIA  ==========================
        // ===============================================================

        /// <summary>
        /// Obtém as cotas do terreno na direção atual em que a janela da Locação está (P3, P5) esquerda/direita
        /// da torre, com base no ângulo de inclinação e distância fornecidos.
        /// </summary>
        /// <param name="linhaMatriz">Número da linha da matriz a ser trabalhada.</param>
        private (double P3, double P5) CalcularCotasPontos(int linhaMatriz)
        {
            // Columns 6–10 of the row hold the tower X, Y, the PC cota and the real point X, Y.
            // linhaMatriz must be a valid row, or the array access throws.
            double xTorre = _matrizdeDados[linhaMatriz, 6];
            double yTorre = _matrizdeDados[linhaMatriz, 7];
            double cotaPC = _matrizdeDados[linhaMatriz, 8];
            double xReal = _matrizdeDados[linhaMatriz, 9];
            double yReal = _matrizdeDados[linhaMatriz, 10];

            // Atualiza global
            GlobaisSecoes.CotaPCTorre = cotaPC;

            // Distância e ângulo (em graus)
            double distancia = GlobaisSecoes.LarguraAtual / 2.0; // Largura do Eixo a 90 graus com PC
            double ang = 90.0;

            // Calcula P3 e P5
            CalcularTodosPontos(xTorre, yTorre, xReal, yReal, distancia, ang, out var pEsq, out var pDir);

            // Busca as cotas no TIN
            double cotaEsq = InterpoladorTIN.InterpolarZ(pEsq.X, pEsq.Y, _triangulos);
            double cotaDir = InterpoladorTIN.InterpolarZ(pDir.X, pDir.Y, _triangulos);

            return (cotaEsq, cotaDir);
        }

        /// <summary>
        /// Retorna os pontos P3 (esquerda) e P5 (direita) para a zona da torre, relativo à coordenada e ponto real lida,
        /// usando o ângulo e a distância informados.
        /// </summary>
        public static void CalcularTodosPontos(double x1, double y1, double x2, double y2, double dist, double ang, out (double X, double Y) pEsquerda, out (double X, double Y) pDireita)
        {
            // The heading runs from the tower point (x1, y1) towards the real point (x2, y2). P3
            // is placed dist away at heading + ang and P5 at heading − ang. For example, tower (0,
            // 0), real point (10, 0), dist 5 and ang 90 give a heading of 0, so P3 lands at (0, 5)
            // and P5 at (0, −5). If the two points coincide, Atan2(0, 0) gives a heading of 0.
            double dx = x2 - x1;
            double radTerreno = Math.Atan2(y2 - y1, dx); // Ângulo da tangente do terreno

            // Converte os graus (ex: 45) em radianos
            double angRad = ang * Math.PI / 180.0;

            // Soma o ângulo do terreno com o âng já em radianos (para a Esquerda / P3)
            double angEsq = radTerreno + angRad;
            pEsquerda = (x1 + (dist * Math.Cos(angEsq)), y1 + (dist * Math.Sin(angEsq)));

            // Subtrai o ângulo do terreno com o âng já em radianos (para a Direita / P5)
            double angDir = radTerreno - (angRad);
            pDireita = (x1 + (dist * Math.Cos(angDir)), y1 + (dist * Math.Sin(angDir)));
        }

        /// <summary>
        /// Dados básicos da torre exibida na janela de locação.
        /// </summary>
        public class TorreInfo
        {
            public string Numero { get; set; }
            public string Tipo { get; set; }
            public double Altura { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
            public double VanteX { get; set; }
            public double VanteY { get; set; }

            public TorreInfo(string numero, string tipo, double altura, double x, double y, double z, double vanteX, double vanteY)
            {
                Numero = numero;
                Tipo = tipo;
                Altura = altura;
                X = x;
                Y = y;
                Z = z;
                VanteX = vanteX;
                VanteY = vanteY;
            }
        }
    }
}
