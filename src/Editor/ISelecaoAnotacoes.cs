using Avalonia;
using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// A camada das alças de seleção, que vai por cima das próprias anotações: mostrar, esconder,
/// apontar o que foi clicado e a posição de cada alça.
/// </summary>
internal interface ISelecaoAnotacoes
{
    Canvas Camada { get; }
    Anotacao? Selecionada { get; }

    double Escala { get; set; }

    void Selecionar(Anotacao? anotacao);
    void Atualizar();

    /// <summary>
    /// May return null, so check the result before using it.
    /// </summary>
    Anotacao? AnotacaoEm(Point ponto);

    /// <summary>
    /// Returns a handle index, the same int that IAplicadorGeometria.Redimensionar takes as alca.
    /// </summary>
    int AlcaEm(Point ponto);
    void Soltar();
    void AtualizarCursor(Point ponto);
}
