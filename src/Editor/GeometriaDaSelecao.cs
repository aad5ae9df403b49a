using System;
using Avalonia;
using Avalonia.Controls;

namespace PinguPrint.Editor;

// Os cálculos da janela de seleção que não precisam de janela aberta para rodar.
internal static class GeometriaDaSelecao
{
    // O identificador nativo da janela, em hexa, com o protocolo como prefixo.
    internal static string? IdentificadorDaJanela(Window janela)
    {
        if (janela.TryGetPlatformHandle() is not { } manipulador)
        {
            return null;
        }

        // The descriptor is matched case-insensitively, and any other platform gives null. The
        // handle is written in lowercase hex without a 0x prefix.
        return manipulador.HandleDescriptor?.ToLowerInvariant() switch
        {
            "x11" => $"x11:{manipulador.Handle.ToInt64():x}",
            "wayland" => $"wayland:{manipulador.Handle.ToInt64():x}",
            _ => null,
        };
    }

    // A área em que a imagem aparece na caixa, em pontos do Avalonia, mantendo a proporção
    // e centrada.
    internal static Rect Encaixar(int larguraImagem, int alturaImagem, Size caixa)
    {
        if (larguraImagem <= 0 || alturaImagem <= 0 || caixa.Width <= 0 || caixa.Height <= 0)
        {
            return new Rect(0, 0, 0, 0);
        }

        // The smaller ratio makes the image fit on both sides. Example: 3840x2160 in a 1920x1200
        // box gives scale 0.5, so 1920x1080 placed at Y 60.
        var escala = Math.Min(caixa.Width / larguraImagem, caixa.Height / alturaImagem);
        var largura = larguraImagem * escala;
        var altura = alturaImagem * escala;
        return new Rect((caixa.Width - largura) / 2, (caixa.Height - altura) / 2, largura, altura);
    }

    // Um ponto do palco convertido para o pixel da imagem, limitado a ela.
    internal static (int X, int Y) MapearParaImagem(Point ponteiro, Rect desenhada, PixelSize imagem)
    {
        if (desenhada.Width <= 0 || desenhada.Height <= 0 || imagem.Width <= 0 || imagem.Height <= 0)
        {
            return (0, 0);
        }

        var x = (ponteiro.X - desenhada.X) / desenhada.Width * imagem.Width;
        var y = (ponteiro.Y - desenhada.Y) / desenhada.Height * imagem.Height;
        // Clamped to Width - 1 and Height - 1, so a point on the right or bottom edge maps to the
        // last pixel, never one past it.
        return (
            (int)Math.Clamp(x, 0, imagem.Width - 1),
            (int)Math.Clamp(y, 0, imagem.Height - 1));
    }

    // O tamanho da região recortada na escala nativa da captura.
    internal static PixelSize TamanhoNativo(PixelRect regiao, PixelSize exibida, PixelSize nativo)
    {
        if (exibida.Width <= 0 || exibida.Height <= 0)
        {
            // With no capture size to scale from, the region keeps its own size, at least 1 pixel.
            return new PixelSize(Math.Max(1, regiao.Width), Math.Max(1, regiao.Height));
        }

        // Rounded and kept at 1 or more, so a thin region never becomes zero pixels.
        return new PixelSize(
            Math.Max(1, (int)Math.Round(regiao.Width * (double)nativo.Width / exibida.Width)),
            Math.Max(1, (int)Math.Round(regiao.Height * (double)nativo.Height / exibida.Height)));
    }
}
