/*
 * Estimates terrain elevation at a point by finding the TIN triangle that contains it and blending
 * the triangle's three vertex Z values with barycentric weights. A uniform grid index is built
 * lazily and cached in static fields; each cell lists the triangles whose bounding box overlaps
 * it, so a query tests only one cell. The cache is keyed on the list reference, so filling or
 * editing the same list in place does not rebuild the index. Queries return NaN outside the grid,
 * in an empty cell, or when no triangle contains the point.
 */
using System;
using System.Collections.Generic;

namespace JalsaFen
{
    /// <summary>
    /// Interpolação Z dentro de uma grade TIN via coordenadas baricêntricas.
    /// Compatível com .Net 10 e roda sem nenhuma lib externa.
    /// </summary>
    public static class InterpoladorTIN
    {
        // Índice espacial, construído sob demanda: cada consulta testa só os triângulos
        // da célula onde o ponto cai, em vez de sondar todos os triângulos do TIN.
        private static List<(TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)>? _ultimosTriangulos;
        /// <summary>
        /// This always matches the index built from _ultimosTriangulos; the two are replaced
        /// together in ObterIndice.
        /// </summary>
        private static IndiceEspacial? _indice;

        private sealed class IndiceEspacial
        {
            /// <summary>
            /// The grid starts at (MinX, MinY) and uses square cells. Cells are stored row-major at
            /// row * Cols + col, and a cell stays null when no triangle overlaps it.
            /// </summary>
            public double MinX, MinY, CellSize;
            public int Cols, Rows;
            public List<int>[] Celulas = Array.Empty<List<int>>();
            /// <summary>
            /// This is a snapshot copy taken at build time; the integers in Celulas index into this
            /// array.
            /// </summary>
            public (TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)[] Triangulos = Array.Empty<(TerrenoPonto, TerrenoPonto, TerrenoPonto)>();
        }

        public static double InterpolarZ(double x, double y,
            List<(TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)> triangulos)
        {
            var indice = ObterIndice(triangulos);
            // Both counts are zero only when the index was built from an empty list.
            if (indice.Cols == 0 || indice.Rows == 0) return double.NaN;

            // The int cast truncates toward zero, so a point slightly left of MinX (for example,
            // -0.05 of a cell) still maps to column 0. The triangle test then rejects it.
            int col = (int)((x - indice.MinX) / indice.CellSize);
            int row = (int)((y - indice.MinY) / indice.CellSize);
            if (col < 0 || row < 0 || col >= indice.Cols || row >= indice.Rows) return double.NaN;

            var celula = indice.Celulas[row * indice.Cols + col];
            if (celula == null) return double.NaN;

            foreach (int idx in celula)
            {
                var (A, B, C) = indice.Triangulos[idx];
                if (DentroDoTriangulo(x, y, A, B, C))
                    return InterpolarBaricentrica(x, y, A, B, C);
            }
            return double.NaN;
        }

        private static IndiceEspacial ObterIndice(List<(TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)> triangulos)
        {
            // Compara por REFERÊNCIA da lista: o índice só é reconstruído quando chega
            // uma lista diferente.
            if (ReferenceEquals(triangulos, _ultimosTriangulos) && _indice != null) return _indice;
            _indice = ConstruirIndice(triangulos);
            _ultimosTriangulos = triangulos;
            return _indice;
        }

        private static IndiceEspacial ConstruirIndice(List<(TerrenoPonto A, TerrenoPonto B, TerrenoPonto C)> triangulos)
        {
            var arr = triangulos.ToArray();
            var indice = new IndiceEspacial { Triangulos = arr };
            if (arr.Length == 0) return indice;

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            foreach (var (A, B, C) in arr)
            {
                minX = Math.Min(minX, Math.Min(A.X, Math.Min(B.X, C.X)));
                maxX = Math.Max(maxX, Math.Max(A.X, Math.Max(B.X, C.X)));
                minY = Math.Min(minY, Math.Min(A.Y, Math.Min(B.Y, C.Y)));
                maxY = Math.Max(maxY, Math.Max(A.Y, Math.Max(B.Y, C.Y)));
            }
            // The 1e-6 floor keeps the cell size nonzero when all vertices share one X or one Y.
            double spanX = Math.Max(maxX - minX, 1e-6);
            double spanY = Math.Max(maxY - minY, 1e-6);
            // lado da célula ≈ 1,5× o espaçamento médio dos triângulos
            double cellSize = Math.Max(Math.Sqrt(spanX * spanY / arr.Length) * 1.5, 1e-6);
            int cols = Math.Max(1, (int)(spanX / cellSize) + 1);
            int rows = Math.Max(1, (int)(spanY / cellSize) + 1);
            indice.MinX = minX; indice.MinY = minY; indice.CellSize = cellSize;
            indice.Cols = cols; indice.Rows = rows;
            indice.Celulas = new List<int>[cols * rows];

            for (int t = 0; t < arr.Length; t++)
            {
                var (A, B, C) = arr[t];
                double tMinX = Math.Min(A.X, Math.Min(B.X, C.X));
                double tMaxX = Math.Max(A.X, Math.Max(B.X, C.X));
                double tMinY = Math.Min(A.Y, Math.Min(B.Y, C.Y));
                double tMaxY = Math.Max(A.Y, Math.Max(B.Y, C.Y));
                // Triangles are registered by bounding box, so a triangle may be listed in cells
                // it does not actually touch. The containment test filters those out.
                int c0 = Math.Clamp((int)((tMinX - minX) / cellSize), 0, cols - 1);
                int c1 = Math.Clamp((int)((tMaxX - minX) / cellSize), 0, cols - 1);
                int r0 = Math.Clamp((int)((tMinY - minY) / cellSize), 0, rows - 1);
                int r1 = Math.Clamp((int)((tMaxY - minY) / cellSize), 0, rows - 1);
                for (int r = r0; r <= r1; r++)
                    for (int c = c0; c <= c1; c++)
                    {
                        int idx = r * cols + c;
                        (indice.Celulas[idx] ??= new List<int>()).Add(t);
                    }
            }
            return indice;
        }

        private static bool DentroDoTriangulo(double x, double y, TerrenoPonto a, TerrenoPonto b, TerrenoPonto c)
        {
            // Vetores relativos ao vértice A e teste baricêntrico (u, v >= 0, u + v <= 1)
            double v0x = c.X - a.X, v0y = c.Y - a.Y;
            double v1x = b.X - a.X, v1y = b.Y - a.Y;
            double v2x = x - a.X, v2y = y - a.Y;

            double dot00 = v0x * v0x + v0y * v0y;
            double dot01 = v0x * v1x + v0y * v1y;
            double dot02 = v0x * v2x + v0y * v2y;
            double dot11 = v1x * v1x + v1y * v1y;
            double dot12 = v1x * v2x + v1y * v2y;

            // A degenerate triangle makes the denominator 0. The resulting infinite or NaN u and v
            // fail the comparisons below, so such a triangle never contains a point.
            double invDen = 1.0 / (dot00 * dot11 - dot01 * dot01);
            double u = (dot11 * dot02 - dot01 * dot12) * invDen;
            double v = (dot00 * dot12 - dot01 * dot02) * invDen;
            // The inclusive comparisons count points on edges and vertices as inside.
            return u >= 0 && v >= 0 && u + v <= 1;
        }

        private static double InterpolarBaricentrica(double x, double y,
            TerrenoPonto a, TerrenoPonto b, TerrenoPonto c)
        {
            // Weight u belongs to A, v to B and w to C. For A = (0, 0, 10), B = (1, 0, 20), C =
            // (0, 1, 30) at (0.25, 0.25): det = 1, u = 0.5, v = 0.25 and w = 0.25, so Z = 17.5.
            double det = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            double u = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / det;
            double v = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / det;
            double w = 1.0 - u - v;
            return u * a.Z + v * b.Z + w * c.Z;
        }
    }
}
