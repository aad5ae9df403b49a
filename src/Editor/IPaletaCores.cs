using Avalonia.Controls;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// A paleta de cores de toda a barra.
/// </summary>
internal interface IPaletaCores
{
    Border NovaAmostra();

    Button BotaoDeCor(string dica);

    Flyout Seletor();
    ContextMenu MenuRapido();

    void Definir(Color cor);

    /// <summary>
    /// Optional callback; leave it null when nothing has to run after the picker closes.
    /// </summary>
    System.Action? AoFecharOSeletor { get; set; }
}
