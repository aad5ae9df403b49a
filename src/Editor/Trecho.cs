namespace PinguPrint.Editor;

/// <summary>Um pedaço de uma linha, com o estilo que o Markdown deu a ele.</summary>
internal sealed record Trecho(string Texto, bool Negrito, bool Codigo);
