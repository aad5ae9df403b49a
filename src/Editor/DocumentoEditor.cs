/*
 * Holds the image being edited, its canvas, the list of placed annotations and the current tool
 * and style settings, and notifies listeners when any of these change. Every settable property
 * goes through Definir, which raises EstadoMudou only when the value actually differs. Adicionar,
 * Remover and Limpar keep the list and the canvas children in step. They raise AnotacoesMudaram
 * only when the list's contents really change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

// A imagem que se edita, as anotações postas, a ferramenta e as cores escolhidas.
// Trocar qualquer coisa daqui repinta tudo que lê o estado. Nada de fora mexe direto nas
// listas ou no Children dos controles, usa os métodos e propriedades daqui.
internal sealed class DocumentoEditor : IDocumentoEditor
{
    private bool _balaoComFundo;
    private bool _balaoQuadrado;
    private Anotacao? _selecionada;
    private Anotacao? _textoEditando;
    private readonly List<Anotacao> _anotacoes = [];
    private Ferramenta _ferramenta = Ferramenta.Caneta;
    private Color _cor = CoresEditor.Paleta[0];
    private double _espessura = 5;
    private double _tamanhoFonte = 20;
    private Color _corFundoBalao = Color.FromRgb(242, 242, 242);
    /// <summary>
    /// Starts at 1. Limpar resets it directly, and RecalcularProximoNumero derives it from the
    /// numbers still present.
    /// </summary>
    private int _proximoNumero = 1;

    internal DocumentoEditor(WriteableBitmap imagem, Canvas area)
    {
        Imagem = imagem;
        Area = area;
    }

    public WriteableBitmap Imagem { get; }

    public Size TamanhoImagem => new(Imagem.PixelSize.Width, Imagem.PixelSize.Height);

    public Canvas Area { get; }

    public IReadOnlyList<Anotacao> Anotacoes => _anotacoes;

    public Ferramenta FerramentaAtiva { get => _ferramenta; set => Definir(ref _ferramenta, value); }

    public Color Cor { get => _cor; set => Definir(ref _cor, value); }

    public double Espessura { get => _espessura; set => Definir(ref _espessura, value); }

    public double TamanhoFonte { get => _tamanhoFonte; set => Definir(ref _tamanhoFonte, value); }

    public bool BalaoComFundo { get => _balaoComFundo; set => Definir(ref _balaoComFundo, value); }
    public bool BalaoQuadrado { get => _balaoQuadrado; set => Definir(ref _balaoQuadrado, value); }
    public Color CorFundoBalao { get => _corFundoBalao; set => Definir(ref _corFundoBalao, value); }

    public int ProximoNumero { get => _proximoNumero; set => Definir(ref _proximoNumero, value); }

    public Anotacao? Selecionada { get => _selecionada; set => Definir(ref _selecionada, value); }

    public Anotacao? TextoEditando { get => _textoEditando; set => Definir(ref _textoEditando, value); }

    public event EventHandler? AnotacoesMudaram;
    public event EventHandler? EstadoMudou;

    public void Adicionar(Anotacao anotacao)
    {
        // Visuals are made transparent to hit testing; annotations are picked by position checks
        // such as AnotacaoEm instead.
        anotacao.Visual.IsHitTestVisible = false;
        // Adding twice does no harm: the visual and the list entry are each added only if absent,
        // and the event fires only for a new entry.
        if (!Area.Children.Contains(anotacao.Visual))
        {
            Area.Children.Add(anotacao.Visual);
        }
        if (_anotacoes.Contains(anotacao))
        {
            return;
        }
        _anotacoes.Add(anotacao);
        AnotacoesMudaram?.Invoke(this, EventArgs.Empty);
    }

    // Tira da área e da lista, desmarca se era ela que estava marcada
    public void Remover(Anotacao anotacao)
    {
        Area.Children.Remove(anotacao.Visual);
        if (_anotacoes.Remove(anotacao))
        {
            AnotacoesMudaram?.Invoke(this, EventArgs.Empty);
        }
        // Clearing the selection goes through the property, so EstadoMudou fires as well.
        if (ReferenceEquals(_selecionada, anotacao))
        {
            Selecionada = null;
        }
    }

    public void Limpar()
    {
        // The selection and counter are reset through their fields, so no EstadoMudou is raised
        // here. AnotacoesMudaram fires only if something was actually removed.
        bool havia = _anotacoes.Count > 0;
        foreach (Anotacao anotacao in _anotacoes)
        {
            Area.Children.Remove(anotacao.Visual);
        }
        _anotacoes.Clear();
        _selecionada = null;
        _proximoNumero = 1;
        if (havia)
        {
            AnotacoesMudaram?.Invoke(this, EventArgs.Empty);
        }
    }

    // O próximo número é sempre um a mais que o maior que está na imagem.
    public void RecalcularProximoNumero()
    {
        // For numbered annotations 2 and 5 the result is 6; with none numbered it is 1. Setting
        // through the property raises EstadoMudou when the value changes.
        int maior = 0;
        foreach (Anotacao anotacao in _anotacoes)
        {
            if (anotacao.Numero is { } numero && numero > maior)
            {
                maior = numero;
            }
        }
        ProximoNumero = maior + 1;
    }

    private void Definir<T>(ref T campo, T valor)
    {
        // Values equal by the type's default comparer return early, so listeners are not repainted
        // for a non-change.
        if (EqualityComparer<T>.Default.Equals(campo, valor))
        {
            return;
        }
        campo = valor;
        EstadoMudou?.Invoke(this, EventArgs.Empty);
    }
}
