namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 5).
internal static class MigracaoDoNome
{
    internal static IReadOnlyList<string> UltimasAcoes { get; private set; } = [];
    internal static void Executar() { }
}
