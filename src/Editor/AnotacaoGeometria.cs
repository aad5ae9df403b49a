using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace PinguPrint.Editor;

/// <summary>
/// A geometria de cada tipo de anotação, no mesmo formato para todos:
/// onde fica, quanto mede (quando pode ser esticada) e os pontos que a
/// desenham. Com isso redimensionar, mover, salvar e abrir não precisam
/// conhecer cada ferramenta.
/// </summary>
internal static class AnotacaoGeometria
{
    /// <summary>Alça na ponta do rabinho do balão.</summary>
    internal const int AlcaDaPonta = 8;

    /// <summary>Alça no rabo do traço reto.</summary>
    internal const int AlcaRaboDoTraco = 10;

    /// <summary>Alça na ponta do traço reto.</summary>
    internal const int AlcaPontaDoTraco = 11;

    /// <summary>Alça de giro do traço reto.</summary>
    internal const int AlcaDeGiro = 12;

    /// <summary>
    /// Distância da alça de giro ao meio do traço, em pixels da tela.
    /// </summary>
    internal const double RecuoDaAlcaDeGiro = 30d;

    /// <summary>
    /// Onde fica e, quando pode ser esticada, quanto mede. Sem medida
    /// (balão, contador), a caixa vem da parte que desenha.
    /// </summary>
    internal static Rect CaixaDa(Anotacao anotacao)
    {
        // Only resizable marks and balloons carry a size; the others fall through to the drawing's
        // own bounds below.
        var geo = GeometriaDe(anotacao);

        if (geo.Tamanho is { } tamanho)
        {
            return new Rect(geo.Posicao, tamanho);
        }

        // Sem medida de esticar, a caixa vem do desenho do Path, levada
        // para a posição da anotação.
        if (anotacao.Visual is Path { Data: { } desenho })
        {
            // The Path data bounds are local to the visual, so they are shifted by the mark's
            // canvas position.
            var area = desenho.Bounds;

            // Desenho sem área: cai na caixa total do visual.
            if (area.Width <= 0 && area.Height <= 0)
            {
                return anotacao.Visual.Bounds;
            }

            return new Rect(
                area.X + geo.Posicao.X,
                area.Y + geo.Posicao.Y,
                area.Width,
                area.Height);
        }

        return anotacao.Visual.Bounds;
    }

    /// <summary>
    /// A geometria da anotação toda como posição, tamanho e pontos, em
    /// vez do jeito que o visual a guarda por dentro.
    /// </summary>
    internal static Geometria GeometriaDe(Anotacao anotacao)
    {
        var visual = anotacao.Visual;
        // Canvas.GetLeft and GetTop return NaN when never set, so they are read as 0 here.
        var posicao = new Point(
            double.IsNaN(Canvas.GetLeft(visual)) ? 0 : Canvas.GetLeft(visual),
            double.IsNaN(Canvas.GetTop(visual)) ? 0 : Canvas.GetTop(visual));

        // Balão: a caixa e a ponta do rabinho vêm do estado dele.
        if (anotacao.Balao is { } balao)
        {
            // This is checked before PodeRedimensionar, so a balloon always gets its box size. Its
            // only point is the tail tip.
            return new Geometria(balao.Caixa.TopLeft, balao.Caixa.Size, [balao.Ponta]);
        }

        if (!anotacao.PodeRedimensionar)
        {
            // Texto e contador não são esticados: sem tamanho.
            return new Geometria(posicao, null, anotacao.Pontos);
        }

        // Width and Height are NaN until set explicitly, and that yields a zero size rather than
        // NaN.
        var largura = double.IsNaN(visual.Width) ? 0 : visual.Width;
        var altura = double.IsNaN(visual.Height) ? 0 : visual.Height;

        return new Geometria(posicao, new Size(largura, altura), anotacao.Pontos);
    }

    /// <summary>
    /// O par de pontos do traço reto em pixels da imagem cortada: o
    /// primeiro e o último desenhados; na seta, o terceiro no lugar do
    /// último. Com menos de dois pontos, o par padrão.
    /// </summary>
    internal static (Point Rabo, Point Ponta) ExtremosDoTracoReto(Anotacao anotacao)
    {
        var desenhados = PontosDesenhados(anotacao, GeometriaDe(anotacao));
        if (desenhados.Count < 2)
        {
            // The default pair is two points at (0, 0).
            return default;
        }

        // For the arrow, the third drawn point stands for the tip instead of the last one.
        return (
            desenhados[0],
            anotacao.Ferramenta == Ferramenta.Seta && desenhados.Count >= 3
                ? desenhados[2]
                : desenhados[^1]);
    }

    /// <summary>
    /// A posição da alça de giro: o recuo dado a partir do meio do traço,
    /// na perpendicular.
    /// </summary>
    internal static Point PosicaoDaAlcaDeGiro(Point rabo, Point ponta, double recuo)
    {
        // For example, with tail (0,0), tip (100,0) and an offset of 30: the midpoint is (50,0),
        // the perpendicular is (0,-1), and the handle is at (50,-30).
        var meio = new Point((rabo.X + ponta.X) / 2, (rabo.Y + ponta.Y) / 2);
        var perpendicular = GeometriaUtil.Perpendicular(rabo, ponta);

        return new Point(
            meio.X + perpendicular.X * recuo,
            meio.Y + perpendicular.Y * recuo);
    }

    /// <summary>
    /// Todos os pontos do visual, escalados para o tamanho da anotação e
    /// levados para a posição dela na imagem cortada.
    /// </summary>
    internal static IReadOnlyList<Point> PontosDesenhados(Anotacao anotacao, Geometria geometria)
    {
        var pontos = anotacao.Pontos;
        if (pontos is null || pontos.Count == 0)
        {
            return [];
        }

        // With no size, the points are scaled to their own box, so they come back unchanged.
        var desenhados =
            GeometriaUtil.Escalados(
                pontos,
                geometria.Tamanho ?? GeometriaUtil.CaixaDosPontos(pontos).Size);

        var aPosicao = new List<Point>(desenhados.Count);
        foreach (var ponto in desenhados)
        {
            // The points are relative to the visual, so the mark's position is added to each one.
            aPosicao.Add(new Point(ponto.X + geometria.Posicao.X, ponto.Y + geometria.Posicao.Y));
        }

        return aPosicao;
    }

    /// <summary>
    /// Refaz o desenho do traço (caneta, linha ou seta) com os pontos
    /// escalados para o tamanho dado.
    /// </summary>
    internal static void RedesenharTraco(Anotacao anotacao, Size tamanho)
    {
        if (anotacao.Visual is not Path visual
            || anotacao.Pontos is not { Count: > 0 } pontos)
        {
            return;
        }

        var escalados = GeometriaUtil.Escalados(pontos, tamanho);

        switch (anotacao.Ferramenta)
        {
            case Ferramenta.Caneta:
                TracoVisual.AplicarLivre(visual, escalados);
                break;

            case Ferramenta.Linha:
                // The line keeps only its first and last points. Index 0 exists because the list
                // was checked to be non-empty.
                TracoVisual.AplicarLinha(
                    visual, escalados[0], escalados[^1]);
                break;

            default:
                // The arrow and any other tool land here.
                TracoVisual.AplicarSetaPontos(visual, escalados);
                break;
        }
    }

    /// <summary>
    /// Se o ponto está (com folga) em cima da anotação: no balão, a caixa
    /// ou o rabinho; nas formas vetoriais, o traçado ou o preenchimento;
    /// nas demais, a caixa.
    /// </summary>
    internal static bool Contem(Anotacao anotacao, Point ponto, double folga)
    {
        // Balão: dentro da caixa ou perto do segmento do centro até a ponta
        // do rabinho.
        if (anotacao.Balao is { } balao)
        {
            // The tail is tested as a segment from the box centre, so clicks along it count and
            // not just at the tip.
            return GeometriaUtil.ComFolga(balao.Caixa, folga).Contains(ponto)
                || GeometriaUtil.PertoDoSegmento(balao.Caixa.Center, balao.Ponta,
                    ponto, folga);
        }

        // Anotação cujo visual é uma forma vetorial: testa o traçado (com a
        // folga somada à grossura) e o preenchimento, não a caixa do visual.
        if (anotacao.Visual is Path { Data: { } formaVetorial } forma)
        {
            // A geometria do Path é local ao visual: leva o ponto para lá.
            var posicao = GeometriaDe(anotacao).Posicao;
            var local = new Point(ponto.X - posicao.X, ponto.Y - posicao.Y);

            // The slack is added on both sides of the stroke. For example, a thickness of 4 with a
            // slack of 4 gives a 12 px pen, which is 6 px each way from the centre line.
            var pen = new Pen(
                Brushes.Transparent,
                forma.StrokeThickness + (2 * folga));

            // The fill counts only when Fill is set, so an outlined shape is hit on its stroke
            // alone.
            return formaVetorial.StrokeContains(pen, local)
                || (forma.Fill is not null && formaVetorial.FillContains(local));
        }

        return GeometriaUtil.ComFolga(CaixaDa(anotacao), folga).Contains(ponto);
    }

    /// <summary>
    /// Posição normalizada das alças em volta da caixa: quinas e meios de
    /// aresta, na ordem em que AlcaEm as devolve.
    /// </summary>
    internal static readonly (double X, double Y)[] PosicoesDasAlcas =
    {
        (0, 0), (0.5, 0), (1, 0), (0, 0.5), (1, 0.5), (0, 1), (0.5, 1), (1, 1)
    };

    /// <summary>
    /// Qual alça está sob o ponto: no traço reto, o rabo, a ponta ou o
    /// giro; nas demais, a ponta do rabinho do balão ou uma das oito em
    /// volta da caixa. -1 se nenhuma, inclusive se a anotação não pode ser
    /// esticada (texto, contador).
    /// </summary>
    internal static int AlcaEm(Anotacao? anotacao, Point ponto, double escala)
    {
        if (anotacao is null || !anotacao.PodeRedimensionar)
        {
            return -1; // sem tamanho: nada para esticar
        }

        // This is 9 screen pixels in image pixels; a scale of 2 gives 4.5. The 0.02 floor avoids
        // dividing by zero and caps the slack at 450.
        var folga = 9 / Math.Max(escala, 0.02);

        // O traço reto usa as pontas e a alça de giro no lugar da caixa.
        if (anotacao.EhTracoReto)
        {
            var (inicio, fim) = ExtremosDoTracoReto(anotacao);

            // The tail is tested before the tip, so the tail wins when the two overlap.
            if (GeometriaUtil.Longe(ponto, inicio) <= folga)
            {
                return AlcaRaboDoTraco;
            }

            if (GeometriaUtil.Longe(ponto, fim) <= folga)
            {
                return AlcaPontaDoTraco;
            }

            // A alça de giro tem uma área de clique maior que as outras.
            var giro = PosicaoDaAlcaDeGiro(
                inicio, fim, RecuoDaAlcaDeGiro / Math.Max(escala, 0.02));
            if (GeometriaUtil.Longe(ponto, giro) <= folga * 1.6)
            {
                return AlcaDeGiro;
            }

            return -1;
        }

        var caixa = CaixaDa(anotacao);

        // A ponta do rabinho do balão tem prioridade sobre as alças da caixa.
        if (anotacao.Balao is { } balao
            && GeometriaUtil.Longe(ponto, balao.Ponta) <= folga * 1.6)
        {
            return AlcaDaPonta;
        }

        // This returns 0 to 7 in PosicoesDasAlcas order. These must not collide with the tail, tip
        // and rotate constants (8, 10, 11, 12).
        for (var i = 0; i < PosicoesDasAlcas.Length; i++)
        {
            var (fx, fy) = PosicoesDasAlcas[i];
            var aqui = new Point(caixa.X + (caixa.Width * fx), caixa.Y + (caixa.Height * fy));

            // The hit area is a square of side 2 × folga, not a circle.
            if (Math.Abs(ponto.X - aqui.X) <= folga && Math.Abs(ponto.Y - aqui.Y) <= folga)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// A anotação de cima sob o ponto, ou nula se nenhuma.
    /// </summary>
    internal static Anotacao? AnotacaoEm(
        IReadOnlyList<Anotacao> anotacoes, Point ponto, double escala)
    {
        // Folga de quatro pixels da tela, convertida para pixels da imagem.
        var folga = 4 / Math.Max(escala, 0.02);

        // The search runs from the end because later marks sit on top.
        for (var i = anotacoes.Count - 1; i >= 0; i--)
        {
            if (Contem(anotacoes[i], ponto, folga))
            {
                return anotacoes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Refaz o balão todo: o corpo (caixa e rabinho, juntos), suas cores e
    /// o texto, a 9 px de margem dentro da caixa.
    /// </summary>
    internal static void RedesenharBalao(Anotacao anotacao)
    {
        if (anotacao.Balao is not { } balao
            || anotacao.Visual is not Canvas canvas)
        {
            return;
        }

        var dados = BalaoVisual.Geometria(balao.Caixa, balao.Ponta);
        // The first Path child is taken as the body. Any other Path child is left untouched.
        var corpo = canvas.Children.OfType<Path>().FirstOrDefault();

        if (corpo is not null)
        {
            corpo.Data = dados;
            corpo.Fill = balao.ComFundo
                ? new SolidColorBrush(balao.CorFundo)
                : null; // contorno vazado — só a moldura
            corpo.Stroke = new SolidColorBrush(balao.Cor);
        }

        if (canvas.Children.OfType<TextBlock>().FirstOrDefault() is { } texto)
        {
            // A largura do texto nunca fica abaixo de um mínimo, mesmo com
            // a caixa mais estreita que as margens.
            const double larguraMinima = 30;
            var largura = Math.Max(larguraMinima, balao.Caixa.Width - (2 * BalaoVisual.Recuo));

            texto.Width = largura;
            texto.MaxWidth = largura;
            Canvas.SetLeft(texto, balao.Caixa.X + BalaoVisual.Recuo);
            Canvas.SetTop(texto, balao.Caixa.Y + BalaoVisual.Recuo);
        }
    }

    /// <summary>
    /// O fundo do balão desta anotação: vazado (só a moldura) ou a cor
    /// dada. Nada faz em anotações que não são balão.
    /// </summary>
    internal static void PintarFundoDoBalao(Anotacao anotacao, bool comFundo, Color cor)
    {
        if (anotacao.Balao is not { } balao)
        {
            return;
        }

        balao.ComFundo = comFundo;
        balao.CorFundo = cor;
        RedesenharBalao(anotacao);
    }

    /// <summary>
    /// Pinta o texto da anotação com a cor dada e devolve a cor que ele
    /// tinha antes — nula nas anotações que não têm texto.
    /// </summary>
    internal static Color? PintarTexto(Anotacao anotacao, Color cor)
    {
        if (TextoDe(anotacao) is not { } texto)
        {
            return null;
        }

        // When the previous brush is not a solid colour, null is returned.
        var anterior = texto.Foreground is ISolidColorBrush anteriorSolido
            ? anteriorSolido.Color
            : (Color?)null;

        texto.Foreground = new SolidColorBrush(cor);

        return anterior;
    }

    /// <summary>
    /// Canto do texto dentro da própria anotação — no balão, recuado pela
    /// margem de 9 px.
    /// </summary>
    internal static Point CantoDoTextoDe(Anotacao anotacao)
    {
        var posicao = GeometriaDe(anotacao).Posicao;

        return anotacao.Balao is not null
            ? new Point(posicao.X + BalaoVisual.Recuo, posicao.Y + BalaoVisual.Recuo)
            : posicao;
    }

    /// <summary>
    /// O TextBlock que o visual desta anotação mostra como texto — filho
    /// do Border ou primeiro TextBlock do painel. Nulo em qualquer outra
    /// anotação.
    /// </summary>
    internal static TextBlock? TextoDe(Anotacao anotacao)
    {
        // A balloon's Canvas is a Panel, so its text is found by the second branch.
        return anotacao.Visual switch
        {
            Border container => container.Child as TextBlock,
            Panel painel =>
                painel.Children.OfType<TextBlock>().FirstOrDefault(),
            _ => null,
        };
    }
}
