/*
 * Plays a short sound when area selection opens. It first tries canberra-gtk-play with a named
 * event. Otherwise it looks for a sound file, starting with the session's sound theme read through
 * gsettings and then a fixed list of theme paths, and plays the first one that exists with pw-play
 * or paplay. The player is started without waiting for it to finish, and the result only says
 * whether a process could be started.
 */
using System.Diagnostics;
using PinguPrint.Editor;

namespace PinguPrint;

/// <summary>
/// O som curto da abertura da seleção de área.
///
/// Para tocar, vale <c>canberra-gtk-play</c> e, na falta dele, um player de
/// áudio sobre o arquivo do próprio tema.
/// </summary>
internal static class Sons
{
    /// <summary>
    /// Passed to canberra-gtk-play as an event id, so no file lookup is needed on that path.
    /// </summary>
    private const string EventoDeAbertura = "bell";
    private const string EsquemaDosSons = "org.gnome.desktop.sound";

    /// <summary>
    /// Tried in this order after the session theme; the first existing file wins.
    /// </summary>
    private static readonly string[] ArquivosDeAbertura =
    [
        // Temas das distros conhecidas, em diferentes casas.
        "/usr/share/sounds/zorin/stereo/bell.ogg",
        "/usr/share/sounds/Yaru/stereo/bell.oga",
        "/usr/share/sounds/ocean/stereo/bell.ogg",
        "/usr/share/sounds/ocean/stereo/message.ogg",
        "/usr/share/sounds/oxygen/stereo/bell.ogg",
        "/usr/share/sounds/freedesktop/stereo/bell.oga",
        "/usr/share/sounds/freedesktop/stereo/message.oga",
    ];

    internal static bool TocarAbertura()
    {
        // A null result, meaning no usable player or no sound file, returns false without starting
        // anything.
        if (ComandoDaAbertura() is not var (comando, argumentos))
            return false;

        try
        {
            var inicio = new ProcessStartInfo
            {
                FileName = comando,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            foreach (string argumento in argumentos)
                inicio.ArgumentList.Add(argumento);

            // The capture continues while the sound plays, since the process is not awaited.
            Process.Start(inicio);

            return true;
        }
        catch
        {
            return false;
        }
    }

    private static (string comando, string[] argumentos)? ComandoDaAbertura()
    {
        if (Executaveis.CaminhoDe("canberra-gtk-play") is not null)
            return ("canberra-gtk-play", ["-i", EventoDeAbertura]);

        string? arquivo = ArquivoDeAbertura();

        if (arquivo is null)
            return null;

        // pw-play is preferred over paplay when both are installed.
        if (Executaveis.CaminhoDe("pw-play") is not null)
            return ("pw-play", [arquivo]);

        if (Executaveis.CaminhoDe("paplay") is not null)
            return ("paplay", [arquivo]);

        return null;
    }

    /// <summary>O <c>bell.oga</c> do tema em uso, o de fallback, ou nada.</summary>
    private static string? ArquivoDeAbertura()
        => CaminhosDeAbertura().FirstOrDefault(File.Exists);

    /// <summary>
    /// The sequence is lazy, so FirstOrDefault stops at the first existing file. The theme's .oga
    /// is tried before its .ogg, and both come before the fixed list.
    /// </summary>
    private static IEnumerable<string> CaminhosDeAbertura()
    {
        if (TemaDaSessao() is { } tema)
        {
            yield return $"/usr/share/sounds/{tema}/stereo/bell.oga";
            yield return $"/usr/share/sounds/{tema}/stereo/bell.ogg";
        }

        foreach (string caminho in ArquivosDeAbertura)
            yield return caminho;
    }

    private static string? TemaDaSessao()
    {
        // Without the sound schema there is no theme to read, and only the fixed list is tried.
        if (!Gsettings.TemEsquema(EsquemaDosSons))
            return null;

        try
        {
            string tema = Gsettings.SemAspas(Gsettings.Ler(EsquemaDosSons, "theme-name"));

            // A blank theme name counts as no theme.
            return string.IsNullOrWhiteSpace(tema) ? null : tema;
        }
        catch (Exception excecao) when (excecao is InvalidOperationException or IOException)
        {
            return null;
        }
    }
}
