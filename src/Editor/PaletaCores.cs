namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 3).
internal sealed class PaletaCores : IPaletaCores
{
    internal PaletaCores(IDocumentoEditor documento, IHistorico historico) { }
    public Border NovaAmostra() => throw new NotImplementedException();
    public Button BotaoDeCor(string dica) => throw new NotImplementedException();
    public Flyout Seletor() => throw new NotImplementedException();
    public ContextMenu MenuRapido() => throw new NotImplementedException();
    public void Definir(Color cor) => throw new NotImplementedException();
    public Action? AoFecharOSeletor { get; set; }
}
