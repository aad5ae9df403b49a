using Avalonia.VisualTree;

namespace PinguPrint.Editor;

/// <summary>Transparência da janela, fundo da moldura e arrastar pelo chão nu da janela.</summary>
internal sealed class MolduraJanela : IMolduraJanela
{
    private readonly Border _moldura;
    private readonly IJanelaFisica _janela;
    private readonly IJanelaArrastavel _arrastavel;

    internal MolduraJanela(Border moldura, IJanelaFisica janela, IJanelaArrastavel arrastavel)
    {
        _moldura = moldura;
        _janela = janela;
        _arrastavel = arrastavel;
    }

    public void Ajustar()
    {
        var transparente = _janela.Transparente;
        _moldura.Background = transparente ? Brushes.Transparent : new SolidColorBrush(EstilosEditor.CorFundo);
        _moldura.BorderBrush = transparente ? null : new SolidColorBrush(Colors.White, 0.09);
        // Rounded corners and no border only when the window is transparent.
        _moldura.CornerRadius = new CornerRadius(transparente ? EstilosEditor.RaioCantos : 0);
    }

    /// <summary>O chão nu da janela (fora de qualquer botão) arrasta a janela com o botão esquerdo.</summary>
    public void FundoPressionado(object? remetente, PointerPressedEventArgs e)
    {
        if (remetente is not Visual fundo) return;
        if (!e.GetCurrentPoint(fundo).Properties.IsLeftButtonPressed) return;
        // Presses on or inside a Button are left to the button so clicks still work.
        if (e.Source is Visual fonte && fonte.FindAncestorOfType<Button>() is not null) return;
        _arrastavel.Arrastar(e);
        // Marked handled so the press doesn't reach other handlers once the drag starts.
        e.Handled = true;
    }
}
