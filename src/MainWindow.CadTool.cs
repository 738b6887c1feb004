namespace JalsaFen;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Ferramenta atualmente selecionada no CAD 2D.
    /// </summary>
    private enum CadTool
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, and the trailing numbers only
        /// mirror that order.
        /// </summary>
        Select,                    // 0: Seleção / edição de feixe
        Pan,                       // 1: Pan do CAD
        AddEstrutura,              // 2: Colocar pontos de estrutura
        MedirVao,                  // 3: 2 cliques para estimar vão
        SelecionarEstrutura,       // 4: Selecionar estrutura para mover (PickPoint Mover)
        MoverPick2,                // 5: Destino do PickPoint Mover
        PickObstaculo,             // 6: Seleção de obstáculo sobre a linha
        SelecionarTramo,           // 7: Selecionar tramo na RepresentacaoTabControl
        PickPontoTramoAuto,        // 8: Captura digitalização automática do tramo
        MedirDistVertical,         // 9: 2 cliques para medir distância vertical
        MedirDistHorizontal,       // 10: 2 cliques para medir distância horizontal
        PickPontoTracaoVao,        // 11: Picar ponto para tração de vão

        SelecionarCircuito,        // 12: Selecionar circuito para movimentação
        /// <summary>
        /// Implicit value 13. Inserting or reordering a member above this shifts every later value
        /// and makes the trailing numbers wrong.
        /// </summary>
        AjusteGraficoClique1,

        InserirEsfera,       // 14: Inserir mancal — clique 1 = apoio, clique 2 = bandeira
        ExcluirEsfera        // 15: Remover mancal clicado

    }

}
