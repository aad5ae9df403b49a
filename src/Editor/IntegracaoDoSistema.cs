namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 5).
internal static class IntegracaoDoSistema
{
    internal static ResultadoIntegracao Executar(bool forcar) => throw new NotImplementedException();
    internal static string? EntradaInstalada() => throw new NotImplementedException();
    internal static bool PrecisaIntegrar() => throw new NotImplementedException();
    internal static string? AjudaDoAmbiente() => throw new NotImplementedException();
    internal static string? FavoritosComOApp(string gvariant) => throw new NotImplementedException();
}
