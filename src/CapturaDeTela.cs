using System.Diagnostics;
using Tmds.DBus;

namespace PinguPrint;

/// <summary>
/// Picks and runs the capture backend. Every capture path returns ResultadoCaptura instead of
/// throwing, and only the portal can leave a copy elsewhere, reported through copiadaDe.
/// </summary>
internal static class CapturaDeTela
{
    private const string PortalService = "org.freedesktop.portal.Desktop";
    private static readonly ObjectPath PortalPath = new("/org/freedesktop/portal/desktop");

    /// <summary>
    /// The number of silent full-screen attempts before falling back. With PrazoDireto and
    /// IntervaloEntreTentativas, the worst wait is 3 × 30 s plus 2 × 0.5 s, which is 91 s.
    /// </summary>
    private const int TentativasDaCapturaSilenciosa = 3;

    private const string ServicoDoShell = "org.gnome.Shell";
    private const string CaminhoDoShell = "/org/gnome/Shell";

    /// <summary>
    /// A primeira versão do Shell do GNOME que não autoriza o gnome-screenshot a
    /// abrir a seleção de área fora do X11.
    /// </summary>
    private const int PrimeiraVersaoSemFerramentaDeFora = 49;

    /// <summary>
    /// As ferramentas que o diagnóstico procura no sistema.
    /// </summary>
    private static readonly string[] Ferramentas = ["gnome-screenshot", "spectacle", "grim", "slurp", "maim"];

    /// <summary>
    /// O executável de cada ferramenta de captura; null para o portal (ou o que
    /// não estiver instalado).
    /// </summary>
    internal static string? CaminhoDe(BackendDeCaptura backend) => backend switch
    {
        BackendDeCaptura.Gnome => Executaveis.CaminhoDe("gnome-screenshot"),
        BackendDeCaptura.Spectacle => Executaveis.CaminhoDe("spectacle"),
        BackendDeCaptura.Grim => Executaveis.CaminhoDe("grim"),
        BackendDeCaptura.Maim => Executaveis.CaminhoDe("maim"),
        _ => null,
    };

    /// <summary>
    /// This is the inverse of Ler for the canonical names. Auto and any unlisted value both give
    /// "auto".
    /// </summary>
    internal static string Nome(BackendDeCaptura backend) => backend switch
    {
        BackendDeCaptura.Gnome => "gnome",
        BackendDeCaptura.Spectacle => "spectacle",
        BackendDeCaptura.Grim => "grim",
        BackendDeCaptura.Maim => "maim",
        BackendDeCaptura.Portal => "portal",
        _ => "auto",
    };

    /// <summary>
    /// Os nomes do <c>--captura</c>, um só lugar: a tela de Configurações e os
    /// exemplos de uso leem daqui.
    /// </summary>
    internal static IReadOnlyList<string> Nomes = ["auto", "gnome", "spectacle", "grim", "maim", "portal"];

    /// <summary>
    /// Lê o nome dado ao <c>--captura</c> (com os apelidos aceitos); null se não
    /// for conhecido.
    /// </summary>
    internal static BackendDeCaptura? Ler(string? nome)
    {
        // Trim turns a blank argument into "", so blank and null both mean Auto. Unknown names
        // give null for the caller to reject.
        var valor = nome?.Trim().ToLowerInvariant();
        return valor switch
        {
            "auto" or "" or null => BackendDeCaptura.Auto,
            "gnome" or "gnome-screenshot" => BackendDeCaptura.Gnome,
            "spectacle" or "kde" => BackendDeCaptura.Spectacle,
            "grim" or "sway" or "wlroots" => BackendDeCaptura.Grim,
            "maim" or "x11" => BackendDeCaptura.Maim,
            "portal" or "system-ui" or "sistema" => BackendDeCaptura.Portal,
            _ => null,
        };
    }

    /// <summary>
    /// O "auto" sem precisar de um sistema de verdade embaixo: os desktops, a sessão e
    /// a ferramenta instalada entram por parâmetro — e a versão do Shell do GNOME, para
    /// decidir pela ferramenta de fora que o GNOME recusa.
    /// </summary>
    internal static BackendDeCaptura Escolher(IReadOnlyList<string> desktops, string? sessao, Func<string, bool> instalado, int? versaoDoShell = null)
    {
        // No GNOME o gnome-screenshot só serve no X11 ou num Shell que ainda o aceita;
        // senão, o portal.
        if (Ambiente.Eh(desktops, "GNOME", "UNITY", "PANTHEON"))
        {
            // On Wayland an unknown Shell version counts as refusing. A failed version read
            // therefore sends GNOME to the portal even when gnome-screenshot is installed.
            var utilizavel = sessao == "x11" || ShellAceitaFerramentaDeFora(versaoDoShell);
            return instalado("gnome-screenshot") && utilizavel ? BackendDeCaptura.Gnome : BackendDeCaptura.Portal;
        }
        // No Plasma a ferramenta própria é o caminho.
        if (Ambiente.Eh(desktops, "KDE", "PLASMA"))
        {
            // Plasma never falls through to grim or maim, even when they are installed.
            return instalado("spectacle") ? BackendDeCaptura.Spectacle : BackendDeCaptura.Portal;
        }
        // O grim só no Wayland (ou sessão desconhecida); o maim só no X11.
        if (instalado("grim") && sessao is "wayland" or "desconhecida")
        {
            return BackendDeCaptura.Grim;
        }
        if (sessao == "x11" && instalado("maim"))
        {
            return BackendDeCaptura.Maim;
        }
        // This is the fallback for everything above, including a null or unmatched session.
        return BackendDeCaptura.Portal;
    }

    /// <summary>
    /// A forced backend is returned as is, installed or not. A missing tool then throws in Rodar,
    /// and Capturar reports it as Erro. The Shell is queried only on GNOME sessions.
    /// </summary>
    internal static BackendDeCaptura Escolher(BackendDeCaptura forcado = BackendDeCaptura.Auto)
        => forcado != BackendDeCaptura.Auto
            ? forcado
            : Escolher(Ambiente.Desktops(), Ambiente.TipoDeSessao(), EstaInstalado, Ambiente.EhGnome() ? VersaoPrincipal(VersaoDoShell()) : null);

    private static bool EstaInstalado(string programa) => Executaveis.CaminhoDe(programa) != null;

    /// <summary>
    /// A versão do Shell do GNOME neste sistema, lida uma vez por processo.
    /// </summary>
    internal static string? VersaoDoShell() => VersaoDoShellLida.Value;

    /// <summary>
    /// Lazy caches a null as well, so a failed read is not retried within the process. Its default
    /// mode runs the read only once across threads.
    /// </summary>
    private static readonly Lazy<string?> VersaoDoShellLida = new(LerVersaoDoShell);

    private static string? LerVersaoDoShell()
    {
        var barramento = Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS");
        // Without a session bus there is no version, and ShellAceitaFerramentaDeFora treats that
        // as refusing.
        if (string.IsNullOrEmpty(barramento)) return null;
        try
        {
            using var conexao = new Connection(barramento);
            conexao.ConnectAsync().GetAwaiter().GetResult();
            var proxy = conexao.CreateProxy<IShellDoSistema>(ServicoDoShell, new ObjectPath(CaminhoDoShell));
            return proxy.GetAsync("ShellVersion").GetAwaiter().GetResult() as string;
        }
        catch (Exception)
        {
            return null; // o serviço recusa a consulta em algumas instalações: vale o sem-versão
        }
    }

    /// <summary>"49.0" → 49 — a versão principal, o que o corte por versão compara.</summary>
    internal static int? VersaoPrincipal(string? versao)
    {
        // Null, blank and non-numeric text give null. "48" with no dot gives 48, and "49.beta"
        // gives 49.
        if (string.IsNullOrWhiteSpace(versao)) return null;
        var texto = versao.Trim();
        var ponto = texto.IndexOf('.');
        return int.TryParse(ponto < 0 ? texto : texto[..ponto], out var principal) ? principal : null;
    }

    /// <summary>
    /// O anúncio de cada passo de <see cref="Capturar"/>: o que vai rodar e, quando a
    /// captura passa pelo portal, o motivo.
    /// </summary>
    internal static void Anunciar(BackendDeCaptura backend)
    {
        // For gnome-screenshot nothing goes to stdout here, only the warning that the capture is
        // expected to fail.
        if (backend == BackendDeCaptura.Gnome)
        {
            if (FerramentaDeForaRecusadaPeloShell())
            {
                Console.Error.WriteLine("Aviso: este Shell não autoriza o gnome-screenshot a abrir a seleção de área — a captura deve falhar. Use --captura portal.");
            }
            return;
        }
        Console.WriteLine($"Captura: {Nome(backend)} ({Ambiente.Descricao()})");
        if (backend == BackendDeCaptura.Portal)
        {
            Console.Error.WriteLine(MotivoDoPortal());
            if (FerramentaDeForaRecusadaPeloShell())
            {
                Console.Error.WriteLine("O GNOME guarda uma cópia dele na pasta de capturas do sistema — ela é apagada quando você salvar a do PinguPrint.");
            }
        }
    }

    /// <summary>
    /// A regra das 49, uma só: sessão GNOME que não é X11 e Shell que não aceita a
    /// ferramenta de fora. Lê do ambiente; o que tem que decidir sem um GNOME de
    /// verdade embaixo recebe os valores por parâmetro (<see cref="Escolher(IReadOnlyList{string}, string?, Func{string, bool}, int?)"/>).
    /// </summary>
    private static bool FerramentaDeForaRecusadaPeloShell()
        => Ambiente.EhGnome()
            && Ambiente.TipoDeSessao() != "x11"
            && !ShellAceitaFerramentaDeFora(VersaoPrincipal(VersaoDoShell()));

    /// <summary>
    /// Só uma versão conhecida abaixo do corte das 49 aceita a ferramenta de fora;
    /// sem versão, não.
    /// </summary>
    internal static bool ShellAceitaFerramentaDeFora(int? versaoPrincipal)
        => versaoPrincipal is not null && versaoPrincipal.Value < PrimeiraVersaoSemFerramentaDeFora;

    /// <summary>
    /// This is true outside GNOME, on X11, and on a known Shell below 49. On GNOME Wayland, version
    /// 48 gives true, while 49 or no version gives false.
    /// </summary>
    internal static bool SelecaoPropriaPodeFuncionar() => !FerramentaDeForaRecusadaPeloShell();

    internal static string QuemEscolheAArea() => SelecaoPropriaPodeFuncionar()
        ? "a seleção é a do PinguPrint (--system-ui usa a interface do sistema)"
        : "a seleção é a da interface do sistema (--selecao-propria usa a do PinguPrint)";

    /// <summary>
    /// O que se diz quando a captura passa pelo portal — sempre com nome de causa.
    /// </summary>
    private static string MotivoDoPortal()
    {
        if (!Ambiente.EhGnome())
        {
            return $"Aviso: sem ferramenta própria deste ambiente, a captura passa pelo xdg-desktop-portal — {QuemEscolheAArea()}.";
        }
        if (FerramentaDeForaRecusadaPeloShell())
        {
            var v = VersaoDoShell();
            return $"Aviso: o Shell do GNOME {v ?? "desta versão"} não autoriza o " +
                $"gnome-screenshot a abrir a seleção de área — a captura passa pelo portal, e {QuemEscolheAArea()}.";
        }
        return $"Aviso: o gnome-screenshot não está instalado — a captura passa pelo portal, e " +
            QuemEscolheAArea() + ".";
    }

    /// <summary>
    /// The portal cases test the Shell refusal before plain GNOME, so the message names the version
    /// rather than a missing tool.
    /// </summary>
    internal static string Explicar(BackendDeCaptura backend) => backend switch
    {
        BackendDeCaptura.Gnome => "o GNOME é o ambiente e o gnome-screenshot está instalado",
        BackendDeCaptura.Spectacle => "o Plasma é o ambiente e o spectacle está instalado",
        BackendDeCaptura.Grim => "não há ferramenta própria do ambiente e o grim está instalado",
        BackendDeCaptura.Maim => "sessão X11 sem ferramenta própria e o maim está instalado",
        _ when FerramentaDeForaRecusadaPeloShell()
            => $"o Shell do GNOME {VersaoDoShell() ?? "desta versão"} não autoriza o gnome-screenshot " +
                $"a abrir a seleção de área (instalá-lo não resolve): {QuemEscolheAArea()}",
        _ when Ambiente.EhGnome() => "o GNOME está sem o gnome-screenshot: " + QuemEscolheAArea(),
        _ when Ambiente.EhPlasma() => "o Plasma está sem o spectacle: " + QuemEscolheAArea(),
        _ => "nenhuma ferramenta própria deste ambiente foi encontrada",
    };

    /// <summary>
    /// Tudo de <see cref="Ferramentas"/> com o caminho achado (ou null) — para o
    /// diagnóstico mostrar o que basta instalar em cada ambiente.
    /// </summary>
    internal static IReadOnlyList<(string Nome, string? Caminho)> FerramentasConhecidas()
        => [.. Ferramentas.Select(nome => (nome, Executaveis.CaminhoDe(nome)))];

    /// <summary>
    /// O portal pode gravar uma cópia da captura na pasta de imagens do sistema,
    /// e o PinguPrint grava o resultado em outro arquivo — então a cópia sobra.
    /// Só some com o arquivo dentro da pasta Imagens do usuário e que não é o
    /// que foi salvo; qualquer outro caminho fica intacto.
    /// </summary>
    internal static void ApagarCopiaDoSistema(string? copiadaDe, string caminhoSalvo)
    {
        if (string.IsNullOrEmpty(copiadaDe) || !File.Exists(copiadaDe)) return;
        // This guards the saved result itself: if the portal's file is the destination, deleting
        // it would delete the capture.
        if (string.Equals(Path.GetFullPath(copiadaDe), Path.GetFullPath(caminhoSalvo), StringComparison.Ordinal)) return;
        var pasta = PastaDeImagens();
        // With no configured Pictures folder nothing is deleted, and a copy is removed only from
        // inside that folder.
        if (pasta is not { Length: > 0 } || !EstaDentro(copiadaDe, pasta)) return;
        try
        {
            File.Delete(copiadaDe);
        }
        catch (Exception)
        {
            // Limpeza best-effort: se não der para apagar, a cópia sobra na
            // pasta de capturas como antes.
        }
    }

    internal static bool EstaDentro(string arquivo, string pasta)
    {
        // The trailing separator keeps a sibling such as "/home/u/Pictures2/a.png" from matching
        // "/home/u/Pictures". The comparison is ordinal, so letter case must match.
        var prefixo = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(arquivo).StartsWith(prefixo, StringComparison.Ordinal);
    }

    private static string? PastaDeImagens()
    {
        var casa = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var configuracao = Path.Combine(casa, ".config", "user-dirs.dirs");
        // Without user-dirs.dirs there is no folder, and ApagarCopiaDoSistema deletes nothing.
        if (!File.Exists(configuracao)) return null;
        foreach (var linha in File.ReadLines(configuracao))
        {
            var texto = linha.Trim();
            // The first XDG_PICTURES_DIR line wins. A commented-out line never matches after Trim.
            if (!texto.StartsWith("XDG_PICTURES_DIR=", StringComparison.Ordinal)) continue;
            // For XDG_PICTURES_DIR="$HOME/Pictures", valor is $HOME/Pictures here and
            // /home/u/Pictures after the replacement below.
            var valor = texto["XDG_PICTURES_DIR=".Length..].Trim().Trim('"');
            // O xdg-user-dirs grava o caminho da casa como "$HOME/...", então o
            // $HOME de verdade tem que entrar na conta.
            valor = valor.Replace("$HOME", casa, StringComparison.Ordinal);
            // An empty value counts as unset.
            return valor.Length == 0 ? null : valor;
        }
        return null;
    }

    internal static ResultadoCaptura Capturar(BackendDeCaptura backend, string destino, bool apenasTelaInteira, out string? copiadaDe, string? janelaPai = null)
    {
        // Set first, so every non-portal path and every exception leaves copiadaDe null.
        copiadaDe = null;
        try
        {
            return backend switch
            {
                BackendDeCaptura.Gnome => CapturarComGnome(destino, apenasTelaInteira),
                BackendDeCaptura.Spectacle => CapturarComSpectacle(destino, apenasTelaInteira),
                BackendDeCaptura.Grim => CapturarComGrim(destino, apenasTelaInteira),
                BackendDeCaptura.Maim => CapturarComMaim(destino, apenasTelaInteira),
                _ => CapturarComPortal(destino, apenasTelaInteira, janelaPai, out copiadaDe),
            };
        }
        catch (Exception erro)
        {
            // Any exception, including a missing tool or no D-Bus session, ends here as Erro.
            Console.Error.WriteLine($"Não consegui capturar ({Nome(backend)}, {Ambiente.Descricao()}): {erro.Message}");
            Console.Error.WriteLine("Veja o que este ambiente oferece com: pinguprint --diagnostico");
            return ResultadoCaptura.Erro;
        }
    }

    /// <summary>
    /// A tela inteira pelo portal, sem interface e sem cair na interface do sistema
    /// — o que a seleção própria precisa para congelar as telas.
    /// </summary>
    internal static ResultadoCaptura CapturarTelaInteira(string destino, string janelaPai, out string? copiadaDe)
    {
        copiadaDe = null;
        try
        {
            // With aceitarInterfaceDoSistema false, a refused silent capture ends as Cancelado
            // instead of opening the system UI.
            return CapturarComPortal(destino, true, janelaPai, out copiadaDe, aceitarInterfaceDoSistema: false);
        }
        catch (Exception erro)
        {
            Console.Error.WriteLine("Não consegui capturar a tela inteira (portal, " + Ambiente.Descricao() + "): " + erro.Message);
            Console.Error.WriteLine("Veja o que este ambiente oferece com: pinguprint --diagnostico");
            return ResultadoCaptura.Erro;
        }
    }

    private static ResultadoCaptura CapturarComGnome(string destino, bool apenasTelaInteira)
    {
        var argumentos = new List<string>();
        if (!apenasTelaInteira) argumentos.Add("--area");
        argumentos.Add("--file");
        argumentos.Add(destino);
        var aviso = apenasTelaInteira
            ? "Capturando a tela inteira..."
            : "Arraste o mouse para desenhar a área desejada (Esc cancela).";
        return Rodar(BackendDeCaptura.Gnome, "gnome-screenshot", argumentos, destino, aviso);
    }

    private static ResultadoCaptura CapturarComSpectacle(string destino, bool apenasTelaInteira)
    {
        var argumentos = new List<string> { apenasTelaInteira ? "--fullscreen" : "--region", "--background", "--nonotify", "--output", destino };
        var aviso = apenasTelaInteira
            ? "Capturando a tela inteira..."
            : "Arraste o mouse para desenhar a área desejada (Esc cancela).";
        return Rodar(BackendDeCaptura.Spectacle, "spectacle", argumentos, destino, aviso);
    }

    private static ResultadoCaptura CapturarComGrim(string destino, bool apenasTelaInteira)
    {
        var argumentos = new List<string>();
        if (!apenasTelaInteira)
        {
            // The area comes from slurp before grim starts. A missing slurp throws, and Capturar
            // turns that into Erro.
            var slurp = Executaveis.CaminhoDe("slurp")
                ?? throw new InvalidOperationException("a seleção de área com o grim precisa do slurp (instale o pacote slurp).");
            Console.WriteLine("Arraste o mouse para desenhar a área desejada (Esc cancela).");
            var area = LerSaida(slurp);
            // When slurp prints nothing, as on Esc, it counts as a cancel and grim never runs.
            if (string.IsNullOrWhiteSpace(area))
            {
                Console.Error.WriteLine("Captura cancelada. Nada foi salvo.");
                return ResultadoCaptura.Cancelado;
            }
            argumentos.Add("-g");
            // Trim drops slurp's trailing newline so the geometry reaches grim as one argument.
            argumentos.Add(area.Trim());
        }
        else
        {
            Console.WriteLine("Capturando a tela inteira...");
        }
        argumentos.Add(destino);
        // No notice is passed here because both branches above already printed one.
        return Rodar(BackendDeCaptura.Grim, "grim", argumentos, destino, null);
    }

    private static ResultadoCaptura CapturarComMaim(string destino, bool apenasTelaInteira)
    {
        var argumentos = new List<string>();
        if (!apenasTelaInteira) argumentos.Add("--select");
        argumentos.Add(destino);
        var aviso = apenasTelaInteira
            ? "Capturando a tela inteira..."
            : "Arraste o mouse para desenhar a área desejada (Esc cancela).";
        return Rodar(BackendDeCaptura.Maim, "maim", argumentos, destino, aviso);
    }

    /// <summary>
    /// Roda uma ferramenta de captura e traduz o jeito de cada uma dizer "cancelei":
    /// saída com código 0 e sem arquivo.
    /// </summary>
    private static ResultadoCaptura Rodar(BackendDeCaptura backend, string programa, IEnumerable<string> argumentos, string destino, string? aviso)
    {
        var caminho = CaminhoDe(backend) ?? throw new InvalidOperationException($"o {programa} não está instalado.");
        if (aviso != null) Console.WriteLine(aviso);
        // ArgumentList passes each argument separately, so a destination with spaces needs no
        // quoting.
        var info = new ProcessStartInfo(caminho) { UseShellExecute = false };
        foreach (var argumento in argumentos) info.ArgumentList.Add(argumento);
        using var processo = Process.Start(info) ?? throw new InvalidOperationException($"não consegui executar {caminho}");
        processo.WaitForExit();
        // The file decides first, so a tool that saved and still exited non-zero counts as saved.
        if (File.Exists(destino)) return ResultadoCaptura.Salvo;
        if (processo.ExitCode == 0)
        {
            Console.Error.WriteLine("Captura cancelada. Nada foi salvo.");
            return ResultadoCaptura.Cancelado;
        }
        Console.Error.WriteLine($"A captura falhou ({programa} saiu com o código {processo.ExitCode}). Nada foi salvo.");
        return ResultadoCaptura.Erro;
    }

    /// <summary>Roda um programa que responde com uma linha na saída (o slurp devolve a área escolhida).</summary>
    private static string LerSaida(string programa)
    {
        var info = new ProcessStartInfo(programa) { UseShellExecute = false, RedirectStandardOutput = true };
        using var processo = Process.Start(info) ?? throw new InvalidOperationException($"não consegui executar {programa}");
        // Output is read to the end before waiting, so a full pipe cannot stall the child while
        // the parent waits.
        var texto = processo.StandardOutput.ReadToEnd();
        processo.WaitForExit();
        return texto;
    }

    /// <summary>
    /// O caminho de objeto do pedido, formado pelo nome único da conexão e pelo token do pedido
    /// (ambos os lados precisam calcular o mesmo). Sem nome único, null: o caminho só se conhece
    /// na resposta do pedido.
    /// </summary>
    internal static string? CaminhoDoPedido(string nomeUnico, string token)
    {
        string nomeBruto = nomeUnico ?? "";
        // The unique name ":1.42" with token "t" gives
        // "/org/freedesktop/portal/desktop/request/1_42/t". A null name, or ":" alone, gives null.
        var emissor = nomeBruto.TrimStart(':').Replace('.', '_');
        return emissor.Length == 0 ? null : $"/org/freedesktop/portal/desktop/request/{emissor}/{token}";
    }

    /// <summary>
    /// A área vai direto à interface do sistema. A tela inteira tenta sem interface, com algumas
    /// tentativas; sem autorização, abre a interface do sistema — a não ser que ela não seja aceita.
    /// </summary>
    private static ResultadoCaptura CapturarComPortal(string destino, bool apenasTelaInteira, string? janelaPai, out string? copiadaDe, bool aceitarInterfaceDoSistema = true)
    {
        copiadaDe = null;
        if (!apenasTelaInteira)
        {
            // Area selection is always interactive: one request and no retry.
            return PedirCapturaAoPortal(destino, apenasTelaInteira: false, janelaPai, out copiadaDe, anunciarCancelamento: true);
        }

        for (var tentativa = 1; ; tentativa++)
        {
            // Only Cancelado leads to another try. Salvo and Erro, including a timeout, return at
            // once.
            var resultado = PedirCapturaAoPortal(destino, apenasTelaInteira: true, janelaPai, out var copiada, anunciarCancelamento: false);
            if (resultado != ResultadoCaptura.Cancelado)
            {
                copiadaDe = copiada;
                return resultado;
            }
            // There is no sleep after the last try.
            if (tentativa >= TentativasDaCapturaSilenciosa) break;
            Thread.Sleep(IntervaloEntreTentativas);
        }

        if (!aceitarInterfaceDoSistema)
        {
            Console.Error.WriteLine("A captura silenciosa da tela inteira não foi autorizada pelo sistema — sem ela a seleção do PinguPrint não tem como congelar as telas.");
            Console.Error.WriteLine("Use o comando sem --selecao-propria (e a opção correspondente desmarcada nas Configurações): a área passa a ser escolhida na interface de captura do sistema, que é quem o GNOME autoriza quando o programa é disparado pelo atalho.");
            return ResultadoCaptura.Cancelado;
        }
        Console.Error.WriteLine("A captura sem interface não foi autorizada pelo sistema — a interface de captura do sistema vai abrir (para a tela inteira, escolha Tela nela).");
        Console.Error.WriteLine("Isso acontece quando o programa é disparado pelo atalho ou pelo ícone do menu: o GNOME só autoriza a captura sem interface ao aplicativo que ele reconhece em foco, e o pedido de autorização que ele abre nesse caso não chega ao fim. Sair e entrar de novo na sessão não muda isso.");
        // apenasTelaInteira: false opens the interactive UI, where the user picks the whole
        // screen.
        return PedirCapturaAoPortal(destino, apenasTelaInteira: false, janelaPai, out copiadaDe, anunciarCancelamento: true);
    }

    private static ResultadoCaptura PedirCapturaAoPortal(string destino, bool apenasTelaInteira, string? janelaPai, out string? copiadaDe,
        bool anunciarCancelamento = true)
    {
        copiadaDe = null;
        var enderecoDoBarramento = Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS")
            ?? throw new InvalidOperationException("a sessão não tem barramento D-Bus (DBUS_SESSION_BUS_ADDRESS).");
        using var conexao = new Connection(enderecoDoBarramento);
        // The returned value is used as the connection's unique name for CaminhoDoPedido.
        var nomeUnico = Editor.BarramentoDaSessao.Conectar(conexao);

        var portal = conexao.CreateProxy<IScreenshotPortal>(PortalService, PortalPath);

        // O Response é assinado antes do pedido, com o caminho calculado de
        // antemão: assinar depois do retorno deixaria o resultado chegar antes
        // da assinatura. O token do pedido é o mesmo no Call e no sinal.
        var token = "pinguprint_" + Guid.NewGuid().ToString("N");
        var caminho = CaminhoDoPedido(nomeUnico, token);

        var concluido = new TaskCompletionSource<(uint Codigo, IDictionary<string, object> Resultados)>();
        var assinaturas = new List<IDisposable>();
        try
        {
            // With no predicted path, the response is watched only on the handle the call returns.
            if (caminho != null) assinaturas.Add(Assinar(conexao, caminho, concluido));

            var opcoes = new Dictionary<string, object>
            {
                ["handle_token"] = token,
                ["interactive"] = !apenasTelaInteira,
            };
            Console.WriteLine(apenasTelaInteira
                ? "Capturando a tela inteira pela interface do sistema..."
                : FerramentaDeForaRecusadaPeloShell()
                    ? "A interface de captura do GNOME vai abrir: escolha a área lá e confirme (Enter ou o botão de capturar) — o editor de anotações abre em seguida."
                    : "A interface de captura do sistema vai abrir (Esc cancela lá dentro).");
            var pedida = portal.ScreenshotAsync(janelaPai ?? string.Empty, opcoes).GetAwaiter().GetResult();
            var idDoPedido = pedida.ToString();
            // When the portal returns a handle other than the predicted one, that handle is
            // watched too. TrySetResult keeps only the first response, so both subscriptions can
            // coexist.
            if (idDoPedido != caminho) assinaturas.Add(Assinar(conexao, idDoPedido, concluido));

            // Sem interface o prazo é curto; com interface, o usuário tem 3 minutos
            // para escolher.
            var prazo = apenasTelaInteira ? PrazoDireto : PrazoInterativo;
            // On timeout the result is Erro, which also stops the silent retries instead of
            // waiting another 30 s each.
            if (!concluido.Task.Wait(prazo))
            {
                Console.Error.WriteLine($"A interface de captura não respondeu em {prazo.TotalSeconds:0} segundos " +
                    $"({Ambiente.Descricao()}). Nada foi salvo.");
                Console.Error.WriteLine("Se este ambiente tem ferramenta própria de captura, use --captura <ferramenta> (veja as opções com: pinguprint --diagnostico).");
                return ResultadoCaptura.Erro;
            }

            var (codigo, resultados) = concluido.Task.Result;
            // O portal responde com: 0 = pronto, 1 = cancelado pelo usuário, 2 = encerrado de outra forma. Qualquer outro é erro.
            if (codigo != 0)
            {
                // Both 1 and 2 count as a cancel, so in silent mode a denied capture is retried
                // and then falls back.
                var cancelou = codigo is 1 or 2;
                // Silent attempts stay quiet because the caller may still retry or fall back.
                if (anunciarCancelamento)
                    Console.Error.WriteLine(cancelou
                        ? "Captura cancelada. Nada foi salvo."
                        : $"A captura falhou (o portal respondeu {codigo}). Nada foi salvo.");
                return cancelou ? ResultadoCaptura.Cancelado : ResultadoCaptura.Erro;
            }
            // A missing or non-string uri is an error even though the portal reported success.
            if (!resultados.TryGetValue("uri", out var uriObjeto) || uriObjeto is not string uri)
            {
                Console.Error.WriteLine("A interface de captura não devolveu o arquivo da captura.");
                return ResultadoCaptura.Erro;
            }
            var origem = Path.GetFullPath(new Uri(uri).LocalPath);
            // When the paths match there is nothing to copy. copiadaDe stays null, so
            // ApagarCopiaDoSistema leaves the file alone.
            if (string.Equals(origem, destino, StringComparison.Ordinal)) return ResultadoCaptura.Salvo;
            var pasta = Path.GetDirectoryName(destino);
            if (!string.IsNullOrEmpty(pasta)) Directory.CreateDirectory(pasta);
            // overwrite: true replaces an existing destination. copiadaDe is set only after the
            // copy succeeds, so a failed copy never leads to deleting the source.
            File.Copy(origem, destino, overwrite: true);
            copiadaDe = origem;
            return ResultadoCaptura.Salvo;
        }
        finally
        {
            // The subscriptions are dropped on every exit, including timeout and exceptions,
            // before the connection itself is disposed.
            foreach (var assinatura in assinaturas) assinatura.Dispose();
        }
    }

    /// <summary>
    /// Waits until the watch is set up, so a subscription made before the call is already live when
    /// the call goes out.
    /// </summary>
    private static IDisposable Assinar(Connection conexao, string caminho, TaskCompletionSource<(uint Codigo, IDictionary<string, object> Resultados)> destino)
        => conexao.CreateProxy<IRequestPortal>(PortalService, new ObjectPath(caminho))
            .WatchResponseAsync(resultado => destino.TrySetResult(resultado), null)
            .GetAwaiter().GetResult();


    private static readonly TimeSpan PrazoInterativo = TimeSpan.FromMinutes(3);
    private static readonly TimeSpan PrazoDireto = TimeSpan.FromSeconds(30);

    private static readonly TimeSpan IntervaloEntreTentativas = TimeSpan.FromMilliseconds(500);
}
