namespace PinguPrint;

/// <summary>
/// Onde esta o executavel disso aqui.
/// </summary>
internal static class Executaveis
{
    /// <summary>Onde o comando mora: o PATH na mao.</summary>
    internal static string? CaminhoDe(string programa)
    {
        // Searches PATH entries in order, and the first existing file wins. An unset or blank PATH
        // gives null. Empty entries are skipped, so the current folder is never searched
        // implicitly.
        var caminho = Environment.GetEnvironmentVariable("PATH");
        if (string.IsNullOrWhiteSpace(caminho)) return null;

        foreach (var pasta in caminho.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            var candidato = Path.Combine(pasta, programa);
            // This tests only that the file exists, not that it can be executed.
            if (File.Exists(candidato)) return candidato;
        }

        return null;
    }

    /// <summary>Onde esta o executavel de verdade.</summary>
    internal static string CaminhoDoAplicativo()
    {
        var aqui = Environment.ProcessPath;
        if (string.IsNullOrEmpty(aqui))
        {
            // With no process path, the bare name is left for PATH resolution.
            return "pinguprint";
        }

        var pasta = Path.GetDirectoryName(aqui);
        var pai = pasta is null ? null : Path.GetDirectoryName(pasta);
        // Install layout <prefix>/lib/pinguprint/pinguprint: for /usr/lib/pinguprint/pinguprint
        // this returns /usr/bin/pinguprint if that file exists, otherwise the real path.
        if (pasta is not null
            && pai is not null
            && Path.GetFileName(pasta) == NomeDoAplicativo
            && Path.GetFileName(pai) == "lib")
        {
            // Aponta para bin/pinguprint.
            var prefixo = Path.GetDirectoryName(pai);
            var link = prefixo is null ? null : Path.Combine(prefixo, "bin", NomeDoAplicativo);
            if (link is not null && File.Exists(link)) return link;
        }

        return aqui;
    }

    private const string NomeDoAplicativo = "pinguprint";

    /// <summary>
    /// Abre um programa sem segurar o terminal de onde veio.
    /// Devolve <c>null</c> quando deu certo; senao, a mensagem do erro.
    /// </summary>
    internal static string? Iniciar(string programa, params string[] argumentos)
    {
        try
        {
            var inicio = new System.Diagnostics.ProcessStartInfo(programa);
            foreach (var argumento in argumentos)
            {
                inicio.ArgumentList.Add(argumento);
            }

            // The handle is released at once and the child is never awaited, so it keeps running
            // on its own.
            System.Diagnostics.Process.Start(inicio)?.Dispose();
            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return ex.Message;
        }
    }
}
