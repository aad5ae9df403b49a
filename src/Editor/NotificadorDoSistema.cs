using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint.Editor;

/// <summary>
/// As notificações da área de trabalho (o balão do sistema), pelo barramento da sessão.
/// </summary>
internal static class NotificadorDoSistema
{
    private const string Servico = "org.freedesktop.Notifications";
    private const string Caminho = "/org/freedesktop/Notifications";

    /// <summary>Quanto a thread que chama espera o servidor aceitar a notificação.</summary>
    private static readonly TimeSpan Prazo = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Manda a notificação e diz se o servidor a aceitou — false sem barramento, sem servidor ou
    /// sem resposta dentro do prazo.
    /// </summary>
    internal static bool Avisar(string titulo, string texto)
    {
        // The exchange runs on the thread pool, so waiting here can't deadlock the UI thread's
        // synchronisation context. On timeout the task is abandoned and finishes on its own.
        Task<bool> envio = Task.Run(() => EnviarAsync(titulo, texto));
        try
        {
            return envio.Wait(Prazo) && envio.Result;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    private static async Task<bool> EnviarAsync(string titulo, string texto)
    {
        using Connection? conexao = await BarramentoDaSessao.AbrirAsync();
        if (conexao == null)
        {
            return false;
        }

        try
        {
            var notificacoes = conexao.CreateProxy<INotificacoesDoSistema>(Servico, new ObjectPath(Caminho));
            // Icon by theme name; -1 leaves the display time to the server.
            await notificacoes.NotifyAsync("PinguPrint", 0, "pinguprint", titulo, texto,
                [], new Dictionary<string, object>(), -1);
            return true;
        }
        catch (Exception)
        {
            // With no server the bus answers with an error (or activation fails).
            return false;
        }
    }
}
