using System;
using Avalonia.Controls;

namespace PinguPrint.Editor;

/// <summary>
/// O PinguPrint na bandeja do sistema: o ícone e o menu com as ações do aplicativo.
/// </summary>
internal sealed class BandejaDoSistema : IBandejaDoSistema
{
    /// <summary>O serviço do D-Bus que precisa estar de pé para o ícone aparecer.</summary>
    internal const string ServicoDoWatcher = "org.kde.StatusNotifierWatcher";

    private readonly TrayIcon _icone;

    /// <summary>Monta o ícone e o menu. Cada ação roda na thread da interface.</summary>
    internal BandejaDoSistema(
        Action capturar,
        Action configuracoes,
        Action verificarAtualizacao,
        Action alteracoes,
        Action sobre,
        Action desinstalar,
        Action sair)
    {
        NativeMenu menu = new();
        menu.Add(Item("Capturar", capturar));
        menu.Add(new NativeMenuItemSeparator());
        menu.Add(Item("Configurações", configuracoes));
        menu.Add(new NativeMenuItemSeparator());
        menu.Add(Item("Verificar atualização", verificarAtualizacao));
        menu.Add(Item("Alterações", alteracoes));
        menu.Add(Item("Sobre", sobre));
        menu.Add(Item("Desinstalar…", desinstalar));
        menu.Add(new NativeMenuItemSeparator());
        menu.Add(Item("Sair", sair));

        _icone = new TrayIcon
        {
            ToolTipText = "PinguPrint",
            Menu = menu,
            IsVisible = true
        };

        // The image is optional: when ImagensDoAplicativo.Icone is null the tray icon is still
        // created and shown, just without an image of its own.
        WindowIcon? icone = ImagensDoAplicativo.Icone;
        if (icone is not null)
        {
            _icone.Icon = icone;
        }
    }

    /// <summary>Anexa o ícone à aplicação.</summary>
    public void Mostrar(Avalonia.Application aplicacao)
    {
        // This sets the application's tray icon list to this single icon, so showing another
        // BandejaDoSistema on the same application would replace it.
        TrayIcon.SetIcons(aplicacao, [_icone]);
    }

    /// <summary>
    /// The sender and event args are dropped, so each action takes no parameters and cannot tell
    /// which item fired it.
    /// </summary>
    private static NativeMenuItem Item(string texto, Action acao)
    {
        NativeMenuItem item = new(texto);
        item.Click += (_, _) => acao();
        return item;
    }
}
