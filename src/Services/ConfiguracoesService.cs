/*
 * Keeps per-project drawing and label settings in a UTF-8 text file of Key=value lines inside the
 * project folder. Salvar writes every property in a fixed order, with booleans as "1" or "0".
 * Carregar starts from the class defaults and overwrites only the keys it finds in the file. When
 * a key is absent, the three phase colours copy the conductor colour and the text colour copies
 * the structure colour. Both methods find the file through CaminhoArquivo, so they always agree on
 * its name and folder.
 */
namespace JalsaFen;

/// <summary>
/// Settings bag with the defaults used whenever a key is missing from the file. Font sizes,
/// temperature and distances are kept as strings and pass through the file unchanged, so callers
/// must parse them and deal with bad text themselves.
/// </summary>
public class ConfiguracoesProjeto
{
    public string CorTextos            { get; set; } = "Branco";
    public string CorEstrutura         { get; set; } = "Branco";
    public string CorCondutor          { get; set; } = "Branco";
    public string CorFase1             { get; set; } = "Branco";
    public string CorFase2             { get; set; } = "Branco";
    public string CorFase3             { get; set; } = "Branco";
    public string CorPararaios1        { get; set; } = "Branco";
    public string CorPararaios2        { get; set; } = "Branco";
    public string DistCaboSolo         { get; set; } = "";
    public string DistCaboMata         { get; set; } = "";
    public string CorFundoDesenho      { get; set; } = "#040F15";
    public bool   MostrarNumero        { get; set; } = true;
    public bool   MostrarTipo          { get; set; } = true;
    public bool   MostrarAlturaUtil    { get; set; } = true;
    public bool   MostrarAlturaTotalPoste { get; set; } = false;
    public bool   MostrarCargaPoste    { get; set; } = false;
    public bool   MostrarAlturaUtilLinha { get; set; } = false;
    public bool   MostrarCoordX        { get; set; } = true;
    public bool   MostrarCoordY        { get; set; } = true;
    public bool   MostrarCota          { get; set; } = true;
    public bool   MostrarVaoMedio      { get; set; } = true;
    public bool   MostrarVaoGravante   { get; set; } = true;
    public bool   MostrarVaoGravanteTemp { get; set; } = false;
    public string TemperaturaVaoGravante { get; set; } = "0";
    public bool   TextoVerticalPerfil    { get; set; } = false;
    public string TamanhoFontePerfil     { get; set; } = "7";
    public string TamanhoFonteVao        { get; set; } = "7";
    public string TamanhoFonteVerticeNome { get; set; } = "10";
    public string TamanhoFonteVerticeAngulo { get; set; } = "8";
    public string EspacamentoLinhasPerfil { get; set; } = "10";
}

public static class ConfiguracoesService
{
    /// <summary>
    /// Fixed file name. Each project folder therefore holds exactly one settings file.
    /// </summary>
    private const string NomeArquivo = "Configuracoes.dat";

    public static string CaminhoArquivo(string caminhoProjeto)
        => Path.Combine(caminhoProjeto, NomeArquivo);

    /// <summary>
    /// Rewrites the whole file on each call, so no earlier content survives, including keys that
    /// Carregar does not know.
    /// </summary>
    public static void Salvar(string caminhoProjeto, ConfiguracoesProjeto cfg)
    {
        // Every key here must match a case label in Carregar, or the value is written but never
        // read back. String values are written as they are. A value that contains '=' still loads,
        // because Carregar splits each line at the first '='.
        var linhas = new[]
        {
            $"CorTextos={cfg.CorTextos}",
            $"CorEstrutura={cfg.CorEstrutura}",
            $"CorCondutor={cfg.CorCondutor}",
            $"CorFase1={cfg.CorFase1}",
            $"CorFase2={cfg.CorFase2}",
            $"CorFase3={cfg.CorFase3}",
            $"CorPararaios1={cfg.CorPararaios1}",
            $"CorPararaios2={cfg.CorPararaios2}",
            $"DistCaboSolo={cfg.DistCaboSolo}",
            $"DistCaboMata={cfg.DistCaboMata}",
            $"CorFundoDesenho={cfg.CorFundoDesenho}",
            $"MostrarNumero={(cfg.MostrarNumero ? "1" : "0")}",
            $"MostrarTipo={(cfg.MostrarTipo ? "1" : "0")}",
            $"MostrarAlturaUtil={(cfg.MostrarAlturaUtil ? "1" : "0")}",
            $"MostrarAlturaTotalPoste={(cfg.MostrarAlturaTotalPoste ? "1" : "0")}",
            $"MostrarCargaPoste={(cfg.MostrarCargaPoste ? "1" : "0")}",
            $"MostrarAlturaUtilLinha={(cfg.MostrarAlturaUtilLinha ? "1" : "0")}",
            $"MostrarCoordX={(cfg.MostrarCoordX ? "1" : "0")}",
            $"MostrarCoordY={(cfg.MostrarCoordY ? "1" : "0")}",
            $"MostrarCota={(cfg.MostrarCota ? "1" : "0")}",
            $"MostrarVaoMedio={(cfg.MostrarVaoMedio ? "1" : "0")}",
            $"MostrarVaoGravante={(cfg.MostrarVaoGravante ? "1" : "0")}",
            $"MostrarVaoGravanteTemp={(cfg.MostrarVaoGravanteTemp ? "1" : "0")}",
            $"TemperaturaVaoGravante={cfg.TemperaturaVaoGravante}",
            $"TextoVerticalPerfil={(cfg.TextoVerticalPerfil ? "1" : "0")}",
            $"TamanhoFontePerfil={cfg.TamanhoFontePerfil}",
            $"TamanhoFonteVao={cfg.TamanhoFonteVao}",
            $"TamanhoFonteVerticeNome={cfg.TamanhoFonteVerticeNome}",
            $"TamanhoFonteVerticeAngulo={cfg.TamanhoFonteVerticeAngulo}",
            $"EspacamentoLinhasPerfil={cfg.EspacamentoLinhasPerfil}",
        };
        // Writing and reading with the same UTF-8 encoding keeps accented colour or name values
        // intact between saves.
        File.WriteAllLines(CaminhoArquivo(caminhoProjeto), linhas, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// A project with no settings file gets the defaults, and no error is raised.
    /// </summary>
    public static ConfiguracoesProjeto Carregar(string caminhoProjeto)
    {
        var cfg     = new ConfiguracoesProjeto();
        var arquivo = CaminhoArquivo(caminhoProjeto);
        if (!File.Exists(arquivo)) return cfg;

        // These flags record whether the keys appeared at all. The fallbacks after the loop must
        // fire only for absent keys, not for keys whose value happens to equal the default.
        bool f1Set = false, f2Set = false, f3Set = false, corTextosSet = false;

        foreach (var linha in File.ReadAllLines(arquivo, System.Text.Encoding.UTF8))
        {
            // Lines without '=' are skipped, and that includes blank lines. Example: "CorTextos =
            // Azul = x" gives the key "CorTextos" and the value "Azul = x" after trimming.
            var idx = linha.IndexOf('=');
            if (idx < 0) continue;
            var chave = linha[..idx].Trim();
            var val   = linha[(idx + 1)..].Trim();

            // Unknown keys fall through the switch and are ignored. If a key appears twice, the
            // last line wins.
            switch (chave)
            {
                case "CorTextos":          cfg.CorTextos          = val; corTextosSet = true; break;
                case "CorEstrutura":       cfg.CorEstrutura       = val; break;
                case "CorCondutor":        cfg.CorCondutor        = val; break;
                case "CorFase1":           cfg.CorFase1           = val; f1Set = true;    break;
                case "CorFase2":           cfg.CorFase2           = val; f2Set = true;    break;
                case "CorFase3":           cfg.CorFase3           = val; f3Set = true;    break;
                case "CorPararaios1":      cfg.CorPararaios1      = val; break;
                case "CorPararaios2":      cfg.CorPararaios2      = val; break;
                case "DistCaboSolo":       cfg.DistCaboSolo       = val; break;
                case "DistCaboMata":       cfg.DistCaboMata       = val; break;
                case "CorFundoDesenho":    cfg.CorFundoDesenho    = val; break;
                // Only the exact text "1" counts as true. A present key with "true", "sim" or an
                // empty value sets the flag to false, even when its default is on.
                case "MostrarNumero":      cfg.MostrarNumero      = val == "1"; break;
                case "MostrarTipo":        cfg.MostrarTipo        = val == "1"; break;
                case "MostrarAlturaUtil":  cfg.MostrarAlturaUtil  = val == "1"; break;
                case "MostrarAlturaTotalPoste": cfg.MostrarAlturaTotalPoste = val == "1"; break;
                case "MostrarCargaPoste":       cfg.MostrarCargaPoste       = val == "1"; break;
                case "MostrarAlturaUtilLinha":  cfg.MostrarAlturaUtilLinha  = val == "1"; break;
                case "MostrarCoordX":      cfg.MostrarCoordX      = val == "1"; break;
                case "MostrarCoordY":      cfg.MostrarCoordY      = val == "1"; break;
                case "MostrarCota":        cfg.MostrarCota        = val == "1"; break;
                case "MostrarVaoMedio":    cfg.MostrarVaoMedio    = val == "1"; break;
                case "MostrarVaoGravante": cfg.MostrarVaoGravante = val == "1"; break;
                case "MostrarVaoGravanteTemp": cfg.MostrarVaoGravanteTemp = val == "1"; break;
                case "TemperaturaVaoGravante":    cfg.TemperaturaVaoGravante = val; break;
                case "TextoVerticalPerfil":       cfg.TextoVerticalPerfil    = val == "1"; break;
                case "TamanhoFontePerfil":        cfg.TamanhoFontePerfil     = val; break;
                case "TamanhoFonteVao":           cfg.TamanhoFonteVao        = val; break;
                case "TamanhoFonteVerticeNome":   cfg.TamanhoFonteVerticeNome = val; break;
                case "TamanhoFonteVerticeAngulo": cfg.TamanhoFonteVerticeAngulo = val; break;
                case "EspacamentoLinhasPerfil":   cfg.EspacamentoLinhasPerfil = val; break;
            }
        }

        // These run after the whole loop, so the final CorCondutor value is used whatever the line
        // order. Example: a file whose only colour line is CorCondutor=Vermelho gives Vermelho for
        // all three phases.
        if (!f1Set) cfg.CorFase1 = cfg.CorCondutor;
        if (!f2Set) cfg.CorFase2 = cfg.CorCondutor;
        if (!f3Set) cfg.CorFase3 = cfg.CorCondutor;
        // With no CorTextos line, labels take the structure colour rather than the "Branco"
        // default.
        if (!corTextosSet) cfg.CorTextos = cfg.CorEstrutura; // legado: cor geral

        return cfg;
    }
}
