namespace PinguPrint;

/// <summary>
/// O que se descobriu ao perguntar se as fontes estão instaladas.
/// </summary>
internal enum SituacaoDasFontes
{
    /// <summary>
    /// Ok is zero, the value of any status field left unset.
    /// </summary>
    Ok,
    Travado,
    Inconclusivo
}
