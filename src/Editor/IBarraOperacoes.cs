using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// A barra de baixo: desfazer/refazer, limpar, copiar, descartar e salvar.
/// </summary>
internal interface IBarraOperacoes
{
    Border Cartao { get; }
    /// <summary>
    /// Visivel can be set here, unlike the read-only one on the text bar.
    /// </summary>
    bool Visivel { get; set; }

    bool EmLinha { get; set; }

}
