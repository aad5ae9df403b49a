namespace PinguPrint.Editor;

/// <summary>
/// Como o aplicativo em execução chegou aqui.
/// </summary>
internal enum OrigemDaInstalacao
{
    /// <summary>
    /// Pacote is zero, so an unset origin reads as a package install.
    /// </summary>
    Pacote,
    Fonte,
    Desconhecida
}
