/*
 * Gives each Ferramenta its display name, Material icon and one-letter shortcut, and maps a
 * pressed key back to a tool. Atalho and DaTecla use the same twelve letters and must stay in
 * step, so a change to a shortcut means changing both. A new enum value needs an arm in all four
 * switches; otherwise it falls back to a default.
 */
using Avalonia.Input;
using Material.Icons;

namespace PinguPrint.Editor;

/// <summary>
/// Nome, ícone e atalho de cada ferramenta, em um lugar só.
/// </summary>
internal static class FerramentaInfo
{
    /// <summary>
    /// The label can differ from the enum name: Texto shows as "Comentário", Contador as "Número"
    /// and Mosaico as "Pixelado".
    /// </summary>
    internal static string Nome(Ferramenta ferramenta)
    {
        // A value with no arm here shows its raw enum name through ToString.
        return ferramenta switch
        {
            Ferramenta.Cursor => "Selecionar",
            Ferramenta.Caneta => "Caneta",
            Ferramenta.Linha => "Linha",
            Ferramenta.Seta => "Seta",
            Ferramenta.Retangulo => "Retângulo",
            Ferramenta.Elipse => "Elipse",
            Ferramenta.Realce => "Realce",
            Ferramenta.Texto => "Comentário",
            Ferramenta.Balao => "Balão",
            Ferramenta.Contador => "Número",
            Ferramenta.Mosaico => "Pixelado",
            Ferramenta.Desfoque => "Desfoque",
            _ => ferramenta.ToString()
        };
    }

    internal static MaterialIconKind Icone(Ferramenta ferramenta)
    {
        // A value with no arm gets the HelpCircleOutline icon instead of failing.
        return ferramenta switch
        {
            Ferramenta.Cursor => MaterialIconKind.CursorDefault,
            Ferramenta.Caneta => MaterialIconKind.Pencil,
            Ferramenta.Linha => MaterialIconKind.VectorLine,
            Ferramenta.Seta => MaterialIconKind.ArrowTopRight,
            Ferramenta.Retangulo => MaterialIconKind.RectangleOutline,
            Ferramenta.Elipse => MaterialIconKind.EllipseOutline,
            Ferramenta.Realce => MaterialIconKind.Marker,
            Ferramenta.Texto => MaterialIconKind.CommentTextOutline,
            Ferramenta.Balao => MaterialIconKind.CommentOutline,
            Ferramenta.Contador => MaterialIconKind.Numeric,
            Ferramenta.Mosaico => MaterialIconKind.Grid,
            Ferramenta.Desfoque => MaterialIconKind.Blur,
            _ => MaterialIconKind.HelpCircleOutline
        };
    }

    internal static string Atalho(Ferramenta ferramenta)
    {
        // A value with no arm gets an empty string, so no shortcut is shown for it.
        return ferramenta switch
        {
            Ferramenta.Cursor => "V",
            Ferramenta.Caneta => "P",
            Ferramenta.Linha => "D",
            Ferramenta.Seta => "A",
            Ferramenta.Retangulo => "R",
            Ferramenta.Elipse => "C",
            Ferramenta.Realce => "M",
            Ferramenta.Texto => "T",
            Ferramenta.Balao => "G",
            Ferramenta.Contador => "N",
            Ferramenta.Mosaico => "B",
            Ferramenta.Desfoque => "F",
            _ => string.Empty
        };
    }

    /// <summary>
    /// A ferramenta da tecla pressionada — V, P, D, A, R, C, M, T, G, N,
    /// B e F.
    /// </summary>
    internal static Ferramenta? DaTecla(Key tecla)
    {
        // Only the Key is checked and modifier state plays no part, so any other key returns null
        // rather than a default tool.
        return tecla switch
        {
            Key.V => Ferramenta.Cursor,
            Key.P => Ferramenta.Caneta,
            Key.D => Ferramenta.Linha,
            Key.A => Ferramenta.Seta,
            Key.R => Ferramenta.Retangulo,
            Key.C => Ferramenta.Elipse,
            Key.M => Ferramenta.Realce,
            Key.T => Ferramenta.Texto,
            Key.G => Ferramenta.Balao,
            Key.N => Ferramenta.Contador,
            Key.B => Ferramenta.Mosaico,
            Key.F => Ferramenta.Desfoque,
            _ => null
        };
    }
}
