/*
 * Checks, row by row, how AtalhosDoSistema.Combinacao turns an Avalonia modifier set and key into
 * a GNOME accelerator string, and when it returns null instead.
 */
using Avalonia.Input;

namespace PinguPrint.Tests;

/// <summary>As combinações de tecla que a janela de configurações grava como atalho do GNOME.</summary>
public sealed class AtalhosTeste
{
    /// <summary>
    /// Whatever order the modifiers are set in, the rows expect Control, Alt, Super, with Meta
    /// written as Super. A plain letter, Space or a modifier key alone gives null.
    /// </summary>
    [Theory]
    [InlineData(KeyModifiers.Control | KeyModifiers.Shift, Key.S, "<Control><Shift>s")]
    [InlineData(KeyModifiers.Meta | KeyModifiers.Alt | KeyModifiers.Control, Key.D7, "<Control><Alt><Super>7")]
    [InlineData(KeyModifiers.None, Key.PrintScreen, "Print")]
    [InlineData(KeyModifiers.None, Key.F12, "F12")]
    [InlineData(KeyModifiers.Shift, Key.PageDown, "<Shift>Page_Down")]
    [InlineData(KeyModifiers.None, Key.A, null)]
    [InlineData(KeyModifiers.None, Key.Space, null)]
    [InlineData(KeyModifiers.Control, Key.LeftShift, null)]
    public void Combinacao_NoFormatoDoGnome(KeyModifiers modificadores, Key tecla, string? esperada)
    {
        Assert.Equal(esperada, AtalhosDoSistema.Combinacao(modificadores, tecla));
    }
}
