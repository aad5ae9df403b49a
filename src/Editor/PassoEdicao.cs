/*
 * Records pairing an annotation with its before and after values for a single change: geometry,
 * text with font size, background flag and colour, or text colour.
 */
using Avalonia;

namespace PinguPrint.Editor;

internal sealed record PassoEdicao(Anotacao Anotacao, Geometria Antes, Geometria Depois) : Passo;

internal sealed record PassoTexto(
    Anotacao Anotacao,
    string Antes,
    double FonteAntes,
    string Depois,
    double FonteDepois) : Passo;

internal sealed record PassoFundo(
    Anotacao Anotacao,
    bool ComFundoAntes,
    Avalonia.Media.Color CorAntes,
    bool ComFundoDepois,
    Avalonia.Media.Color CorDepois) : Passo;

internal sealed record PassoCorTexto(
    Anotacao Anotacao,
    Avalonia.Media.Color Antes,
    Avalonia.Media.Color Depois) : Passo;
