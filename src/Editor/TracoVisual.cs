using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// O desenho de um traço, de uma linha e de uma seta é praticamente o mesmo nas duas
/// janelas — a de marcar uma área e o editor —: um <see cref="Path"/> com traço do
/// tamanho certo e a geometria das linhas jogada nele. O que cada uma faz <b>com</b> os
/// pontos continua na janela.
///
/// A geometria, por ser estática, fica aqui, onde dá para ler sem abrir uma janela.
/// </summary>
internal static class TracoVisual
{
    /// <summary>Um <see cref="Path"/> com o jeitão dos desenhos do pós-captura.</summary>
    internal static Path Criar(Color cor, double espessura, bool preenchido)
    {
        // Stretch.None keeps the geometry in the coordinates it was built with. Fill covers only
        // closed figures such as the arrowhead, since open polylines enclose no area.
        return new Path
        {
            Stroke = new SolidColorBrush(cor),
            StrokeThickness = espessura,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
            Stretch = Stretch.None,
            Fill = preenchido ? new SolidColorBrush(cor) : null,
        };
    }

    /// <summary>Junta polilinhas numa geometria de caminho só.</summary>
    internal static StreamGeometry Polilinha(
        params (IReadOnlyList<Point> Pontos, bool Fechada)[] figuras)
    {
        var geometria = new StreamGeometry();
        using StreamGeometryContext contexto = geometria.Open();
        foreach ((IReadOnlyList<Point> pontos, bool fechada) in figuras)
        {
            // An empty figure is skipped. A single point starts and ends a figure with no segment.
            if (pontos.Count == 0) continue;
            contexto.BeginFigure(pontos[0], fechada);
            for (int i = 1; i < pontos.Count; i++)
                contexto.LineTo(pontos[i]);
            contexto.EndFigure(fechada);
        }
        return geometria;
    }

    /// <summary>Traço à mão livre: os pontos da corrente num caminho aberto.</summary>
    internal static void AplicarLivre(Path caminho, IReadOnlyList<Point> pontos)
    {
        // An empty stroke leaves the previous Data untouched.
        if (pontos.Count == 0) return;
        caminho.Data = Polilinha((pontos, false));
    }

    /// <summary>Linha reta entre dois pontos.</summary>
    internal static void AplicarLinha(Path caminho, Point inicio, Point fim)
    {
        caminho.Data = Polilinha((new[] { inicio, fim }, false));
    }

    /// <summary>
    /// Os pontos da seta — haste e ponta — como cinco pontos na ordem
    /// <c>[inicio, baseDaPonta, fim, ladoDireito, ladoEsquerdo]</c>, a mesma que
    /// <see cref="AplicarSetaPontos"/> espera.
    /// </summary>
    internal static Point[] PontosDaSeta(Point inicio, Point fim, double espessura)
    {
        // A ponta cresce com a espessura do traço e nunca desaparece quando ele é
        // fino; 4x o traço é o que dá uma ponta proporcional aos dois sem virar uma
        // flecha enorme na espessura máxima.
        double ponta = Math.Max(12, espessura * 4);
        // A zero-length arrow gives angle 0, so the head points along +X. Worked sizes: thickness
        // 2 gives ponta 12 (the minimum), thickness 5 gives 20.
        double angulo = Math.Atan2(fim.Y - inicio.Y, fim.X - inicio.X);
        // The shaft stops at 0.85 of the head length back from the tip, inside the head. The wings
        // sit at ±0.45 rad with the full head length.
        var baseDaPonta = new Point(
            fim.X - Math.Cos(angulo) * ponta * 0.85,
            fim.Y - Math.Sin(angulo) * ponta * 0.85);
        return new[]
        {
            inicio,
            baseDaPonta,
            fim,
            new Point(fim.X - Math.Cos(angulo - 0.45) * ponta,
                fim.Y - Math.Sin(angulo - 0.45) * ponta),
            new Point(fim.X - Math.Cos(angulo + 0.45) * ponta,
                fim.Y - Math.Sin(angulo + 0.45) * ponta),
        };
    }

    internal static void AplicarSetaPontos(Path caminho, IReadOnlyList<Point> pontos)
    {
        // Fewer than five points changes nothing and keeps the previous Data.
        if (pontos.Count < 5) return;

        // The shaft is an open line from start to the head base; the head is a closed triangle of
        // tip and both wings.
        caminho.Data = Polilinha(
            (new[] { pontos[0], pontos[1] }, false),
            (new[] { pontos[2], pontos[3], pontos[4] }, true));
    }

    internal static void AplicarSeta(Path caminho, Point inicio, Point fim, double espessura)
    {
        AplicarSetaPontos(caminho, PontosDaSeta(inicio, fim, espessura));
    }
}
