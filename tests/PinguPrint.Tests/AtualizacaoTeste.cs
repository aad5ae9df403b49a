/*
 * Tests the update check against a local HTTP server, and each test sets the reply body before
 * calling. Some tests run the command line with --verificar-atualizacao and read the exit code and
 * output. Others call VerificadorDeAtualizacao.VerificarAsync directly and check the situation and
 * detail. Each test instance has its own server, released in Dispose.
 */
namespace PinguPrint.Tests;

/// <summary>
/// A verificação de atualização, com o arquivo servido por um servidor HTTP local em 127.0.0.1.
/// </summary>
public sealed class AtualizacaoTeste : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test has its own server and reply.
    /// </summary>
    private readonly ServidorDeAtualizacao _servidor = new();

    public void Dispose() => _servidor.Dispose();

    [Fact]
    public void VersaoNova_ImprimeAMensagemEOEnderecoESaiComUm()
    {
        // The exit codes across these tests: 1 for a newer version, 0 when up to date, 2 without
        // an address.
        _servidor.Resposta = """{"versao":"9.0.0","canal":"beta","url":"https://exemplo.invalid/9","notas":"x"}""";

        var execucao = Programa.Rodar("--verificar-atualizacao", _servidor.Endereco);

        Assert.Equal(1, execucao.Codigo);
        Assert.Contains("Versão 9.0.0 (beta) disponível", execucao.Saida);
        Assert.Contains("https://exemplo.invalid/9", execucao.Saida);
    }

    [Fact]
    public void EnderecoSalvo_EhUsadoSemArgumento()
    {
        // This writes config.json under the instance's home before it runs, so the address comes
        // from the saved setting and not from an argument.
        var programa = new Programa();
        Directory.CreateDirectory(Path.Combine(programa.Casa, ".config", "pinguprint"));
        File.WriteAllText(Path.Combine(programa.Casa, ".config", "pinguprint", "config.json"),
            $$"""{"enderecoDeAtualizacao":"{{_servidor.Endereco}}"}""");
        // The "v" prefix must be accepted, and the same version as the running one counts as
        // current.
        _servidor.Resposta = $$"""{"versao":"v{{VerificadorDeAtualizacao.VersaoAtual()}}"}""";

        var execucao = programa.Executar("--verificar-atualizacao");

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("a mais recente", execucao.Saida);
    }

    /// <summary>
    /// A missing version and a JSON null both say the version is absent. A non-numeric version
    /// fails at the comparison. Non-JSON fails the query itself.
    /// </summary>
    [Theory]
    [InlineData("{\"canal\":\"beta\"}", "não informa a versão")]
    [InlineData("null", "não informa a versão")]
    [InlineData("{\"versao\":\"nova\"}", "Não entendi as versões")]
    [InlineData("<html>", "Não consegui consultar")]
    public async Task ArquivoComDefeito_Falha(string conteudo, string motivo)
    {
        _servidor.Resposta = conteudo;

        var resultado = await VerificadorDeAtualizacao.VerificarAsync(_servidor.Endereco);

        Assert.Equal(SituacaoDaAtualizacao.Falhou, resultado.Situacao);
        Assert.Contains(motivo, resultado.Detalhe);
    }

    [Fact]
    public void SemEndereco_SaiComDois()
    {
        var execucao = Programa.Rodar("--verificar-atualizacao");

        Assert.Equal(2, execucao.Codigo);
        Assert.Contains("Sem endereço de atualização", execucao.Saida);
    }

    /// <summary>
    /// With 0.1.0 running: 0.1.1 is newer, 0.1.0-pin drops the suffix and is equal, 0.1 counts as
    /// equal, and 0.0.9 is older but still reported as up to date.
    /// </summary>
    [Theory]
    [InlineData("0.1.1", nameof(SituacaoDaAtualizacao.HaVersaoNova))]
    [InlineData("0.1.0-pin", nameof(SituacaoDaAtualizacao.EmDia))]
    [InlineData("0.1", nameof(SituacaoDaAtualizacao.EmDia))]
    [InlineData("0.0.9", nameof(SituacaoDaAtualizacao.EmDia))]
    public async Task Comparacao_EhNumericaEIgnoraOSufixo(string publicada, string esperada)
    {
        // The rows only hold while the running version is exactly 0.1.0; this assert fails first
        // if it changes.
        Assert.Equal("0.1.0", VerificadorDeAtualizacao.VersaoAtual());
        _servidor.Resposta = $$"""{"versao":"{{publicada}}"}""";

        var resultado = await VerificadorDeAtualizacao.VerificarAsync(_servidor.Endereco);

        Assert.Equal(esperada, resultado.Situacao.ToString());
    }
}
