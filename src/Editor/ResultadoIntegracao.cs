using System.Collections.Generic;

namespace PinguPrint.Editor;

/// <summary>
/// O resultado de uma integração: se foi feita, se a entrada foi encontrada, e as ações e os avisos
/// a mostrar ao usuário.
/// </summary>
internal sealed record ResultadoIntegracao(
    bool Feita,
    bool EntradaEncontrada,
    IReadOnlyList<string> Acoes,
    IReadOnlyList<string> Avisos);
