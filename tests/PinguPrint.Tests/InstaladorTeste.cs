namespace PinguPrint.Tests;

/// <summary>
/// O instalar.sh da raiz: instala num prefixo temporário, o programa instalado se reconhece como
/// instalação pela fonte e acha a própria entrada do menu, e o --desinstalar tira tudo o que pôs.
/// </summary>
public sealed class InstaladorTeste
{
    [Fact]
    public void InstalarPelaFonte_ProgramaDizOComandoDeRemover_DesinstalarTiraTudo()
    {
        var programa = new Programa();
        var execucao = programa.NaSessao("""
            p="$HOME/prefixo"
            "$RAIZ/instalar.sh" --prefixo "$p"
            "$p/bin/pinguprint" --diagnostico | grep "para remover"
            XDG_DATA_DIRS="$p/share:$XDG_DATA_DIRS" "$p/bin/pinguprint" --integrar > /dev/null && echo "integrar=0"
            "$RAIZ/instalar.sh" --desinstalar --prefixo "$p"
            echo "restam: $(find "$p" -type f -o -type l | wc -l)"
            "$RAIZ/instalar.sh" --xpto || echo "xpto=$?"
            """);

        Assert.Equal(0, execucao.Codigo);
        string prefixo = Path.Combine(programa.Casa, "prefixo");
        Assert.Contains($"instalação por fonte em {prefixo}: sudo ./instalar.sh --desinstalar --prefixo {prefixo}\n", execucao.Saida);
        Assert.Contains("integrar=0", execucao.Saida);
        Assert.Contains("restam: 0", execucao.Saida);
        Assert.Contains("xpto=2", execucao.Saida);
    }
}
