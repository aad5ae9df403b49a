namespace PinguPrint.Editor;

/// <summary>
/// As ferramentas da barra.
/// </summary>
internal enum Ferramenta
{
    /// <summary>
    /// Cursor is zero, so a tool field left unset selects Cursor.
    /// </summary>
    Cursor,
    Caneta,
    Linha,
    Seta,
    Retangulo,
    Elipse,
    Realce,
    Texto,
    Balao,
    Contador,
    Mosaico,
    Desfoque
}
