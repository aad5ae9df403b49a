using Avalonia;
using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// Mexer na anotação que está pronta: arrastar e esticar.
/// </summary>
internal interface IEditorGeometria
{
    bool Editando { get; }
    /// <summary>
    /// captura is nullable, so a drag can start without a pointer.
    /// </summary>
    void Iniciar(Point ponto, IPointer? captura);
    void Arrastar(Point ponto);
    void Terminar();
}
