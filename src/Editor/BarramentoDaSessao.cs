using System;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint.Editor;

/// <summary>O barramento DBus da sessão do utilizador — onde o serviço de captura mora.</summary>
internal static class BarramentoDaSessao
{
    /// <summary>
    /// A conexão com o barramento da sessão, ou null se não dá — sem a conexão, o aplicativo
    /// segue pelo jeito sem barramento.
    /// </summary>
    internal static async Task<Connection?> AbrirAsync()
    {
        // With no session bus address, no connection is attempted.
        string? endereco = Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS");
        if (string.IsNullOrEmpty(endereco))
        {
            return null;
        }

        Connection? conexao = null;
        try
        {
            conexao = new Connection(endereco);
            await conexao.ConnectAsync();
            return conexao;
        }
        catch (Exception)
        {
            // Any connection failure gives null, and callers take the path without the bus. The
            // connection that failed is released.
            conexao?.Dispose();
            return null;
        }
    }

    /// <summary>
    /// Se um serviço tem dono no barramento da sessão: abre a conexão, pergunta, e fecha.
    /// </summary>
    internal static async Task<bool> ExisteAsync(string servico)
    {
        using Connection? conexao = await AbrirAsync();
        if (conexao == null)
        {
            return false;
        }

        try
        {
            var dbus = conexao.CreateProxy<IBusDaSessao>(
                "org.freedesktop.DBus",
                new ObjectPath("/org/freedesktop/DBus"));

            // The bus daemon answers true only while some connection owns the name.
            return await dbus.NameHasOwnerAsync(servico);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Conecta e devolve o nome único da conexão (como <c>:1.42</c>) — null se ele não vem em
    /// dois segundos.
    /// </summary>
    internal static string? Conectar(Connection conexao)
    {
        var nome = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler is attached before connecting so the Connected event can't be missed.
        conexao.StateChanged += (_, evento) =>
        {
            if (evento.State == ConnectionState.Connected)
            {
                // TrySetResult, because Connected may be reported more than once.
                nome.TrySetResult(evento.ConnectionInfo?.LocalName);
            }
        };

        // This blocks the calling thread until the connection attempt finishes.
        conexao.ConnectAsync().GetAwaiter().GetResult();

        return nome.Task.Wait(TimeSpan.FromSeconds(2))
            ? nome.Task.Result
            : null;
    }
}
