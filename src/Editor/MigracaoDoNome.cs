using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PinguPrint.Editor;

/// <summary>
/// Traz para o nome de agora o que ficou dos nomes antigos do aplicativo: a pasta das
/// configurações e a entrada de início automático.
/// </summary>
internal static class MigracaoDoNome
{
    /// <summary>O que a última execução mudou, uma linha por coisa; vazia se nada havia.</summary>
    internal static IReadOnlyList<string> UltimasAcoes { get; private set; } = [];

    /// <summary>Faz a migração; roda a cada início e só age quando acha algo antigo.</summary>
    internal static void Executar()
    {
        var acoes = new List<string>();
        string pastaConfig = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");

        try
        {
            // The first name in NomesDoComando is the current one; the rest are the old names.
            foreach (string antigo in AtalhosDoSistema.NomesDoComando.Skip(1))
            {
                // An existing folder under the new name wins, and the old one is left alone.
                string pastaAntiga = Path.Combine(pastaConfig, antigo);
                if (Directory.Exists(pastaAntiga) && !Directory.Exists(Configuracao.Pasta))
                {
                    Directory.Move(pastaAntiga, Configuracao.Pasta);
                    acoes.Add($"configurações movidas de {pastaAntiga} para {Configuracao.Pasta}");
                }

                string autostartAntigo = Path.Combine(pastaConfig, "autostart", antigo + ".desktop");
                if (File.Exists(autostartAntigo))
                {
                    // Ours is written before the old one goes, so a failure never leaves neither.
                    InicioAutomatico.Definir(true);
                    File.Delete(autostartAntigo);
                    acoes.Add($"início automático {autostartAntigo} trocado por {InicioAutomatico.Arquivo}");
                }
            }
        }
        catch (Exception falha) when (falha is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Runs at every start: a failure is reported and the program goes on.
            Console.Error.WriteLine("Não consegui migrar do nome antigo: " + falha.Message);
        }

        UltimasAcoes = acoes;
    }
}
