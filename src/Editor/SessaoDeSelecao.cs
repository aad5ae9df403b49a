using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace PinguPrint.Editor;

/// <summary>
/// Coordena o modo de captura: abre uma janela de seleção por monitor, captura a
/// área inteira uma única vez e entrega a parte correspondente a cada janela. Isso
/// elimina o atraso entre a imagem de fundo e a tela real e deixa claro que a
/// arrastada e a edição acontecem sem tirar uma segunda captura.
/// </summary>
internal sealed class SessaoDeSelecao
{
    // Dá um tempo para o gerenciador de janelas exibir a janela antes de fotografar a
    // tela (no KDE/X11 sem atraso a janela ainda não estava visível e a imagem saía preta).
    private static readonly TimeSpan AtrasoParaOFoco = TimeSpan.FromMilliseconds(400);

    private readonly IClassicDesktopStyleApplicationLifetime _lifetime;
    private readonly string _arquivoDaTela;
    private readonly string? _destino;
    private readonly bool _abrirEditor;
    private readonly IReadOnlyList<MonitorLogico> _monitores;
    private readonly List<SelecaoDeArea> _janelas = new();
    private string? _copiadaDoSistema;
    private bool _concluida;
    private bool _capturaIniciada;

    private SessaoDeSelecao(
        IClassicDesktopStyleApplicationLifetime lifetime,
        string arquivoDaTela,
        string? destino,
        bool abrirEditor)
    {
        _lifetime = lifetime;
        _arquivoDaTela = arquivoDaTela;
        _destino = destino;
        _abrirEditor = abrirEditor;
        // Primary monitor first, because true sorts first under OrderByDescending. The window at
        // index 0 is shown first, becomes MainWindow and is passed to the capture as parent, so it
        // lands on the primary monitor.
        _monitores = Monitores.Ler().OrderByDescending(monitor => monitor.Primario).ToList();
    }

    internal static void Iniciar(
        IClassicDesktopStyleApplicationLifetime lifetime,
        string arquivoDaTela,
        string? destino,
        bool abrirEditor)
    {
        new SessaoDeSelecao(lifetime, arquivoDaTela, destino, abrirEditor).Comecar();
    }

    private void Comecar()
    {
        for (int i = 0; i < _monitores.Count; i++)
            _janelas.Add(new SelecaoDeArea(this, null));

        // When no monitor is read, one window still opens so the capture runs; it then receives
        // the whole image.
        if (_janelas.Count == 0)
            _janelas.Add(new SelecaoDeArea(this, null));

        // A seleção continua em uma janela por monitor: assim ela não depende da
        // geometria virtual combinada e suporta escalas diferentes em cada monitor.
        PosicionarJanelas();
        _lifetime.MainWindow = _janelas[0];
        _janelas[0].Show();
        _janelas[0].Activate();
    }

    private void PosicionarJanelas()
    {
        // With a single monitor, the window stays wherever the system places it.
        if (_monitores.Count <= 1 || _janelas.Count == 0) return;

        var telas = _janelas[0].Screens.All;
        for (int i = 0; i < _janelas.Count && i < _monitores.Count; i++)
        {
            // Screens are matched by connector name; a window with no match keeps its default
            // position.
            var tela = telas.FirstOrDefault(t => t.DisplayName == _monitores[i].Conector);
            if (tela is not null)
            {
                _janelas[i].Position = tela.Bounds.Position;
            }
        }
    }

    /// <summary>
    /// Na primeira janela, espera ela <em>aparecer</em> e dá um tempinho para o WM
    /// estabilizar antes de fotografar a tela (não aguardamos o foco: o KDE/X11 nem
    /// sempre entrega o foco de primeira).
    /// </summary>
    internal void PrimeiraAtivacao()
    {
        // Repeated activations must not start a second capture, and nothing starts once the
        // session has ended.
        if (_capturaIniciada || _concluida) return;
        _capturaIniciada = true;

        // Atraso fixo, com margem de sobra para o WM acabar de estabilizar.
        AguardarOFocoECapturar();
    }

    private async void AguardarOFocoECapturar()
    {
        await Task.Delay(AtrasoParaOFoco);
        // The user may cancel during the delay; without this check the capture would run after
        // shutdown.
        if (!_concluida) CapturarAsync();
    }

    private async void CapturarAsync()
    {
        // A primeira janela de seleção é informada à captura como janela-pai.
        string? janelaPai = GeometriaDaSelecao.IdentificadorDaJanela(_janelas[0]);

        // Fora da thread de UI: a captura pode demorar, e bloquear a UI aqui deixaria
        // a tela travada enquanto isso.
        ResultadoCaptura resultado = await Task.Run(() =>
            CapturaDeTela.CapturarTelaInteira(_arquivoDaTela, janelaPai, out _copiadaDoSistema));

        // The session can end while the capture runs off the UI thread; the result is then
        // dropped.
        if (_concluida) return;

        // A failed capture or a missing file closes every window and shuts down without showing
        // anything.
        if (resultado != ResultadoCaptura.Salvo || !File.Exists(_arquivoDaTela))
        {
            Encerrar();
            return;
        }

        try
        {
            WriteableBitmap telaCompleta = ImagemPixels.Garantir32bpp(
                WriteableBitmap.Decode(new MemoryStream(File.ReadAllBytes(_arquivoDaTela))));
            var recortes = new List<WriteableBitmap>(_janelas.Count);
            var nativos = new List<PixelSize>(_janelas.Count);

            if (_monitores.Count <= 1)
            {
                recortes.Add(telaCompleta);
                nativos.Add(telaCompleta.PixelSize);
            }
            else
            {
                // Recorta a área pertencente a cada monitor preservando a densidade
                // nativa.
                double escalaDaCaptura = _monitores.Max(monitor => monitor.Escala);
                foreach (MonitorLogico monitor in _monitores)
                {
                    PixelRect nativo = Monitores.NoComposto(monitor, escalaDaCaptura);
                    recortes.Add(ImagemPixels.Recortar(telaCompleta, nativo));
                    nativos.Add(new PixelSize(monitor.LarguraFisica, monitor.AlturaFisica));
                }
            }

            Distribuir(recortes, nativos);
        }
        catch (Exception erro)
        {
            Console.Error.WriteLine("Não consegui preparar a seleção: " + erro.Message);
            Encerrar();
        }
    }

    /// <summary>
    /// Entrega cada recorte à janela correspondente (a ordem de <c>_janelas</c> casa
    /// com a de <c>_monitores</c>) e só depois exibe as janelas seguintes, para que
    /// não apareçam com o fundo vazio.
    /// </summary>
    private void Distribuir(
        IReadOnlyList<WriteableBitmap> recortes, IReadOnlyList<PixelSize> nativos)
    {
        for (int i = 0; i < _janelas.Count; i++)
        {
            SelecaoDeArea janela = _janelas[i];
            if (i < recortes.Count)
                janela.DefinirImagem(recortes[i], nativos[i]);
            // Window 0 was already shown in Comecar; the rest appear only after getting their
            // image.
            if (i > 0)
                janela.Show();
        }
    }

    internal void Concluir(WriteableBitmap recortada)
    {
        if (_concluida) return;
        // Set before saving so that later Concluir, Cancelar or window-close events become no-ops.
        _concluida = true;

        // The cut overwrites the full-screen file. The editor opens that same path, or the direct
        // save moves it to the destination.
        Salvar(recortada);

        if (_abrirEditor) AbrirEditor();
        else SalvarDireto();
    }

    internal void Cancelar()
    {
        if (_concluida) return;
        _concluida = true;
        Encerrar();
    }

    internal void JanelaFechada()
    {
        if (_concluida) return;
        // Closing a selection window before finishing counts as a cancel. After Concluir, the flag
        // turns these closes into no-ops.
        Cancelar();
    }

    private void Salvar(WriteableBitmap recortada)
    {
        using FileStream saida = File.Create(_arquivoDaTela);
        recortada.Save(saida, PngBitmapEncoderOptions.Default);
    }

    private void AbrirEditor()
    {
        var editor = new EditorWindow(_arquivoDaTela, _destino);
        editor.Closed += (_, _) =>
        {
            _lifetime.Shutdown(0);
        };

        // The editor becomes MainWindow and is shown before the selection windows close, so
        // closing them, one of which was MainWindow, leaves the editor open.
        _lifetime.MainWindow = editor;
        editor.Show();

        foreach (SelecaoDeArea janela in _janelas)
            janela.Close();
    }

    private void SalvarDireto()
    {
        // An existing file at the destination is replaced.
        File.Move(_arquivoDaTela, _destino!, overwrite: true);
        CapturaDeTela.ApagarCopiaDoSistema(_copiadaDoSistema, _destino!);
        Console.WriteLine("Captura salva em: " + _destino);
        EditorWindow.ImagemEntregue = true;
        Encerrar();
    }

    private void Encerrar()
    {
        foreach (SelecaoDeArea janela in _janelas)
            janela.Close();

        _lifetime.Shutdown(0);
    }
}
