namespace JalsaFen
{
    /// <summary>
    /// Estrutura locada associada ao nome do seu tramo, ao vão e às variáveis de carga
    /// (VM, VG, VGX). NaN = ainda não calculado.
    /// </summary>
    public class EstruturaGlobal
    {
        public EstruturaLocada Estrutura { get; init; }
        public string NomeTramo { get; init; } = "";
        public double Vao { get; set; }            // m
        public double VM { get; set; } = double.NaN;
        public double VG { get; set; } = double.NaN;
        public double VGX { get; set; } = double.NaN;
    }
}
