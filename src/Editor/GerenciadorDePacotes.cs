namespace PinguPrint.Editor;

/// <summary>
/// Qual gerenciador de pacotes esta distribuição usa. Determina tanto o que procurar na lista de
/// fontes quanto o comando da solução.
/// </summary>
internal enum GerenciadorDePacotes
{
    /// <summary>
    /// Nenhum is zero, the value of a manager field left unset.
    /// </summary>
    Nenhum,
    Apt,
    Dnf,
    Zypper,
    Pacman
}
