using System.Diagnostics;
using SkiaSharp;

namespace PinguPrint;

/// <summary>
/// Se o sistema consegue montar a lista de fontes.
///
/// A conta e feita num processo a parte, com prazo.
/// </summary>
internal static class FontesDoSistema
{
    /// <summary>Argumento do filho da conferencia.</summary>
    internal const string ModoTeste = "--teste-fontes";

    /// <summary>A cura, na mao de quem leu a mensagem.</summary>
    internal const string Conserto = "fc-cache -f";

    /// <summary>
    /// A child that needs longer than this is classed as Travado, not as slow.
    /// </summary>
    private static readonly TimeSpan Prazo = TimeSpan.FromSeconds(10);

    /// <summary>O conserto vale por si: o fontconfig reescaneia todas as fontes antes de voltar.</summary>
    private static readonly TimeSpan PrazoDoConserto = TimeSpan.FromSeconds(30);

    /// <summary>O que mostrar na tela quando e o cache do sistema que esta torto.</summary>
    internal static string Motivo =>
        "O editor não abre: o gerenciador de fontes do sistema não respondeu.\n\n" +
        "O cache de fontes do usuário (~/.cache/fontconfig) está inconsistente.\n" +
        "Acontece quando outro programa, com uma versão mais nova do fontconfig\n" +
        "(um Flatpak ou Snap, por exemplo), escreve ali os caches dele: o editor\n" +
        "fica girando sem mostrar janela nenhuma.\n\n" +
        $"Conserto: {Conserto}";

    /// <summary>A frase curta, para a conferencia explicar por que nao consertou sozinha.</summary>
    internal static string Resumo =>
        $"O cache de fontes do sistema está inconsistente e o editor não abre. Conserto: {Conserto}";

    /// <summary>
    /// O filho da conferencia: abre o gerenciador de fontes de verdade e sai com sucesso.
    /// </summary>
    internal static int ExecutarTeste()
    {
        // Reading every family name forces fontconfig to build its full list. A hang here is what
        // the parent's deadline detects. An exception ends the child with a non-zero code.
        var gerenciador = SKFontManager.Default;
        for (var i = 0; i < gerenciador.FontFamilyCount; i++)
        {
            gerenciador.GetFamilyName(i);
        }

        return 0;
    }

    /// <summary>Conta a voz do gerenciador de fontes, sem poder travar o comando.</summary>
    internal static ResultadoDasFontes Conferir()
    {
        // The check runs in a separate copy of this executable, so a hang or crash stays in the
        // child.
        var (comando, prefixo) = ComandoDoProprio();

        var inicio = new ProcessStartInfo(comando)
        {
            RedirectStandardError = true,
        };

        foreach (var argumento in prefixo)
        {
            inicio.ArgumentList.Add(argumento);
        }

        inicio.ArgumentList.Add(ModoTeste);

        var relogio = Stopwatch.StartNew();

        try
        {
            using var filho = Process.Start(inicio);
            if (filho is null) return new(SituacaoDasFontes.Inconclusivo, relogio.Elapsed);

            // Stderr is read before waiting, so a child that fills the pipe cannot block and look
            // like a hang.
            var saida = filho.StandardError.ReadToEndAsync();
            // A timeout is the only path to Travado. The child is killed so it does not linger.
            if (!filho.WaitForExit((int)Prazo.TotalMilliseconds))
            {
                Matar(filho);
                return new(SituacaoDasFontes.Travado, relogio.Elapsed, $"sem resposta em {Prazo.TotalSeconds:0} s");
            }

            if (filho.ExitCode == 0)
            {
                return new(SituacaoDasFontes.Ok, relogio.Elapsed);
            }

            // A non-zero exit is a failure but not the cache hang, so it is Inconclusivo with the
            // child's first stderr line.
            return new(
                SituacaoDasFontes.Inconclusivo,
                relogio.Elapsed,
                PrimeiraLinha(saida) ?? $"saiu com o código {filho.ExitCode}");
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            return new(SituacaoDasFontes.Inconclusivo, relogio.Elapsed, ex.Message);
        }
    }

    /// <summary>
    /// O conserto de uma vez: refaz o cache e pergunta de novo.
    /// </summary>
    internal static ResultadoDasFontes ConferirECorrigir()
    {
        // Only Travado triggers a repair. There is at most one fc-cache run and two checks.
        var primeira = Conferir();
        if (primeira.Situacao != SituacaoDasFontes.Travado)
        {
            return primeira;
        }

        if (!RefazerOCache())
        {
            return primeira with { Detalhe = "Não consegui refazer o cache de fontes sozinho (falta o fc-cache, ou ele falhou)." };
        }

        Console.WriteLine($"O cache de fontes do sistema foi refeito ({Conserto}).");
        var segunda = Conferir();

        // If the hang persists, the first result is returned with a new detail. Otherwise the
        // second result is returned, whether Ok or Inconclusivo.
        return segunda.Situacao == SituacaoDasFontes.Travado
            ? primeira with { Detalhe = $"O cache de fontes foi refeito ({Conserto}) e o gerenciador continua sem responder." }
            : segunda;
    }

    private static bool RefazerOCache()
    {
        var comando = Executaveis.CaminhoDe("fc-cache");
        if (comando is null)
        {
            return false;
        }

        try
        {
            using var filho = Process.Start(new ProcessStartInfo(comando)
            {
                ArgumentList = { "-f" },
                RedirectStandardError = true,
            });

            if (filho is null)
            {
                return false;
            }

            // Stderr is drained and discarded so fc-cache cannot block on a full pipe.
            filho.StandardError.ReadToEndAsync();

            if (!filho.WaitForExit((int)PrazoDoConserto.TotalMilliseconds))
            {
                Matar(filho);
                return false;
            }

            return filho.ExitCode == 0;
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// O proprio executavel, para pedir <c>--teste-fontes</c> a ele.
    /// </summary>
    private static (string Comando, string[] Prefixo) ComandoDoProprio()
    {
        // With no process path, the bare command name is resolved through PATH.
        var aqui = Environment.ProcessPath;
        if (string.IsNullOrEmpty(aqui))
        {
            return ("pinguprint", []);
        }

        // Under "dotnet /opt/x/PinguPrint.dll" the process path is the dotnet host. Argument 0 is
        // the .dll, so the child becomes dotnet /opt/x/PinguPrint.dll --teste-fontes.
        if (Path.GetFileNameWithoutExtension(aqui) != "dotnet")
        {
            return (aqui, []);
        }

        // App hospedado pelo dotnet: reinvocar o host, passando o proprio .dll.
        var argumentos = Environment.GetCommandLineArgs();
        return argumentos.Length > 0 ? (aqui, [argumentos[0]]) : (aqui, []);
    }

    private static void Matar(Process filho)
    {
        try
        {
            // The whole tree is killed, then waited on for up to 2 s so the exit is collected
            // before disposal.
            filho.Kill(entireProcessTree: true);
            filho.WaitForExit(2_000);
        }
        catch
        {
            // Ja saiu entre o passo de cima e este, ou o sistema negou.
        }
    }

    /// <summary>
    /// Waits at most 1 s for stderr. Returns the first non-blank line with whitespace and any
    /// trailing \r trimmed, or null when none arrives.
    /// </summary>
    private static string? PrimeiraLinha(Task<string> texto)
    {
        try
        {
            if (!texto.Wait(1_000)) return null;
            foreach (var linha in texto.Result.Split('\n'))
            {
                var trimada = linha.Trim();
                if (trimada.Length > 0) return trimada;
            }
        }
        catch
        {
            // So diagnostico: a mensagem que falta nao pode esconder o que ja estava confirmado.
        }

        return null;
    }
}

/// <summary>
/// Travado comes only from a timeout. A crash or a failed start is Inconclusivo.
/// </summary>
internal enum SituacaoDasFontes
{
    /// <summary>O gerenciador montou: o resto do app pode subir.</summary>
    Ok,

    /// <summary>Nao deu para conferir: a mensagem (se veio) esta em <see cref="ResultadoDasFontes.Detalhe"/>.</summary>
    Inconclusivo,

    /// <summary>Nao respondeu no prazo: e o cache de fontes do sistema que esta torto.</summary>
    Travado,
}

/// <summary>
/// O resultado de <see cref="FontesDoSistema.Conferir"/>: a situacao, o tempo que o gerenciador levou,
/// e a mensagem (se veio alguma) quando nao deu para conferir.
/// </summary>
internal readonly record struct ResultadoDasFontes(SituacaoDasFontes Situacao, TimeSpan Tempo, string? Detalhe = null);
