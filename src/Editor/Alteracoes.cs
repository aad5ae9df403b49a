using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PinguPrint.Editor;

/// <summary>
/// As mudanças de cada versão, que a janela "Ajuda" mostra.
///
/// Cada nota é um arquivo Markdown embutido no programa, numa pasta <c>alteracoes</c>, com o
/// nome da versão: <c>0.1.4.0.md</c>. A primeira linha traz a versão, o canal e a data,
/// separados por travessão.
/// </summary>
internal static class Alteracoes
{
    /// <summary>
    /// In .NET resource names the folders are joined by dots. A note at alteracoes/0.1.4.0.md ends
    /// in ".alteracoes.0.1.4.0.md", so matching the dotted segment leaves out other embedded .md
    /// files.
    /// </summary>
    private const string Pasta = ".alteracoes.";

    /// <summary>Todas as versões, da mais nova para a mais antiga.</summary>
    internal static IReadOnlyList<AlteracoesDaVersao> Todas() => Carregadas.Value;

    /// <summary>
    /// The resources are read on the first call only, and every later call gets the same list.
    /// </summary>
    private static readonly System.Lazy<IReadOnlyList<AlteracoesDaVersao>> Carregadas =
        new(Ler);

    private static IReadOnlyList<AlteracoesDaVersao> Ler()
    {
        var assembly = typeof(Alteracoes).Assembly;
        var versoes = new List<AlteracoesDaVersao>();

        foreach (string nome in assembly.GetManifestResourceNames())
        {
            if (!nome.EndsWith(".md", System.StringComparison.Ordinal) ||
                !nome.Contains(Pasta, System.StringComparison.Ordinal))
            {
                continue;
            }

            AlteracoesDaVersao? versao = LerRecurso(assembly, nome);
            // A resource that can't be opened, or has no version in its title, is skipped instead
            // of failing the whole list.
            if (versao != null)
            {
                versoes.Add(versao);
            }
        }

        // A mais nova primeiro.
        return versoes.OrderByDescending(versao => Numerica(versao.Versao)).ToList();
    }

    /// <summary>
    /// The sort is numeric, so 0.1.10 ranks above 0.1.9. A version that TentarLer rejects ranks as
    /// 0.0, with or below every version that parses.
    /// </summary>
    private static System.Version Numerica(string versao) =>
        VerificadorDeAtualizacao.TentarLer(versao, out System.Version numero) ? numero : new System.Version(0, 0);

    private static AlteracoesDaVersao? LerRecurso(Assembly assembly, string nome)
    {
        using Stream? fluxo = assembly.GetManifestResourceStream(nome);
        if (fluxo == null)
        {
            return null;
        }

        using var leitor = new StreamReader(fluxo);
        return Interpretar(leitor.ReadToEnd());
    }

    /// <summary>
    /// A primeira linha não-vazia é o título (<c>Versão — canal — data</c>), a seguinte é o
    /// resumo, e o resto do arquivo é o corpo.
    /// </summary>
    private static AlteracoesDaVersao? Interpretar(string conteudo)
    {
        // Body lines go to MarkdownLeve untrimmed, so a CRLF file must not leave '\r' at the end
        // of each one.
        string[] linhas = conteudo.Replace("\r\n", "\n").Split('\n');

        int i = 0;
        while (i < linhas.Length && linhas[i].Trim().Length == 0) i++;
        // A file that is empty or only blank lines gives no entry.
        if (i >= linhas.Length)
        {
            return null;
        }

        string?[] titulo = linhas[i].Trim().TrimStart('#').Split('—', System.StringSplitOptions.TrimEntries)
                                   .Select(EmBrancoParaNulo).ToArray();
        if (titulo.Length == 0 || titulo[0] is not { Length: > 0 } versao || !char.IsDigit(versao[0]))
        {
            return null;
        }

        int resumo = i + 1;
        while (resumo < linhas.Length && linhas[resumo].Trim().Length == 0) resumo++;

        // With nothing after the title, the summary is empty and the body has no blocks.
        bool temResumo = resumo < linhas.Length;
        return new AlteracoesDaVersao(
            versao,
            titulo.Length > 1 ? titulo[1] : null,
            titulo.Length > 2 ? titulo[2] : null,
            temResumo ? linhas[resumo].Trim() : string.Empty,
            MarkdownLeve.Interpretar(temResumo ? linhas[(resumo + 1)..] : System.Array.Empty<string>()));
    }

    private static string? EmBrancoParaNulo(string texto) =>
        string.IsNullOrWhiteSpace(texto) ? null : texto;
}

/// <summary>As notas de uma versão: o título em partes, o resumo e o corpo já interpretado.</summary>
internal sealed record AlteracoesDaVersao(
    string Versao,
    string? Canal,
    string? Data,
    string Resumo,
    IReadOnlyList<BlocoDeTexto> Corpo)
{
    /// <summary>Versão, canal e data, os que houver, separados por travessão.</summary>
    internal string Titulo =>
        string.Join(" — ", new[] { Versao, Canal, Data }.Where(parte => !string.IsNullOrWhiteSpace(parte)));
}
