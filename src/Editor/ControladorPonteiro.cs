/*
 * Routes the editing area's pointer events to collaborators. On press it picks one path: window
 * drag, double-click text editing, geometry editing in cursor mode, a new text box, a numbered
 * counter, or a drawing stroke through the drawing object. Move and release follow whichever of
 * geometry editing or drawing is active, so the press decides which one the later events reach.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls.Shapes;

namespace PinguPrint.Editor;

internal sealed class ControladorPonteiro : IControladorPonteiro
{
    private readonly IDocumentoEditor _documento;
    private readonly IEditorTexto _texto;
    private readonly IEditorGeometria _edicao;
    private readonly ISelecaoAnotacoes _selecao;
    private readonly IHistorico _historico;
    private readonly IDesenhoPonteiro _desenho;
    private readonly IJanelaArrastavel _janela;

    internal ControladorPonteiro(IDocumentoEditor documento, IEditorTexto texto, IEditorGeometria edicao, ISelecaoAnotacoes selecao, IHistorico historico, IDesenhoPonteiro desenho, IJanelaArrastavel janela)
    {
        _documento = documento; _texto = texto; _edicao = edicao; _selecao = selecao; _historico = historico; _desenho = desenho; _janela = janela;
    }

    public bool Desenhando => _desenho.Ativo;

    public void Pressionar(object? remetente, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Alt or the middle button always drags the window, whatever tool is active, and stops the
        // event before any tool sees it.
        if (e.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Alt) || e.GetCurrentPoint(_documento.Area).Properties.IsMiddleButtonPressed)
        { _janela.Arrastar(e); e.Handled = true; return; }
        // Only the left button acts on the document, so a right press reaches no tool.
        if (!e.GetCurrentPoint(_documento.Area).Properties.IsLeftButtonPressed) return;
        // Any open text edit is committed first, so starting another action never leaves a
        // half-edited text box behind.
        _texto.Commitar();
        var ponto = e.GetPosition(_documento.Area);
        var ferramenta = _documento.FerramentaAtiva;
        // A double-click in cursor mode on an annotation that has text reopens that text for
        // editing. On any other annotation it falls through to normal geometry editing below.
        if (ferramenta == Ferramenta.Cursor && e.ClickCount == 2)
        {
            var alvo = _selecao.AnotacaoEm(ponto);
            if (alvo != null && AnotacaoGeometria.TextoDe(alvo) != null) { _selecao.Selecionar(alvo); _texto.Iniciar(ponto, alvo); e.Handled = true; return; }
        }
        if (ferramenta == Ferramenta.Cursor) { _edicao.Iniciar(ponto, e.Pointer); e.Handled = true; return; }
        if (ferramenta == Ferramenta.Texto) { _texto.Iniciar(ponto, null); e.Handled = true; return; }
        if (ferramenta == Ferramenta.Contador) { AdicionarContador(ponto); e.Handled = true; return; }
        _desenho.Comecar(ferramenta, ponto, e.Pointer);
        e.Handled = true;
    }

    public void Mover(object? remetente, Avalonia.Input.PointerEventArgs e)
    {
        // Geometry editing takes priority over drawing. With neither active, moving only updates
        // the hover cursor.
        if (_edicao.Editando) { _edicao.Arrastar(e.GetPosition(_documento.Area)); return; }
        if (!_desenho.Ativo) { _selecao.AtualizarCursor(e.GetPosition(_documento.Area)); return; }
        _desenho.Mover(e.GetPosition(_documento.Area));
    }

    public void Soltar(object? remetente, Avalonia.Input.PointerReleasedEventArgs e)
    {
        // Ending a geometry edit releases the pointer capture here. Otherwise the drawing's
        // Terminar releases it and returns early when no drawing is active.
        if (_edicao.Editando) { _edicao.Terminar(); e.Pointer.Capture(null); return; }
        _desenho.Terminar(e.GetPosition(_documento.Area), e.Pointer);
    }

    private void AdicionarContador(Avalonia.Point ponto)
    {
        // The radius grows with stroke thickness but never drops below 14. Thickness 6 gives 18,
        // so the badge is 36 wide and the number's font size is 18.
        var raio = System.Math.Max(14, _documento.Espessura * 3);
        // The post-increment takes the current number for this badge and advances the counter for
        // the next one.
        var numero = _documento.ProximoNumero++;
        var bolha = new Avalonia.Controls.Shapes.Ellipse
        { Width = raio * 2, Height = raio * 2, Fill = new Avalonia.Media.SolidColorBrush(_documento.Cor), Stroke = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White, 0.9), StrokeThickness = 2 };
        var texto = new Avalonia.Controls.TextBlock { Text = numero.ToString(System.Globalization.CultureInfo.InvariantCulture), Foreground = new Avalonia.Media.SolidColorBrush(CoresEditor.ContrasteDe(_documento.Cor)), FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = raio, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        var marca = new Avalonia.Controls.Panel { Width = raio * 2, Height = raio * 2 };
        marca.Children.Add(bolha);
        marca.Children.Add(texto);
        // Offsetting by the radius centres the badge on the clicked point.
        Avalonia.Controls.Canvas.SetLeft(marca, ponto.X - raio);
        Avalonia.Controls.Canvas.SetTop(marca, ponto.Y - raio);
        _historico.Registrar(Ferramenta.Contador, marca, numero);
    }
}
