using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalsaFen;

public class EsforcoPosteLinha : INotifyPropertyChanged
{
    // ── Entrada por estrutura (espelha uma "linha" da planilha do Zenvevel) ──
    public int Numero { get; set; }
    public double Progressiva { get; set; }  // acumulado horizontal até este poste (m)
    public string Tipo { get; set; } = "";
    public string NomeTramo { get; set; } = "";
    public double AlturaTotal { get; set; }
    public double VaoVante { get; set; }
    public double VaoMedio { get; set; }
    public double VaoBasico { get; set; }
    public double Angulo { get; set; }
    private int _locacaoPoste = 1; // 1=inicial, 2=intermediario
    public int LocacaoPoste
    {
        get => _locacaoPoste;
        set => Set(ref _locacaoPoste, value);
    }

    public double AlturaUtil { get; set; }
    public double DistF1F2 { get; set; }
    public double DistF2F3 { get; set; }
    public double DistF3PR1 { get; set; }
    public double DistF3PR2 { get; set; }  // 0 = sem 2º para-raios
    public double ComprimentoIsolador { get; set; }

    // Tração máxima por cabo (setados pelo cálculo)
    private double _tracaoMaximaCondutor;
    public double TracaoMaximaCondutor
    {
        get => _tracaoMaximaCondutor;
        set => Set(ref _tracaoMaximaCondutor, value);
    }

    private double _tracaoMaximaParaRaios;
    public double TracaoMaximaParaRaios
    {
        get => _tracaoMaximaParaRaios;
        set => Set(ref _tracaoMaximaParaRaios, value);
    }

    private double _tracaoMaximaParaRaios2;
    public double TracaoMaximaParaRaios2
    {
        get => _tracaoMaximaParaRaios2;
        set => Set(ref _tracaoMaximaParaRaios2, value);
    }

    // Diâmetro do cabo escolhido por função
    public double DiamCaboCondutor { get; set; }
    public double DiamCaboParaRaios { get; set; }
    public double DiamCaboParaRaios2 { get; set; }
    public string CriterioCondutorNome { get; set; } = "";
    public string CriterioParaRaiosNome { get; set; } = "";
    public string CriterioParaRaios2Nome { get; set; } = "";

    // Dimensões das faces A/B do poste, usadas no particionamento por terço da ação do vento
    public double TopoFaceA { get; set; }
    public double TopoFaceB { get; set; }
    public double BaseFaceA { get; set; }
    public double BaseFaceB { get; set; }

    // Entrada por poste (preenchidos pelo chamador antes de chamar calculo)
    public double Engastamento { get; set; }
    public double CargaPosteCatalogo { get; set; }

    // Campos de entrada para capacidade efetiva (derivados do catálogo mais próximo)
    private double _cargaNominalDimensionada;
    public double CargaNominalDimensionada
    {
        get => _cargaNominalDimensionada;
        set => Set(ref _cargaNominalDimensionada, value);
    }
    private double _limiteElastico = 1.0; // LimiteElástico derivado do poste selecionado

    // Resultado do calculo
    private double _esforcoCalculado;
    public double EsforcoCalculado
    {
        get => _esforcoCalculado;
        set => Set(ref _esforcoCalculado, value);
    }

    public double LimiteElastico
    {
        get => _limiteElastico;
        set => Set(ref _limiteElastico, value);
    }

    private double? _capacidadeEfetiva;
    public double? CapacidadeEfetiva
    {
        get => _capacidadeEfetiva;
        set => Set(ref _capacidadeEfetiva, value);
    }

    private double? _percentualAplicacao;
    public double? PercentualAplicacao
    {
        get => _percentualAplicacao;
        set => Set(ref _percentualAplicacao, value);
    }

    private bool _sobrecarregado;
    public bool Sobrecarregado
    {
        get => _sobrecarregado;
        set => Set(ref _sobrecarregado, value);
    }

    /// <summary>Mensagem descritiva do alerta de fora do intervalo do catálogo. Null = ok.</summary>
    public string? Erro { get; set; }

    // ── INotifyPropertyChanged ──────────────────────────────────────────────
    public event PropertyChangedEventHandler? PropertyChanged;
    private void Raise([CallerMemberName] string? nome = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));

    private bool Set<T>(ref T campo, T valor, [CallerMemberName] string? nome = null)
    {
        if (Equals(campo, valor)) return false;
        campo = valor;
        Raise(nome);
        return true;
    }
}
