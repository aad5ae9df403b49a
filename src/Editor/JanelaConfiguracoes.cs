/*
 * Builds the settings window, lets the user edit a loaded Configuracao through controls, and
 * writes it back only when Salvar is pressed. Abrir keeps at most one instance through a static
 * field that the Closed handler clears. The constructor copies each setting into a control and
 * lays the controls out with explanatory texts chosen for the current session. Shortcut fields
 * record a key press instead of typed text, and they report rejected keys through the shared
 * _recado line. Salvar copies the controls into the Configuracao, saves the file and the autostart
 * entry, then registers the shortcuts, and closes the window only if every step succeeded.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace PinguPrint.Editor;

/// <summary>A janela de Configurações do aplicativo. É única: abrir de novo so ergue a que já está aberta.</summary>
internal sealed class JanelaConfiguracoes : JanelaDoAplicativo
{
    /// <summary>
    /// Holds the single open instance. Abrir sets it, and the Closed handler resets it to null, so
    /// a later Abrir builds a fresh window that reloads the settings.
    /// </summary>
    private static JanelaConfiguracoes? _aberta;

    /// <summary>
    /// The loaded object is edited in place, but only Salvar writes into it, so Cancelar discards
    /// every change made in the controls.
    /// </summary>
    private readonly Configuracao _configuracao;
    private readonly TextBox _pasta;
    private readonly CheckBox _som;
    private readonly CheckBox _editor;
    private readonly CheckBox _telaInteira;
    private readonly TextBox _atalhoArea;
    private readonly TextBox _atalhoTelaInteira;
    private readonly CheckBox _iniciarComSessao;
    private readonly CheckBox _interfaceDoSistema;
    private readonly CheckBox _usarX11;
    private readonly TextBox _enderecoDeAtualizacao;
    /// <summary>
    /// Message line shared by the shortcut fields and by Salvar. The fields use it for rejected
    /// keys and clear it on a valid one; Salvar uses it for save or registration errors. It sits in
    /// the button row.
    /// </summary>
    private readonly TextBlock _recado;

    private JanelaConfiguracoes(Configuracao configuracao) : base("Configurações do PinguPrint", 620, 700)
    {
        _configuracao = configuracao;

        _pasta = new TextBox { Text = configuracao.PastaDeSalvamento, Width = 380 };
        Button escolher = new() { Content = "Escolher…" };
        escolher.Click += async (_, _) => await EscolherPastaAsync();
        StackPanel linhaDaPasta = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        linhaDaPasta.Children.Add(_pasta);
        linhaDaPasta.Children.Add(escolher);

        _som = new CheckBox { Content = "Tocar o som de abertura ao disparar a captura", IsChecked = configuracao.Som };
        _editor = new CheckBox { Content = "Abrir o editor de anotações depois de capturar", IsChecked = configuracao.AbrirEditor };
        _telaInteira = new CheckBox { Content = "Começar pela tela inteira, sem seleção de área", IsChecked = configuracao.TelaInteira };

        _recado = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Foreground = new SolidColorBrush(EstilosEditor.CorTexto, 0.75),
        };
        // Both fields report into the same _recado, so the latest message wins whichever field
        // produced it.
        _atalhoArea = CampoDeAtalho(AtalhoDoAplicativo.Area, texto => _recado.Text = texto);
        _atalhoTelaInteira = CampoDeAtalho(AtalhoDoAplicativo.TelaInteira, texto => _recado.Text = texto);

        _iniciarComSessao = new CheckBox
        {
            Content = "Ficar na bandeja quando a sessão começar",
            IsChecked = configuracao.IniciarComSessao,
        };

        _interfaceDoSistema = new CheckBox
        {
            Content = "Usar sempre a interface do sistema para escolher a área",
            IsChecked = configuracao.UsarInterfaceDoSistema,
        };

        _usarX11 = new CheckBox { Content = "Abrir a janela pelo X11 (XWayland)", IsChecked = configuracao.UsarX11 };

        _enderecoDeAtualizacao = new TextBox
        {
            Text = configuracao.EnderecoDeAtualizacao,
            Width = 560,
            PlaceholderText = "https://… (deixe vazio para não verificar)",
        };

        Button cancelar = new() { Content = "Cancelar" };
        cancelar.Click += (_, _) => Close();
        Button salvar = new() { Content = "Salvar", Background = new SolidColorBrush(EstilosEditor.CorTexto, 0.12) };
        salvar.Click += (_, _) => Salvar();
        StackPanel botoes = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Margin = new Avalonia.Thickness(0, 16, 0, 0) };
        botoes.Children.Add(_recado);
        botoes.Children.Add(cancelar);
        botoes.Children.Add(salvar);

        StackPanel conteudo = new();
        conteudo.Children.Add(JanelaDoAplicativo.Cabecalho("Configurações"));
        conteudo.Children.Add(Rotulo("Pasta das capturas"));
        conteudo.Children.Add(linhaDaPasta);
        conteudo.Children.Add(Rotulo("Captura"));
        conteudo.Children.Add(_som);
        conteudo.Children.Add(_editor);
        conteudo.Children.Add(_telaInteira);
        conteudo.Children.Add(_interfaceDoSistema);
        // The explanation ends with a sentence chosen by EfeitoNestaSessao, which is computed once
        // when the window is built and not when the checkbox changes.
        conteudo.Children.Add(Explicacao(
            "Com a interface do sistema, a área é escolhida na mesma tela da tecla Print Screen (no GNOME 50 ela trata " +
            "sozinha dois monitores de escalas diferentes e deixa escolher uma área que atravessa as duas telas), e " +
            "depois o editor de anotações abre com a área recortada. Sem ela, o PinguPrint abre a própria janela de " +
            "seleção — uma por monitor, arrastando e soltando sem confirmar. Marcar aqui usa a interface do sistema " +
            "mesmo onde o PinguPrint poderia escolher. " + EfeitoNestaSessao()));
        conteudo.Children.Add(Rotulo("Atalhos"));
        conteudo.Children.Add(LinhaDeAtalho("Capturar uma área", _atalhoArea));
        conteudo.Children.Add(LinhaDeAtalho("Capturar a tela inteira", _atalhoTelaInteira));
        conteudo.Children.Add(Explicacao(ExplicacaoDosAtalhos()));
        conteudo.Children.Add(Rotulo("Sessão"));
        conteudo.Children.Add(_iniciarComSessao);
        conteudo.Children.Add(Explicacao(
            "O aplicativo passa a ficar na bandeja com o menu (Capturar, Configurações, Verificar atualização, " +
            "Alterações, Sobre e Sair). É o que o ícone do menu de aplicativos também dispara; os atalhos de teclado " +
            "continuam funcionando igual."));
        conteudo.Children.Add(Rotulo("Janela"));
        conteudo.Children.Add(_usarX11);
        conteudo.Children.Add(Explicacao(
            "A entrada do menu e o atalho de teclado já pedem X11 (é o que faz a barra de tarefas usar o ícone do " +
            "aplicativo). Esta opção vale para as outras execuções."));
        conteudo.Children.Add(Rotulo("Atualizações"));
        conteudo.Children.Add(_enderecoDeAtualizacao);
        conteudo.Children.Add(botoes);
        conteudo.Children.Add(Explicacao("Arquivo das configurações: " + Configuracao.Arquivo));
        Montar(conteudo);
    }

    internal static void Abrir()
    {
        JanelaConfiguracoes? aberta = _aberta;
        if (aberta is not null)
        {
            // Brings the existing window forward with its unsaved edits intact, because no new
            // Configuracao is loaded.
            aberta.Activate();
            return;
        }
        // Each new window starts from a fresh Carregar, so it shows the last saved settings.
        JanelaConfiguracoes janela = new(Configuracao.Carregar());
        _aberta = janela;
        janela.Closed += (_, _) => _aberta = null;
        janela.Show();
    }

    private async Task EscolherPastaAsync()
    {
        IReadOnlyList<IStorageFolder> escolhidas = await StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { Title = "Pasta das capturas", AllowMultiple = false });
        // A cancelled picker returns an empty list and leaves the field unchanged. A folder
        // without a local path (TryGetLocalPath returns null) is ignored the same way.
        if (escolhidas.Count > 0)
        {
            string? pasta = escolhidas[0].TryGetLocalPath();
            if (pasta is not null)
            {
                _pasta.Text = pasta;
            }
        }
    }

    /// <summary>O que a seleção de área nativa do PinguPrint fará nesta sessão, com a opção marcada ou não.</summary>
    private static string EfeitoNestaSessao()
    {
        // The cases are checked in order. If automatic backend resolution picks anything other
        // than Portal, another tool does the selection. Only with Portal does the system-or-own
        // choice matter, and then only when SelecaoPropriaPodeFuncionar is true.
        if (CapturaDeTela.Escolher(BackendDeCaptura.Auto) != BackendDeCaptura.Portal)
        {
            return "Nesta sessão quem captura é uma ferramenta própria do ambiente, e ela é que abre a seleção de área com esta caixa marcada ou não.";
        }
        if (!CapturaDeTela.SelecaoPropriaPodeFuncionar())
        {
            return "Nesta sessão ela não muda nada: o Shell deste GNOME não autoriza a captura que a seleção do PinguPrint precisa, e quem escolhe a área é a interface do sistema.";
        }
        return "Nesta sessão, desmarcada, quem escolhe a área é o próprio PinguPrint.";
    }

    /// <summary>Explica em que caminho os atalhos vão morar nesta sessão.</summary>
    private static string ExplicacaoDosAtalhos()
    {
        // Four cases, first match wins. The GNOME message appears only when gsettings exists but
        // AtalhosDoSistema is unavailable. Any other environment with gsettings gets the last
        // text, which lists the command lines built from CaminhoDoAplicativo with --x11 and with
        // --full --x11.
        if (AtalhosDoSistema.Disponivel)
        {
            return "Clique num campo e pressione a combinação (ex.: Ctrl + Shift + P); Backspace limpa o campo, e campo vazio " +
                "remove o atalho. Eles ficam nos atalhos personalizados do GNOME, então valem com o aplicativo fechado, " +
                "e passam a valer ao Salvar.";
        }
        if (!Gsettings.Disponivel)
        {
            return "Esta sessão não tem o gsettings: os atalhos ficam por conta do sistema (Configurações → Teclado → Atalhos personalizados).";
        }
        if (Ambiente.EhGnome())
        {
            return "Esta sessão não tem os atalhos personalizados do GNOME: registre os atalhos nas Configurações do Sistema.";
        }
        return $"Este ambiente ({Ambiente.Descricao()}) tem os próprios atalhos: registre-os nas " +
            $"Configurações do Sistema apontando para \"{Executaveis.CaminhoDoAplicativo()} --x11\" " +
            $"(uma área) e \"{Executaveis.CaminhoDoAplicativo()} --full --x11\" (tela inteira). " +
            "Eles valem com o aplicativo fechado.";
    }

    /// <summary>Uma linha do quadro de atalhos: o nome da ação e o campo que a guarda.</summary>
    private static Avalonia.Controls.Control LinhaDeAtalho(string texto, TextBox campo)
    {
        StackPanel linha = new() { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Avalonia.Thickness(0, 2) };
        // The fixed 200-unit label width keeps both shortcut fields aligned in one column.
        linha.Children.Add(new TextBlock
        {
            Text = texto,
            Width = 200,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = new SolidColorBrush(EstilosEditor.CorTexto, 1),
        });
        linha.Children.Add(campo);
        return linha;
    }

    /// <summary>
    /// O campo que mostra e guarda um atalho: em vez de digitar a combinação, o usuario a pressiona — o
    /// texto fica no formato que o gsettings recebe (<c>&lt;Control&gt;&lt;Shift&gt;p</c>).
    /// </summary>
    internal static TextBox CampoDeAtalho(AtalhoDoAplicativo qual, Action<string> aviso)
    {
        // The field is read-only, so typed characters never enter it and only the KeyDown handler
        // changes its text. It is disabled when AtalhosDoSistema is unavailable, which matches
        // AplicarAtalhos registering nothing in that case.
        TextBox campo = new()
        {
            Text = AtalhosDoSistema.CombinacaoDe(qual),
            IsReadOnly = true,
            IsEnabled = AtalhosDoSistema.Disponivel,
            Width = 220,
            PlaceholderText = "Clique e pressione a combinação",
        };

        // handledEventsToo makes this handler run even for keys the TextBox has already marked as
        // handled, so Backspace, Delete and other keys still reach it.
        campo.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            // Every key is marked handled, including rejected ones, so none of them bubbles
            // further up the tree.
            e.Handled = true;
            if (e.Key is Key.Back or Key.Delete)
            {
                campo.Text = ""; // Backspace limpa: "sem atalho"
                return;
            }

            // A null result means the key is not accepted: the previous text stays and the warning
            // below is shown instead.
            string? combinacao = AtalhosDoSistema.Combinacao(e.KeyModifiers, e.Key);
            if (combinacao is not null)
            {
                campo.Text = combinacao;
                // An empty message clears any earlier warning in _recado.
                aviso("");
                return;
            }
            aviso("Essa tecla não serve de atalho: use uma de F1–F24, Print, Insert, Delete ou uma combinação com Ctrl, Shift, Alt ou Super.");
        }, RoutingStrategies.Bubble, handledEventsToo: true);

        return campo;
    }

    /// <summary>
    /// Registra os atalhos do painel nos atalhos personalizados do GNOME; erro na combinação é devolvido
    /// para o Salvar mostrá-lo. Em sessão sem gsettings (ou ambiente com os próprios atalhos) os campos
    /// nem editam — e nada é registrado.
    /// </summary>
    private string? AplicarAtalhos()
    {
        if (!AtalhosDoSistema.Disponivel)
        {
            return null; // nada para registrar aqui
        }
        // Parallel arrays: index 0 pairs the area field with Area, and index 1 pairs the
        // full-screen field with TelaInteira. The loop stops at the first error, so a failure on
        // the area shortcut skips registering the full-screen one.
        TextBox[] campos = [_atalhoArea, _atalhoTelaInteira];
        AtalhoDoAplicativo[] quais = [AtalhoDoAplicativo.Area, AtalhoDoAplicativo.TelaInteira];
        for (int i = 0; i < campos.Length; i++)
        {
            // Null text becomes an empty string, and surrounding spaces are trimmed before Definir
            // sees it.
            string? erro = AtalhosDoSistema.Definir(quais[i], campos[i].Text?.Trim() ?? "");
            if (erro is not null)
            {
                return "Não consegui registrar o atalho: " + erro;
            }
        }
        return null;
    }

    private void Salvar()
    {
        // A blank folder field keeps the previously saved folder instead of overwriting it with an
        // empty path.
        string pasta = _pasta.Text?.Trim() ?? "";
        if (!string.IsNullOrEmpty(pasta))
        {
            _configuracao.PastaDeSalvamento = pasta;
        }
        // IsChecked is nullable, and comparing with true maps an indeterminate (null) state to
        // false.
        _configuracao.Som = _som.IsChecked == true;
        _configuracao.AbrirEditor = _editor.IsChecked == true;
        _configuracao.TelaInteira = _telaInteira.IsChecked == true;
        _configuracao.UsarInterfaceDoSistema = _interfaceDoSistema.IsChecked == true;
        _configuracao.IniciarComSessao = _iniciarComSessao.IsChecked == true;
        _configuracao.UsarX11 = _usarX11.IsChecked == true;
        // Unlike the folder, a blank update address is stored as an empty string.
        _configuracao.EnderecoDeAtualizacao = _enderecoDeAtualizacao.Text?.Trim() ?? "";

        // The file and the autostart entry are written before the shortcuts. If either throws one
        // of the three caught types, the message goes to _recado, no shortcut is registered and
        // the window stays open. Exceptions of any other type are not caught here.
        try
        {
            _configuracao.Salvar();
            InicioAutomatico.Definir(_configuracao.IniciarComSessao);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _recado.Text = "Não consegui salvar: " + e.Message;
            return;
        }

        // At this point the settings are already on disk. A shortcut error only keeps the window
        // open with the message, so the user can change the field and press Salvar again.
        string? erroDeAtalho = AplicarAtalhos();
        if (erroDeAtalho is not null)
        {
            _recado.Text = erroDeAtalho;
            return;
        }
        // Closing raises Closed, which clears _aberta.
        Close();
    }
}
