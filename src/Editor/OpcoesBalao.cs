namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 3).
internal sealed class OpcoesBalao : IOpcoesBalao
{
    internal OpcoesBalao(IDocumentoEditor documento, IHistorico historico, IPaletaCores paleta) { }
    public WrapPanel Grupo => throw new NotImplementedException();
    public bool Editando { get; set; }
    public void AtualizarAmostra() => throw new NotImplementedException();
    public void EscolherFundo(Color? cor) => throw new NotImplementedException();
}
