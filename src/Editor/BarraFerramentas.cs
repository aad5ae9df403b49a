/*
 * Builds the floating editor toolbar card: the app mark, one toggle button for each Ferramenta
 * value, then an options group that holds the colour button, three thickness buttons and the
 * bubble options group. Clicking a tool button does not switch tools itself; it hands the tool to
 * the aoEscolher callback. The constructor subscribes to the document's EstadoMudou, so every
 * state change runs Atualizar, which re-derives the checked tool and which option subgroups are
 * visible. Thickness buttons and PassarEspessura write Espessura on the document and then refresh
 * the "ativa" highlight through AtualizarEspessura.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Material.Icons;
using Material.Icons.Avalonia;

namespace PinguPrint.Editor;

/// <summary>A barra de ferramentas flutuante do editor: marca do aplicativo, as ferramentas, a cor e o balão com a anotação.</summary>
internal sealed class BarraFerramentas : IBarraFerramentas
{
    /// <summary>
    /// AtualizarEspessura pairs these values with the thickness buttons by index, so their order
    /// must match the order of the AdicionarBotaoEspessura calls in the constructor.
    /// </summary>
    internal static readonly double[] Espessuras = [2, 5, 10];

    private readonly IDocumentoEditor _documento;
    private readonly Action<Ferramenta> _aoEscolher;
    private readonly IOpcoesBalao _balao;
    /// <summary>
    /// Filled by CriarBotaoFerramenta so that Atualizar can check only the active tool's button.
    /// </summary>
    private readonly Dictionary<Ferramenta, ToggleButton> _botoes = [];
    private readonly List<Button> _botoesEspessura = [];
    private readonly WrapPanel _opcoes = new();
    private readonly WrapPanel _cores = new();
    private readonly WrapPanel _espessuras = new();

    /// <summary>Quando falso, oculta o grupo de opções da ferramenta (cor, espessura e balão).</summary>
    public bool PainelVisivel { get; set; } = true;

    internal BarraFerramentas(IDocumentoEditor documento, IPaletaCores paleta, IOpcoesBalao balao, Action<Ferramenta> aoEscolher)
    {
        _documento = documento;
        _balao = balao;
        _aoEscolher = aoEscolher;

        var ferramentas = new WrapPanel { Margin = new Thickness(10, 8, 10, 4) };
        ferramentas.Children.Add(MarcaDoAplicativo());
        ferramentas.Children.Add(EstilosEditor.SeparadorVertical());
        foreach (var ferramenta in Enum.GetValues<Ferramenta>())
            ferramentas.Children.Add(CriarBotaoFerramenta(ferramenta));

        _cores.Children.Add(EstilosEditor.SeparadorVertical());
        _cores.Children.Add(paleta.BotaoDeCor("Cor (botão direito abre a paleta rápida)"));

        _opcoes.Children.Add(_cores);
        _espessuras.Children.Add(EstilosEditor.SeparadorVertical());
        // The second number is the height of the preview bar, and the third is the thickness
        // written to the document.
        AdicionarBotaoEspessura("Fina (2px)", 3, 2);
        AdicionarBotaoEspessura("Média (5px)", 6, 5);
        AdicionarBotaoEspessura("Grossa (10px)", 10, 10);
        _opcoes.Children.Add(_espessuras);
        _opcoes.Children.Add(_balao.Grupo);
        ferramentas.Children.Add(_opcoes);

        Cartao = EstilosEditor.Cartao(ferramentas);
        Cartao.Margin = new Thickness(EstilosEditor.MargemBarras);
        Cartao.HorizontalAlignment = HorizontalAlignment.Center;
        Cartao.VerticalAlignment = VerticalAlignment.Top;
        // Any document state change re-syncs the buttons and the visibility of the option groups.
        _documento.EstadoMudou += (_, _) => Atualizar();
        // Sync once at construction, because no state change has fired yet.
        AtualizarEspessura();
        Atualizar();
    }

    public Border Cartao { get; }

    public void Atualizar()
    {
        var ferramenta = _documento.FerramentaAtiva;
        foreach (var (tipo, botao) in _botoes)
            botao.IsChecked = tipo == ferramenta;

        var usaBalao = ferramenta == Ferramenta.Balao;
        // Editando means the selected annotation already has a bubble, whatever tool is active.
        var editando = _documento.Selecionada?.Balao is not null;
        var anotacao = _documento.Selecionada;
        // This is true when the selected annotation carries text, that is, a comment.
        var comentario = anotacao is not null && AnotacaoGeometria.TextoDe(anotacao) is not null;
        var mostrarOpcoes = usaBalao || editando;
        // Colour never shows alongside the bubble group. Under Cursor it shows only when the
        // selection is a comment.
        _cores.IsVisible = !mostrarOpcoes && (ferramenta is not Ferramenta.Cursor || comentario);
        // Thickness shows only for drawing tools; it is hidden for Cursor, Texto and Balao.
        _espessuras.IsVisible = ferramenta is not (Ferramenta.Cursor or Ferramenta.Texto or Ferramenta.Balao);
        _balao.Grupo.IsVisible = mostrarOpcoes;
        // This is true only when a selected bubble is being edited from another tool, for example
        // Cursor. It is false while the Balao tool is active.
        _balao.Editando = editando && !usaBalao;
        // Under Cursor it needs a selected bubble or comment.
        _opcoes.IsVisible = PainelVisivel &&
            (ferramenta != Ferramenta.Cursor || mostrarOpcoes || comentario);
        _balao.AtualizarAmostra();
    }

    public void AtualizarEspessura()
    {
        for (var i = 0; i < _botoesEspessura.Count && i < Espessuras.Length; i++)
        {
            // The comparison uses a tolerance rather than exact equality, so a stored value such
            // as 5.000001 still lights the 5px button.
            var ativa = Math.Abs(_documento.Espessura - Espessuras[i]) < 0.01;
            if (ativa != _botoesEspessura[i].Classes.Contains("ativa"))
            {
                if (ativa) _botoesEspessura[i].Classes.Add("ativa");
                else _botoesEspessura[i].Classes.Remove("ativa");
            }
        }
    }

    public void PassarEspessura(int passo)
    {
        // IndexOf uses exact equality, so any thickness that is not exactly 2, 5 or 10 gives -1.
        var atual = Array.IndexOf(Espessuras, _documento.Espessura);
        // From an unknown value, a positive step jumps to the first entry and a negative step to
        // the last. Otherwise the index is clamped: at 5 (index 1), +1 gives 10, and at 10, +1
        // stays at 10.
        var proxima = atual < 0 ? (passo > 0 ? 0 : Espessuras.Length - 1) : Math.Clamp(atual + passo, 0, Espessuras.Length - 1);
        _documento.Espessura = Espessuras[proxima];
        AtualizarEspessura();
    }

    private static Control MarcaDoAplicativo()
    {
        var marca = new Border { Width = 38, Height = 38, Margin = new Thickness(0, 0, 6, 6), Padding = new Thickness(5) };
        // Without a mark image, the 38×38 border is still added empty and without a tooltip, so
        // the layout stays the same.
        if (ImagensDoAplicativo.Marca is { } imagem)
        {
            marca.Child = new Avalonia.Controls.Image { Source = imagem, Stretch = Stretch.Uniform };
            ToolTip.SetTip(marca, "PinguPrint");
        }

        return marca;
    }

    private ToggleButton CriarBotaoFerramenta(Ferramenta ferramenta)
    {
        var botao = new ToggleButton
        {
            Content = new MaterialIcon
            {
                Kind = FerramentaInfo.Icone(ferramenta),
                Width = 26,
                Height = 26,
                Foreground = new SolidColorBrush(EstilosEditor.CorTexto),
            },
            Margin = new Thickness(0, 0, 6, 6),
            IsChecked = ferramenta == _documento.FerramentaAtiva,
        };
        botao.Classes.Add("tbar");
        // The shortcut is appended only when it is non-empty, for example "Nome (X)".
        ToolTip.SetTip(botao, FerramentaInfo.Atalho(ferramenta) is { Length: > 0 } atalho ? $"{FerramentaInfo.Nome(ferramenta)} ({atalho})" : FerramentaInfo.Nome(ferramenta));
        // The button's own toggle state is not trusted; Atualizar resets IsChecked from
        // FerramentaAtiva.
        botao.Click += (_, _) => _aoEscolher(ferramenta);
        _botoes[ferramenta] = botao;
        return botao;
    }

    private void AdicionarBotaoEspessura(string dica, double alturaBarra, double espessura)
    {
        var miniatura = new Border
        {
            Width = 20,
            Height = alturaBarra,
            CornerRadius = new CornerRadius(alturaBarra / 2),
            Background = new SolidColorBrush(Colors.White, 0.85),
        };
        var botao = new Button { Content = miniatura, Margin = new Thickness(0, 0, 6, 4) };
        botao.Classes.Add("tbar");
        ToolTip.SetTip(botao, dica);
        botao.Click += (_, _) =>
        {
            _documento.Espessura = espessura;
            AtualizarEspessura();
        };
        _botoesEspessura.Add(botao);
        _espessuras.Children.Add(botao);
    }
}
