namespace PinguPrint;

/// <summary>
/// De onde a captura vai sair. Em <see cref="Auto"/> o aplicativo escolhe pelo ambiente; qualquer
/// outro valor força um caminho (serve de teste e de válvula para quando a detecção errar).
/// </summary>
internal enum BackendDeCaptura
{
    /// <summary>
    /// Auto comes first, so it is also the enum's default value.
    /// </summary>
    Auto,
    Gnome,
    Spectacle,
    Grim,
    Maim,
    Portal
}
