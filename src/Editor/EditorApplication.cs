/*
 * Avalonia application that applies a dark Fluent theme with Material icon and colour-picker
 * styles. It then chooses what to run from the startup arguments: an export check, resident mode,
 * a selection session, or a plain editor window on a source file and destination.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Material.Icons.Avalonia;

namespace PinguPrint.Editor;

internal sealed class EditorApplication : Application
{
    internal const string ModoVerificacao = "--verificar-exportacao";
    internal const string ModoResidente = "--residente";
    internal const string ModoSelecao = "--selecao";
    internal const string ComEditor = "--com-editor";

    internal static bool UsarX11 { get; set; }

    public override void Initialize()
    {
        RequestedThemeVariant = ThemeVariant.Dark;
        Styles.Add(new FluentTheme());
        Styles.Add(new MaterialIconStyles(null));
        var picker = new Uri("avares://Avalonia.Controls.ColorPicker/");
        Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude(picker)
        {
            Source = new Uri(picker, "Themes/Fluent/Fluent.xaml"),
        });
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var args = desktop.Args ?? [];
            // Modes are tested in order. Anything else with at least two arguments opens the
            // editor, and fewer arguments leave no window at all.
            if (args.Length >= 1 && args[0] == ModoVerificacao)
            {
                // The first three modes may have no main window, so the app stays alive until
                // something calls Shutdown explicitly.
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var pasta = args.Length >= 2 ? args[1] : Path.GetTempPath();
                // Posted at Background priority so the check runs once startup has settled. Its
                // result becomes the exit code that Verificar returns.
                Dispatcher.UIThread.Post(
                    () => desktop.Shutdown(ConferirExportacao(pasta)),
                    DispatcherPriority.Background);
            }
            else if (args.Length >= 1 && args[0] == ModoResidente)
            {
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Residente.Iniciar(desktop, UsarX11);
            }
            else if (args.Length >= 3 && args[0] == ModoSelecao)
            {
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                SessaoDeSelecao.Iniciar(desktop, args[1], args[2], args.Length >= 4 && args[3] == ComEditor);
            }
            else if (args.Length >= 2)
            {
                desktop.MainWindow = new EditorWindow(args[0], args[1]);
            }
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Turns any exception from the check into a message on stderr and exit code 1.
    /// </summary>
    private static int ConferirExportacao(string pasta)
    {
        try
        {
            return VerificacaoExportacao.Executar(pasta);
        }
        catch (Exception falha)
        {
            Console.Error.WriteLine("Não foi possível conferir a exportação: " + falha.Message);
            return 1;
        }
    }
}
