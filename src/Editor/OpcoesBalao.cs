/*
 * Builds the balloon group of the toolbar: a fill toggle, a swatch button whose flyout lists
 * palette colours, and a square-shape toggle. The settings live on the document and apply to the
 * next balloons. When Editando is on and the selected annotation has a balloon, fill changes also
 * repaint that balloon and are recorded in the history. Both the toggle and the palette items go
 * through EscolherFundo, which ends by calling AtualizarAmostra so the controls match the new
 * state.
 */
using Material.Icons;
using Material.Icons.Avalonia;

namespace PinguPrint.Editor;

/// <summary>O grupo do balão na barra de ferramentas: o fundo, a cor do fundo e a forma quadrada.</summary>
/// <remarks>
/// Vale para os próximos balões e, com <see cref="Editando" />, também para o balão marcado.
/// </remarks>
internal sealed class OpcoesBalao : IOpcoesBalao
{
    private readonly IDocumentoEditor _documento;
    private readonly IHistorico _historico;
    private readonly ToggleButton _comFundo;
    private readonly Border _amostraFundo;
    private readonly ToggleButton _quadrado;

    internal OpcoesBalao(IDocumentoEditor documento, IHistorico historico, IPaletaCores paleta)
    {
        _documento = documento;
        _historico = historico;

        _comFundo = BotaoLigaDesliga(MaterialIconKind.FormatColorFill, "Balão com fundo");
        // When checked, the fill comes back with the edited balloon's own colour, or the document
        // default if none; when unchecked, null means no fill.
        _comFundo.Click += (_, _) =>
            EscolherFundo(_comFundo.IsChecked == true ? BalaoEditado?.CorFundo ?? _documento.CorFundoBalao : null);

        _amostraFundo = new Border
        {
            Width = 22,
            Height = 22,
            CornerRadius = new CornerRadius(4),
            BorderBrush = new SolidColorBrush(Colors.White, 0.6),
            BorderThickness = new Thickness(1.5),
        };
        var cores = new MenuFlyout();
        // Picking a colour passes a non-null value, so it also turns the fill on.
        foreach (var item in CoresEditor.ItensDaPaleta(3, cor => EscolherFundo(cor)))
        {
            cores.Items.Add(item);
        }
        var corDoFundo = new Button { Content = _amostraFundo, Margin = new Thickness(0, 0, 6, 6), Flyout = cores };
        corDoFundo.Classes.Add("tbar");
        ToolTip.SetTip(corDoFundo, "Cor do fundo do balão");

        _quadrado = BotaoLigaDesliga(MaterialIconKind.CropSquare, "Balão quadrado (lados iguais)");
        // Only the document flag changes, so only balloons drawn later take the shape.
        _quadrado.Click += (_, _) => _documento.BalaoQuadrado = _quadrado.IsChecked == true;

        Grupo = new WrapPanel
        {
            Children =
            {
                EstilosEditor.SeparadorVertical(),
                _comFundo,
                corDoFundo,
                _quadrado,
            }
        };
        AtualizarAmostra();
    }

    public WrapPanel Grupo { get; }

    public bool Editando { get; set; }

    /// <summary>O balão marcado, quando o grupo o edita.</summary>
    private EstadoBalao? BalaoEditado => Editando ? _documento.Selecionada?.Balao : null;

    public void AtualizarAmostra()
    {
        var balao = BalaoEditado;
        // While a balloon is edited, the controls show its values; otherwise they show the
        // document defaults.
        _comFundo.IsChecked = balao?.ComFundo ?? _documento.BalaoComFundo;
        _amostraFundo.Background = new SolidColorBrush(balao?.CorFundo ?? _documento.CorFundoBalao);
        // A forma de um balão já feito não muda: editando um, o botão some.
        _quadrado.IsChecked = _documento.BalaoQuadrado;
        _quadrado.IsVisible = balao is null;
    }

    public void EscolherFundo(Color? cor)
    {
        // A colour both turns the fill on and becomes the default for new balloons; null only
        // turns the fill off.
        var comFundo = cor is not null;
        _documento.BalaoComFundo = comFundo;
        if (cor is { } padrao) _documento.CorFundoBalao = padrao;

        if (Editando && _documento.Selecionada is { Balao: { } balao } anotacao)
        {
            // Sem fundo, o balão guarda a própria cor para quando o fundo voltar.
            var (comFundoAntes, corAntes) = (balao.ComFundo, balao.CorFundo);
            var corDepois = cor ?? corAntes;
            // Nothing is repainted or recorded when the state is unchanged, for example when the
            // balloon already has fill and the colour picked is its current one.
            if (comFundoAntes != comFundo || corAntes != corDepois)
            {
                AnotacaoGeometria.PintarFundoDoBalao(anotacao, comFundo, corDepois);
                _historico.RegistrarFundo(anotacao, comFundoAntes, corAntes, comFundo, corDepois, juntando: true);
            }
        }
        // The swatch is refreshed even when not editing, because the document defaults may have
        // changed.
        AtualizarAmostra();
    }

    private static ToggleButton BotaoLigaDesliga(MaterialIconKind icone, string dica)
    {
        var botao = new ToggleButton
        {
            Content = new MaterialIcon { Kind = icone, Width = 26, Height = 26, Foreground = new SolidColorBrush(EstilosEditor.CorTexto) },
            Margin = new Thickness(0, 0, 6, 6),
        };
        botao.Classes.Add("tbar");
        ToolTip.SetTip(botao, dica);
        return botao;
    }
}
