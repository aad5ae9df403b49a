/*
 * Starts moving the window from the data of a pointer-press event.
 */
using Avalonia.Input;

namespace PinguPrint.Editor;

internal interface IJanelaArrastavel
{
    void Arrastar(PointerPressedEventArgs e);
}
