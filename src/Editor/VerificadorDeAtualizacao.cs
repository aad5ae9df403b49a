using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace PinguPrint.Editor;

/// <summary>
/// Confere, na internet, se saiu uma versão mais nova do PinguPrint.
///
/// O jeito de funcionar é simples de propósito:
/// 1. alguém publica um arquivinho com o número da versão mais nova num
///    endereço qualquer;
/// 2. o PinguPrint puxa esse arquivo e compara com o número desta versão aqui.
///
/// Nada disso é obrigatório: sem endereço configurado, o aplicativo simplesmente
/// fica quieto sobre o assunto.
/// </summary>
internal static class VerificadorDeAtualizacao
{
    /// <summary>
    /// Case-insensitive so that keys like "versao", "Versao" or "VERSAO" in the published file all
    /// fill the same properties.
    /// </summary>
    private static readonly JsonSerializerOptions Formato = new() { PropertyNameCaseInsensitive = true };

    private sealed class Resposta
    {
        public string? Versao { get; set; }
        public string? Canal { get; set; }
        public string? Url { get; set; }
        public string? Notas { get; set; }
    }

    /// <summary>
    /// O número desta versão do PinguPrint: o que estiver escrito na hora de
    /// publicar (<c>0.1.0</c>, <c>0.1.1</c>...), sem o sufixo que vem depois
    /// do <c>+</c>.
    /// </summary>
    internal static string VersaoAtual()
    {
        string? informada = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        // Without an informational version, the fallback "0.0.0" makes any published version above
        // 0.0.0 count as newer.
        if (string.IsNullOrWhiteSpace(informada)) return "0.0.0";

        // "0.1.0+abc123" -> "0.1.0": o trecho depois do "+" é o hash do commit,
        // não parte da comparação de versões.
        int corte = informada.IndexOf('+');
        return corte < 0 ? informada : informada[..corte];
    }

    /// <summary>
    /// Consulta o endereço informado e diz como está a situação.
    /// Se não der para falar com o endereço, volta
    /// <see cref="SituacaoDaAtualizacao.Falhou"/> com a explicação — o resto do
    /// aplicativo continua funcionando normalmente.
    /// </summary>
    internal static async Task<ResultadoDaAtualizacao> VerificarAsync(string endereco, CancellationToken cancelamento = default)
    {
        if (string.IsNullOrWhiteSpace(endereco))
        {
            return new ResultadoDaAtualizacao(
                SituacaoDaAtualizacao.SemFonte,
                "Sem endereço de atualização configurado (veja " + Configuracao.Arquivo + ").",
                Versao: null, Url: null, Notas: null);
        }

        Resposta? resposta;
        // Only network, timeout or cancellation, JSON, address-format and
        // InvalidOperationException errors become Falhou; any other exception reaches the caller.
        try
        {
            using HttpClient cliente = new() { Timeout = TimeSpan.FromSeconds(8) };
            string texto = await cliente.GetStringAsync(endereco, cancelamento);
            resposta = JsonSerializer.Deserialize<Resposta>(texto, Formato);
        }
        catch (Exception erro) when (erro is HttpRequestException
                                     or TaskCanceledException
                                     or JsonException
                                     or UriFormatException
                                     or InvalidOperationException)
        {
            return new ResultadoDaAtualizacao(
                SituacaoDaAtualizacao.Falhou,
                "Não consegui consultar o endereço: " + erro.Message,
                Versao: null, Url: null, Notas: null);
        }

        // Covers both a JSON literal null, which leaves resposta null, and a file without a version
        // key.
        if (string.IsNullOrWhiteSpace(resposta?.Versao))
        {
            return new ResultadoDaAtualizacao(
                SituacaoDaAtualizacao.Falhou,
                "O arquivo consultado não informa a versão.",
                Versao: null, Url: null, Notas: null);
        }

        string atual = VersaoAtual();
        // If either side fails to parse, the check stops instead of guessing which version is
        // newer.
        if (!TentarLer(atual, out Version minhaVersao) || !TentarLer(resposta.Versao, out Version publicada))
        {
            return new ResultadoDaAtualizacao(
                SituacaoDaAtualizacao.Falhou,
                $"Não entendi as versões (atual \"{atual}\", publicada \"{resposta.Versao}\").",
                Versao: null, Url: null, Notas: null);
        }

        // Equal versions count as up to date. Version compares component by component, so "0.10.0"
        // beats "0.9.0", and a missing component ranks lower, so "1.5.0" beats "1.5".
        if (publicada <= minhaVersao)
        {
            return new ResultadoDaAtualizacao(
                SituacaoDaAtualizacao.EmDia,
                "Você está na versão " + atual + ", a mais recente.",
                Versao: null, Url: null, Notas: null);
        }

        // The channel label only goes into the message; the result carries the raw published
        // version.
        string etiqueta = ComCanal(resposta.Versao, resposta.Canal);
        return new ResultadoDaAtualizacao(
            SituacaoDaAtualizacao.HaVersaoNova,
            $"Versão {etiqueta} disponível — você tem {atual}.",
            resposta.Versao, resposta.Url, resposta.Notas);
    }

    /// <summary>
    /// "0.2.0" + "pin" vira "0.2.0 (pin)". O canal é o rótulo que o arquivo de
    /// atualização anuncia.
    /// </summary>
    private static string ComCanal(string versao, string? canal)
        => string.IsNullOrWhiteSpace(canal) ? versao : versao + " (" + canal.Trim() + ")";

    /// <summary>
    /// Lê um número de versão do jeito que aparece na prática: com ou sem o
    /// "v" da frente ("v0.2.0"), e ignora o que vier depois de um traço ou
    /// de um "+" ("1.5-rc1", "1.6.2-pin").
    /// </summary>
    internal static bool TentarLer(string texto, out Version versao)
    {
        // For example, "v1.6.2-pin" becomes "1.6.2". TrimStart removes every leading v or V, not
        // just one.
        string limpo = texto.Trim().TrimStart('v', 'V');
        int corte = limpo.IndexOfAny(new[] { '-', '+' });
        if (corte >= 0) limpo = limpo[..corte];

        if (Version.TryParse(limpo, out Version? lida))
        {
            versao = lida;
            return true;
        }

        // The out value must be assigned even on failure; callers have to rely on the return
        // value, not on this 0.0.
        versao = new Version(0, 0);
        return false;
    }
}
