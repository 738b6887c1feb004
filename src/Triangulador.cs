/*
 * Reads comma-separated X,Y,Z terrain points from a text file and builds a Delaunay triangle
 * network over them with MIConvexHull. The crossing window loads the points first and triangulates
 * them when it generates a profile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MIConvexHull;

namespace JalsaFen;

public static class Triangulador
{
    public static List<TerrenoPonto> CarregarArquivoXYZ(string caminho)
    {
        var pontos = new List<TerrenoPonto>();
        foreach (var linha in File.ReadLines(caminho))
        {
            // Lines without three parseable numeric fields, such as headers, are skipped silently;
            // any fields after the third are ignored.
            var campos = linha.Split(',');
            if (campos.Length >= 3 &&
                double.TryParse(campos[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                double.TryParse(campos[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double y) &&
                double.TryParse(campos[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double z))
            {
                pontos.Add(new TerrenoPonto(x, y, z));
            }
        }
        // The limit check runs on the parsed list and can throw before the list is returned.
        DemoLimiteService.ValidarArquivoPontos(pontos);
        return pontos;
    }

    public static List<(TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)> GerarTriangulos(List<TerrenoPonto> pontos)
    {
        // 1e-10 is the tolerance passed to the triangulation; each cell is returned as its three
        // vertices.
        var tin = DelaunayTriangulation<TerrenoPonto, DefaultTriangulationCell<TerrenoPonto>>.Create(pontos, 1e-10);
        return tin.Cells
            .Select(c => (c.Vertices[0], c.Vertices[1], c.Vertices[2]))
            .ToList();
    }
}
