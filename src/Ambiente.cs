namespace PinguPrint;

/// <summary>
/// De onde vem cada peça de informação sobre a sessão: o desktop e o tipo de
/// sessão são lidos aqui, e os pontos de decisão recebem os valores por
/// parâmetro — o que deixa os testes encenarem um ambiente diferente.
/// </summary>
internal static partial class Ambiente
{
    /// <summary>
    /// Os desktops da sessão, como vêm — XDG_CURRENT_DESKTOP pode trazer mais de
    /// um, separados por ':' (e, de forma tolerada, ';').
    /// </summary>
    internal static IReadOnlyList<string> Desktops()
        => Separar(Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP"));

    /// <summary>
    /// Names are upper-cased because Eh compares them with exact case. "ubuntu:GNOME" gives
    /// ["UBUNTU", "GNOME"], and null, empty or blank gives an empty list.
    /// </summary>
    internal static IReadOnlyList<string> Separar(string valor)
        => string.IsNullOrWhiteSpace(valor)
            ? []
            : [.. valor.Split([':', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(nome => nome.ToUpperInvariant())];

    /// <summary>
    /// O desktop é de algum destes — a forma de o resto do código perguntar
    /// "é o Plasma?" sem repetir o nome.
    /// </summary>
    internal static bool Eh(IReadOnlyList<string> desktops, params string[] nomes)
        => desktops.Any(desktop => nomes.Contains(desktop));

    /// <summary>É uma sessão GNOME (ou Unity/Pantheon)?</summary>
    internal static bool EhGnome() => Eh(Desktops(), "GNOME", "UNITY", "PANTHEON");

    /// <summary>Plasma (ou o KDE de qualquer forma)?</summary>
    internal static bool EhPlasma() => Eh(Desktops(), "KDE", "PLASMA");

    /// <summary>
    /// X11 ou Wayland. A variável diz; onde ela não traz, a presença da tela
    /// WAYLAND_DISPLAY decide — e o DISPLAY o segundo sinal.
    /// </summary>
    internal static string TipoDeSessao()
        => TipoDeSessao(Environment.GetEnvironmentVariable("XDG_SESSION_TYPE"), Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"), Environment.GetEnvironmentVariable("DISPLAY"));

    internal static string TipoDeSessao(string informado, string wayland, string x11)
    {
        var declarado = informado?.Trim().ToLowerInvariant();
        // Only "wayland" or "x11" is taken from XDG_SESSION_TYPE. Any other value, such as "tty",
        // falls through to the display variables.
        if (declarado is "wayland" or "x11") return declarado;
        // WAYLAND_DISPLAY is checked before DISPLAY, so a session that sets both counts as
        // Wayland.
        if (!string.IsNullOrWhiteSpace(wayland)) return "wayland";
        if (!string.IsNullOrWhiteSpace(x11)) return "x11";
        // CapturaDeTela.Escolher matches this exact string, which lets grim run on an unknown
        // session.
        return "desconhecida";
    }

    /// <summary>Nome e sessão juntos, para os diagnósticos e a ajuda.</summary>
    internal static string Descricao() => NomeDoDesktop() + " (" + TipoDeSessao() + ")";

    /// <summary>O nome como o usuário conhece o ambiente.</summary>
    internal static string NomeDoDesktop() => Nome(Desktops());

    /// <summary>
    /// O primeiro desktop conhecido da lista; senão o primeiro que vier; sem nenhum, "desconhecido".
    /// </summary>
    internal static string Nome(IReadOnlyList<string> desktops)
        => desktops.FirstOrDefault(desktop => AmbientesConhecidos.Contains(desktop)) ?? desktops.FirstOrDefault() ?? "desconhecido";

    private static readonly string[] AmbientesConhecidos =
    [
        "GNOME", "KDE", "PLASMA", "UNITY", "PANTHEON",
        "XFCE", "CINNAMON", "MATE", "LXDE", "LXQT", "BUDGIE", "DEEPIN",
        "SWAY", "HYPRLAND", "COSMIC",
    ];
}
