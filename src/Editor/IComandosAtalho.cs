using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// Os comandos dos atalhos de teclado e da presença externa: o que se dispara sem a mão passar
/// pelos botões da barra.
/// </summary>
internal interface IComandosAtalho : IComandosEditor
{
    /// <summary>
    /// These queries let a key handler see whether text is being typed or something is selected.
    /// </summary>
    bool TextoAberto { get; }
    void RemoverSelecionada();
    bool TemSelecao { get; }

    void SoltarSelecao();

    /// <summary>Uma tecla e um clique no botão fazem a mesma coisa.</summary>
    void AlternarBarras();
    void CopiarEFechar();

    /// <summary>Uma tecla e um clique no botão trocam a ferramenta do mesmo jeito.</summary>
    void EscolherFerramenta(Ferramenta ferramenta);
}
