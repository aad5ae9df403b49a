namespace PinguPrint;

/// <summary>
/// A proteção de uma gravação no lugar do original: antes de gravar por cima de
/// um arquivo, confere que ele é mesmo um PNG.
/// </summary>
internal static class ArquivoPng
{
    private static readonly byte[] Assinatura = [137, 80, 78, 71, 13, 10, 26, 10];

    private static bool EhPng(string caminho)
    {
        Span<byte> inicio = stackalloc byte[Assinatura.Length];
        using var leitura = File.OpenRead(caminho);
        // A file shorter than the signature returns fewer bytes and is refused, with no exception
        // for the early end.
        return leitura.ReadAtLeast(inicio, inicio.Length, throwOnEndOfStream: false) == inicio.Length
            && inicio.SequenceEqual(Assinatura);
    }

    /// <summary>
    /// Gravar aqui é seguro? Só o que já existe e não é PNG é recusado: um
    /// caminho que nem existe o escritor cria sozinho.
    /// </summary>
    internal static bool PodeGravar(string caminho)
        => !File.Exists(caminho) || EhPng(caminho);
}
