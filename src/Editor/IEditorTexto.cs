using Avalonia;

namespace PinguPrint.Editor;

/// <summary>
/// A caixa de texto na hora de escrever: começar, confirmar, cancelar, reposicionar a barra e
/// aplicar a cor e o corpo da barra ao texto já escrito.
/// </summary>
internal interface IEditorTexto
{
    /// <summary>
    /// Read-only; Iniciar opens the box.
    /// </summary>
    bool Aberto { get; }

    /// <summary>Com <paramref name="editando"/>, reabre o que já estava escrito.</summary>
    void Iniciar(Point ponto, Anotacao? editando = null);

    void Commitar();
    void Cancelar();
    void ReposicionarBarra();
    void AplicarEstiloAoVivo();

    /// <summary>Muda a largura da caixa enquanto ela está aberta.</summary>
    void DefinirLarguraDaCaixa(double largura);

    void FocarACaixa();
}
