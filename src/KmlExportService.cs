/*
 * Builds a KML document in memory and writes it to caminhoSaida in one call. Structures from every
 * tramo are merged and sorted by Progressiva, then converted from UTM in zone zonaUtm to longitude
 * and latitude. They are drawn as one path line and as two point placemarks each. Structures at
 * UTM (0,0) count as unplaced and are skipped. If no structure is placed, the path falls back to
 * the alignment vertices.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace JalsaFen;

public static class KmlExportService
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Gerar(string caminhoSaida,
                             List<TramoLocado> tramos,
                             List<VerticeAlinhamento> vertices,
                             int zonaUtm,
                             string nomeProjeto = "Locação LT")
    {
        // Each structure is paired with its own tramo so the popup can show the tramo name.
        // Sorting by Progressiva puts the path and placemarks in chainage order whatever order the
        // tramos arrive in. OrderBy is stable, so equal chainages keep their input order.
        var todasEstruturas = tramos
            .SelectMany(t => t.Estruturas.Select(e => (Estrutura: e, Tramo: t)))
            .OrderBy(x => x.Estrutura.Progressiva)
            .Select(x => (x.Estrutura, x.Tramo))
            .ToList();

        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.AppendLine("<kml xmlns=\"http://www.opengis.net/kml/2.2\">");
        sb.AppendLine("<Document>");
        // The project name is user text, so it is escaped before going into element content.
        sb.AppendLine($"  <name>{EscapeXml(nomeProjeto)}</name>");

        // The three style ids declared here are what the styleUrl elements below refer to with a
        // leading '#'. Renaming one means renaming its reference too.
        sb.AppendLine("  <Style id=\"estilo_torre\">");
        sb.AppendLine("    <IconStyle>");
        sb.AppendLine("      <color>ff00a5ff</color>");
        sb.AppendLine("      <scale>0.9</scale>");
        sb.AppendLine("      <Icon><href>http://maps.google.com/mapfiles/kml/shapes/placemark_circle.png</href></Icon>");
        sb.AppendLine("    </IconStyle>");
        sb.AppendLine("    <LabelStyle><scale>0.8</scale></LabelStyle>");
        sb.AppendLine("  </Style>");

        sb.AppendLine("  <Style id=\"estilo_tipo\">");
        // Icon scale 0 and an empty Icon hide the marker, so placemarks with this style show only
        // their label text.
        sb.AppendLine("    <IconStyle><scale>0</scale><Icon></Icon></IconStyle>");
        sb.AppendLine("    <LabelStyle><color>ffffffff</color><scale>0.75</scale></LabelStyle>");
        sb.AppendLine("  </Style>");

        sb.AppendLine("  <Style id=\"estilo_eixo\">");
        sb.AppendLine("    <LineStyle><color>ff00ffff</color><width>2</width></LineStyle>");
        sb.AppendLine("  </Style>");

        // ── Eixo do traçado ──────────────────────────────────────────────
        sb.AppendLine("  <Folder><name>Eixo do Traçado</name>");
        sb.AppendLine("    <Placemark>");
        sb.AppendLine($"      <name>{EscapeXml(nomeProjeto)}</name>");
        sb.AppendLine("      <styleUrl>#estilo_eixo</styleUrl>");
        sb.AppendLine("      <LineString>");
        // tessellate 1 makes the line follow the ground surface between points rather than cutting
        // straight through it.
        sb.AppendLine("        <tessellate>1</tessellate>");
        sb.AppendLine("        <coordinates>");

        // KML expects longitude first, then latitude, then altitude. The invariant culture with F6
        // keeps '.' as the decimal separator, since a comma would be read as a field separator.
        foreach (var (est, _) in todasEstruturas)
        {
            if (est.UtmX == 0 && est.UtmY == 0) continue;
            var (lon, lat) = UtmConverter.FromUtm(est.UtmX, est.UtmY, zonaUtm);
            sb.AppendLine($"          {lon.ToString("F6", Inv)},{lat.ToString("F6", Inv)},0");
        }

        // All returns true on an empty list too, so with no structures at all the vertices are
        // drawn instead. If even one structure is placed, the vertices are not used.
        if (todasEstruturas.All(x => x.Estrutura.UtmX == 0 && x.Estrutura.UtmY == 0))
        {
            foreach (var v in vertices)
            {
                var (lon, lat) = UtmConverter.FromUtm(v.X, v.Y, zonaUtm);
                sb.AppendLine($"          {lon.ToString("F6", Inv)},{lat.ToString("F6", Inv)},0");
            }
        }

        sb.AppendLine("        </coordinates>");
        sb.AppendLine("      </LineString>");
        sb.AppendLine("    </Placemark>");
        sb.AppendLine("  </Folder>");

        // ── Estruturas ───────────────────────────────────────────────────
        sb.AppendLine("  <Folder><name>Estruturas</name>");

        foreach (var (est, tramo) in todasEstruturas)
        {
            if (est.UtmX == 0 && est.UtmY == 0) continue;
            var (lon, lat) = UtmConverter.FromUtm(est.UtmX, est.UtmY, zonaUtm);
            // For example, Numero 12 and Tipo "A" give the name "12-A", used for both the
            // placemark name and the popup.
            string num = $"{est.Numero}-{est.Tipo}";
            string lonS = lon.ToString("F6", Inv);
            string latS = lat.ToString("F6", Inv);

            sb.AppendLine("    <Placemark>");
            sb.AppendLine($"      <name>{EscapeXml(num)}</name>");
            sb.AppendLine("      <styleUrl>#estilo_torre</styleUrl>");
            // The CDATA block lets the HTML table sit inside description without XML-escaping its
            // tags.
            sb.AppendLine("      <description><![CDATA[");
            sb.AppendLine("        <table border=\"0\" cellpadding=\"3\">");
            sb.AppendLine($"          <tr><td><b>Estrutura</b></td><td>{num}</td></tr>");
            sb.AppendLine($"          <tr bgcolor=\"#eef\"><td><b>Tramo</b></td><td>{EscapeXml(tramo.NomeTramo)}</td></tr>");
            sb.AppendLine($"          <tr><td><b>Tipo</b></td><td>{EscapeXml(est.Tipo)}</td></tr>");
            sb.AppendLine($"          <tr bgcolor=\"#eef\"><td><b>Altura Útil</b></td><td>{est.AlturaUtil:F2} m</td></tr>");
            sb.AppendLine($"          <tr><td><b>X (UTM)</b></td><td>{est.UtmX:F3}</td></tr>");
            sb.AppendLine($"          <tr bgcolor=\"#eef\"><td><b>Y (UTM)</b></td><td>{est.UtmY:F3}</td></tr>");
            sb.AppendLine($"          <tr><td><b>Lat (°)</b></td><td>{lat.ToString("F6", Inv)}</td></tr>");
            sb.AppendLine($"          <tr bgcolor=\"#eef\"><td><b>Lon (°)</b></td><td>{lon.ToString("F6", Inv)}</td></tr>");
            sb.AppendLine($"          <tr><td><b>Progressiva</b></td><td>{est.Progressiva:F2} m</td></tr>");
            sb.AppendLine($"          <tr bgcolor=\"#eef\"><td><b>Cota</b></td><td>{est.CotaTerreno:F2} m</td></tr>");
            sb.AppendLine("        </table>");
            sb.AppendLine("      ]]></description>");
            sb.AppendLine("      <Point>");
            sb.AppendLine($"        <coordinates>{lonS},{latS},0</coordinates>");
            sb.AppendLine("      </Point>");
            sb.AppendLine("    </Placemark>");

            // A second, label-only placemark shows the structure type 0.00015 degrees of latitude
            // north of the tower. This keeps the two labels apart; longitude is unchanged.
            const double offsetLat = 0.00015;
            double labelLat = lat + offsetLat;
            sb.AppendLine("    <Placemark>");
            sb.AppendLine($"      <name>{EscapeXml(est.Tipo)}</name>");
            sb.AppendLine("      <styleUrl>#estilo_tipo</styleUrl>");
            sb.AppendLine("      <Point>");
            sb.AppendLine($"        <coordinates>{lonS},{labelLat.ToString("F6", Inv)},0</coordinates>");
            sb.AppendLine("      </Point>");
            sb.AppendLine("    </Placemark>");
        }

        sb.AppendLine("  </Folder>");
        sb.AppendLine("</Document>");
        sb.AppendLine("</kml>");

        // The whole document is written at once, replacing any existing file. Encoding.UTF8
        // matches the encoding named in the XML declaration.
        File.WriteAllText(caminhoSaida, sb.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// '&amp;' is replaced first so the '&amp;' inside the entities produced by the later
    /// replacements is not escaped a second time. Quotes are left as they are, which is enough for
    /// element text, and a null argument throws.
    /// </summary>
    private static string EscapeXml(string s)
        => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
