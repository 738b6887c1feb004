using System.Text;
using netDxf;
using netDxf.Entities;

namespace JalsaFen.Tests;

public class DxfTests
{
    /// <summary>
    /// Every structure gets type N3, which the label assertions read back as "2-N3".
    /// </summary>
    private static EstruturaLocada Est(int numero, double prog, double x, double y)
        => new() { Numero = numero, Tipo = "N3", Progressiva = prog, UtmX = x, UtmY = y };

    [Fact]
    public void PlantaDxfVoltaComCamadasEixoEAnotacoes()
    {
        using var p = new ProjetoTemporario();
        string arq = Path.Combine(p.Raiz, "planta.dxf");
        // Dois tramos fora de ordem: o eixo une as estruturas pela progressiva.
        var tramos = new List<TramoLocado>
        {
            new() { Estruturas = { Est(3, 800, 500600, 7400400) } },
            new() { Estruturas = { Est(1, 0, 500000, 7400000), Est(2, 500, 500300, 7400400) } },
        };

        // Radius 10 sets the label offset: 500300 + 1.2·10 = 500312 and 7400400 + 0.5·10 =
        // 7400405.
        PlantaDxfService.Gerar(arq, tramos, 23, "Linha Teste", intervaloGrade: 500, altTexto: 20, raioCirculo: 10);

        var doc = DxfDocument.Load(arq);
        // This is a subset check, so extra layers written by the service do not fail the test.
        Assert.Subset(doc.Layers.Select(l => l.Name).ToHashSet(),
            new HashSet<string> { "GRADE-UTM", "EIXO-LT", "ESTRUTURAS", "ANOTACOES", "LEGENDA", "TRAVESSIAS" });
        var laranja = doc.Layers["ESTRUTURAS"].Color;
        Assert.Equal((255, 165, 0), (laranja.R, laranja.G, laranja.B));

        // Exactly one polyline may sit on EIXO-LT, even though the structures arrive split across
        // two out-of-order tramos.
        var eixo = Assert.Single(doc.Entities.All.OfType<Polyline2D>(), pl => pl.Layer.Name == "EIXO-LT");
        Assert.Equal([(500000.0, 7400000.0), (500300.0, 7400400.0), (500600.0, 7400400.0)],
            eixo.Vertexes.Select(v => (v.Position.X, v.Position.Y)));
        // Circles come out in progressive order, each with the radius passed as raioCirculo.
        Assert.Equal([(500000.0, 7400000.0, 10.0), (500300.0, 7400400.0, 10.0), (500600.0, 7400400.0, 10.0)],
            doc.Entities.All.OfType<Circle>().Select(c => (c.Center.X, c.Center.Y, c.Radius)));

        // Rótulo à direita do círculo: (x + 1,2·raio, y + 0,5·raio), alinhado embaixo à esquerda.
        var textos = doc.Entities.All.OfType<Text>().ToList();
        var rotulo = Assert.Single(textos, t => t.Value == "2-N3");
        Assert.Equal(("ANOTACOES", 500312.0, 7400405.0, TextAlignment.BottomLeft),
            (rotulo.Layer.Name, rotulo.Position.X, rotulo.Position.Y, rotulo.Alignment));
        // Coordinate labels use a comma decimal separator and two decimal places.
        Assert.Contains(textos, t => t.Value == "X=500300,00");
        Assert.Contains(textos, t => t.Value == "Y=7400400,00");
        // Legenda: 800 m de eixo e 3 estruturas; o título em maiúsculas.
        Assert.Contains(textos, t => t.Layer.Name == "LEGENDA" && t.Value == "EIXO:      0,800 km  ·  3 estruturas");
        Assert.Contains(textos, t => t.Layer.Name == "LEGENDA" && t.Value == "LINHA TESTE");
    }

    [Fact]
    public void DxfDeOutroCadEntraComoInterferencias()
    {
        using var p = new ProjetoTemporario();
        // R12, como o gravam muitos programas: POLYLINE/VERTEX/SEQEND, texto em ANSI, bloco girado e escalado.
        string r12 = Path.Combine(p.Raiz, "r12.dxf");
        // This file has no HEADER section, so the reader gets no $ACADVER. Layer CERCA carries
        // colour 62 1, which the polyline inherits because it sets no colour of its own.
        GravarDxf(r12, """
            0 SECTION; 2 TABLES
            0 TABLE; 2 LAYER
            0 LAYER; 2 CERCA; 70 0; 62 1; 6 CONTINUOUS
            0 ENDTAB
            0 ENDSEC
            0 SECTION; 2 BLOCKS
            0 BLOCK; 8 0; 2 POSTE; 70 0; 10 1.0; 20 1.0
            0 LINE; 8 0; 62 3; 10 1.0; 20 1.0; 11 2.0; 21 1.0
            0 ENDBLK
            0 ENDSEC
            0 SECTION; 2 ENTITIES
            0 POLYLINE; 8 CERCA; 66 1; 70 0
            0 VERTEX; 8 CERCA; 10 300.0; 20 -20.0
            0 VERTEX; 8 CERCA; 10 500.0; 20 -20.0
            0 VERTEX; 8 CERCA; 10 500.0; 20 15.0
            0 SEQEND
            0 TEXT; 8 CERCA; 10 0.0; 20 0.0; 40 2.5; 1 Rio Tietê; 72 1; 11 400.0; 21 -25.0; 73 2
            0 INSERT; 8 0; 2 POSTE; 10 600.0; 20 10.0; 41 2.0; 42 2.0; 50 90.0
            0 ENDSEC
            0 EOF
            """);
        // AC1015, como o AutoCAD: LWPOLYLINE fechada e MTEXT em dois pedaços, com \U+ para o acento.
        string r2000 = Path.Combine(p.Raiz, "r2000.dxf");
        // Entity handles (5) and subclass markers (100) appear only in this file, so both DXF
        // layouts are read.
        GravarDxf(r2000, """
            0 SECTION; 2 HEADER; 9 $ACADVER; 1 AC1015
            0 ENDSEC
            0 SECTION; 2 ENTITIES
            0 LWPOLYLINE; 5 2F; 100 AcDbEntity; 8 ESTRADA; 62 5; 100 AcDbPolyline; 90 3; 70 1; 10 100.0; 20 10.0; 10 200.0; 20 10.0; 10 200.0; 20 -10.0
            0 MTEXT; 5 30; 100 AcDbEntity; 8 ESTRADA; 100 AcDbMText; 10 150.0; 20 12.0; 40 2.5; 3 \U+00C1rea da; 1  BR-116
            0 ENDSEC
            0 EOF
            """);

        // Both files are loaded in this order, and the expected lists below depend on that order.
        var linhas = InterferenciasDxfService.Carregar(r12).Concat(InterferenciasDxfService.Carregar(r2000)).ToList();
        var textos = InterferenciasDxfService.CarregarTextos(r12).Concat(InterferenciasDxfService.CarregarTextos(r2000)).ToList();

        // Cerca vermelha pela camada; linha do bloco: ((x,y) − base)·2 girada 90° + (600, 10); estrada azul fechada.
        Assert.Equal([[(300.0, -20.0), (500.0, -20.0), (500.0, 15.0)], [(600.0, 10.0), (600.0, 12.0)],
                      [(100.0, 10.0), (200.0, 10.0), (200.0, -10.0), (100.0, 10.0)]],
            linhas.Select(l => l.Pontos.Select(pt => (Math.Round(pt.X, 9), Math.Round(pt.Y, 9))).ToList()));
        // These are DXF colour indexes: layer 1 gives red, the block line's own 62 3 gives green,
        // and the road's 62 5 gives blue.
        Assert.Equal([(255, 0, 0), (0, 255, 0), (0, 0, 255)], linhas.Select(l => ((int)l.R, (int)l.G, (int)l.B)));
        // A TEXT with justification 72/73 is placed at its alignment point (11/21), not at 10/20.
        // The MTEXT puts chunk 3 before chunk 1.
        Assert.Equal([("Rio Tietê", 400.0, -25.0), ("Área da BR-116", 150.0, 12.0)], textos.Select(t => (t.Texto, t.X, t.Y)));

        // Na faixa de um eixo para leste: progressiva ao longo dele, distância positiva à direita (sul).
        var eixo = new List<VerticeAlinhamento> { new() { X = 0, Y = 0 }, new() { X = 1000, Y = 0, Progressiva = 1000 } };
        // Take(1) is the fence. The axis runs east, so right of it is south and the y values
        // change sign.
        var cerca = InterferenciasDxfService.ProjetarNaFaixa(linhas.Take(1).ToList(), eixo)[0];
        Assert.Equal([(300.0, 20.0), (500.0, 20.0), (500.0, -15.0)], cerca.Pontos);

        // Bloco dentro de bloco: linha e texto do bloco interno levam também a inserção do externo (girado 90°).
        string aninhado = Path.Combine(p.Raiz, "aninhado.dxf");
        GravarDxf(aninhado, """
            0 SECTION; 2 BLOCKS
            0 BLOCK; 8 0; 2 MARCO; 70 0; 10 0.0; 20 0.0
            0 LINE; 8 0; 10 0.0; 20 0.0; 11 1.0; 21 0.0
            0 TEXT; 8 0; 10 0.0; 20 0.0; 40 1.0; 1 M
            0 ENDBLK
            0 BLOCK; 8 0; 2 DUPLO; 70 0; 10 0.0; 20 0.0
            0 INSERT; 8 0; 2 MARCO; 10 10.0; 20 0.0
            0 ENDBLK
            0 ENDSEC
            0 SECTION; 2 ENTITIES
            0 INSERT; 8 0; 2 DUPLO; 10 1000.0; 20 50.0; 50 90.0
            0 ENDSEC
            0 EOF
            """);
        // The inner insert at (10,0), turned 90° by the outer one, lands at (1000, 60). The unit
        // line then runs north to (1000, 61).
        Assert.Equal([(1000.0, 60.0), (1000.0, 61.0)],
            Assert.Single(InterferenciasDxfService.Carregar(aninhado)).Pontos.Select(pt => (Math.Round(pt.X, 9), Math.Round(pt.Y, 9))));
        var marco = Assert.Single(InterferenciasDxfService.CarregarTextos(aninhado));
        Assert.Equal(("M", 1000.0, 60.0), (marco.Texto, Math.Round(marco.X, 9), Math.Round(marco.Y, 9)));
    }

    /// <summary>Cada par "código valor" (um objeto por linha, pares separados por "; ") vira as duas
    /// linhas do DXF, gravado em ANSI (Latin-1).</summary>
    private static void GravarDxf(string arq, string objetos)
        => File.WriteAllText(arq, string.Concat(objetos.Split('\n').SelectMany(o => o.Split("; ")).Select(l =>
        {
            // The split is at the first space only. Values may therefore hold spaces, and "
            // BR-116" keeps its leading space, which joins as "Área da BR-116".
            int i = l.IndexOf(' ');
            // The group code is right-aligned in three columns, and every line ends in CRLF.
            return $"{l[..i],3}\r\n{l[(i + 1)..]}\r\n";
        })), Encoding.Latin1);
}
