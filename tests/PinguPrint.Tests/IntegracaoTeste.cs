/*
 * Runs the program's integration, migration and diagnostic options from start to finish and checks
 * the text of the captured output and error streams. Most tests put the Preparar script before
 * their own and run both through Programa.NaSessao in a fresh session. Preparar sets up the state
 * an install under the old name would leave: the package's desktop entry in a data folder on
 * XDG_DATA_DIRS, a leftover old entry in the user's applications folder, a dock with one
 * favourite, and custom0 pointing at the old command. The migration test writes its files straight
 * into the disposable home and runs the program without a session.
 */
namespace PinguPrint.Tests;

/// <summary>
/// <c>--integrar</c>, a migração do nome antigo e o <c>--diagnostico</c>, numa sessão com D-Bus e o
/// gsettings do dconf, com a entrada do pacote numa pasta de XDG_DATA_DIRS.
/// </summary>
public sealed class IntegracaoTeste
{
    /// <summary>
    /// This is the relocatable gsettings schema path of the first custom shortcut. Preparar sets
    /// its command, and the first test reads the command back to see that it was rewritten.
    /// </summary>
    private const string Atalho = "org.gnome.settings-daemon.plugins.media-keys.custom-keybinding:/org/gnome/settings-daemon/plugins/media-keys/custom-keybindings/custom0/";

    /// <summary>
    /// The string is interpolated so that Atalho ends up inside the script. The blank last line
    /// leaves one trailing newline, so an appended script starts on its own line.
    /// </summary>
    private const string Preparar = $"""
        mkdir -p "$HOME/dados/applications" "$HOME/.local/share/applications"
        cp "$RAIZ/src/pinguprint.desktop" "$HOME/dados/applications/"
        touch "$HOME/.local/share/applications/easyscreenshot.desktop"
        gsettings set org.gnome.shell favorite-apps "['firefox.desktop']"
        gsettings set org.gnome.settings-daemon.plugins.media-keys custom-keybindings "['/org/gnome/settings-daemon/plugins/media-keys/custom-keybindings/custom0/']"
        gsettings set {Atalho} command '/usr/bin/easyscreenshot'

        """;

    [Fact]
    public void Integrar_RemoveEntradaAntigaFixaNoDockEPoeX11NoAtalho()
    {
        var execucao = new Programa().NaSessao(Preparar + $"""
            "$PINGUPRINT" --integrar && echo "codigo=0"
            gsettings get org.gnome.shell favorite-apps
            gsettings get {Atalho} command
            test ! -e "$HOME/.local/share/applications/easyscreenshot.desktop" && echo "entrada antiga removida"
            """);

        Assert.Contains("codigo=0", execucao.Saida);
        // The existing favourite stays first, and pinguprint.desktop is added after it.
        Assert.Contains("['firefox.desktop', 'pinguprint.desktop']", execucao.Saida);
        // The old command set in Preparar is replaced by the built executable with --x11.
        Assert.Contains($"'{Programa.Executavel} --x11'", execucao.Saida);
        Assert.Contains("entrada antiga removida", execucao.Saida);
    }

    [Fact]
    public void Integrar_UmaVezPorVersao_ForcarRefaz_SemEntradaSaiComUm()
    {
        // The first call integrates, and the second, with nothing changed, only reports that
        // integration is up to date. Adding --forcar redoes it. After the package entry is
        // deleted, a forced run exits with 1, and the || catches that so bash -e keeps going.
        var execucao = new Programa().NaSessao(Preparar + """
            "$PINGUPRINT" --integrar > /dev/null
            "$PINGUPRINT" --integrar
            "$PINGUPRINT" --integrar --forcar
            rm "$HOME/dados/applications/pinguprint.desktop"
            "$PINGUPRINT" --integrar --forcar || echo "sem entrada=$?"
            """);

        Assert.Contains("Integração em dia (versão 0.1.0)", execucao.Saida);
        Assert.Contains("Integração concluída (versão 0.1.0)", execucao.Saida);
        Assert.Contains("sem entrada=1", execucao.Saida);
        // The missing-entry message goes to standard error, not to the output stream.
        Assert.Contains("não está instalada", execucao.Erro);
    }

    [Fact]
    public void NomeAntigo_PastaEInicioAutomaticoMigramEODiagnosticoConta()
    {
        // No session is needed here, because the old config folder and the old autostart file are
        // written straight into the disposable home before a plain run.
        var programa = new Programa();
        string antiga = Path.Combine(programa.Casa, ".config", "easyscreenshot");
        Directory.CreateDirectory(antiga);
        File.WriteAllText(Path.Combine(antiga, "config.json"), """{"som": false}""");
        Directory.CreateDirectory(Path.Combine(programa.Casa, ".config", "autostart"));
        File.WriteAllText(Path.Combine(programa.Casa, ".config", "autostart", "easyscreenshot.desktop"), "[Desktop Entry]\n");

        var execucao = programa.Executar("--diagnostico");

        Assert.Equal(0, execucao.Codigo);
        // The old folder is moved, not copied: it no longer exists, and its file reappears
        // unchanged under the new name.
        Assert.False(Directory.Exists(antiga));
        Assert.Equal("""{"som": false}""", File.ReadAllText(Path.Combine(programa.Casa, ".config", "pinguprint", "config.json")));
        Assert.True(File.Exists(Path.Combine(programa.Casa, ".config", "autostart", "pinguprint.desktop")));
        Assert.Contains("migração", execucao.Saida);
        Assert.Contains("easyscreenshot", execucao.Saida);
    }

    [Fact]
    public void Diagnostico_MostraTodasAsSecoesESaiComZero()
    {
        var execucao = new Programa().NaSessao("\"$PINGUPRINT\" --diagnostico");

        Assert.Equal(0, execucao.Codigo);
        // A newline is put in front of both strings, so each section name matches only at the
        // start of a line, including the very first line.
        foreach (string secao in new[] { "Ambiente", "Fontes", "Captura", "Bandeja", "Instalação", "Atualização" })
            Assert.Contains("\n" + secao, "\n" + execucao.Saida);
        // The output is split at the first "Bandeja", and only the line after that heading is
        // checked. A "não encontrado" elsewhere in the report therefore does not fail this test.
        Assert.DoesNotContain("não encontrado", execucao.Saida.Split("Bandeja")[1].Split('\n')[1]);
    }
}
