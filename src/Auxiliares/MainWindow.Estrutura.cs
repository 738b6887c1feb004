/*
 * Implements the structure tab of the main window: it loads saved structures into the form,
 * computes pole faces, embedment depth and usable height from typed values, and saves the form as
 * one structure, as a pole, or as a series of structures with increasing usable heights. Every
 * save path first calls ValidarProjetoEstrutura and then ValidarCamposEstrutura. It then builds an
 * EstruturaModel from the text boxes and passes it to EstruturaService.Salvar under
 * Globais.CaminhoProjetoAtivo. Numbers are read with TryParseValor, which accepts comma or dot
 * decimals, and written back with FormatarValor in pt-BR style, so computed values can be read
 * back in.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JalsaFen;

/// <summary>
/// Parte parcial do MainWindow — implementa a aba <b>Estrutura</b>:
/// manutenção de estruturas de poste, cálculo de faces, engastamento e
/// altura útil do poste, e geração de séries de estruturas com múltiplas
/// alturas úteis.
/// </summary>
public partial class MainWindow
{
    /// <summary>Locação automática — apenas registra o clique na barra de status.</summary>
    private void btnLocacaoAuto_Click(object sender, RoutedEventArgs e)
    {
        SetStatus("Locação automática — não implementado.");
    }

    /// <summary>
    /// Abre um seletor de arquivos na pasta <c>Estrutura/</c> do projeto ativo e
    /// preenche os campos com os dados do arquivo escolhido.
    /// </summary>
    private void btnCarregarEstrutura_Click(object sender, RoutedEventArgs e)
    {
        // A project folder is required because both the dialog's starting folder and the structure
        // files live under it.
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show(
                "Nenhum projeto ativo. Abra ou crie um projeto antes de carregar uma estrutura.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // If the Estrutura subfolder does not exist yet, the dialog opens at the project root
        // instead.
        var pastaEstrutura = Path.Combine(Globais.CaminhoProjetoAtivo, "Estrutura");
        var dlg = new OpenFileDialog
        {
            Title = "Carregar Estrutura",
            Filter = "Arquivos de estrutura (*.*)|*.*",
            InitialDirectory = Directory.Exists(pastaEstrutura) ? pastaEstrutura : Globais.CaminhoProjetoAtivo
        };

        // ShowDialog returns a nullable bool, so comparing with true treats both cancel (false)
        // and null as "do nothing".
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        // A null result means the file could not be read. The form is left unchanged in that case.
        EstruturaModel? estrutura = EstruturaService.Carregar(dlg.FileName);
        if (estrutura == null)
        {
            MessageBox.Show(
                "Não foi possível ler o arquivo de estrutura selecionado.",
                "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Every form field is overwritten, including computed ones such as faces and embedment,
        // with the values from the file.
        PreencherCamposEstrutura(estrutura);
    }

    /// <summary>Abre janela para listar e selecionar estruturas do projeto ativo.</summary>
    private void btnListaEstruturas_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
        {
            MessageBox.Show(
                "Nenhum projeto ativo. Abra ou crie um projeto antes de listar estruturas.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The window receives this instance so it can call back into PreencherCamposEstrutura.
        // Owner ties the modal dialog to the main window.
        var janela = new ListaEstruturasWindow(this) { Owner = this };
        janela.ShowDialog();
    }

    /// <summary>
    /// Preenche todos os campos da interface com os valores de um
    /// <see cref="EstruturaModel"/>. Usado por <see cref="btnCarregarEstrutura_Click"/>
    /// e por <see cref="ListaEstruturasWindow"/> para selecionar uma estrutura existente.
    /// </summary>
    public void PreencherCamposEstrutura(EstruturaModel estrutura)
    {
        // Values are assigned as-is, without ValorOuZero or formatting, so the text boxes show
        // exactly what the model holds.
        txtEstrTipo.Text              = estrutura.Tipo;
        txtEstrAlturaUtil.Text        = estrutura.AlturaUtil;
        txtEstrFormacao.Text          = estrutura.Formacao;
        txtEstrAlturaTotalPoste.Text  = estrutura.AlturaTotalPoste;
        txtEstrCargaPoste.Text        = estrutura.CargaPoste;
        txtEstrEngastamentoPoste.Text = estrutura.EngastamentoPoste;
        txtEstrComprimentoIsolador.Text = estrutura.ComprimentoIsolador;
        txtEstrCustoEstrutura.Text    = estrutura.CustoEstrutura;
        txtEstrTopoFaceA.Text         = estrutura.TopoFaceA;
        txtEstrBaseFaceA.Text         = estrutura.BaseFaceA;
        txtEstrTopoFaceB.Text         = estrutura.TopoFaceB;
        txtEstrBaseFaceB.Text         = estrutura.BaseFaceB;
        txtDistF3PR2.Text             = estrutura.DistF3PR2;
        txtDistF3PR1.Text             = estrutura.DistF3PR1;
        txtDistF2F3.Text              = estrutura.DistF2F3;
        txtDistF1F2.Text              = estrutura.DistF1F2;
        txtDistLateralPR2PR3.Text     = estrutura.DistLateralPR2PR3;
        txtDistLateralFase3.Text      = estrutura.DistLateralFase3;
        txtDistLateralFase2.Text      = estrutura.DistLateralFase2;
        txtDistLateralFase1.Text      = estrutura.DistLateralFase1;
        // The check box is driven by the model's boolean EhCircuitoDuplo. The save paths instead
        // write the string CircuitoDuplo as "SIM" or "Não".
        chkCircuitoDuplo.IsChecked    = estrutura.EhCircuitoDuplo;
        txtEstrMenorAngulo.Text       = estrutura.MenorAngulo;
        txtEstrMaiorAngulo.Text       = estrutura.MaiorAngulo;
        txtEstrVaoMenorAngulo.Text    = estrutura.VaoMedioMenorAngulo;
        txtEstrVaoMaiorAngulo.Text    = estrutura.VaoMedioMaiorAngulo;
        txtEstrVaoGravMenorAngulo.Text = estrutura.VaoGravanteMenorAngulo;
        txtEstrVaoGravMaiorAngulo.Text = estrutura.VaoGravanteMaiorAngulo;
        txtEstrVaoGravMinimo.Text     = estrutura.VaoGravanteMinimo;

        // Tipo in the status message is the loaded model's value, not the text box contents after
        // any later edit.
        SetStatus($"Estrutura \"{estrutura.Tipo}\" carregada.");
    }

    /// <summary>
    /// Calcula as faces (a partir da altura total e carga do poste),
    /// o engastamento e a altura útil, e preenche os campos correspondentes.
    /// </summary>
    private void btnCalcularPoste_Click(object sender, RoutedEventArgs e)
    {
        // Only emptiness is checked on the trimmed text. The stated 300 to 3000 load range is not
        // enforced here. Out-of-range values only surface if PosteCalculoService throws
        // ArgumentException.
        var alturaTotal = txtEstrAlturaTotalPoste.Text.Trim();
        var carga = txtEstrCargaPoste.Text.Trim();

        if (string.IsNullOrEmpty(alturaTotal))
        {
            MessageBox.Show("Preencha a Altura Total do Poste.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (string.IsNullOrEmpty(carga))
        {
            MessageBox.Show("Preencha a Carga do Poste de 300 a 3000.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The parsed total pole height is stored in a variable named profundidade and used as the
        // single height input for faces, embedment and usable height.
        if (!TryParseValor(alturaTotal, out double profundidade))
        {
            MessageBox.Show("Altura Total do Poste inválida.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (!TryParseValor(carga, out double cargaValor))
        {
            MessageBox.Show("Carga do Poste inválida.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Valida distâncias para cálculo de Altura Útil
        if (string.IsNullOrEmpty(txtDistF1F2.Text.Trim()))
        {
            MessageBox.Show("Preencha o campo Fase1 → Fase2 (m).", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (string.IsNullOrEmpty(txtDistF2F3.Text.Trim()))
        {
            MessageBox.Show("Preencha o campo Fase2 → Fase3 (m).", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (string.IsNullOrEmpty(txtDistF3PR1.Text.Trim()))
        {
            MessageBox.Show("Preencha o campo Fase3 → PR1 (m).", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The untrimmed text is parsed here. NumberStyles.Any allows leading and trailing white
        // space, so this matches the trimmed emptiness check above.
        if (!TryParseValor(txtDistF1F2.Text, out double distF1F2Val))
        {
            MessageBox.Show("Fase1 → Fase2 (m) inválido.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (!TryParseValor(txtDistF2F3.Text, out double distF2F3Val))
        {
            MessageBox.Show("Fase2 → Fase3 (m) inválido.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (!TryParseValor(txtDistF3PR1.Text, out double distF3PR1Val))
        {
            MessageBox.Show("Fase3 → PR1 (m) inválido.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Only ArgumentException is caught and shown as a warning. Any other exception from the
        // service propagates out of the handler.
        try
        {
            PosteCalculoService.ResultadoFaces faces =
                PosteCalculoService.Calcular(profundidade, cargaValor);

            txtEstrTopoFaceA.Text = FormatarValor(faces.TopoFaceA);
            txtEstrBaseFaceA.Text = FormatarValor(faces.BaseFaceA);
            txtEstrTopoFaceB.Text = FormatarValor(faces.TopoFaceB);
            txtEstrBaseFaceB.Text = FormatarValor(faces.BaseFaceB);

            // Embedment is computed before usable height because it is one of that calculation's
            // inputs. If this call throws, the four face fields written above keep their new
            // values.
            double engastamento = PosteCalculoService.CalcularEngastamento(profundidade);
            txtEstrEngastamentoPoste.Text = FormatarValor(engastamento);

            // Usable height uses the total height, the embedment just computed and the three
            // vertical phase distances. Fase3 → PR2 and the lateral distances are not used.
            double alturaUtil = PosteCalculoService.CalcularAlturaUtil(
                profundidade, engastamento, distF1F2Val, distF2F3Val, distF3PR1Val);
            txtEstrAlturaUtil.Text = FormatarValor(alturaUtil);

            SetStatus("Faces, engastamento e altura útil do poste calculados.");
        }
        catch (ArgumentException ex)
        {
            MessageBox.Show(ex.Message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Série de Estruturas: pede a quantidade, usa a Formação como passo que
    /// soma na Altura Útil e salva cada estrutura na pasta <c>Estrutura/</c>
    /// do projeto ativo (<see cref="EstruturaService"/>).
    /// </summary>
    private void btnSerieEstruturas_Click(object sender, RoutedEventArgs e)
    {
        // Short-circuit evaluation means the field check and its message box only run once a
        // project is active, so the user sees at most one warning.
        if (!ValidarProjetoEstrutura() || !ValidarCamposEstrutura())
        {
            return;
        }

        var tipo = txtEstrTipo.Text.Trim();
        var alturaBase = txtEstrAlturaUtil.Text.Trim();
        var formacao = txtEstrFormacao.Text.Trim();

        // The value must parse and be strictly positive. For example, "10,5" becomes "10.5" in
        // TryParseValor and yields 10.5, while "0" or "abc" is rejected.
        if (!TryParseValor(alturaBase, out double alturaInicial) || alturaInicial <= 0)
        {
            MessageBox.Show("O campo Altura Útil deve ser um valor numérico positivo.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The formation value is the step added to the usable height for each new structure. A
        // zero or negative step is rejected, so the series heights keep increasing.
        if (!TryParseValor(formacao, out double passo) || passo <= 0)
        {
            MessageBox.Show("O campo Formação das alturas deve ser um valor numérico positivo.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The prompt shows the original text of tipo, height and step, and suggests 5 as the
        // default count.
        var dlg = new InputDialog(
            "Gerar Série de Estruturas",
            $"Tipo: {tipo}\nAltura Útil inicial: {alturaBase}\nPasso (Formação): {formacao}\n\nQuantas estruturas deseja gerar?",
            "5") { Owner = this };

        if (dlg.ShowDialog() != true)
        {
            return;
        }

        // The count is parsed with int.TryParse using the current culture. Non-integers, zero and
        // negatives are rejected before any file is written.
        if (!int.TryParse(dlg.Valor, out int quantidade) || quantidade <= 0)
        {
            MessageBox.Show("Informe um número inteiro positivo de estruturas.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The starting height itself is never saved.
        double alturaAtual = alturaInicial;
        for (int i = 0; i < quantidade; i++)
        {
            // The step is added before building each model. Starting at 10 with step 1,5 and a
            // count of 3 saves heights 11,5, 13 and 14,5. Repeated double addition can pick up
            // binary rounding noise, which FormatarValor's two-decimal format hides in the stored
            // text.
            alturaAtual += passo;
            string alturaStr = FormatarValor(alturaAtual);

            // All fields except AlturaUtil are read from the form on every iteration. The saved
            // structures differ only in usable height.
            var estruturaSerie = new EstruturaModel
            {
                Tipo                  = tipo,
                AlturaUtil            = alturaStr,
                Formacao              = formacao,
                AlturaTotalPoste      = ValorOuZero(txtEstrAlturaTotalPoste.Text),
                CargaPoste            = ValorOuZero(txtEstrCargaPoste.Text),
                EngastamentoPoste     = ValorOuZero(txtEstrEngastamentoPoste.Text),
                ComprimentoIsolador   = ValorOuZero(txtEstrComprimentoIsolador.Text),
                CustoEstrutura        = ValorOuZero(txtEstrCustoEstrutura.Text),
                TopoFaceA             = ValorOuZero(txtEstrTopoFaceA.Text),
                BaseFaceA             = ValorOuZero(txtEstrBaseFaceA.Text),
                TopoFaceB             = ValorOuZero(txtEstrTopoFaceB.Text),
                BaseFaceB             = ValorOuZero(txtEstrBaseFaceB.Text),
                DistF3PR2             = txtDistF3PR2.Text.Trim(),
                DistF3PR1             = txtDistF3PR1.Text.Trim(),
                DistF2F3              = txtDistF2F3.Text.Trim(),
                DistF1F2              = txtDistF1F2.Text.Trim(),
                DistLateralPR2PR3     = txtDistLateralPR2PR3.Text.Trim(),
                DistLateralFase3      = txtDistLateralFase3.Text.Trim(),
                DistLateralFase2      = txtDistLateralFase2.Text.Trim(),
                DistLateralFase1      = txtDistLateralFase1.Text.Trim(),
                CircuitoDuplo         = chkCircuitoDuplo.IsChecked == true ? "SIM" : "Não",
                MenorAngulo           = ValorOuZero(txtEstrMenorAngulo.Text),
                MaiorAngulo           = ValorOuZero(txtEstrMaiorAngulo.Text),
                VaoMedioMenorAngulo   = ValorOuZero(txtEstrVaoMenorAngulo.Text),
                VaoMedioMaiorAngulo   = ValorOuZero(txtEstrVaoMaiorAngulo.Text),
                VaoGravanteMenorAngulo = ValorOuZero(txtEstrVaoGravMenorAngulo.Text),
                VaoGravanteMaiorAngulo = ValorOuZero(txtEstrVaoGravMaiorAngulo.Text),
                VaoGravanteMinimo     = ValorOuZero(txtEstrVaoGravMinimo.Text)
            };

            // The false flag selects the same mode as btnAddEstrutura_Click. The null-forgiving
            // operator is justified by the ValidarProjetoEstrutura check at the top.
            EstruturaService.Salvar(Globais.CaminhoProjetoAtivo!, estruturaSerie, false);
        }

        // The success messages report the requested count. They are reached only if no Salvar call
        // throws.
        SetStatus($"{quantidade} estrutura(s) do tipo \"{tipo}\" geradas na pasta Estrutura do projeto.");
        MessageBox.Show(
            $"{quantidade} estrutura(s) do tipo \"{tipo}\" criadas com êxito!",
            "Série gerada", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Commas are turned into dots and the text is parsed with the invariant culture, so "2,5" and
    /// "2.5" both give 2.5. A number with a pt-BR thousands separator such as "1.234,5" becomes
    /// "1.234.5" and fails to parse.
    /// </summary>
    private static bool TryParseValor(string texto, out double valor) =>
        double.TryParse(texto.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out valor);

    /// <summary>
    /// Blank or white-space-only input is stored as "0". Any other text is stored trimmed without
    /// checking that it is numeric.
    /// </summary>
    private static string ValorOuZero(string texto) =>
        string.IsNullOrWhiteSpace(texto) ? "0" : texto.Trim();

    /// <summary>
    /// The "0.##" format drops trailing zeros and rounds to two decimals with a comma separator.
    /// For example, 12.0 gives "12", 12.5 gives "12,5" and 12.345 gives "12,35", and all of these
    /// parse back through TryParseValor.
    /// </summary>
    private static string FormatarValor(double valor) =>
        valor.ToString("0.##", CultureInfo.GetCultureInfo("pt-BR"));

    /// <summary>
    /// Valida os campos obrigatórios antes de qualquer ação de
    /// persistência (Adicionar, Série ou Inserir Poste).
    /// </summary>
    private bool ValidarCamposEstrutura()
    {
        // Every missing field is collected first so a single message can list all of them, rather
        // than stopping at the first one.
        List<string> problemas = [];

        if (string.IsNullOrWhiteSpace(txtEstrTipo.Text))
            problemas.Add("Tipo");

        // The height and formation fields only need to contain at least one digit here. Stricter
        // numeric parsing is done only by btnSerieEstruturas_Click.
        if (string.IsNullOrWhiteSpace(txtEstrAlturaUtil.Text) ||
            !txtEstrAlturaUtil.Text.Any(char.IsDigit))
            problemas.Add("Altura Útil");

        if (string.IsNullOrWhiteSpace(txtEstrFormacao.Text) ||
            !txtEstrFormacao.Text.Any(char.IsDigit))
            problemas.Add("Formação das alturas");

        if (string.IsNullOrWhiteSpace(txtDistF3PR2.Text))
            problemas.Add("Fase3 → PR2");

        if (string.IsNullOrWhiteSpace(txtDistF3PR1.Text))
            problemas.Add("Fase3 → PR1");

        if (string.IsNullOrWhiteSpace(txtDistF2F3.Text))
            problemas.Add("Fase2 → Fase3");

        if (string.IsNullOrWhiteSpace(txtDistF1F2.Text))
            problemas.Add("Fase1 → Fase2");

        // An empty list means validation passed and no message box is shown.
        if (problemas.Count == 0)
            return true;

        // Field names are joined as a bullet list, for example "• Tipo\n• Fase1 → Fase2".
        MessageBox.Show(
            "Preencha os seguintes campos antes de continuar:\n\n• " + string.Join("\n• ", problemas),
            "Campos obrigatórios",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);

        return false;
    }

    /// <summary>
    /// Verifica se há um projeto ativo carregado na memória.
    /// Toda gravação de estrutura em arquivo depende de <see cref="Globais.CaminhoProjetoAtivo"/>.
    /// </summary>
    private bool ValidarProjetoEstrutura()
    {
        // Every save handler calls this check first, and each one then uses CaminhoProjetoAtivo
        // with the null-forgiving operator.
        if (!string.IsNullOrEmpty(Globais.CaminhoProjetoAtivo))
            return true;

        MessageBox.Show(
            "Nenhum projeto ativo. Abra ou crie um projeto antes de continuar.",
            "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }

    /// <summary>
    /// Montagem do model com os dados da interface (modo Adicionar).
    /// Persiste a estrutura na pasta <c>Estrutura/</c> do projeto ativo.
    /// </summary>
    private void btnAddEstrutura_Click(object sender, RoutedEventArgs e)
    {
        // The same two-stage validation as the series handler runs here, so the required text and
        // distance fields are non-blank before the model is built.
        if (!ValidarProjetoEstrutura() || !ValidarCamposEstrutura())
        {
            return;
        }

        // Tipo, AlturaUtil and Formacao are stored trimmed without ValorOuZero, since validation
        // already guarantees they are non-blank. Optional numeric fields default to "0". Lateral
        // distances are stored trimmed and may be empty strings.
        var estrutura = new EstruturaModel
        {
            Tipo                  = txtEstrTipo.Text.Trim(),
            AlturaUtil            = txtEstrAlturaUtil.Text.Trim(),
            Formacao              = txtEstrFormacao.Text.Trim(),
            AlturaTotalPoste      = ValorOuZero(txtEstrAlturaTotalPoste.Text),
            CargaPoste            = ValorOuZero(txtEstrCargaPoste.Text),
            EngastamentoPoste     = ValorOuZero(txtEstrEngastamentoPoste.Text),
            ComprimentoIsolador   = ValorOuZero(txtEstrComprimentoIsolador.Text),
            CustoEstrutura        = ValorOuZero(txtEstrCustoEstrutura.Text),
            TopoFaceA             = ValorOuZero(txtEstrTopoFaceA.Text),
            BaseFaceA             = ValorOuZero(txtEstrBaseFaceA.Text),
            TopoFaceB             = ValorOuZero(txtEstrTopoFaceB.Text),
            BaseFaceB             = ValorOuZero(txtEstrBaseFaceB.Text),
            DistF3PR2             = txtDistF3PR2.Text.Trim(),
            DistF3PR1             = txtDistF3PR1.Text.Trim(),
            DistF2F3              = txtDistF2F3.Text.Trim(),
            DistF1F2              = txtDistF1F2.Text.Trim(),
            DistLateralPR2PR3     = txtDistLateralPR2PR3.Text.Trim(),
            DistLateralFase3      = txtDistLateralFase3.Text.Trim(),
            DistLateralFase2      = txtDistLateralFase2.Text.Trim(),
            DistLateralFase1      = txtDistLateralFase1.Text.Trim(),
            CircuitoDuplo         = chkCircuitoDuplo.IsChecked == true ? "SIM" : "Não",
            MenorAngulo           = ValorOuZero(txtEstrMenorAngulo.Text),
            MaiorAngulo           = ValorOuZero(txtEstrMaiorAngulo.Text),
            VaoMedioMenorAngulo   = ValorOuZero(txtEstrVaoMenorAngulo.Text),
            VaoMedioMaiorAngulo   = ValorOuZero(txtEstrVaoMaiorAngulo.Text),
            VaoGravanteMenorAngulo = ValorOuZero(txtEstrVaoGravMenorAngulo.Text),
            VaoGravanteMaiorAngulo = ValorOuZero(txtEstrVaoGravMaiorAngulo.Text),
            VaoGravanteMinimo     = ValorOuZero(txtEstrVaoGravMinimo.Text)
        };

        // Salva na pasta Estrutura/ do projeto ativo — EhPoste = false = "Adicionar"
        EstruturaService.Salvar(Globais.CaminhoProjetoAtivo!, estrutura, false);

        // The suffix shown to the user is derived from the usable height in this mode, matching
        // the false flag passed to Salvar.
        var sufixo = EstruturaService.GerarExtensao(estrutura.AlturaUtil);
        SetStatus($"Estrutura \"{estrutura.Tipo}.{sufixo}\" salva na pasta Estrutura do projeto.");
        MessageBox.Show(
            $"Estrutura \"{estrutura.Tipo}.{sufixo}\" adicionada com êxito!",
            "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Montagem do model capturando os campos específicos do poste (modo
    /// Inserir Poste). Persiste na pasta <c>Estrutura/</c> do projeto ativo.
    /// </summary>
    private void btnInserirPoste_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidarProjetoEstrutura() || !ValidarCamposEstrutura())
        {
            return;
        }

        // In pole mode, total height is required in addition to the common fields. Without this
        // check, ValorOuZero would silently store a blank total height as "0".
        if (string.IsNullOrWhiteSpace(txtEstrAlturaTotalPoste.Text) ||
            !txtEstrAlturaTotalPoste.Text.Any(char.IsDigit))
        {
            MessageBox.Show(
                "Preencha a Altura Total do Poste antes de inserir.",
                "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The model is built the same way as in btnAddEstrutura_Click. The difference is the true
        // flag passed to Salvar and the suffix source below.
        var estrutura = new EstruturaModel
        {
            Tipo                  = txtEstrTipo.Text.Trim(),
            AlturaUtil            = txtEstrAlturaUtil.Text.Trim(),
            Formacao              = txtEstrFormacao.Text.Trim(),
            AlturaTotalPoste      = ValorOuZero(txtEstrAlturaTotalPoste.Text),
            CargaPoste            = ValorOuZero(txtEstrCargaPoste.Text),
            EngastamentoPoste     = ValorOuZero(txtEstrEngastamentoPoste.Text),
            ComprimentoIsolador   = ValorOuZero(txtEstrComprimentoIsolador.Text),
            CustoEstrutura        = ValorOuZero(txtEstrCustoEstrutura.Text),
            TopoFaceA             = ValorOuZero(txtEstrTopoFaceA.Text),
            BaseFaceA             = ValorOuZero(txtEstrBaseFaceA.Text),
            TopoFaceB             = ValorOuZero(txtEstrTopoFaceB.Text),
            BaseFaceB             = ValorOuZero(txtEstrBaseFaceB.Text),
            DistF3PR2             = txtDistF3PR2.Text.Trim(),
            DistF3PR1             = txtDistF3PR1.Text.Trim(),
            DistF2F3              = txtDistF2F3.Text.Trim(),
            DistF1F2              = txtDistF1F2.Text.Trim(),
            DistLateralPR2PR3     = txtDistLateralPR2PR3.Text.Trim(),
            DistLateralFase3      = txtDistLateralFase3.Text.Trim(),
            DistLateralFase2      = txtDistLateralFase2.Text.Trim(),
            DistLateralFase1      = txtDistLateralFase1.Text.Trim(),
            CircuitoDuplo         = chkCircuitoDuplo.IsChecked == true ? "SIM" : "Não",
            MenorAngulo           = ValorOuZero(txtEstrMenorAngulo.Text),
            MaiorAngulo           = ValorOuZero(txtEstrMaiorAngulo.Text),
            VaoMedioMenorAngulo   = ValorOuZero(txtEstrVaoMenorAngulo.Text),
            VaoMedioMaiorAngulo   = ValorOuZero(txtEstrVaoMaiorAngulo.Text),
            VaoGravanteMenorAngulo = ValorOuZero(txtEstrVaoGravMenorAngulo.Text),
            VaoGravanteMaiorAngulo = ValorOuZero(txtEstrVaoGravMaiorAngulo.Text),
            VaoGravanteMinimo     = ValorOuZero(txtEstrVaoGravMinimo.Text)
        };

        // Salva na pasta Estrutura/ do projeto ativo — EhPoste = true = "Inserir Poste"
        EstruturaService.Salvar(Globais.CaminhoProjetoAtivo!, estrutura, true);

        // In pole mode, the displayed suffix comes from the total pole height rather than the
        // usable height, matching the true flag passed to Salvar.
        var sufixo = EstruturaService.GerarExtensao(estrutura.AlturaTotalPoste);
        SetStatus($"Poste \"{estrutura.Tipo}.{sufixo}\" salvo na pasta Estrutura do projeto.");
        MessageBox.Show(
            $"Poste \"{estrutura.Tipo}.{sufixo}\" inserido com êxito!",
            "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
