namespace PinguPrint.Editor;

/// <summary>
/// O que a consulta de atualização achou: a situação, a frase para o usuário e, havendo versão
/// nova, o número, a página publicada e as notas.
/// </summary>
internal sealed record ResultadoDaAtualizacao(
    SituacaoDaAtualizacao Situacao,
    string Detalhe,
    string? Versao,
    string? Url,
    string? Notas)
{
    /// <summary>A página da versão publicada, a que "Abrir página" leva.</summary>
    internal string? Endereco => Url;
}
