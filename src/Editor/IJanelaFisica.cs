using Avalonia;
using Avalonia.Platform;

namespace PinguPrint.Editor;

/// <summary>
/// O pouco da <c>Window</c> que o layout, o encaixe em monitor e o estado de transparência da
/// moldura precisam: tamanho da janela e da área útil, transparência e tela de destino.
/// </summary>
internal interface IJanelaFisica
{
    /// <summary>
    /// ClientSize is read-only; Largura and Altura are the settable window size.
    /// </summary>
    Size ClientSize { get; }
    double Largura { get; set; }
    double Altura { get; set; }
    bool Transparente { get; }
    Screen? Tela { get; }
}
