/*
 * Floats a small card with a font-size field and a text-colour button just above the comment
 * TextBox being edited. Mostrar binds the card to one box and hooks its LayoutUpdated, so the card
 * follows the box as it moves or grows. Esconder unhooks the box and hides the card. Posicionar
 * maps the box's canvas corner from the document area into the faixa coordinates, clamps it
 * horizontally and flips below the box when there is no room above. Size edits write straight to
 * the document's TamanhoFonte.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>A janelinha de tamanho e cor do texto que aparece ao editar um comentário, acima da letra.</summary>
internal sealed class BarraTexto : IBarraTexto
{
    private readonly IDocumentoEditor _documento;
    private readonly Visual _faixa;
    private readonly NumericUpDown _campoTamanho;
    private readonly Border _amostra;
    private TextBox? _caixa;

    internal BarraTexto(IDocumentoEditor documento, IPaletaCores paleta, Visual faixa)
    {
        _documento = documento;
        _faixa = faixa;
        _campoTamanho = CriarCampoTamanho();
        _amostra = paleta.NovaAmostra();

        var seletorDeCor = new Button { Content = _amostra, Margin = new Thickness(0, 0, 4, 4), Flyout = paleta.Seletor() };
        seletorDeCor.Classes.Add("tbar");
        seletorDeCor.Classes.Add("edicao");
        ToolTip.SetTip(seletorDeCor, "Cor do texto");

        var linha = new WrapPanel();
        linha.Children.Add(_campoTamanho);
        linha.Children.Add(seletorDeCor);
        Cartao = new Border { Background = new SolidColorBrush(Color.FromRgb(16, 16, 20), 0.96), BorderBrush = new SolidColorBrush(Colors.White, 0.16), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(6, 2, 2, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, IsVisible = false, Child = linha };
    }

    public Border Cartao { get; }
    public bool Visivel => Cartao.IsVisible;

    public void Mostrar(TextBox caixa)
    {
        // Unhooks any previous box first, so only one box ever drives the position.
        Esconder();
        _caixa = caixa;
        caixa.LayoutUpdated += AoMudarOLayoutDaCaixa;
        // The sample takes the box's solid foreground colour and falls back to the document
        // colour.
        _amostra.Background = new SolidColorBrush(caixa.Foreground is ISolidColorBrush corOriginal ? corOriginal.Color : _documento.Cor);
        // Setting Value raises ValueChanged, which writes this size back into TamanhoFonte when it
        // differs.
        _campoTamanho.Value = (decimal)caixa.FontSize;
        Cartao.IsVisible = true;
        Reposicionar();
    }

    public void Reposicionar()
    {
        // The card has just become visible and may not be arranged yet, so it is measured
        // directly. DesiredSize includes the margin, which is then subtracted because the margin
        // is what positions the card.
        Cartao.Measure(Size.Infinity);
        var margem = Cartao.Margin;
        Posicionar(new Size(Cartao.DesiredSize.Width - margem.Left - margem.Right, Cartao.DesiredSize.Height - margem.Top - margem.Bottom));
    }

    public void Esconder()
    {
        if (_caixa is not null) _caixa.LayoutUpdated -= AoMudarOLayoutDaCaixa;
        Cartao.IsVisible = false;
        _caixa = null;
    }

    private void AoMudarOLayoutDaCaixa(object? remetente, EventArgs e)
    {
        // Real bounds are used only once the card has been arranged with a non-zero height.
        if (Cartao.Bounds.Height > 0) Posicionar(Cartao.Bounds.Size);
    }

    private void Posicionar(Size tamanho)
    {
        if (_caixa is not { } caixa || !Cartao.IsVisible) return;
        // TranslatePoint gives null when the two visuals share no ancestor, and the card then
        // stays where it is.
        if (_documento.Area.TranslatePoint(CantoDaCaixa(caixa), _faixa) is not { } posicao) return;
        // Math.Max keeps the upper bound at or above zero when the card is wider than the strip.
        // For example, with a 300 strip, a 120 card and x=250, left becomes 180.
        var esquerda = Math.Clamp(posicao.X, 0, Math.Max(0, _faixa.Bounds.Width - tamanho.Width));
        var topo = posicao.Y - tamanho.Height - 6;
        if (topo < 0)
            topo = Math.Min(posicao.Y + caixa.Bounds.Height + 6, Math.Max(0, _faixa.Bounds.Height - tamanho.Height));
        var margem = new Thickness(esquerda, topo, 0, 0);
        // Setting Margin triggers another layout pass, whose LayoutUpdated calls this method
        // again, so the value is written only when it changes.
        if (Cartao.Margin != margem) Cartao.Margin = margem;
    }

    private static Point CantoDaCaixa(Control caixa)
    {
        var esquerda = Avalonia.Controls.Canvas.GetLeft(caixa);
        var topo = Avalonia.Controls.Canvas.GetTop(caixa);
        // Canvas.Left/Top are NaN when they were never set, and they are treated as 0.
        return new Point(double.IsNaN(esquerda) ? 0 : esquerda, double.IsNaN(topo) ? 0 : topo);
    }

    private NumericUpDown CriarCampoTamanho()
    {
        var campo = new NumericUpDown
        {
            Minimum = 8,
            Maximum = 240,
            Increment = 2,
            Width = 104,
            Value = (decimal)_documento.TamanhoFonte,
            FontSize = 12,
            Margin = new Thickness(0, 0, 6, 4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTip.SetTip(campo, "Tamanho da letra do comentário, em pixels");
        campo.ValueChanged += (_, e) =>
        {
            // NewValue is null when the field is cleared, and that case is ignored.
            if (e.NewValue is decimal tamanho) _documento.TamanhoFonte = (double)tamanho;
        };
        return campo;
    }
}
