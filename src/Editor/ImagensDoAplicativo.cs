using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace PinguPrint.Editor;

/// <summary>Imagens do aplicativo embutidas no binário, para aparecerem sem depender de arquivo no disco.</summary>
///
/// <remarks>
/// Os PNGs são assets do assembly <c>pinguprint</c>; se algum faltar, a imagem fica nula.
/// </remarks>
internal static class ImagensDoAplicativo
{
    /// <summary>
    /// Must match the name of the assembly that embeds the images. With any other name every lookup
    /// fails and both images are null.
    /// </summary>
    private const string Assembly = "pinguprint";

    /// <summary>A marca do aplicativo.</summary>
    internal static Bitmap? Marca { get; } = CarregarBitmap("marca-64.png");

    /// <summary>O ícone do aplicativo.</summary>
    internal static WindowIcon? Icone { get; } = CarregarIcone("icone-256.png");

    private static Bitmap? CarregarBitmap(string arquivo)
    {
        using Stream? fluxo = Abrir(arquivo);
        return fluxo is null ? null : new Bitmap(fluxo);
    }

    private static WindowIcon? CarregarIcone(string arquivo)
    {
        using Stream? fluxo = Abrir(arquivo);
        return fluxo is null ? null : new WindowIcon(fluxo);
    }

    private static Stream? Abrir(string arquivo)
    {
        // Any failure here becomes null, so a missing image does not throw while the static
        // properties are initialised.
        try
        {
            return AssetLoader.Open(new Uri($"avares://{Assembly}/images/{arquivo}"));
        }
        catch
        {
            return null;
        }
    }
}
