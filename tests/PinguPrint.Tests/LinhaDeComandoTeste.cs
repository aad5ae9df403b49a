/*
 * Runs the built program as a separate process with command-line options and checks the exit code
 * and the text of both streams. One test calls ArquivoPng.PodeGravar directly, and the export
 * check runs inside the session script.
 */
namespace PinguPrint.Tests;

/// <summary>As opções da linha de comando que não precisam de sessão gráfica.</summary>
public sealed class LinhaDeComandoTeste
{
    [Fact]
    public void Ajuda_ImprimeOUsoESaiComZero()
    {
        var execucao = Programa.Rodar("--help");

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("pinguprint [opções] [saida.png]", execucao.Saida);
    }

    [Fact]
    public void TesteDeFontes_MontaALista()
    {
        Assert.Equal(0, Programa.Rodar("--teste-fontes").Codigo);
    }

    [Theory]
    [InlineData("xpto", "Não conheço a ferramenta de captura \"xpto\"")]
    [InlineData(null, "--captura precisa do nome da ferramenta")]
    public void FerramentaForcada_DesconhecidaOuAusente_Recusa(string? nome, string mensagem)
    {
        // Without a name, --captura fails on its own. With an unknown name, --sem-editor is passed
        // as well. Both cases must exit with 1 and put the message on standard error.
        var execucao = Programa.Rodar(nome is null ? ["--captura"] : ["--captura", nome, "--sem-editor"]);

        Assert.Equal(1, execucao.Codigo);
        Assert.Contains(mensagem, execucao.Erro);
    }

    [Fact]
    public void Destino_ExistenteQueNaoEhPng_NaoESobrescrito()
    {
        var programa = new Programa();
        string destino = Path.Combine(programa.Casa, "notas.png");
        // An existing file at the destination that is not an image must survive the run unchanged.
        File.WriteAllText(destino, "não é imagem");

        var execucao = programa.Executar("--captura", "maim", "--full", "--sem-editor", destino);

        Assert.Equal(1, execucao.Codigo);
        Assert.Contains("Recusando sobrescrever", execucao.Erro);
        Assert.Equal("não é imagem", File.ReadAllText(destino));
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0 }, true)]
    [InlineData(new byte[] { 137, 80, 78 }, false)]
    [InlineData(new byte[] { 71, 73, 70, 56, 57, 97, 1, 0, 1 }, false)]
    public void Destino_SoOQueNaoExisteOuEhPngPodeSerGravado(byte[]? conteudo, bool pode)
    {
        // A new Programa is used only for its empty temp folder, and nothing is run.
        string caminho = Path.Combine(new Programa().Casa, "destino.png");
        if (conteudo is not null)
            File.WriteAllBytes(caminho, conteudo);

        Assert.Equal(pode, ArquivoPng.PodeGravar(caminho));
    }

    [Fact]
    public void VerificacaoDaExportacao_PassaComOEditorDeVerdade()
    {
        // This check runs inside the session because it drives the real editor.
        var execucao = new Programa().NaSessao("\"$PINGUPRINT\" --verificar-exportacao");

        Assert.Equal(0, execucao.Codigo);
        Assert.Contains("OK — anotações na posição certa", execucao.Saida);
        Assert.Contains("balão OK", execucao.Saida);
    }
}
