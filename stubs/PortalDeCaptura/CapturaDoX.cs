// Parte do substituto do Screenshot do xdg-desktop-portal (veja Programa.cs).
using System.Diagnostics;

namespace PortalDeCaptura;

/// <summary>A captura da tela X inteira com o <c>import -window root</c> do ImageMagick.</summary>
internal static class CapturaDoX
{
    /// <summary>
    /// Grava a tela na pasta de imagens do usuário, como o portal faz, e devolve o caminho; null
    /// se o import falhou.
    /// </summary>
    internal static string? TelaInteira()
    {
        var pasta = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
        var arquivo = Path.Combine(pasta, $"Captura de tela de {DateTime.Now:yyyy-MM-dd HH-mm-ss-fff}.png");
        try
        {
            var info = new ProcessStartInfo("import") { UseShellExecute = false };
            info.ArgumentList.Add("-window");
            info.ArgumentList.Add("root");
            info.ArgumentList.Add(arquivo);
            using var processo = Process.Start(info)!;
            processo.WaitForExit();
            return processo.ExitCode == 0 && File.Exists(arquivo) ? arquivo : null;
        }
        catch (Exception erro)
        {
            Console.Error.WriteLine("PortalDeCaptura: a captura falhou: " + erro.Message);
            return null;
        }
    }
}
