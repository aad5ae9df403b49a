using System;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace PinguPrint.Editor;

// O modo residente: ícone na bandeja do sistema e processo que fica, disparando capturas
// pelo menu.
internal static class Residente
{
    private static IBandejaDoSistema? _bandeja;
    private static InstanciaUnica? _trava;
    private static bool _usarX11;

    internal static void Iniciar(IClassicDesktopStyleApplicationLifetime aplicacao, bool usarX11)
    {
        // As capturas disparadas pela bandeja usam o mesmo protocolo deste processo. A trava
        // garante uma só instância na bandeja.
        _usarX11 = usarX11;
        // Null means another process holds the tray lock. Exiting with 0 treats that as a normal
        // outcome, not an error.
        _trava = InstanciaUnica.Tentar("bandeja");
        if (_trava is null)
        {
            Console.Error.WriteLine("O PinguPrint já está na bandeja.");
            Dispatcher.UIThread.Post(() => aplicacao.Shutdown(0));
            return;
        }

        // A bandeja é montada na thread da interface.
        _ = Dispatcher.UIThread.InvokeAsync(async () => await PrepararAsync(aplicacao));
    }

    private static async Task PrepararAsync(IClassicDesktopStyleApplicationLifetime aplicacao)
    {
        // Sem o serviço de itens de status a bandeja não aparece: sai dizendo onde ativar.
        if (!await BarramentoDaSessao.ExisteAsync(BandejaDoSistema.ServicoDoWatcher))
        {
            Console.Error.WriteLine(
                "Esta sessão não tem bandeja: o serviço org.kde.StatusNotifierWatcher não respondeu. "
                + "No GNOME ele vem da extensão de indicadores de aplicativos (no Zorin, zorin-appindicator) — ative-a e tente de novo.");
            Desistir(aplicacao, 1);
            return;
        }

        var aplicacaoAvalonia = Avalonia.Application.Current;
        if (aplicacaoAvalonia is null)
        {
            Desistir(aplicacao, 1);
            return;
        }

        _bandeja = new BandejaDoSistema(
            Capturar,
            JanelaConfiguracoes.Abrir,
            VerificarAtualizacao,
            JanelaAlteracoes.Abrir,
            JanelaSobre.Abrir,
            JanelaDesinstalar.Abrir,
            Sair);

        _bandeja.Mostrar(aplicacaoAvalonia);
        Console.WriteLine("PinguPrint na bandeja (botão direito no ícone para o menu).");
    }

    // Dispara a captura num processo à parte, com --x11 quando a sessão usa X11.
    private static void Capturar()
    {
        var aplicacao = Executaveis.CaminhoDoAplicativo();
        // The capture runs in another process. A failure to start it is only logged, and the tray
        // stays up.
        var erro = _usarX11
            ? Executaveis.Iniciar(aplicacao, "--x11")
            : Executaveis.Iniciar(aplicacao);
        if (erro is not null)
        {
            Console.Error.WriteLine($"Não consegui disparar a captura: {erro}");
        }
    }

    // Libera a trava antes de encerrar o processo.
    private static void Sair()
    {
        // Environment.Exit ends the process at once, so the lock is released first.
        _trava?.Dispose();
        Environment.Exit(0);
    }

    private static void Desistir(IClassicDesktopStyleApplicationLifetime aplicacao, int codigo)
    {
        _trava?.Dispose();
        // Cleared after disposing, so a later Sair finds nothing left to dispose.
        _trava = null;
        aplicacao.Shutdown(codigo);
    }

    // Consulta se há atualização e avisa por notificação; sem notificação, abre a janela Sobre.
    private static void VerificarAtualizacao() => _ = VerificarEAvisarAsync(Configuracao.Carregar());

    private static async Task VerificarEAvisarAsync(Configuracao configuracao)
    {
        var resultado = await VerificadorDeAtualizacao.VerificarAsync(configuracao.EnderecoDeAtualizacao);
        // True means the notice was shown. Otherwise the About window is the fallback.
        if (NotificadorDoSistema.Avisar("PinguPrint", resultado.Detalhe))
        {
            return;
        }

        JanelaSobre.Abrir();
    }
}
