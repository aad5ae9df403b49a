namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 5).
internal static class NotificadorDoSistema
{
    internal static bool Avisar(string titulo, string texto) => false;
}
