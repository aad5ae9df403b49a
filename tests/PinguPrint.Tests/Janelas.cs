using Avalonia.LogicalTree;

namespace PinguPrint.Tests;

/// <summary>Abre as janelas como o aplicativo abre (pelo Abrir delas) e acha o que está dentro.</summary>
internal static class Janelas
{
    private static readonly List<Window> Abertas = [];

    static Janelas() =>
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (janela, _) => Abertas.Add((Window)janela));

    internal static T Abrir<T>(Action abrir) where T : Window
    {
        abrir();
        Dispatcher.UIThread.RunJobs();
        return Abertas.OfType<T>().Last(janela => janela.IsVisible);
    }

    internal static IEnumerable<T> Todos<T>(this Control raiz) => raiz.GetLogicalDescendants().OfType<T>();

    internal static T Achar<T>(this Control raiz, Func<T, bool>? filtro = null) => raiz.Todos<T>().First(filtro ?? (_ => true));
}
