using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint;

/// <summary>
/// O GNOME Shell publica o objeto <i>/org/gnome/Shell</i> na interface <i>org.gnome.Shell</i>.
/// </summary>
[DBusInterface("org.gnome.Shell")]
public interface IShellDoSistema : IDBusObject
{
    /// <summary>Lê uma propriedade da interface.</summary>
    Task<object> GetAsync(string propriedade);
}
