/*
 * Draws the selection overlay for the annotation marked in the document and picks the mouse cursor
 * for the point under the pointer. One overlay canvas, sized to the image and built once, holds a
 * dashed outline, eight resize handles and a balloon tip marker. For straight strokes it also
 * holds a frame that follows the line, two end handles and a rotation handle. Atualizar shows,
 * hides and places these from the current selection, dividing their sizes by Escala so they look
 * the same at any zoom. Hit testing is delegated to AnotacaoGeometria, and the handle index it
 * returns drives the cursor choice.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace PinguPrint.Editor;

internal sealed class SelecaoAnotacoes : ISelecaoAnotacoes
{
    /// <summary>
    /// Entry i is the cursor for resize handle i, so this order must match
    /// AnotacaoGeometria.PosicoesDasAlcas: corners and sides from top left to bottom right.
    /// </summary>
    private static readonly StandardCursorType[] CursoresDasAlcas =
    [
        StandardCursorType.TopLeftCorner, StandardCursorType.TopSide, StandardCursorType.TopRightCorner,
        StandardCursorType.LeftSide, StandardCursorType.RightSide,
        StandardCursorType.BottomLeftCorner, StandardCursorType.BottomSide, StandardCursorType.BottomRightCorner
    ];

    private readonly IDocumentoEditor _documento;
    private readonly Rectangle _contorno;
    private readonly Path _contornoTraco;
    private readonly Ellipse _alcaPontaDoBalao;
    private readonly Border _alcaRaboDoTraco;
    private readonly Border _alcaPontaDoTraco;
    private readonly Ellipse _alcaGiro;
    private readonly List<Border> _alcas = [];
    /// <summary>
    /// Cursors are created on first use and then reused. This lets AtualizarCursor compare by
    /// reference and skip reassigning an unchanged cursor.
    /// </summary>
    private Cursor[]? _cursoresDasAlcas;
    private Cursor? _cursorDeMover;
    private Cursor? _cursorComum;
    private Cursor? _cursorDeGirar;

    /// <summary>
    /// View zoom, used to scale handle sizes and passed to the hit tests.
    /// </summary>
    public double Escala { get; set; } = 1;

    internal SelecaoAnotacoes(IDocumentoEditor documento)
    {
        _documento = documento;
        _contorno = new Rectangle
        {
            Stroke = new SolidColorBrush(Colors.White, 0.9),
            StrokeThickness = 1.5,
            StrokeDashArray = [4, 3],
            IsHitTestVisible = false
        };
        _contornoTraco = new Path
        {
            Stroke = new SolidColorBrush(Colors.White, 0.9),
            StrokeThickness = 1.5,
            StrokeDashArray = [4, 3],
            IsVisible = false,
            IsHitTestVisible = false
        };
        // As alças não recebem cliques, elas ficam por sobre a anotação e não podem bloquear
        Camada = new Canvas
        {
            Width = documento.TamanhoImagem.Width,
            Height = documento.TamanhoImagem.Height,
            IsHitTestVisible = false,
            IsVisible = false
        };
        Camada.Children.Add(_contorno);
        Camada.Children.Add(_contornoTraco);
        // One square handle per entry of PosicoesDasAlcas, added in the same order so _alcas[i] is
        // handle index i.
        for (int i = 0; i < AnotacaoGeometria.PosicoesDasAlcas.Length; i++)
        {
            Border alca = AlcaQuadrada();
            _alcas.Add(alca);
            Camada.Children.Add(alca);
        }
        _alcaPontaDoBalao = new Ellipse
        {
            Fill = new SolidColorBrush(Colors.White, 0.95),
            Stroke = new SolidColorBrush(Color.FromRgb(0x1A, 0x1A, 0x1A), 1),
            StrokeThickness = 1,
            IsVisible = false,
            IsHitTestVisible = false
        };
        Camada.Children.Add(_alcaPontaDoBalao);
        _alcaRaboDoTraco = AlcaQuadrada();
        _alcaPontaDoTraco = AlcaQuadrada();
        _alcaGiro = new Ellipse
        {
            Fill = new SolidColorBrush(Colors.White, 0.95),
            Stroke = new SolidColorBrush(Color.FromRgb(0x1A, 0x1A, 0x1A), 1),
            StrokeThickness = 1.5,
            IsVisible = false,
            IsHitTestVisible = false
        };
        // Children added later draw on top, so the rotation handle sits above the stroke end
        // handles and the outlines.
        Camada.Children.Add(_alcaRaboDoTraco);
        Camada.Children.Add(_alcaPontaDoTraco);
        Camada.Children.Add(_alcaGiro);
    }

    private static Border AlcaQuadrada() => new()
    {
        Background = new SolidColorBrush(Colors.White, 0.95),
        BorderBrush = new SolidColorBrush(Color.FromRgb(0x1A, 0x1A, 0x1A), 1),
        BorderThickness = new Avalonia.Thickness(1),
        IsHitTestVisible = false
    };

    public Canvas Camada { get; }

    public Anotacao? Selecionada => _documento.Selecionada;

    public void Selecionar(Anotacao? anotacao)
    {
        _documento.Selecionada = anotacao;
        Atualizar();
    }

    public void Atualizar()
    {
        // The overlay is visible only with a selection while the cursor tool is active, but the
        // handles are still placed for any selection.
        Camada.IsVisible = Selecionada is not null && _documento.FerramentaAtiva == Ferramenta.Cursor;
        if (Selecionada is not { } anotacao)
        {
            return;
        }
        // The 0.02 floor caps the factor at 50. Example: Escala 2 gives fator 0.5 and lado 5 image
        // pixels, which shows as 10 screen pixels.
        double fator = 1 / Math.Max(Escala, 0.02);
        double lado = 10 * fator;
        // O traço reto tem a seleção dele
        if (anotacao.EhTracoReto && anotacao.Pontos is { Count: >= 2 })
        {
            // Straight strokes with at least two points get the frame along the line instead of
            // the box and its eight handles.
            MostrarSelecaoDoTraco(anotacao, lado, fator);
            return;
        }
        _contornoTraco.IsVisible = false;
        _alcaRaboDoTraco.IsVisible = false;
        _alcaPontaDoTraco.IsVisible = false;
        _alcaGiro.IsVisible = false;
        Rect caixa = AnotacaoGeometria.CaixaDa(anotacao);
        _contorno.IsVisible = true;
        // At least 1 px, so a zero-width or zero-height box still shows an outline.
        _contorno.Width = Math.Max(1, caixa.Width);
        _contorno.Height = Math.Max(1, caixa.Height);
        _contorno.StrokeThickness = 1.5 * fator;
        Canvas.SetLeft(_contorno, caixa.X);
        Canvas.SetTop(_contorno, caixa.Y);
        // Annotations that cannot be resized keep the outline but hide all eight handles.
        bool mostrarAlcas = anotacao.PodeRedimensionar;
        for (int i = 0; i < _alcas.Count; i++)
        {
            Border alca = _alcas[i];
            alca.IsVisible = mostrarAlcas;
            if (!mostrarAlcas)
            {
                continue;
            }
            var (fx, fy) = AnotacaoGeometria.PosicoesDasAlcas[i];
            alca.Width = lado;
            alca.Height = lado;
            // Handles are centred on point (fx, fy) of the box. For a 100 by 40 box at (10, 20),
            // handle (1, 0.5) with lado 10 lands at left 105, top 35.
            Canvas.SetLeft(alca, caixa.X + caixa.Width * fx - lado / 2);
            Canvas.SetTop(alca, caixa.Y + caixa.Height * fy - lado / 2);
        }
        // A ponta do balão é onde ele aponta
        if (anotacao.Balao is { } balao)
        {
            // The tip marker is 13 screen pixels across, centred on the balloon's tip point.
            double ponta = 13 * fator;
            _alcaPontaDoBalao.Width = ponta;
            _alcaPontaDoBalao.Height = ponta;
            _alcaPontaDoBalao.IsVisible = true;
            Canvas.SetLeft(_alcaPontaDoBalao, balao.Ponta.X - ponta / 2);
            Canvas.SetTop(_alcaPontaDoBalao, balao.Ponta.Y - ponta / 2);
        }
        else
        {
            _alcaPontaDoBalao.IsVisible = false;
        }
    }

    private void MostrarSelecaoDoTraco(Anotacao anotacao, double lado, double fator)
    {
        var (rabo, ponta) = AnotacaoGeometria.ExtremosDoTracoReto(anotacao);
        foreach (Border alca in _alcas)
        {
            alca.IsVisible = false;
        }
        _alcaPontaDoBalao.IsVisible = false;
        _contorno.IsVisible = false;
        _contornoTraco.IsVisible = true;
        _contornoTraco.StrokeThickness = 1.5 * fator;
        // The dashed frame follows the line's angle rather than its bounding box.
        _contornoTraco.Data = TracoVisual.Polilinha([(MolduraDoTraco(rabo, ponta, anotacao.Espessura), true)]);
        ColocarAlca(_alcaRaboDoTraco, rabo, lado);
        ColocarAlca(_alcaPontaDoTraco, ponta, lado);
        // The rotation handle's distance from the line is scaled by fator, so it stays the same
        // distance on screen.
        Point giro = AnotacaoGeometria.PosicaoDaAlcaDeGiro(rabo, ponta, AnotacaoGeometria.RecuoDaAlcaDeGiro * fator);
        double ladoDoGiro = 14 * fator;
        _alcaGiro.Width = ladoDoGiro;
        _alcaGiro.Height = ladoDoGiro;
        _alcaGiro.StrokeThickness = 1.5 * fator;
        _alcaGiro.IsVisible = true;
        Canvas.SetLeft(_alcaGiro, giro.X - ladoDoGiro / 2);
        Canvas.SetTop(_alcaGiro, giro.Y - ladoDoGiro / 2);
    }

    private static void ColocarAlca(Border alca, Point centro, double lado)
    {
        alca.Width = lado;
        alca.Height = lado;
        alca.IsVisible = true;
        Canvas.SetLeft(alca, centro.X - lado / 2);
        Canvas.SetTop(alca, centro.Y - lado / 2);
    }

    private static List<Point> MolduraDoTraco(Point rabo, Point ponta, double espessura)
    {
        // The perpendicular from GeometriaUtil is scaled by half the stroke width plus 3, so a 6
        // px stroke is offset by 6 on each side.
        double metade = espessura / 2 + 3;
        Vector perpendicular = GeometriaUtil.Perpendicular(rabo, ponta);
        var desvio = new Vector(perpendicular.X * metade, perpendicular.Y * metade);
        // The corners run from rabo to ponta on one side and back on the other, tracing the
        // rectangle around the line.
        return [rabo + desvio, ponta + desvio, ponta - desvio, rabo - desvio];
    }

    public Anotacao? AnotacaoEm(Point ponto) => AnotacaoGeometria.AnotacaoEm(_documento.Anotacoes, ponto, Escala);

    public int AlcaEm(Point ponto) => AnotacaoGeometria.AlcaEm(Selecionada, ponto, Escala);

    public void Soltar()
    {
        // The area cursor is reset before deselecting, so no resize or move cursor lingers.
        _documento.Area.Cursor = null;
        Selecionar(null);
    }

    // Pontos fora da anotação voltam para a seta comum
    public void AtualizarCursor(Point ponto)
    {
        if (_documento.FerramentaAtiva != Ferramenta.Cursor)
        {
            return;
        }
        Cursor cursor = CursorPara(AlcaEm(ponto), ponto);
        if (!ReferenceEquals(_documento.Area.Cursor, cursor))
        {
            _documento.Area.Cursor = cursor;
        }
    }

    private Cursor CursorPara(int alca, Point ponto)
    {
        // Checked in order: balloon tip, rotation, straight-stroke ends, then ordinary handles. A
        // negative index gives the move cursor when the point lies on the selection within a
        // tolerance of 2; otherwise it gives the arrow.
        if (alca == AnotacaoGeometria.AlcaDaPonta)
        {
            return CursorDeMover;
        }
        if (alca == AnotacaoGeometria.AlcaDeGiro)
        {
            return CursorDeGirar;
        }
        if (alca is AnotacaoGeometria.AlcaRaboDoTraco or AnotacaoGeometria.AlcaPontaDoTraco)
        {
            return CursorDoSentidoDoTraco();
        }
        if (alca >= 0)
        {
            return Cursores[alca];
        }
        return Selecionada is { } anotacao && AnotacaoGeometria.Contem(anotacao, ponto, 2) ? CursorDeMover : CursorComum;
    }

    // O sentido que a linha toma, ele qualifica a alça de redimensionar do traço reto
    private Cursor CursorDoSentidoDoTraco()
    {
        if (Selecionada is not { EhTracoReto: true } anotacao)
        {
            // Without a straight stroke selected, the move cursor stands in for the end handles.
            return CursorDeMover;
        }
        var (rabo, ponta) = AnotacaoGeometria.ExtremosDoTracoReto(anotacao);
        // The line's angle is rounded to 45° steps and taken modulo 4, since a direction and its
        // opposite share a cursor. The double modulo maps negative Atan2 results into 0 to 3.
        // Example: rabo (0, 0) and ponta (10, -10) give -π/4, so passos is -1, the step is 3 and
        // the cursor index is 2, the top-right corner.
        int passos = (int)Math.Round(Math.Atan2(ponta.Y - rabo.Y, ponta.X - rabo.X) / (Math.PI / 4));
        // Step 0 is horizontal (right side) and step 1 is the diagonal going down-right in screen
        // coordinates (top-left corner). Step 2 is vertical (bottom side), and step 3 is the other
        // diagonal (top-right corner).
        return Cursores[((passos % 4 + 4) % 4) switch { 0 => 4, 1 => 0, 2 => 6, _ => 2 }];
    }

    private Cursor[] Cursores => _cursoresDasAlcas ??= [.. CursoresDasAlcas.Select(tipo => new Cursor(tipo))];

    private Cursor CursorDeMover => _cursorDeMover ??= new Cursor(StandardCursorType.SizeAll);

    private Cursor CursorComum => _cursorComum ??= new Cursor(StandardCursorType.Arrow);

    private Cursor CursorDeGirar => _cursorDeGirar ??= new Cursor(StandardCursorType.Hand);
}
