/*
 * Runs one command-line invocation and returns its exit code. Main looks for standalone modes
 * first (help, font test, export check, tray, update check, integration, diagnostics) and returns
 * as soon as one matches. Otherwise it merges flags with the saved configuration and fixes the
 * destination file. It then takes one of three paths: its own area selection window, capture
 * straight to disk, or capture followed by the annotation editor. Each capture is written to a
 * uniquely named temporary file beside the destination, which is moved into place or deleted once
 * the outcome is known.
 */
using PinguPrint.Editor;

namespace PinguPrint;

internal static class Program
{
    /// <summary>
    /// These options take the following argument as their value. PrimeiroCaminho skips that value
    /// so it is not mistaken for the output path.
    /// </summary>
    private static readonly string[] OpcoesComValor = ["--captura"];

    private static int Main(string[] args)
    {
        // Help is checked before anything else, so "--help" wins even when other modes are also
        // given.
        if (args.Contains("--help") || args.Contains("-h"))
        {
            MostrarAjuda();
            return 0;
        }

        if (args.Contains(FontesDoSistema.ModoTeste))
            return FontesDoSistema.ExecutarTeste();

        if (args.Contains("--verificar-exportacao"))
            return EditorApp.Verificar(Path.GetTempPath());

        // Runs for every path from here on, but not for help, the font test or the export check,
        // which return above.
        MigracaoDoNome.Executar();

        if (args.Contains("--residente"))
            return EditorApp.ManterNaBandeja(args.Contains("--x11") || Configuracao.Carregar().UsarX11);

        // Lê a situação e puxa o texto antes de imprimir qualquer coisa: o log
        // do terminal tem que aparecer inteiro, não puxado aos pedaços pela
        // internet.
        if (args.Contains("--verificar-atualizacao"))
        {
            int posicao = Array.IndexOf(args, "--verificar-atualizacao");

            // The address is the argument right after the flag, unless that argument starts with
            // '-'. For example, "--verificar-atualizacao --x11" falls back to the configured
            // address.
            string? endereco = args.Length > posicao + 1 && !args[posicao + 1].StartsWith('-')
                ? args[posicao + 1]
                : null;

            endereco ??= Configuracao.Carregar().EnderecoDeAtualizacao;

            ResultadoDaAtualizacao resultado = VerificadorDeAtualizacao.VerificarAsync(endereco).GetAwaiter().GetResult();

            Console.WriteLine(resultado.Detalhe);

            if (!string.IsNullOrEmpty(resultado.Endereco))
                Console.WriteLine("  " + resultado.Endereco);

            // Any result other than up to date or newer version available, including a failure,
            // gives exit code 2.
            return resultado.Situacao switch
            {
                SituacaoDaAtualizacao.EmDia => 0,
                SituacaoDaAtualizacao.HaVersaoNova => 1,
                _ => 2,
            };
        }

        if (args.Contains("--integrar"))
            return EditorApp.Integrar(forcar: args.Contains("--forcar"));

        if (args.Contains("--diagnostico"))
            return Diagnostico.Executar();

        Configuracao configuracao = Configuracao.Carregar();

        // The configured full-screen default is ignored when "--area" is given, but "--full" or
        // "-f" always forces full screen.
        bool telaInteira = args.Contains("--full") || args.Contains("-f")
            || (configuracao.TelaInteira && !args.Contains("--area"));

        // "--selecao-propria" overrides everything else. Without it, the system UI is used when
        // asked for on the command line or in the configuration, or when the app's own selection
        // cannot work here.
        bool usarInterfaceDoSistema = !args.Contains("--selecao-propria")
            && (args.Contains("--system-ui")
                || configuracao.UsarInterfaceDoSistema
                || !CapturaDeTela.SelecaoPropriaPodeFuncionar());

        // With the usual precedence this reads (not "--sem-editor" and configured) or
        // "--com-editor". So "--sem-editor --com-editor" still opens the editor, and the next line
        // treats the sound the same way.
        bool abrirEditor = !args.Contains("--sem-editor") && configuracao.AbrirEditor || args.Contains("--com-editor");
        bool tocarSom = !args.Contains("--sem-som") && configuracao.Som || args.Contains("--com-som");

        bool usarX11 = args.Contains("--x11") || configuracao.UsarX11;

        // For example, "--captura grim out.png" gives "out.png". With "--full saida.png", the name
        // after --full is taken as the path, because --full is not in OpcoesComValor.
        string? caminho = PrimeiroCaminho(args);

        // Uma opção mal escrita para o aplicativo inteiro.
        BackendDeCaptura forcado = BackendDeCaptura.Auto;

        if (args.Contains("--captura"))
        {
            // A missing value or an unknown name ends the run with exit code 1 before anything is
            // captured.
            string? nome = ValorDaOpcao(args, "--captura");

            if (nome is null || CapturaDeTela.Ler(nome) is not { } escolhida)
            {
                Console.Error.WriteLine(nome is null
                    ? $"--captura precisa do nome da ferramenta ({string.Join(", ", CapturaDeTela.Nomes)})."
                    : $"Não conheço a ferramenta de captura \"{nome}\" ({string.Join(", ", CapturaDeTela.Nomes)}).");

                return 1;
            }

            forcado = escolhida;
        }

        // Um caminho pedido pela linha de comando é conferido sem pedir conta
        // ao usuário: quem digita o caminho já decidiu, e a resposta errada nesse
        // caso é apagar um arquivo que não queria apagar.
        string destino = caminho is not null
            ? Path.GetFullPath(caminho)
            : Path.Combine(configuracao.PastaDeSalvamento, $"pinguprint-{DateTime.Now:yyyyMMdd-HHmmss}.png");

        // The check runs before any capture, so a refused destination never costs the user a
        // screenshot. An existing non-PNG file at that path stops the run.
        if (!ArquivoPng.PodeGravar(destino))
        {
            Console.Error.WriteLine(
                $"Recusando sobrescrever \"{destino}\": o arquivo já existe e não é uma imagem PNG.");

            return 1;
        }

        // "--system-ui" always forces the portal backend, whatever "--captura" asked for.
        BackendDeCaptura backend = CapturaDeTela.Escolher(
            args.Contains("--system-ui") ? BackendDeCaptura.Portal : forcado);

        // The folder is created before any capture so the temporary file beside the destination
        // can be written.
        string? pasta = Path.GetDirectoryName(destino);

        if (!string.IsNullOrEmpty(pasta))
            Directory.CreateDirectory(pasta);

        // The app's own selection window is used only for a portal capture of an area without the
        // system UI. Every other combination goes through CapturaDeTela.Capturar below.
        if (backend == BackendDeCaptura.Portal && !telaInteira && !usarInterfaceDoSistema)
        {
            // Sem a interface do sistema, a área é escolhida por nossa conta: em
            // uma janela por monitor. No GNOME 49 e nos Shells seguintes o
            // mutter não deixa congelar a tela antes de desenhar uma janela, e
            // aí a interface do sistema é que escolhe.
            Console.WriteLine("Captura: seleção própria (" + Ambiente.Descricao() + ")");

            // The GUID makes the temporary name unique, so two runs aimed at the same destination
            // do not share a temporary file.
            string temporarioDaTela = destino + ".parcial-tela-" + Guid.NewGuid().ToString("N") + ".png";

            try
            {
                EditorApp.AbrirSelecao(temporarioDaTela, destino, abrirEditor, usarX11);
            }
            finally
            {
                ApagarTemporario(temporarioDaTela);
            }

            // The result comes from a static flag on EditorWindow that the selection and editor
            // set, not from a return value.
            return EditorWindow.ImagemEntregue ? 0 : 1;
        }

        CapturaDeTela.Anunciar(backend);

        // The temporary file lives beside the destination, so the final Mover only has to rename
        // it within the same folder.
        string temporario = destino + ".parcial-" + Guid.NewGuid().ToString("N") + ".png";

        // O som é da abertura da seleção: uma captura da tela inteira (com
        // --full) não o toca.
        if (!telaInteira && tocarSom)
            Sons.TocarAbertura();

        // Any result other than Salvo ends the run with exit code 1.
        if (CapturaDeTela.Capturar(backend, temporario, telaInteira, out string? copiaSistema) != ResultadoCaptura.Salvo)
            return 1;

        if (!abrirEditor)
        {
            // Without the editor, the capture is moved into place. Only then is the system's own
            // copy removed, so one copy always exists.
            Mover(temporario, destino);
            CapturaDeTela.ApagarCopiaDoSistema(copiaSistema, destino);

            Console.WriteLine("Captura salva em: " + destino);

            return 0;
        }

        // O editor monta o gerenciador de fontes antes de abrir a janela, e é
        // esse passo que fica pendurado quando o cache do fontconfig está
        // inconsistente. O FontesDoSistema confere e corrige primeiro; se nem
        // assim sai inteiro, a captura é salva sem o editor.
        Console.WriteLine("Abrindo o editor de anotações...");

        // The font check runs before the editor because the editor needs the font manager, and
        // this is the step that can hang.
        ResultadoDasFontes fontes = FontesDoSistema.ConferirECorrigir();

        if (fontes.Situacao == SituacaoDasFontes.Travado)
        {
            // A captura sai mesmo assim, como sairia sem editor.
            Mover(temporario, destino);
            CapturaDeTela.ApagarCopiaDoSistema(copiaSistema, destino);
            Console.Error.WriteLine(FontesDoSistema.Motivo);
            if (fontes.Detalhe is { Length: > 0 } motivo) Console.Error.WriteLine(motivo);
            Console.Error.WriteLine("A captura ficou em: " + destino);

            // The desktop notification is sent only when stderr is redirected, in addition to the
            // messages written there.
            if (Console.IsErrorRedirected)
                NotificadorDoSistema.Avisar("PinguPrint", FontesDoSistema.Resumo);

            return 1;
        }

        bool salvou;

        try
        {
            // A throwing editor skips ApagarTemporario on purpose. The capture stays in the
            // temporary file and its path is printed, so nothing is lost.
            salvou = EditorApp.Abrir(temporario, destino, usarX11);
        }
        catch (Exception excecao)
        {
            Console.Error.WriteLine("Não foi possível abrir o editor: " + excecao.Message);
            Console.Error.WriteLine("A captura ficou em: " + temporario);

            return 1;
        }

        // The temporary file is deleted whether the editor saved or was dismissed. Without a save
        // nothing is kept, as the message below says.
        ApagarTemporario(temporario);

        if (!salvou)
        {
            Console.Error.WriteLine("Edição descartada. Nada foi salvo.");
            return 1;
        }

        // The system's copy is removed only after the editor confirmed a save to the destination.
        CapturaDeTela.ApagarCopiaDoSistema(copiaSistema, destino);

        return 0;
    }

    /// <summary>
    /// Creates the destination folder if needed, then replaces any existing file at the
    /// destination.
    /// </summary>
    private static void Mover(string origem, string destino)
    {
        string? pasta = Path.GetDirectoryName(destino);

        if (!string.IsNullOrEmpty(pasta))
            Directory.CreateDirectory(pasta);

        File.Move(origem, destino, overwrite: true);
    }

    /// <summary>
    /// Every exception is swallowed, so cleanup never changes the exit code or hides an earlier
    /// error. A null path or a missing file does nothing.
    /// </summary>
    private static void ApagarTemporario(string? caminho)
    {
        try
        {
            if (caminho is not null && File.Exists(caminho))
                File.Delete(caminho);
        }
        catch
        {
            // Não vale a pena incomodar o usuário por uma falha ao apagar o
            // temporário.
        }
    }

    /// <summary>
    /// Returns the first argument that does not start with '-', or null if there is none. The value
    /// after each option in OpcoesComValor is skipped, so "--captura maim" is never read as a path.
    /// </summary>
    private static string? PrimeiroCaminho(string[] argumentos)
    {
        for (int i = 0; i < argumentos.Length; i++)
        {
            if (argumentos[i].StartsWith('-'))
            {
                // Algumas opções trazem um valor separado.
                if (OpcoesComValor.Contains(argumentos[i]))
                    i++;

                continue;
            }

            return argumentos[i];
        }

        return null;
    }

    /// <summary>
    /// Looks only at the first occurrence of the option. It returns null when the option is absent,
    /// is the last argument, or is followed by another option, as in "--captura --full".
    /// </summary>
    private static string? ValorDaOpcao(string[] argumentos, string opcao)
    {
        int i = Array.IndexOf(argumentos, opcao);

        if (i < 0 || i + 1 >= argumentos.Length)
            return null;

        string valor = argumentos[i + 1];

        return valor.StartsWith('-') ? null : valor;
    }

    /// <summary>
    /// The exit codes and options listed here are the ones Main and the update check above act on.
    /// </summary>
    private static void MostrarAjuda()
    {
        Console.WriteLine("""
            PinguPrint — captura de tela com anotações em Linux.

            Uso:
              pinguprint [opções] [saida.png]

            Sem opções, desenha a área com o mouse, abre o editor de anotações e
            salva em ~/Pictures/pinguprint-<data>.png. Com um caminho, salva no
            lugar indicado.

            A ferramenta de captura é escolhida pelo ambiente: gnome-screenshot no
            GNOME (até o GNOME 48), spectacle no KDE Plasma, grim (com slurp) em
            Wayland sem ferramenta própria, maim em X11 sem ferramenta própria.
            Onde não há ferramenta própria, a captura passa pelo
            xdg-desktop-portal, e quem escolhe a área depende da versão do Shell:
            no GNOME 49 em diante é a interface do sistema (a mesma da tecla
            Print Screen), que traz os gráficos dela e exige confirmar, e nos
            outros é a do PinguPrint — a tela congelada, uma janela por monitor
            (cada tela com a escala e a resolução dela), arrastando e soltando
            sem confirmar. A interface do sistema é a única que deixa selecionar
            uma área que atravessa dois monitores. A escolha também fica nas
            Configurações (na bandeja), e o comando "pinguprint --diagnostico"
            diz o que vale aqui e por quê.

            Opções:
              --full [saida]    captura a tela inteira, sem seleção
              --sem-editor      salva a captura direto, sem abrir o editor
              --captura <ferramenta>
                                força a ferramenta de captura: auto (o
                                padrão), gnome, spectacle, grim, maim ou
                                portal
              --system-ui       escolhe a área na interface de captura do
                                sistema (traz os gráficos dela e exige
                                confirmar; é a única que seleciona uma área
                                que atravessa dois monitores)
              --selecao-propria escolhe a área na janela do próprio PinguPrint
                                (uma por monitor, arrasta e solta sem
                                confirmar) — o padrão fora do GNOME 49 em
                                diante, onde o sistema não deixa congelar a
                                tela antes de desenhar a janela
              --diagnostico     mostra o ambiente, a captura escolhida e o que
                                está instalado nesta máquina
              --sem-som         dispara sem o som de aviso da abertura
              --x11             abre a janela do editor como cliente X11
                                (XWayland), que é o que faz a barra de tarefas
                                usar o ícone do aplicativo
              --residente       fica na bandeja com o menu do aplicativo
                                (Capturar, Configurações, Verificar atualização,
                                Alterações, Sobre e Sair) — é o que a entrada do
                                menu de aplicativos dispara; as capturas que
                                saem do menu rodam em processos próprios

            As escolhas acima também podem ficar guardadas em
            ~/.config/pinguprint/config.json (a janela Configurações, na
            bandeja, escreve esse arquivo). A linha de comando manda mais:
              --com-editor      abre o editor mesmo com o padrão desligado
              --area            pede a seleção de área mesmo com o padrão de
                                tela inteira ligado
              --com-som         toca o som mesmo com o padrão desligado

            Na seleção: arraste o mouse para desenhar a área e solte para
            capturar; Esc cancela.
            No editor: Esc (ou Descartar) fecha sem gravar nada; Ctrl+Shift+C
            copia a imagem para a área de transferência e fecha, também sem
            gravar arquivo.

            Autoverificação da exportação (não captura nada, devolve 0 se passar):
              pinguprint --verificar-exportacao

            Conferência do gerenciador de fontes que o editor monta antes de
            abrir a janela (é o passo que fica pendurado quando o cache do
            fontconfig está inconsistente; o conserto é rodar "fc-cache -f").
            Quando há problema, o processo não termina — por isso quem a usa com
            prazo é o aplicativo e o --diagnostico:
              pinguprint --teste-fontes

            Verificação de atualização pelo terminal:
              pinguprint --verificar-atualizacao [endereço]
            (0 em dia, 1 há versão nova, 2 falhou ou sem fonte configurada)

            Integração com o ambiente (fixa o ícone no dock, põe --x11 nos
            atalhos de teclado que chamam o aplicativo e remove entradas antigas
            em ~/.local/share/applications, que mascaram a do pacote). É o que a
            entrada de autostart do pacote dispara uma vez por versão; rodar à
            mão só relata o que fez:
              pinguprint --integrar          0 em dia ou feito, 1 sem entrada instalada
              pinguprint --integrar --forcar refaz mesmo com a versão em dia

            Equivalente usando o SDK, sem publicar:
              dotnet run -- [opções]
            """);
    }
}
