using Avalonia;
using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// O meio do desenho: nasce no começo de um traço e fecha no soltar.
/// </summary>
internal interface IDesenhoPonteiro
{
    bool Ativo { get; }
    /// <summary>
    /// Comecar and Terminar both receive the pointer, and either may get null.
    /// </summary>
    void Comecar(Ferramenta ferramenta, Point ponto, IPointer? captura);
    void Mover(Point ponto);
    void Terminar(Point ponto, IPointer? captura);
}
