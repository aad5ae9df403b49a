/*
 * Builds the uninstall window, which displays the removal commands returned by Desinstalacao and
 * lets the user copy them; it never runs them itself. Abrir keeps a single instance through a
 * static field that Closed clears. When Desinstalacao.Comandos returns no command, the constructor
 * builds a reduced layout and stops. Otherwise the preferences checkbox regenerates the command
 * text on every change, and the copy button puts that text on the clipboard and reports the result
 * in _aviso.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace PinguPrint.Editor;

/// <summary>
/// A janela que mostra como apagar o PinguPrint desta máquina. O aplicativo não apaga nada sozinho, nem
/// pelo pacote nem pelo instalar.sh: mostra o comando que o instalador daquela máquina pede, e quem roda
/// é o usuario (é lá que digita a senha).
/// </summary>
internal sealed class JanelaDesinstalar : JanelaDoAplicativo
{
    private static JanelaDesinstalar? _aberta;

    private readonly TextBox _comando;
    private readonly CheckBox _preferencias;
    private readonly TextBlock _aviso;

    private JanelaDesinstalar() : base("Desinstalar o PinguPrint", 560, 430)
    {
        _comando = new TextBox
        {
            IsReadOnly = true,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("monospace"),
            MinHeight = 74,
        };

        _preferencias = new CheckBox { Content = "Apagar também as minhas preferências" };

        Button copiar = new() { Content = "Copiar comando" };
        copiar.Click += async (_, _) => await CopiarAsync();
        Button fechar = new() { Content = "Fechar" };
        fechar.Click += (_, _) => Close();
        StackPanel acoes = new() { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Avalonia.Thickness(0, 16, 0, 0) };
        acoes.Children.Add(copiar);
        acoes.Children.Add(fechar);

        _aviso = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Avalonia.Thickness(0, 10, 0, 0) };
        _aviso.Foreground = new SolidColorBrush(EstilosEditor.CorTexto, 1);

        StackPanel conteudo = new();
        conteudo.Children.Add(JanelaDoAplicativo.Cabecalho("Desinstalar o PinguPrint"));
        conteudo.Children.Add(JanelaDoAplicativo.Explicacao(ComoEstaInstalado()));

        // An empty command list, asked for without preferences, is taken as nothing to remove.
        // This branch adds the buttons and _aviso but never adds _comando or wires
        // AtualizarComando, so the command text stays unset and the copy button does nothing,
        // because CopiarAsync returns on empty text.
        if (Desinstalacao.Comandos(false).Count == 0)
        {
            conteudo.Children.Add(JanelaDoAplicativo.Explicacao(
                "Este executável não está instalado (roda direto de um build), então não há o que remover. Depois de " +
                "instalar pelo pacote ou pelo instalar.sh, esta janela mostra o comando da sua instalação."));
            conteudo.Children.Add(acoes); // vai o botão de fechar
            conteudo.Children.Add(_aviso);
            Montar(conteudo);
            return;
        }

        conteudo.Children.Add(Rotulo("Comando"));
        conteudo.Children.Add(_comando);
        conteudo.Children.Add(_preferencias);
        conteudo.Children.Add(JanelaDoAplicativo.Explicacao(
            "São as preferências desta conta, em ~/.config/pinguprint (pasta de salvamento, som, atalhos) e o arquivo de " +
            "início automático — os pacotes não têm como tirá-las, porque ficam no seu diretório, e não em /etc."));
        conteudo.Children.Add(acoes);
        conteudo.Children.Add(_aviso);
        conteudo.Children.Add(JanelaDoAplicativo.Explicacao(
            "Feche o aplicativo antes de remover (menu da bandeja → Sair) e rode o comando no terminal. Se preferir " +
            "não usar o terminal, o mesmo aplicativo sai pelo gerenciador de pacotes da sua distribuição, na interface " +
            "gráfica dele."));

        // The handler is subscribed before the first AtualizarComando. The field is filled when
        // the window opens and refilled whenever the box is toggled.
        _preferencias.IsCheckedChanged += (_, _) => AtualizarComando();
        AtualizarComando();
        Montar(conteudo);
    }

    internal static void Abrir()
    {
        JanelaDesinstalar? aberta = _aberta;
        if (aberta is not null)
        {
            aberta.Activate();
            return;
        }
        JanelaDesinstalar janela = new();
        _aberta = janela;
        janela.Closed += (_, _) => _aberta = null;
        janela.Show();
    }

    private static string ComoEstaInstalado()
    {
        // Prefixo is read for every origin but used only in the Fonte text. Any origin other than
        // Pacote or Fonte falls to the not-installed text.
        string prefixo = Desinstalacao.Prefixo();
        return Desinstalacao.Origem() switch
        {
            OrigemDaInstalacao.Pacote =>
                "Esta instalação veio do pacote, em /usr — quem a remove é o gerenciador de pacotes (" +
                Desinstalacao.Nome(Desinstalacao.Gerenciador()) + ").",
            OrigemDaInstalacao.Fonte =>
                "Esta instalação foi feita pelo instalar.sh em " + prefixo + " — é ele que sabe tudo o que pôs lá " +
                "(programa, atalho, entrada do menu e ícones).",
            _ => "Este executável não está instalado — roda direto de um build.",
        };
    }

    /// <summary>
    /// Each command becomes one line; for example, two commands give two lines separated by the
    /// platform newline. Passing true asks Desinstalacao for the variant that also removes the
    /// preferences.
    /// </summary>
    private void AtualizarComando() =>
        _comando.Text = string.Join(System.Environment.NewLine, Desinstalacao.Comandos(_preferencias.IsChecked == true));

    private async Task CopiarAsync()
    {
        string comando = _comando.Text ?? "";
        // There is nothing to copy when the field is empty or unset, as in the not-installed
        // layout.
        if (comando.Length == 0)
        {
            return;
        }
        try
        {
            // The clipboard comes from the window's TopLevel. When there is none, the user sees a
            // message instead of a silent no-op.
            Avalonia.Input.Platform.IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard is null)
            {
                _aviso.Text = "Área de transferência indisponível.";
                return;
            }
            Avalonia.Input.DataTransfer transferencia = new();
            transferencia.Add(Avalonia.Input.DataTransferItem.CreateText(comando));
            await clipboard.SetDataAsync(transferencia);
            _aviso.Text = "Comando copiado — cole no terminal e confirme a senha.";
        }
        catch (Exception e)
        {
            _aviso.Text = "Não foi possível copiar: " + e.Message;
        }
    }
}
