using Avalonia;
using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// Formas e conversões de coordenadas.
/// </summary>
internal static class GeometriaUtil
{
    /// <summary>
    /// Retângulo normalizado (largura e altura positivas) formado por dois pontos.
    /// </summary>
    internal static Rect Normalizar(Point a, Point b)
    {
        return new Rect(
            Math.Min(a.X, b.X),
            Math.Min(a.Y, b.Y),
            Math.Abs(a.X - b.X),
            Math.Abs(a.Y - b.Y));
    }

    /// <summary>
    /// Posiciona o visual de uma anotação no canvas pelo retângulo dado.
    /// Largura e altura nunca abaixo de 1.
    /// </summary>
    internal static void Posicionar(Control controle, Rect retangulo)
    {
        Canvas.SetLeft(controle, retangulo.X);
        Canvas.SetTop(controle, retangulo.Y);
        // The floor of 1 keeps a zero-size drag from producing a control with no size.
        controle.Width = Math.Max(1, retangulo.Width);
        controle.Height = Math.Max(1, retangulo.Height);
    }

    /// <summary>
    /// A caixa de acerto com a folga dada, para cada lado.
    /// </summary>
    internal static Rect ComFolga(Rect caixa, double margem)
    {
        return new Rect(
            caixa.X - margem,
            caixa.Y - margem,
            caixa.Width + (2 * margem),
            caixa.Height + (2 * margem));
    }

    /// <summary>
    /// Distância entre dois pontos.
    /// </summary>
    internal static double Longe(Point a, Point b)
    {
        return Math.Sqrt(((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y)));
    }

    /// <summary>
    /// Se o ponto está até a folga dada do segmento.
    /// </summary>
    internal static bool PertoDoSegmento(Point inicio, Point fim, Point ponto, double folga)
    {
        var dx = fim.X - inicio.X;
        var dy = fim.Y - inicio.Y;
        var quadrado = (dx * dx) + (dy * dy);

        // A segment shorter than about 0.1 px is treated as a point, which avoids dividing by
        // nearly zero.
        if (quadrado < 0.01)
        {
            return Longe(ponto, inicio) <= folga;
        }

        // t is clamped to [0, 1] so the nearest point lies on the segment, not on the infinite
        // line past its ends.
        var t = Math.Clamp(((ponto.X - inicio.X) * dx + (ponto.Y - inicio.Y) * dy) / quadrado, 0d, 1d);

        return Longe(ponto, new Point(inicio.X + (dx * t), inicio.Y + (dy * t))) <= folga;
    }

    /// <summary>
    /// Onde um ponto fica dentro de uma caixa, em posição normalizada
    /// [0, 1] — 0,5 quando a caixa é miúda demais para dizer.
    /// </summary>
    internal static Point PosicaoNaCaixa(Rect caixa, Point ponto)
    {
        return new Point(
            caixa.Width > 0.5 ? (ponto.X - caixa.X) / caixa.Width : 0.5,
            caixa.Height > 0.5 ? (ponto.Y - caixa.Y) / caixa.Height : 0.5);
    }

    /// <summary>
    /// O vetor unitário perpendicular ao segmento; para cima quando o
    /// segmento é curto demais.
    /// </summary>
    internal static Vector Perpendicular(Point inicio, Point fim)
    {
        var dx = fim.X - inicio.X;
        var dy = fim.Y - inicio.Y;
        var comprimento = Math.Sqrt((dx * dx) + (dy * dy));

        // This is the direction rotated a quarter turn; (1,0) gives (0,-1), which is up on screen.
        // Below 0.5 px the direction is unreliable, so up is used.
        return comprimento < 0.5
            ? new Vector(0, -1)
            : new Vector(dy / comprimento, -dx / comprimento);
    }

    /// <summary>
    /// A caixa envoltória dos pontos, todos na mesma unidade.
    /// </summary>
    internal static Rect CaixaDosPontos(IReadOnlyList<Point> pontos)
    {
        // Callers pass a non-empty list. An empty one leaves these sentinel extremes in the box.
        var esquerda = double.MaxValue;
        var topo = double.MaxValue;
        var direita = double.MinValue;
        var fundo = double.MinValue;

        foreach (var ponto in pontos)
        {
            esquerda = Math.Min(esquerda, ponto.X);
            topo = Math.Min(topo, ponto.Y);
            direita = Math.Max(direita, ponto.X);
            fundo = Math.Max(fundo, ponto.Y);
        }

        return new Rect(esquerda, topo, direita - esquerda, fundo - topo);
    }

    /// <summary>
    /// Os pontos esticados a partir do canto da caixa deles até o tamanho
    /// dado, em cada eixo com sua própria escala.
    /// </summary>
    internal static List<Point> Escalados(IReadOnlyList<Point> pontos, Size tamanho)
    {
        var caixa = CaixaDosPontos(pontos);

        // Eixo sem variação (traço vertical ou horizontal) segue a escala do
        // outro eixo; sem variação nenhuma, escala 1.
        var escalaX = caixa.Width > 0.5 ? tamanho.Width / caixa.Width : 0;
        var escalaY = caixa.Height > 0.5 ? tamanho.Height / caixa.Height : 0;

        if (escalaX <= 0 && escalaY <= 0)
        {
            escalaX = escalaY = 1;
        }
        else if (escalaX <= 0)
        {
            escalaX = escalaY;
        }
        else if (escalaY <= 0)
        {
            escalaY = escalaX;
        }

        var resultado = new List<Point>(pontos.Count);
        for (var i = 0; i < pontos.Count; i++)
        {
            // The scaling is anchored at the box's top-left, which stays where it was.
            resultado.Add(new Point(caixa.X + ((pontos[i].X - caixa.X) * escalaX),
                caixa.Y + ((pontos[i].Y - caixa.Y) * escalaY)));
        }

        return resultado;
    }

    /// <summary>
    /// A caixa atual levada a quadrada, ancorada no canto de saída do
    /// arraste.
    /// </summary>
    internal static Rect Quadrado(Rect atual, Point origem)
    {
        // The side is the larger of width and height. For example, atual (10,10,40,20) from origem
        // (10,10) gives (10,10,40,40); dragged leftwards, X becomes origem.X − 40.
        return new Rect(
            atual.X >= origem.X ? origem.X : origem.X - Math.Max(atual.Width, atual.Height),
            atual.Y >= origem.Y ? origem.Y : origem.Y - Math.Max(atual.Width, atual.Height),
            Math.Max(atual.Width, atual.Height),
            Math.Max(atual.Width, atual.Height));
    }

    /// <summary>
    /// A região em pixels inteiros, arredondada e presa dentro da imagem,
    /// com pelo menos um pixel de largura e altura.
    /// </summary>
    internal static PixelRect RegiaoEmPixels(Rect retangulo, PixelSize tamanhoImagem)
    {
        // The start is clamped to size − 1 and the length to the room left, so at least one pixel
        // stays inside. With a 100 px image and X of 120, the result is x 99 and width 1.
        var x = Math.Clamp((int)Math.Round(retangulo.X), 0, tamanhoImagem.Width - 1);
        var y = Math.Clamp((int)Math.Round(retangulo.Y), 0, tamanhoImagem.Height - 1);
        var largura = Math.Clamp((int)Math.Round(retangulo.Width), 1, tamanhoImagem.Width - x);
        var altura = Math.Clamp((int)Math.Round(retangulo.Height), 1, tamanhoImagem.Height - y);

        return new PixelRect(x, y, largura, altura);
    }

    /// <summary>
    /// O tamanho do bloco do mosaico pelo fator da tela, nunca abaixo de 8.
    /// </summary>
    internal static int BlocoDoMosaico(double fatorTela)
    {
        // For example, a factor of 1.5 gives 15, and 0.5 rounds to 5, which is raised to 8.
        return Math.Max(8, (int)Math.Round(10 * fatorTela));
    }

    /// <summary>
    /// O raio do desfoque pelo fator da tela, nunca abaixo de 4.
    /// </summary>
    internal static int RaioDoDesfoque(double fatorTela)
    {
        // For example, a factor of 1 gives 6, and 0.5 rounds to 3, which is raised to 4.
        return Math.Max(4, (int)Math.Round(6 * fatorTela));
    }
}
