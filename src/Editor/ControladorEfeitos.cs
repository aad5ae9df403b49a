/*
 * Builds and updates the mosaic and blur overlays for rectangular areas of the document image, and
 * shows a dashed placeholder rectangle on a separate canvas layer. `Recortar` converts a rectangle
 * to a pixel region, has `ImagemPixels` process those pixels, and wraps the result in an `Image`
 * placed at the region. `Regenerar` repeats the same work on an existing annotation's `Image`
 * after its box changes. `FatorTela` feeds the block size and blur radius, so it must be set
 * before either call to take effect. `MostrarEspera` and `EsconderEspera` reuse one rectangle,
 * adding it to and removing it from the waiting layer.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

internal sealed class ControladorEfeitos : IControladorEfeitos
{
    private readonly IDocumentoEditor _documento;
    private readonly Canvas _camadaEspera;
    private Rectangle? _espera;

    /// <summary>
    /// Screen factor that `GeometriaUtil` turns into the mosaic block size and blur radius. It
    /// defaults to 1.
    /// </summary>
    public double FatorTela { get; set; } = 1;

    internal ControladorEfeitos(IDocumentoEditor documento, Canvas camadaEspera)
    {
        _documento = documento;
        _camadaEspera = camadaEspera;
    }

    public Control? Recortar(Ferramenta ferramenta, Rect retangulo)
    {
        var regiaoImagem = GeometriaUtil.RegiaoEmPixels(retangulo, _documento.Imagem.PixelSize);
        // Regions under 4 pixels in either dimension produce no overlay; null tells the caller
        // there is nothing to place.
        if (regiaoImagem.Width < 4 || regiaoImagem.Height < 4) return null;
        var bitmap = ferramenta == Ferramenta.Mosaico
            ? ImagemPixels.Mosaico(_documento.Imagem, regiaoImagem, GeometriaUtil.BlocoDoMosaico(FatorTela))
            : ImagemPixels.Desfoque(_documento.Imagem, regiaoImagem, GeometriaUtil.RaioDoDesfoque(FatorTela));
        // The image takes the region's pixel size with `Stretch.Fill`, so the processed bitmap
        // covers exactly the area it hides.
        var recorte = new Image { Source = bitmap, Width = regiaoImagem.Width, Height = regiaoImagem.Height,
                                  Stretch = Stretch.Fill };
        // No mosaico, a interpolacao de baixa qualidade mantem os blocos nitidos ao escalar.
        if (ferramenta == Ferramenta.Mosaico)
            RenderOptions.SetBitmapInterpolationMode(recorte, BitmapInterpolationMode.LowQuality);
        Canvas.SetLeft(recorte, regiaoImagem.X);
        Canvas.SetTop(recorte, regiaoImagem.Y);
        return recorte;
    }

    public void Regenerar(Anotacao anotacao, Rect caixa)
    {
        // Annotations whose visual is not an `Image` are left unchanged.
        if (anotacao.Visual is not Image recorte) return;
        var regiaoImagem = GeometriaUtil.RegiaoEmPixels(caixa, _documento.Imagem.PixelSize);
        // A box that is too small keeps the previous bitmap, size and position instead of removing
        // the overlay.
        if (regiaoImagem.Width < 4 || regiaoImagem.Height < 4) return;
        recorte.Source = anotacao.Ferramenta == Ferramenta.Mosaico
            ? ImagemPixels.Mosaico(_documento.Imagem, regiaoImagem, GeometriaUtil.BlocoDoMosaico(FatorTela))
            : ImagemPixels.Desfoque(_documento.Imagem, regiaoImagem, GeometriaUtil.RaioDoDesfoque(FatorTela));
        recorte.Width = regiaoImagem.Width;
        recorte.Height = regiaoImagem.Height;
        Canvas.SetLeft(recorte, regiaoImagem.X);
        Canvas.SetTop(recorte, regiaoImagem.Y);
        if (anotacao.Ferramenta == Ferramenta.Mosaico)
            RenderOptions.SetBitmapInterpolationMode(recorte, BitmapInterpolationMode.LowQuality);
    }

    public void MostrarEspera(Rect caixa)
    {
        // Created once on first use, then resized and repositioned on later calls.
        _espera ??= new Rectangle { Stroke = new SolidColorBrush(Colors.White, 0.9), StrokeThickness = 1.5,
            StrokeDashArray = new AvaloniaList<double> { 4, 3 }, Fill = new SolidColorBrush(Colors.White, 0.12),
            IsHitTestVisible = false };
        // A minimum of 1 keeps a zero-width or zero-height box visible as an outline.
        _espera.Width = Math.Max(1, caixa.Width);
        _espera.Height = Math.Max(1, caixa.Height);
        Canvas.SetLeft(_espera, caixa.X);
        Canvas.SetTop(_espera, caixa.Y);
        // The `Contains` check stops repeated calls from adding the same child twice.
        if (!_camadaEspera.Children.Contains(_espera)) _camadaEspera.Children.Add(_espera);
    }

    public void EsconderEspera()
    {
        // Does nothing if the rectangle was never created or is already removed.
        if (_espera != null && _camadaEspera.Children.Contains(_espera)) _camadaEspera.Children.Remove(_espera);
    }
}
