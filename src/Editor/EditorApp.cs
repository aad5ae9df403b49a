/*
 * Starts the Avalonia app in one of several modes by passing an argument array that
 * EditorApplication reads at startup. Each call then returns either a static result set by the
 * editor window or the exit code the desktop lifetime ends with. Integrar runs only the system
 * integration and prints its outcome.
 */
using Avalonia;
using Avalonia.X11;

namespace PinguPrint.Editor;

internal static class EditorApp
{
    internal static bool Abrir(string arquivoOrigem, string destino, bool usarX11 = false)
    {
        CriarConstrutor(usarX11)
            .StartWithClassicDesktopLifetime([arquivoOrigem, destino]);
        // Read only after the desktop lifetime has returned, so it holds whatever the editor
        // window left there before closing.
        return EditorWindow.ImagemEntregue;
    }

    internal static bool AbrirSelecao(
        string arquivoDaTela,
        string destino,
        bool abrirEditor,
        bool usarX11)
    {
        var monitores = Monitores.Ler();
        // With more than one monitor the X11 backend is requested even if the caller did not ask
        // for it. Any fourth argument other than ComEditor means the editor is not opened.
        CriarConstrutor(usarX11 || monitores.Count > 1)
            .StartWithClassicDesktopLifetime([EditorApplication.ModoSelecao, arquivoDaTela, destino, abrirEditor ? EditorApplication.ComEditor : "--sem-editor"]);
        return EditorWindow.ImagemEntregue;
    }

    internal static int Verificar(string pasta)
    {
        return CriarConstrutor(false)
            .StartWithClassicDesktopLifetime([EditorApplication.ModoVerificacao, pasta]);
    }

    internal static int Integrar(bool forcar)
    {
        var resultado = IntegracaoDoSistema.Executar(forcar);
        var versao = VerificadorDeAtualizacao.VersaoAtual();
        if (!resultado.Feita)
        {
            Console.WriteLine("Integração em dia (versão " + versao + ").");
            return 0;
        }
        foreach (var acao in resultado.Acoes)
        {
            Console.WriteLine(acao);
        }
        foreach (var acao in MigracaoDoNome.UltimasAcoes)
        {
            Console.WriteLine("Migração: " + acao);
        }
        foreach (var aviso in resultado.Avisos)
        {
            Console.Error.WriteLine("Aviso: " + aviso);
        }
        if (resultado.EntradaEncontrada)
        {
            Console.WriteLine("Integração concluída (versão " + versao + ").");
        }
        if (resultado.EntradaEncontrada)
        {
            var ajuda = IntegracaoDoSistema.AjudaDoAmbiente();
            if (ajuda != null)
            {
                Console.WriteLine($"Observação ({Ambiente.NomeDoDesktop()}): {ajuda}.");
            }
        }
        // Exit code 1 only when integration ran but found no entry; having nothing to do counts as
        // success.
        return resultado.EntradaEncontrada ? 0 : 1;
    }

    internal static int ManterNaBandeja(bool usarX11)
    {
        var diagnostico = FontesDoSistema.ConferirECorrigir();
        if (diagnostico.Situacao == SituacaoDasFontes.Travado)
        {
            Console.Error.WriteLine(FontesDoSistema.Motivo);
            if (!string.IsNullOrEmpty(diagnostico.Detalhe))
            {
                Console.Error.WriteLine(diagnostico.Detalhe);
            }
            // With stderr redirected the messages above may go unseen, so a desktop notification
            // carries the summary as well.
            if (Console.IsErrorRedirected)
            {
                NotificadorDoSistema.Avisar("PinguPrint", FontesDoSistema.Resumo);
            }
            return 1;
        }
        // Set before starting because EditorApplication reads this static when it launches
        // resident mode.
        EditorApplication.UsarX11 = usarX11;
        return CriarConstrutor(usarX11)
            .StartWithClassicDesktopLifetime([EditorApplication.ModoResidente]);
    }

    private static AppBuilder CriarConstrutor(bool usarX11)
    {
        var construtor = AppBuilder.Configure<EditorApplication>().UsePlatformDetect();
        // X11 is used only when it was requested and DISPLAY is set; otherwise Wayland is tried
        // first, with its fallback.
        return usarX11 && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
            ? construtor.UseX11()
            : construtor.UseWaylandWithFallback();
    }
}
