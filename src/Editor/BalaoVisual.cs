/*
 * Builds the outline of a speech bubble: a rectangle with a triangular tail reaching out to a
 * given point. Contorno enlarges the box to a minimum size, picks the side facing the point and
 * hands the rectangle to one of two helpers, which splice three tail points into the corner list.
 * Geometria passes that list to TracoVisual.Polilinha.
 */
using Avalonia;
using Avalonia.Media;

namespace PinguPrint.Editor;

internal static class BalaoVisual
{
    internal const double Recuo = 9;
    /// <summary>
    /// Smallest width and height the bubble is drawn with, so even a zero-sized box becomes a 12×12
    /// bubble.
    /// </summary>
    private const double Minimo = 12;

    internal static Geometry Geometria(Rect caixa, Point ponta) =>
        TracoVisual.Polilinha((Contorno(caixa, ponta), true));

    internal static List<Point> Contorno(Rect caixa, Point ponta)
    {
        var largura = Math.Max(Minimo, caixa.Width);
        var altura = Math.Max(Minimo, caixa.Height);
        var bolha = new Rect(caixa.X, caixa.Y, largura, altura);
        var centro = bolha.Center;
        var dx = ponta.X - centro.X;
        var dy = ponta.Y - centro.Y;
        // The tail goes on the side the point leans toward most. A tie counts as vertical, so a
        // point at the exact centre gets its tail on top.
        var vertical = Math.Abs(dy) >= Math.Abs(dx);
        const double proporcao = 0.22;
        // The tail's half-width is 22% of the shorter side, with a floor of 7 and a ceiling of half
        // that side. A 100×40 bubble gives 8.8, so the tail's base spans 17.6; a 12×30 one gives 6.
        var meia = Math.Min(Math.Max(7, Math.Min(largura, altura) * proporcao), Math.Min(largura, altura) / 2);
        return vertical
            ? CimaOuBaixo(bolha, ponta, dy > 0, meia)
            : EsquerdaOuDireita(bolha, ponta, dx > 0, meia);
    }

    private static List<Point> CimaOuBaixo(Rect bolha, Point ponta, bool paraBaixo, double meia)
    {
        var fixo = paraBaixo ? bolha.Bottom : bolha.Y;
        // Slides the tail's base along the side so it never overhangs a corner. On a bubble from x
        // 0 to 100 with meia 8.8, a point at x -50 gives a base from 0 to 17.6. Since meia never
        // exceeds half the side, the clamp's lower bound never passes its upper one.
        var esperada = Math.Clamp(ponta.X, bolha.X + meia, bolha.Right - meia);
        var esq = new Point(esperada - meia, fixo);
        var dir = new Point(esperada + meia, fixo);
        var pontos = new List<Point>();
        // Corners run clockwise from TopLeft, and the tail points follow the same direction: right
        // to left along the bottom here, left to right along the top otherwise.
        if (paraBaixo)
        {
            pontos.Add(bolha.TopLeft);
            pontos.Add(bolha.TopRight);
            pontos.Add(bolha.BottomRight);
            pontos.Add(dir);
            pontos.Add(ponta);
            pontos.Add(esq);
            pontos.Add(bolha.BottomLeft);
        }
        else
        {
            pontos.Add(bolha.TopLeft);
            pontos.Add(esq);
            pontos.Add(ponta);
            pontos.Add(dir);
            pontos.Add(bolha.TopRight);
            pontos.Add(bolha.BottomRight);
            pontos.Add(bolha.BottomLeft);
        }
        return pontos;
    }

    private static List<Point> EsquerdaOuDireita(Rect bolha, Point ponta, bool paraDireita, double meia)
    {
        var fixo = paraDireita ? bolha.Right : bolha.X;
        var esperada = Math.Clamp(ponta.Y, bolha.Y + meia, bolha.Bottom - meia);
        var acima = new Point(fixo, esperada - meia);
        var abaixo = new Point(fixo, esperada + meia);
        var pontos = new List<Point>();
        if (paraDireita)
        {
            pontos.Add(bolha.TopLeft);
            pontos.Add(bolha.TopRight);
            pontos.Add(acima);
            pontos.Add(ponta);
            pontos.Add(abaixo);
            pontos.Add(bolha.BottomRight);
            pontos.Add(bolha.BottomLeft);
        }
        else
        {
            pontos.Add(bolha.TopLeft);
            pontos.Add(bolha.TopRight);
            pontos.Add(bolha.BottomRight);
            pontos.Add(bolha.BottomLeft);
            pontos.Add(abaixo);
            pontos.Add(ponta);
            pontos.Add(acima);
        }
        return pontos;
    }
}
