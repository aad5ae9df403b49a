using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PinguPrint.Editor;

/// <summary>
/// <c>--integrar</c>: deixa a sessão de acordo com a entrada do pacote — ícone fixado no dock,
/// atalhos de teclado com o --x11 e sem entradas antigas do usuário escondendo a do pacote.
/// </summary>
internal static class IntegracaoDoSistema
{
    private const string Entrada = "pinguprint.desktop";
    private const string EsquemaDoShell = "org.gnome.shell";
    private const string ChaveDosFavoritos = "favorite-apps";

    /// <summary>Onde fica a versão da última integração feita.</summary>
    private static string ArquivoDaVersao => Path.Combine(Configuracao.Pasta, "versao-integrada");

    /// <summary>
    /// Integra, a não ser que esta versão já esteja integrada e não seja forçado (aí Feita é false).
    /// </summary>
    internal static ResultadoIntegracao Executar(bool forcar)
    {
        var acoes = new List<string>();
        var avisos = new List<string>();
        if (!forcar && !PrecisaIntegrar())
        {
            return new ResultadoIntegracao(false, EntradaInstalada() != null, acoes, avisos);
        }

        string? entrada = EntradaInstalada();
        if (entrada == null)
        {
            avisos.Add($"a entrada {Entrada} não está instalada em nenhuma pasta de XDG_DATA_DIRS");
            return new ResultadoIntegracao(true, false, acoes, avisos);
        }

        // The user's own entries with our ids (current or old) hide the package's one in the menu.
        string pastaDoUsuario = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "applications");
        foreach (string nome in AtalhosDoSistema.NomesDoComando)
        {
            string antiga = Path.Combine(pastaDoUsuario, nome + ".desktop");
            try
            {
                if (File.Exists(antiga))
                {
                    File.Delete(antiga);
                    acoes.Add("Entrada antiga removida: " + antiga);
                }
            }
            catch (Exception falha) when (falha is IOException or UnauthorizedAccessException)
            {
                avisos.Add($"não consegui remover {antiga}: {falha.Message}");
            }
        }

        try
        {
            if (Gsettings.TemEsquema(EsquemaDoShell))
            {
                string? favoritos = FavoritosComOApp(Gsettings.Ler(EsquemaDoShell, ChaveDosFavoritos));
                if (favoritos != null)
                {
                    Gsettings.DefinirBruto(EsquemaDoShell, ChaveDosFavoritos, favoritos);
                    acoes.Add("Ícone fixado no dock (favoritos do GNOME)");
                }
            }
        }
        catch (Exception falha) when (falha is InvalidOperationException or IOException)
        {
            avisos.Add("não consegui fixar o ícone no dock: " + falha.Message);
        }

        try
        {
            foreach (string comando in AtalhosDoSistema.AjustarX11())
            {
                acoes.Add("Atalho de teclado passa a chamar: " + comando);
            }
        }
        catch (Exception falha) when (falha is InvalidOperationException or IOException)
        {
            avisos.Add("não consegui ajustar os atalhos de teclado: " + falha.Message);
        }

        try
        {
            Directory.CreateDirectory(Configuracao.Pasta);
            File.WriteAllText(ArquivoDaVersao, VerificadorDeAtualizacao.VersaoAtual());
        }
        catch (Exception falha) when (falha is IOException or UnauthorizedAccessException)
        {
            avisos.Add("não consegui guardar a versão integrada: " + falha.Message);
        }

        return new ResultadoIntegracao(true, true, acoes, avisos);
    }

    /// <summary>O caminho da entrada do pacote nas pastas de dados do XDG, ou null.</summary>
    internal static string? EntradaInstalada()
    {
        string? pastas = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
        if (string.IsNullOrEmpty(pastas))
        {
            pastas = "/usr/local/share:/usr/share";
        }

        // The first folder that holds it wins, as in the menu.
        return pastas.Split(':', StringSplitOptions.RemoveEmptyEntries)
            .Select(pasta => Path.Combine(pasta, "applications", Entrada))
            .FirstOrDefault(File.Exists);
    }

    /// <summary>Se esta versão ainda não foi integrada.</summary>
    internal static bool PrecisaIntegrar()
    {
        try
        {
            return File.ReadAllText(ArquivoDaVersao).Trim() != VerificadorDeAtualizacao.VersaoAtual();
        }
        catch (Exception falha) when (falha is IOException or UnauthorizedAccessException)
        {
            // No record (or an unreadable one) means never integrated.
            return true;
        }
    }

    /// <summary>
    /// O que sobra para o usuário fazer à mão neste ambiente — null onde o dock é fixado pelo
    /// gsettings.
    /// </summary>
    internal static string? AjudaDoAmbiente()
    {
        if (Gsettings.TemEsquema(EsquemaDoShell))
        {
            return null;
        }

        return Ambiente.EhPlasma()
            ? "para fixar o ícone, clique com o botão direito no PinguPrint do menu de aplicativos e escolha \"Fixar no Gerenciador de tarefas\""
            : "para fixar o ícone, adicione o PinguPrint do menu de aplicativos ao painel ou dock deste ambiente";
    }

    /// <summary>
    /// A lista de favoritos (GVariant) com a entrada do aplicativo: no lugar de um id antigo, ou no
    /// fim. Null quando a lista já está certa e não há o que gravar.
    /// </summary>
    internal static string? FavoritosComOApp(string gvariant)
    {
        IReadOnlyList<string> atuais = Gsettings.LerLista(gvariant);
        var novos = new List<string>();
        foreach (string id in atuais)
        {
            // Our id and the old ones all become ours, kept only at the first of them.
            if (AtalhosDoSistema.NomesDoComando.Any(nome => id == nome + ".desktop"))
            {
                if (!novos.Contains(Entrada))
                {
                    novos.Add(Entrada);
                }

                continue;
            }

            novos.Add(id);
        }

        if (!novos.Contains(Entrada))
        {
            novos.Add(Entrada);
        }

        // "@as []" reads as no items, so it is never equal and gets written as a plain list.
        string texto = Gsettings.EscreverLista(novos);
        return texto == Gsettings.EscreverLista(atuais) ? null : texto;
    }
}
