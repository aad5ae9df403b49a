using Avalonia.Controls.Shapes;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

// A edição pela janela do editor, como quem usa: uma linha selecionada com a ferramenta de
// seleção, esticada pela alça de uma ponta e girada pela alça de giro; um balão selecionado que
// ganha cor de fundo e cor de texto, conferidas na tela e no arquivo exportado.
internal static class VerificacaoEdicao
{
    // A linha e o ponto, na mesma direção dela, para onde a alça do rabo é arrastada.
    private static readonly Point Rabo = new(60, 80);
    private static readonly Point Ponta = new(200, 150);
    private static readonly Point RaboEsticado = new(40, 70);

    // O giro é de um quarto de volta, em três passos do ponteiro.
    private const double Giro = Math.PI / 2;
    private const int PassosDoGiro = 3;

    // O balão fica longe da linha, antes e depois do giro.
    private static readonly Rect CaixaDoBalao = new(220, 60, 150, 80);
    // Blocos cheios: o texto tem pixels inteiros na cor dele, sem a borda suavizada da letra.
    private const string TextoDoBalao = "████";
    private static readonly Color FundoDoBalao = CoresEditor.Paleta[3];
    private static readonly Color CorDoTexto = CoresEditor.Paleta[1];
    // Um ponto do fundo do balão abaixo do texto e longe das alças; e a faixa da primeira linha de
    // texto (9 px de margem dentro da caixa).
    private static readonly PixelPoint PontoDoFundo = new(240, 125);
    private static readonly PixelRect RegiaoDoTexto = new(229, 69, 132, 40);

    private const double Tolerancia = 0.5;

    internal static void Conferir(List<string> falhas, string entrada, string saida, string pasta)
    {
        var janela = new EditorWindow(entrada, saida);
        IComandosAtalho comandos = janela;
        ConferirLinha(janela, comandos, falhas);
        ConferirBalao(janela, comandos, falhas, saida, pasta);
    }

    private static void ConferirLinha(EditorWindow janela, IComandosAtalho comandos, List<string> falhas)
    {
        comandos.EscolherFerramenta(Ferramenta.Linha);
        janela.Desenho.Comecar(Ferramenta.Linha, Rabo, null);
        janela.Desenho.Mover(Ponta);
        janela.Desenho.Terminar(Ponta, null);
        if (janela.Anotacoes.LastOrDefault() is not { Ferramenta: Ferramenta.Linha } linha)
        {
            falhas.Add("edição: a linha desenhada não virou anotação");
            return;
        }

        // Um clique no meio do traço com a ferramenta de seleção.
        comandos.EscolherFerramenta(Ferramenta.Cursor);
        janela.Geometria.Iniciar(Meio(Rabo, Ponta), null);
        janela.Geometria.Terminar();
        var camada = CamadaDeSelecao(janela);
        if (!camada.IsVisible)
        {
            falhas.Add("edição: a linha clicada com a ferramenta de seleção não ficou selecionada");
            return;
        }
        var pontas = Centros(camada.Children.OfType<Border>());
        var giros = Centros(camada.Children.OfType<Ellipse>());
        if (pontas.Count != 2 || !Perto(pontas[0], Rabo) || !Perto(pontas[1], Ponta))
        {
            falhas.Add($"edição: as alças da linha selecionada estão em {Descrever(pontas)}, " +
                       $"esperado nas pontas do traço {Descrever(Rabo)} e {Descrever(Ponta)}");
            return;
        }
        if (giros.Count != 1)
        {
            falhas.Add($"edição: a linha selecionada mostra {giros.Count} alça(s) de giro, esperado 1");
            return;
        }

        // O comprimento: a alça do rabo arrastada; a ponta oposta fica onde está.
        janela.Geometria.Iniciar(pontas[0], null);
        janela.Geometria.Arrastar(Meio(pontas[0], RaboEsticado));
        janela.Geometria.Arrastar(RaboEsticado);
        janela.Geometria.Terminar();
        var (rabo, ponta) = AnotacaoGeometria.ExtremosDoTracoReto(linha);
        if (!Perto(ponta, Ponta))
            falhas.Add($"edição: arrastar a alça de comprimento do rabo moveu a ponta oposta para " +
                       $"{Descrever(ponta)}, esperado {Descrever(Ponta)}");
        if (!Perto(rabo, RaboEsticado))
            falhas.Add($"edição: a alça de comprimento levou o rabo a {Descrever(rabo)}, esperado {Descrever(RaboEsticado)}");

        // O giro: a alça de giro dá a volta em torno do meio; o meio fica onde está.
        var meio = Meio(rabo, ponta);
        var alcaDeGiro = Centros(camada.Children.OfType<Ellipse>()).FirstOrDefault();
        janela.Geometria.Iniciar(alcaDeGiro, null);
        for (int passo = 1; passo <= PassosDoGiro; passo++)
            janela.Geometria.Arrastar(Girado(alcaDeGiro, meio, Giro * passo / PassosDoGiro));
        janela.Geometria.Terminar();
        var (raboGirado, pontaGirada) = AnotacaoGeometria.ExtremosDoTracoReto(linha);
        var meioGirado = Meio(raboGirado, pontaGirada);
        if (!Perto(meioGirado, meio))
            falhas.Add($"edição: o giro pela alça levou o meio do traço a {Descrever(meioGirado)}, " +
                       $"esperado {Descrever(meio)}");
        var virou = Math.Atan2(pontaGirada.Y - raboGirado.Y, pontaGirada.X - raboGirado.X)
                    - Math.Atan2(ponta.Y - rabo.Y, ponta.X - rabo.X);
        // O ângulo volta para -π..π antes de comparar.
        virou = Math.IEEERemainder(virou, 2 * Math.PI);
        if (Math.Abs(virou - Giro) > 0.01)
            falhas.Add(FormattableString.Invariant(
                $"edição: a alça de giro virou o traço {virou * 180 / Math.PI:0.#}°, esperado {Giro * 180 / Math.PI:0.#}°"));
    }

    private static void ConferirBalao(EditorWindow janela, IComandosAtalho comandos, List<string> falhas,
        string saida, string pasta)
    {
        comandos.EscolherFerramenta(Ferramenta.Balao);
        janela.Desenho.Comecar(Ferramenta.Balao, CaixaDoBalao.TopLeft, null);
        janela.Desenho.Mover(CaixaDoBalao.BottomRight);
        janela.Desenho.Terminar(CaixaDoBalao.BottomRight, null);
        if (janela.Anotacoes.LastOrDefault() is not { Balao: not null })
        {
            falhas.Add("balão selecionado: o arrasto da ferramenta de balão não criou um balão");
            return;
        }
        // O texto é digitado na caixa que o balão novo abre, e a troca de ferramenta o confirma.
        if (janela.Area.Children.OfType<TextBox>().FirstOrDefault() is not { } caixa)
        {
            falhas.Add("balão selecionado: o balão novo não abriu a caixa de texto");
            return;
        }
        caixa.RaiseEvent(new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = TextoDoBalao });
        comandos.EscolherFerramenta(Ferramenta.Cursor);

        janela.Geometria.Iniciar(CaixaDoBalao.Center, null);
        janela.Geometria.Terminar();
        if (!comandos.TemSelecao)
        {
            falhas.Add("balão selecionado: o clique da ferramenta de seleção no balão não o selecionou");
            return;
        }
        janela.OpcoesDoBalao.EscolherFundo(FundoDoBalao);
        janela.Paleta.Definir(CorDoTexto);

        // A tela: a cena do editor (imagem, anotações e alças) desenhada no tamanho da imagem.
        var cena = (Control)janela.Area.Parent!;
        cena.Measure(Size.Infinity);
        cena.Arrange(new Rect(cena.DesiredSize));
        var tela = System.IO.Path.Combine(pasta, "verificacao-edicao-tela.png");
        using (var imagem = new RenderTargetBitmap(new PixelSize((int)janela.Area.Width, (int)janela.Area.Height)))
        {
            imagem.Render(cena);
            imagem.Save(tela, PngBitmapEncoderOptions.Default);
        }
        ConferirCores(tela, "na tela", falhas);

        using (var exportada = janela.Exportar())
            exportada.Save(saida, PngBitmapEncoderOptions.Default);
        ConferirCores(saida, "no arquivo exportado", falhas);
    }

    private static void ConferirCores(string caminho, string onde, List<string> falhas)
    {
        using var arquivo = File.OpenRead(caminho);
        using var imagem = WriteableBitmap.Decode(arquivo);
        var fundo = VerificacaoExportacao.LerPixel(imagem, PontoDoFundo.X, PontoDoFundo.Y);
        if (fundo != FundoDoBalao)
            falhas.Add($"balão selecionado ({onde}): o fundo em ({PontoDoFundo.X},{PontoDoFundo.Y}) obtido {fundo}, " +
                       $"esperado {FundoDoBalao}");
        for (int y = RegiaoDoTexto.Y; y < RegiaoDoTexto.Bottom; y++)
        for (int x = RegiaoDoTexto.X; x < RegiaoDoTexto.Right; x++)
            if (VerificacaoExportacao.LerPixel(imagem, x, y) == CorDoTexto) return;
        falhas.Add($"balão selecionado ({onde}): nenhum pixel do texto em {RegiaoDoTexto} tem a cor {CorDoTexto}");
    }

    // A camada das alças, posta pela janela por cima da área de desenho.
    private static Canvas CamadaDeSelecao(EditorWindow janela) =>
        ((Panel)janela.Area.Parent!).Children.OfType<Canvas>().First(c => !ReferenceEquals(c, janela.Area));

    // O centro de cada alça visível, na ordem da camada.
    private static List<Point> Centros(IEnumerable<Control> alcas) =>
        alcas.Where(a => a.IsVisible)
            .Select(a => new Point(Canvas.GetLeft(a) + a.Width / 2, Canvas.GetTop(a) + a.Height / 2))
            .ToList();

    private static Point Meio(Point a, Point b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2);

    // O ponto girado em torno do centro (y para baixo: ângulo positivo é horário na tela).
    private static Point Girado(Point ponto, Point centro, double angulo)
    {
        var dx = ponto.X - centro.X;
        var dy = ponto.Y - centro.Y;
        return new Point(centro.X + dx * Math.Cos(angulo) - dy * Math.Sin(angulo),
            centro.Y + dx * Math.Sin(angulo) + dy * Math.Cos(angulo));
    }

    private static bool Perto(Point a, Point b) => GeometriaUtil.Longe(a, b) <= Tolerancia;

    private static string Descrever(Point p) => FormattableString.Invariant($"({p.X:0.##},{p.Y:0.##})");

    private static string Descrever(List<Point> pontos) =>
        pontos.Count == 0 ? "lugar nenhum" : string.Join(" e ", pontos.Select(Descrever));
}
