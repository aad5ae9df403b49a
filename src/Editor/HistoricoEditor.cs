using System.Collections.Generic;
using Avalonia.Controls;

namespace PinguPrint.Editor;

// Desfazer e refazer do editor. Cada passo guarda o estado de antes e o de depois:
// desfazer aplica o de antes, refazer o de depois.
internal sealed class HistoricoEditor : IHistorico
{
    private readonly IDocumentoEditor _documento;
    private readonly IAplicadorGeometria _geometria;
    private readonly ISelecaoAnotacoes _selecao;
    /// <summary>
    /// Steps are pushed and popped at the end of each list, so the last element is the next one to
    /// undo or redo. The same Anotacao instance can appear in several steps.
    /// </summary>
    private readonly List<Passo> _historico = [];
    private readonly List<Passo> _refazer = [];

    internal HistoricoEditor(
        IDocumentoEditor documento,
        IAplicadorGeometria geometria,
        ISelecaoAnotacoes selecao)
    {
        _documento = documento;
        _geometria = geometria;
        _selecao = selecao;
    }

    public Anotacao Registrar(
        Ferramenta ferramenta,
        Control visual,
        int? numero = null,
        IReadOnlyList<Avalonia.Point>? pontos = null,
        double espessura = 0)
    {
        var anotacao = new Anotacao(ferramenta, visual, numero, pontos, espessura);
        _documento.Adicionar(anotacao);
        _historico.Add(new PassoCriacao(anotacao));
        // Every new record clears the redo list, because those steps were recorded against a state
        // that this change has left behind.
        _refazer.Clear();
        return anotacao;
    }

    // Uma remoção já feita por quem chama entra na mesma pilha das criações e das edições.
    public void RegistrarRemocao(Anotacao anotacao)
    {
        _historico.Add(new PassoRemocao(anotacao));
        _refazer.Clear();
    }

    // Tira a anotação do documento e guarda um passo, para o desfazer trazê-la de volta.
    public void Remover(Anotacao anotacao)
    {
        TirarDoDocumento(anotacao);
        RegistrarRemocao(anotacao);
    }

    // O que move, gira ou redimensiona uma anotação.
    public void RegistrarEdicao(Anotacao anotacao, Geometria antes, Geometria depois)
    {
        _historico.Add(new PassoEdicao(anotacao, antes, depois));
        _refazer.Clear();
    }

    // O texto e o tamanho de fonte do campo voltam juntos, num só passo.
    public void RegistrarTexto(Anotacao anotacao, string antes, double fonteAntes, string depois, double fonteDepois)
    {
        _historico.Add(new PassoTexto(anotacao, antes, fonteAntes, depois, fonteDepois));
        _refazer.Clear();
    }

    // O fundo atrás do texto: a presença e a cor voltam juntas.
    public void RegistrarFundo(Anotacao anotacao, bool comFundoAntes, Avalonia.Media.Color corAntes, bool comFundoDepois, Avalonia.Media.Color corDepois, bool juntando)
    {
        // Juntando, uma troca seguida na mesma anotação atualiza o passo do topo em vez de
        // empilhar outro, e desfazer volta ao estado de antes da primeira troca.
        if (juntando && _historico.Count > 0 &&
            _historico[^1] is PassoFundo anterior &&
            ReferenceEquals(anterior.Anotacao, anotacao) &&
            anterior.ComFundoDepois == comFundoAntes &&
            anterior.CorDepois == corAntes)
        {
            _historico[^1] = anterior with { ComFundoDepois = comFundoDepois, CorDepois = corDepois };
        }
        else
        {
            _historico.Add(new PassoFundo(anotacao, comFundoAntes, corAntes, comFundoDepois, corDepois));
        }
        _refazer.Clear();
    }

    // A cor do texto. Juntando, trocas seguidas na mesma anotação viram um passo só.
    public void RegistrarCorDoTexto(Anotacao anotacao, Avalonia.Media.Color antes, Avalonia.Media.Color depois, bool juntando)
    {
        // Merging only continues an unbroken chain: same instance, and the top step's Depois equal
        // to this call's Antes. Otherwise a new step is pushed.
        if (juntando && _historico.Count > 0 &&
            _historico[^1] is PassoCorTexto anterior &&
            ReferenceEquals(anterior.Anotacao, anotacao) &&
            anterior.Depois == antes)
        {
            _historico[^1] = anterior with { Depois = depois };
        }
        else
        {
            _historico.Add(new PassoCorTexto(anotacao, antes, depois));
        }
        _refazer.Clear();
    }

    // Tira da pilha o passo que criou a anotação, sem mexer no documento.
    public void EsquecerCriacao(Anotacao anotacao)
    {
        // Removes every creation step for this instance, wherever it sits in the list, not only
        // the top one. Steps of other kinds for the same instance stay.
        _historico.RemoveAll(passo => passo is PassoCriacao criacao && ReferenceEquals(criacao.Anotacao, anotacao));
        _refazer.Clear();
    }

    public void Desfazer()
    {
        // On an empty list nothing changes, not even the next number.
        if (_historico.Count == 0)
        {
            return;
        }

        var passo = _historico[^1];
        // The step moves between the lists whole, so redo applies the same instance with the same
        // before and after values.
        _historico.RemoveAt(_historico.Count - 1);
        AplicarPasso(passo, paraFrente: false);
        _refazer.Add(passo);
        // Undoing or redoing a creation or a removal changes which numbers are in use, so the next
        // number is recalculated after every step.
        _documento.RecalcularProximoNumero();
    }

    public void Refazer()
    {
        if (_refazer.Count == 0)
        {
            return;
        }

        var passo = _refazer[^1];
        _refazer.RemoveAt(_refazer.Count - 1);
        AplicarPasso(passo, paraFrente: true);
        _historico.Add(passo);
        _documento.RecalcularProximoNumero();
    }

    // Para começar uma captura do zero: a pilha de uma é inútil na outra, porque os passos
    // guardam as próprias anotações da anterior, que não estão mais no documento.
    public void Limpar()
    {
        _historico.Clear();
        _refazer.Clear();
    }

    private void AplicarPasso(Passo passo, bool paraFrente)
    {
        switch (passo)
        {
            case PassoCriacao criacao:
                if (paraFrente)
                {
                    _documento.Adicionar(criacao.Anotacao);
                }
                else
                {
                    TirarDoDocumento(criacao.Anotacao);
                }
                break;
            case PassoRemocao remocao:
                if (paraFrente)
                {
                    TirarDoDocumento(remocao.Anotacao);
                }
                else
                {
                    _documento.Adicionar(remocao.Anotacao);
                }
                break;
            case PassoEdicao edicao:
                _geometria.Aplicar(edicao.Anotacao, paraFrente ? edicao.Depois : edicao.Antes, false, true);
                // The selection is refreshed only when the changed annotation is the selected one.
                if (ReferenceEquals(_selecao.Selecionada, edicao.Anotacao))
                {
                    _selecao.Atualizar();
                }
                break;
            case PassoTexto texto:
                // Without a text field this step changes nothing, but it still moves to the other
                // list.
                if (AnotacaoGeometria.TextoDe(texto.Anotacao) is { } campo)
                {
                    campo.Text = paraFrente ? texto.Depois : texto.Antes;
                    campo.FontSize = paraFrente ? texto.FonteDepois : texto.FonteAntes;
                    if (ReferenceEquals(_selecao.Selecionada, texto.Anotacao))
                    {
                        _selecao.Atualizar();
                    }
                }
                break;
            case PassoFundo fundo:
                AnotacaoGeometria.PintarFundoDoBalao(
                    fundo.Anotacao,
                    paraFrente ? fundo.ComFundoDepois : fundo.ComFundoAntes,
                    paraFrente ? fundo.CorDepois : fundo.CorAntes);
                break;
            case PassoCorTexto corDoTexto:
                AnotacaoGeometria.PintarTexto(corDoTexto.Anotacao, paraFrente ? corDoTexto.Depois : corDoTexto.Antes);
                break;
        }
    }

    private void TirarDoDocumento(Anotacao anotacao)
    {
        // Read before removing, so the comparison uses the selection as it was while the
        // annotation was still in the document.
        var estavaSelecionada = ReferenceEquals(_documento.Selecionada, anotacao);
        _documento.Remover(anotacao);
        if (estavaSelecionada)
        {
            _selecao.Atualizar();
        }
    }
}
