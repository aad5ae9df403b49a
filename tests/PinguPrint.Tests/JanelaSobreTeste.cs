/*
 * Exercises the About window against a local update server. The constructor saves a config whose
 * update address is that server, and the test changes the server's Resposta between clicks. A
 * newer version shows its notes and the open-page button, and the current version hides that
 * button. Each link button is checked by the window it opens. Dispose stops the server, restores
 * HOME and deletes the temp home.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;

namespace PinguPrint.Tests;

/// <summary>A janela Sobre, com o arquivo de atualização servido em 127.0.0.1 e HOME descartável.</summary>
[Collection("casa")]
public sealed class JanelaSobreTeste : IDisposable
{
    private readonly string? _casaAntes = Environment.GetEnvironmentVariable("HOME");
    private readonly string _casa = Directory.CreateTempSubdirectory("pinguprint-teste-").FullName;
    private readonly ServidorDeAtualizacao _servidor = new();

    public JanelaSobreTeste()
    {
        Environment.SetEnvironmentVariable("HOME", _casa);
        // The config is saved after HOME changes, so it lands in the temp home, where the window
        // reads it.
        new Configuracao { EnderecoDeAtualizacao = _servidor.Endereco }.Salvar();
    }

    public void Dispose()
    {
        _servidor.Dispose();
        Environment.SetEnvironmentVariable("HOME", _casaAntes);
        Directory.Delete(_casa, true);
    }

    [AvaloniaFact]
    public async Task Verificar_VersaoNovaOfereceAbrirPagina_EmDiaTiraOBotao_EAbreAlteracoesEDesinstalar()
    {
        string atual = VerificadorDeAtualizacao.VersaoAtual();
        var janela = Janelas.Abrir<JanelaSobre>(JanelaSobre.Abrir);
        // The header line starts with the current version, followed by the UI library's name.
        Assert.Contains(janela.Todos<TextBlock>(), texto => texto.Text?.StartsWith(atual + "  ·  Avalonia 12.") == true);

        _servidor.Resposta = """{"versao":"9.0.0","url":"https://exemplo.invalid/9","notas":"novidades"}""";
        await Verificar(janela, $"Versão 9.0.0 disponível — você tem {atual}. — novidades");
        Assert.True(janela.Achar<Button>(botao => botao.Content is "Abrir página").IsVisible);

        // In this $$ raw string, single braces stay literal JSON and only {{atual}} is replaced by
        // the current version.
        _servidor.Resposta = $$"""{"versao":"{{atual}}"}""";
        await Verificar(janela, $"Você está na versão {atual}, a mais recente.");
        Assert.False(janela.Achar<Button>(botao => botao.Content is "Abrir página").IsVisible);

        // Janelas.Abrir fails unless the click opened a visible window of the expected type. Each
        // window is closed right away.
        Janelas.Abrir<JanelaAlteracoes>(() => Clicar(janela, "Ver alterações")).Close();
        Janelas.Abrir<JanelaDesinstalar>(() => Clicar(janela, "Como desinstalar")).Close();
        janela.Close();
    }

    private static async Task Verificar(JanelaSobre janela, string esperado)
    {
        Clicar(janela, "Verificar atualização");
        // The check finishes asynchronously, so the loop polls up to 250 times at 20 ms, about
        // five seconds. The assertion after the loop fails if the text never appears.
        for (int vez = 0; vez < 250 && !janela.Todos<TextBlock>().Any(texto => texto.Text == esperado); vez++)
            await Task.Delay(20);
        Assert.Contains(esperado, janela.Todos<TextBlock>().Select(texto => texto.Text));
    }

    private static void Clicar(Window janela, string texto) =>
        janela.Achar<Button>(botao => botao.Content as string == texto).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
}
