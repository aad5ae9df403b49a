using Avalonia.Headless;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(PinguPrint.Tests.AplicativoDeTeste))]
// Uma coleção de cada vez: o duplo clique do editor conta o tempo de verdade (500 ms), e os
// programas e a compilação do portal que as outras coleções rodam ao mesmo tempo podiam
// separar os dois cliques.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PinguPrint.Tests;

/// <summary>O aplicativo do editor, sem tela: as janelas de verdade rodam nos testes [AvaloniaFact].</summary>
public static class AplicativoDeTeste
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<EditorApplication>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
