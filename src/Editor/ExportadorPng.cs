using System;
using System.Collections.Generic;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PinguPrint.Editor;

/// <summary>
/// Renderiza a captura com as anotações na resolução original e grava como PNG.
/// </summary>
internal sealed class ExportadorPng(IDocumentoEditor documento, INotificador notificador) : IExportadorImagem
{
    /// <summary>Monta a tela de renderização com a imagem e as anotações em suas coordenadas de documento.</summary>
    public RenderTargetBitmap Exportar()
    {
        int largura = documento.Imagem.PixelSize.Width;
        int altura = documento.Imagem.PixelSize.Height;

        Canvas tela = new() { Width = largura, Height = altura };
        Image imagem = new() { Source = documento.Imagem, Width = largura, Height = altura, Stretch = Stretch.Fill };
        Canvas.SetLeft(imagem, 0);
        Canvas.SetTop(imagem, 0);
        tela.Children.Add(imagem);

        List<Control> copiados = [];
        foreach (Anotacao anotacao in documento.Anotacoes)
        {
            // An Avalonia control has a single visual parent, so each annotation is detached from
            // the editor's Area before joining the off-screen canvas.
            documento.Area.Children.Remove(anotacao.Visual);
            tela.Children.Add(anotacao.Visual);
            copiados.Add(anotacao.Visual);
        }

        try
        {
            // Medir antes de desenhar: sem isso a TextBox do balão pode ficar sem tamanho no render.
            tela.Measure(new Avalonia.Size(largura, altura));
            // Arranging at the document size keeps the annotations' Canvas positions in image
            // pixels.
            tela.Arrange(new Rect(0, 0, largura, altura));
            // At 96 DPI one layout unit is one pixel, so a 1920×1080 capture renders to a
            // 1920×1080 bitmap.
            RenderTargetBitmap resultado = new(new PixelSize(largura, altura), new Vector(96, 96));
            resultado.Render(tela);
            return resultado;
        }
        finally
        {
            // This runs even if rendering throws, so the annotations always return to Area. They
            // are appended at the end of Area.Children, so their order relative to other children
            // there can change.
            foreach (Control visual in copiados)
            {
                tela.Children.Remove(visual);
                documento.Area.Children.Add(visual);
            }
        }
    }

    /// <summary>Codifica a captura anotada como um PNG em memória.</summary>
    public byte[] CodificarParaPng()
    {
        using RenderTargetBitmap imagem = Exportar();
        using MemoryStream bytes = new();
        imagem.Save(bytes, PngBitmapEncoderOptions.Default);
        return bytes.ToArray();
    }

    /// <summary>Salva o documento como PNG em <paramref name="caminho"/>.</summary>
    public bool Salvar(string caminho)
    {
        // Antes da renderização: gravar por cima de um arquivo que não é imagem corrompe de um jeito
        // difícil de desfazer.
        if (!ArquivoPng.PodeGravar(caminho))
        {
            notificador.Avisar("Recusando sobrescrever \"" + caminho + "\": o arquivo não é uma imagem PNG.");
            return false;
        }

        try
        {
            using RenderTargetBitmap imagem = Exportar();
            imagem.Save(caminho, PngBitmapEncoderOptions.Default);
            Console.WriteLine($"Captura salva em: {caminho}");
            return true;
        }
        catch (Exception ex)
        {
            notificador.Avisar($"Não foi possível salvar: {ex.Message}");
            return false;
        }
    }
}
