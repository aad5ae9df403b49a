// Parte do substituto do Screenshot do xdg-desktop-portal (veja Programa.cs).
using Tmds.DBus.Protocol;

namespace PortalDeCaptura;

/// <summary>
/// O objeto /org/freedesktop/portal/desktop com o método Screenshot: devolve o caminho do
/// pedido e depois emite nele o Request.Response com o resultado da captura.
/// </summary>
internal sealed class ServicoDeCaptura(DBusConnection conexao) : IPathMethodHandler
{
    private const string InterfaceDaCaptura = "org.freedesktop.portal.Screenshot";
    private const string InterfaceDoPedido = "org.freedesktop.portal.Request";

    private int _pedidosSemToken;

    public string Path => "/org/freedesktop/portal/desktop";

    public bool HandlesChildPaths => false;

    public ValueTask HandleMethodAsync(MethodContext contexto)
    {
        var pedido = contexto.Request;
        if (pedido.InterfaceAsString != InterfaceDaCaptura || pedido.MemberAsString != "Screenshot" || pedido.SignatureAsString != "sa{sv}")
        {
            contexto.ReplyUnknownMethodError();
            return ValueTask.CompletedTask;
        }

        var leitor = pedido.GetBodyReader();
        leitor.ReadString(); // parent_window: sem janela própria, não serve para nada aqui
        var opcoes = leitor.ReadDictionaryOfStringToVariantValue();
        var token = opcoes.TryGetValue("handle_token", out var valor)
            ? valor.GetString()
            : "t" + Interlocked.Increment(ref _pedidosSemToken);

        // O caminho do pedido como o portal de verdade monta: o nome único do chamador sem o
        // ':' e com '.' trocado por '_', e o token.
        var chamador = pedido.SenderAsString!;
        var caminho = $"/org/freedesktop/portal/desktop/request/{chamador.TrimStart(':').Replace('.', '_')}/{token}";

        using (var resposta = contexto.CreateReplyWriter("o"))
        {
            resposta.WriteObjectPath(caminho);
            contexto.Reply(resposta.CreateMessage());
        }

        // A captura roda fora da leitura do barramento; o Response só sai depois do retorno.
        _ = Task.Run(() => Responder(chamador, caminho));
        return ValueTask.CompletedTask;
    }

    /// <summary>Captura e emite o Response: 0 com o <c>uri</c> do arquivo, ou 2 se a captura falhou.</summary>
    private void Responder(string chamador, string caminho)
    {
        var arquivo = CapturaDoX.TelaInteira();
        var resultados = new Dictionary<string, VariantValue>();
        if (arquivo != null) resultados["uri"] = VariantValue.String(new Uri(arquivo).AbsoluteUri);

        using var sinal = conexao.GetMessageWriter();
        sinal.WriteSignalHeader(chamador, caminho, InterfaceDoPedido, "Response", "ua{sv}");
        sinal.WriteUInt32(arquivo != null ? 0u : 2u);
        sinal.WriteDictionary(resultados);
        conexao.TrySendMessage(sinal.CreateMessage());
    }
}
