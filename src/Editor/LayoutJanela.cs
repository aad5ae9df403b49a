namespace PinguPrint.Editor;

/// <summary>
/// O arranjo da janela: a moldura em volta da imagem, a escala do zoom e a escolha entre botões em coluna ou em faixa.
/// Não conhece estado do desenho nem o que cada botão aciona. O estado do documento (imagem, operações) fica em
/// <see cref="IDocumentoEditor"/>; a janela de verdade (tamanho, posição, tela) fica em <see cref="IJanelaFisica"/>.
/// </summary>
internal sealed class LayoutJanela : ILayoutJanela
{
    private readonly IDocumentoEditor _documento;
    private readonly IJanelaFisica _janela;
    private readonly ISelecaoAnotacoes _selecao;
    private readonly IBarraFerramentas _barraFerramentas;
    private readonly IBarraOperacoes _barraOperacoes;
    private readonly IBarraTexto _barraTexto;
    private readonly Border _quadro;
    private readonly ScrollViewer _rolagem;
    /// <summary>
    /// Extra height the column must gain before it returns beside the photo, so it doesn't flip
    /// back and forth at the boundary.
    /// </summary>
    private const double FolgaDaColuna = 24;
    private bool _colunaAbaixo;
    private double _alturaDaColuna;
    private double _escala = 1.0;

    /// <summary>
    /// Set to false by Ctrl+wheel zoom, so a manual zoom switches off fitting to the client area.
    /// </summary>
    public bool AjustarAoCliente { get; set; } = true;

    internal LayoutJanela(
        IDocumentoEditor documento, IJanelaFisica janela, ISelecaoAnotacoes selecao,
        IBarraFerramentas barraFerramentas, IBarraOperacoes barraOperacoes, IBarraTexto barraTexto,
        Border quadro, ScrollViewer rolagem)
    {
        _documento = documento;
        _janela = janela;
        _selecao = selecao;
        _barraFerramentas = barraFerramentas;
        _barraOperacoes = barraOperacoes;
        _barraTexto = barraTexto;
        _quadro = quadro;
        _rolagem = rolagem;
    }

    public double Escala => _escala;

    /// <summary>Roda do mouse: com <b>Ctrl</b> dá zoom na imagem; quando a imagem cabe inteira, troca a espessura da pena; senão rola.</summary>
    public void Roda(object? remetente, PointerWheelEventArgs e)
    {
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            AjustarAoCliente = false;
            // Each notch multiplies or divides by 1.15, e.g. 1.0 → 1.15 → 1.3225. DefinirEscala
            // clamps the result.
            DefinirEscala(e.Delta.Y > 0 ? _escala * 1.15 : _escala / 1.15);
            e.Handled = true;
            return;
        }

        // Half-pixel tolerance for rounding. When the image fits, the wheel changes pen thickness.
        // Otherwise the event stays unhandled and the ScrollViewer scrolls.
        if (_rolagem.Extent.Width <= _rolagem.Viewport.Width + 0.5 &&
            _rolagem.Extent.Height <= _rolagem.Viewport.Height + 0.5)
        {
            _barraFerramentas.PassarEspessura(e.Delta.Y > 0 ? 1 : -1);
            e.Handled = true;
        }
    }

    public void DefinirEscala(double escala)
    {
        // Limited to 5%–800%.
        _escala = Math.Clamp(escala, 0.05, 8.0);
        AjustarModoDaColuna(_escala);
        _selecao.Escala = _escala;
        var img = _documento.Imagem.PixelSize;
        // The frame adds 6 on each axis and never drops below 7. E.g. 1920×1080 at 0.5 gives
        // 966×546.
        _quadro.Width = Math.Max(1, img.Width * _escala) + EstilosEditor.MolduraImagem;
        _quadro.Height = Math.Max(1, img.Height * _escala) + EstilosEditor.MolduraImagem;
        _selecao.Atualizar();
        _barraTexto.Reposicionar();
    }

    /// <summary>Dá a escala e pede à janela o tamanho que a imagem com essa escala precisa.</summary>
    public void PedirTamanhoDaJanela(double escala)
    {
        // Must run first: it decides whether the column sits beside or below, and TamanhoDaJanela
        // reads that.
        DefinirEscala(escala);
        var pedido = TamanhoDaJanela(escala);
        // Within 1.5 px of the current client size, nothing is resized, so rounding differences
        // don't trigger another resize.
        const double Tolerancia = 1.5;
        if (Math.Abs(pedido.Width - _janela.ClientSize.Width) < Tolerancia &&
            Math.Abs(pedido.Height - _janela.ClientSize.Height) < Tolerancia) return;
        _janela.Largura = pedido.Width;
        _janela.Altura = pedido.Height;
    }

    /// <summary>
    /// Dimensiona a janela de modo que a imagem caiba dentro da área útil do monitor onde ela está, sem passar da escala 1 (100%).
    /// Sem <paramref name="permitirCrescer"/>, só age quando a janela precisa encolher.
    /// </summary>
    public void EncaixarNoMonitor(bool permitirCrescer = false)
    {
        var tela = _janela.Tela;
        if (tela is null) return;
        // WorkingArea is in physical pixels. Dividing by scaling gives window units, e.g. 3840 at
        // 2.0 → 1920. A non-positive scaling counts as 1.
        var fator = tela.Scaling > 0 ? tela.Scaling : 1.0;
        var area = new Size(tela.WorkingArea.Width / fator, tela.WorkingArea.Height / fator);

        var img = _documento.Imagem.PixelSize;
        const double Margem = 2;          // de folga nas bordas
        // The right column is rounded up the same way TamanhoDaJanela rounds it.
        var larguraLivre = area.Width - Math.Ceiling(LarguraDaFaixaDaDireita()) - EstilosEditor.MolduraImagem - Margem;
        if (larguraLivre <= 1) return;
        // The bands are measured at frame width, so the frame margin is added back to the free
        // photo width.
        var alturaLivre = area.Height - AlturaDasFaixas(larguraLivre + EstilosEditor.MolduraImagem) - EstilosEditor.MolduraImagem - Margem;
        if (alturaLivre <= 1) return;

        // Capped at 1.0, so the image is never enlarged beyond 100%. E.g. 3000×2000 into 1500×900
        // free gives min(0.5, 0.45) = 0.45.
        var escala = Math.Min(1.0, Math.Min(larguraLivre / img.Width, alturaLivre / img.Height));
        const double Tolerancia = 1.5;
        var pedido = TamanhoDaJanela(escala);
        // With permitirCrescer, return only if the window is already at the requested size.
        // Without it, return unless the request is smaller in at least one dimension, so the
        // window only shrinks.
        if (permitirCrescer
            ? Math.Abs(pedido.Width - _janela.ClientSize.Width) < Tolerancia && Math.Abs(pedido.Height - _janela.ClientSize.Height) < Tolerancia
            : pedido.Width >= _janela.Largura - Tolerancia && pedido.Height >= _janela.Altura - Tolerancia)
            return;
        PedirTamanhoDaJanela(escala);
    }

    /// <summary>Escolhe a escala em que a imagem cabe inteira na área atual da janela (no máximo 100%) e ajusta a janela a ela.</summary>
    public void AjustarImagemAoCliente()
    {
        var img = _documento.Imagem.PixelSize;
        const double Margem = 2;          // de folga da foto nas bordas da janela
        var larguraLivre = _janela.ClientSize.Width - LarguraDaFaixaDaDireita() - EstilosEditor.MolduraImagem - Margem;
        if (larguraLivre <= 1) return;
        var alturaLivre = _janela.ClientSize.Height - AlturaDasFaixas(larguraLivre + EstilosEditor.MolduraImagem) - EstilosEditor.MolduraImagem - Margem;
        if (alturaLivre <= 1) return;
        PedirTamanhoDaJanela(Math.Min(1.0, Math.Min(larguraLivre / img.Width, alturaLivre / img.Height)));
    }

    /// <summary>O tamanho total que a janela precisa ter para a imagem aparecer na escala dada.</summary>
    private Size TamanhoDaJanela(double escala)
    {
        var img = _documento.Imagem.PixelSize;
        // Frame width is rounded up plus 6, and the window adds 2 of edge slack. E.g. 1000 px at
        // 0.5 → 506 + column + 2.
        var quadroLargura = Math.Ceiling(img.Width * escala) + EstilosEditor.MolduraImagem;
        return new Size(
            quadroLargura + Math.Ceiling(LarguraDaFaixaDaDireita()) + 2,
            Math.Ceiling(img.Height * escala) + EstilosEditor.MolduraImagem + AlturaDasFaixas(quadroLargura) + 2);
    }

    /// <summary>Altura das faixas: a de cima mais a de baixo, quando a coluna foi para baixo da foto.</summary>
    private double AlturaDasFaixas(double larguraDaImagem) =>
        Math.Ceiling(AlturaDaFaixaDeCima(larguraDaImagem)) + Math.Ceiling(AlturaDaFaixaDeBaixo(larguraDaImagem));

    /// <summary>Largura da coluna ao lado da foto, no tamanho natural dela, ou 0 quando ela foi para baixo.</summary>
    private double LarguraDaFaixaDaDireita()
    {
        if (_colunaAbaixo) return 0;
        // Measured with unlimited space to get the column's natural width.
        _barraOperacoes.Cartao.Measure(Size.Infinity);
        return _barraOperacoes.Cartao.DesiredSize.Width;
    }

    /// <summary>Altura da faixa de cima (a barra de ferramentas) medida na largura dada.</summary>
    private double AlturaDaFaixaDeCima(double larguraDaImagem)
    {
        _barraFerramentas.Cartao.Measure(new Size(Math.Max(1, larguraDaImagem), double.PositiveInfinity));
        return _barraFerramentas.Cartao.DesiredSize.Height;
    }

    /// <summary>Altura da faixa de baixo (a barra de operações) quando ela foi para baixo, ou 0 se a coluna fica ao lado da foto.</summary>
    private double AlturaDaFaixaDeBaixo(double larguraDisponivel)
    {
        if (!_colunaAbaixo) return 0;
        _barraOperacoes.Cartao.Measure(new Size(Math.Max(1, larguraDisponivel), double.PositiveInfinity));
        return _barraOperacoes.Cartao.DesiredSize.Height;
    }

    /// <summary>Decide se a coluna fica ao lado da foto ou vai para a faixa de baixo, conforme cabe na altura dela. Com a coluna já embaixo, exige uma folga para voltar.</summary>
    private void AjustarModoDaColuna(double escala)
    {
        var img = _documento.Imagem.PixelSize;
        var quadroLargura = Math.Ceiling(img.Width * escala) + EstilosEditor.MolduraImagem;
        var alturaDaFoto = Math.Ceiling(img.Height * escala) + EstilosEditor.MolduraImagem + Math.Ceiling(AlturaDaFaixaDeCima(quadroLargura));
        // Once below, the column needs FolgaDaColuna (24) spare height to return. E.g. column 400,
        // photo 410: beside stays beside, but if already below, 424 > 410 keeps it below.
        var abaixo = AlturaDaColuna() + (_colunaAbaixo ? FolgaDaColuna : 0) > alturaDaFoto;
        _colunaAbaixo = abaixo;
        _barraOperacoes.EmLinha = abaixo;
        ColocarColuna(abaixo);
    }

    private double AlturaDaColuna()
    {
        // Medida só com a coluna ao lado da foto; com ela embaixo, vale a última medida.
        if (!_colunaAbaixo)
        {
            _barraOperacoes.Cartao.Measure(Size.Infinity);
            _alturaDaColuna = _barraOperacoes.Cartao.DesiredSize.Height;
        }
        return _alturaDaColuna;
    }

    /// <summary>Coloca a coluna dos botões ao lado da foto ou numa faixa embaixo da janela inteira.</summary>
    private void ColocarColuna(bool abaixo)
    {
        var cartao = _barraOperacoes.Cartao;
        // Beside: row 0, column 1, spanning two rows. Below: row 2, spanning both columns. The
        // grid needs at least three rows and two columns.
        Grid.SetRow(cartao, abaixo ? 2 : 0);
        Grid.SetColumn(cartao, abaixo ? 0 : 1);
        Grid.SetRowSpan(cartao, abaixo ? 1 : 2);
        Grid.SetColumnSpan(cartao, abaixo ? 2 : 1);
    }
}
