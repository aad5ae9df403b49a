/*
 * Handles one press-drag-release gesture that draws an annotation. Comecar records the tool and
 * origin, captures the pointer and adds a preview shape: a path for pen, line and arrow, or a
 * rectangle or ellipse. Mover reshapes that preview. Terminar either registers it in the history,
 * removes it when it is too small, or replaces it with a speech balloon or a region effect. The
 * preview fields and the pen's point list are shared between these calls and are cleared once the
 * gesture ends.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;

namespace PinguPrint.Editor;

internal sealed class DesenhoPonteiro : IDesenhoPonteiro
{
    private readonly IDocumentoEditor _documento;
    private readonly IHistorico _historico;
    private readonly IControladorEfeitos _efeitos;
    private readonly INotificador _notificador;
    private readonly IEditorTexto _texto;
    /// <summary>
    /// Tool, origin and the preview fields persist from Comecar to Terminar. Only one of _caminho,
    /// _caixa and _elipse is set during a gesture.
    /// </summary>
    private Ferramenta _ferramenta;
    private Avalonia.Point _origem;
    private Path? _caminho;
    private Rectangle? _caixa;
    private Ellipse? _elipse;
    /// <summary>
    /// Pen points in area coordinates. The list is reused across gestures, so RegistrarTraco copies
    /// it before registering.
    /// </summary>
    private readonly List<Avalonia.Point> _pontos = new();

    internal DesenhoPonteiro(IDocumentoEditor documento, IHistorico historico, IControladorEfeitos efeitos, INotificador notificador, IEditorTexto texto)
    {
        _documento = documento; _historico = historico; _efeitos = efeitos; _notificador = notificador; _texto = texto;
    }

    public bool Ativo { get; private set; }

    public void Comecar(Ferramenta ferramenta, Avalonia.Point ponto, Avalonia.Input.IPointer? captura)
    {
        Ativo = true;
        _ferramenta = ferramenta;
        _origem = ponto;
        // Capturing to the area keeps move and release events coming even when the pointer leaves
        // it mid-drag.
        captura?.Capture(_documento.Area);
        // Stroke tools get a path that is drawn right away from the single origin point. The other
        // tools get a rectangle or ellipse preview.
        if (ferramenta is Ferramenta.Caneta or Ferramenta.Linha or Ferramenta.Seta)
        {
            _pontos.Clear();
            _pontos.Add(ponto);
            _caminho = TracoVisual.Criar(_documento.Cor, _documento.Espessura, ferramenta == Ferramenta.Seta);
            _documento.Area.Children.Add(_caminho);
            AtualizarTraco(ponto);
            return;
        }
        switch (ferramenta)
        {
            case Ferramenta.Retangulo: _caixa = new Rectangle { Stroke = new Avalonia.Media.SolidColorBrush(_documento.Cor), StrokeThickness = _documento.Espessura }; break;
            case Ferramenta.Realce: _caixa = new Rectangle { Fill = new Avalonia.Media.SolidColorBrush(_documento.Cor, 0.35) }; break;
            case Ferramenta.Elipse: _elipse = new Ellipse { Stroke = new Avalonia.Media.SolidColorBrush(_documento.Cor), StrokeThickness = _documento.Espessura }; break;
            // The balloon rectangle is only a drag guide. Terminar removes it and builds the real
            // balloon.
            case Ferramenta.Balao: _caixa = new Rectangle { Stroke = new Avalonia.Media.SolidColorBrush(_documento.Cor), StrokeThickness = 2, Fill = _documento.BalaoComFundo ? new Avalonia.Media.SolidColorBrush(_documento.CorFundoBalao, 0.5) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 0.12) }; break;
            // Mosaic and blur show a dashed selection box that is removed before the effect is
            // applied.
            case Ferramenta.Mosaico or Ferramenta.Desfoque: _caixa = new Rectangle { Stroke = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 0.9), StrokeThickness = 1, StrokeDashArray = new Avalonia.Collections.AvaloniaList<double> { 4, 3 }, Fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 0.15) }; break;
        }
        if (_caixa != null) { _documento.Area.Children.Add(_caixa); }
        else if (_elipse != null) { _documento.Area.Children.Add(_elipse); }
    }

    public void Mover(Avalonia.Point ponto)
    {
        if (_caminho is not null)
        {
            if (_ferramenta == Ferramenta.Caneta)
            {
                var ultimo = _pontos[^1];
                // The pen adds a point only after moving at least 1 unit on some axis, so tiny
                // jitters do not bloat the point list.
                if (System.Math.Abs(ponto.X - ultimo.X) < 1 && System.Math.Abs(ponto.Y - ultimo.Y) < 1) return;
                _pontos.Add(ponto);
            }
            // Line and arrow keep only the origin and redraw up to the current point on every
            // move.
            AtualizarTraco(ponto);
            return;
        }
        var retangulo = RetanguloDoArrasto(ponto);
        if (_caixa is not null) { GeometriaUtil.Posicionar(_caixa, retangulo); return; }
        if (_elipse is not null) { GeometriaUtil.Posicionar(_elipse, retangulo); }
    }

    public void Terminar(Avalonia.Point pontoFinal, Avalonia.Input.IPointer? captura)
    {
        // Guards against a release with no drawing started, for example after a press that went to
        // another tool.
        if (!Ativo) return;
        Ativo = false;
        captura?.Capture(null);
        var retangulo = RetanguloDoArrasto(pontoFinal);
        if (_caminho is not null)
        {
            var caminho = _caminho; _caminho = null;
            var distancia = System.Math.Sqrt(System.Math.Pow(pontoFinal.X - _origem.X, 2) + System.Math.Pow(pontoFinal.Y - _origem.Y, 2));
            // A pen stroke is kept once it has a second point. A line or arrow must span at least
            // 4 units: origin (0,0) to (3,2) is about 3.6, so that preview is removed.
            if (_ferramenta == Ferramenta.Caneta ? _pontos.Count > 1 : distancia >= 4)
            { RegistrarTraco(caminho, pontoFinal); return; }
            _documento.Area.Children.Remove(caminho);
            return;
        }
        if (_caixa is not null)
        {
            var caixaDesenho = _caixa; _caixa = null;
            if (_ferramenta == Ferramenta.Balao)
            {
                _documento.Area.Children.Remove(caixaDesenho);
                // A balloon needs at least 8 by 8. A smaller drag leaves nothing behind.
                if (retangulo.Width >= 8 && retangulo.Height >= 8) CriarBalao(retangulo);
                return;
            }
            if (_ferramenta is Ferramenta.Mosaico or Ferramenta.Desfoque)
            {
                _documento.Area.Children.Remove(caixaDesenho);
                AplicarEfeitoDeRegiao(_ferramenta, retangulo);
                return;
            }
            // Rectangles and highlights under 2 units on either side count as accidental clicks
            // and are discarded.
            if (retangulo.Width >= 2 && retangulo.Height >= 2) _historico.Registrar(_ferramenta, caixaDesenho);
            else _documento.Area.Children.Remove(caixaDesenho);
            return;
        }
        if (_elipse is null) return;
        var elipse = _elipse; _elipse = null;
        // Same 2-unit minimum as for rectangles.
        if (retangulo.Width >= 2 && retangulo.Height >= 2) _historico.Registrar(Ferramenta.Elipse, elipse);
        else _documento.Area.Children.Remove(elipse);
    }

    private Avalonia.Rect RetanguloDoArrasto(Avalonia.Point ponto)
    {
        var retangulo = GeometriaUtil.Normalizar(_origem, ponto);
        // A square balloon keeps the drag normalized but squared, anchored at the origin, so
        // preview and result match.
        return _ferramenta == Ferramenta.Balao && _documento.BalaoQuadrado ? GeometriaUtil.Quadrado(retangulo, _origem) : retangulo;
    }

    private void AtualizarTraco(Avalonia.Point fim)
    {
        if (_caminho is null) return;
        switch (_ferramenta)
        {
            case Ferramenta.Caneta: TracoVisual.AplicarLivre(_caminho, _pontos); break;
            case Ferramenta.Linha: TracoVisual.AplicarLinha(_caminho, _origem, fim); break;
            // The default branch covers the arrow, the only other tool that creates a path.
            default: TracoVisual.AplicarSeta(_caminho, _origem, fim, _documento.Espessura); break;
        }
    }

    private void AplicarEfeitoDeRegiao(Ferramenta ferramenta, Avalonia.Rect retangulo)
    {
        // The effect's mark is registered only when Recortar returns one. Any exception becomes a
        // user notice instead of ending the gesture with an error.
        try { if (_efeitos.Recortar(ferramenta, retangulo) is { } marca) _historico.Registrar(ferramenta, marca); }
        catch (System.Exception erro) { _notificador.Avisar("Não foi possível aplicar o efeito: " + erro.Message); }
    }

    private void RegistrarTraco(Path caminho, Avalonia.Point pontoFinal)
    {
        // Redrawing with the release point makes the registered shape reflect the final position,
        // not just the last move.
        AtualizarTraco(pontoFinal);
        var ferramenta = _ferramenta;
        // The arrow's points come from the arrow outline, not only its two ends, so the bounding
        // box covers the arrowhead.
        var mundo = ferramenta switch { Ferramenta.Caneta => new List<Avalonia.Point>(_pontos), Ferramenta.Linha => new List<Avalonia.Point> { _origem, pontoFinal }, _ => new List<Avalonia.Point>(TracoVisual.PontosDaSeta(_origem, pontoFinal, _documento.Espessura)) };
        var caixa = GeometriaUtil.CaixaDosPontos(mundo);
        var relativos = new List<Avalonia.Point>(mundo.Count);
        // Points become relative to the bounding box. Points (10,20) and (30,50) give a box at
        // (10,20) of size 20x30, and relative points (0,0) and (20,30).
        foreach (var p in mundo) relativos.Add(new Avalonia.Point(p.X - caixa.X, p.Y - caixa.Y));
        // The path is moved and sized to its box so the relative points line up with its area
        // coordinates.
        Avalonia.Controls.Canvas.SetLeft(caminho, caixa.X);
        Avalonia.Controls.Canvas.SetTop(caminho, caixa.Y);
        caminho.Width = caixa.Width;
        caminho.Height = caixa.Height;
        // The registered annotation keeps the relative points and thickness, and is then redrawn
        // at the box size.
        AnotacaoGeometria.RedesenharTraco(_historico.Registrar(ferramenta, caminho, pontos: relativos, espessura: _documento.Espessura), caixa.Size);
    }

    private void CriarBalao(Avalonia.Rect caixa)
    {
        var caminho = new Path { StrokeThickness = 2, StrokeJoin = Avalonia.Media.PenLineJoin.Round };
        var texto = new Avalonia.Controls.TextBlock
        { Foreground = new Avalonia.Media.SolidColorBrush(_documento.Cor), FontSize = _documento.TamanhoFonte, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        // The balloon is one canvas holding outline and text, and it ignores hit tests.
        var marca = new Avalonia.Controls.Canvas { IsHitTestVisible = false };
        marca.Children.Add(caminho);
        marca.Children.Add(texto);
        _documento.Area.Children.Add(marca);
        // The tail tip sits below the box centre, by 70% of the height or at least 24. A height of
        // 40 puts it 28 below the bottom, and a height of 20 puts it 24 below.
        var estado = new EstadoBalao
        {
            Caixa = caixa,
            Ponta = new Avalonia.Point(caixa.Center.X, caixa.Bottom + System.Math.Max(24, caixa.Height * 0.7)),
            Quadrado = _documento.BalaoQuadrado,
            ComFundo = _documento.BalaoComFundo,
            CorFundo = _documento.CorFundoBalao,
            Cor = _documento.Cor,
        };
        var anotacao = _historico.Registrar(Ferramenta.Balao, marca, pontos: new List<Avalonia.Point> { estado.Ponta }, espessura: _documento.Espessura);
        // The state must be attached before RedesenharBalao, which draws from it.
        anotacao.Balao = estado;
        AnotacaoGeometria.RedesenharBalao(anotacao);
        // Text editing opens right away, inset from the box's top-left corner. When it opens, the
        // text width is the box width minus both insets.
        _texto.Iniciar(new Avalonia.Point(caixa.X + BalaoVisual.Recuo, caixa.Y + BalaoVisual.Recuo), anotacao);
        if (_texto.Aberto) _texto.DefinirLarguraDaCaixa(caixa.Width - 2 * BalaoVisual.Recuo);
    }
}
