/*
 * Turns a tool and rectangle into an effect Control, regenerates an annotation inside a box, and
 * shows or hides a waiting indicator.
 */
using Avalonia;
using Avalonia.Controls;

namespace PinguPrint.Editor;

internal interface IControladorEfeitos
{
    double FatorTela { get; set; }

    Control Recortar(Ferramenta ferramenta, Rect retangulo);
    void Regenerar(Anotacao anotacao, Rect caixa);
    void MostrarEspera(Rect caixa);
    void EsconderEspera();
}
