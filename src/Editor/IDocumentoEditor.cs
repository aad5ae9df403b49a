using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

/// <summary>
/// O que as ferramentas precisam saber do documento para desenhar e registrar: a imagem, a área
/// de desenho e o estado de estilo (ferramenta, cor, espessura e fonte, balão, número do próximo
/// contador e seleção/edição atuais).
/// </summary>
internal interface IDocumentoEditor
{
    /// <summary>
    /// Imagem and Area are nullable, so check both before drawing.
    /// </summary>
    WriteableBitmap? Imagem { get; }
    Size TamanhoImagem { get; }
    Canvas? Area { get; }
    /// <summary>
    /// Read-only here; changes go through Adicionar, Remover and Limpar.
    /// </summary>
    IReadOnlyList<Anotacao> Anotacoes { get; }

    Ferramenta FerramentaAtiva { get; set; }
    Color Cor { get; set; }
    double Espessura { get; set; }
    double TamanhoFonte { get; set; }
    bool BalaoComFundo { get; set; }
    bool BalaoQuadrado { get; set; }
    Color CorFundoBalao { get; set; }
    /// <summary>
    /// ProximoNumero can be set directly and can also be derived again by RecalcularProximoNumero.
    /// </summary>
    int ProximoNumero { get; set; }
    Anotacao? Selecionada { get; set; }
    Anotacao? TextoEditando { get; set; }

    event EventHandler? AnotacoesMudaram;
    event EventHandler? EstadoMudou;

    void Adicionar(Anotacao anotacao);
    void Remover(Anotacao anotacao);
    void Limpar();
    void RecalcularProximoNumero();
}
