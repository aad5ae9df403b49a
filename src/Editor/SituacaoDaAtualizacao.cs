/*
 * Outcome of an update check, with a separate state for when no source was found.
 */
namespace PinguPrint.Editor;

internal enum SituacaoDaAtualizacao
{
    SemFonte,
    EmDia,
    HaVersaoNova,
    Falhou
}
