/*
 * Runs real captures in an X11 session with no desktop, one shell script per test, and checks the
 * saved images by the pixel size the tamanho helper prints. The maim backend is driven by a
 * dragged selection and the own selection window by keys, and full-screen results are 1280x800.
 * One test mixes saved configuration with command-line options to show that the options win.
 * NaSessao puts the helpers in front of every script and can write config.json in the test's home
 * first.
 */
namespace PinguPrint.Tests;

/// <summary>
/// As capturas numa sessão X11 sem desktop: o maim (com o --select arrastado pelo xdotool), a
/// seleção própria sobre a tela congelada pelo portal, e a interface do portal.
/// </summary>
[Collection("sessao")]
public sealed class CapturaTeste
{
    /// <summary>
    /// Put in front of every script so that esperar, arrastar, teclar, janela and tamanho are
    /// defined.
    /// </summary>
    private const string Funcoes = "source \"$RAIZ/tests/PinguPrint.Tests/funcoes.sh\"\n";

    private static Execucao NaSessao(string script, string? configuracao = null)
    {
        var programa = new Programa();
        // config.json is written only when configuration is given; otherwise the program's
        // defaults apply.
        if (configuracao is not null)
        {
            Directory.CreateDirectory(Path.Combine(programa.Casa, ".config", "pinguprint"));
            File.WriteAllText(Path.Combine(programa.Casa, ".config", "pinguprint", "config.json"), configuracao);
        }
        return programa.NaSessao(Funcoes + script);
    }

    [Fact]
    public void Area_PeloMaim_AbreOEditor_SalvarGravaEDescartarSaiComUm()
    {
        // A drag from 100,100 to 400,300 gives 301x201, since both corners are included
        // (400−100+1). Ctrl+S saves and exits 0, while Escape discards, exits 1 and writes no
        // file.
        var execucao = NaSessao("""
            "$PINGUPRINT" "$HOME/area.png" & p=$!
            esperar pgrep -x maim; sleep 1
            arrastar 100 100 400 300
            esperar janela "area.png"
            teclar "area.png" ctrl+s
            wait $p && echo "salvou=0"
            tamanho "$HOME/area.png"
            "$PINGUPRINT" "$HOME/descartada.png" & p=$!
            esperar pgrep -x maim; sleep 1
            arrastar 100 100 400 300
            esperar janela "descartada.png"
            teclar "descartada.png" Escape
            wait $p || echo "descartou=$?"
            test -e "$HOME/descartada.png" || echo "nada gravado"
            """);

        Assert.Contains("Captura: maim", execucao.Saida);
        // (?s) lets .* cross the lines between the saved size and the discard results.
        Assert.Matches("(?s)salvou=0\n301x201.*descartou=1\nnada gravado", execucao.Saida);
    }

    [Fact]
    public void TelaInteira_PelaOpcaoOuPeloPadraoSalvo()
    {
        // The first run asks for full screen by option. The second relies on telaInteira and
        // abrirEditor from the config, so both must print 1280x800.
        var execucao = NaSessao("""
            "$PINGUPRINT" --captura maim --full --sem-editor "$HOME/inteira.png"
            tamanho "$HOME/inteira.png"
            "$PINGUPRINT" --captura maim "$HOME/padrao.png"
            tamanho "$HOME/padrao.png"
            """, """{"telaInteira": true, "abrirEditor": false}""");

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("1280x800\n", execucao.Saida);
        // Counting the matches shows that both files, not just one, came out full screen.
        Assert.Equal(2, execucao.Saida.Split("1280x800").Length - 1);
    }

    [Fact]
    public void SemEditor_SalvaDireto()
    {
        var execucao = NaSessao("""
            "$PINGUPRINT" --captura x11 --sem-editor --full "$HOME/direto.png"
            """);

        Assert.Equal(0, execucao.Codigo);
        Assert.Matches("Captura salva em: /.*/direto.png", execucao.Saida);
    }

    [Fact]
    public void SelecaoPropria_ArrastarRecortaEnterPegaATelaEscCancela()
    {
        // In the own selection window, shift is pressed and the script waits 2 s before acting. A
        // drag crops, Return takes the whole screen, and Escape cancels with exit 1.
        var execucao = NaSessao("""
            "$PINGUPRINT" --captura portal --sem-editor "$HOME/recorte.png" & p=$!
            esperar janela "selecione"; teclar "selecione" shift; sleep 2
            arrastar 100 100 400 300
            wait $p && tamanho "$HOME/recorte.png"
            "$PINGUPRINT" --captura portal --sem-editor "$HOME/inteira.png" & p=$!
            esperar janela "selecione"; teclar "selecione" shift; sleep 2
            teclar "selecione" Return
            wait $p && tamanho "$HOME/inteira.png"
            "$PINGUPRINT" --captura portal --sem-editor "$HOME/cancelada.png" & p=$!
            esperar janela "selecione"; teclar "selecione" shift; sleep 2
            teclar "selecione" Escape
            wait $p || echo "cancelou=$?"
            """);

        // The crop size follows from the 0,7 scale: the 300x200 dragged in the window maps to
        // 300/0,7 ≈ 429 by 200/0,7 ≈ 286 image pixels.
        Assert.Contains("Captura: seleção própria", execucao.Saida);
        // A janela sem gerenciador não fica em tela cheia: mostra a tela reduzida a 0,7.
        Assert.Matches("(?s)429x286.*1280x800.*cancelou=1", execucao.Saida);
    }

    [Fact]
    public void InterfaceDoSistema_PeloPortal()
    {
        // --system-ui goes through the portal's own interface, so the output must not mention the
        // own selection.
        var execucao = NaSessao("""
            "$PINGUPRINT" --system-ui --sem-editor "$HOME/sistema.png"
            tamanho "$HOME/sistema.png"
            """);

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("1280x800", execucao.Saida);
        Assert.DoesNotContain("seleção própria", execucao.Saida);
    }

    [Fact]
    public void OpcoesMandamMaisQueOPadraoSalvo_EOSomTocaNaAbertura()
    {
        // A fake canberra-gtk-play placed first on PATH appends its arguments to $HOME/som, which
        // proves the sound played. The config asks for full screen, no editor, no sound and the
        // system interface. --area, --com-som, --com-editor and --selecao-propria each override
        // one of these.
        var execucao = NaSessao("""
            mkdir -p "$HOME/bin"
            printf '#!/bin/sh\necho "$@" >> "$HOME/som"\n' > "$HOME/bin/canberra-gtk-play"
            chmod +x "$HOME/bin/canberra-gtk-play"
            export PATH="$HOME/bin:$PATH"
            "$PINGUPRINT" --captura maim --area --com-som "$HOME/area.png" & p=$!
            esperar pgrep -x maim; sleep 1
            arrastar 100 100 300 200
            wait $p && tamanho "$HOME/area.png"
            cat "$HOME/som"
            "$PINGUPRINT" --captura maim --full --com-editor "$HOME/editor.png" & p=$!
            esperar janela "editor.png"; teclar "editor.png" Escape
            wait $p || echo "editor=$?"
            "$PINGUPRINT" --captura portal --selecao-propria --area "$HOME/propria.png" & p=$!
            esperar janela "selecione"; teclar "selecione" shift; sleep 2
            teclar "selecione" Escape
            wait $p || echo "propria=$?"
            """, """{"telaInteira": true, "abrirEditor": false, "som": false, "usarInterfaceDoSistema": true}""");

        // The drag from 100,100 to 300,200 gives 201x101, and the sound's "-i bell" line comes
        // right after the size.
        Assert.Matches("(?s)201x101\n-i bell\n.*editor=1", execucao.Saida);
        Assert.Contains("Captura: seleção própria", execucao.Saida);
        Assert.Contains("propria=1", execucao.Saida);
    }
}
