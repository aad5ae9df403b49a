/*
 * Shows the editor commands as icon buttons in four groups inside one card, either as a
 * right-aligned vertical column or as a centred horizontal row. The buttons are created once in
 * the constructor and bound to the IComandosEditor actions. Montar re-lays those same instances
 * into one WrapPanel with a separator between groups. It runs at construction and whenever EmLinha
 * changes value. Visivel simply mirrors the card's visibility.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Material.Icons;

namespace PinguPrint.Editor;

/// <summary>A barra lateral com as operações do editor (desfazer, salvar, copiar…), na vertical ou numa fileira abaixo da imagem.</summary>
internal sealed class BarraOperacoes : IBarraOperacoes
{
    private readonly WrapPanel _painel;
    /// <summary>
    /// Each inner array is one visual group, and separators are inserted only between groups.
    /// </summary>
    private readonly Button[][] _grupos;
    private bool _emLinha;

    internal BarraOperacoes(IComandosEditor comandos)
    {
        _grupos =
        [
            [
                EstilosEditor.BotaoDeIcone(MaterialIconKind.Undo, "Desfazer (Ctrl+Z)", comandos.Desfazer),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.Redo, "Refazer (Ctrl+Shift+Z)", comandos.Refazer),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.DeleteSweepOutline, "Limpar", comandos.Limpar),
            ],
            [
                EstilosEditor.BotaoDeIcone(MaterialIconKind.FitToPageOutline, "Ajustar à janela", comandos.AjustarAJanela),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.ImageSizeSelectActual, "Tamanho real (100%)", comandos.TamanhoReal),
            ],
            [
                EstilosEditor.BotaoDeIcone(MaterialIconKind.ContentCopy, "Copiar imagem (Ctrl+C)", comandos.CopiarImagem),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.ContentSaveMoveOutline, "Copiar caminho", comandos.CopiarCaminho),
            ],
            [
                EstilosEditor.BotaoDeIcone(MaterialIconKind.DeleteOutline, "Descartar (Esc)", comandos.Descartar, perigo: true),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.ContentSaveEditOutline, "Salvar como…", comandos.SalvarComo),
                EstilosEditor.BotaoDeIcone(MaterialIconKind.ContentSaveOutline, "Salvar (Ctrl+S)", comandos.Salvar),
            ],
        ];
        _painel = new WrapPanel { Orientation = Orientation.Vertical };
        Cartao = EstilosEditor.Cartao(_painel);
        Cartao.Margin = new Thickness(EstilosEditor.MargemBarras);
        Montar();
    }

    public Border Cartao { get; }

    public bool Visivel
    {
        get => Cartao.IsVisible;
        set => Cartao.IsVisible = value;
    }

    public bool EmLinha
    {
        get => _emLinha;
        set
        {
            // Setting the same value returns early, so it does not rebuild the panel.
            if (value == _emLinha) return;
            _emLinha = value;
            Montar();
        }
    }

    private void Montar()
    {
        _painel.Orientation = _emLinha ? Orientation.Horizontal : Orientation.Vertical;
        _painel.Margin = _emLinha ? new Thickness(10, 4, 10, 8) : new Thickness(8, 10, 8, 10);
        // The same button instances are reused on every rebuild, so the panel is emptied before
        // they are added again.
        _painel.Children.Clear();
        for (var g = 0; g < _grupos.Length; g++)
        {
            // Each separator runs across the flow: a vertical line between groups in a row, a
            // horizontal line in a column.
            if (g > 0) _painel.Children.Add(_emLinha ? EstilosEditor.SeparadorVertical() : EstilosEditor.SeparadorHorizontal());
            foreach (var botao in _grupos[g]) _painel.Children.Add(botao);
        }

        // Vertical alignment stays centred in both layouts; only the horizontal anchor changes.
        Cartao.HorizontalAlignment = _emLinha ? HorizontalAlignment.Center : HorizontalAlignment.Right;
        Cartao.VerticalAlignment = VerticalAlignment.Center;
    }
}
