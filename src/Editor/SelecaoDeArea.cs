using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

// A tela de seleção: a captura aparece em tela cheia e um retângulo arrastado com o botão
// esquerdo vira o recorte. O recorte sai sempre dos pixels da captura original.
internal sealed class SelecaoDeArea : Window
{
    private readonly SessaoDeSelecao _sessao;
    // A foto e o contorno da seleção ficam em camadas separadas.
    private readonly Canvas _palcoDaFoto = new();
    private readonly Canvas _veu = new();
    /// <summary>
    /// _exibida is either the same instance as _imagem or an upscaled copy of it. _alvoExibido is
    /// the size that copy was made for.
    /// </summary>
    private WriteableBitmap? _imagem;
    private WriteableBitmap? _exibida;
    private PixelSize _alvoExibido;
    private Image? _foto;

    // O tamanho nativo da captura, para devolver o recorte na escala dele.
    private PixelSize _nativoExibido;

    // A área em que a imagem está desenhada, em pontos desta janela. O recorte é mapeado
    // daqui para o tamanho real da captura.
    private Rect _desenhada;
    /// <summary>
    /// Null while no drag is in progress. A left press sets it, and a release that does not confirm
    /// clears it.
    /// </summary>
    private Point? _inicio;
    private Point _atual;
    /// <summary>
    /// Both release and Enter reach Confirmar, and this flag makes the session receive only one
    /// result.
    /// </summary>
    private bool _confirmada;

    internal SelecaoDeArea(SessaoDeSelecao sessao, PixelPoint? posicao)
    {
        _sessao = sessao;
        Title = "PinguPrint — selecione a área";

        // Tela cheia sobre o monitor escolhido, sem a decoração do sistema.
        WindowState = WindowState.FullScreen;
        WindowDecorations = WindowDecorations.None;
        Cursor = new Cursor(StandardCursorType.Cross);
        Background = Brushes.Transparent;
        TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
        ShowInTaskbar = false;

        if (posicao is { } onde)
        {
            Position = onde;
        }

        // As duas camadas cortam no próprio limite.
        _palcoDaFoto.ClipToBounds = true;
        _veu.ClipToBounds = true;

        var camadas = new Grid();
        camadas.Children.Add(_palcoDaFoto);
        camadas.Children.Add(_veu);
        Content = camadas;

        Activated += (_, _) => _sessao.PrimeiraAtivacao();
        PointerPressed += Pressionar;
        PointerMoved += Mover;
        PointerReleased += Soltar;
        KeyDown += Tecla;
        // The size may only be known once the window is full screen, so the photo is rebuilt on
        // every size change.
        SizeChanged += (_, _) => MontarFoto();
    }

    internal void DefinirImagem(WriteableBitmap imagem, PixelSize nativo)
    {
        _imagem = imagem;
        _nativoExibido = nativo;
        // Clearing the cache keeps a copy scaled from the previous capture from being reused for
        // this one.
        _exibida = null;
        _alvoExibido = default;
        MontarFoto();
    }

    // Monta a foto no palco, esticada até a área que o Posicionar calcula.
    private void MontarFoto()
    {
        if (_imagem is null || !PrepararExibida())
        {
            return;
        }

        _palcoDaFoto.Children.Clear();
        _foto = new Image { Source = _exibida, Stretch = Stretch.Fill };

        // A captura no tamanho próprio é reduzida com qualidade; a já ampliada por vizinho
        // mais próximo não é suavizada.
        RenderOptions.SetBitmapInterpolationMode(
            _foto,
            ReferenceEquals(_exibida, _imagem)
                ? BitmapInterpolationMode.HighQuality
                : BitmapInterpolationMode.None);

        _palcoDaFoto.Children.Add(_foto);
        Posicionar();
    }

    // A imagem que o palco mostra. Uma captura mais estreita que a área física da janela é
    // ampliada por vizinho mais próximo até ela; as outras vão como estão.
    private bool PrepararExibida()
    {
        if (_imagem is null)
        {
            return false;
        }

        var area = Bounds.Size;
        if (area.Width <= 0 || area.Height <= 0)
        {
            // O palco ainda sem medida: a de antes serve até a janela se acertar.
            return _exibida is not null;
        }

        // Compared in physical pixels. Example: a window 1920 points wide at scaling 2 is 3840
        // pixels, so a 1920-pixel capture is upscaled to 3840 by the window's physical height.
        if (_imagem.PixelSize.Width >= area.Width * RenderScaling)
        {
            _exibida = _imagem;
            return true;
        }

        var largura = (int)Math.Round(area.Width * RenderScaling);
        var altura = (int)Math.Round(area.Height * RenderScaling);
        // The upscaled copy is rebuilt only when the target size changes.
        if (_exibida is not null && _alvoExibido.Width == largura && _alvoExibido.Height == altura)
        {
            return true;
        }

        _exibida = ImagemPixels.RedimensionarVizinho(_imagem, largura, altura);
        _alvoExibido = new PixelSize(largura, altura);
        return true;
    }

    // A foto ocupa o palco na proporção da captura, centrada.
    private void Posicionar()
    {
        if (_exibida is null || _foto is null)
        {
            return;
        }

        var area = Bounds.Size;
        _desenhada = GeometriaDaSelecao.Encaixar(_exibida.PixelSize.Width, _exibida.PixelSize.Height, area);

        Canvas.SetLeft(_foto, _desenhada.X);
        Canvas.SetTop(_foto, _desenhada.Y);
        _foto.Width = _desenhada.Width;
        _foto.Height = _desenhada.Height;
        AtualizarVeu();
    }

    private void Pressionar(object? _, PointerPressedEventArgs e)
    {
        if (_imagem is null)
        {
            return;
        }

        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // O ponto de partida, preso à área da imagem.
        _inicio = PrenderAoDesenho(e.GetPosition(_veu));
        _atual = _inicio.Value;
        AtualizarVeu();
    }

    private void Mover(object? _, PointerEventArgs e)
    {
        if (_imagem is null || _inicio is null)
        {
            return;
        }

        _atual = PrenderAoDesenho(e.GetPosition(_veu));
        AtualizarVeu();
    }

    private void Soltar(object? _, PointerReleasedEventArgs e)
    {
        if (_imagem is null)
        {
            return;
        }

        // The 4-point minimum in width and height is the same test used in Confirmar and
        // AtualizarVeu. Changing only one would show an outline that does not crop, or the
        // reverse.
        if (SelecaoNoPalco() is { Width: >= 4, Height: >= 4 })
        {
            Confirmar();
            return;
        }

        // Um toque sem arrasto não é recorte: zera a marcação e espera o próximo.
        _inicio = null;
        AtualizarVeu();
    }

    private void Tecla(object? _, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            _sessao.Cancelar();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Enter)
        {
            // Enter without a selection of at least 4 points confirms the whole capture.
            Confirmar();
            e.Handled = true;
        }
    }

    // O ponto do cursor, limitado à área desenhada da imagem. Fora dela, o arrasto continua e o
    // recorte acompanha a borda em vez de travar.
    private Point PrenderAoDesenho(Point ponto)
    {
        if (_desenhada.Width <= 0 || _desenhada.Height <= 0)
        {
            // Before the first layout the drawn area is empty, and the point passes unchanged.
            return ponto;
        }

        return new Point(
            Math.Clamp(ponto.X, _desenhada.Left, _desenhada.Right),
            Math.Clamp(ponto.Y, _desenhada.Top, _desenhada.Bottom));
    }

    private Rect? SelecaoNoPalco()
    {
        if (_inicio is not { } inicio)
        {
            return null;
        }

        var x = Math.Min(inicio.X, _atual.X);
        var y = Math.Min(inicio.Y, _atual.Y);
        return new Rect(x, y, Math.Abs(_atual.X - inicio.X), Math.Abs(_atual.Y - inicio.Y));
    }

    // Recorta a captura na área demarcada (ou inteira, sem seleção) e entrega à sessão na
    // escala nativa.
    private void Confirmar()
    {
        if (_imagem is null || _confirmada)
        {
            return;
        }

        _confirmada = true;

        var tamanho = _imagem.PixelSize;
        var regiao = SelecaoNoPalco() is { Width: >= 4, Height: >= 4 } selecao
            ? RegiaoDaSelecao(selecao, tamanho)
            : new PixelRect(0, 0, tamanho.Width, tamanho.Height);

        var recorte = ImagemPixels.Recortar(_imagem, regiao);
        // The crop is taken from the capture's pixels and then scaled to native size. Example: an
        // 800-pixel region of a 3840-wide capture with a native width of 1920 becomes 400 pixels.
        var tamanhoNativo = GeometriaDaSelecao.TamanhoNativo(regiao, tamanho, _nativoExibido);

        _sessao.Concluir(ImagemPixels.Redimensionar(recorte, tamanhoNativo.Width, tamanhoNativo.Height));
    }

    // O retângulo da seleção, em pontos do palco, convertido em pixels da captura, com pelo
    // menos um pixel de cada lado e dentro da imagem.
    private PixelRect RegiaoDaSelecao(Rect selecao, PixelSize tamanho)
    {
        var (x0, y0) = GeometriaDaSelecao.MapearParaImagem(selecao.TopLeft, _desenhada, tamanho);
        var (x1, y1) = GeometriaDaSelecao.MapearParaImagem(selecao.BottomRight, _desenhada, tamanho);
        var esquerda = Math.Min(x0, x1);
        var topo = Math.Min(y0, y1);
        // MapearParaImagem keeps each coordinate at most Width - 1, so the upper bound here is at
        // least 1 and Math.Clamp never gets a minimum above its maximum. Example: width 1000, x0
        // 990, x1 999 gives 9, within the limit of 10.
        var largura = Math.Clamp(Math.Abs(x1 - x0), 1, tamanho.Width - esquerda);
        var altura = Math.Clamp(Math.Abs(y1 - y0), 1, tamanho.Height - topo);

        return new PixelRect(esquerda, topo, largura, altura);
    }

    // O contorno branco sobre a captura: o recorte demarcado, no tamanho que ele tem na tela.
    private void AtualizarVeu()
    {
        _veu.Children.Clear();

        if (_imagem is null || SelecaoNoPalco() is not { Width: >= 4, Height: >= 4 } selecao)
        {
            return;
        }

        var retangulo = new Rectangle
        {
            Width = selecao.Width,
            Height = selecao.Height,
            Stroke = new SolidColorBrush(Colors.White, 0.95),
            StrokeThickness = 1.5,
        };

        Canvas.SetLeft(retangulo, selecao.X);
        Canvas.SetTop(retangulo, selecao.Y);
        _veu.Children.Add(retangulo);
    }

    // Avisa a sessão que a janela fechou.
    protected override void OnClosed(EventArgs e)
    {
        // The base close handling runs before the session is told.
        base.OnClosed(e);
        _sessao.JanelaFechada();
    }
}
