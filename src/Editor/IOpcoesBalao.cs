using Avalonia.Controls;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// As opções do balão na barra de texto: fundo, preenchimento, forma e a amostra do fundo.
/// </summary>
internal interface IOpcoesBalao
{
    WrapPanel Grupo { get; }

    /// <summary>Edita o balão já escrito.</summary>
    bool Editando { get; set; }

    void AtualizarAmostra();

    /// <summary>
    /// cor is nullable, so a choice with no color can be passed.
    /// </summary>
    void EscolherFundo(Color? cor);
}
