namespace PinguPrint.Editor;

/// <summary>
/// Os comandos do editor: o que os botões da borda, os atalhos de teclado e a presença externa
/// têm em comum.
/// </summary>
internal interface IComandosEditor
{
    void Desfazer();
    void Refazer();
    void Limpar();
    void AjustarAJanela();
    void TamanhoReal();
    void CopiarImagem();
    void CopiarCaminho();
    void Descartar();
    void SalvarComo();
    /// <summary>
    /// Salvar takes no path, unlike IExportadorImagem.Salvar, which takes a path and returns a
    /// bool.
    /// </summary>
    void Salvar();
}
