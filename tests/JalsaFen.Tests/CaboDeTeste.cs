namespace JalsaFen.Tests;

// Projeto com o cabo de ProjetoTemporario no catálogo e o critério dele salvo como "CRI-A".
internal static class CaboDeTeste
{
    public static ProjetoTemporario Projeto(Action<CriterioModel> ajuste = null)
    {
        var p = new ProjetoTemporario();
        CaboCatalogo.Salvar([ProjetoTemporario.Cabo]);
        var c = ProjetoTemporario.Criterio;
        ajuste?.Invoke(c);
        CriterioService.Salvar(p.Caminho, "CRI-A", c);
        return p;
    }

    // Flecha da catenária de tração horizontal h e peso w (0,5 kgf/m, o do cabo) no vão v.
    public static double Flecha(double h, double v, double w = 0.5) => h / w * (Math.Cosh(w * v / (2 * h)) - 1);
}
