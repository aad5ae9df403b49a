namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 6).
internal static class VerificacaoEdicao
{
    internal static void Conferir(List<string> falhas, string entrada, string saida, string pasta) => throw new NotImplementedException();
}
