/*
 * Produces the finished picture as a RenderTargetBitmap or PNG bytes, or saves it to a path,
 * reporting success.
 */
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

internal interface IExportadorImagem
{
    RenderTargetBitmap Exportar();
    byte[] CodificarParaPng();
    bool Salvar(string caminho);
}
