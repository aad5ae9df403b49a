using Avalonia;
using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// A janela do editor nunca é maior que o monitor onde ela vai abrir; o que não cabe aparece com
/// barra de rolagem.
/// </summary>
internal interface ILayoutJanela
{
    /// <summary>
    /// Read-only; the scale changes through DefinirEscala.
    /// </summary>
    double Escala { get; }
    bool AjustarAoCliente { get; set; }
    /// <summary>
    /// Roda has the shape of a PointerWheelChanged handler.
    /// </summary>
    void Roda(object? remetente, PointerWheelEventArgs e);
    void DefinirEscala(double escala);
    void PedirTamanhoDaJanela(double escala);

    /// <summary>Com <paramref name="permitirCrescer"/>, a janela volta a acompanhar a imagem
    /// até esbarrar no tamanho do monitor.</summary>
    void EncaixarNoMonitor(bool permitirCrescer = false);
    void AjustarImagemAoCliente();
}
