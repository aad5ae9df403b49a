/*
 * Pixel operations on `WriteableBitmap` held in memory: region copy, mosaic, box blur,
 * nearest-neighbour and rendered resizing, and conversion to 32 bits per pixel. Each effect reads
 * the region into a packed byte array of 4 bytes per pixel with `LerRegiao`, changes that array in
 * place, then writes it into a new bitmap of the source's format with `Criar`. Framebuffer rows
 * can be wider than the packed rows, so every copy goes row by row through `RowBytes`. Sources are
 * expected to be 32 bpp, as `Garantir32bpp` provides. Regions must lie inside the bitmap, because
 * `LerRegiao` reads them as given.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace PinguPrint.Editor;

internal static class ImagemPixels
{
    /// <summary>
    /// Bytes per pixel, used both for the packed arrays and for offsets inside the framebuffer.
    /// </summary>
    private const int Canais = 4; // Bgra8888

    internal static WriteableBitmap Mosaico(WriteableBitmap origem, PixelRect regiao, int bloco)
    {
        var dados = LerRegiao(origem, regiao);
        AplicarMosaico(dados, regiao.Width, regiao.Height, bloco);
        return Criar(origem, dados, regiao.Width, regiao.Height);
    }

    internal static WriteableBitmap Desfoque(WriteableBitmap origem, PixelRect regiao, int raio)
    {
        var dados = LerRegiao(origem, regiao);
        AplicarDesfoque(dados, regiao.Width, regiao.Height, raio);
        return Criar(origem, dados, regiao.Width, regiao.Height);
    }

    /// <summary>
    /// Copies the region into a new bitmap with no effect applied.
    /// </summary>
    internal static WriteableBitmap Recortar(WriteableBitmap origem, PixelRect regiao) =>
        Criar(origem, LerRegiao(origem, regiao), regiao.Width, regiao.Height);

    // Vizinho mais proximo, em memoria, sem passar por um RenderTargetBitmap.
    internal static WriteableBitmap RedimensionarVizinho(WriteableBitmap origem, int largura, int altura)
    {
        // When the size already matches, the source itself is returned rather than a new bitmap.
        if (origem.PixelSize.Width == largura && origem.PixelSize.Height == altura) return origem;
        var larguraOrigem = origem.PixelSize.Width;
        var alturaOrigem = origem.PixelSize.Height;
        var dadosOrigem = LerRegiao(origem, new PixelRect(0, 0, larguraOrigem, alturaOrigem));
        var colunas = new int[largura];
        for (var x = 0; x < largura; x++)
            colunas[x] = Math.Min(larguraOrigem - 1, (int)((long)x * larguraOrigem / largura)) * Canais;
        var linhas = new int[altura];
        for (var y = 0; y < altura; y++)
            linhas[y] = Math.Min(alturaOrigem - 1, (int)((long)y * alturaOrigem / altura)) * larguraOrigem * Canais;
        var larguraSaida = largura * Canais;
        var dados = new byte[larguraSaida * altura];
        for (var y = 0; y < altura; y++)
        {
            var linhaOrigem = linhas[y];
            var linhaDestino = y * larguraSaida;
            for (var x = 0; x < largura; x++)
                Buffer.BlockCopy(dadosOrigem, linhaOrigem + colunas[x], dados, linhaDestino + x * Canais, Canais);
        }
        return Criar(origem, dados, largura, altura);
    }

    // Reamostragem desenhando a origem num RenderTargetBitmap do tamanho pedido.
    internal static WriteableBitmap Redimensionar(WriteableBitmap origem, int largura, int altura)
    {
        if (origem.PixelSize.Width == largura && origem.PixelSize.Height == altura) return origem;
        // The render target is disposed when the method returns, after its pixels have been copied
        // out.
        using var alvo = new RenderTargetBitmap(new PixelSize(largura, altura));
        using (var contexto = alvo.CreateDrawingContext())
        {
            contexto.DrawImage(origem, new Rect(0, 0, origem.PixelSize.Width, origem.PixelSize.Height),
                               new Rect(0, 0, largura, altura));
        }
        // O resultado segue o formato da origem.
        var resultado = new WriteableBitmap(
            new PixelSize(largura, altura), new Vector(96, 96),
            origem.Format ?? PixelFormat.Bgra8888, origem.AlphaFormat ?? AlphaFormat.Unpremul);
        using (var framebuffer = resultado.Lock())
            alvo.CopyPixels(new PixelRect(0, 0, largura, altura), framebuffer.Address, framebuffer.RowBytes * altura, framebuffer.RowBytes);
        return resultado;
    }

    // O resto do codigo le quatro bytes por pixel: formatos de outra largura
    // sao copiados para um bitmap Bgra8888.
    internal static WriteableBitmap Garantir32bpp(WriteableBitmap origem)
    {
        // Any 32-bit format is returned unchanged. The effects treat the four channels
        // independently, so the channel order does not matter to them.
        if (origem.Format?.BitsPerPixel == 32) return origem;
        var convertida = new WriteableBitmap(origem.PixelSize, new Vector(96, 96),
            PixelFormat.Bgra8888, AlphaFormat.Premul);
        // `CopyPixels` into the new bitmap's locked framebuffer performs the format conversion.
        using (var framebuffer = convertida.Lock()) origem.CopyPixels(framebuffer);
        return convertida;
    }

    private static byte[] LerRegiao(WriteableBitmap origem, PixelRect regiao)
    {
        int larguraBytes = regiao.Width * Canais;
        var dados = new byte[larguraBytes * regiao.Height];
        var linha = new byte[larguraBytes];
        using (var framebuffer = origem.Lock())
        {
            for (int y = 0; y < regiao.Height; y++)
            {
                // The source address is the start of row Y+y by `RowBytes`, plus X*4 bytes into
                // that row.
                Marshal.Copy(framebuffer.Address + framebuffer.RowBytes * (regiao.Y + y) + regiao.X * Canais,
                             linha, 0, larguraBytes);
                Buffer.BlockCopy(linha, 0, dados, y * larguraBytes, larguraBytes);
            }
        }
        return dados;
    }

    private static WriteableBitmap Criar(WriteableBitmap modelo, byte[] dados, int largura, int altura)
    {
        var formato = modelo.Format ?? PixelFormat.Bgra8888;
        // Without a known alpha format, `Criar` uses premultiplied alpha.
        var alfa = modelo.AlphaFormat ?? AlphaFormat.Premul;
        var saida = new WriteableBitmap(new PixelSize(largura, altura), new Vector(96, 96), formato, alfa);
        int larguraBytes = largura * Canais;
        var linha = new byte[larguraBytes];
        // The framebuffer stays locked until the method returns, after the last row is written.
        using var framebuffer = saida.Lock();
        for (int y = 0; y < altura; y++)
        {
            Buffer.BlockCopy(dados, y * larguraBytes, linha, 0, larguraBytes);
            Marshal.Copy(linha, 0, framebuffer.Address + framebuffer.RowBytes * y, larguraBytes);
        }
        return saida;
    }

    private static void AplicarMosaico(byte[] dados, int largura, int altura, int bloco)
    {
        // Blocks are at least 2 pixels wide, so a mosaic always changes something.
        bloco = Math.Max(2, bloco);
        Span<int> soma = stackalloc int[Canais];
        Span<byte> media = stackalloc byte[Canais];
        for (int by = 0; by < altura; by += bloco)
        {
            // Edge blocks are cut short. For example, a width of 10 with bloco 4 gives blocks at
            // 0, 4 and 8, and the last is 2 pixels wide.
            int fimY = Math.Min(by + bloco, altura);
            for (int bx = 0; bx < largura; bx += bloco)
            {
                int fimX = Math.Min(bx + bloco, largura);
                soma.Clear();
                int contagem = 0;
                for (int y = by; y < fimY; y++)
                for (int x = bx; x < fimX; x++)
                {
                    int i = (y * largura + x) * Canais;
                    for (int c = 0; c < Canais; c++) soma[c] += dados[i + c];
                    contagem++;
                }
                // Integer division truncates the mean, and alpha is averaged like the colour
                // channels.
                for (int c = 0; c < Canais; c++) media[c] = (byte)(soma[c] / contagem);
                for (int y = by; y < fimY; y++)
                for (int x = bx; x < fimX; x++)
                {
                    int i = (y * largura + x) * Canais;
                    for (int c = 0; c < Canais; c++) dados[i + c] = media[c];
                }
            }
        }
    }

    // Media movel separavel em tres passadas: com a soma corrente, o custo
    // e linear na area e nao depende do raio.
    private static void AplicarDesfoque(byte[] dados, int largura, int altura, int raio)
    {
        // The radius is at least 1, so the window is at least 3 samples.
        raio = Math.Max(1, raio);
        // Each pass blurs horizontally from dados into temporario, then vertically back into
        // dados, so the result ends in the caller's array.
        var temporario = new byte[dados.Length];
        int larguraBytes = largura * Canais;
        // Three box blurs in a row approximate a Gaussian blur.
        for (int passada = 0; passada < 3; passada++)
        {
            DesfocarLinhas(dados, temporario, altura, largura, Canais, larguraBytes, raio); // horizontal
            DesfocarLinhas(temporario, dados, largura, altura, larguraBytes, Canais, raio); // vertical
        }
    }

    /// <summary>
    /// Blurs `linhas` independent lines of `quantidade` samples, with `passo` bytes between samples
    /// and `saltoEntreLinhas` bytes between line starts. For a horizontal pass, passo is 4 and the
    /// jump is the row width. For a vertical pass the two swap, so each "line" is a column.
    /// </summary>
    private static void DesfocarLinhas(byte[] origem, byte[] destino, int linhas, int quantidade,
                                       int passo, int saltoEntreLinhas, int raio)
    {
        // Window length; for example, raio 2 gives 5 samples, and each output is their sum divided
        // by 5.
        int janela = 2 * raio + 1;
        for (int linha = 0; linha < linhas; linha++)
        {
            int baseLinha = linha * saltoEntreLinhas;
            for (int c = 0; c < Canais; c++)
            {
                int acumulado = 0;
                // Seeds the sum for position 0 by clamping indices, so the edge sample repeats.
                // With raio 2 the indices -2..2 read samples 0, 0, 0, 1, 2.
                for (int i = -raio; i <= raio; i++)
                {
                    int indice = Math.Clamp(i, 0, quantidade - 1);
                    acumulado += origem[baseLinha + indice * passo + c];
                }
                for (int posicao = 0; posicao < quantidade; posicao++)
                {
                    // After writing, the window slides one step: it drops sample posicao-raio and
                    // adds posicao+raio+1, both clamped, so each step costs the same whatever the
                    // radius.
                    destino[baseLinha + posicao * passo + c] = (byte)(acumulado / janela);
                    int perder = Math.Clamp(posicao - raio, 0, quantidade - 1);
                    int ganhar = Math.Clamp(posicao + raio + 1, 0, quantidade - 1);
                    acumulado += origem[baseLinha + ganhar * passo + c] - origem[baseLinha + perder * passo + c];
                }
            }
        }
    }
}
