/*
 * Checks the uninstall window as a source install would see it. The test uses reflection to
 * overwrite Environment's private cached process path with a path under a prefix, and the window
 * builds its removal command from that prefix. Ticking the box adds commands for the user's
 * settings folder and autostart entry, and Copiar comando puts the whole text on the clipboard.
 * Dispose restores the process path and HOME and deletes the temp home.
 */
using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;

namespace PinguPrint.Tests;

/// <summary>A janela de desinstalar; o caminho do processo (o dos testes é de um build) vira o de uma instalação pela fonte.</summary>
[Collection("casa")]
public sealed class JanelaDesinstalarTeste : IDisposable
{
    /// <summary>
    /// Writing to this static field changes what Environment.ProcessPath returns for the whole test
    /// process, which is why Dispose writes back the value saved when the test was created.
    /// </summary>
    private static readonly FieldInfo CaminhoDoProcesso = typeof(Environment).GetField("s_processPath", BindingFlags.NonPublic | BindingFlags.Static)!;
    private readonly string? _caminhoAntes = Environment.ProcessPath;
    private readonly string? _casaAntes = Environment.GetEnvironmentVariable("HOME");
    private readonly string _casa = Directory.CreateTempSubdirectory("pinguprint-teste-").FullName;

    public JanelaDesinstalarTeste() => Environment.SetEnvironmentVariable("HOME", _casa);

    public void Dispose()
    {
        CaminhoDoProcesso.SetValue(null, _caminhoAntes);
        Environment.SetEnvironmentVariable("HOME", _casaAntes);
        Directory.Delete(_casa, true);
    }

    [AvaloniaFact]
    public async Task InstalacaoPelaFonte_MostraOComandoDoPrefixo_PreferenciasVemDepois_CopiarLevaTudo()
    {
        // With the executable at lib/pinguprint/pinguprint under /opt/pp, the expected command
        // names /opt/pp as the prefix.
        CaminhoDoProcesso.SetValue(null, "/opt/pp/lib/pinguprint/pinguprint");
        var janela = Janelas.Abrir<JanelaDesinstalar>(JanelaDesinstalar.Abrir);
        var comando = janela.Achar<TextBox>();
        string remover = "sudo ./instalar.sh --desinstalar --prefixo /opt/pp";
        Assert.Equal(remover, comando.Text);

        janela.Achar<CheckBox>().IsChecked = true;
        // The commands are joined with Environment.NewLine, one per line, with the removal command
        // first.
        Assert.Equal([remover, "rm -rf ~/.config/pinguprint", "rm -f ~/.config/autostart/pinguprint.desktop"], comando.Text!.Split(Environment.NewLine));

        janela.Achar<Button>(botao => botao.Content is "Copiar comando").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(comando.Text, await janela.Clipboard!.TryGetTextAsync());
        Assert.Contains(janela.Todos<TextBlock>(), texto => texto.Text?.StartsWith("Comando copiado") == true);
        janela.Close();
    }
}
