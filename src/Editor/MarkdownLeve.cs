using System.Collections.Generic;
using System.Text;

namespace PinguPrint.Editor;

/// <summary>
/// O pouco de Markdown que as notas de alteração usam: <c>#</c> abre um subtítulo, <c>- </c> ou
/// <c>* </c> um item, e o resto é parágrafo (linhas seguidas formam um só; a linha em branco o
/// encerra). Dentro da linha, <c>**…**</c> é negrito e <c>`…`</c> é código.
/// </summary>
internal static class MarkdownLeve
{
    internal static IReadOnlyList<BlocoDeTexto> Interpretar(string[] linhas)
    {
        List<BlocoDeTexto> blocos = [];
        List<string> paragrafo = [];

        void FecharParagrafo()
        {
            if (paragrafo.Count == 0) return;
            blocos.Add(new BlocoDeTexto(TipoDeBloco.Paragrafo, TrechosDeLinha(string.Join(" ", paragrafo))));
            paragrafo.Clear();
        }

        foreach (string linha in linhas)
        {
            string texto = linha.Trim();
            if (texto.Length == 0)
            {
                FecharParagrafo();
            }
            else if (texto.StartsWith('#'))
            {
                FecharParagrafo();
                blocos.Add(new BlocoDeTexto(TipoDeBloco.Subtitulo, TrechosDeLinha(texto.TrimStart('#').Trim())));
            }
            else if (texto.StartsWith("- ") || texto.StartsWith("* "))
            {
                FecharParagrafo();
                blocos.Add(new BlocoDeTexto(TipoDeBloco.Item, TrechosDeLinha(texto[2..].Trim())));
            }
            else
            {
                paragrafo.Add(texto);
            }
        }

        FecharParagrafo();
        return blocos;
    }

    /// <summary>
    /// Corta a linha nos marcadores <c>**</c> e <c>`</c>. Um marcador sem par fica como texto.
    /// </summary>
    internal static IReadOnlyList<Trecho> TrechosDeLinha(string linha)
    {
        List<Trecho> trechos = [];
        StringBuilder simples = new();
        int i = 0;

        while (i < linha.Length)
        {
            string marcador = linha.AsSpan(i).StartsWith("**") ? "**" : linha[i] == '`' ? "`" : "";
            int fim = marcador.Length > 0 ? linha.IndexOf(marcador, i + marcador.Length, StringComparison.Ordinal) : -1;
            if (fim < 0)
            {
                simples.Append(linha[i]);
                i++;
                continue;
            }

            if (simples.Length > 0)
            {
                trechos.Add(new Trecho(simples.ToString(), Negrito: false, Codigo: false));
                simples.Clear();
            }
            string dentro = linha[(i + marcador.Length)..fim];
            trechos.Add(new Trecho(dentro, Negrito: marcador == "**", Codigo: marcador == "`"));
            i = fim + marcador.Length;
        }

        if (simples.Length > 0)
            trechos.Add(new Trecho(simples.ToString(), Negrito: false, Codigo: false));
        return trechos;
    }
}
