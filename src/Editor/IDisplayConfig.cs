using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus;

namespace PinguPrint.Editor;

/// <summary>
/// A configuração de telas do mutter: resolução, escala fracionária e transformações.
/// </summary>
[DBusInterface("org.gnome.Mutter.DisplayConfig")]
public interface IDisplayConfig : IDBusObject
{
    /// <summary>Os modos atuais, um por monitor conectado.</summary>
    Task<(uint serial, ((string connector, string vendor, string product, string serial) id, (string modeId, int width, int height, double refreshRate, double preferredScale, double[] supportedScales, IDictionary<string, object> properties)[] modes, IDictionary<string, object> properties)[] monitors, (int x, int y, double scale, uint transform, bool primary, (string connector, string vendor, string product, string serial)[] monitors, IDictionary<string, object> properties)[] logicalMonitors, IDictionary<string, object> properties)> GetCurrentStateAsync();
}
