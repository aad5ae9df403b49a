/*
 * Two asynchronous copy operations; each takes the TopLevel to act on, one also a path.
 */
using System.Threading.Tasks;
using Avalonia.Controls;

namespace PinguPrint.Editor;

internal interface IAreaTransferencia
{
    Task CopiarImagem(TopLevel topo);
    Task CopiarCaminho(TopLevel topo, string caminho);
}
