/*
 * Checks the built-in release notes in three ways. The first entry from Alteracoes.Todas must
 * match the running version. The light Markdown parser must split lines into subtitle, item and
 * paragraph blocks and inline runs. The window must show those blocks as text, two-column grids
 * and bold or monospace runs. The window tests use [AvaloniaFact] and run on the headless
 * application, while the parser tests are plain xUnit facts.
 */
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;

namespace PinguPrint.Tests;

/// <summary>As notas embutidas, o Markdown delas e a janela que as mostra.</summary>
public sealed class AlteracoesTeste
{
    [AvaloniaFact]
    public void Janela_MostraANotaDaVersaoQueRodaMarcadaEComOsBlocos()
    {
        var notas = Alteracoes.Todas();
        // Index 0 must be the running version, so the notes are expected newest first.
        Assert.Equal(VerificadorDeAtualizacao.VersaoAtual(), notas[0].Versao);

        var janela = Janelas.Abrir<JanelaAlteracoes>(JanelaAlteracoes.Abrir);
        var escolha = janela.Achar<ComboBox>();
        // The combo box starts on the running version, labelled as the version, a dash and " a que
        // você tem".
        Assert.EndsWith(" — a que você tem", (string)escolha.SelectedItem!);
        Assert.StartsWith(notas[0].Versao + " — ", (string)escolha.SelectedItem!);

        var textos = janela.Todos<TextBlock>().Select(JanelaAlteracoes.TextoDe).ToList();
        Assert.Contains(notas[0].Resumo, textos);
        // Each Item block must become exactly one two-column Grid, so any other two-column grid in
        // the window breaks this equality.
        Assert.Equal(notas[0].Corpo.Count(bloco => bloco.Tipo == TipoDeBloco.Item), janela.Todos<Grid>().Count(grade => grade.ColumnDefinitions.Count == 2));
        janela.Close();
    }

    [Fact]
    public void Markdown_SeparaSubtituloItemEParagrafo()
    {
        // Trace: the indented "  continua" joins the previous paragraph with one space, the empty
        // line closes it, "-" and "*" both start items, and "outro" after an item opens a new
        // paragraph.
        var blocos = MarkdownLeve.Interpretar(["## Novidades", "primeira linha", "  continua", "", "- um", "* dois", "outro"]);

        Assert.Equal(
            ["Subtitulo:Novidades", "Paragrafo:primeira linha continua", "Item:um", "Item:dois", "Paragrafo:outro"],
            blocos.Select(bloco => bloco.Tipo + ":" + string.Concat(bloco.Trechos.Select(trecho => trecho.Texto))));
    }

    [Fact]
    public void Markdown_NegritoECodigoDentroDaLinha()
    {
        // The unclosed "**" is kept as literal text inside the last plain run.
        Assert.Equal(
            [new Trecho("usa ", false, false), new Trecho("x", true, false), new Trecho(" e ", false, false),
             new Trecho("y", false, true), new Trecho(" e **solto", false, false)],
            MarkdownLeve.TrechosDeLinha("usa **x** e `y` e **solto"));
    }

    [AvaloniaFact]
    public void Trechos_ViramNegritoEMonoespacadoNaJanela()
    {
        var nota = new AlteracoesDaVersao("0.1.0", null, null, "", MarkdownLeve.Interpretar(["tem **x** e `y`"]));

        // Index 0 is the first control built for the note's only paragraph; its runs carry the
        // inline styles.
        var corridas = ((TextBlock)JanelaAlteracoes.ConteudoDe(nota)[0]).Inlines!.OfType<Run>().ToList();

        Assert.Equal(FontWeight.Bold, corridas.Single(corrida => corrida.Text == "x").FontWeight);
        Assert.Equal("monospace", corridas.Single(corrida => corrida.Text == "y").FontFamily.Name);
    }
}
