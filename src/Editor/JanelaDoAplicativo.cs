using Avalonia.Media.Imaging;
using Avalonia.Styling;

namespace PinguPrint.Editor;

/// <summary>
/// Base das janelinhas secundárias que abrem por cima da janela do editor.
/// Concentra o que essas janelas faziam idêntico: título, tamanho fixo, o pano de fundo, o ícone do app,
/// os estilos compartilhados e a área com rolagem em volta do conteúdo.
/// </summary>
internal abstract class JanelaDoAplicativo : Window
{
    protected JanelaDoAplicativo(string titulo, double largura, double altura)
    {
        Title = titulo;
        Width = largura;
        Height = altura;
        // Fixed size. Content taller than the window scrolls through Montar instead.
        CanResize = false;
        // Centered on the screen, not on the editor window.
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = new SolidColorBrush(EstilosEditor.CorFundo);
        Icon = ImagensDoAplicativo.Icone;
        // Each window adds its own style set from EstilosEditor.Criar.
        Styles.Add(EstilosEditor.Criar());
    }

    /// <summary>Coloca o conteúdo dentro da área com rolagem, que é o que as janelinhas mostram (a altura delas pode passar do monitor).</summary>
    protected void Montar(Control conteudo) =>
        Content = new ScrollViewer { Padding = new Thickness(18), HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = conteudo };

    /// <summary>Logo proporcional ao lado do título; some sozinha quando a imagem não está disponível.</summary>
    protected static Control Cabecalho(string titulo)
    {
        var linha = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Margin = new Thickness(0, 0, 0, 14) };
        // Without a brand image the header is just the title.
        if (ImagensDoAplicativo.Marca is { } marca)
            linha.Children.Add(new Image { Source = marca, Width = 44, Height = 44, Stretch = Stretch.Uniform });
        linha.Children.Add(new TextBlock { Text = titulo, FontSize = 19, VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(EstilosEditor.CorTexto) });
        return linha;
    }

    protected static Control Rotulo(string texto) =>
        new TextBlock { Text = texto, Margin = new Thickness(0, 10, 0, 4), Foreground = new SolidColorBrush(EstilosEditor.CorTexto) };

    protected static Control Explicacao(string texto) =>
        new TextBlock { Text = texto, TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 4, 0, 0), Foreground = new SolidColorBrush(EstilosEditor.CorTexto, 0.65) };
}
