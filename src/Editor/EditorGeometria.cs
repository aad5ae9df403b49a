using Avalonia;
using Avalonia.Input;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

/// <summary>
/// Mexe na geometria das anotações do editor: a anotação inteira (mover/redimensionar), uma ponta de um traço reto
/// (comprimento), o giro de um traço reto e a ponta do balão. O aplicador só aplica a geometria que o editor manda.
/// </summary>
internal sealed class EditorGeometria(
    IDocumentoEditor documento,
    ISelecaoAnotacoes selecao,
    IAplicadorGeometria geometria,
    IControladorEfeitos efeitos,
    IHistorico historico) : IEditorGeometria
{
    /// <summary>
    /// Snapshot taken in Comecar. Each drag frame is rebuilt from it plus the total pointer delta,
    /// so frames never compound, and Terminar compares against it to decide whether an undo entry
    /// is needed.
    /// </summary>
    private Geometria _geometriaInicial;
    private Point _pontoInicial;
    /// <summary>Direção unitária do traço reto, do rabo para a ponta — base do ajuste de comprimento.</summary>
    private Avalonia.Vector _tracoDirecao;
    private Point _tracoAncora; // a ponta que fica onde está (a "fixa") ao ajustar o comprimento
    private bool _tracoAncoraEhRabo;
    private double _tracoComprimentoInicial;
    private bool _girando;
    private Point _giroCentro, _giroRabo, _giroPonta; // snapshot ao iniciar o giro (ângulo e extremos acumulam a partir daqui)
    private double _giroAnguloInicial;
    /// <summary>
    /// Reset to -1 in Terminar so a later drag without Comecar behaves as a move.
    /// </summary>
    private int _alcaAtiva = -1;

    public bool Editando { get; private set; }

    public void Iniciar(Point ponto, IPointer captura)
    {
        // alça da anotação selecionada sob o ponteiro → edita a geometria; senão, o que estiver embaixo → seleciona-o e o move.
        var alca = selecao.AlcaEm(ponto);
        if (alca >= 0 && selecao.Selecionada is { } daAlca)
        {
            Comecar(daAlca, alca, ponto, captura);
            return;
        }

        // prefere a anotação já selecionada se o ponto cair nela (com uma tolerância de 4px na tela)
        double tolerancia = 4.0 / Math.Max(selecao.Escala, 0.02);
        var jaSelecionada = selecao.Selecionada;
        // Checking the selected annotation first keeps it under the pointer even when another
        // annotation overlaps it there.
        var alvo = (jaSelecionada is not null && AnotacaoGeometria.Contem(jaSelecionada, ponto, tolerancia))
            ? jaSelecionada
            : selecao.AnotacaoEm(ponto);

        if (alvo is null)
        {
            // A click on empty space only clears the selection. Editando stays false, so the
            // matching Terminar returns at once.
            selecao.Selecionar(null);
            return;
        }
        selecao.Selecionar(alvo);
        Comecar(alvo, -1, ponto, captura);
    }

    public void Arrastar(Point ponto)
    {
        var anotacao = selecao.Selecionada;
        if (anotacao is null) return;
        // Measured from the press point, not from the previous frame.
        var delta = ponto - _pontoInicial;

        if (_alcaAtiva < 0)
        {
            // mover o objeto todo — a posição é limitada à imagem pelo tamanho real da caixa da anotação
            var tamanhoReal = AnotacaoGeometria.CaixaDa(anotacao).Size;
            var posicao = geometria.LimitarPosicao(tamanhoReal, _geometriaInicial.Posicao + delta);
            geometria.Aplicar(anotacao, new Geometria(posicao, _geometriaInicial.Tamanho, _geometriaInicial.Pontos), aoVivo: true, redimensionando: false);
        }
        else if (anotacao.Balao is { } balao && _alcaAtiva == AnotacaoGeometria.AlcaDaPonta)
        {
            // a ponta do balão segue o ponteiro, limitada à imagem, e a forma do balão é redesenhada na hora
            balao.Ponta = new Point(Math.Clamp(ponto.X, 0, documento.Imagem!.PixelSize.Width), Math.Clamp(ponto.Y, 0, documento.Imagem!.PixelSize.Height));
            AnotacaoGeometria.RedesenharBalao(anotacao);
            selecao.Atualizar();
        }
        else if (anotacao.EhTracoReto && _alcaAtiva == AnotacaoGeometria.AlcaDeGiro)
            Girar(anotacao, ponto);
        else if (anotacao.EhTracoReto)
            EsticarComprimento(anotacao, ponto);
        else
        {
            // redimensionar pela alça ativa
            var caixa = geometria.Redimensionar(_geometriaInicial, _alcaAtiva, delta);
            geometria.Aplicar(anotacao, new Geometria(caixa.TopLeft, caixa.Size, null), aoVivo: true, redimensionando: true);
        }

        selecao.Atualizar();
    }

    public void Terminar()
    {
        if (!Editando) return;
        // State is cleared before the null-selection return so the next gesture starts clean even
        // if the selection vanished mid-drag.
        Editando = false;
        _alcaAtiva = -1;
        _girando = false;
        efeitos.EsconderEspera();

        var anotacao = selecao.Selecionada;
        if (anotacao is null) return;

        // efeitos (desfoque/pixelado) são regenerados na caixa final, uma única vez, ao fim do arraste
        if (anotacao.Ferramenta is Ferramenta.Desfoque or Ferramenta.Mosaico)
        {
            var caixaFinal = AnotacaoGeometria.GeometriaDe(anotacao);
            // A null size becomes 0×0 here.
            efeitos.Regenerar(anotacao, new Rect(caixaFinal.Posicao, caixaFinal.Tamanho.GetValueOrDefault()));
            anotacao.Visual.IsVisible = true;
        }

        var final = AnotacaoGeometria.GeometriaDe(anotacao);
        // A press without movement leaves the geometry equal to the snapshot and adds no undo
        // entry.
        if (final != _geometriaInicial) historico.RegistrarEdicao(anotacao, _geometriaInicial, final);
        selecao.Atualizar();
    }

    private void Comecar(Anotacao anotacao, int alca, Point ponto, IPointer? captura)
    {
        Editando = true;
        _alcaAtiva = alca;
        _geometriaInicial = AnotacaoGeometria.GeometriaDe(anotacao);
        _pontoInicial = ponto;
        // Capturing on the document area keeps move events arriving while the pointer is outside
        // the annotation.
        captura?.Capture(documento.Area);
        _girando = false;

        // um traço reto: guarda a direção do traço (do rabo para a ponta) ou o estado do giro,
        // pra o ajuste de comprimento e o giro reconstruírem os pontos sem deformar o corpo
        if (alca is AnotacaoGeometria.AlcaRaboDoTraco or AnotacaoGeometria.AlcaPontaDoTraco)
            PrepararComprimento(anotacao, alcaNaPonta: alca == AnotacaoGeometria.AlcaPontaDoTraco);
        else if (alca == AnotacaoGeometria.AlcaDeGiro)
            PrepararGiro(anotacao, ponto);
    }

    private void PrepararComprimento(Anotacao anotacao, bool alcaNaPonta)
    {
        var (rabo, ponta) = AnotacaoGeometria.ExtremosDoTracoReto(anotacao);
        var dx = ponta.X - rabo.X;
        var dy = ponta.Y - rabo.Y;
        var comprimento = Math.Sqrt(dx * dx + dy * dy);
        // Strokes shorter than 1 px have no usable direction. Nothing else is prepared, and
        // EsticarComprimento bails out while _tracoDirecao is zero.
        _tracoDirecao = default;
        if (comprimento < 1.0) return;

        _tracoDirecao = new Avalonia.Vector(dx / comprimento, dy / comprimento);
        _tracoComprimentoInicial = comprimento;
        // Dragging the tip handle keeps the tail fixed, and dragging the tail handle keeps the tip
        // fixed.
        _tracoAncoraEhRabo = alcaNaPonta;
        _tracoAncora = alcaNaPonta ? rabo : ponta;
    }

    private void PrepararGiro(Anotacao anotacao, Point ponto)
    {
        var (rabo, ponta) = AnotacaoGeometria.ExtremosDoTracoReto(anotacao);
        _girando = true;
        _giroCentro = new Point((rabo.X + ponta.X) / 2, (rabo.Y + ponta.Y) / 2);
        _giroRabo = rabo;
        _giroPonta = ponta;
        _giroAnguloInicial = AnguloEmVoltaDe(_giroCentro, ponto);
    }

    /// <summary>Ajusta o comprimento de um traço reto: a ponta <i>sendo arrastada</i> segue o mouse (projetado na
    /// direção do traço, limitada a um mínimo), a outra fica onde está (alça <see cref="AnotacaoGeometria.AlcaRaboDoTraco"/> no rabo,
    /// <see cref="AnotacaoGeometria.AlcaPontaDoTraco"/> na ponta). Reconstrói os pontos na mesma direção, de modo que a inclinação
    /// e o tamanho da cabeça da seta são preservados.</summary>
    private void EsticarComprimento(Anotacao anotacao, Point ponto)
    {
        if (_tracoDirecao.Length < 0.5) return;

        var dx = ponto.X - _tracoAncora.X;
        var dy = ponto.Y - _tracoAncora.Y;
        // Projects the pointer onto the stroke direction. With the tail anchored at (0,0),
        // direction (1,0) and pointer (30,5), proj is 30, so the tip goes to (30,0). With the tip
        // anchored at (100,0) and pointer (20,3), proj is -80, so novo is 80 and the tail goes to
        // (20,0).
        var proj = dx * _tracoDirecao.X + dy * _tracoDirecao.Y;
        var novo = _tracoAncoraEhRabo ? proj : -proj;
        var minimo = anotacao.Ferramenta == Ferramenta.Seta ? 16.0 : 6.0; // comprimento mínimo: pontas da seta não se encontram/cruzam
        // A pointer behind the anchor gives a negative length. The minimum clamp keeps the stroke
        // pointing the same way instead of flipping.
        if (novo < minimo) novo = minimo;
        // Under half a pixel from the starting length, the stroke goes back to its starting geometry.
        if (Math.Abs(novo - _tracoComprimentoInicial) < 0.5) { geometria.Aplicar(anotacao, _geometriaInicial, aoVivo: true, redimensionando: true); return; }

        var ancora = _tracoAncora;
        var movida = _tracoAncoraEhRabo ? ancora + _tracoDirecao * novo : ancora - _tracoDirecao * novo;
        var rabo = _tracoAncoraEhRabo ? ancora : movida;
        var ponta = _tracoAncoraEhRabo ? movida : ancora;

        // fora da imagem: ignora o quadro
        if (!DentroDaImagem(rabo) || !DentroDaImagem(ponta)) return;

        AplicarPontos(anotacao, PontosDoTraco(anotacao, rabo, ponta));
    }

    /// <summary>Giro do traço reto em torno do centro entre as duas pontas: o rabo e a ponta giram pelo ângulo
    /// percorrido pelo ponteiro desde o início do giro.</summary>
    private void Girar(Anotacao anotacao, Point ponto)
    {
        if (!_girando) return;
        var delta = AnguloEmVoltaDe(_giroCentro, ponto) - _giroAnguloInicial;
        // 0.002 rad is about 0.11°; under it the stroke goes back to its starting geometry. No
        // unwrapping is needed: a 2π jump across Atan2's ±π seam rotates to the same points.
        if (Math.Abs(delta) < 0.002) { geometria.Aplicar(anotacao, _geometriaInicial, aoVivo: true, redimensionando: true); return; }

        // Rotates the snapshot endpoints by the total angle, so errors don't accumulate over
        // frames.
        var rabo = GirarPonto(_giroRabo, _giroCentro, delta);
        var ponta = GirarPonto(_giroPonta, _giroCentro, delta);
        if (!DentroDaImagem(rabo) || !DentroDaImagem(ponta)) return; // fora da imagem: ignora o quadro

        AplicarPontos(anotacao, PontosDoTraco(anotacao, rabo, ponta));
    }

    /// <summary>Os pontos do traço reto da ferramenta: seta = a geometria recalculada com a espessura atual
    /// (o tamanho da cabeça não muda ajustando-se o comprimento); os demais = só as duas pontas.</summary>
    private static List<Point> PontosDoTraco(Anotacao anotacao, Point rabo, Point ponta) =>
        anotacao.Ferramenta == Ferramenta.Seta
            ? TracoVisual.PontosDaSeta(rabo, ponta, anotacao.Espessura).ToList()
            : [rabo, ponta];

    /// <summary>Aplica pontos reconstruídos pelo editor: caixa = envelope dos pontos, pontos relativos à caixa.</summary>
    private void AplicarPontos(Anotacao anotacao, IReadOnlyList<Point> pontos)
    {
        // The box is the bounding box of the absolute points. The points are then stored relative
        // to its top-left corner.
        var caixa = GeometriaUtil.CaixaDosPontos(pontos);
        var relativos = new List<Point>(pontos.Count);
        foreach (var p in pontos)
            relativos.Add(new Point(p.X - caixa.X, p.Y - caixa.Y));
        geometria.Aplicar(anotacao,
            new Geometria(caixa.TopLeft, caixa.Size, relativos),
            aoVivo: true, redimensionando: true);
    }

    /// <summary>Rotaciona <paramref name="ponto"/> em torno de <paramref name="centro"/> por <paramref name="angulo"/> (radianos, Avalonia: y para baixo).</summary>
    private static Point GirarPonto(Point ponto, Point centro, double angulo)
    {
        var cos = Math.Cos(angulo);
        var sen = Math.Sin(angulo);
        var dx = ponto.X - centro.X;
        var dy = ponto.Y - centro.Y;
        // With y pointing down, a positive angle turns clockwise on screen.
        return new Point(centro.X + dx * cos - dy * sen, centro.Y + dx * sen + dy * cos);
    }

    /// <summary>Ângulo (em rad, -π..π) de <paramref name="ponto"/> visto do <paramref name="centro"/> — base do
    /// quanto dura o giro (diferença entre o ângulo do ponteiro e do início).</summary>
    private static double AnguloEmVoltaDe(Point centro, Point ponto) =>
        Math.Atan2(ponto.Y - centro.Y, ponto.X - centro.X);

    private bool DentroDaImagem(Point ponto)
    {
        var tamanho = documento.Imagem!.PixelSize;
        // Inclusive bounds, so a point exactly on the right or bottom edge counts as inside.
        return ponto.X >= 0 && ponto.Y >= 0 && ponto.X <= tamanho.Width && ponto.Y <= tamanho.Height;
    }
}
