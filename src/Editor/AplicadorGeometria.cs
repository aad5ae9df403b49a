/*
 * Applies a new geometry to an annotation's visual and computes the box that dragging a resize
 * handle produces. Aplicar handles each kind of annotation differently. Balloons get their box and
 * tip rebuilt, and strokes take new points and are redrawn. Mosaic and blur areas show a wait
 * frame during a live resize and regenerate the effect only on the final call. Everything else is
 * just moved and sized. Redimensionar and LimitarPosicao read the image's pixel size from the
 * shared document and keep their results inside it.
 */
using Avalonia;
using Avalonia.Controls;

namespace PinguPrint.Editor;

// Move e redimensiona uma anotação.
internal sealed class AplicadorGeometria : IAplicadorGeometria
{
    private readonly IDocumentoEditor _documento;
    private readonly IControladorEfeitos _efeitos;

    internal AplicadorGeometria(IDocumentoEditor documento, IControladorEfeitos efeitos)
    {
        _documento = documento;
        _efeitos = efeitos;
    }

    public void Aplicar(Anotacao anotacao, Geometria geometria, bool aoVivo, bool redimensionando)
    {
        Control visual = anotacao.Visual;
        if (anotacao.Balao is { } balao)
        {
            // A balloon needs a size; without one nothing changes, not even its position.
            if (geometria.Tamanho is not { } tamanho)
            {
                return;
            }
            balao.Caixa = new Rect(geometria.Posicao, tamanho);
            if (geometria.Pontos is { Count: > 0 } pontos)
            {
                // Only the first point is used, as the spot the balloon's tip points to.
                balao.Ponta = pontos[0];
            }
            AnotacaoGeometria.RedesenharBalao(anotacao);
            return;
        }
        // Position is applied before the size check, so a geometry without a size still moves the
        // visual.
        Canvas.SetLeft(visual, geometria.Posicao.X);
        Canvas.SetTop(visual, geometria.Posicao.Y);
        if (geometria.Tamanho is not { } tamanhoNovo)
        {
            return;
        }
        if (anotacao.EhTraco)
        {
            visual.Width = tamanhoNovo.Width;
            visual.Height = tamanhoNovo.Height;
            if (geometria.Pontos is { Count: > 0 } pontosDoTraco)
            {
                // An empty or missing point list keeps the stroke's current points.
                anotacao.Pontos = pontosDoTraco;
            }
            AnotacaoGeometria.RedesenharTraco(anotacao, tamanhoNovo);
            return;
        }
        if (anotacao.Ferramenta is Ferramenta.Mosaico or Ferramenta.Desfoque)
        {
            visual.Width = tamanhoNovo.Width;
            visual.Height = tamanhoNovo.Height;
            // A move without resizing returns here without calling the effect controller.
            if (!redimensionando)
            {
                return;
            }
            // Enquanto arrasta mostra uma moldura em vez de regenerar o efeito a cada posição passada
            visual.IsVisible = !aoVivo;
            if (aoVivo)
            {
                _efeitos.MostrarEspera(new Rect(geometria.Posicao, tamanhoNovo));
            }
            else
            {
                // On the final, non-live call the wait frame goes away and the effect is
                // regenerated for the new rectangle before the visual is shown again.
                _efeitos.EsconderEspera();
                _efeitos.Regenerar(anotacao, new Rect(geometria.Posicao, tamanhoNovo));
                visual.IsVisible = true;
            }
            return;
        }
        visual.Width = tamanhoNovo.Width;
        visual.Height = tamanhoNovo.Height;
    }

    public Rect Redimensionar(Geometria inicial, int alca, Vector delta)
    {
        // A missing size becomes zero width and height. A handle index outside the position table
        // returns this box unchanged.
        var caixa = new Rect(inicial.Posicao, inicial.Tamanho ?? default);
        if (alca < 0 || alca >= AnotacaoGeometria.PosicoesDasAlcas.Length)
        {
            return caixa;
        }
        // fx and fy pick which edges move: 0 moves the left or top edge, 1 the right or bottom,
        // and any other value leaves that axis alone.
        var (fx, fy) = AnotacaoGeometria.PosicoesDasAlcas[alca];
        PixelSize tamanhoDaImagem = _documento.Imagem.PixelSize;
        // Cada alça mexe só no lado dela, as do meio só num eixo
        const double minimoParaFora = 6;
        double x = caixa.X, y = caixa.Y, direita = caixa.Right, baixo = caixa.Bottom;
        if (fx == 0)
        {
            // A moving edge stops 6 px short of the opposite edge, so dragging past it cannot
            // invert the box.
            x = Math.Min(x + delta.X, direita - minimoParaFora);
        }
        if (fx == 1)
        {
            direita = Math.Max(direita + delta.X, x + minimoParaFora);
        }
        if (fy == 0)
        {
            y = Math.Min(y + delta.Y, baixo - minimoParaFora);
        }
        if (fy == 1)
        {
            baixo = Math.Max(baixo + delta.Y, y + minimoParaFora);
        }
        // Um lado arrastado para fora da imagem fica nela, sem largura nem altura negativas
        const double minimoDentroDaImagem = 6;
        double limiteX = tamanhoDaImagem.Width - minimoDentroDaImagem;
        double limiteY = tamanhoDaImagem.Height - minimoDentroDaImagem;
        // Worked case on a 100 px wide image: a box from x 10 to 50 has its left handle dragged by
        // -30, giving x -20. That is clamped to 0, and the width becomes Clamp(50, 6, 100) = 50,
        // so the right edge stays at 50.
        double xFinal = Math.Clamp(x, 0, limiteX);
        double yFinal = Math.Clamp(y, 0, limiteY);
        double larguraFinal = Math.Clamp(direita - xFinal, minimoDentroDaImagem, tamanhoDaImagem.Width - xFinal);
        double alturaFinal = Math.Clamp(baixo - yFinal, minimoDentroDaImagem, tamanhoDaImagem.Height - yFinal);
        return new Rect(xFinal, yFinal, larguraFinal, alturaFinal);
    }

    // Uma anotação nunca some da imagem, fica sempre com 8 px dela por dentro
    public Point LimitarPosicao(Size tamanho, Point posicao)
    {
        PixelSize tamanhoDaImagem = _documento.Imagem.PixelSize;
        const double sobra = 8;
        // Example on a 200 px wide image with a 50 px wide annotation: X is held within [-42,
        // 192], leaving at least 8 px inside at either side. The Min keeps the lower bound from
        // passing the upper one on very small images.
        double minX = Math.Min(-tamanho.Width + sobra, tamanhoDaImagem.Width - sobra);
        double minY = Math.Min(-tamanho.Height + sobra, tamanhoDaImagem.Height - sobra);
        return new Point(Math.Clamp(posicao.X, minX, tamanhoDaImagem.Width - sobra),
                         Math.Clamp(posicao.Y, minY, tamanhoDaImagem.Height - sobra));
    }
}
