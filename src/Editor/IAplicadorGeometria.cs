using Avalonia;

namespace PinguPrint.Editor;

/// <summary>
/// Como uma anotação se estica pelas alças e se move de um lugar a outro.
/// </summary>
internal interface IAplicadorGeometria
{
    void Aplicar(Anotacao anotacao, Geometria geometria, bool aoVivo, bool redimensionando);
    /// <summary>
    /// Works from the starting geometry, so delta is applied to it and not to the current shape.
    /// </summary>
    Rect Redimensionar(Geometria inicial, int alca, Vector delta);
    Point LimitarPosicao(Size tamanho, Point posicao);
}
