/*
 * Stores the section location table as a pipe-delimited text file inside the project sections
 * folder, reads it back, and exports it to a styled Excel sheet with ClosedXML. Salvar and
 * Carregar must agree on the same 34-field order, because Carregar reads each field by position.
 * Numbers go through N and P with the invariant culture, so the file reads the same on any machine
 * locale. ExportarXlsx uses that field order again, with column names taken from Cabecalhos.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace JalsaFen
{
    /// <summary>Persistência e exportação da tabela de locação das seções.</summary>
    public static class SecoesLocacaoService
    {
        private const string NomeArquivo = "TabelaLocacao.dat";
        /// <summary>
        /// Built again on each access, so a change to Globais.CaminhoSecoesProjeto moves the file
        /// for the next save or load.
        /// </summary>
        public static string CaminhoArquivo =>
            Path.Combine(Globais.CaminhoSecoesProjeto, NomeArquivo);

        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        /// <summary>
        /// A null value becomes an empty field, and a value is always written with six decimals, so
        /// 12.5 becomes "12.500000".
        /// </summary>
        private static string N(double? v) => v is null ? "" : v.Value.ToString("F6", CI);
        /// <summary>
        /// Empty text gives null, and so does text that does not parse, such as "abc". That means a
        /// corrupt number loads as a missing value and does not throw.
        /// </summary>
        private static double? P(string s) =>
            string.IsNullOrEmpty(s) ? null : (double.TryParse(s, System.Globalization.NumberStyles.Any, CI, out var d) ? d : null);

        public static void Salvar(IEnumerable<Estruturas> lista)
        {
            // Creates the folder if it is absent, so the StreamWriter can open the file. The false
            // argument overwrites any earlier table.
            Directory.CreateDirectory(Globais.CaminhoSecoesProjeto);
            using var sw = new StreamWriter(CaminhoArquivo, false, Encoding.UTF8);
            foreach (var e in lista)
            {
                // Null text fields are written as empty strings so that every line keeps exactly
                // 34 fields.
                var campos = new[]
                {
                    e.TorreN ?? "", e.Tipo ?? "", N(e.Altura), N(e.CoordenadaX), N(e.CoordenadaY), N(e.CotaZ),
                    N(e.ProgT), N(e.AngT), N(e.CotaME), N(e.AFLME), N(e.HME), N(e.CotaMD), N(e.AFLMD), N(e.HMD),
                    N(e.PA), N(e.PB), N(e.PC), N(e.PD), N(e.AFA), N(e.AFB), N(e.AFC), N(e.AFD),
                    N(e.Extensao), N(e.DH), e.PeRef ?? "", N(e.CotaPeRef),
                    N(e.CTA), N(e.CTB), N(e.CTC), N(e.CTD), N(e.LargA), N(e.LargB), N(e.LargC), N(e.LargD)
                };
                sw.WriteLine(string.Join("|", campos));
            }
        }

        public static List<Estruturas> Carregar()
        {
            var lista = new List<Estruturas>();
            var caminho = CaminhoArquivo;
            // With no saved table yet, the caller gets an empty list rather than an exception.
            if (!File.Exists(caminho)) return lista;
            foreach (var linha in File.ReadAllLines(caminho, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(linha)) continue;
                var c = linha.Split('|');
                // Lines with fewer than 34 fields are skipped silently. Extra fields beyond index
                // 33 are ignored.
                if (c.Length < 34) continue;
                lista.Add(new Estruturas
                {
                    TorreN       = c[0], Tipo = c[1],
                    Altura       = P(c[2]), CoordenadaX = P(c[3]), CoordenadaY = P(c[4]), CotaZ = P(c[5]),
                    ProgT        = P(c[6]), AngT = P(c[7]),
                    CotaME       = P(c[8]), AFLME = P(c[9]),  HME = P(c[10]),
                    CotaMD       = P(c[11]), AFLMD = P(c[12]), HMD = P(c[13]),
                    PA           = P(c[14]), PB = P(c[15]), PC = P(c[16]), PD = P(c[17]),
                    AFA          = P(c[18]), AFB = P(c[19]), AFC = P(c[20]), AFD = P(c[21]),
                    Extensao     = P(c[22]), DH = P(c[23]),
                    PeRef        = c[24], CotaPeRef = P(c[25]),
                    CTA          = P(c[26]), CTB = P(c[27]), CTC = P(c[28]), CTD = P(c[29]),
                    LargA        = P(c[30]), LargB = P(c[31]), LargC = P(c[32]), LargD = P(c[33]),
                });
            }
            return lista;
        }

        /// <summary>
        /// Holds the 34 column titles in the same order as the file fields and the vals array
        /// below. nCols is taken from its length.
        /// </summary>
        private static readonly string[] Cabecalhos =
        {
            "TorreN", "Tipo", "Altura", "CoordenadaX", "CoordenadaY", "CotaZ",
            "ProgT", "AngT",
            "CME", "AFLME", "HME", "CMD", "AFLMD", "HMD",
            "PA", "PB", "PC", "PD", "AFA", "AFB", "AFC", "AFD",
            "Extensao", "DH", "PeRef", "CotaPeRef",
            "CTA", "CTB", "CTC", "CTD", "LargA", "LargB", "LargC", "LargD"
        };

        public static void ExportarXlsx(string caminhoSaida, IReadOnlyList<Estruturas> lista, string nomeProjeto = "")
        {
            // An empty list throws instead of producing a sheet with only headers.
            if (lista.Count == 0)
                throw new InvalidOperationException("Nenhuma estrutura na tabela de locação.");

            using var wb = new XLWorkbook();
            var ws = wb.AddWorksheet("Locação das Seções");

            var azulEscuro = XLColor.FromHtml("#0D1A2E");
            var amarelo    = XLColor.FromHtml("#CDBC2C");
            int nCols = Cabecalhos.Length;

            // Row 1 holds the title and row 2 the project and date, each merged across every
            // column. Column headers are on row 3, and data starts on row 4.
            ws.Range(1,1,1,nCols).Merge();
            var c1 = ws.Cell(1,1);
            c1.Value = "LOCAÇÃO DAS SEÇÕES";
            c1.Style.Font.Bold = true; c1.Style.Font.FontSize = 14;
            c1.Style.Font.FontColor = XLColor.White;
            c1.Style.Fill.BackgroundColor = azulEscuro;
            c1.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Row(1).Height = 22;

            ws.Range(2,1,2,nCols).Merge();
            var c2 = ws.Cell(2,1);
            c2.Value = (string.IsNullOrWhiteSpace(nomeProjeto) ? "Projeto: —" : "Projeto: " + nomeProjeto)
                       + $"      Data: {DateTime.Now:dd/MM/yyyy}";
            c2.Style.Font.FontColor = amarelo;
            c2.Style.Fill.BackgroundColor = azulEscuro;
            ws.Row(2).Height = 16;

            for (int ci = 1; ci <= nCols; ci++)
            {
                var cell = ws.Cell(3, ci);
                cell.Value = Cabecalhos[ci-1];
                cell.Style.Font.Bold = true;
                cell.Style.Font.FontColor = azulEscuro;
                cell.Style.Fill.BackgroundColor = amarelo;
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            }
            ws.Row(3).Height = 20;

            var zebra = XLColor.FromHtml("#EBF3FF");
            int row = 4;
            foreach (var e in lista)
            {
                // Even sheet rows (4, 6, …) get the light zebra colour, and odd rows are white.
                var rowColor = row % 2 == 0 ? zebra : XLColor.White;
                var vals = new object[]
                {
                    e.TorreN, e.Tipo, e.Altura, e.CoordenadaX, e.CoordenadaY, e.CotaZ,
                    e.ProgT, e.AngT,
                    e.CotaME, e.AFLME, e.HME, e.CotaMD, e.AFLMD, e.HMD,
                    e.PA, e.PB, e.PC, e.PD, e.AFA, e.AFB, e.AFC, e.AFD,
                    e.Extensao, e.DH, e.PeRef, e.CotaPeRef,
                    e.CTA, e.CTB, e.CTC, e.CTD, e.LargA, e.LargB, e.LargC, e.LargD
                };
                for (int ci = 1; ci <= nCols; ci++)
                {
                    var cell = ws.Cell(row, ci);
                    // The fill is set before the value check, so cells for null or empty values
                    // still keep the row colour.
                    cell.Style.Fill.BackgroundColor = rowColor;
                    var v = vals[ci-1];
                    // A null number does not match the double pattern and leaves the cell blank.
                    // Non-null numbers are rounded to two decimals, so 123.456 shows as 123.46.
                    if (v is double dv) cell.Value = Math.Round(dv, 2);
                    else if (v is string sv && !string.IsNullOrEmpty(sv)) cell.Value = sv;
                }
                row++;
            }

            // Freezes the three top rows so the title and headers stay visible while scrolling.
            ws.SheetView.FreezeRows(3);
            ws.Columns(1, nCols).AdjustToContents();
            wb.SaveAs(caminhoSaida);
        }
    }
}
