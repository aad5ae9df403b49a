using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// A barra flutuante de cor e tamanho do texto.
/// </summary>
internal interface IBarraTexto
{
    Border Cartao { get; }
    /// <summary>
    /// Read-only here; callers change it through Mostrar and Esconder.
    /// </summary>
    bool Visivel { get; }
    void Mostrar(TextBox caixa);
    void Reposicionar();
    void Esconder();
}
