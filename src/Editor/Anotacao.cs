using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// Uma anotação desenhada sobre a captura.
/// </summary>
internal sealed class Anotacao
{
    internal Anotacao(
        Ferramenta ferramenta,
        Control visual,
        int? numero = null,
        IReadOnlyList<Point>? pontos = null,
        double espessura = 0)
    {
        Ferramenta = ferramenta;
        Visual = visual;
        Numero = numero;
        Pontos = pontos;
        Espessura = espessura;
    }

    internal Ferramenta Ferramenta { get; }

    internal Control Visual { get; }

    /// <summary>
    /// O número de um carimbo numerado. Nulo em qualquer outra anotação.
    /// </summary>
    internal int? Numero { get; }

    /// <summary>
    /// Os pontos de um traço (nulo nas demais).
    /// </summary>
    internal IReadOnlyList<Point>? Pontos { get; set; }

    /// <summary>
    /// A largura que o traçado tinha.
    /// </summary>
    internal double Espessura { get; }

    /// <summary>
    /// Needs both points and one of the three stroke tools; the tool alone does not make a trace.
    /// </summary>
    internal bool EhTraco => Pontos is not null
        && Ferramenta is Ferramenta.Caneta or Ferramenta.Seta or Ferramenta.Linha;

    /// <summary>
    /// A reta de duas pontas.
    /// </summary>
    internal bool EhTracoReto => Pontos is not null
        && Ferramenta is Ferramenta.Seta or Ferramenta.Linha;

    /// <summary>O estado de uma caixa de balão; nulo nas demais.</summary>
    internal EstadoBalao? Balao { get; set; }

    /// <summary>
    /// Every trace plus the box-shaped tools; anything else, such as a numbered stamp, keeps its
    /// size.
    /// </summary>
    internal bool PodeRedimensionar => EhTraco || Ferramenta
        is Ferramenta.Retangulo or Ferramenta.Elipse or Ferramenta.Realce or Ferramenta.Balao
           or Ferramenta.Mosaico or Ferramenta.Desfoque;
}

/// <summary>
/// O que falta para desenhar um balão de fala: a caixa e a ponta para onde
/// ele aponta.
/// </summary>
internal sealed class EstadoBalao
{
    internal Rect Caixa { get; set; }

    internal Point Ponta { get; set; }

    /// <summary>
    /// Fixed at creation, unlike the box, the tip and the fill, which can change afterwards.
    /// </summary>
    internal bool Quadrado { get; init; }

    internal bool ComFundo { get; set; }

    internal Color CorFundo { get; set; }

    internal Color Cor { get; init; }
}
