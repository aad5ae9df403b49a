/*
 * Runs the resident mode inside a scripted session with the tray watcher and the dunst
 * notification daemon, driven by the shell helpers in funcoes.sh. One test clicks every menu item
 * and checks the windows, the notification, the capture and the exit. Other tests cover a session
 * with no watcher, a notification server that is stalled, and a capture program that cannot start.
 * The shared "sessao" collection runs these sessions one at a time alongside the capture tests.
 */
namespace PinguPrint.Tests;

/// <summary>
/// O modo residente numa sessão com o watcher da bandeja e o dunst: o menu pelo D-Bus, cada item
/// clicado como a bandeja do desktop clica. As sessões com xdotool rodam uma de cada vez.
/// </summary>
[Collection("sessao")]
public sealed class BandejaTeste
{
    [Fact]
    public void Residente_MenuAbreCadaJanelaNotificaECaptura()
    {
        // A second --residente started while the first runs must exit 0 and say on stderr that it
        // is already in the tray. The capture child is killed before Sair is clicked, and wait
        // then returns the resident's own exit status.
        var execucao = new Programa().NaSessao("""
            source "$RAIZ/tests/PinguPrint.Tests/funcoes.sh"
            "$PINGUPRINT" --residente &
            residente=$!
            esperar tem_item
            layout
            "$PINGUPRINT" --residente && echo "segunda=0"
            for rotulo in Configurações Alterações Sobre Desinstalar…; do
                clicar "$rotulo"
            done
            esperar janela "Configura.* do PinguPrint"
            esperar janela "Altera.* do PinguPrint"
            esperar janela "Sobre o PinguPrint"
            esperar janela "Desinstalar o PinguPrint"
            clicar "Verificar atualização"
            esperar sh -c 'dunstctl count displayed | grep -qv "^0"'
            clicar Capturar
            esperar pgrep -f "^$PINGUPRINT$"
            pkill -f "^$PINGUPRINT$"
            clicar Sair || true
            wait $residente && echo "sair=0"
            """);

        Assert.Equal(0, execucao.Codigo);
        // The script prints the menu, and each label appears there in the D-Bus variant form
        // 'label': <'…'>.
        foreach (string rotulo in new[] { "Capturar", "Configurações", "Verificar atualização", "Alterações", "Sobre", "Desinstalar…", "Sair" })
            Assert.Contains($"'label': <'{rotulo}'>", execucao.Saida);
        Assert.Contains("segunda=0", execucao.Saida);
        Assert.Contains("O PinguPrint já está na bandeja.", execucao.Erro);
        Assert.Contains("sair=0", execucao.Saida);
    }

    [Fact]
    public void SemWatcher_DizQueNaoHaBandejaESaiComUm()
    {
        // dbus-run-session starts a fresh bus that has no StatusNotifierWatcher, so the resident
        // must exit with 1.
        var execucao = new Programa().NaSessao("""dbus-run-session -- "$PINGUPRINT" --residente || echo "codigo=$?" """);

        Assert.Contains("codigo=1", execucao.Saida);
        Assert.Contains("org.kde.StatusNotifierWatcher não respondeu", execucao.Erro);
    }

    [Fact]
    public void VerificarAtualizacao_SemServidorDeNotificacao_AbreOSobre()
    {
        // SIGSTOP freezes dunst so the notification cannot appear in time, and the check falls
        // back to the About window. SIGCONT resumes dunst before the exit click.
        var execucao = new Programa().NaSessao("""
            source "$RAIZ/tests/PinguPrint.Tests/funcoes.sh"
            # O dunst parado não responde: a notificação não sai dentro do prazo.
            pkill -STOP -x dunst
            "$PINGUPRINT" --residente &
            esperar tem_item
            clicar "Verificar atualização"
            esperar janela "Sobre o PinguPrint" && echo "sobre aberto"
            pkill -CONT -x dunst
            clicar Sair || true
            """);

        Assert.Contains("sobre aberto", execucao.Saida);
    }

    /// <summary>
    /// For a path with no executable, Iniciar must return a non-null error.
    /// </summary>
    [Fact]
    public void Capturar_ProgramaQueNaoExiste_DevolveOErro() =>
        Assert.NotNull(Executaveis.Iniciar(Path.Combine(Path.GetTempPath(), "pinguprint-que-nao-existe")));
}
