using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint;

/// <summary>
/// A segunda metade do portal. O retorno do portal não é a imagem em si: é o endereço de um
/// <i>Request</i>, e o arquivo da captura chega como um sinal que aparece nesse endereço depois.
/// </summary>
[DBusInterface("org.freedesktop.portal.Request")]
public interface IRequestPortal : IDBusObject
{
    /// <summary>
    /// Avisa quando este pedido termina: 0 deu certo, 1 o usuário cancelou, 2 algo falhou. Em
    /// <c>uri</c> vem um <c>file://</c>. Se <c>onError</c> for passado, ele recebe o erro de
    /// registro do sinal.
    /// </summary>
    Task<System.IDisposable> WatchResponseAsync(System.Action<(uint response, System.Collections.Generic.IDictionary<string, object> results)> handler, System.Action<System.Exception>? onError = null);
}
