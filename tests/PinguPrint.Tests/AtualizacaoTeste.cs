using System.Net;

namespace PinguPrint.Tests;

/// <summary>
/// A verificação de atualização, com o arquivo servido por um servidor HTTP local em 127.0.0.1.
/// </summary>
public sealed class AtualizacaoTeste : IDisposable
{
    private readonly HttpListener _servidor = new();
    private readonly string _endereco;
    private string _resposta = "";

    public AtualizacaoTeste()
    {
        int porta = PortaLivre();
        _endereco = $"http://127.0.0.1:{porta}/";
        _servidor.Prefixes.Add(_endereco);
        _servidor.Start();
        _ = Task.Run(Servir);
    }

    public void Dispose() => _servidor.Close();

    [Fact]
    public void VersaoNova_ImprimeAMensagemEOEnderecoESaiComUm()
    {
        _resposta = """{"versao":"9.0.0","canal":"beta","url":"https://exemplo.invalid/9","notas":"x"}""";

        var execucao = Programa.Rodar("--verificar-atualizacao", _endereco + "latest.json");

        Assert.Equal(1, execucao.Codigo);
        Assert.Contains("Versão 9.0.0 (beta) disponível", execucao.Saida);
        Assert.Contains("https://exemplo.invalid/9", execucao.Saida);
    }

    [Fact]
    public void EnderecoSalvo_EhUsadoSemArgumento()
    {
        var programa = new Programa();
        Directory.CreateDirectory(Path.Combine(programa.Casa, ".config", "pinguprint"));
        File.WriteAllText(Path.Combine(programa.Casa, ".config", "pinguprint", "config.json"),
            $$"""{"enderecoDeAtualizacao":"{{_endereco}}latest.json"}""");
        _resposta = $$"""{"versao":"v{{VerificadorDeAtualizacao.VersaoAtual()}}"}""";

        var execucao = programa.Executar("--verificar-atualizacao");

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("a mais recente", execucao.Saida);
    }

    [Theory]
    [InlineData("{\"canal\":\"beta\"}", "não informa a versão")]
    [InlineData("null", "não informa a versão")]
    [InlineData("{\"versao\":\"nova\"}", "Não entendi as versões")]
    [InlineData("<html>", "Não consegui consultar")]
    public async Task ArquivoComDefeito_Falha(string conteudo, string motivo)
    {
        _resposta = conteudo;

        var resultado = await VerificadorDeAtualizacao.VerificarAsync(_endereco + "latest.json");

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

    [Theory]
    [InlineData("0.1.1", nameof(SituacaoDaAtualizacao.HaVersaoNova))]
    [InlineData("0.1.0-pin", nameof(SituacaoDaAtualizacao.EmDia))]
    [InlineData("0.1", nameof(SituacaoDaAtualizacao.EmDia))]
    [InlineData("0.0.9", nameof(SituacaoDaAtualizacao.EmDia))]
    public async Task Comparacao_EhNumericaEIgnoraOSufixo(string publicada, string esperada)
    {
        Assert.Equal("0.1.0", VerificadorDeAtualizacao.VersaoAtual());
        _resposta = $$"""{"versao":"{{publicada}}"}""";

        var resultado = await VerificadorDeAtualizacao.VerificarAsync(_endereco + "latest.json");

        Assert.Equal(esperada, resultado.Situacao.ToString());
    }

    private async Task Servir()
    {
        while (_servidor.IsListening)
        {
            HttpListenerContext contexto;
            try { contexto = await _servidor.GetContextAsync(); }
            catch (Exception) { return; }
            byte[] corpo = System.Text.Encoding.UTF8.GetBytes(_resposta);
            contexto.Response.ContentType = "application/json";
            await contexto.Response.OutputStream.WriteAsync(corpo);
            contexto.Response.Close();
        }
    }

    private static int PortaLivre()
    {
        var ouvinte = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
        ouvinte.Stop();
        return porta;
    }
}
