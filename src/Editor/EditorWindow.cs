namespace PinguPrint.Editor;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using Screen = Avalonia.Platform.Screen;

/// <summary>
/// Editor de anotações: mostra a imagem recém-capturada e permite anexar setas, balões numerados e
/// textos, para ser salvo como PNG.
///
/// Esta peça só monta os colaboradores e os liga (um botão de barra chama um comando, um evento
/// de ponteiro vai ao controlador certo); a regra de cada ferramenta, de desenhar anotações, da
/// edição de texto, da geometria, da barra superior e dos atalhos mora em sua própria peça.
/// </summary>
internal sealed class EditorWindow : Window, IComandosEditor, IComandosAtalho, IJanelaArrastavel, IJanelaFisica
{
	private readonly byte[] _bytesOriginais;

	private readonly DocumentoEditor _documento;

	private WriteableBitmap Imagem => this._documento.Imagem;

	internal Canvas Area => this._documento.Area;

	private readonly Border _quadro;
	private readonly ScrollViewer _rolagem;
	private readonly Border _moldura;
	private readonly ILayoutJanela _layout;
	private readonly IMolduraJanela _molduraJanela;
	private readonly IBarraFerramentas _barraFerramentas;
	private readonly IBarraOperacoes _barraOperacoes;
	private readonly IBarraTexto _barraTexto;
	private readonly IPaletaCores _paleta;
	private readonly IOpcoesBalao _opcoesBalao;
	private readonly INotificador _notificador;
	private readonly ISelecaoAnotacoes _selecaoAnotacoes;
	private readonly IEditorGeometria _editorGeometria;
	private readonly IDesenhoPonteiro _desenho;
	private readonly IControladorPonteiro _ponteiro;
	private readonly IEditorTexto _editorTexto;
	private readonly IAtalhosTeclado _atalhos;

	private readonly IControladorEfeitos _efeitos;
	private readonly IAplicadorGeometria _aplicadorGeometria;
	private readonly IHistorico _historico;
	private readonly IExportadorImagem _exportador;
	private readonly IAreaTransferencia _transferencia;
	private string _destino;

	/// <summary>As anotações em ordem de desenho — o documento é quem as guarda e as lê.</summary>
	internal IReadOnlyList<Anotacao> Anotacoes => this._documento.Anotacoes;

	private Ferramenta FerramentaAtiva { get => this._documento.FerramentaAtiva; set => this._documento.FerramentaAtiva = value; }
	private double Espessura { get => this._documento.Espessura; set => this._documento.Espessura = value; }

	private Anotacao? Selecionada { get => this._documento.Selecionada; set => this._documento.Selecionada = value; }
	/// <summary>
	/// Static, so it is shared by every editor window. It is true only after Salvar, SalvarComo or
	/// CopiarEFechar. Closing any other way, including Descartar, leaves it false.
	/// </summary>
	internal static bool ImagemEntregue { get; set; }

	private bool _barrasVisiveis = true;

	internal EditorWindow(string arquivoOrigem, string destino)
	{
		ImagemEntregue = false; // só o Salvar ou o Copiar e fechar devolvem a imagem para a fila
		_destino = destino;
		this._bytesOriginais = File.ReadAllBytes(arquivoOrigem);
		// The image is decoded from the in-memory copy of the file's bytes.
		WriteableBitmap imagem = ImagemPixels.Garantir32bpp(WriteableBitmap.Decode(new MemoryStream(this._bytesOriginais)));
		var largura = imagem.PixelSize.Width;
		var altura = imagem.PixelSize.Height;

		this.Title = "PinguPrint — " + Path.GetFileName(destino);
		this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		// A janela pede transparência (no Cinnamon entrega) para desenhar uma moldura arredondada de verdade
		// — e o fundo transparente é o que sobra atrás dos cantos arredondados.
		this.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
		this.Background = Brushes.Transparent;
		// With no system decorations, the window is moved by MolduraJanela through
		// IJanelaArrastavel.Arrastar.
		this.WindowDecorations = WindowDecorations.None;
		this.Styles.Add(EstilosEditor.Criar());

		// The canvas is sized to the bitmap's pixel dimensions, so annotation coordinates are
		// image pixels. For a 1920×1080 capture, the canvas is 1920×1080.
		var area = new Canvas { Width = largura, Height = altura, Background = Brushes.Transparent };
		this._documento = new DocumentoEditor(imagem, area);
		this.Icon = ImagensDoAplicativo.Icone;
		// The image has the same size as the canvas and is placed at 0,0, so Stretch.Fill does not
		// distort it.
		var img = new Image
		{
			Source = Imagem,
			Width = largura,
			Height = altura,
			Stretch = Stretch.Fill,
		};
		Canvas.SetLeft(img, 0);
		Canvas.SetTop(img, 0);
		area.Children.Add(img);

		this._notificador = new Notificador();

		// --- Serviços de edição (cada um com uma responsabilidade) ---
		this._selecaoAnotacoes = new SelecaoAnotacoes(this._documento);
		this._efeitos = new ControladorEfeitos(this._documento, this._selecaoAnotacoes.Camada);
		this._aplicadorGeometria = new AplicadorGeometria(this._documento, this._efeitos);
		this._historico = new HistoricoEditor(this._documento, this._aplicadorGeometria, this._selecaoAnotacoes);
		this._paleta = new PaletaCores(this._documento, this._historico);
		this._opcoesBalao = new OpcoesBalao(this._documento, this._historico, this._paleta);
		this._editorGeometria = new EditorGeometria(this._documento, this._selecaoAnotacoes, this._aplicadorGeometria, this._efeitos, this._historico);
		this._exportador = new ExportadorPng(this._documento, this._notificador);
		this._transferencia = new AreaTransferencia(this._exportador, this._notificador);

		// The selection layer is stacked over the canvas in the same panel. Handles and
		// annotations therefore share one coordinate space and scale together inside the Viewbox.
		var cena = new Panel { Children = { area, this._selecaoAnotacoes.Camada } };
		// Viewbox viabiliza Stretch='Fill' real: a cena acompanha exatamente o tamanho reservado
		// para o quadro.
		var recorte = new Border
		{
			Background = new SolidColorBrush(Color.FromRgb(14, 14, 18)),
			ClipToBounds = true,
			BorderBrush = new SolidColorBrush(EstilosEditor.CorBordaPrint),
			BorderThickness = new Thickness(EstilosEditor.BordaPrint),
			Child = new Viewbox { Stretch = Stretch.Fill, Child = cena },
		};
		this._quadro = recorte;

		// O ScrollViewer age como "viewport" do conteúdo. Quando a imagem capturada
		// for maior que a janela do editor, ele entrega barras de rolagem ao usuário em vez de deixar
		// a imagem ficar cortada.
		this._rolagem = new ScrollViewer { Content = this._quadro, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
		this._rolagem.ContextMenu = this._paleta.MenuRapido();

		this._barraFerramentas = new BarraFerramentas(this._documento, this._paleta, this._opcoesBalao, this.SelecionarFerramenta);
		this._barraOperacoes = new BarraOperacoes(this);
		this._barraTexto = new BarraTexto(this._documento, this._paleta, this._rolagem);
		this._editorTexto = new EditorTexto(this._documento, this._barraTexto, this._historico, this._selecaoAnotacoes,
			[this._barraFerramentas.Cartao, this._barraOperacoes.Cartao, this._barraTexto.Cartao]);
		// Every change of document state reapplies the style to the text being edited.
		this._documento.EstadoMudou += (_, _) => this._editorTexto.AplicarEstiloAoVivo();
		// O Escape no seletor de cor voltaria o foco para o menu da caixa, que segue aberto — a caixa volta a
		// digitar, como no GIMP, e o menu continua onde o Enter ou o Escape da caixa o fecham.
		this._paleta.AoFecharOSeletor = this._editorTexto.FocarACaixa;

		this._desenho = new DesenhoPonteiro(this._documento, this._historico, this._efeitos, this._notificador, this._editorTexto);

		// Os atalhos não dependem de janela: quem sabe o que cada tecla faz é o controlador deles, e a janela
		// só responde por seus comandos.
		this._atalhos = new AtalhosTeclado(this);

		this._ponteiro = new ControladorPonteiro(this._documento, this._editorTexto, this._editorGeometria, this._selecaoAnotacoes, this._historico, this._desenho, this);

		// O Grid é a moldura interna: o quadro do print no centro e as barras desenhadas por cartões próprios.
		var conteudo = new Grid
		{
			RowDefinitions = new RowDefinitions("Auto,*,Auto"), ColumnDefinitions = new ColumnDefinitions("*,Auto"),
		};
		Grid.SetRow(this._barraFerramentas.Cartao, 0); Grid.SetColumn(this._barraFerramentas.Cartao, 0);
		// The operations bar sits in the right column and spans the toolbar row and the picture
		// row.
		Grid.SetColumn(this._barraOperacoes.Cartao, 1); Grid.SetRowSpan(this._barraOperacoes.Cartao, 2);
		Grid.SetRow(this._rolagem, 1); Grid.SetColumn(this._rolagem, 0);
		// The notifier and the text bar share cell 1,0 with the scroll viewer and are drawn over
		// the picture.
		Grid.SetRow(this._notificador.Visual, 1); Grid.SetColumn(this._notificador.Visual, 0);
		// A barra de texto é um cartão próprio, e não uma fileira do rodapé.
		Grid.SetRow(this._barraTexto.Cartao, 1); Grid.SetColumn(this._barraTexto.Cartao, 0);
		// Insertion order sets the stacking. The scroll viewer goes first so the bars and the
		// notifier are drawn above it.
		conteudo.Children.Add(this._rolagem);
		conteudo.Children.Add(this._barraFerramentas.Cartao);
		conteudo.Children.Add(this._barraOperacoes.Cartao);
		conteudo.Children.Add(this._notificador.Visual);
		conteudo.Children.Add(this._barraTexto.Cartao);

		this._moldura = new Border
		{
			Background = new SolidColorBrush(EstilosEditor.CorFundo),
			ClipToBounds = true,
			CornerRadius = new CornerRadius(EstilosEditor.RaioCantos),
			BorderBrush = new SolidColorBrush(Colors.White, 0.09),
			BorderThickness = new Thickness(1),
			Child = conteudo,
		};
		this.Content = this._moldura;

		this._layout = new LayoutJanela(this._documento, this, this._selecaoAnotacoes, this._barraFerramentas, this._barraOperacoes, this._barraTexto,
			this._quadro, this._rolagem);
		this._molduraJanela = new MolduraJanela(this._moldura, this, this);

		// The window size is requested for scale 1.0 before the window opens. Once it opens, the
		// fit to client and monitor is repeated.
		this._layout.PedirTamanhoDaJanela(1.0);

		area.PointerPressed += this._ponteiro.Pressionar;
		area.PointerMoved += this._ponteiro.Mover;
		area.PointerReleased += this._ponteiro.Soltar;
		// A rolagem do mouse deve aproximar e afastar a foto, e nunca rolar a página por cima dela.
		this._rolagem.PointerWheelChanged += this._layout.Roda;
		// Pointer presses on the window itself go to the frame. This lets the borderless window be
		// dragged.
		this.PointerPressed += this._molduraJanela.FundoPressionado;
		this.Opened += (_, _) =>
		{
			// The scale is read from the primary screen once the window is open. If there is no
			// primary screen, or the query throws, the factor falls back to 1.0.
			try { this._efeitos.FatorTela = this.Screens.Primary?.Scaling ?? 1.0; } catch { this._efeitos.FatorTela = 1.0; }
			this._molduraJanela.Ajustar();
			// Posted at Background priority so that fitting the image runs after the first layout
			// pass, when the client size is real.
			Avalonia.Threading.Dispatcher.UIThread.Post(this._layout.AjustarImagemAoCliente, Avalonia.Threading.DispatcherPriority.Background);

			// Repete o encaixe no monitor depois que a janela já existe de fato.
			Avalonia.Threading.Dispatcher.UIThread.Post(() => this._layout.EncaixarNoMonitor(false), Avalonia.Threading.DispatcherPriority.Background);
			// This is a one-shot timer. The tick stops it first, so the monitor fit runs once more
			// about 250 ms after opening.
			var encaixe = new Avalonia.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
			encaixe.Tick += (_, _) => { encaixe.Stop(); this._layout.EncaixarNoMonitor(false); };
			encaixe.Start();
		};
		this.Closed += (_, _) => this._notificador.Parar();
		// When the compositor grants or withdraws transparency, the frame is readjusted to match.
		this.PropertyChanged += (_, e) => { if (e.Property == TopLevel.ActualTransparencyLevelProperty) this._molduraJanela.Ajustar(); };
		this.SizeChanged += (_, _) =>
		{
			// Refitting happens only in fit-to-window mode. TamanhoReal turns that mode off, so
			// resizing the window keeps scale 1.0.
			if (this._layout.AjustarAoCliente)
			{
				this._layout.AjustarImagemAoCliente();
			}
			// Efetivado após o layout do frame corrente: posicionar texto antes disso usava raiz de 0x0.
			Avalonia.Threading.Dispatcher.UIThread.Post(this._barraTexto.Reposicionar, Avalonia.Threading.DispatcherPriority.Background);
		};
	}

	// Os cliques dos botões só traduzem o comando e aplicam os efeitos visuais; regra de desenhar, escolher cor, editar o texto e reverter a edição não está aqui.

	private void SelecionarFerramenta(Ferramenta ferramenta)
	{
		// Any open text is committed before the tool changes, so what was typed is not lost with
		// the old tool.
		this._editorTexto.Commitar();
		this._documento.FerramentaAtiva = ferramenta;
		// Any tool other than Cursor drops the current selection handles.
		if (ferramenta != Ferramenta.Cursor)
		{
			this._selecaoAnotacoes.Soltar();
		}
		else
		{
			this.AtualizarSelecao();
		}
		this._barraFerramentas.Atualizar();
	}

	private void DefinirEspessura(double espessura)
	{
		this.Espessura = espessura;
		this._barraFerramentas.AtualizarEspessura(); // refaz a prévia numa barra que já existe, sem recolocá-la
	}

	/// <summary>Esconde ou mostra as barras flutuantes para o print ficar livre de controles enquanto mira.</summary>
	private void AlternarBarras()
	{
		this._barrasVisiveis = !this._barrasVisiveis;
		this._barraFerramentas.Cartao.IsVisible = this._barrasVisiveis;
		this._barraOperacoes.Visivel = this._barrasVisiveis;
		this._barraFerramentas.PainelVisivel = this._barrasVisiveis;
		this._barraFerramentas.Atualizar();
		// The hint is shown only when hiding the bars.
		if (!this._barrasVisiveis) this._notificador.Avisar("Barras ocultas — pressione Espaço para mostrá-las de novo.");
	}

	private void Selecionar(Anotacao? anotacao) => this._selecaoAnotacoes.Selecionar(anotacao);

	private void AtualizarSelecao() => this._selecaoAnotacoes.Atualizar();

	private void AtualizarCursor(Point ponto) => this._selecaoAnotacoes.AtualizarCursor(ponto);

	/// <summary>Remove a anotação atualmente selecionada, via histórico (com desfazer/refazer).</summary>
	private void RemoverSelecionada()
	{
		// With no selection this is a no-op, so nothing is added to the history.
		var sel = this.Selecionada; if (sel is null) return;
		this._historico.Remover(sel);
	}

	// --- Operações da barra e da pilha de anotações (usadas pelos próprios controladores) ---
	internal IDesenhoPonteiro Desenho => this._desenho;

	internal IEditorGeometria Geometria => this._editorGeometria;

	internal IBarraOperacoes Operacoes => this._barraOperacoes;

	internal IOpcoesBalao OpcoesDoBalao => this._opcoesBalao;

	internal IEditorTexto Texto => this._editorTexto;

	internal IPaletaCores Paleta => this._paleta;

	/// <summary>Registra um desenho novo como anotação via o histórico (desfazível e refazível).</summary>
	internal Anotacao Registrar(Ferramenta ferramenta, Avalonia.Controls.Control visual, int? numero = null, IReadOnlyList<Point>? pontos = null, double espessura = 0) => this._historico.Registrar(ferramenta, visual, numero, pontos, espessura);

	private void Remover(Anotacao anotacao)
	{
		// The selection is checked before removal, so it is cleared only when the removed
		// annotation was the selected one.
		var eraSelecionada = ReferenceEquals(this.Selecionada, anotacao);
		this._documento.Remover(anotacao);
		if (eraSelecionada) this.Selecionar(null);
	}

	// Ctrl+Z/Ctrl+Y: com a edição de texto aberta, desfazer a cancela; fora dela, caem no histórico de anotações.
	private void Desfazer()
	{
		// Only the text edit is cancelled here; the annotation history is left as it is.
		if (this._editorTexto.Aberto) { this._editorTexto.Cancelar(); return; }
		this._historico.Desfazer();
	}

	/// <summary>
	/// Unlike Desfazer, redo does not look at an open text edit.
	/// </summary>
	private void Refazer() => this._historico.Refazer();

	private void Limpar()
	{
		// Text editing is cancelled and the selection dropped before the annotations go. Clearing
		// the history afterwards means Limpar itself cannot be undone.
		this._editorTexto.Cancelar();
		this.Selecionar(null);
		this._documento.Limpar();
		this._historico.Limpar();
	}

	/// <summary>Pede ao SO a movimentação interativa por botão primário sem a janela de edição conhecer X11 ou Wayland.</summary>
	void IJanelaArrastavel.Arrastar(Avalonia.Input.PointerPressedEventArgs e) => this.BeginMoveDrag(e);

	/// <summary>Tamanho do conteúdo da janela.</summary>
	Avalonia.Size IJanelaFisica.ClientSize => this.ClientSize;

	/// <summary>Largura solicitada da janela. O Avalonia lê e escreve pela propriedade óbvia.</summary>
	double IJanelaFisica.Largura { get => this.Width; set => this.Width = value; }

	/// <summary>Altura solicitada da janela. O Avalonia lê e escreve pela propriedade óbvia.</summary>
	double IJanelaFisica.Altura { get => this.Height; set => this.Height = value; }

	/// <summary>Verdadeiro enquanto o compositor honrar <c>TransparencyLevelHint</c>.</summary>
	bool IJanelaFisica.Transparente => this.ActualTransparencyLevel != WindowTransparencyLevel.None;

	/// <summary>
	/// Monitor onde a janela está; na falta dele, <c>Screens.Primary</c>. Nulo se a consulta falhar.
	/// </summary>
	Avalonia.Platform.Screen IJanelaFisica.Tela
	{
		get
		{
			try { return this.Screens.ScreenFromWindow(this) ?? this.Screens.Primary; } catch { return null; }
		}
	}

	// IComandosEditor: cada método delega ao que ele já era — os atalhos não sabem dos cliques de botão/menu.
	void IComandosEditor.Desfazer() => this.Desfazer();
	void IComandosEditor.Refazer() => this.Refazer();
	void IComandosEditor.Limpar() => this.Limpar();
	void IComandosEditor.AjustarAJanela()
	{
		// The fit flag is set first, so later window resizes keep refitting. The monitor fit runs
		// after the image fit.
		this._layout.AjustarAoCliente = true;
		this._layout.AjustarImagemAoCliente();
		this._layout.EncaixarNoMonitor(true);
	}
	void IComandosEditor.TamanhoReal()
	{
		this._layout.AjustarAoCliente = false;
		this._layout.DefinirEscala(1.0);
	}
	void IComandosEditor.CopiarImagem() => this.CopiarImagem();
	void IComandosEditor.CopiarCaminho() => this.CopiarCaminho();
	/// <summary>
	/// Discarding closes without setting ImagemEntregue.
	/// </summary>
	void IComandosEditor.Descartar() => this.Close();
	void IComandosEditor.SalvarComo() => this.SalvarComo();
	void IComandosEditor.Salvar() => this.Salvar();

	// IComandosAtalho: o pequeno uso que os atalhos têm da janela.
	bool IComandosAtalho.TextoAberto => this._editorTexto.Aberto;
	bool IComandosAtalho.TemSelecao => this.Selecionada is not null;
	void IComandosAtalho.RemoverSelecionada() => this.RemoverSelecionada();
	void IComandosAtalho.SoltarSelecao() => this.Selecionar(null);
	void IComandosAtalho.AlternarBarras() => this.AlternarBarras();
	void IComandosAtalho.CopiarEFechar() => this.CopiarEFechar();
	void IComandosAtalho.EscolherFerramenta(Ferramenta ferramenta) => this.SelecionarFerramenta(ferramenta);

	/// <summary>Renderiza a cena completa (imagem + anotações), sem as alças de transformação,
	/// em bitmap nativo.</summary>
	internal RenderTargetBitmap Exportar() => this._exportador.Exportar();

	/// <summary>Salva a imagem anotada por cima do arquivo capturado e fecha a janela.</summary>
	private void Salvar()
	{
		// Pending text is committed so it appears in the exported PNG.
		this._editorTexto.Commitar();
		// On a failed save the window stays open and ImagemEntregue stays false.
		if (!this._exportador.Salvar(this._destino)) return;
		ImagemEntregue = true;
		this.Close();
	}

	/// <summary>Diálogo nativo de salvar e regrava o PNG. Falhas viram aviso na janela em vez de exceção.</summary>
	private async void SalvarComo()
	{
		// Pending text is committed before the dialog, so the typed text ends up in whatever file
		// is chosen.
		this._editorTexto.Commitar();
		string caminho;
		try
		{
			var provedor = this.StorageProvider;
			var escolha = await provedor.SaveFilePickerAsync(new FilePickerSaveOptions
			{
				Title = "Salvar captura como", SuggestedFileName = Path.GetFileName(this._destino),
				DefaultExtension = "png", FileTypeChoices = new[] { new FilePickerFileType("Imagem PNG") { Patterns = new[] { "*.png" } } },
			});
			// The path is null if the dialog was cancelled or the chosen item has no local path.
			// Both cases end at the check below.
			caminho = escolha?.TryGetLocalPath();
		}
		catch (Exception erro) { this._notificador.Avisar($"Não foi possível usar o diálogo do sistema: {erro.Message}"); return; }

		if (string.IsNullOrEmpty(caminho)) return; // cancelou: volta para o editor

		if (!this._exportador.Salvar(caminho)) return;
		// The destination is updated only after a successful save.
		this._destino = caminho;
		ImagemEntregue = true;
		this.Close();
	}

	/// <summary>Copia a imagem anotada (a que está na tela agora) para a área de transferência.</summary>
	private async void CopiarImagem()
	{
		// Pending text is committed so the copied image includes it.
		this._editorTexto.Commitar();
		await this._transferencia.CopiarImagem(this);
	}

	/// <summary>Copia a imagem anotada, marca a imagem como entregue e fecha a janela.</summary>
	private async void CopiarEFechar()
	{
		// Pending text is committed so the copied image includes it. The copy is awaited before
		// the image is marked delivered and the window closes.
		this._editorTexto.Commitar();
		await this._transferencia.CopiarImagem(this);
		ImagemEntregue = true;
		this.Close();
	}

	private async void CopiarCaminho()
	{
		await this._transferencia.CopiarCaminho(this, this._destino);
	}

	// Toda tecla passa pelo controlador dos atalhos; o que ele trata é marcado como tratado.
	protected override void OnKeyDown(KeyEventArgs e)
	{
		// The base handler still runs even when the key was handled here.
		if (this._atalhos.Tratar(e))
			e.Handled = true;
		base.OnKeyDown(e);
	}
}
