/*
 * Kinds of text block, such as a subtitle, a paragraph or a list item.
 */
namespace PinguPrint.Editor;

internal enum TipoDeBloco
{
    Subtitulo,
    Paragrafo,
    Item
}
