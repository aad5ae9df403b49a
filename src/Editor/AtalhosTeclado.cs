/*
 * Maps editor key presses to commands on the injected `IComandosAtalho` and returns true when a
 * key was handled. Ctrl+Z, Ctrl+Shift+Z, Ctrl+Y, Ctrl+S and Ctrl+Shift+C act even while the user
 * is typing. Ctrl+C image copy, Delete/Backspace, Escape, Space and the bare tool keys are ignored
 * while a text annotation is open or focus sits inside a TextBox or NumericUpDown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace PinguPrint.Editor;

internal sealed class AtalhosTeclado : IAtalhosTeclado
{
    private readonly IComandosAtalho _comandos;
    internal AtalhosTeclado(IComandosAtalho comandos) => _comandos = comandos;

    public bool Tratar(KeyEventArgs e)
    {
        bool comando = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        // Typing counts either when the command layer reports an open text or when the event came
        // from inside a text input.
        bool digitando = _comandos.TextoAberto || Digitando(e.Source);
        if (comando && e.Key == Key.Z)
        {
            if (e.KeyModifiers.HasFlag(KeyModifiers.Shift)) _comandos.Refazer(); else _comandos.Desfazer();
            return true;
        }
        if (comando && e.Key == Key.Y) { _comandos.Refazer(); return true; }
        if (comando && e.Key == Key.S) { _comandos.Salvar(); return true; }
        if (comando && e.Key == Key.C && e.KeyModifiers.HasFlag(KeyModifiers.Shift)) { _comandos.CopiarEFechar(); return true; }
        if (comando && e.Key == Key.C && !digitando) { _comandos.CopiarImagem(); return true; }
        if ((e.Key == Key.Delete || e.Key == Key.Back) && !digitando) { _comandos.RemoverSelecionada(); return true; }
        if (e.Key == Key.Escape && !digitando)
        {
            if (_comandos.TemSelecao) _comandos.SoltarSelecao(); else _comandos.Descartar();
            return true;
        }
        // Only unmodified keys outside typing reach the Space toggle and the tool keys, so
        // Shift+A, for example, returns false.
        if (digitando || e.KeyModifiers != KeyModifiers.None) return false;
        if (e.Key == Key.Space) { _comandos.AlternarBarras(); return true; }
        var ferramenta = FerramentaInfo.DaTecla(e.Key);
        // A key with no tool leaves the event unhandled for other handlers.
        if (ferramenta == null) return false;
        _comandos.EscolherFerramenta(ferramenta.Value);
        return true;
    }

    // NumericUpDown tambem: o que se digita nele nao deve acionar atalhos.
    private static bool Digitando(object? origem) =>
        origem is TextBox or NumericUpDown || (origem is Visual visual
            && (visual.FindAncestorOfType<TextBox>() != null
                || visual.FindAncestorOfType<NumericUpDown>() != null));
}
