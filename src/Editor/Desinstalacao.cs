using System;
using System.Collections.Generic;
using System.IO;

namespace PinguPrint.Editor;

/// <summary>
/// Desinstalar do próprio aplicativo. O PinguPrint tem dois jeitos de estar instalado — pelo pacote,
/// que deixa o binário em <c>/usr/lib/pinguprint</c>, ou pelo <c>instalar.sh</c> da fonte, sob o
/// prefixo escolhido. O programa não desinstala: deduz de onde o binário veio e mostra o comando certo
/// para o usuário colar no terminal. As preferências (<c>~/.config/pinguprint</c>) e o autostart só
/// entram quando pedidos.
/// </summary>
internal static class Desinstalacao
{
    /// <summary>O nome do pacote dos gerenciadores Debian, RPM, openSUSE e Arch — é com ele que se remove.</summary>
    internal const string Pacote = "pinguprint";

    /// <summary>O prefixo da instalação por pacote.</summary>
    private const string PrefixoDoPacote = "/usr";

    /// <summary>
    /// O prefixo de uma instalação, deduzido do caminho do executável:
    /// <c>&lt;prefixo&gt;/lib/pinguprint/pinguprint</c>. <c>null</c> quando o caminho não tem
    /// essa forma — como no <c>dotnet run</c>, que roda de outro lugar.
    /// </summary>
    internal static string? PrefixoDe(string? caminhoDoProcesso)
    {
        // Null or blank paths give a null prefix, which Origem reports as Desconhecida.
        if (string.IsNullOrWhiteSpace(caminhoDoProcesso))
        {
            return null;
        }

        string? pasta = Path.GetDirectoryName(caminhoDoProcesso);
        string? superior = pasta is null ? null : Path.GetDirectoryName(pasta);
        // Example: "/usr/lib/pinguprint/pinguprint" gives pasta "/usr/lib/pinguprint" and
        // superior "/usr/lib", so the prefix is "/usr". Names are compared ordinally, so "Lib" or
        // "PinguPrint" as a folder name does not match.
        if (pasta is null || superior is null || Path.GetFileName(pasta) != Pacote || Path.GetFileName(superior) != "lib")
        {
            return null;
        }

        // For "/lib/pinguprint/x" this is "/", which is not "/usr" and so counts as a source
        // install. Only an exact "/usr" counts as the package; "/usr/local" is a source install.
        return Path.GetDirectoryName(superior);
    }

    /// <summary>De onde a instalação veio, pelo prefixo deduzido.</summary>
    internal static OrigemDaInstalacao Origem(string? prefixo) => prefixo switch
    {
        null => OrigemDaInstalacao.Desconhecida,
        "" => OrigemDaInstalacao.Desconhecida,
        PrefixoDoPacote => OrigemDaInstalacao.Pacote,
        _ => OrigemDaInstalacao.Fonte
    };

    /// <summary>O comando para remover o pacote no gerenciador achado nesta máquina.</summary>
    internal static string? ComandoDoPacote(GerenciadorDePacotes gerenciador) => gerenciador switch
    {
        GerenciadorDePacotes.Apt => "sudo apt remove " + Pacote,
        GerenciadorDePacotes.Dnf => "sudo dnf remove " + Pacote,
        GerenciadorDePacotes.Zypper => "sudo zypper remove " + Pacote,
        GerenciadorDePacotes.Pacman => "sudo pacman -R " + Pacote,
        _ => null
    };

    /// <summary>Nome do gerenciador, para a tela dizer o que ela viu na máquina.</summary>
    internal static string Nome(GerenciadorDePacotes gerenciador) => gerenciador switch
    {
        GerenciadorDePacotes.Apt => "apt",
        GerenciadorDePacotes.Dnf => "dnf",
        GerenciadorDePacotes.Zypper => "zypper",
        GerenciadorDePacotes.Pacman => "pacman",
        _ => "nenhum"
    };

    /// <summary>O comando do <c>instalar.sh</c>, repetindo o destino para não desinstalar o pacote.</summary>
    internal static string ComandoDaFonte(string? prefixo) => prefixo is { Length: > 0 }
        ? "sudo ./instalar.sh --desinstalar --prefixo " + prefixo
        : "sudo ./instalar.sh --desinstalar";

    /// <summary>
    /// Caminho com o diretório pessoal trocado por <c>~</c>, para o comando copiado ficar no mesmo
    /// formato dos outros avisos do projeto.
    /// </summary>
    internal static string ComoTilde(string caminho, string? casa = null)
    {
        // The home folder is looked up only when the caller passes null. An explicit empty casa
        // leaves the path unchanged. Example: "/home/u/.config/pinguprint" with casa "/home/u"
        // becomes "~/.config/pinguprint".
        casa ??= Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return casa is { Length: > 0 } && caminho.StartsWith(casa, StringComparison.Ordinal)
            ? "~" + caminho[casa.Length..]
            : caminho;
    }

    /// <summary>
    /// Os comandos que apagam o que o usuário configurou — opcionais, depois do da instalação.
    /// </summary>
    internal static IReadOnlyList<string> LimpezaDePreferencias() =>
    [
        "rm -rf " + ComoTilde(Configuracao.Pasta),
        "rm -f " + ComoTilde(InicioAutomatico.Arquivo)
    ];

    /// <summary>
    /// O gerenciador de pacotes instalado neste sistema, pela presença de cada binário — sem invocar nada.
    /// </summary>
    internal static GerenciadorDePacotes Gerenciador()
    {
        // Probing order decides ties: a machine with both apt and dnf reports Apt. Only the
        // presence reported by Executaveis.CaminhoDe counts, and nothing is run.
        if (Executaveis.CaminhoDe("apt") is not null)
        {
            return GerenciadorDePacotes.Apt;
        }

        if (Executaveis.CaminhoDe("dnf") is not null)
        {
            return GerenciadorDePacotes.Dnf;
        }

        if (Executaveis.CaminhoDe("zypper") is not null)
        {
            return GerenciadorDePacotes.Zypper;
        }

        return Executaveis.CaminhoDe("pacman") is not null
            ? GerenciadorDePacotes.Pacman
            : GerenciadorDePacotes.Nenhum;
    }

    /// <summary>O prefixo desta instalação, deduzido do caminho do próprio processo.</summary>
    internal static string? Prefixo() => PrefixoDe(Environment.ProcessPath);

    /// <summary>De onde a instalação veio, deduzido do caminho do próprio processo.</summary>
    internal static OrigemDaInstalacao Origem() => Origem(Prefixo());

    /// <summary>
    /// Os comandos a copiar, na ordem em que o usuário os cola: remover o programa primeiro. Pelo
    /// pacote, o comando do próprio gerenciador. Pela fonte, o do <c>instalar.sh</c>, repetindo o
    /// destino. Quando o caminho do processo não diz de onde o binário veio, nenhum comando de remoção.
    /// </summary>
    internal static IReadOnlyList<string> Comandos(bool apagarPreferencias = false)
    {
        OrigemDaInstalacao origem = Origem();
        List<string> comandos = [];
        // A package install with no recognised manager adds no removal command. The list may then
        // hold only the cleanup commands, or be empty.
        if (origem == OrigemDaInstalacao.Pacote && ComandoDoPacote(Gerenciador()) is { } porPacote)
        {
            comandos.Add(porPacote);
        }

        if (origem == OrigemDaInstalacao.Fonte)
        {
            // The deduced prefix is repeated so instalar.sh removes the same tree. ComandoDaFonte
            // drops --prefixo when the prefix is null or empty.
            comandos.Add(ComandoDaFonte(Prefixo()));
        }

        if (apagarPreferencias)
        {
            // Cleanup always comes after the removal command, matching the order in which the user
            // pastes them.
            comandos.AddRange(LimpezaDePreferencias());
        }

        return comandos;
    }

    /// <summary>
    /// Uma frase para a tela: de onde a instalação veio e o comando pelo qual ela sai, já com o
    /// gerenciador da máquina; ou o aviso de que não há instalação para remover.
    /// </summary>
    internal static string Resumo()
    {
        OrigemDaInstalacao origem = Origem();
        GerenciadorDePacotes gerenciador = Gerenciador();
        // Uses the same conditions as Comandos so the sentence matches the commands offered. A
        // package install without a known manager falls through to the "sem instalação" message.
        if (origem == OrigemDaInstalacao.Pacote && ComandoDoPacote(gerenciador) is { } porPacote)
        {
            return "pacote, pelo " + Nome(gerenciador) + ": " + porPacote;
        }

        if (origem == OrigemDaInstalacao.Fonte)
        {
            return "instalação por fonte em " + Prefixo() + ": " + ComandoDaFonte(Prefixo());
        }

        return "sem instalação para remover (este binário roda de um build)";
    }
}
