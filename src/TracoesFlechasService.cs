/*
 * Computes cable tension and sag for one design criterion and one cable. It gives one row per
 * requested temperature in the initial and final states, plus one wind case for each state.
 * CalculoTracao.Calcular runs once, and its base loads feed every MudestI and MudestF call. The
 * results come back as records, along with that base event.
 */
using System;
using System.Collections.Generic;
using MIConvexHull;
using netDxf;

namespace JalsaFen
{
	#region Estruturas de Dados

	// Ponto do terreno em planta (X, Y) para o MIConvexHull, com a cota Z preservada
	public class TerrenoPonto : IVertex
	{
		/// <summary>
		/// Holds only X and Y, so the hull is built in plan view; the elevation lives separately in
		/// Z.
		/// </summary>
		public double[] Position { get; }
		public double Z { get; } // Cota do solo preservada
		public double X => Position[0];
		public double Y => Position[1];

		public TerrenoPonto(double x, double y, double z)
		{
			Position = new[] { x, y };
			Z = z;
		}
	}

	#endregion

	public record LinhaTracaoFlecha(
		double Temperatura,
		double TangencialInicial,
		double HorizontalInicial,
		double FlechaInicial,
		double TangencialFinal,
		double HorizontalFinal,
		double FlechaFinal);

	public record LinhaVento(
		double Temperatura,
		double PesoVirtual,
		double TracaoHorizontal,
		double Flecha);

	public record ResultadoTracoesFlechas(
		CalculoTracao.Resultado Base,
		List<LinhaTracaoFlecha> Linhas,
		LinhaVento VentoInicial,
		LinhaVento VentoFinal);

	public static class TracoesFlechasService
	{
		public static ResultadoTracoesFlechas Calcular(CriterioModel crit, CaboModel cabo, IReadOnlyList<double> temperaturas, double tempVentoInicial, double tempVentoFinal)
		{
			double vao = crit.VaoBasico;
			double tempEDS = crit.TempEDS;
			double ventoMax = crit.VentoMax;

			double area = cabo.Area;
			double diametro = cabo.Diametro;
			double modInicial = cabo.ModElastInicial;
			double modFinal = cabo.ModElastFinal;
			double dilInicial = cabo.CoefDilInicial;
			double dilFinal = cabo.CoefDilFinal;
			double peso = cabo.Peso;
			double ruptura = cabo.Ruptura;

			// Its CargaBaseInicial and CargaBaseFinal are the reference loads for every state
			// change below, and it is returned unchanged as Base.
			var evento = CalculoTracao.Calcular(crit, cabo);
			var linhas = new List<LinhaTracaoFlecha>();
			
			foreach (double temp in temperaturas)
			{
				// Weight is passed as both the reference and the target load, so these rows have
				// no wind.
				double tracaoInicial = CalculoTracao.MudestI(peso, peso, tempEDS, temp, evento.CargaBaseInicial, modInicial, area, vao, dilInicial, ruptura);
				// Horizontal tension is the tangential value minus weight times the sag at that
				// tension, and the sag is then recomputed from the horizontal value; for example,
				// tangential 1000 with weight 1 and sag 10 gives horizontal 990.
				double tracaoHorizontalInicial = tracaoInicial - (peso * CalculoTracao.Flecha(tracaoInicial, peso, vao));
				double flechaTangInicial = CalculoTracao.Flecha(tracaoHorizontalInicial, peso, vao);

				double tracaoFinal = CalculoTracao.MudestF(peso, peso, tempEDS, temp, evento.CargaBaseFinal, modFinal, area, vao, dilFinal, ruptura);
				double tracaoHorizontalFinal = tracaoFinal - (peso * CalculoTracao.Flecha(tracaoFinal, peso, vao));
				double flechaTangFinal = CalculoTracao.Flecha(tracaoHorizontalFinal, peso, vao);

				linhas.Add(new LinhaTracaoFlecha(temp, tracaoInicial, tracaoHorizontalInicial, flechaTangInicial, tracaoFinal, tracaoHorizontalFinal, flechaTangFinal));
			}

			// Resultant of the vertical weight and the transverse wind load ventoMax·diametro; for
			// example, weight 3 and wind load 4 give 5.
			double pesoVirtual = Math.Sqrt((peso * peso) + (ventoMax * diametro * (ventoMax * diametro)));

			double tIniVento = CalculoTracao.MudestI(peso, pesoVirtual, tempEDS, tempVentoInicial, evento.CargaBaseInicial, modInicial, area, vao, dilInicial, ruptura);
			double flechaVentoInicial = CalculoTracao.Flecha(tIniVento, pesoVirtual, vao);
			// Here the sag comes from the tangential tension and is not recomputed from the
			// horizontal value, unlike the temperature rows.
			double horizVentoInicial = tIniVento - (pesoVirtual * flechaVentoInicial);

			double tFinVento = CalculoTracao.MudestF(peso, pesoVirtual, tempEDS, tempVentoFinal, evento.CargaBaseFinal, modFinal, area, vao, dilFinal, ruptura);
			double flechaVentoFinal = CalculoTracao.Flecha(tFinVento, pesoVirtual, vao);
			double horizVentoFinal = tFinVento - (pesoVirtual * flechaVentoFinal);

			// Both wind rows carry the same virtual weight and differ only in temperature and
			// state.
			return new ResultadoTracoesFlechas(
				Base: evento, 
				Linhas: linhas, 
				VentoInicial: new LinhaVento(tempVentoInicial, pesoVirtual, horizVentoInicial, flechaVentoInicial),
				VentoFinal: new LinhaVento(tempVentoFinal, pesoVirtual, horizVentoFinal, flechaVentoFinal));
		}
	}
}
