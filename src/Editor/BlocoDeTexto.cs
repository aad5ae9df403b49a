using System.Collections.Generic;

namespace PinguPrint.Editor;

/// <summary>Um bloco do corpo de uma nota: subtítulo, parágrafo ou item, com seus trechos.</summary>
internal sealed record BlocoDeTexto(TipoDeBloco Tipo, IReadOnlyList<Trecho> Trechos);
