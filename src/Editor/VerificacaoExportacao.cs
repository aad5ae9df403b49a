/*
 * Checks the editor's export end to end and a set of platform helpers, and turns the result into a
 * process exit code. It writes a PNG whose every pixel is `Padrao(x, y)` and opens the editor on
 * that file. It then adds annotations through the editor's own tools, exports, decodes the saved
 * PNG from disk and compares pixels against the pattern. Table-driven checks of desktop detection,
 * capture backend choice, uninstall commands, shortcut rewriting and the balloon outline follow.
 * Every check appends a message to one shared failure list, and `Relatar` prints that list and
 * returns 0 only when it is empty.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace PinguPrint.Editor;

// Dirigida por `--verificar-exportacao <pasta>`: monta a janela do editor sobre uma imagem de
// teste conhecida, adiciona anotações com as ferramentas reais, exporta com `Exportar()` e
// relê o arquivo PNG conferindo pixel a pixel:
//   * o conteúdo de cada anotação (traço, forma) está na posição certa;
//   * o RESTO da imagem saiu igual ao arquivo de entrada.
internal static partial class VerificacaoExportacao
{
    /// <summary>
    /// Size of the generated test image and also the size the exported file must have;
    /// `ConferirFundo` walks this area.
    /// </summary>
    private const int Largura = 400, Altura = 300;
    /// <summary>
    /// Stroke colours: green for the pen, red for the line and the arrow.
    /// </summary>
    private static readonly Color Verde = Color.FromRgb(46, 194, 126);
    private static readonly Color Vermelho = Color.FromRgb(224, 27, 36);

    // Recortes das anotações: conferidos pixel a pixel contra a imagem de entrada.
    private static readonly PixelRect Retangulo = new(100, 50, 100, 60);
    /// <summary>
    /// `PixelRect` is (x, y, width, height), so the circle's box covers x 280–319 and y 180–219.
    /// </summary>
    private static readonly PixelRect Circulo = new(280, 180, 40, 40);
    /// <summary>
    /// Mosaic box: x 200–359, y 240–279.
    /// </summary>
    private static readonly PixelRect Mosaico = new(200, 240, 160, 40);
    /// <summary>
    /// Blur box: x 20–119, y 200–259.
    /// </summary>
    private static readonly PixelRect Desfoque = new(20, 200, 100, 60);

    // Traços: um por ferramenta de caneta, cada um numa região exclusiva.
    private static readonly PixelRect TracoCaneta = new(26, 16, 68, 30);
    /// <summary>
    /// Line box: x 24–155, y 262–277, which holds the 6-wide stroke from (30,270) to (150,270) with
    /// room for its caps.
    /// </summary>
    private static readonly PixelRect TracoLinha = new(24, 262, 132, 16);
    /// <summary>
    /// Arrow box: x 234–385, y 18–63, which holds the shaft from (240,40) to (380,40) and the head
    /// around its end.
    /// </summary>
    private static readonly PixelRect TracoSeta = new(234, 18, 152, 46);
    /// <summary>
    /// Box of the pen drag through (60,130), (100,150) and (140,130): x 56–143, y 126–153.
    /// </summary>
    private static readonly PixelRect TracoArrasto = new(56, 126, 88, 28);

    // Pontos conferidos nas anotações.
    private static readonly PixelPoint MeioDoRetangulo = new(120, 70);
    /// <summary>
    /// Centre of the circle's 40×40 box.
    /// </summary>
    private static readonly PixelPoint MeioDoCirculo = new(300, 200);
    /// <summary>
    /// One pixel up and left of the rectangle's top-left corner (100,50), and outside every
    /// excluded region.
    /// </summary>
    private static readonly PixelPoint AntesDoRetangulo = new(99, 49);
    /// <summary>
    /// On the first zigzag segment, (30,20)→(50,40).
    /// </summary>
    private static readonly PixelPoint MeioDaCaneta = new(40, 30);
    /// <summary>
    /// Lies on the finished line, whose y is 270.
    /// </summary>
    private static readonly PixelPoint MeioDaLinha = new(90, 270);
    /// <summary>
    /// Lies on the arrow's shaft at y 40.
    /// </summary>
    private static readonly PixelPoint HasteDaSeta = new(300, 40);
    /// <summary>
    /// Seven pixels above the shaft, 20 pixels short of the tip at x 380, where only the head is
    /// drawn.
    /// </summary>
    private static readonly PixelPoint PontaDaSeta = new(360, 33);
    /// <summary>
    /// Inside the pen's box but about 14 pixels from the segment (70,20)→(90,40), so the 4-wide
    /// stroke does not reach it.
    /// </summary>
    private static readonly PixelPoint EntreOsTracos = new(90, 20);
    /// <summary>
    /// Midpoint of the drag's first leg, (60,130)→(100,150).
    /// </summary>
    private static readonly PixelPoint MeioDoPrimeiroTrecho = new(80, 140);
    /// <summary>
    /// Midpoint of the drag's second leg, (100,150)→(140,130).
    /// </summary>
    private static readonly PixelPoint MeioDoSegundoTrecho = new(120, 140);
    /// <summary>
    /// Ten pixels above the drag's lowest vertex (100,150), in the gap between the two legs.
    /// </summary>
    private static readonly PixelPoint ForaDoArrasto = new(100, 140);

    // Dirigida por `--verificar-exportacao <pasta>`: monta a janela do editor sobre uma imagem de
    // teste conhecida, anota com cada ferramenta e relê o arquivo exportado com `Exportar()` pixel
    // a pixel. O retorno é o código de saída do processo (0 se toda conferência passou).
    internal static int Executar(string pasta)
    {
        // One list collects failures from every check below, so a single run reports all of them.
        var falhas = new List<string>();
        var entrada = Path.Combine(pasta, "verificacao-entrada.png");
        var saida = Path.Combine(pasta, "verificacao-saida.png");
        // The input file has to exist before the window is built, because the window loads it.
        CriarImagemDeTeste(entrada);

        // The window receives both paths, and the saved export is written to `saida` below.
        var janela = new EditorWindow(entrada, saida);

        // The returned strokes are still single-click shapes at this point.
        var tracos = MontarCena(janela, entrada);

        // Uma exportação antes de concluir os traços; só a segunda vai para o arquivo.
        janela.Exportar().Dispose();
        tracos.Concluir();

        // The bitmap is disposed once it has been saved.
        using (var resultado = janela.Exportar())
            resultado.Save(saida, PngBitmapEncoderOptions.Default);

        // The result is re-read from disk, so the PNG encode and decode round trip is part of what
        // gets compared.
        using var arquivoRecebido = File.OpenRead(saida);
        using var recebida = WriteableBitmap.Decode(arquivoRecebido);
        var arquivo = new ArquivoExportado(recebida, falhas);

        // A size mismatch is recorded, and the remaining checks still run; pixels outside the file
        // read as transparent.
        if (recebida.PixelSize.Width != Largura || recebida.PixelSize.Height != Altura)
            arquivo.Falhar($"tamanho do arquivo {recebida.PixelSize}, esperado {Largura}x{Altura}");

        // The checks that take `arquivo` read the exported pixels. The later ones test pure
        // functions and only append to `falhas`.
        ConferirAnotacoes(arquivo);
        // The count of sampled background points is only used in the report header.
        int conferidos = ConferirFundo(arquivo);
        ConferirMosaico(arquivo);
        ConferirDesfoque(arquivo);
        ConferirTracos(arquivo);
        ConferirBalao(falhas);
        ConferirAmbiente(falhas);
        ConferirIntegracao(falhas);
        ConferirDesinstalacao(falhas);
        VerificacaoEdicao.Conferir(falhas, entrada, Path.Combine(pasta, "verificacao-edicao.png"), pasta);

        return Relatar(saida, conferidos, falhas);
    }

    // A lista de desktops do XDG (separada por : ou ;), o tipo de sessão, o nome do ambiente,
    // os nomes aceitos por --captura e a escolha da ferramenta de captura em cada ambiente.
    private static void ConferirAmbiente(List<string> falhas)
    {
        // The expected results show what `Separar` does: it splits on ':' and ';', drops empty
        // entries and uppercases each name.
        Igual(string.Join("|", Ambiente.Separar("zorin:GNOME")), "ZORIN|GNOME",
            "a lista de desktops do XDG é separada e sobe para maiúsculas", falhas);
        Igual(string.Join("|", Ambiente.Separar("KDE")), "KDE",
            "um desktop só vira uma lista de um", falhas);
        Igual(string.Join("|", Ambiente.Separar(";kde;gnome;")), "KDE|GNOME",
            "o ; também separa, e o vazio sai", falhas);
        Igual(string.Join("|", Ambiente.Separar(null)), "",
            "sem XDG_CURRENT_DESKTOP não há desktop", falhas);

        Verdadeiro(Ambiente.Eh(Ambiente.Separar("zorin:GNOME"), "GNOME"),
            "zorin:GNOME é GNOME", falhas);
        Verdadeiro(Ambiente.Eh(Ambiente.Separar("KDE"), "KDE", "PLASMA"),
            "KDE é Plasma", falhas);
        Falso(Ambiente.Eh(Ambiente.Separar("KDE"), "GNOME"),
            "KDE não é GNOME", falhas);
        Falso(Ambiente.Eh(Ambiente.Separar(null), "GNOME"),
            "ambiente desconhecido não é GNOME", falhas);

        // O tipo de sessão: a variável manda; sem ela, o WAYLAND_DISPLAY que o compositor exporta.
        Igual(Ambiente.TipoDeSessao("wayland", null, null), "wayland",
            "XDG_SESSION_TYPE manda", falhas);
        // With no session type set, a non-null Wayland display wins over an X display.
        Igual(Ambiente.TipoDeSessao(null, "wayland-0", ":0"), "wayland",
            "sem XDG_SESSION_TYPE vale o WAYLAND_DISPLAY", falhas);
        // X11 is chosen only when no Wayland display is present and an X display is.
        Igual(Ambiente.TipoDeSessao(null, null, ":0"), "x11",
            "sem Wayland, com DISPLAY, a sessão é X11", falhas);
        // A session type that is neither Wayland nor X11 maps to "desconhecida" rather than
        // falling back to the display variables.
        Igual(Ambiente.TipoDeSessao("tty", null, null), "desconhecida",
            "sessão que não é gráfica não vira Wayland", falhas);

        // O nome do ambiente é o que aparece na mensagem a quem usa: o que está rodando, não a
        // distribuição.
        Igual(Ambiente.Nome(Ambiente.Separar("zorin:GNOME")), "GNOME",
            "a mensagem cita o ambiente, e não a marca da distribuição", falhas);
        Igual(Ambiente.Nome(Ambiente.Separar("KDE")), "KDE",
            "o Plasma se chama KDE", falhas);
        Igual(Ambiente.Nome(Ambiente.Separar("XPTO")), "XPTO",
            "ambiente desconhecido é citado pelo nome que veio", falhas);
        Igual(Ambiente.Nome(Ambiente.Separar(null)), "desconhecido",
            "sem ambiente nenhum, a mensagem diz que não sabe", falhas);

        // Values are compared as strings because `Igual` takes strings. An unknown name yields
        // null, which prints as "nada".
        Igual(CapturaDeTela.Ler("kde")?.ToString(), BackendDeCaptura.Spectacle.ToString(),
            "--captura kde é o spectacle", falhas);
        Igual(CapturaDeTela.Ler("sway")?.ToString(), BackendDeCaptura.Grim.ToString(),
            "--captura sway é o grim", falhas);
        Igual(CapturaDeTela.Ler("sistema")?.ToString(), BackendDeCaptura.Portal.ToString(),
            "--captura sistema é o portal", falhas);
        Verdadeiro(CapturaDeTela.Ler("xpto") is null,
            "--captura com nome inventado é recusado", falhas);

        // Each case installs exactly one program via the helper at the bottom of this block, so
        // the expected backend depends on the desktop, the session, that one program and the Shell
        // version.
        Igual(Escolher("KDE", "wayland", "spectacle").ToString(), BackendDeCaptura.Spectacle.ToString(),
            "no Plasma a captura é do spectacle", falhas);
        Igual(Escolher("KDE", "wayland", "grim").ToString(), BackendDeCaptura.Portal.ToString(),
            "o grim não entra no Plasma (falta o protocolo wlr-screencopy)", falhas);
        // Shell 48 with gnome-screenshot present on Wayland selects the Gnome backend. The case
        // below moves to 50 and expects the portal.
        Igual(Escolher("zorin:GNOME", "wayland", "gnome-screenshot", versaoDoShell: 48).ToString(),
            BackendDeCaptura.Gnome.ToString(),
            "no GNOME até o Shell 48 a captura é do gnome-screenshot", falhas);
        // On X11 the Shell version is 50 and the Gnome backend is still expected, so the version
        // limit applies only to Wayland.
        Igual(Escolher("zorin:GNOME", "x11", "gnome-screenshot", versaoDoShell: 50).ToString(),
            BackendDeCaptura.Gnome.ToString(),
            "no X11 quem faz a seleção é o gnome-screenshot, e o Shell não opina", falhas);
        Igual(Escolher("ubuntu:GNOME", "wayland", "gnome-screenshot", versaoDoShell: 50).ToString(),
            BackendDeCaptura.Portal.ToString(),
            "do Shell 49 em diante o gnome-screenshot está instalado e não adianta: o portal assume", falhas);
        Igual(Escolher("GNOME", "wayland", "gnome-screenshot").ToString(),
            BackendDeCaptura.Portal.ToString(),
            "sem saber a versão do Shell, o portal (que sempre existe) é a escolha", falhas);
        Igual(Escolher("GNOME", "wayland", "grim").ToString(),
            BackendDeCaptura.Portal.ToString(),
            "sem gnome-screenshot o portal assume, e não o grim", falhas);
        Igual(Escolher("sway", "wayland", "grim").ToString(), BackendDeCaptura.Grim.ToString(),
            "num ambiente wlroots o grim é a escolha", falhas);
        Igual(Escolher("XFCE", "x11", "maim").ToString(), BackendDeCaptura.Maim.ToString(),
            "num X11 sem ferramenta própria o maim é a escolha", falhas);
        Igual(Escolher("desconhecido", "desconhecida", "nada").ToString(),
            BackendDeCaptura.Portal.ToString(), "sem nada instalado resta o portal", falhas);

        // Only the leading integer before the first dot is kept; text that does not start with a
        // number gives null.
        Igual(CapturaDeTela.VersaoPrincipal("50.1")?.ToString(), "50",
            "a versão principal sai da frente do texto do barramento", falhas);
        Igual(CapturaDeTela.VersaoPrincipal("48.1.2")?.ToString(), "48",
            "o texto com três números também é lido", falhas);
        Nulo(CapturaDeTela.VersaoPrincipal("GNOME Shell")?.ToString(),
            "texto que não é versão não vira número", falhas);
        Nulo(CapturaDeTela.VersaoPrincipal("")?.ToString(),
            "versão vazia não vira número", falhas);
        Nulo(CapturaDeTela.VersaoPrincipal(null)?.ToString(),
            "sem versão não há número", falhas);

        // 48 is the last version accepted and 49 the first refused; null counts as refused.
        Verdadeiro(CapturaDeTela.ShellAceitaFerramentaDeFora(48),
            "o Shell 48 ainda autoriza uma ferramenta de fora", falhas);
        Falso(CapturaDeTela.ShellAceitaFerramentaDeFora(49),
            "o Shell 49 não autoriza mais ferramenta de fora", falhas);
        Falso(CapturaDeTela.ShellAceitaFerramentaDeFora(null),
            "sem saber a versão não se supõe que o Shell autoriza", falhas);

        // ":1.42" becomes "1_42": the leading ':' is dropped and '.' turns into '_', then the
        // token is appended as the last path segment.
        Igual(CapturaDeTela.CaminhoDoPedido(":1.42", "tok"),
            "/org/freedesktop/portal/desktop/request/1_42/tok",
            "o caminho do pedido ao portal é o nome único com _ no lugar de . e :", falhas);
        Nulo(CapturaDeTela.CaminhoDoPedido(null, "tok"),
            "sem nome único não se inventa caminho de pedido", falhas);

        // Containment is by path components, not by string prefix, as the sibling-folder and
        // same-folder cases below show.
        Verdadeiro(CapturaDeTela.EstaDentro(
            "/home/u/Imagens/Capturas de tela/x.png", "/home/u/Imagens"),
            "o arquivo dentro da pasta de imagens é da poda", falhas);
        Verdadeiro(CapturaDeTela.EstaDentro("/home/u/Imagens/x.png", "/home/u/Imagens/"),
            "a pasta com barra no fim conta igual", falhas);
        Falso(CapturaDeTela.EstaDentro("/home/u/ImagensOutra/x.png", "/home/u/Imagens"),
            "a pasta vizinha de nome parecido não conta", falhas);
        Falso(CapturaDeTela.EstaDentro("/home/u/Documentos/x.png", "/home/u/Imagens"),
            "arquivo fora da pasta de imagens não é da poda", falhas);
        Falso(CapturaDeTela.EstaDentro("/home/u/Imagens", "/home/u/Imagens"),
            "a própria pasta de imagens não conta como \"dentro dela\" (só o que está lá dentro)", falhas);

        // 200×100 in a 400×400 box gives scale min(400/200, 400/100) = 2, so the result is 400×200
        // with the leftover 200 split evenly and Y = 100.
        var encaixado = GeometriaDaSelecao.Encaixar(200, 100, new Avalonia.Size(400, 400));
        Verdadeiro(Math.Abs(encaixado.Width - 400) < 0.001 && Math.Abs(encaixado.Height - 200) < 0.001
                   && Math.Abs(encaixado.X) < 0.001 && Math.Abs(encaixado.Y - 100) < 0.001,
            "a imagem larga encaixa na caixa centralizada, sem deformar", falhas);

        // 100×200 in the same box also scales by 2, to 200×400 with X = (400−200)/2 = 100.
        var encaixada = GeometriaDaSelecao.Encaixar(100, 200, new Avalonia.Size(400, 400));
        Verdadeiro(Math.Abs(encaixada.Width - 200) < 0.001 && Math.Abs(encaixada.Height - 400) < 0.001
                   && Math.Abs(encaixada.X - 100) < 0.001 && Math.Abs(encaixada.Y) < 0.001,
            "a imagem alta encaixa na caixa centralizada, sem deformar", falhas);

        // The centre of the fitted box (200,200) maps back to the centre (100,50) of a 200×100
        // image.
        var centro = GeometriaDaSelecao.MapearParaImagem(
            new Avalonia.Point(encaixado.X + encaixado.Width / 2, encaixado.Y + encaixado.Height / 2),
            encaixado, new Avalonia.PixelSize(200, 100));
        Igual($"{centro.Item1},{centro.Item2}", "100,50",
            "a posição do palco vira a posição da imagem na proporção do encaixe", falhas);

        // A imagem do monitor, do tamanho da janela, preenche a janela inteira: um encaixe menor
        // deixaria o fundo do editor aparecer ao redor.
        var caixaDaTela = GeometriaDaSelecao.Encaixar(3440, 1440, new Avalonia.Size(3440, 1440));
        // Exact equality is used here, unlike the tolerances above, because identical sizes must
        // give scale 1 with no offset.
        Verdadeiro(caixaDaTela.X == 0 && caixaDaTela.Y == 0
                   && caixaDaTela.Width == 3440 && caixaDaTela.Height == 1440,
            "a imagem do monitor preenche a janela inteira, sem faixa do fundo", falhas);

        // O recorte da tela congelada volta à resolução nativa do monitor, na mesma proporção.
        var tamanhoNativo = GeometriaDaSelecao.TamanhoNativo(
            new PixelRect(0, 0, 4300, 1800), new PixelSize(4300, 1800), new PixelSize(3440, 1440));
        // The selection covers the whole 4300×1800 frozen image, so it maps to the full 3440×1440
        // native size, a factor of 0.8.
        Igual($"{tamanhoNativo.Width}x{tamanhoNativo.Height}", "3440x1440",
            "o recorte da tela congelada volta à resolução nativa do monitor", falhas);

        var metade = GeometriaDaSelecao.TamanhoNativo(
            new PixelRect(100, 100, 2150, 900), new PixelSize(4300, 1800), new PixelSize(3440, 1440));
        // 2150×900 times 0.8 gives 1720×720; the selection's offset does not affect the size.
        Igual($"{metade.Width}x{metade.Height}", "1720x720",
            "a metade da seleção vira a metade do nativo, na mesma proporção", falhas);

        // Com mais de um monitor, cada um vira o seu recorte no composto, na escala do framebuffer.
        var monitor2K = new MonitorLogico("DP-2", 0, 142, 1, 3440, 1440, true);
        // The expectations below show what the constructor values mean: the fields after the name
        // are the position, the scale and the size.
        var monitor4K = new MonitorLogico("DP-1", 3440, 0, 1.25, 3840, 2160, false);
        // At composite scale 1.25 the scale-1 monitor grows to 3440·1.25 = 4300 by 1440·1.25 =
        // 1800. Its y of 142 becomes 177.5, which must come out as 178.
        var noComposto2K = Monitores.NoComposto(monitor2K, 1.25);
        Verdadeiro(noComposto2K.X == 0 && noComposto2K.Y == 178
                   && noComposto2K.Width == 4300 && noComposto2K.Height == 1800,
            "o monitor em escala 1 (2K) vira um recorte 1.25x maior na posição certa do composto", falhas);
        // Its position 3440 scales to 4300, right next to the first monitor. At scale 1.25, equal
        // to the composite's, its size stays 3840×2160.
        var noComposto4K = Monitores.NoComposto(monitor4K, 1.25);
        Verdadeiro(noComposto4K.X == 4300 && noComposto4K.Y == 0
                   && noComposto4K.Width == 3840 && noComposto4K.Height == 2160,
            "o monitor na escala do framebuffer (4K) vira um recorte na resolução nativa, ao lado do outro", falhas);
    }

    /// <summary>
    /// The availability check reports only `instalado` as present, so each case models a system
    /// with exactly one capture program.
    /// </summary>
    private static BackendDeCaptura Escolher(string desktops, string sessao, string instalado,
        int? versaoDoShell = null) =>
        CapturaDeTela.Escolher(Ambiente.Separar(desktops), sessao, programa => programa == instalado,
            versaoDoShell);

    /// <summary>
    /// Holds the three stroke shapes registered in their single-click state, so they can be
    /// reshaped after the first export.
    /// </summary>
    private sealed record Tracos(Avalonia.Controls.Shapes.Path Caneta, Avalonia.Controls.Shapes.Path Linha,
        Avalonia.Controls.Shapes.Path Seta)
    {
        // Leva cada traço do clique inicial até a forma final.
        internal void Concluir()
        {
            // The zigzag (30,20)→(50,40)→(70,20)→(90,40) stays inside the pen's box with a 4-pixel
            // margin on each side of the 4-wide stroke.
            TracoVisual.AplicarLivre(Caneta, new[]
            {
                new Point(30, 20), new Point(50, 40), new Point(70, 20), new Point(90, 40)
            });
            // The end point moves from the click point (30,270) to (150,270).
            TracoVisual.AplicarLinha(Linha, new Point(30, 270), new Point(150, 270));
            // The head size 8 matches the one used when the arrow was created in `MontarTracos`.
            TracoVisual.AplicarSeta(Seta, new Point(240, 40), new Point(380, 40), 8);
        }
    }

    /// <summary>
    /// The message prefix names the environment checks, which in this file are the only callers of
    /// this helper and of `Falso`.
    /// </summary>
    private static void Verdadeiro(bool obtido, string descricao, List<string> falhas)
    {
        if (!obtido) falhas.Add($"ambiente ({descricao}): esperado verdadeiro, obtido falso");
    }

    private static void Falso(bool obtido, string descricao, List<string> falhas)
    {
        if (obtido) falhas.Add($"ambiente ({descricao}): esperado falso, obtido verdadeiro");
    }

    // A desinstalação: a origem da instalação sai do próprio processo (padrões FHS: o pacote
    // usa /usr, o instalador por fonte /usr/local), e o comando de cada gerenciador de pacotes.
    private static void ConferirDesinstalacao(List<string> falhas)
    {
        // The expected values show the prefix is the part of the executable path before
        // "/lib/pinguprint/".
        Igual(Desinstalacao.PrefixoDe("/usr/lib/pinguprint/pinguprint"), "/usr",
            "o prefixo sai do caminho do processo (pacote)", falhas);
        Igual(Desinstalacao.PrefixoDe("/usr/local/lib/pinguprint/pinguprint"), "/usr/local",
            "o prefixo sai do caminho do processo (instalação por fonte)", falhas);
        // A path without that layout gives null, as does a null path.
        Nulo(Desinstalacao.PrefixoDe("/tmp/build/net10.0/pinguprint"),
            "um binário de build não tem prefixo de instalação", falhas);
        Nulo(Desinstalacao.PrefixoDe(null), "sem caminho de processo não há prefixo", falhas);

        Igual(Desinstalacao.Origem("/usr").ToString(), OrigemDaInstalacao.Pacote.ToString(),
            "/usr é a instalação do pacote", falhas);
        Igual(Desinstalacao.Origem("/usr/local").ToString(), OrigemDaInstalacao.Fonte.ToString(),
            "/usr/local é instalação por fonte", falhas);
        Igual(Desinstalacao.Origem(null).ToString(), OrigemDaInstalacao.Desconhecida.ToString(),
            "sem prefixo a origem é desconhecida", falhas);

        // Each package manager maps to a fixed removal command; `Nenhum` yields null instead of a
        // guessed command.
        Igual(Desinstalacao.ComandoDoPacote(GerenciadorDePacotes.Apt),
            "sudo apt remove pinguprint", "a remoção no Debian é pelo apt", falhas);
        Igual(Desinstalacao.ComandoDoPacote(GerenciadorDePacotes.Dnf),
            "sudo dnf remove pinguprint", "a remoção na família Red Hat é pelo dnf", falhas);
        Igual(Desinstalacao.ComandoDoPacote(GerenciadorDePacotes.Zypper),
            "sudo zypper remove pinguprint", "a remoção no openSUSE é pelo zypper", falhas);
        Igual(Desinstalacao.ComandoDoPacote(GerenciadorDePacotes.Pacman),
            "sudo pacman -R pinguprint", "a remoção no Arch é pelo pacman", falhas);
        Nulo(Desinstalacao.ComandoDoPacote(GerenciadorDePacotes.Nenhum),
            "sem gerenciador não se inventa comando", falhas);
        // The prefix is passed through so the installer removes the same tree it installed.
        Igual(Desinstalacao.ComandoDaFonte("/usr/local"),
            "sudo ./instalar.sh --desinstalar --prefixo /usr/local",
            "a instalação por fonte é removida pelo próprio instalador", falhas);

        // Só para mostrar e para colar: o caminho de casa vira ~ em vez de sair inteiro.
        Igual(Desinstalacao.ComoTilde("/home/usuario/.config/pinguprint", "/home/usuario"),
            "~/.config/pinguprint", "o caminho de casa vira ~ (para mostrar e para colar)", falhas);
        // A path outside the home folder is returned unchanged.
        Igual(Desinstalacao.ComoTilde("/etc/pinguprint", "/home/usuario"),
            "/etc/pinguprint", "caminho fora da pasta de casa fica como está", falhas);
    }

    // A instalação: o comando do atalho passa a chamar o aplicativo e abre DIRETO NO X11
    // (--x11), e o incomum tem de ficar de pé — entrada do usuário, um favorito e os ids antigos.
    private static void ConferirIntegracao(List<string> falhas)
    {
        // The first argument is the shortcut's current command and the second the installed
        // binary. The result is the rewritten command, or null when nothing has to change.
        Igual(AtalhosDoSistema.ComandoComX11("/usr/local/bin/pinguprint", "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --x11", "atalho que chama o aplicativo ganha --x11", falhas);
        // Surrounding single quotes are stripped before the command is recognised.
        Igual(AtalhosDoSistema.ComandoComX11("'/usr/local/bin/pinguprint'", "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --x11", "as aspas que o gsettings põe em volta do comando saem", falhas);
        Igual(AtalhosDoSistema.ComandoComX11("/usr/local/bin/pinguprint --full", "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --full --x11", "o --full do atalho de tela inteira é preservado", falhas);
        // These null cases keep the rewrite idempotent, so running the integration twice leaves a
        // fixed shortcut alone.
        Nulo(AtalhosDoSistema.ComandoComX11("/usr/local/bin/pinguprint --x11", "/usr/local/bin/pinguprint"),
            "atalho que já tem --x11 não é mexido de novo", falhas);
        Nulo(AtalhosDoSistema.ComandoComX11("/usr/local/bin/pinguprint --full --x11", "/usr/local/bin/pinguprint"),
            "atalho já corrigido não é mexido de novo", falhas);
        // A command whose program is neither this binary nor one of the older names is left
        // untouched.
        Nulo(AtalhosDoSistema.ComandoComX11("/usr/bin/flameshot --area", "/usr/local/bin/pinguprint"),
            "atalho de outro aplicativo não é tocado", falhas);
        // Older program names are recognised even in another directory, and the rewrite points
        // them at the new binary path.
        Igual(AtalhosDoSistema.ComandoComX11("/usr/bin/easyscreenshot --x11", "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --x11",
            "atalho da versão anterior passa a chamar o binário novo", falhas);
        Igual(AtalhosDoSistema.ComandoComX11("/usr/local/bin/easyscreenshot --full",
                "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --full --x11",
            "atalho antigo de tela inteira mantém o --full e ganha o caminho novo", falhas);
        Igual(AtalhosDoSistema.ComandoComX11("/usr/bin/screenshotcapture",
                "/usr/local/bin/pinguprint"),
            "/usr/local/bin/pinguprint --x11",
            "atalho do nome mais antigo também é reconhecido", falhas);

        // The argument and result use gsettings' list text form. A new id is appended at the end;
        // null means the list needs no change.
        Igual(IntegracaoDoSistema.FavoritosComOApp("['outro.desktop']"),
            "['outro.desktop', 'pinguprint.desktop']",
            "a entrada entra no fim dos favoritos, sem perder as outras", falhas);
        // "@as []" is the typed empty string array that gsettings prints for an empty list.
        Igual(IntegracaoDoSistema.FavoritosComOApp("@as []"), "['pinguprint.desktop']",
            "lista vazia do gsettings vira o fixado (sem perder o tipo)", falhas);
        // Null here means the list needs no write.
        Nulo(IntegracaoDoSistema.FavoritosComOApp("['pinguprint.desktop']"),
            "entrada já fixada no dock não é duplicada", falhas);

        // Trocada no LUGAR, sem perder a posição na fileira nem sujar a lista com duplicatas.
        Igual(IntegracaoDoSistema.FavoritosComOApp(
                "['firefox.desktop', 'easyscreenshot.desktop']"),
            "['firefox.desktop', 'pinguprint.desktop']",
            "o id antigo fixado no dock é trocado pelo novo, no mesmo lugar", falhas);
        // An older id is replaced at its own position, so nothing has to be appended.
        Igual(IntegracaoDoSistema.FavoritosComOApp("['screenshotcapture.desktop']"),
            "['pinguprint.desktop']",
            "o id mais antigo também sai", falhas);
    }

    /// <summary>
    /// Plain string comparison, and null counts as a mismatch against any expected text.
    /// </summary>
    private static void Igual(string? obtido, string esperado, string descricao, List<string> falhas)
    {
        if (obtido != esperado)
            falhas.Add($"{descricao}: obtido {Descrever(obtido)}, esperado {Descrever(esperado)}");
    }

    private static void Nulo(string? obtido, string descricao, List<string> falhas)
    {
        if (obtido is not null)
            falhas.Add($"{descricao}: obtido {Descrever(obtido)}, esperado nada");
    }

    /// <summary>
    /// Quotes the value so empty and blank strings stay visible in the report, and shows null as
    /// "nada".
    /// </summary>
    private static string Descrever(string? valor) => valor is null ? "nada" : $"\"{valor}\"";

    // Monta a cena: as formas, os recortes de mosaico e desfoque, um arrasto da caneta e os traços.
    private static Tracos MontarCena(EditorWindow janela, string entrada)
    {
        // Forms, effect patches and the drag are final as added. Only the strokes come back in
        // their unfinished state, for `Executar` to complete between the two exports.
        MontarFormas(janela);
        MontarRecortes(janela, entrada);
        MontarArrasto(janela);
        return MontarTracos(janela);
    }

    // Um arrasto da caneta: pressionar, mover duas vezes e soltar no último ponto.
    private static void MontarArrasto(EditorWindow janela)
    {
        // The drag goes through the window's drawing controller, the same path as mouse input,
        // with the pen tool.
        janela.Desenho.Comecar(Ferramenta.Caneta, new Point(60, 130), null);
        janela.Desenho.Mover(new Point(100, 150));
        janela.Desenho.Mover(new Point(140, 130));
        // The release point repeats the last move, so the stroke ends where the pointer stopped.
        janela.Desenho.Terminar(new Point(140, 130), null);
        // An open drag throws instead of adding a failure, which ends the whole run before any
        // export.
        if (janela.Desenho.Ativo) throw new InvalidOperationException("o arrasto não foi fechado");
    }

    // Os recortes saem dos pixels do PNG de entrada: o mosaico em blocos de 8, o desfoque com 6.
    private static void MontarRecortes(EditorWindow janela, string entrada)
    {
        // Effects are computed from the PNG on disk, the same pixels the editor loaded.
        using var arquivo = File.OpenRead(entrada);
        using var decodificada = WriteableBitmap.Decode(arquivo);
        // Brings the decoded image to a 32-bit layout before the pixel routines read it.
        using var imagem = ImagemPixels.Garantir32bpp(decodificada);
        AdicionarRecorte(janela, ImagemPixels.Mosaico(imagem, Mosaico, BlocoDoMosaico),
            Mosaico, Ferramenta.Mosaico, interpolacaoNenhuma: true);
        AdicionarRecorte(janela, ImagemPixels.Desfoque(imagem, Desfoque, 6),
            Desfoque, Ferramenta.Desfoque, interpolacaoNenhuma: false);
    }

    private static void AdicionarRecorte(EditorWindow janela, WriteableBitmap recorte, PixelRect regiao,
        Ferramenta ferramenta, bool interpolacaoNenhuma)
    {
        // Sized to the region and stretched to fill it, so the patch covers exactly the region
        // that `DentroDeAlgumaRegiao` excludes from the background check.
        var imagem = new Image
        {
            Source = recorte,
            Width = regiao.Width,
            Height = regiao.Height,
            Stretch = Stretch.Fill
        };
        // The mosaic turns interpolation off so its block edges stay sharp if the bitmap is
        // scaled. The blur keeps the default.
        if (interpolacaoNenhuma)
            RenderOptions.SetBitmapInterpolationMode(imagem, BitmapInterpolationMode.None);
        // Canvas attached properties place the patch at the region's top-left corner.
        Canvas.SetLeft(imagem, regiao.X);
        Canvas.SetTop(imagem, regiao.Y);
        // Registering with the tool's kind adds the image to the editor's annotations the same way
        // a drawn effect would be.
        janela.Registrar(ferramenta, imagem);
    }

    private static Tracos MontarTracos(EditorWindow janela)
    {
        // Cada traço começa como um clique só: o ponto onde se apertou.
        var caneta = TracoVisual.Criar(Verde, 4, false);
        TracoVisual.AplicarLivre(caneta, new[] { new Point(30, 20) });
        janela.Registrar(Ferramenta.Caneta, caneta);

        var linha = TracoVisual.Criar(Vermelho, 6, false);
        TracoVisual.AplicarLinha(linha, new Point(30, 270), new Point(30, 270));
        janela.Registrar(Ferramenta.Linha, linha);

        var seta = TracoVisual.Criar(Vermelho, 8, true);
        TracoVisual.AplicarSeta(seta, new Point(240, 40), new Point(240, 40), 8);
        janela.Registrar(Ferramenta.Seta, seta);

        // These are the same instances registered with the window, so `Concluir` changes what the
        // editor will export.
        return new Tracos(caneta, linha, seta);
    }

    /// <summary>
    /// The four sides of the balloon's box, used to say which side the arrow's foot must sit on.
    /// </summary>
    private enum Borda { Cima, Baixo, Esquerda, Direita }

    // O fundo, fora de qualquer anotação, tem de sair igual à entrada: confere um ponto a cada
    // 7 pixels e para na primeira divergência.
    private static int ConferirFundo(ArquivoExportado arquivo)
    {
        // Counts only the points actually compared, not the ones skipped inside regions.
        int conferidos = 0;
        // Steps of 7 sample x = 0, 7, …, 399 (58 columns) and y = 0, 7, …, 294 (43 rows). That
        // gives 2494 grid points before the region exclusions.
        for (int y = 0; y < Altura; y += 7)
        for (int x = 0; x < Largura; x += 7)
        {
            // Annotated and effect regions are expected to differ, so they are left out.
            if (DentroDeAlgumaRegiao(x, y)) continue;
            conferidos++;
            if (!arquivo.FundoIntacto(x, y))
            {
                // Only the first divergence is reported, so one shifted export adds a single
                // message instead of thousands.
                arquivo.Falhar($"fundo divergente em ({x},{y}): obtido {arquivo.Ler(x, y)}, esperado {Padrao(x, y)}");
                return conferidos;
            }
        }
        return conferidos;
    }

    // O pé da seta do balão sai da borda da bolha voltada para a ponta: os vizinhos da ponta no
    // contorno (BalaoVisual.Contorno) ficam nessa borda.
    private static void ConferirBalao(List<string> falhas)
    {
        // The box spans x 100–340 and y 100–230, with its centre at (220,165).
        var caixa = new Rect(100, 100, 240, 130);
        var c = caixa.Center;
        // Each tip lies 200 pixels out from the middle of one side, so exactly one side faces it.
        ConferirSetaDoBalao(caixa, new Point(c.X, caixa.Bottom + 200), Borda.Baixo, "ponta embaixo", falhas);
        ConferirSetaDoBalao(caixa, new Point(c.X, caixa.Y - 200), Borda.Cima, "ponta em cima", falhas);
        ConferirSetaDoBalao(caixa, new Point(caixa.Right + 200, c.Y), Borda.Direita, "ponta à direita", falhas);
        ConferirSetaDoBalao(caixa, new Point(caixa.X - 200, c.Y), Borda.Esquerda, "ponta à esquerda", falhas);
    }

    private static void ConferirSetaDoBalao(Rect caixa, Point ponta, Borda borda, string descricao,
        List<string> falhas)
    {
        // The outline is a list of points that must contain the tip itself. `IndexOf` uses exact
        // point equality.
        var contorno = BalaoVisual.Contorno(caixa, ponta);
        int indice = contorno.IndexOf(ponta);
        if (indice < 0) { falhas.Add($"balão ({descricao}): a ponta não faz parte do contorno"); return; }

        // The modulo wraps around, so a tip at index 0 takes the last point as its previous
        // neighbour.
        var vizinhos = new[] { contorno[(indice + contorno.Count - 1) % contorno.Count],
                               contorno[(indice + 1) % contorno.Count] };
        foreach (var pe in vizinhos)
        {
            // The comparisons are exact, so a foot only counts when it lies precisely on the
            // side's coordinate.
            bool naBorda = borda switch
            {
                Borda.Cima => pe.Y == caixa.Y,
                Borda.Baixo => pe.Y == caixa.Bottom,
                Borda.Esquerda => pe.X == caixa.X,
                _ => pe.X == caixa.Right,
            };
            // Each neighbour is checked on its own, so a bad outline can add two messages.
            if (!naBorda)
                falhas.Add($"balão ({descricao}): o pé da seta está em {pe}, fora da borda {borda} da bolha {caixa}");
        }
    }

    private static int Relatar(string saida, int conferidos, List<string> falhas)
    {
        Console.WriteLine();
        Console.WriteLine($"Verificação da exportação ({Largura}x{Altura}, {conferidos} pontos de fundo):");
        // The exit code depends only on whether the shared list is empty.
        if (falhas.Count == 0)
        {
            Console.WriteLine("  OK — anotações na posição certa, fundo intacto e efeitos aplicados na região.");
            Console.WriteLine(
                "  edição OK — seleção colada no traço, comprimento ancorado na ponta oposta " +
                "e giro em torno do meio.");
            Console.WriteLine(
                "  balão OK — o fundo e a cor do texto do balão selecionado saem na tela e no arquivo exportado.");
            Console.WriteLine(
                "  ambiente OK — desktops do XDG, tipo de sessão, nomes de --captura " +
                "e a escolha da ferramenta em cada ambiente.");
            Console.WriteLine("  integração OK — comando do atalho com --x11, favoritos do dock e entrada do usuário.");
            Console.WriteLine(
                "  desinstalação OK — prefixo da instalação, origem e a linha de cada gerenciador de pacotes.");
            Console.WriteLine(
                "  alterações OK — as versões do CHANGELOG embutidas, da mais nova para a mais antiga, " +
                "com a que está rodando entre elas.");
            Console.WriteLine("  arquivo: " + saida);
            return 0;
        }

        // The total count is printed, but only the first 10 messages are listed on standard error.
        Console.Error.WriteLine($"  FALHOU ({falhas.Count} problema(s)):");
        foreach (var falha in falhas.Take(10)) Console.Error.WriteLine("   - " + falha);
        Console.Error.WriteLine("  arquivo: " + saida);
        // A non-zero code makes the failure visible to whatever launched the process.
        return 1;
    }

    /// <summary>
    /// Wraps the decoded export and the shared failure list. Checks against the file then record
    /// problems without returning anything.
    /// </summary>
    private sealed class ArquivoExportado
    {
        private readonly WriteableBitmap _imagem;
        private readonly List<string> _falhas;

        internal ArquivoExportado(WriteableBitmap imagem, List<string> falhas)
        {
            _imagem = imagem;
            _falhas = falhas;
        }

        /// <summary>
        /// All reads go through `LerPixel`, so a point outside a smaller file reads as transparent
        /// black.
        /// </summary>
        internal Color Ler(int x, int y) => LerPixel(_imagem, x, y);

        /// <summary>
        /// Exact colour equality, alpha included. The pattern is always opaque, so a transparent
        /// out-of-range read never counts as intact.
        /// </summary>
        internal bool FundoIntacto(int x, int y) => Ler(x, y) == Padrao(x, y);

        internal void Falhar(string descricao) => _falhas.Add(descricao);

        internal void ConferirCor(PixelPoint ponto, Color esperado, string descricao)
        {
            var obtido = Ler(ponto.X, ponto.Y);
            if (obtido != esperado)
                Falhar($"{descricao}: em ({ponto.X},{ponto.Y}) obtido {obtido}, esperado {esperado}");
        }

        /// <summary>
        /// Passes for any colour other than the original pattern at that point, since the exact
        /// stroke colour after antialiasing is not fixed.
        /// </summary>
        internal void ConferirAnotado(PixelPoint ponto, string descricao)
        {
            if (FundoIntacto(ponto.X, ponto.Y))
                Falhar($"{descricao}: nada foi desenhado em ({ponto.X},{ponto.Y}) — o pixel ainda é o fundo original");
        }
    }

    // A imagem de teste: cada pixel tem a cor de Padrao(x, y), conhecida de antemão.
    private static void CriarImagemDeTeste(string caminho)
    {
        // Uses the same size that the export is later required to have.
        CriarImagem(caminho, Largura, Altura);
    }

    internal static void CriarImagem(string caminho, int largura, int altura)
    {
        // An opaque BGRA bitmap at 96 DPI, whose byte order matches the writes below.
        using var imagem = new WriteableBitmap(new PixelSize(largura, altura),
            new Vector(96, 96), Avalonia.Platform.PixelFormat.Bgra8888, Avalonia.Platform.AlphaFormat.Opaque);

        // One row buffer is filled and copied per row, then reused for the next.
        var linha = new byte[largura * 4];
        using (var framebuffer = imagem.Lock())
        {
            for (int y = 0; y < altura; y++)
            {
                for (int x = 0; x < largura; x++)
                {
                    var cor = Padrao(x, y);
                    // The bytes are stored B, G, R, A to match `Bgra8888`, with alpha fixed at
                    // 255.
                    linha[x * 4] = cor.B;
                    linha[x * 4 + 1] = cor.G;
                    linha[x * 4 + 2] = cor.R;
                    linha[x * 4 + 3] = 0xFF;
                }
                // Rows are addressed by `RowBytes`, since the bitmap's stride may be larger than
                // `largura * 4`.
                Marshal.Copy(linha, 0, framebuffer.Address + framebuffer.RowBytes * y, linha.Length);
            }
        }
        imagem.Save(caminho, PngBitmapEncoderOptions.Default);
    }

    /// <summary>
    /// Each channel wraps modulo 256. A step in x changes R by 7 and B by 3, and a step in y
    /// changes R by 7 and G by 5, so any one-pixel shift changes the colour. Example: (100,50)
    /// gives R = 1050 mod 256 = 26, G = 250 and B = 300 mod 256 = 44.
    /// </summary>
    private static Color Padrao(int x, int y) =>
        Color.FromRgb((byte)((x + y) * 7 % 256), (byte)(y * 5 % 256), (byte)(x * 3 % 256));

    internal static Color LerPixel(WriteableBitmap imagem, int x, int y)
    {
        // A point past the right or bottom edge reads as transparent black instead of past the buffer.
        if (x >= imagem.PixelSize.Width || y >= imagem.PixelSize.Height) return default;
        // Reads just the 4 bytes at row y, offset x·4, under a fresh lock for each call.
        var pixel = new byte[4];
        using (var framebuffer = imagem.Lock())
            Marshal.Copy(framebuffer.Address + framebuffer.RowBytes * y + x * 4, pixel, 0, 4);
        // Any format other than Rgba8888 is read as BGRA, and both cases assume 4 bytes per pixel.
        return imagem.Format == Avalonia.Platform.PixelFormat.Rgba8888
            ? Color.FromArgb(pixel[3], pixel[0], pixel[1], pixel[2])
            : Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
    }

    /// <summary>
    /// True when the point is in any effect, form or stroke box; these are the regions the
    /// background check skips.
    /// </summary>
    private static bool DentroDeAlgumaRegiao(int x, int y) =>
        EstaDentro(Retangulo, x, y) || EstaDentro(Circulo, x, y) ||
        EstaDentro(Mosaico, x, y) || EstaDentro(Desfoque, x, y) ||
        EstaDentro(TracoCaneta, x, y) || EstaDentro(TracoLinha, x, y) || EstaDentro(TracoSeta, x, y) ||
        EstaDentro(TracoArrasto, x, y);

    /// <summary>
    /// The boxes are half-open: `Right` and `Bottom` themselves are outside.
    /// </summary>
    private static bool EstaDentro(PixelRect regiao, int x, int y) =>
        x >= regiao.X && x < regiao.Right && y >= regiao.Y && y < regiao.Bottom;
}
