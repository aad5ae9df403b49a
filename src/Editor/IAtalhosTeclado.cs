using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// Atalhos do editor e do próprio aplicativo.
/// </summary>
internal interface IAtalhosTeclado
{
    /// <summary>Trata o que for seu. Devolve <c>false</c> para o KeyDown seguir o caminho normal.</summary>
    bool Tratar(KeyEventArgs e);
}
