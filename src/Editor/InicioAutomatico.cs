using System;
using System.IO;

namespace PinguPrint.Editor;

/// <summary>
/// A entrada que faz o PinguPrint subir junto com a sessão, escrevendo o atalho do freedesktop.org em
/// <c>~/.config/autostart/</c>.
/// </summary>
internal static class InicioAutomatico
{
    /// <summary>
    /// Built from the home folder on every access, so a change to the home folder is picked up
    /// without restarting.
    /// </summary>
    private static string Pasta => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "autostart");

    /// <summary>O arquivo do atalho, pelo caminho da especificação de autostart.</summary>
    internal static string Arquivo => Path.Combine(Pasta, "pinguprint.desktop");

    /// <summary>Se a entrada está presente — ela existir é o que vale; o conteúdo é do momento da escrita.</summary>
    internal static bool Ativo => File.Exists(Arquivo);

    /// <summary>
    /// Liga ou desliga a subida automática. Liga regravando o atalho a cada vez com o executável do
    /// processo atual, para ele não apontar para uma instalação que já mudou.
    /// </summary>
    internal static void Definir(bool ativo)
    {
        if (!ativo)
        {
            // Turning it off when no entry exists does nothing.
            if (File.Exists(Arquivo))
            {
                File.Delete(Arquivo);
            }

            return;
        }

        string? executavel = Environment.ProcessPath;
        // The method throws before touching the folder, so an entry with an empty Exec is never
        // written.
        if (string.IsNullOrEmpty(executavel))
        {
            throw new InvalidOperationException("Não sei o caminho do próprio executável.");
        }

        Directory.CreateDirectory(Pasta);
        // The whole file is replaced. Exec quotes the path so a path with spaces stays a single
        // argument, and --residente is always passed.
        File.WriteAllText(Arquivo,
            "[Desktop Entry]\n" +
            "Type=Application\n" +
            "Name=PinguPrint\n" +
            "Comment=Fica na bandeja para capturar a tela\n" +
            "Exec=\"" + executavel + "\" --residente\n" +
            "Icon=pinguprint\n" +
            "Terminal=false\n" +
            "X-GNOME-Autostart-enabled=true");
    }
}
