using Avalonia.Headless;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(PinguPrint.Tests.AplicativoDeTeste))]

namespace PinguPrint.Tests;

/// <summary>O aplicativo do editor, sem tela: as janelas de verdade rodam nos testes [AvaloniaFact].</summary>
public static class AplicativoDeTeste
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<EditorApplication>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
