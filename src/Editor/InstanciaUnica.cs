using System;
using System.IO;

namespace PinguPrint.Editor;

/// <summary>
/// Garante uma instância por usuário com uma trava de arquivo.
/// </summary>
/// <remarks>
/// A abertura com <see cref="FileShare.None"/> é exclusiva: enquanto o arquivo está aberto, outra
/// tentativa falha. A trava dura a vida do <see cref="FileStream"/> e o sistema a solta quando o
/// processo termina.
/// </remarks>
internal sealed class InstanciaUnica : IDisposable
{
    private readonly FileStream _trava;

    private InstanciaUnica(FileStream trava)
    {
        _trava = trava;
    }

    /// <summary>Tenta obter a trava; devolve <c>null</c> quando outro programa já a tem.</summary>
    /// <param name="nome">Nome usado no arquivo de trava.</param>
    internal static InstanciaUnica? Tentar(string nome)
    {
        // XDG_RUNTIME_DIR is used only when it is set and the folder exists; otherwise the temp
        // folder is used.
        string pasta = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") is { Length: > 0 } informada && Directory.Exists(informada)
            ? informada
            : Path.GetTempPath();
        string arquivo = Path.Combine(pasta, "pinguprint-" + nome + ".trava");
        try
        {
            // OpenOrCreate reuses a file left by a crashed run. The lock is this open handle, not
            // the file's existence.
            FileStream trava = new(arquivo, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            // Truncating first keeps a shorter PID clean. Writing "987" over "12345" without it
            // would leave "98745".
            trava.SetLength(0);
            // leaveOpen keeps the stream, and therefore the lock, alive after the writer is
            // disposed.
            using (StreamWriter registro = new(trava, leaveOpen: true))
            {
                registro.Write(Environment.ProcessId);
                registro.Flush();
            }

            return new InstanciaUnica(trava);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Solta a trava.</summary>
    public void Dispose()
    {
        _trava.Dispose();
    }
}
