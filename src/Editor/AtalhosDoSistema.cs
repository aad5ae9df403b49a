using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Input;

namespace PinguPrint.Editor;

/// <summary>
/// As combinações de tecla que o PinguPrint mostra lá na janela "Atalhos", e os atalhos que o
/// próprio programa registra na sessão gráfica.
///
/// O PinguPrint é um programa que roda e fecha — quem registra a combinação de tecla é a
/// sessão gráfica, que chama o aplicativo quando ela é apertada. No GNOME, a sessão guarda os
/// atalhos personalizados na configuração, e o jeito de registrar é por ela:
///   gsettings set org.gnome.settings-daemon.plugins.media-keys.custom-keybinding:CAMINHO ...
/// </summary>
internal static class AtalhosDoSistema
{
    internal const string Esquema = "org.gnome.settings-daemon.plugins.media-keys";
    private const string ChaveDaLista = "custom-keybindings";

    /// <summary>
    /// Os comandos do PinguPrint: o nome do executável, e os nomes que as versões antigas do
    /// aplicativo tinham — atalhos registrados com eles também contam como nossos.
    /// </summary>
    internal static readonly string[] NomesDoComando = { "pinguprint", "easyscreenshot", "screenshotcapture" };

    /// <summary>
    /// Only the file name is compared, so "/usr/bin/pinguprint" and "pinguprint" both match. The
    /// comparison is case-sensitive.
    /// </summary>
    private static bool EhComandoNosso(string palavra) =>
        Array.Exists(NomesDoComando, nome => nome == Path.GetFileName(palavra));

    /// <summary>Se o esquema do GNOME está aí para gravar os atalhos.</summary>
    internal static bool Disponivel => Gsettings.TemEsquema(Esquema);

    /// <summary>O comando que a combinação chama: o próprio aplicativo, com a captura pedida.</summary>
    internal static string ComandoDe(AtalhoDoAplicativo qual)
    {
        string programa = Executaveis.CaminhoDoAplicativo();

        // Full screen gets "--full --x11" and area gets "--x11". EhNosso and ComandoComX11 accept
        // only these options.
        return qual == AtalhoDoAplicativo.TelaInteira ? programa + " --full --x11" : programa + " --x11";
    }

    /// <summary>
    /// A combinação registrada, como o GNOME escreve (<c>&lt;Control&gt;&lt;Shift&gt;s</c>) —
    /// vazia se não há atalho.</summary>
    internal static string CombinacaoDe(AtalhoDoAplicativo qual)
    {
        try
        {
            // A failed read returns "", the same as when there is no shortcut.
            return Achar(qual)?.Combinacao ?? "";
        }
        catch (Exception falha) when (falha is InvalidOperationException or System.IO.IOException)
        {
            System.Console.Error.WriteLine("Não consegui ler os atalhos do sistema: " + falha.Message);
            return "";
        }
    }

    /// <summary>Grava (ou tira, se a combinação é vazia) o atalho, e diz o que houve — null é tudo certo.</summary>
    internal static string? Definir(AtalhoDoAplicativo qual, string combinacao)
    {
        if (!Disponivel)
        {
            return "o gsettings não está instalado: não dá para registrar atalhos nesta sessão";
        }

        try
        {
            AtalhoPersonalizado? atual = Achar(qual);
            // An empty or blank combination means removal. Having nothing to remove also counts as
            // success.
            if (string.IsNullOrWhiteSpace(combinacao))
            {
                if (atual != null)
                {
                    Remover(atual.Caminho);
                }

                return null;
            }

            string comando = ComandoDe(qual);
            // An existing entry, even one left by an old version, keeps its path and name. Only
            // its command and binding are rewritten.
            if (atual != null)
            {
                GravarTexto(NomeDoEsquema(atual.Caminho), "command", comando);
                GravarTexto(NomeDoEsquema(atual.Caminho), "binding", combinacao);
                return null;
            }

            // Its keys are written before the path joins the list. If a write throws, the list
            // never names a half-filled entry.
            string caminho = CaminhoNovo(qual);
            string esquema = NomeDoEsquema(caminho);
            GravarTexto(esquema, "name", NomeDe(qual));
            GravarTexto(esquema, "command", comando);
            GravarTexto(esquema, "binding", combinacao);
            GravarLista(Caminhos().Append(caminho));
            return null;
        }
        catch (Exception falha) when (falha is InvalidOperationException or System.IO.IOException)
        {
            return falha.Message;
        }
    }

    /// <summary>
    /// O que o Avalonia apurou numa tecla e nos modificadores, no formato do GNOME — null se as
    /// duas juntas não formam uma combinação que serve (uma tecla de letra, sem ctrl, não serve).
    /// </summary>
    internal static string? Combinacao(KeyModifiers modificadores, Key tecla)
    {
        string? nome = NomeDaTecla(tecla);
        if (nome == null)
        {
            return null;
        }

        string combinacao = "";
        // Modifiers always come in the order Control, Shift, Alt, Super, so Ctrl+Shift+S gives
        // "<Control><Shift>s".
        if (modificadores.HasFlag(KeyModifiers.Control)) combinacao += "<Control>";
        if (modificadores.HasFlag(KeyModifiers.Shift)) combinacao += "<Shift>";
        if (modificadores.HasFlag(KeyModifiers.Alt)) combinacao += "<Alt>";
        if (modificadores.HasFlag(KeyModifiers.Meta)) combinacao += "<Super>";

        // With no modifier, only the keys accepted by ServeSozinha pass. A bare letter gives null.
        if (combinacao.Length == 0 && !ServeSozinha(nome))
        {
            return null;
        }

        return combinacao + nome;
    }

    /// <summary>Uma tecla que serve sozinha, sem modificador, como atalho.</summary>
    private static bool ServeSozinha(string nome) =>
        nome is "Print" or "Insert" or "Delete" or "Home" or "End" or "Page_Up" or "Page_Down"
            || (nome.StartsWith('F') && nome.Length <= 3 && nome[1..].All(char.IsAsciiDigit));

    /// <summary>O nome que o X daria à tecla, no mesmo formato do gsettings.</summary>
    private static string? NomeDaTecla(Key tecla)
    {
        // These ranges rely on Avalonia's Key values: 34–43 for D0–D9, 44–69 for A–Z and 90–113
        // for F1–F24. For example, 46 gives "c" and 95 gives "F6". Letters are lowercase, as
        // gsettings writes them.
        int numero = (int)tecla;

        if (numero >= 44 && numero <= 69)
        {
            return ((char)('a' + numero - 44)).ToString();
        }

        if (numero >= 34 && numero <= 43)
        {
            return ((char)('0' + numero - 34)).ToString();
        }

        if (numero >= 90 && numero <= 113)
        {
            return $"F{numero - 90 + 1}";
        }

        // A key not listed here gives null and can't be bound.
        return tecla switch
        {
            Key.PrintScreen => "Print",
            Key.Insert => "Insert",
            Key.Delete => "Delete",
            Key.Home => "Home",
            Key.End => "End",
            Key.PageUp => "Page_Up",
            Key.PageDown => "Page_Down",
            Key.Left => "Left",
            Key.Right => "Right",
            Key.Up => "Up",
            Key.Down => "Down",
            Key.Back => "BackSpace",
            Key.Tab => "Tab",
            Key.Enter => "Return",
            Key.Escape => "Escape",
            Key.Space => "space",
            Key.OemMinus => "minus",
            Key.OemPlus => "plus",
            Key.OemComma => "comma",
            Key.OemPeriod => "period",
            Key.OemQuestion => "slash",
            Key.OemSemicolon => "semicolon",
            Key.OemQuotes => "apostrophe",
            Key.OemTilde => "grave",
            _ => null,
        };
    }

    /// <summary>
    /// O atalho deste aplicativo: o nosso pelo nome, ou um que chame o mesmo comando com a
    /// mesma opção de captura — assim acha também os das versões antigas.
    /// </summary>
    private static AtalhoPersonalizado? Achar(AtalhoDoAplicativo qual) =>
        Listar().FirstOrDefault(atalho => atalho.Nome == NomeDe(qual) || EhNosso(atalho.Comando, qual));

    /// <summary>
    /// The first word must be one of our command names, and every option must be --x11 or --full.
    /// Having --full must match the capture asked for, so "easyscreenshot --full" counts as full
    /// screen and "pinguprint --x11 -v" counts as nothing.
    /// </summary>
    private static bool EhNosso(string comando, AtalhoDoAplicativo qual)
    {
        string[] palavras = comando.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (palavras.Length < 1 || !EhComandoNosso(palavras[0]))
        {
            return false;
        }

        // A set, so a repeated option doesn't change the match.
        HashSet<string> opcoes = palavras.Skip(1).ToHashSet();
        bool inteira = opcoes.Contains("--full");
        return opcoes.All(opcao => opcao is "--x11" or "--full")
               && inteira == (qual == AtalhoDoAplicativo.TelaInteira);
    }

    /// <summary>Os atalhos que a sessão tem — do PinguPrint e de todo mundo.</summary>
    private static IReadOnlyList<AtalhoPersonalizado> Listar()
    {
        var atalhos = new List<AtalhoPersonalizado>();

        // Each entry costs three reads, for name, binding and command, on top of the read of the
        // list.
        foreach (string caminho in Caminhos())
        {
            string esquema = NomeDoEsquema(caminho);
            atalhos.Add(new AtalhoPersonalizado(
                caminho,
                Valor(esquema, "name"),
                Valor(esquema, "binding"),
                Valor(esquema, "command")));
        }

        return atalhos;
    }

    /// <summary>
    /// Tira o caminho da lista de atalhos personalizados. O registro do atalho fica para trás,
    /// com a combinação vazia.
    /// </summary>
    private static void Remover(string caminho)
    {
        // Only the path leaves the list. The entry's keys stay behind, with an empty binding.
        GravarTexto(NomeDoEsquema(caminho), "binding", "");
        GravarLista(Caminhos().Where(outro => outro != caminho));
    }

    /// <summary>
    /// Items that don't start with '/' are dropped and never reach NomeDoEsquema.
    /// </summary>
    private static List<string> Caminhos() =>
        Gsettings.LerLista(Gsettings.Ler(Esquema, ChaveDaLista))
                 .Where(caminho => caminho.StartsWith('/')).ToList();

    /// <summary>Tira as aspas do valor que o gsettings devolve.</summary>
    private static string Valor(string esquema, string chave) =>
        Gsettings.SemAspas(Gsettings.Ler(esquema, chave));

    private static string NomeDe(AtalhoDoAplicativo qual) =>
        qual == AtalhoDoAplicativo.TelaInteira ? "PinguPrint: capturar a tela inteira" : "PinguPrint: capturar uma área";

    /// <summary>Caminho de um atalho personalizado, como o GNOME espera no nome do esquema.</summary>
    private static string NomeDoEsquema(string caminho) =>
        Esquema + ".custom-keybinding:" + caminho;

    /// <summary>
    /// The trailing '/' is required for a relocatable schema path. Area and full screen get
    /// separate fixed paths, so each has at most one entry that we create.
    /// </summary>
    private static string CaminhoNovo(AtalhoDoAplicativo qual) =>
        "/org/gnome/settings-daemon/plugins/media-keys/custom-keybindings/"
        + (qual == AtalhoDoAplicativo.TelaInteira ? "pinguprint-full/" : "pinguprint-area/");

    private static void GravarTexto(string esquema, string chave, string valor) =>
        Gsettings.DefinirTexto(esquema, chave, valor);

    private static void GravarLista(IEnumerable<string> caminhos) =>
        Gsettings.DefinirBruto(Esquema, ChaveDaLista, Gsettings.EscreverLista(caminhos));

    /// <summary>
    /// Passa os atalhos deste programa (ou de versões antigas) para o comando de agora, com o
    /// --x11. Devolve os comandos mexidos.
    /// </summary>
    internal static IReadOnlyList<string> AjustarX11()
    {
        var mexidos = new List<string>();
        if (!Disponivel)
        {
            return mexidos;
        }

        foreach (AtalhoPersonalizado atalho in Listar())
        {
            // Null means the command isn't ours or is already in the current form, so nothing is
            // written for it.
            string? certo = ComandoComX11(atalho.Comando);
            if (certo != null)
            {
                GravarTexto(NomeDoEsquema(atalho.Caminho), "command", certo);
                mexidos.Add(certo);
            }
        }

        return mexidos;
    }

    /// <summary>
    /// O comando do atalho ajeitado: o do PinguPrint (ou de uma versão antiga) em uma forma
    /// só, com o --x11 no fim. Null se o comando não é nosso, ou já está certo.
    /// </summary>
    internal static string? ComandoComX11(string comando) =>
        ComandoComX11(comando, Executaveis.CaminhoDoAplicativo());

    /// <summary>O mesmo ajuste, com o executável deste programa dado à mão.</summary>
    internal static string? ComandoComX11(string comando, string destaInstalacao)
    {
        // Single quotes are removed anywhere in the command, so "'pinguprint' --full" is
        // recognised.
        string semAspas = comando.Replace("'", "").Trim();
        string[] palavras = semAspas.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (palavras.Length == 0 || !EhComandoNosso(palavras[0]))
        {
            return null;
        }

        // Only words starting with '-' survive, in their original order, and --x11 is added at the
        // end only if it is missing.
        var opcoes = palavras.Skip(1).Where(opcao => opcao.StartsWith('-')).ToList();
        if (!opcoes.Contains("--x11"))
        {
            opcoes.Add("--x11");
        }

        // With /usr/bin/pinguprint installed, "easyscreenshot --full" becomes "/usr/bin/pinguprint
        // --full --x11".
        string certo = string.Join(' ', new[] { destaInstalacao }.Concat(opcoes));

        // This compares against the unquoted form, so a command that differs only in quotes
        // returns null.
        return certo == semAspas ? null : certo;
    }
}

/// <summary>Um dos atalhos personalizados da sessão — bem cru, como o gsettings os guarda.</summary>
internal sealed record AtalhoPersonalizado(string Caminho, string Nome, string Combinacao, string Comando);
