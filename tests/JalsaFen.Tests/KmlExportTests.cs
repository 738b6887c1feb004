/*
 * Exports sections and alignment vertices to KML and reads the file back with LINQ to XML. It
 * checks the document name, the geographic coordinates converted from UTM zone 23 south, and which
 * placemarks are written. When no structure has UTM coordinates, the axis is built from the vertex
 * list instead.
 */
using System.Xml.Linq;

namespace JalsaFen.Tests;

public class KmlExportTests
{
    /// <summary>
    /// Every element lookup must carry this namespace, or Element finds nothing and returns null.
    /// </summary>
    private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

    [Fact]
    public void KmlDaPlantaTemEixoEEstruturasEmGeograficas()
    {
        using var p = new ProjetoTemporario();
        // (500000; 7456480,24) na zona 23S é (−45°, −23°): meridiano central, N = 10⁷ + k0·M(−23°).
        var tramo = new TramoLocado
        {
            NomeTramo = "T1",
            Estruturas =
            [
                new() { Numero = 2, Tipo = "N3", Progressiva = 200, UtmX = 500000, UtmY = 7456480.24 },
                new() { Numero = 1, Tipo = "N1", Progressiva = 0 },   // sem UTM: fica de fora
            ],
        };
        string arq = Path.Combine(p.Raiz, "planta.kml");

        // The name contains an ampersand, so the check below also shows that the name survives XML
        // escaping.
        KmlExportService.Gerar(arq, [tramo], [], 23, "LT A&B");

        var doc = XDocument.Load(arq);
        Assert.Equal("LT A&B", doc.Root.Element(Kml + "Document").Element(Kml + "name").Value);
        var marcas = doc.Descendants(Kml + "Placemark").ToList();
        Assert.Equal("-45.000000,-23.000000,0", marcas[0].Descendants(Kml + "coordinates").Single().Value.Trim());
        // Structure 1 has no UTM coordinates and gives no placemark, so only structure 2 follows
        // the axis.
        Assert.Equal(new[] { "LT A&B", "2-N3", "N3" }, marcas.Select(m => m.Element(Kml + "name").Value));
    }

    [Fact]
    public void SemEstruturasComUtmOEixoSegueOsVertices()
    {
        using var p = new ProjetoTemporario();
        string arq = Path.Combine(p.Raiz, "planta.kml");

        KmlExportService.Gerar(arq, [], [new() { X = 500000, Y = 7456480.24 }, new() { X = 500000, Y = 7456480.24 }], 23);

        var eixo = XDocument.Load(arq).Descendants(Kml + "coordinates").Single().Value;
        // Two identical vertices still give two coordinate lines, so repeated points are not
        // merged.
        Assert.Equal(2, eixo.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length);
    }
}
