using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint.Editor;

/// <summary>
/// O barramento D-Bus da sessão em si.
/// </summary>
[DBusInterface("org.freedesktop.DBus")]
public interface IBusDaSessao : IDBusObject
{
    /// <summary>Pergunta se algum processo está oferecendo o nome dado.</summary>
    Task<bool> NameHasOwnerAsync(string nome);
}
