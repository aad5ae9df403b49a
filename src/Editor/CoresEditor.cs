using Avalonia.Media;

namespace PinguPrint.Editor;

internal static class CoresEditor
{
    /// <summary>A cor de texto (preta ou branca) que destaca sobre o fundo informado, pela luminância.</summary>
    internal static Color ContrasteDe(Color cor)
    {
        // Weighted luminance from 0 to 1. Yellow (246, 211, 44) gives about 0.79, above 0.6, so
        // the text is black.
        var luminancia = (0.299 * cor.R + 0.587 * cor.G + 0.114 * cor.B) / 255;
        return luminancia > 0.6 ? Colors.Black : Colors.White;
    }

    internal static readonly Color[] Paleta =
    [
        Color.FromRgb(224, 27, 36),   // vermelho
        Color.FromRgb(246, 211, 44),  // amarelo
        Color.FromRgb(46, 194, 126),  // verde
        Color.FromRgb(53, 132, 228),  // azul
        Color.FromRgb(242, 242, 242), // branco
        Color.FromRgb(26, 26, 26),    // preto
    ];

    /// <summary>
    /// Matches Paleta by index and must keep the same order and length.
    /// </summary>
    internal static readonly string[] Nomes = ["Vermelho", "Amarelo", "Verde", "Azul", "Branco", "Preto"];

    /// <summary>Um item de menu por cor da paleta, com a amostra e o nome; o clique escolhe a cor.</summary>
    internal static IEnumerable<MenuItem> ItensDaPaleta(double cantoDaAmostra, Action<Color> escolher)
    {
        for (var i = 0; i < Paleta.Length; i++)
        {
            var cor = Paleta[i];
            var item = new MenuItem
            {
                Header = Nomes[i],
                Icon = new Border { Width = 14, Height = 14, CornerRadius = new CornerRadius(cantoDaAmostra), Background = new SolidColorBrush(cor) },
            };
            item.Click += (_, _) => escolher(cor);
            yield return item;
        }
    }
}
