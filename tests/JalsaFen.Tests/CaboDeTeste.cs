namespace JalsaFen.Tests;

// Projeto com o cabo de ProjetoTemporario no catálogo e o critério dele salvo como "CRI-A".
internal static class CaboDeTeste
{
    /// <summary>
    /// The cable catalog and the criterion are already saved when this returns; the caller owns the
    /// project and disposes of it.
    /// </summary>
    public static ProjetoTemporario Projeto(Action<CriterioModel> ajuste = null)
    {
        var p = new ProjetoTemporario();
        CaboCatalogo.Salvar([ProjetoTemporario.Cabo]);
        var c = ProjetoTemporario.Criterio;
        // The tweak runs before saving, so the stored "CRI-A" already carries it.
        ajuste?.Invoke(c);
        CriterioService.Salvar(p.Caminho, "CRI-A", c);
        return p;
    }

    // Flecha da catenária de tração horizontal h e peso w (0,5 kgf/m, o do cabo) no vão v.
    public static double Flecha(double h, double v, double w = 0.5) => h / w * (Math.Cosh(w * v / (2 * h)) - 1);

    // Mudança de estado do cabo de teste (E·S = 1,4e6 kgf, α = 2e-5/°C) por Newton:
    // H³ + H²·(E·S·w1²·V²/(24·H1²) + E·S·α·Δt − H1) = E·S·w2²·V²/24.
    public static double MudancaDeEstado(double h1, double dt, double v, double w1 = 0.5, double w2 = 0.5)
    {
        double es = 1.4e6, b = es * w2 * w2 * v * v / 24, a = es * w1 * w1 * v * v / 24 / (h1 * h1) + es * 2e-5 * dt - h1, h = h1;
        // Takes a fixed 50 Newton steps from H1 with no convergence test, so H1 must be positive:
        // at zero the first step divides by zero.
        for (int i = 0; i < 50; i++) h -= (h * h * h + a * h * h - b) / (3 * h * h + 2 * a * h);
        return h;
    }
}
