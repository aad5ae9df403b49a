namespace PinguPrint.Editor;

/// <summary>
/// Um passo do desfazer/refazer do editor: a anotação que foi criada ou a que
/// foi removida nesse ponto.
/// </summary>
internal abstract record Passo;

/// <summary>
/// Holds the same Anotacao instance, so redo brings back that very annotation.
/// </summary>
internal sealed record PassoCriacao(Anotacao Anotacao) : Passo;

internal sealed record PassoRemocao(Anotacao Anotacao) : Passo;
