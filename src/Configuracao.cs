using System.Text.Json;
using System.Text.Json.Serialization;

namespace PinguPrint;

/// <summary>
/// Preferências da PinguPrint, guardadas em <c>~/.config/pinguprint/config.json</c>.
///
/// Se um campo faltar no arquivo (ou o arquivo for de uma versão mais antiga), fica o padrão.
/// </summary>
internal sealed class Configuracao
{
    internal const string EnderecoDeAtualizacaoPadrao = "https://download.example/latest.json";

    internal static string Pasta => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "pinguprint");

    internal static string Arquivo => Path.Combine(Pasta, "config.json");

    /// <summary>True: captura a tela inteira. False: oferece a seleção de área.</summary>
    public bool TelaInteira { get; set; }

    public string PastaDeSalvamento { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");

    public bool Som { get; set; } = true;

    public bool AbrirEditor { get; set; } = true;

    public bool IniciarComSessao { get; set; }

    public bool UsarX11 { get; set; }

    public bool UsarInterfaceDoSistema { get; set; }

    /// <summary>Onde esta o arquivo da versão mais nova anunciada. Vazio quando não configurado.</summary>
    public string EnderecoDeAtualizacao { get; set; } = "";

    /// <summary>
    /// Returns the defaults when the file is missing, unreadable, not valid JSON, or holds only the
    /// literal null. Only IO, JSON and permission errors are caught; anything else propagates.
    /// Fields absent from the file keep the initializer values above.
    /// </summary>
    internal static Configuracao Carregar()
    {
        if (!File.Exists(Arquivo)) return new Configuracao();

        try
        {
            var lido = JsonSerializer.Deserialize<Configuracao>(File.ReadAllText(Arquivo), Formato);
            return lido ?? new Configuracao();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"Configuração em {Arquivo} não pôde ser lida ({ex.Message}); usando os padrões.");
            return new Configuracao();
        }
    }

    /// <summary>
    /// WriteAllText does not create folders, so the folder must exist first. Write failures are not
    /// caught here.
    /// </summary>
    internal void Salvar()
    {
        Directory.CreateDirectory(Pasta);
        File.WriteAllText(Arquivo, JsonSerializer.Serialize(this, Formato) + Environment.NewLine);
    }

    /// <summary>
    /// Keys are written in camelCase but read case-insensitively, so a hand-edited
    /// "EnderecoDeAtualizacao" loads the same as "enderecoDeAtualizacao".
    /// </summary>
    private static readonly JsonSerializerOptions Formato = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
    };
}
