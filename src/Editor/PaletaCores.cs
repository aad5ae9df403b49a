namespace PinguPrint.Editor;

/// <summary>A cor de toda a barra: as amostras, o seletor, a paleta rápida e a troca de cor.</summary>
/// <remarks>
/// Trocar a cor muda a do documento (o próximo traço) e, com um comentário ou balão marcado, pinta o
/// texto dele, num passo do histórico que junta as trocas seguidas.
/// </remarks>
internal sealed class PaletaCores : IPaletaCores
{
    private readonly IDocumentoEditor _documento;
    private readonly IHistorico _historico;
    // verdadeiro enquanto o seletor é posto na cor do documento ao abrir: isso não é uma escolha
    private bool _sincronizando;

    internal PaletaCores(IDocumentoEditor documento, IHistorico historico)
    {
        _documento = documento;
        _historico = historico;
    }

    public Action? AoFecharOSeletor { get; set; }

    public Border NovaAmostra()
    {
        var cor = _documento.Cor;
        var amostra = new Border
        {
            Width = 22,
            Height = 22,
            CornerRadius = new CornerRadius(11),
            BorderBrush = new SolidColorBrush(Colors.White, 0.6),
            BorderThickness = new Thickness(1.5),
            Background = new SolidColorBrush(cor),
        };
        // Só repinta quando a cor do documento muda: a BarraTexto pinta a sua com a cor da caixa
        // editada, e outra mudança de estado não pode desfazer isso.
        _documento.EstadoMudou += (_, _) =>
        {
            if (_documento.Cor == cor) return;
            cor = _documento.Cor;
            amostra.Background = new SolidColorBrush(cor);
        };
        return amostra;
    }

    public Button BotaoDeCor(string dica)
    {
        // O clique abre o seletor; o botão direito, a paleta rápida.
        var botao = new Button
        {
            Content = NovaAmostra(),
            Margin = new Thickness(0, 0, 6, 6),
            Flyout = Seletor(),
            ContextMenu = MenuRapido(),
        };
        botao.Classes.Add("tbar");
        ToolTip.SetTip(botao, dica);
        return botao;
    }

    public Flyout Seletor()
    {
        var vista = new ColorView { Color = _documento.Cor };
        vista.ColorChanged += (_, e) =>
        {
            if (!_sincronizando) Definir(e.NewColor);
        };
        var seletor = new Flyout { Content = vista, Placement = PlacementMode.Bottom };
        // Abre sempre na cor atual do documento, que pode ter mudado por outro caminho.
        seletor.Opening += (_, _) =>
        {
            _sincronizando = true;
            vista.Color = _documento.Cor;
            _sincronizando = false;
        };
        seletor.Closed += (_, _) => AoFecharOSeletor?.Invoke();
        return seletor;
    }

    public ContextMenu MenuRapido()
    {
        var menu = new ContextMenu();
        foreach (var item in CoresEditor.ItensDaPaleta(7, Definir))
        {
            menu.Items.Add(item);
        }
        return menu;
    }

    public void Definir(Color cor)
    {
        _documento.Cor = cor;
        // O texto em digitação segue a cor pelo EditorTexto; aqui só a anotação marcada e já escrita.
        if (_documento.Selecionada is not { } anotacao || ReferenceEquals(anotacao, _documento.TextoEditando)) return;
        if (AnotacaoGeometria.PintarTexto(anotacao, cor) is { } antes && antes != cor)
            _historico.RegistrarCorDoTexto(anotacao, antes, cor, juntando: true);
    }
}
