/*
 * Receives pointer press, move and release events with their sender, and reports whether a drawing
 * is in progress.
 */
using Avalonia.Input;

namespace PinguPrint.Editor;

internal interface IControladorPonteiro
{
    bool Desenhando { get; }
    void Pressionar(object? remetente, PointerPressedEventArgs e);
    void Mover(object? remetente, PointerEventArgs e);
    void Soltar(object? remetente, PointerReleasedEventArgs e);
}
