/*
 * Event handlers for the sections table and its commands. One handler fills ListaEstruturas from
 * the main window's active location and saves it. Others scroll the table or export it to an xlsx
 * file. Right-click and double-click on a row record the clicked index, item and tower in the
 * shared GlobaisSecoes state, which the DXF and location handlers later read. Those handlers
 * require a non-empty triangulos. Each one calls LerConfiguracoes and then Etapa001Locacao before
 * any per-row or whole-table stage, and sets VarPOSI (1, 2 or 3) or DesenhoDXF before those stages
 * run.
 */
using Microsoft.Win32;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AttributeConstant = netDxf.Entities.AttributeConstant;

namespace JalsaFen
{
    public partial class SecoesControl : UserControl
    {
        private void CarregarJ04_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null when the control is not hosted in a MainWindow, and nothing can
            // be loaded without it.
            var principal = System.Windows.Window.GetWindow(this) as MainWindow;
            if (principal == null)
            {
                MessageBox.Show("Não foi possível acessar a janela principal.",
                    "Carregar Tabela", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A null list means failure, and erro then holds the text shown to the user; an empty
            // list goes on, clears the table and reports 0 structures.
            List<EstruturaGlobal>? estruturas = principal.ObterLocacaoParaSecoes(out string erro);
            if (estruturas == null)
            {
                MessageBox.Show(erro, "Carregar Tabela", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The alignment vertices are fetched once and reused to look up every structure's
            // deflection.
            var vertices = principal.ObterVerticesAlinhamentoParaSecoes();
            // The list is cleared first so that a reload replaces the table instead of appending
            // to it.
            ListaEstruturas.Clear();
            foreach (var global in estruturas)
            {
                EstruturaLocada locada = global.Estrutura;
                VerticeAlinhamento? vertice = ResumoLocacaoService.EncontrarVertice(vertices, locada.Progressiva);
                // Only the magnitude of the deflection is kept, so -12.5 becomes 12.5; a structure
                // with no matching vertex gets 0.
                double anguloAbsoluto = vertice != null
                    ? Math.Abs(vertice.AnguloDeflexao)
                    : 0;

                // In TorreN, both slash kinds in the number become hyphens, so "12/1" is stored as
                // "12-1".
                ListaEstruturas.Add(new Estruturas
                {
                    TorreN = locada.Numero.ToString().Replace('/', '-').Replace('\\', '-'),
                    Tipo = locada.Tipo,
                    Altura = locada.AlturaUtil,
                    CoordenadaX = locada.UtmX,
                    CoordenadaY = locada.UtmY,
                    CotaZ = locada.CotaTerreno,
                    ProgT = locada.Progressiva,
                    AngT = anguloAbsoluto
                });
            }

            // The freshly loaded table is persisted at once, before the confirmation message.
            SecoesLocacaoService.Salvar(ListaEstruturas);

            MessageBox.Show($"{ListaEstruturas.Count} estrutura(s) carregada(s) da locação ativa.",
                "Carregar Tabela");
        }

        private void BtnRolarEsquerda_Click(object sender, RoutedEventArgs e)
        {
            ScrollTabelaLocacao.PageLeft();
        }

        private void BtnRolarDireita_Click(object sender, RoutedEventArgs e)
        {
            ScrollTabelaLocacao.PageRight();
        }

        private void ExportarExcel_Click(object sender, RoutedEventArgs e)
        {
            // An empty table is rejected before the save dialog opens.
            if (ListaEstruturas.Count == 0)
            {
                MessageBox.Show("Não há dados na tabela de locação para exportar.",
                    "Gerar Planilha Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var salvar = new SaveFileDialog
            {
                Filter = "Planilha Excel (*.xlsx)|*.xlsx",
                FileName = "TabelaLocacao.xlsx",
                InitialDirectory = Globais.CaminhoSecoesProjeto
            };

            // ShowDialog returns a nullable bool, so cancel or close (false or null) both abort
            // the export.
            if (salvar.ShowDialog() != true)
                return;

            // Export errors are reported in a message box and not rethrown, so the control stays
            // usable.
            try
            {
                SecoesLocacaoService.ExportarXlsx(salvar.FileName, ListaEstruturas, Globais.NomeProjetoAtivo);
                MessageBox.Show("Planilha gerada com sucesso.", "Gerar Planilha Excel");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao gerar a planilha: " + ex.Message,
                    "Gerar Planilha Excel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DataGridRow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // evita que outro handler capture o mouse
            System.Windows.Input.Mouse.Capture(null);

            // Clicks that do not come from a row bound to an item leave the shared selection
            // unchanged.
            if (sender is not DataGridRow row || row.Item is null)
                return;

            // pega o índice da linha (com base na visualização atual)
            int linhaIndex = GridEstruturas.Items.IndexOf(row.Item);

            // LinhaClicada is the row index later passed to ProcessarAlinhamentoLinha and the
            // DesenhoDXFestrutura* routines.
            GlobaisSecoes.LinhaClicada = linhaIndex;
            GlobaisSecoes.EstruturaSelecionada = row.Item;

            // TorreN is resolved at run time through dynamic binding; an item type without that
            // member throws a runtime binder exception here.
            dynamic estrutura = row.Item;

            // A null TorreN is stored and shown as "N/A".
            string torreSelecionada = estrutura.TorreN?.ToString() ?? "N/A";
            GlobaisSecoes.TorreSelecionada = torreSelecionada;

            MessageBox.Show($"Linha: {linhaIndex}\nTorre: {torreSelecionada}");
        }

        private void CriarUmArqDXF_Click(object sender, RoutedEventArgs e)
        {
            // Drawing needs the triangulated terrain, so the handler stops until triangulos has
            // content.
            if (triangulos == null || triangulos.Count == 0)
            {
                System.Windows.MessageBox.Show("Primeiro Gere a Triangulação, carregando os pontos X,Y,Z");
                return;
            }

            // The prompt names the tower recorded by the last right-click on a row.
            var resposta = System.Windows.MessageBox.Show($"Você deseja Criar o Arquivo DXF da Torre: {GlobaisSecoes.TorreSelecionada} ?",
                                                             "Confirmação",
                                                             System.Windows.MessageBoxButton.YesNo,
                                                             System.Windows.MessageBoxImage.Question);

            if (resposta == MessageBoxResult.Yes)
            {
                // Configuration is read and DesenhoDXF is set before the location stage runs, so
                // that stage and the alignment processing of the clicked row see the drawing mode.
                LerConfiguracoes();

                GlobaisSecoes.DesenhoDXF = true;

                Etapa001Locacao();

                ProcessarAlinhamentoLinha(GlobaisSecoes.LinhaClicada);

                // A CROSSROPE location type overrides the tower's own type, so the cross-rope
                // drawing is chosen whatever the tower type is.
                if (GlobaisSecoes.TipoLocacao == "CROSSROPE")
                {
                    GlobaisSecoes.TipoLocacaoTorre = "CROSSROPE";
                }

                // A type that matches none of the four cases runs no drawing routine, yet the
                // final message is still shown.
                switch (GlobaisSecoes.TipoLocacaoTorre)
                {
                    case "ALINHADA":
                        DesenhoDXFestruturaSC(GlobaisSecoes.LinhaClicada);
                        break;

                    case "ADIREITA":
                        DesenhoDXFestruturaDIR(GlobaisSecoes.LinhaClicada);
                        break;

                    case "AESQUERDA":
                        DesenhoDXFestruturaESQ(GlobaisSecoes.LinhaClicada);
                        break;

                    case "CROSSROPE":
                        DesenhoDXFestruturaCR(GlobaisSecoes.LinhaClicada);
                        break;
                }

                System.Windows.MessageBox.Show($"Arquivo DXF Criado.");
            }
            else
            {
                System.Windows.MessageBox.Show("Operação cancelada.");
            }
        }

        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // evita que outro handler capture o mouse
            System.Windows.Input.Mouse.Capture(null);

            // Same triangulation precondition as the DXF handlers.
            if (triangulos == null || triangulos.Count == 0)
            {
                System.Windows.MessageBox.Show("Primeiro Gere a Triangulação, carregando os pontos X,Y,Z");
                return;
            }

            // VarPOSI is 3 for the double-click path, while LocacaoJ04_Click uses 1 and
            // CriarArqDXF_Click uses 2.
            GlobaisSecoes.VarPOSI = 3;

            // linha onde foi feito o duplo clique
            if (sender is System.Windows.Controls.DataGridRow row && row.Item is not null)
            {
                // pega o índice da linha (com base na visualização atual)

                GlobaisSecoes.LinhaClicada = GridEstruturas.Items.IndexOf(row.Item);
                // If the sender is not a bound row, LinhaClicada keeps its previous value, and the
                // processing below uses that row.
                GlobaisSecoes.EstruturaSelecionada = row.Item;
                GlobaisSecoes.LinhaClicada = GridEstruturas.Items.IndexOf(row.Item);
            }
            // Only the first location stage and the clicked row's alignment run here, without
            // Etapa002Locacao, and the table is then saved.
            LerConfiguracoes();
            Etapa001Locacao();

            ProcessarAlinhamentoLinha(GlobaisSecoes.LinhaClicada);
            SecoesLocacaoService.Salvar(ListaEstruturas);
        }

        private void LocacaoJ04_Click(object sender, RoutedEventArgs e)
        {
            if (triangulos == null || triangulos.Count == 0)
            {
                MessageBox.Show("Gere a Triangulação Primeiro, carregando os pontos X,Y,Z");
                return;
            }

            // Confirmation is asked because running the location replaces the manual location.
            var resposta = MessageBox.Show("Você deseja Fazer a Locação das Torres ? isso apaga a Locação Manual ok", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (resposta == MessageBoxResult.Yes)
            {
                // The full automatic location runs both stages in order, and the resulting table
                // is saved.
                GlobaisSecoes.VarPOSI = 1;
                LerConfiguracoes();
                Etapa001Locacao();
                Etapa002Locacao();
                SecoesLocacaoService.Salvar(ListaEstruturas);
            }
            else
            {
                MessageBox.Show("Operação cancelada.");
            }
        }

        private void CriarArqDXF_Click(object sender, RoutedEventArgs e)
        {
            // The try also covers LerConfiguracoes and both stages, so any failure during
            // generation ends in the error message.
            try
            {
                if (triangulos == null || triangulos.Count == 0)
                {
                    MessageBox.Show("Gere a Triangulação Primeiro.");
                    return;
                }

                var resposta = MessageBox.Show("Você deseja Criar os Arquivos DXF?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (resposta == MessageBoxResult.Yes)
                {
                    LerConfiguracoes();

                    GlobaisSecoes.DesenhoDXF = true;
                    // This runs the same two stages as LocacaoJ04_Click, but with DesenhoDXF set
                    // and VarPOSI 2, and it does not save ListaEstruturas afterwards.
                    GlobaisSecoes.VarPOSI = 2;
                    Etapa001Locacao();
                    Etapa002Locacao();
                    MessageBox.Show("Arquivos DXF Criados.");
                }
                else
                {
                    MessageBox.Show("Operação cancelada.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao criar arquivo DXF: " + ex.Message);
            }
        }
    }
}
