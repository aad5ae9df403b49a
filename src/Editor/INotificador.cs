using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// O cartão que confirma uma ação, como "copiado com sucesso".
/// </summary>
internal interface INotificador
{
    Control Visual { get; }
    void Avisar(string texto);

    /// <summary>Cancela a contagem de descarte pendente, se houver uma.</summary>
    void Parar();
}
