using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace PinguPrint.Editor;

/// <summary>Edição de texto na área de desenho: a caixa de digitação (texto novo ou re-edição de um existente) e a
/// confirmação, que vira um <see cref="Border"/> com o texto sobre a imagem ou atualiza o texto re-editado
/// (conteúdo, tamanho e cor), registrando a mudança no histórico.</summary>
internal sealed class EditorTexto(
    IDocumentoEditor documento,
    IBarraTexto barraTexto,
    IHistorico historico,
    ISelecaoAnotacoes selecao,
    IReadOnlyList<Control> barras) : IEditorTexto
{
    /// <summary>
    /// Only one box exists at a time, and null means closed. Commitar and Cancelar null it before
    /// removing it from the area. If the removal raises LostFocus, the nested Commitar then returns
    /// at once.
    /// </summary>
    private TextBox? _caixa;
    // cor aplicada por último à caixa — o estilo ao vivo só reescreve a cor quando a do documento muda
    private Color _corDaCaixa;

    /// <inheritdoc cref="IEditorTexto.Aberto"/>
    public bool Aberto => _caixa is not null;

    /// <inheritdoc cref="IEditorTexto.Iniciar"/>
    public void Iniciar(Point ponto, Anotacao? editando = null)
    {
        var origem = editando is null ? null : AnotacaoGeometria.TextoDe(editando);
        var caixa = new TextBox
        {
            Text = origem?.Text ?? string.Empty,
            PlaceholderText = "Digite o comentário e confirme com Enter (Esc cancela)",
            MinWidth = 180,
            FontSize = origem?.FontSize ?? documento.TamanhoFonte,
            // fundo transparente e borda branca translúcida destacam o texto em edição sobre a imagem
            Foreground = origem?.Foreground ?? new SolidColorBrush(documento.Cor),
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Colors.White, 0.45),
            Classes = { "comentario" },
        };
        var canto = editando is null ? ponto : AnotacaoGeometria.CantoDoTextoDe(editando);
        Canvas.SetLeft(caixa, canto.X);
        Canvas.SetTop(caixa, canto.Y);
        caixa.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { Commitar(); e.Handled = true; }
            else if (e.Key == Key.Escape) { Cancelar(); e.Handled = true; }
        };
        caixa.LostFocus += (_, e) =>
        {
            // perder o foco pra um elemento dentro de uma barra do editor não confirma o texto
            if (!SegueEditando(e.NewFocusedElement)) Commitar();
        };

        if (editando is not null)
        {
            // re-editando: o texto original fica escondido até o commit ou o cancelamento
            documento.TextoEditando = editando;
            if (AnotacaoGeometria.TextoDe(editando) is { } original) original.IsVisible = false;
        }

        // Seeded with the document color so AplicarEstiloAoVivo doesn't overwrite a re-edited
        // text's color until the document color itself changes.
        _corDaCaixa = documento.Cor;
        _caixa = caixa;
        documento.Area.Children.Add(caixa);
        barraTexto.Mostrar(caixa);
        // texto com balão: a caixa fica com a largura interna do balão
        if (editando?.Balao is { } balao) DefinirLarguraDaCaixa(balao.Caixa.Width - 2 * BalaoVisual.Recuo);
        // o Post garante que o foco fica na caixa mesmo se o clique que a originou mover o foco logo em seguida
        Dispatcher.UIThread.Post(() => caixa.Focus());
    }

    /// <inheritdoc cref="IEditorTexto.Commitar"/>
    public void Commitar()
    {
        if (_caixa is not { } caixa) return;
        _caixa = null;
        barraTexto.Esconder();
        // TextoEditando is cleared before any early return so no annotation stays marked as being
        // edited.
        var editando = documento.TextoEditando;
        documento.TextoEditando = null;

        // Whitespace-only input is trimmed to empty and handled as empty below.
        var texto = caixa.Text?.Trim() ?? string.Empty;
        if (editando is not null)
        {
            documento.Area.Children.Remove(caixa);
            if (AnotacaoGeometria.TextoDe(editando) is not { } original) return;
            // The original is shown again before the checks, so it reappears even when nothing
            // changed.
            original.IsVisible = true;
            var textoAntigo = original.Text ?? string.Empty;
            var tamanhoAntigo = original.FontSize;

            // texto esvaziado: a anotação é removida
            if (texto.Length == 0)
            {
                historico.Remover(editando);
                return;
            }

            // cor efetiva antes (a do texto editado) e depois (a da caixa)
            var corAntes = CorDoPincel(original.Foreground, documento.Cor);
            var corDepois = CorDoPincel(caixa.Foreground, documento.Cor);
            // nada mudou: não mexe no texto nem no histórico
            if (texto == textoAntigo && Math.Abs(caixa.FontSize - tamanhoAntigo) < 0.01 && corDepois == corAntes) return;

            var tamanhoDepois = caixa.FontSize;
            original.Text = texto;
            original.FontSize = tamanhoDepois;
            original.Foreground = new SolidColorBrush(corDepois);
            // Text and size go into one undo entry and color into another. A color-only change
            // records only the color entry.
            if (texto != textoAntigo || Math.Abs(tamanhoDepois - tamanhoAntigo) >= 0.01)
                historico.RegistrarTexto(editando, textoAntigo, tamanhoAntigo, texto, tamanhoDepois);
            if (corDepois != corAntes) historico.RegistrarCorDoTexto(editando, corAntes, corDepois, false);
            selecao.Atualizar();
            return;
        }

        // caixa vazia: nada vira anotação
        if (texto.Length == 0)
        {
            documento.Area.Children.Remove(caixa);
            return;
        }

        // o texto final é um Border com um TextBlock dentro, na mesma posição da caixa
        var final = new Border
        {
            Background = null,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 3),
            Child = new TextBlock
            {
                Text = texto,
                Foreground = new SolidColorBrush(CorDoPincel(caixa.Foreground, documento.Cor)),
                FontSize = caixa.FontSize,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 640,
            },
        };
        // The position is copied before the box is removed from the area.
        Canvas.SetLeft(final, Canvas.GetLeft(caixa));
        Canvas.SetTop(final, Canvas.GetTop(caixa));
        documento.Area.Children.Remove(caixa);
        historico.Registrar(Ferramenta.Texto, final, null, null, 0);
    }

    /// <inheritdoc cref="IEditorTexto.Cancelar"/>
    public void Cancelar()
    {
        if (_caixa is not { } caixa) return;
        _caixa = null;
        documento.Area.Children.Remove(caixa);
        barraTexto.Esconder();
        var editando = documento.TextoEditando;
        if (editando is null) return;
        documento.TextoEditando = null;
        if (AnotacaoGeometria.TextoDe(editando) is not { } original) return;
        // An annotation whose text is empty is discarded on cancel instead of being shown again.
        if (string.IsNullOrEmpty(original.Text))
        {
            // texto sem conteúdo: remove a anotação e a tira do registro de criação do histórico
            historico.Remover(editando);
            historico.EsquecerCriacao(editando);
        }
        else
            original.IsVisible = true;
    }

    /// <inheritdoc cref="IEditorTexto.ReposicionarBarra"/>
    public void ReposicionarBarra() => barraTexto.Reposicionar();

    /// <inheritdoc cref="IEditorTexto.FocarACaixa"/>
    public void FocarACaixa()
    {
        if (_caixa is { } caixa) Dispatcher.UIThread.Post(() => caixa.Focus());
    }

    /// <inheritdoc cref="IEditorTexto.AplicarEstiloAoVivo"/>
    public void AplicarEstiloAoVivo()
    {
        if (_caixa is not { } caixa) return;
        // tamanho: reaplica na caixa quando o do documento mudou
        if (Math.Abs(caixa.FontSize - documento.TamanhoFonte) > 0.01) caixa.FontSize = documento.TamanhoFonte;
        // cor: só escreve na caixa quando a cor do documento mudou desde a última aplicação
        if (documento.Cor == _corDaCaixa) return;
        caixa.Foreground = new SolidColorBrush(documento.Cor);
        _corDaCaixa = documento.Cor;
    }

    /// <inheritdoc cref="IEditorTexto.DefinirLarguraDaCaixa"/>
    public void DefinirLarguraDaCaixa(double largura)
    {
        if (_caixa is { } caixa) caixa.Width = Math.Max(40, largura);
    }

    /// <summary>Se o foco foi pra um lugar que não deve confirmar o texto, segue editando.</summary>
    private bool SegueEditando(object? novo)
    {
        // Focus moving outside the app (null) keeps the box open.
        if (novo is null) return true; // o foco saiu da janela: segue editando
        // A focus target that is not a Visual commits the text.
        if (novo is not Visual visual) return false;
        if (NasBarras(visual)) return true; // clicou num elemento de uma barra do editor
        // foco em outro TopLevel que não o da área de desenho: segue editando
        return !ReferenceEquals(TopLevel.GetTopLevel(visual), TopLevel.GetTopLevel(documento.Area));
    }

    /// <summary>
    /// Any brush that is not a solid color falls back to the given color.
    /// </summary>
    private static Color CorDoPincel(IBrush? pincel, Color reserva) =>
        pincel is ISolidColorBrush solido ? solido.Color : reserva;

    private bool NasBarras(Visual visual)
    {
        // sobe pela árvore visual procurando uma das barras do editor
        Visual? atual = visual;
        while (atual is not null)
        {
            // The check starts at the focused element itself, then walks up through its visual
            // ancestors.
            if (barras.Any(barra => ReferenceEquals(atual, barra))) return true;
            atual = atual.GetVisualParent();
        }
        return false;
    }
}
