using Avalonia;

namespace PinguPrint.Editor;

/// <summary>
/// O jeito de uma anotação no editor: onde o controle fica e, quando é caixa,
/// o tamanho dela.
/// </summary>
internal readonly record struct Geometria(
    Point Posicao,
    Size? Tamanho,
    IReadOnlyList<Point>? Pontos = null);
