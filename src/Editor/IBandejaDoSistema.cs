using Avalonia;

namespace PinguPrint.Editor;

/// <summary>
/// O item na bandeja.
/// </summary>
internal interface IBandejaDoSistema
{
    /// <summary>
    /// Takes the Application because Avalonia attaches tray icons to it.
    /// </summary>
    void Mostrar(Application aplicacao);
}
