using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint.Editor;

/// <summary>
/// O servidor de notificações da área de trabalho.
/// </summary>
[DBusInterface("org.freedesktop.Notifications")]
public interface INotificacoesDoSistema : IDBusObject
{
    /// <summary>Mostra uma notificação e devolve o número que o servidor deu a ela.</summary>
    Task<uint> NotifyAsync(string aplicativo, uint substitui, string icone, string titulo, string texto,
        string[] acoes, IDictionary<string, object> dicas, int duracao);
}
