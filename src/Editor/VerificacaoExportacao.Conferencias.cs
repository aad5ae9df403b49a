namespace PinguPrint.Editor;

// ESQUELETO: a ser escrito (issue 6).
internal static partial class VerificacaoExportacao
{
    private static void MontarFormas(EditorWindow janela) => throw new NotImplementedException();
    private static void ConferirAnotacoes(ArquivoExportado arquivo) => throw new NotImplementedException();
    private static void ConferirMosaico(ArquivoExportado arquivo) => throw new NotImplementedException();
    private static void ConferirDesfoque(ArquivoExportado arquivo) => throw new NotImplementedException();
    private static void ConferirTracos(ArquivoExportado arquivo) => throw new NotImplementedException();
}
