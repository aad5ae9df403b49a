/*
 * Undo and redo history for annotations, kept as two stacks. Creation and removal are recorded,
 * and so are geometry, text, background and text-colour changes, each given as its before and
 * after values.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// Pilhas de desfazer/refazer das comandas do editor.
/// </summary>
internal interface IHistorico
{
    /// <summary>
    /// Returns the Anotacao recorded for this tool and visual; the number, the points and the
    /// thickness are optional.
    /// </summary>
    Anotacao Registrar(Ferramenta ferramenta, Control visual,
        int? numero = null, IReadOnlyList<Point>? pontos = null,
        double espessura = 0);
    void RegistrarRemocao(Anotacao anotacao);
    void Remover(Anotacao anotacao);

    void RegistrarEdicao(Anotacao anotacao, Geometria antes, Geometria depois);
    void RegistrarTexto(Anotacao anotacao, string? antes, double fonteAntes,
        string? depois, double fonteDepois);
    /// <summary>
    /// Only background and text-colour records take the juntando flag.
    /// </summary>
    void RegistrarFundo(Anotacao anotacao, bool comFundoAntes, Color corAntes,
        bool comFundoDepois, Color corDepois, bool juntando);
    void RegistrarCorDoTexto(Anotacao anotacao, Color antes, Color depois, bool juntando);
    void EsquecerCriacao(Anotacao anotacao);

    void Desfazer();
    void Refazer();
    void Limpar();
}
