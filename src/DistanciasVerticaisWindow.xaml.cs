/*
 * Computes vertical safety distances for obstacles the user adds and shows the calculation
 * memorial of the selected row. _escolhas holds each choice and _linhas the row shown in the grid,
 * in the same order, so one grid index addresses both. Every input edit, addition or removal runs
 * Recalcular, which rebuilds _linhas from _escolhas with the last valid inputs and restores the
 * selection, and the selection drives MostrarMemorial.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace JalsaFen;

/// <summary>
/// Distâncias verticais de segurança (NBR-5422, 2024) para os obstáculos escolhidos da Tabela 5,
/// com o memorial de cálculo da linha selecionada.
/// </summary>
public partial class DistanciasVerticaisWindow : Window
{
    // Linha própria de cada obstáculo escolhido e se a travessia é sob linha sem para-raios.
    private readonly List<(DistanciaVerticalLinha Propria, bool SemPararaios)> _escolhas = new();
    private readonly List<DistanciaVerticalLinha> _linhas = new();
    private double _tensao, _sobretensao, _fca, _tensaoAtravessada, _sobretensaoAtravessada;

    public DistanciasVerticaisWindow()
    {
        InitializeComponent();
        cmbObstaculo.ItemsSource = DistanciaVerticalService.Catalogo;
        cmbObstaculo.SelectedIndex = 0;
        dgLinhas.ItemsSource = _linhas;
        // TextChanged events raised while the window is still loading are dropped by the IsLoaded
        // check in Recalcular, so the first calculation runs here.
        Loaded += (_, _) => Recalcular();
    }

    private void Entrada_TextChanged(object sender, TextChangedEventArgs e) => Recalcular();

    private void dgLinhas_SelectionChanged(object sender, SelectionChangedEventArgs e) => MostrarMemorial();

    private void btnAdicionar_Click(object sender, RoutedEventArgs e)
    {
        if (cmbObstaculo.SelectedItem is not DistanciaVerticalObstaculo obstaculo) return;
        _escolhas.Add((DistanciaVerticalService.CriarLinha(obstaculo), chkSemPararaios.IsChecked == true));
        Recalcular();
        // Selecting the new last row also shows its memorial through SelectionChanged.
        dgLinhas.SelectedIndex = _linhas.Count - 1;
    }

    private void btnRemover_Click(object sender, RoutedEventArgs e)
    {
        if (dgLinhas.SelectedIndex < 0) return;
        // The grid index can remove from _escolhas because _linhas is built from it in the same
        // order.
        _escolhas.RemoveAt(dgLinhas.SelectedIndex);
        Recalcular();
    }

    /// <summary>
    /// Lê as entradas e recalcula as linhas; com entrada inválida, avisa e mantém os últimos valores válidos.
    /// </summary>
    private void Recalcular()
    {
        if (!IsLoaded) return;
        txtStatus.Text = "";
        // Ler stops at the first invalid field and reports it; the five stored inputs are then
        // left unchanged as a group (0 before any valid read), and the rows are still rebuilt with
        // them.
        if (Ler(txtTensao, "Tensão nominal (kV)", out var tensao)
            && Ler(txtSobretensao, "Sobretensão de manobra (p.u.)", out var sobretensao)
            && Ler(txtFca, "FCA de manobra", out var fca)
            && Ler(txtTensaoAtravessada, "Tensão da linha atravessada (kV)", out var tensaoAtr)
            && Ler(txtSobretensaoAtravessada, "Sobretensão da linha atravessada (p.u.)", out var sobretensaoAtr))
            (_tensao, _sobretensao, _fca, _tensaoAtravessada, _sobretensaoAtravessada) = (tensao, sobretensao, fca, tensaoAtr, sobretensaoAtr);

        _linhas.Clear();
        foreach (var (propria, semPararaios) in _escolhas)
        {
            DistanciaVerticalService.RecomputarParcelas(propria, _tensao, _sobretensao, _fca);
            // Under a line without ground wire the grid shows a separate row computed from propria
            // with the crossed line's voltage and overvoltage, while propria stays in _escolhas
            // for the memorial.
            _linhas.Add(semPararaios
                ? DistanciaVerticalService.CalcularLinhaSemPararaios(propria, _tensaoAtravessada, _sobretensaoAtravessada, _fca)
                : propria);
        }

        int selecionada = dgLinhas.SelectedIndex;
        // _linhas is a plain List, so the grid only shows the rebuilt rows after a refresh.
        dgLinhas.Items.Refresh();
        // After the last row is removed the selection moves to the new last one; with no rows the
        // index becomes -1 and the memorial is cleared.
        dgLinhas.SelectedIndex = Math.Min(selecionada, _linhas.Count - 1);
        MostrarMemorial();
    }

    private void MostrarMemorial()
    {
        int i = dgLinhas.SelectedIndex;
        if (i < 0 || i >= _linhas.Count) { txtMemorial.Text = ""; return; }
        var (propria, semPararaios) = _escolhas[i];
        txtMemorial.Text = semPararaios
            ? DistanciaVerticalService.GerarTextoDescritivoSemPararaios(propria, _linhas[i], _tensao, _sobretensao, _fca,
                _tensaoAtravessada, _sobretensaoAtravessada)
            : DistanciaVerticalService.GerarTextoDescritivo(propria, _tensao, _sobretensao, _fca);
    }

    private bool Ler(TextBox caixa, string nomeCampo, out double valor)
    {
        // The comma becomes a dot so that "13,8" and "13.8" both read as 13.8.
        if (double.TryParse(caixa.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out valor))
            return true;
        txtStatus.Text = $"Valor inválido no campo \"{nomeCampo}\".";
        return false;
    }
}
