namespace PinguPrint.Editor;

/// <summary>
/// A barra lateral das ferramentas.
/// </summary>
internal interface IBarraFerramentas
{
    Avalonia.Controls.Border Cartao { get; }

    bool PainelVisivel { get; set; }

    void Atualizar();
    /// <summary>
    /// AtualizarEspessura refreshes the thickness alone, apart from the full Atualizar.
    /// </summary>
    void AtualizarEspessura();

    void PassarEspessura(int passo);
}
