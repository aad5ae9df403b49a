/*
 * Adjusts the window frame and handles pointer presses on its background.
 */
using Avalonia.Input;

namespace PinguPrint.Editor;

internal interface IMolduraJanela
{
    void Ajustar();
    void FundoPressionado(object? remetente, PointerPressedEventArgs e);
}
