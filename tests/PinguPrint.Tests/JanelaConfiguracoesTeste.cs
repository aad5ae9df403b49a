/*
 * Drives the settings window headless: it opens the window through its own Abrir, changes its
 * controls, then checks what Salvar wrote to the config file or to GNOME's settings. The
 * constructor saves the values of four environment variables, points HOME at a fresh temp folder
 * and clears XDG_CONFIG_HOME, so the config lands under that home's .config. Dispose restores the
 * four variables by index and deletes the folder. Tests in the "casa" collection change
 * process-wide environment, so they run one at a time. The shortcut test starts its own D-Bus
 * daemon, so gsettings uses that private bus instead of the runner's.
 */
using System.Diagnostics;
using System.Text.Json;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace PinguPrint.Tests;

/// <summary>A janela de configurações, com HOME descartável (a coleção "casa" roda uma a uma).</summary>
[Collection("casa")]
public sealed class JanelaConfiguracoesTeste : IDisposable
{
    private const string Atalhos = "org.gnome.settings-daemon.plugins.media-keys";
    private const string Caminhos = "/org/gnome/settings-daemon/plugins/media-keys/custom-keybindings/";
    /// <summary>
    /// The order of this array matters, because _antes is built from it and Dispose restores the
    /// values by the same index.
    /// </summary>
    private readonly string[] _variaveis = ["HOME", "XDG_CONFIG_HOME", "XDG_RUNTIME_DIR", "DBUS_SESSION_BUS_ADDRESS"];
    private readonly string?[] _antes;
    private readonly string _casa = Directory.CreateTempSubdirectory("pinguprint-teste-").FullName;

    public JanelaConfiguracoesTeste()
    {
        // The values are captured before any change, including the two variables that only the
        // shortcut test sets. A variable that was unset is stored as null and is unset again on
        // restore.
        _antes = [.. _variaveis.Select(Environment.GetEnvironmentVariable)];
        Environment.SetEnvironmentVariable("HOME", _casa);
        // This is cleared so that a value inherited from the runner cannot move the config away
        // from the temp home.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
    }

    public void Dispose()
    {
        for (int i = 0; i < _variaveis.Length; i++) Environment.SetEnvironmentVariable(_variaveis[i], _antes[i]);
        Directory.Delete(_casa, true);
    }

    [AvaloniaFact]
    public void Salvar_GravaOConfigJson_EOInicioAutomaticoSegueASessao()
    {
        var janela = Janelas.Abrir<JanelaConfiguracoes>(JanelaConfiguracoes.Abrir);
        janela.Achar<TextBox>().Text = "/tmp/capturas";
        // The last text box is the update address. The spaces around it check that saving trims
        // the value, as the JSON comparison below expects.
        janela.Todos<TextBox>().Last().Text = " http://127.0.0.1:1/latest.json ";
        foreach (string caixa in new[] { "Tocar o som", "Começar pela tela inteira", "Ficar na bandeja", "Abrir a janela pelo X11" })
            Caixa(janela, caixa).IsChecked ^= true;
        Clicar(janela, "Salvar");

        // A successful Salvar hides the window.
        Assert.False(janela.IsVisible);
        var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(_casa, ".config", "pinguprint", "config.json"))).RootElement;
        Assert.Equal("/tmp/capturas http://127.0.0.1:1/latest.json", json.GetProperty("pastaDeSalvamento") + " " + json.GetProperty("enderecoDeAtualizacao"));
        Assert.Equal("False True True True True False", string.Join(' ',
            new[] { "som", "telaInteira", "iniciarComSessao", "usarX11", "abrirEditor", "usarInterfaceDoSistema" }.Select(campo => json.GetProperty(campo).GetBoolean())));
        string autostart = Path.Combine(_casa, ".config", "autostart", "pinguprint.desktop");
        // The autostart entry quotes the path of the current process and passes --residente.
        Assert.Contains($"Exec=\"{Environment.ProcessPath}\" --residente", File.ReadAllText(autostart));

        // Reopening the window reads the saved file back. Turning the tray box off and saving
        // again then removes the autostart entry.
        janela = Janelas.Abrir<JanelaConfiguracoes>(JanelaConfiguracoes.Abrir);
        Assert.Equal("/tmp/capturas", janela.Achar<TextBox>().Text);
        Caixa(janela, "Ficar na bandeja").IsChecked = false;
        Clicar(janela, "Salvar");
        Assert.False(File.Exists(autostart));
    }

    /// <summary>Num D-Bus próprio com o dconf: o atalho da versão antiga é achado pelo comando e sai com Backspace.</summary>
    [AvaloniaFact]
    public void Atalhos_PressionadosNoCampo_VaoParaOGnomeAoSalvar()
    {
        // The private bus gets a runtime folder inside the temp home. Dispose puts the old value
        // back.
        Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", _casa);
        // --print-address makes the daemon write its address as the first line of stdout, which is
        // read next. --nofork keeps the daemon as this process's child, so the Kill in finally
        // stops it.
        using var barramento = Process.Start(new ProcessStartInfo("dbus-daemon", "--session --nofork --print-address") { RedirectStandardOutput = true })!;
        try
        {
            Environment.SetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS", barramento.StandardOutput.ReadLine());
            // These three calls seed one custom shortcut in the old program's style, with the old
            // command and a binding already set.
            Gsettings("set", Atalhos, "custom-keybindings", $"['{Caminhos}custom0/']");
            Gsettings("set", $"{Atalhos}.custom-keybinding:{Caminhos}custom0/", "command", "/usr/bin/easyscreenshot --full");
            Gsettings("set", $"{Atalhos}.custom-keybinding:{Caminhos}custom0/", "binding", "<Super>Print");

            var janela = Janelas.Abrir<JanelaConfiguracoes>(JanelaConfiguracoes.Abrir);
            // The second and third text boxes are the area and full-screen shortcut fields. The
            // area field starts empty, and the full-screen field shows the binding that was found
            // by its old command.
            var (area, inteira) = (janela.Todos<TextBox>().ElementAt(1), janela.Todos<TextBox>().ElementAt(2));
            Assert.Equal(("", "<Super>Print"), (area.Text, inteira.Text));
            area.Focus();
            // Ctrl+Shift+P is accepted and written in GNOME's accelerator form. The bare A that
            // follows is refused with a message and leaves the field as it was.
            janela.KeyPress(Key.P, RawInputModifiers.Control | RawInputModifiers.Shift, PhysicalKey.P, "P");
            janela.KeyPress(Key.A, RawInputModifiers.None, PhysicalKey.A, "a");
            Assert.Equal("<Control><Shift>p", area.Text);
            Assert.Contains(janela.Todos<TextBlock>(), texto => texto.Text?.StartsWith("Essa tecla não serve") == true);
            inteira.Focus();
            // Backspace clears the full-screen shortcut, so saving drops that entry.
            janela.KeyPress(Key.Back, RawInputModifiers.None, PhysicalKey.Backspace, null);
            Clicar(janela, "Salvar");

            Assert.False(janela.IsVisible);
            // After saving, only the new area path is listed, and custom0 is gone from the list.
            Assert.Equal($"['{Caminhos}pinguprint-area/']", Gsettings("get", Atalhos, "custom-keybindings"));
            string novo = $"{Atalhos}.custom-keybinding:{Caminhos}pinguprint-area/";
            Assert.Equal($"'<Control><Shift>p' '{Environment.ProcessPath} --x11'", Gsettings("get", novo, "binding") + " " + Gsettings("get", novo, "command"));
        }
        finally
        {
            // The daemon is stopped even when an assertion above fails.
            barramento.Kill();
        }
    }

    /// <summary>
    /// Boxes are matched by the start of their label, so callers pass only a prefix of the text.
    /// </summary>
    private static CheckBox Caixa(Window janela, string texto) => janela.Achar<CheckBox>(caixa => ((string)caixa.Content!).StartsWith(texto));

    private static void Clicar(Window janela, string texto)
    {
        janela.Achar<Button>(botao => botao.Content as string == texto).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // RunJobs empties the dispatcher queue, so the work queued by the click handler is done
        // before the assertions run.
        Dispatcher.UIThread.RunJobs();
    }

    private static string Gsettings(params string[] argumentos)
    {
        // The output is trimmed, so a gsettings get value comes back without its trailing newline
        // and can be compared exactly.
        using var processo = Process.Start(new ProcessStartInfo("gsettings", argumentos) { RedirectStandardOutput = true })!;
        return processo.StandardOutput.ReadToEnd().Trim();
    }
}
