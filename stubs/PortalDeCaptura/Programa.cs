// Substituto do org.freedesktop.portal.Screenshot do xdg-desktop-portal, para esta máquina sem
// desktop: dono de org.freedesktop.portal.Desktop no barramento da sessão, responde ao
// Screenshot com uma captura de verdade da tela X inteira (sem interface de seleção). O
// stubs/sessao.sh o compila e o põe de pé.
using Tmds.DBus.Protocol;

namespace PortalDeCaptura;

/// <summary>Conecta ao barramento da sessão, serve o Screenshot e fica até o barramento fechar.</summary>
internal static class Programa
{
    private const string Servico = "org.freedesktop.portal.Desktop";

    private static async Task<int> Main()
    {
        var endereco = Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS");
        if (string.IsNullOrEmpty(endereco))
        {
            Console.Error.WriteLine("PortalDeCaptura: sem DBUS_SESSION_BUS_ADDRESS.");
            return 1;
        }

        using var conexao = new DBusConnection(endereco);
        await conexao.ConnectAsync();
        // O objeto é registrado antes do nome, para nenhum pedido chegar sem quem o atenda.
        conexao.AddMethodHandler(new ServicoDeCaptura(conexao));
        await conexao.RequestNameAsync(Servico);
        await conexao.DisconnectedAsync();
        return 0;
    }
}
