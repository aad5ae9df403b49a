namespace PinguPrint;

/// <summary>
/// Como uma captura terminou.
/// </summary>
internal enum ResultadoCaptura
{
    /// <summary>
    /// Salvo is zero, so a result left unset reads as saved.
    /// </summary>
    Salvo,
    Cancelado,
    Erro
}
