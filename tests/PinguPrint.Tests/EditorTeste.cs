/*
 * Tests the real editor window on the headless platform by sending keys, pointer drags and typed
 * text as a user would. It then reads the window's annotations, the clipboard and the output file.
 * Each test makes a 400x300 source image in its own temporary folder and opens the editor on it.
 * After each batch of input the UI dispatcher is drained, so the window has reacted before the
 * asserts. Save, copy and discard are checked through EditorWindow.ImagemEntregue, whether the
 * window is visible and whether the destination file exists.
 */
using Avalonia.Headless;
using Avalonia.Input.Platform;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media.Imaging;

namespace PinguPrint.Tests;

/// <summary>
/// O editor de verdade, sem tela: as ferramentas pelas teclas e o ponteiro, e as operações pelos
/// atalhos, como o usuário faz.
/// </summary>
public sealed class EditorTeste
{
    /// <summary>
    /// Each test instance creates a new temporary folder, so source and destination never clash
    /// between tests.
    /// </summary>
    private readonly string _pasta = Directory.CreateTempSubdirectory("pinguprint-editor-").FullName;
    private string Origem => Path.Combine(_pasta, "captura.png");
    private string Destino => Path.Combine(_pasta, "saida.png");

    private EditorWindow Abrir()
    {
        // The source is made by the same image builder the export check uses.
        VerificacaoExportacao.CriarImagem(Origem, 400, 300);
        var janela = new EditorWindow(Origem, Destino);
        janela.Show();
        // Runs the pending UI jobs so layout and the first render finish before any input arrives.
        Dispatcher.UIThread.RunJobs();
        return janela;
    }

    private static void Tecla(EditorWindow janela, Key tecla, RawInputModifiers modificadores = RawInputModifiers.None)
    {
        janela.KeyPress(tecla, modificadores, PhysicalKey.None, null);
        // When the key press hid the window, as a save or discard does, the release is not sent.
        if (janela.IsVisible)
            janela.KeyRelease(tecla, modificadores, PhysicalKey.None, null);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Arrasta de um ponto a outro da imagem (em pixels dela).</summary>
    private static void Arrastar(EditorWindow janela, Point de, Point ate)
    {
        // Image pixels are mapped to window coordinates through the editing area, so a drag lands
        // on the same image pixels whatever the layout.
        Point Na(Point ponto) => janela.Area.TranslatePoint(ponto, janela)!.Value;
        janela.MouseDown(Na(de), MouseButton.Left);
        // The move to the midpoint before the end gives tools that follow the path at least two
        // moves.
        janela.MouseMove(Na((de + ate) / 2));
        janela.MouseMove(Na(ate));
        janela.MouseUp(Na(ate), MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Um comentário com a ferramenta T: clique, "nota" digitada e Enter.</summary>
    private static Anotacao Comentar(EditorWindow janela, Point onde)
    {
        Tecla(janela, Key.T);
        // A drag with both ends equal acts as a single click that places the comment.
        Arrastar(janela, onde, onde);
        janela.KeyTextInput("nota");
        Tecla(janela, Key.Enter);
        // The comment is expected to be the newest annotation.
        return janela.Anotacoes[^1];
    }

    [AvaloniaFact]
    public void Ferramentas_CadaLetraDesenhaASuaESalvarGravaOPng()
    {
        var janela = Abrir();
        // The comment goes at 300,250, below the row of tool drags that follows.
        Assert.Equal("nota", AnotacaoGeometria.TextoDe(Comentar(janela, new Point(300, 250)))!.Text);

        var letras = new (Key Tecla, Ferramenta Ferramenta)[]
        {
            (Key.P, Ferramenta.Caneta), (Key.D, Ferramenta.Linha), (Key.A, Ferramenta.Seta),
            (Key.R, Ferramenta.Retangulo), (Key.C, Ferramenta.Elipse), (Key.M, Ferramenta.Realce),
            (Key.B, Ferramenta.Mosaico), (Key.F, Ferramenta.Desfoque), (Key.N, Ferramenta.Contador),
            (Key.G, Ferramenta.Balao),
        };
        for (int i = 0; i < letras.Length; i++)
        {
            Tecla(janela, letras[i].Tecla);
            // Each tool gets its own 25x50 drag, with columns 34 px apart: i=0 goes from 15,40 to
            // 40,90 and i=9 from 321,40 to 346,90, all inside the 400 px width.
            Arrastar(janela, new Point(15 + i * 34, 40), new Point(40 + i * 34, 90));
            Assert.Equal(letras[i].Ferramenta, janela.Anotacoes[^1].Ferramenta);
        }
        // O balão abre a caixa do texto dele; o Ctrl+S vale mesmo digitando.
        janela.KeyTextInput("oi");
        Tecla(janela, Key.S, RawInputModifiers.Control);

        // Ctrl+S delivers the image and closes the window. The PNG keeps the 400x300 size and must
        // differ from the source.
        Assert.True(EditorWindow.ImagemEntregue);
        Assert.False(janela.IsVisible);
        using var salva = new Bitmap(Destino);
        Assert.Equal(new PixelSize(400, 300), salva.PixelSize);
        Assert.NotEqual(File.ReadAllBytes(Origem), File.ReadAllBytes(Destino));
    }

    [AvaloniaFact]
    public void Operacoes_DesfazerRefazerApagarEDescartar()
    {
        var janela = Abrir();
        Tecla(janela, Key.R);
        Arrastar(janela, new Point(50, 50), new Point(150, 120));
        // Two rectangles, so each undo and redo changes a count that can be checked.
        Arrastar(janela, new Point(200, 50), new Point(300, 120));
        Assert.Equal(2, janela.Anotacoes.Count);

        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Assert.Single(janela.Anotacoes);
        Tecla(janela, Key.Y, RawInputModifiers.Control);
        Assert.Equal(2, janela.Anotacoes.Count);
        Tecla(janela, Key.Z, RawInputModifiers.Control);
        // Ctrl+Shift+Z must redo, just as Ctrl+Y does.
        Tecla(janela, Key.Z, RawInputModifiers.Control | RawInputModifiers.Shift);
        Assert.Equal(2, janela.Anotacoes.Count);

        // Com o cursor, um clique na borda marca o retângulo; Delete o tira, e Ctrl+Z o devolve.
        Tecla(janela, Key.V);
        // 50,85 lies on the left edge of the first rectangle, which spans 50..150 by 50..120.
        Arrastar(janela, new Point(50, 85), new Point(50, 85));
        Tecla(janela, Key.Delete);
        Assert.Single(janela.Anotacoes);
        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Assert.Equal(2, janela.Anotacoes.Count);

        // Esc sem seleção descarta: a janela fecha sem gravar.
        Tecla(janela, Key.Escape);
        Assert.False(janela.IsVisible);
        Assert.False(EditorWindow.ImagemEntregue);
        Assert.False(File.Exists(Destino));
    }

    [AvaloniaFact]
    public void TrocasSeguidasDeCorEDeFundo_DesfazemNumPassoSo()
    {
        var janela = Abrir();
        var comentario = Comentar(janela, new Point(100, 100));
        // Reads the comment's current text color from its foreground brush.
        Color Cor() => ((ISolidColorBrush)AnotacaoGeometria.TextoDe(comentario)!.Foreground!).Color;
        Color original = Cor();
        Tecla(janela, Key.V);
        Point meio = AnotacaoGeometria.CaixaDa(comentario).Center;
        // A click on the comment's center selects it, so the palette changes apply to it.
        Arrastar(janela, meio, meio);

        janela.Paleta.Definir(Colors.Red);
        janela.Paleta.Definir(Colors.Blue);
        Assert.Equal(Colors.Blue, Cor());

        // The two palette changes undo as one step: a single Ctrl+Z brings back the original
        // color.
        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Assert.Equal(original, Cor());
        Tecla(janela, Key.Y, RawInputModifiers.Control);
        Assert.Equal(Colors.Blue, Cor());
        // After the redo, this undo removes the color step and the next one removes the comment,
        // leaving no annotations.
        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Assert.Empty(janela.Anotacoes);

        // O fundo do balão marcado: ligar e trocar de cor é um passo só.
        Tecla(janela, Key.G);
        Arrastar(janela, new Point(200, 150), new Point(300, 220));
        janela.KeyTextInput("oi");
        Tecla(janela, Key.Enter);
        var balao = janela.Anotacoes[^1];
        Tecla(janela, Key.V);
        meio = balao.Balao!.Caixa.Center;
        Arrastar(janela, meio, meio);
        // Saves the background state before the change, whatever it was.
        bool comFundo = balao.Balao.ComFundo;
        // Choosing a background color also turns the background on, and both choices together
        // count as one step.
        janela.OpcoesDoBalao.EscolherFundo(Colors.Yellow);
        janela.OpcoesDoBalao.EscolherFundo(Colors.Blue);
        Assert.Equal((true, Colors.Blue), (balao.Balao.ComFundo, balao.Balao.CorFundo));

        Tecla(janela, Key.Z, RawInputModifiers.Control);
        Assert.Equal(comFundo, balao.Balao.ComFundo);
        Tecla(janela, Key.Y, RawInputModifiers.Control);
        Assert.Equal((true, Colors.Blue), (balao.Balao.ComFundo, balao.Balao.CorFundo));
    }

    [AvaloniaFact]
    public async Task BotoesDaBarra_LimparCopiarCaminhoECopiarEFechar()
    {
        var janela = Abrir();
        // Finds a toolbar button by its tooltip text.
        Button Botao(string dica) => janela.Achar<Button>(botao => ToolTip.GetTip(botao) as string == dica);
        Tecla(janela, Key.R);
        Arrastar(janela, new Point(50, 50), new Point(150, 120));

        // Raising the Click event runs the button's handler with no pointer input.
        Botao("Limpar").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        Assert.Empty(janela.Anotacoes);
        Botao("Copiar caminho").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(Destino, await janela.Clipboard!.TryGetTextAsync());

        // Um comentário ainda em digitação vai junto na cópia.
        Tecla(janela, Key.T);
        Arrastar(janela, new Point(100, 100), new Point(100, 100));
        janela.KeyTextInput("nota");
        // The copy is expected at this fixed temp path. Deleting it first ensures the later read
        // sees this run's file.
        string copia = Path.Combine(Path.GetTempPath(), "pinguprint-copia.png");
        File.Delete(copia);
        // Ctrl+Shift+C commits the comment being typed, copies and closes. So the comment is the
        // only annotation, and the destination is never written.
        Tecla(janela, Key.C, RawInputModifiers.Control | RawInputModifiers.Shift);
        Dispatcher.UIThread.RunJobs();

        Assert.True(EditorWindow.ImagemEntregue);
        Assert.False(janela.IsVisible);
        Assert.Single(janela.Anotacoes);
        using var copiada = new Bitmap(copia);
        Assert.Equal(new PixelSize(400, 300), copiada.PixelSize);
        Assert.False(File.Exists(Destino));
    }

    [AvaloniaFact]
    public void BalaoEstreitoEReedicaoDoTexto_GuardamOContornoEACor()
    {
        var janela = Abrir();
        // Um balão de 10 px de largura, com a ponta embaixo, ganha o contorno.
        Tecla(janela, Key.G);
        // The drag from 60,40 to 70,90 makes a balloon 10 px wide.
        Arrastar(janela, new Point(60, 40), new Point(70, 90));
        janela.KeyTextInput("oi");
        Tecla(janela, Key.Enter);
        Assert.NotNull(janela.Anotacoes[^1].Balao);

        // Re-editar um texto de outra cor e mudar o tamanho não troca a cor dele pela do documento.
        var comentario = Comentar(janela, new Point(200, 200));
        Color Cor() => ((ISolidColorBrush)AnotacaoGeometria.TextoDe(comentario)!.Foreground!).Color;
        Color original = Cor();
        Tecla(janela, Key.V);
        // A click on empty space at 350,30 clears the selection, so the blue goes to the document
        // color and not to the comment.
        Arrastar(janela, new Point(350, 30), new Point(350, 30));
        janela.Paleta.Definir(Colors.Blue);
        Point meio = janela.Area.TranslatePoint(AnotacaoGeometria.CaixaDa(comentario).Center, janela)!.Value;
        // Two click pairs in a row make a double click that reopens the comment for editing; they
        // must land within the editor's real double-click time.
        janela.MouseDown(meio, MouseButton.Left);
        janela.MouseUp(meio, MouseButton.Left);
        janela.MouseDown(meio, MouseButton.Left);
        janela.MouseUp(meio, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        // The font size is changed to 40 during editing, and Enter then commits it.
        janela.Achar<NumericUpDown>().Value = 40;
        Tecla(janela, Key.Enter);

        Assert.Equal(40, AnotacaoGeometria.TextoDe(comentario)!.FontSize);
        // The comment keeps its own color and does not take the blue document color.
        Assert.Equal(original, Cor());
    }
}
