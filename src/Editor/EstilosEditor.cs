using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;

namespace PinguPrint.Editor;

/// <summary>Cores, tamanhos e estilos das barras do editor.</summary>
///
/// <remarks>
/// Tudo que o editor desenha em cima da print passa por aqui, para a regra visual ficar num lugar só: se
/// alguma coisa precisar mudar de cor ou de borda, muda aqui e vale para a janela inteira.
///
/// Todas as barras usam o mesmo estilo de botão — mesmo tamanho, mesma folga, mesma cor sob o cursor.
/// </remarks>
internal static class EstilosEditor
{
    internal static readonly Color CorFundo = Color.FromRgb(27, 27, 32);
    internal static readonly Color CorBarra = Color.FromRgb(38, 38, 46);
    /// <summary>
    /// Reaches the screen only through the styles in Criar: at 30% opacity on a checked toggle
    /// button.
    /// </summary>
    private static readonly Color CorDestaque = Color.FromRgb(53, 132, 228);
    /// <summary>
    /// Used only opaque, as the hover background of a button marked "perigo".
    /// </summary>
    private static readonly Color CorPerigo = Color.FromRgb(224, 27, 36);
    internal static readonly Color CorTexto = Color.FromRgb(207, 212, 220);
    internal static readonly Color CorBordaPrint = Color.FromRgb(244, 81, 30);
    internal const double BordaPrint = 3;

    /// <summary>Folga entre uma barra e a borda da janela.</summary>
    internal const double MargemBarras = 7;
    /// <summary>
    /// Cartao rounds its corners with this radius; the buttons inside use the fixed 6 set in Criar.
    /// </summary>
    internal const double RaioBarras = 10;
    internal const double RaioCantos = 14;
    /// <summary>O que a moldura ocupa além da foto: a borda do print dos dois lados.</summary>
    internal const double MolduraImagem = 6;

    /// <summary>Painel escuro de uma barra ou da caixa de horas, com borda fina e cantos redondos.</summary>
    internal static Border Cartao(Control conteudo)
        => new()
        {
            Background = new SolidColorBrush(CorBarra),
            BorderBrush = new SolidColorBrush(Colors.White, 0.07),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(RaioBarras),
            Child = conteudo
        };

    /// <summary>Traço vertical que separa dois grupos de botões na mesma barra.</summary>
    internal static Border SeparadorVertical()
        => new()
        {
            Width = 1,
            Margin = new Thickness(4, 2, 10, 6),
            Background = new SolidColorBrush(Colors.White, .25)
        };

    /// <summary>
    /// The horizontal counterpart of SeparadorVertical, a little fainter: 18% white against 25%.
    /// </summary>
    internal static Border SeparadorHorizontal()
        => new()
        {
            Height = 1,
            Margin = new Thickness(5, 3),
            Background = new SolidColorBrush(Colors.White, .18)
        };

    internal static TextBlock Rotulo(string texto)
        => new()
        {
            Text = texto,
            FontSize = 12,
            Foreground = new SolidColorBrush(CorTexto)
        };

    /// <summary>Botão de ícone das barras, todos iguais de propósito (ver <see cref="Criar" />).</summary>
    /// <remarks>
    /// A dica explica o nome do ícone para quem não reconhece o símbolo.
    /// </remarks>
    internal static Button BotaoDeIcone(MaterialIconKind icone, string dica, Action acao, bool perigo = false)
    {
        // A 26-pixel icon in a 38-pixel button with zero padding leaves 6 pixels free on each
        // side.
        Button botao = new()
        {
            Content = new MaterialIcon { Kind = icone, Width = 26, Height = 26, Foreground = new SolidColorBrush(CorTexto) }
        };
        // The selectors in Criar all require "tbar"; without it the button keeps the theme's
        // default size and colours.
        botao.Classes.Add("tbar");
        // Only the hover background changes for "perigo"; at rest it looks like any other button.
        if (perigo)
            botao.Classes.Add("perigo");
        ToolTip.SetTip(botao, dica);
        // The handler ignores sender and arguments and is never removed, so each click calls acao
        // exactly once.
        botao.Click += (_, _) => acao();
        return botao;
    }

    /// <summary>Um botão de ícone em cada barra, sempre do mesmo jeito.</summary>
    /// <remarks>
    /// O estilo ":checked" vem depois do ":pointerover": na ordem inversa a cor do modo ativo seria ofuscada
    /// pela cor de passar o mouse.
    /// </remarks>
    internal static Style Criar()
    {
        // This style only groups the child styles, which take effect once it is added to a Styles
        // collection.
        Style estilos = new();

        // OfType matches the exact type only, so ToggleButton needs its own copy; keep both setter
        // lists identical.
        estilos.Add(new Style(selector => selector.OfType<Button>().Class("tbar"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(Layoutable.WidthProperty, 38.0),
                new Setter(Layoutable.HeightProperty, 38.0),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, new SolidColorBrush(CorTexto))
            }
        });
        // Same setters as the Button style above, repeated because Button styles do not reach
        // ToggleButton.
        estilos.Add(new Style(selector => selector.OfType<ToggleButton>().Class("tbar"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(Layoutable.WidthProperty, 38.0),
                new Setter(Layoutable.HeightProperty, 38.0),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, new SolidColorBrush(CorTexto))
            }
        });
        estilos.Add(new Style(selector => selector.OfType<Button>().Class("tbar").Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(Colors.White, .08)) }
        });
        estilos.Add(new Style(selector => selector.OfType<ToggleButton>().Class("tbar").Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(Colors.White, .08)) }
        });
        estilos.Add(new Style(selector => selector.OfType<ToggleButton>().Class("tbar").Class(":checked"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(CorDestaque, .30)) }
        });
        // This comes after the generic hover style, so where both match, the later red wins over
        // the 8% white.
        estilos.Add(new Style(selector => selector.OfType<Button>().Class("tbar").Class("perigo").Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(CorPerigo)) }
        });
        // This comes after the hover styles, so a button marked "ativa" keeps its 12% white under
        // the cursor too. It applies only to Button, not ToggleButton.
        estilos.Add(new Style(selector => selector.OfType<Button>().Class("tbar").Class("ativa"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(Colors.White, .12)) }
        });

        // Botão do lápis: recebe foco, mas sem a moldura de foco do Avalonia.
        estilos.Add(new Style(selector => selector.OfType<Button>().Class("tbar").Class("edicao"))
        {
            Setters =
            {
                new Setter(InputElement.FocusableProperty, true),
                new Setter(Control.FocusAdornerProperty, null)
            }
        });

        // O comentário fica dentro do próprio caixilho da imagem: o fundo fica transparente também sob o
        // cursor e com o foco.
        estilos.Add(new Style(selector => selector.OfType<TextBox>().Class("comentario"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        estilos.Add(new Style(selector => selector.OfType<TextBox>().Class("comentario").Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        estilos.Add(new Style(selector => selector.OfType<TextBox>().Class("comentario").Class(":focus"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        return estilos;
    }
}
