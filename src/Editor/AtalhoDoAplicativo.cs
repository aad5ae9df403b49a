namespace PinguPrint.Editor;

/// <summary>
/// Dois atalhos que não vivem dentro da janela: disparam a captura.
/// </summary>
internal enum AtalhoDoAplicativo
{
    /// <summary>
    /// Area is zero, so an unset shortcut value means Area.
    /// </summary>
    Area,
    TelaInteira
}
