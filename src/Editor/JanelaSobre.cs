/*
 * Builds the "About" window on the shared secondary-window base. It shows the app, Avalonia and
 * .NET versions and offers buttons for the update check, the changelog, uninstall help and
 * closing. The update check writes its outcome into one text block below the buttons. When the
 * check returns an address, the "Abrir página" button is created the first time and shown or
 * hidden on later checks.
 */
using System.Diagnostics;
using System.Reflection;

namespace PinguPrint.Editor;

/// <summary>A janelinha "Sobre": versão do app e um botão que verifica se há versão nova.</summary>
internal sealed class JanelaSobre : JanelaDoAplicativo
{
    /// <summary>
    /// Holds the one open instance so that a second call to Abrir brings the existing window
    /// forward instead of stacking copies.
    /// </summary>
    private static JanelaSobre? _aberta;

    private readonly TextBlock _resultado;
    private Button? _abrirEndereco;
    private string? _endereco;

    private JanelaSobre() : base("Sobre o PinguPrint", 520, 460)
    {
        _resultado = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0), Foreground = new SolidColorBrush(EstilosEditor.CorTexto) };
        var verificar = new Button { Content = "Verificar atualização" };
        verificar.Click += async (_, _) => await VerificarAsync();
        var alteracoes = new Button { Content = "Ver alterações" };
        alteracoes.Click += (_, _) => JanelaAlteracoes.Abrir();
        var desinstalar = new Button { Content = "Como desinstalar" };
        desinstalar.Click += (_, _) => JanelaDesinstalar.Abrir();
        var fechar = new Button { Content = "Fechar" };
        fechar.Click += (_, _) => Close();

        var botoes = new WrapPanel { Orientation = Orientation.Horizontal, ItemSpacing = 8, LineSpacing = 8, Margin = new Thickness(0, 18, 0, 0) };
        botoes.Children.Add(verificar);
        botoes.Children.Add(alteracoes);
        botoes.Children.Add(desinstalar);
        botoes.Children.Add(fechar);

        var pilha = new StackPanel();
        pilha.Children.Add(Cabecalho("PinguPrint"));
        pilha.Children.Add(Explicacao("Captura de tela com anotações para Linux — GNOME, KDE Plasma, Sway e outros."));
        pilha.Children.Add(Rotulo("Versão"));
        pilha.Children.Add(new TextBlock { Text = $"{VerificadorDeAtualizacao.VersaoAtual()}  ·  {VersaoDoAvalonia()}  ·  .NET {Environment.Version.Major}", Foreground = new SolidColorBrush(EstilosEditor.CorTexto) });
        pilha.Children.Add(botoes);
        pilha.Children.Add(_resultado);
        Montar(pilha);
    }

    /// <summary>
    /// Entry point, since the constructor is private.
    /// </summary>
    internal static void Abrir()
    {
        if (_aberta is not null)
        {
            _aberta.Activate();
            return;
        }
        _aberta = new JanelaSobre();
        // Clearing the field on close lets the next Abrir build a fresh window instead of
        // activating a closed one.
        _aberta.Closed += (_, _) => _aberta = null;
        _aberta.Show();
    }

    private static string VersaoDoAvalonia()
    {
        // Reads Avalonia's own assembly attribute. For example, "11.1.0+build" becomes "Avalonia
        // 11.1.0", and a missing or blank value gives just "Avalonia".
        var info = typeof(Avalonia.Application).Assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
        var versao = info?.InformationalVersion;
        if (string.IsNullOrWhiteSpace(versao)) return "Avalonia";
        var mais = versao.IndexOf('+');
        return "Avalonia " + (mais < 0 ? versao : versao[..mais]);
    }

    private async Task VerificarAsync()
    {
        _resultado.Text = "Consultando…";
        // The configuration is reloaded on every click, so a changed update address takes effect
        // without reopening the window.
        var endereco = Configuracao.Carregar().EnderecoDeAtualizacao;
        var resultado = await VerificadorDeAtualizacao.VerificarAsync(endereco);
        _resultado.Text = string.IsNullOrEmpty(resultado.Notas) ? resultado.Detalhe : $"{resultado.Detalhe} — {resultado.Notas}";
        if (!string.IsNullOrEmpty(resultado.Endereco))
        {
            _endereco = resultado.Endereco;
            // Created lazily on the first result that carries an address, then reused, so repeated
            // checks never add a second button.
            _abrirEndereco ??= CriarBotaoDeEndereco();
            _abrirEndereco.IsVisible = true;
        }
        else
        {
            _endereco = null;
            if (_abrirEndereco is not null) _abrirEndereco.IsVisible = false;
        }
    }

    private Button CriarBotaoDeEndereco()
    {
        var abrir = new Button { Content = "Abrir página", IsVisible = false };
        abrir.Click += (_, _) => AbrirEndereco();
        // The result block sits in the window's StackPanel, so the button lands after it at the
        // end. If the block had any other parent, the button would exist but never be shown.
        if (_resultado.Parent is StackPanel pilha) pilha.Children.Add(abrir);
        return abrir;
    }

    private void AbrirEndereco()
    {
        if (string.IsNullOrEmpty(_endereco)) return;
        try
        {
            Process.Start(new ProcessStartInfo { FileName = _endereco, UseShellExecute = true });
        }
        catch (Exception)
        {
            // If the shell cannot open the address, it is shown as text so the user can copy it.
            _resultado.Text = "Abra manualmente: " + _endereco;
        }
    }
}
