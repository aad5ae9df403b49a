using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PinguPrint.Editor;

/// <summary>
/// Lê e escreve no <c>gsettings</c>, que é para onde os atalhos do GNOME mandam.
/// </summary>
/// <remarks>
/// Qualquer falha vira <see cref="InvalidOperationException"/> já com a mensagem do próprio gsettings,
/// que é a que o usuário precisa ler.
/// </remarks>
internal static class Gsettings
{
    /// <summary>Teto para esperar o gsettings responder.</summary>
    private const int LimiteEmMilissegundos = 5000;

    private static readonly Regex EntreAspas = new("'([^']*)'", RegexOptions.Compiled);

    /// <summary>
    /// Resolved once, at type initialisation. A gsettings that appears after startup is not seen,
    /// and Disponivel never changes.
    /// </summary>
    private static readonly string? Binario = Executaveis.CaminhoDe("gsettings");

    /// <summary>Os esquemas já consultados, com a resposta de cada um.</summary>
    private static readonly ConcurrentDictionary<string, bool> EsquemasConhecidos =
        new(StringComparer.Ordinal);

    /// <summary>Se o utilitário está instalado aqui.</summary>
    internal static bool Disponivel { get; } = Binario is not null;

    /// <summary>
    /// Se o esquema está instalado. O resultado fica em memória pela vida do processo.
    /// </summary>
    internal static bool TemEsquema(string esquema) =>
        EsquemasConhecidos.GetOrAdd(esquema, ProcurarEsquema);

    /// <summary>
    /// Decisão de <see cref="TemEsquema"/>, na primeira vez: o esquema existe quando o gsettings
    /// consegue listar as chaves dele.
    /// </summary>
    private static bool ProcurarEsquema(string esquema)
    {
        if (Binario is null)
        {
            return false;
        }

        try
        {
            // Output is discarded; only success matters. A timeout or non-zero exit becomes false
            // here and stays cached by TemEsquema for the whole process.
            Rodar("list-keys", esquema);
            return true;
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            return false;
        }
    }

    /// <summary>O valor com a formatação original do gsettings.</summary>
    internal static string Ler(string esquema, string chave) => Rodar("get", esquema, chave);

    /// <summary>Grava um texto, que o gsettings interpreta como GVariant.</summary>
    internal static void DefinirTexto(string esquema, string chave, string valor)
    {
        // The text is wrapped in single quotes without escaping, so callers must pass text with no
        // single quote or backslash.
        Rodar("set", esquema, chave, "'" + valor + "'");
    }

    /// <summary>
    /// Grava um valor já no formato GVariant, como saiu do próprio gsettings.
    /// </summary>
    internal static void DefinirBruto(string esquema, string chave, string gvariant)
    {
        Rodar("set", esquema, chave, gvariant);
    }

    /// <summary>
    /// As palavras entre aspas de uma lista de textos, sem tratar escapes dentro delas.
    /// </summary>
    internal static IReadOnlyList<string> LerLista(string gvariant)
    {
        return EntreAspas.Matches(gvariant).Select(achado => achado.Groups[1].Value).ToList();
    }

    /// <summary>Texto para gravar de volta a lista, preservando o que <see cref="LerLista"/> devolveu.</summary>
    internal static string EscreverLista(IEnumerable<string> itens) =>
        "[" + string.Join(", ", itens.Select(item => "'" + item + "'")) + "]";

    /// <summary>O texto sem as aspas simples de fora, como a chave guarda os caminhos.</summary>
    internal static string SemAspas(string valor)
    {
        // "'/a/b'" becomes "/a/b". A lone "'" has length 1 and is returned as is.
        return valor.Length >= 2 && valor.StartsWith('\'') && valor.EndsWith('\'')
            ? valor[1..^1]
            : valor;
    }

    private static string Rodar(params string[] argumentos)
    {
        if (Binario is null)
        {
            throw new InvalidOperationException("o gsettings não está instalado");
        }

        ProcessStartInfo inicio = new(Binario) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string argumento in argumentos)
        {
            // ArgumentList passes each argument verbatim, with no shell, so the quotes around
            // GVariant text reach gsettings literally.
            inicio.ArgumentList.Add(argumento);
        }

        using Process processo = Process.Start(inicio)
            ?? throw new InvalidOperationException("não consegui executar o gsettings");
        // Both pipes are drained before waiting. Otherwise a child that fills stdout or stderr
        // would block, and WaitForExit would hit the timeout.
        Task<string> saida = processo.StandardOutput.ReadToEndAsync();
        Task<string> erro = processo.StandardError.ReadToEndAsync();
        if (!processo.WaitForExit(LimiteEmMilissegundos))
        {
            // The whole process tree is killed before throwing, so a hung gsettings does not
            // outlive the call.
            processo.Kill(true);
            throw new InvalidOperationException("o gsettings não respondeu");
        }

        string dito = saida.GetAwaiter().GetResult();
        string reclamado = erro.GetAwaiter().GetResult();
        if (processo.ExitCode != 0)
        {
            throw new InvalidOperationException(
                string.IsNullOrWhiteSpace(reclamado) ? $"o gsettings saiu com o código {processo.ExitCode}" : reclamado.Trim());
        }

        // Trimming removes the trailing newline. For a string key, Ler still returns the value
        // with its quotes, for example "'x'", which SemAspas strips.
        return dito.Trim();
    }
}
