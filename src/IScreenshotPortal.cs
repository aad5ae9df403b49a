using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint;

/// <summary>
/// Tipagem do <c>org.freedesktop.portal.Screenshot</c>.
/// </summary>
[DBusInterface("org.freedesktop.portal.Screenshot")]
public interface IScreenshotPortal : IDBusObject
{
    /// <summary>
    /// Pede uma captura. Devolve o <i>handle</i> do pedido, e a imagem só chega no sinal
    /// <c>Response</c> daquele objeto — nunca no retorno desta chamada.
    /// </summary>
    Task<ObjectPath> ScreenshotAsync(string parentWindow, IDictionary<string, object> options);
}
