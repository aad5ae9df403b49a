/*
 * Shows a small warning strip at the bottom of the editor. Each call to Avisar replaces the text
 * and restarts one timer that hides the strip after 4.5 seconds.
 */
namespace PinguPrint.Editor;

/// <summary>
/// Faixinha de aviso na parte de baixo da janela: mostra a mensagem mais recente e some sozinha depois de alguns segundos.
/// </summary>
internal sealed class Notificador : INotificador
{
    private static readonly TimeSpan Duracao = TimeSpan.FromSeconds(4.5);

    private readonly TextBlock _texto;
    private readonly Border _faixa;
    private readonly DispatcherTimer _relogio;

    internal Notificador()
    {
        _texto = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, MaxWidth = 520, Foreground = new SolidColorBrush(Color.FromRgb(255, 193, 7)) };
        // The strip is hit-test invisible, so clicks pass through it to the editor underneath.
        _faixa = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(16, 16, 20), 0.95),
            BorderBrush = new SolidColorBrush(Colors.White, 0.14), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8), Padding = new Thickness(14, 9), Margin = new Thickness(16, 0, 16, 14),
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom,
            IsVisible = false, IsHitTestVisible = false, Child = _texto
        };
        _relogio = new DispatcherTimer { Interval = Duracao };
        // The timer is stopped in its own Tick, which makes it fire once per message instead of
        // repeating.
        _relogio.Tick += (_, _) => { _relogio.Stop(); _faixa.IsVisible = false; };
    }

    public Control Visual => _faixa;

    public void Avisar(string texto)
    {
        _texto.Text = texto;
        _faixa.IsVisible = true;
        // Stopping before starting resets the countdown, so a new message gets the full 4.5
        // seconds even if the previous one was still showing.
        _relogio.Stop();
        _relogio.Start();
    }

    public void Parar() => _relogio.Stop();
}
