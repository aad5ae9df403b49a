using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>O que mudou em cada versão (Ajuda ▸ Alterações): o <c>CHANGELOG.md</c>, com o que há de mais novo no topo.</summary>
/// <remarks>
/// O arquivo é embutido no binário (ver <c>Alteracoes</c>) e lido ao abrir a janela.
/// </remarks>
internal sealed class JanelaAlteracoes : JanelaDoAplicativo
{
    /// <summary>
    /// Holds at most one window; Abrir reuses it instead of opening a second.
    /// </summary>
    private static JanelaAlteracoes? _aberta;

    private readonly IReadOnlyList<AlteracoesDaVersao> _versoes;
    private readonly ComboBox _escolha;
    private readonly StackPanel _corpo;

    internal static void Abrir()
    {
        // Calling Abrir again while the window is open only brings it to the front.
        if (_aberta is { } aberta)
        {
            aberta.Activate();
            return;
        }
        JanelaAlteracoes janela = new();
        _aberta = janela;
        // Cleared on close, so the next Abrir builds a new window rather than activating a closed
        // one.
        janela.Closed += (_, _) => _aberta = null;
        janela.Show();
    }

    private JanelaAlteracoes() : base("Alterações do PinguPrint", 680, 640)
    {
        // Read once per window; changes only appear in a newly opened window.
        _versoes = Alteracoes.Todas();

        _escolha = new ComboBox { Width = 420, HorizontalAlignment = HorizontalAlignment.Left };
        foreach (AlteracoesDaVersao versao in _versoes)
            _escolha.Items.Add(Etiqueta(versao));
        // Subscribed before SelectedIndex is set below, so that assignment already fills the body
        // with the first version.
        _escolha.SelectionChanged += (_, _) => Mostrar(_escolha.SelectedIndex);

        _corpo = new StackPanel { Spacing = 10 };

        StackPanel coluna = new();
        coluna.Children.Add(Cabecalho("Alterações"));
        coluna.Children.Add(Explicacao("O que mudou em cada versão lançada — este texto é o mesmo do CHANGELOG.md do projeto."));
        coluna.Children.Add(Rotulo("Versão"));
        coluna.Children.Add(_escolha);
        coluna.Children.Add(_corpo);
        Montar(coluna);

        // With no versions the list stays empty and nothing is selected, so the message is the
        // only content.
        if (_versoes.Count > 0)
            _escolha.SelectedIndex = 0;
        else
            _corpo.Children.Add(Explicacao("As alterações não vieram embutidas neste binário."));
    }

    /// <remarks>
    /// Marca a versão que está rodando, para o usuário ver de um relance onde está na lista.
    /// </remarks>
    private static string Etiqueta(AlteracoesDaVersao versao)
        => versao.Versao == VerificadorDeAtualizacao.VersaoAtual()
            ? versao.Titulo + " — a que você tem"
            : versao.Titulo;

    private void Mostrar(int indice)
    {
        _corpo.Children.Clear();
        // An index of -1 (nothing selected) or out of range leaves the body empty after the clear.
        if (indice < 0 || indice >= _versoes.Count)
            return;

        foreach (Control bloco in ConteudoDe(_versoes[indice]))
            _corpo.Children.Add(bloco);
    }

    /// <summary>O Markdown da versão transformado em blocos de texto (parágrafos, subtítulos e itens).</summary>
    /// <remarks>
    /// Sem estado, para o teste poder checar o que ficou realmente na janela.
    /// </remarks>
    internal static IReadOnlyList<Control> ConteudoDe(AlteracoesDaVersao versao)
    {
        List<Control> blocos = [];

        // An empty summary adds no bold opening paragraph; the blocks start directly.
        if (versao.Resumo.Length > 0)
            blocos.Add(Texto(MarkdownLeve.TrechosDeLinha(versao.Resumo), 13, .95, negrito: true));

        foreach (BlocoDeTexto bloco in versao.Corpo)
            blocos.Add(Bloco(bloco));

        return blocos;
    }

    /// <summary>Só o que se lê sozinho, para o teste checar trecho por trecho.</summary>
    /// <remarks>
    /// O marcador de item entra também, por ser texto de verdade.
    /// </remarks>
    internal static string TextoDe(Control controle) => controle switch
    {
        TextBlock texto => string.Concat(texto.Inlines?.OfType<Run>().Select(corrida => corrida.Text) ?? []),
        Grid grade => string.Join(" ", grade.Children.OfType<Control>().Select(TextoDe)),
        _ => string.Empty
    };

    /// <summary>
    /// Any block type other than subtitle or item is shown as a plain paragraph.
    /// </summary>
    private static Control Bloco(BlocoDeTexto bloco) => bloco.Tipo switch
    {
        TipoDeBloco.Subtitulo => Texto(bloco.Trechos, 13, 1.0, margemAcima: 10, negrito: true),
        TipoDeBloco.Item => Item(bloco.Trechos),
        _ => Texto(bloco.Trechos, 12, .85)
    };

    /// <remarks>
    /// O marcador numa coluna própria alinha o texto que passa de uma linha com o começo do texto, e não
    /// embaixo do marcador.
    /// </remarks>
    private static Control Item(IReadOnlyList<Trecho> trechos)
    {
        // The "Auto" column is only as wide as the bullet; the text takes all the remaining width.
        Grid grade = new() { ColumnDefinitions = new ColumnDefinitions("Auto,*") };

        TextBlock marcador = new()
        {
            Text = "•",
            Margin = new Thickness(4, 0, 8, 0),
            Foreground = new SolidColorBrush(EstilosEditor.CorTexto, .6),
            FontSize = 12
        };

        TextBlock texto = Texto(trechos, 12, .85);
        // The bullet stays in the default column 0.
        Grid.SetColumn(texto, 1);

        grade.Children.Add(marcador);
        grade.Children.Add(texto);
        return grade;
    }

    private static TextBlock Texto(IReadOnlyList<Trecho> trechos, double tamanho, double opacidade,
                                   double margemAcima = 0, bool negrito = false)
    {
        TextBlock texto = new()
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = tamanho,
            Margin = new Thickness(0, margemAcima, 0, 0),
            FontWeight = negrito ? FontWeight.Bold : FontWeight.Normal,
            Foreground = new SolidColorBrush(EstilosEditor.CorTexto, opacidade)
        };

        foreach (Trecho trecho in trechos)
            texto.Inlines?.Add(EmLinha(trecho));

        return texto;
    }

    private static Inline EmLinha(Trecho trecho)
    {
        Run corrida = new(trecho.Texto);

        if (trecho.Negrito)
            corrida.FontWeight = FontWeight.Bold;
        // Bold and code can apply to the same run together.
        if (trecho.Codigo)
            corrida.FontFamily = new FontFamily("monospace");

        return corrida;
    }
}
