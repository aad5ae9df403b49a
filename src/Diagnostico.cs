/*
 * Prints a plain-text diagnostic report to standard output in six sections: environment, fonts,
 * capture, tray, installation and update. Each section prints a title, rows aligned by Linha, and
 * a blank line. Checks that could hang run with a time limit: the font check runs in a child
 * process, and each session bus query is waited on for at most five seconds. Failures are printed
 * as row text, so the report finishes even when parts of the system are broken.
 */
using PinguPrint.Editor;

namespace PinguPrint;

/// <summary>
/// <c>--diagnostico</c>: um raio-X do que esta instalado e do que o aplicativo enxerga.
/// </summary>
internal static class Diagnostico
{
    /// <summary>Quem responde, em segundos: nunca mais que isso, para o comando nao travar.</summary>
    private static readonly TimeSpan PrazoDoBarramento = TimeSpan.FromSeconds(5);

    internal static int Executar()
    {
        Console.WriteLine($"PinguPrint {VerificadorDeAtualizacao.VersaoAtual()} — diagnóstico");
        Console.WriteLine();

        MostrarAmbiente();
        MostrarFontes();
        MostrarCaptura();
        MostrarBandeja();
        MostrarInstalacao();
        MostrarAtualizacao();

        // The exit code is 0 whatever the report shows; problems appear only as text.
        return 0;
    }

    private static void MostrarFontes()
    {
        // Conferir runs this same executable as a child with the font-test argument and kills it
        // after 10 s, which gives Travado. It never runs fc-cache, so the report shows the cache
        // as it was found.
        var resultado = FontesDoSistema.Conferir();

        Console.WriteLine("Fontes (o que o editor precisa para abrir)");
        // Example: Ok after 1.23 s prints "montou em 1.2 s". Inconclusivo with a null Detalhe
        // falls back to the text "motivo desconhecido".
        var situacao = resultado.Situacao switch
        {
            SituacaoDasFontes.Ok => $"montou em {resultado.Tempo.TotalSeconds:0.0} s",
            SituacaoDasFontes.Travado => "NÃO montou — é por isto que o editor não abre",
            _ => "não deu para conferir (" + (resultado.Detalhe ?? "motivo desconhecido") + ")",
        };
        Linha("gerenciador", situacao);

        if (resultado.Situacao == SituacaoDasFontes.Travado)
        {
            Console.WriteLine();
            // Motivo contains embedded newlines, so each line is indented separately; the empty
            // lines between its paragraphs come out as two spaces.
            foreach (var linha in FontesDoSistema.Motivo.Split('\n'))
            {
                Console.WriteLine("  " + linha);
            }

            Console.WriteLine("  (o aplicativo refaz esse cache sozinho antes de abrir a bandeja ou a captura)");
        }

        Console.WriteLine();
    }

    private static void MostrarAmbiente()
    {
        Console.WriteLine("Ambiente");
        Linha("desktop", Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP") ?? "(não definido)");
        Linha("sessão", Ambiente.TipoDeSessao());
        Linha("Wayland", Environment.GetEnvironmentVariable("WAYLAND_DISPLAY") ?? "(não definido)");
        // The property pattern treats an empty DISPLAY the same as an unset one.
        Linha("X11", Environment.GetEnvironmentVariable("DISPLAY") is { Length: > 0 } disp ? $"sim ({disp}) — o --x11 funciona aqui" : "não (sem --x11; a janela abre no Wayland)");

        var shell = CapturaDeTela.VersaoDoShell();
        if (!string.IsNullOrEmpty(shell))
        {
            Linha("shell", "GNOME Shell " + shell);
        }

        // Only checks that the bus address variable is set, not that the bus answers.
        Linha("barramento", Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS") is { Length: > 0 }
            ? "ok"
            : "ausente — sem ele não há bandeja nem captura pelo portal");

        Console.WriteLine();
    }

    private static void MostrarCaptura()
    {
        var backend = CapturaDeTela.Escolher(BackendDeCaptura.Auto);

        Console.WriteLine("Captura");
        Linha("ferramenta", CapturaDeTela.Nome(backend));
        Linha("por quê", CapturaDeTela.Explicar(backend));

        foreach (var (nome, caminho) in CapturaDeTela.FerramentasConhecidas())
        {
            Linha(nome, caminho ?? "não encontrado");
        }

        Linha("portal", ProcurarServico("org.freedesktop.portal.Desktop"));
        Console.WriteLine();
    }

    private static void MostrarBandeja()
    {
        Console.WriteLine("Bandeja (ícone ao lado do relógio)");
        Linha("watcher", ProcurarServico(BandejaDoSistema.ServicoDoWatcher));
        if (!Ambiente.EhGnome())
        {
            Linha("nota", "fora do GNOME quem mostra o ícone é a área de notificações do próprio ambiente");
        }

        Console.WriteLine();
    }

    private static void MostrarInstalacao()
    {
        Console.WriteLine("Instalação");
        Linha("entrada", IntegracaoDoSistema.EntradaInstalada() ?? "não encontrada");
        Linha("comando", Executaveis.CaminhoDoAplicativo());
        Linha("autostart", InicioAutomatico.Ativo ? InicioAutomatico.Arquivo : "desligado");
        foreach (var acao in MigracaoDoNome.UltimasAcoes)
        {
            Linha("migração", acao);
        }

        Linha("integração", IntegracaoDoSistema.PrecisaIntegrar()
            ? "pendente (rode: pinguprint --integrar --forcar)"
            : "feita na versão " + VerificadorDeAtualizacao.VersaoAtual());
        Linha("para remover", Desinstalacao.Resumo());

        var ajuda = IntegracaoDoSistema.AjudaDoAmbiente();
        if (ajuda != null)
        {
            Linha("a fazer no " + Ambiente.NomeDoDesktop(), ajuda);
        }

        Console.WriteLine();
    }

    private static void MostrarAtualizacao()
    {
        // Carregar falls back to defaults when the file is missing or unreadable; the default
        // address is an empty string, which leads to the not-configured branch.
        var endereco = Configuracao.Carregar().EnderecoDeAtualizacao;
        Console.WriteLine("Atualização");

        if (string.IsNullOrWhiteSpace(endereco))
        {
            Linha("endereço", "(não configurado — veja enderecoDeAtualizacao no config.json)");
            Console.WriteLine();
            return;
        }

        Linha("endereço", endereco);
        try
        {
            // Blocks until the async check finishes. Any exception becomes a row, so the report
            // still reaches its end.
            var resultado = VerificadorDeAtualizacao.VerificarAsync(endereco).GetAwaiter().GetResult();
            Linha("resposta", resultado.Detalhe);
        }
        catch (Exception ex)
        {
            Linha("resposta", "não consegui consultar: " + ex.Message);
        }

        Console.WriteLine();
    }

    /// <summary>Conta uma voz sobre um servico do barramento, sem poder travar o comando.</summary>
    private static string ProcurarServico(string servico)
    {
        try
        {
            var resposta = BarramentoDaSessao.ExisteAsync(servico);
            // If the task has not finished within the time limit, the row says so and the query is
            // left running. If the task faulted, Wait throws AggregateException, which the catch
            // turns into an "erro:" row.
            return resposta.Wait(PrazoDoBarramento)
                ? (resposta.Result ? "presente" : "ausente")
                : "não respondeu em " + (int)PrazoDoBarramento.TotalSeconds + " s";
        }
        catch (Exception ex)
        {
            return "erro: " + ex.Message;
        }
    }

    /// <summary>
    /// Labels are left-aligned and padded to 14 characters: "ferramenta" (10) gets four spaces
    /// before the separator space. Longer labels, such as "a fazer no " plus the desktop name, get
    /// no padding and push their value to the right.
    /// </summary>
    private static void Linha(string rotulo, string valor) => Console.WriteLine($"  {rotulo,-14} {valor}");
}
