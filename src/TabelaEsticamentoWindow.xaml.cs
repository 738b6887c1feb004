/*
 * Lets the user enter ten temperatures and save them to a file in the project folder. It then
 * builds a tension table as a spreadsheet for the conductor or for one of two shield wires. The
 * constructor stores the spans, project path and name, then loads any saved temperatures into
 * fields T01–T10. Each generate button leads to GerarTabela, which parses the temperatures, checks
 * that spans exist, asks for an .xlsx target, and then calls TabelaEsticamentoService.Calcular
 * followed by Gerar. Loading, saving and parsing all walk the ten fields in the same order, so
 * line i of the file always belongs to field i.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Globalization;

namespace JalsaFen
{
	public partial class TabelaEsticamentoWindow : Window
	{
		private readonly List<TramoLocado> _tramos;
		private readonly string _caminhoProjeto;
		private readonly string _nomeProjeto;

		/// <summary>
		/// Empty when there is no project folder, and every caller treats empty as "no
		/// persistence": loading quietly does nothing and saving warns the user.
		/// </summary>
		private string CaminhoArquivoTemps =>
			string.IsNullOrEmpty(_caminhoProjeto)
				? ""
				: Path.Combine(_caminhoProjeto, "temperaturas_esticamento.cfg");

		public TabelaEsticamentoWindow(List<TramoLocado> tramos, string caminhoProjeto, string nomeProjeto)
		{
			InitializeComponent();

			_tramos = tramos;
			_caminhoProjeto = caminhoProjeto;
			_nomeProjeto = nomeProjeto;

			// Must come after InitializeComponent, because it writes into the text boxes that call
			// creates.
			CarregarTemperaturas();
		}

		// ---------------------------------------------------------------
		// Persistência das temperaturas
		// ---------------------------------------------------------------

		private void CarregarTemperaturas()
		{
			string? path = CaminhoArquivoTemps;
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

			try
			{
				string[] linhas = File.ReadAllLines(path);
				TextBox[] campos = [T01, T02, T03, T04, T05, T06, T07, T08, T09, T10];

				// A file with fewer than ten lines fills only the first fields, and any extra
				// lines are ignored; a blank line leaves that field at its current value.
				for (int i = 0; i < Math.Min(linhas.Length, 10); i++)
				{
					if (!string.IsNullOrWhiteSpace(linhas[i]))
						campos[i].Text = linhas[i].Trim();
				}
			}
			catch { /* arquivo corrompido — mantém valores atuais */ }
		}

		private void BtnSalvarTemps_Click(object sender, RoutedEventArgs e)
		{
			string? path = CaminhoArquivoTemps;
			if (string.IsNullOrEmpty(path))
			{
				MessageBox.Show("Nenhum projeto aberto. As temperaturas não podem ser salvas.",
					"Salvar Temperaturas", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			try
			{
				TextBox[] campos = [T01, T02, T03, T04, T05, T06, T07, T08, T09, T10];
				// Writes exactly ten lines, including empty ones, so the position of each value
				// matches what CarregarTemperaturas expects on load.
				File.WriteAllLines(path, campos.Select(c => c.Text.Trim()));
				MessageBox.Show("Temperaturas salvas com sucesso.", "Salvar Temperaturas",
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Erro ao salvar temperaturas:\n" + ex.Message,
					"Salvar Temperaturas", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		// ---------------------------------------------------------------
		// Botões de geração
		// ---------------------------------------------------------------

		private void BtnCondutor_Click(object sender, RoutedEventArgs e) => GerarTabela(TipoCabo.Condutor);
		private void BtnPR1_Click(object sender, RoutedEventArgs e) => GerarTabela(TipoCabo.PR1);
		private void BtnPR2_Click(object sender, RoutedEventArgs e) => GerarTabela(TipoCabo.PR2);

		private void GerarTabela(TipoCabo tipo)
		{
			// 1. Ler temperaturas
			double[] temps;
			try
			{
				// Temperatures are validated before the span check, so a bad value is reported
				// even when no spans are loaded.
				temps = LerTemperaturas();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Temperatura inválida:\n" + ex.Message,
					"Tabela de Esticamento", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (_tramos.Count == 0)
			{
				MessageBox.Show("Nenhum tramo carregado. Abra um projeto com estruturas locadas.",
					"Tabela de Esticamento", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 2. Diálogo para escolher onde salvar
			string nomeCabo = tipo switch
			{
				TipoCabo.PR1 => "_PR01",
				TipoCabo.PR2 => "_PR02",
				_ => "_condutor"
			};

			// For a project named "LT01" and PR1, the suggested name is "LT01_PR01_esticamento"; a
			// null name falls back to "Projeto".
			var dlg = new SaveFileDialog
			{
				Title = "Salvar Tabela de Esticamento",
				Filter = "Excel (*.xlsx)|*.xlsx",
				DefaultExt = ".xlsx",
				FileName = (_nomeProjeto ?? "Projeto") + nomeCabo + "_esticamento",
				InitialDirectory = _caminhoProjeto ?? ""
			};

			// ShowDialog returns a nullable bool, and both false (Cancel) and null abort without
			// calculating.
			if (dlg.ShowDialog() != true) return;

			// 3. Calcular e exportar
			try
			{
				var linhas = TabelaEsticamentoService.Calcular(_tramos, temps, tipo, _caminhoProjeto);

				// An empty result means no span produced a row for this cable type, so no file is
				// written.
				if (linhas.Count == 0)
				{
					string tipoNome = tipo switch
					{
						TipoCabo.PR1 => "Para-Raios 01",
						TipoCabo.PR2 => "Para-Raios 02",
						_ => "Condutor"
					};
					MessageBox.Show(
						$"Nenhum vão calculado para {tipoNome}.\n" +
						"Verifique se os tramos têm critério de cálculo e cabo configurados.",
						"Tabela de Esticamento", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// Runs only after Calcular succeeds, and errors from either call reach the same
				// catch below.
				TabelaEsticamentoService.Gerar(dlg.FileName, linhas, temps, _nomeProjeto ?? "", tipo);

				MessageBox.Show($"Tabela gerada com sucesso:\n{dlg.FileName}",
					"Tabela de Esticamento", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Erro ao gerar a tabela:\n" + ex.Message,
					"Tabela de Esticamento — Erro", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private double[] LerTemperaturas()
		{
			TextBox[] campos = [T01, T02, T03, T04, T05, T06, T07, T08, T09, T10];
			var vals = new double[10];
			for (int i = 0; i < 10; i++)
			{
				// Replacing commas lets "25,5" parse as 25.5 under the invariant culture; an empty
				// field fails TryParse and raises an error naming the one-based field, such as T3.
				string txt = campos[i].Text.Trim().Replace(',', '.');
				if (!double.TryParse(txt, NumberStyles.Any, CultureInfo.InvariantCulture, out vals[i]))
					throw new FormatException($"T{i + 1} = \"{campos[i].Text}\" não é um número válido.");
			}
			return vals;
		}
	}
}
