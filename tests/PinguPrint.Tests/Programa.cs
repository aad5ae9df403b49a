using System.Diagnostics;

namespace PinguPrint.Tests;

/// <summary>O que uma execução deixou: o código de saída e os dois fluxos de texto.</summary>
internal sealed record Execucao(int Codigo, string Saida, string Erro);

/// <summary>
/// Roda o programa compilado como o usuário roda, com uma casa descartável (HOME, XDG_DATA_DIRS e
/// XDG_RUNTIME_DIR próprios). <see cref="NaSessao"/> roda um script dentro de stubs/sessao.sh,
/// numa sessão própria (Xvfb, D-Bus, bandeja, notificações e o portal).
/// </summary>
internal sealed class Programa
{
    internal static readonly string Raiz = AcharRaiz();

    /// <summary>O executável que o build do src deixou na mesma configuração dos testes.</summary>
    internal static readonly string Executavel = Path.Combine(
        Raiz, "src", "bin", AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug", "net10.0", "pinguprint");

    internal string Casa { get; } = Directory.CreateTempSubdirectory("pinguprint-teste-").FullName;

    /// <summary>A pasta de XDG_DATA_DIRS, antes de /usr/share (os esquemas do gsettings).</summary>
    internal string Dados => Path.Combine(Casa, "dados");

    internal Dictionary<string, string> Variaveis { get; } = [];

    internal static Execucao Rodar(params string[] argumentos) => new Programa().Executar(argumentos);

    internal Execucao Executar(params string[] argumentos) => Esperar(Iniciar(Executavel, argumentos, novaSessao: false));

    /// <summary>
    /// Roda <paramref name="script"/> no bash, numa sessão nova; $PINGUPRINT é o programa.
    /// </summary>
    internal Execucao NaSessao(string script) =>
        Esperar(Iniciar(Path.Combine(Raiz, "stubs", "sessao.sh"), ["bash", "-euc", script], novaSessao: true));

    private Process Iniciar(string programa, IEnumerable<string> argumentos, bool novaSessao)
    {
        ProcessStartInfo inicio = new(programa, argumentos)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            WorkingDirectory = Casa,
        };
        Directory.CreateDirectory(Dados);
        string execucao = Path.Combine(Casa, "run");
        Directory.CreateDirectory(execucao);
        File.SetUnixFileMode(execucao, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        inicio.Environment["HOME"] = Casa;
        inicio.Environment["XDG_DATA_DIRS"] = Dados + ":/usr/local/share:/usr/share";
        inicio.Environment["XDG_RUNTIME_DIR"] = execucao;
        inicio.Environment["PINGUPRINT"] = Executavel;
        inicio.Environment["RAIZ"] = Raiz;
        foreach (string nome in new[] { "XDG_CONFIG_HOME", "XDG_DATA_HOME", "XDG_CURRENT_DESKTOP", "XDG_SESSION_TYPE", "WAYLAND_DISPLAY" })
            inicio.Environment.Remove(nome);
        // Uma sessão nova não herda a tela nem o barramento de quem roda os testes.
        if (novaSessao)
        {
            inicio.Environment.Remove("DISPLAY");
            inicio.Environment.Remove("DBUS_SESSION_BUS_ADDRESS");
        }
        foreach (var (nome, valor) in Variaveis)
            inicio.Environment[nome] = valor;

        Process processo = Process.Start(inicio)!;
        processo.StandardInput.Close();
        return processo;
    }

    private static Execucao Esperar(Process processo)
    {
        Task<string> saida = processo.StandardOutput.ReadToEndAsync();
        Task<string> erro = processo.StandardError.ReadToEndAsync();
        if (!processo.WaitForExit(TimeSpan.FromMinutes(3)))
        {
            processo.Kill(entireProcessTree: true);
            throw new TimeoutException("o programa não terminou: " + saida.Result + erro.Result);
        }
        return new Execucao(processo.ExitCode, saida.Result, erro.Result);
    }

    private static string AcharRaiz()
    {
        string? pasta = AppContext.BaseDirectory;
        while (pasta is not null && !File.Exists(Path.Combine(pasta, "src", "PinguPrint.csproj")))
            pasta = Path.GetDirectoryName(pasta);
        return pasta ?? throw new DirectoryNotFoundException("raiz do projeto");
    }
}
