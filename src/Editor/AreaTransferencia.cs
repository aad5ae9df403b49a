/*
 * Copies the exported image, or a given path, to the clipboard of a TopLevel, and reports every
 * outcome through the notifier rather than throwing. For an image, the exporter's PNG bytes are
 * piped into a wl-copy process first. Only if that fails is the PNG written to a temporary file
 * and offered to the Avalonia clipboard as a file item. A path is set directly as text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Input.Platform;

namespace PinguPrint.Editor;

/// <summary>
/// Copiar o captado para a área de transferência: pelo wl-copy quando dá, e, como reserva, um
/// arquivo temporário entregue pela API de clipboard do Avalonia.
/// </summary>
internal sealed class AreaTransferencia : IAreaTransferencia
{
    private readonly IExportadorImagem _exportador;
    private readonly INotificador _notificador;

    internal AreaTransferencia(IExportadorImagem exportador, INotificador notificador)
    {
        _exportador = exportador;
        _notificador = notificador;
    }

    public async Task CopiarImagem(Avalonia.Controls.TopLevel topo)
    {
        try
        {
            IClipboard? area = topo.Clipboard;
            if (area == null)
            {
                _notificador.Avisar("Área de transferência indisponível.");
                return;
            }

            // The image is encoded once, before either route is tried, so both routes copy the
            // same bytes.
            byte[] png = _exportador.CodificarParaPng();

            // Primeiro o wl-copy, que publica a imagem como image/png.
            if (CopiarComWlCopy(png))
            {
                _notificador.Avisar("Imagem copiada, com as anotações.");
                return;
            }

            // The file name is fixed, so each fallback copy overwrites the previous one; the file
            // is left on disk so the clipboard can still read it.
            string caminho = Path.Combine(Path.GetTempPath(), "pinguprint-copia.png");
            File.WriteAllBytes(caminho, png);

            var item = await topo.StorageProvider.TryGetFileFromPathAsync(new Uri(caminho));
            if (item == null)
            {
                _notificador.Avisar("Não foi possível copiar a imagem: o arquivo temporário não está acessível.");
                return;
            }

            var transferencia = new DataTransfer();
            transferencia.Add(DataTransferItem.CreateFile(item)); // arquivo real, como reserva
            await area.SetDataAsync(transferencia);
            _notificador.Avisar("Imagem copiada como arquivo — para copiar a imagem direto, instale o wl-clipboard.");
        }
        catch (Exception falha)
        {
            _notificador.Avisar("Não foi possível copiar a imagem: " + falha.Message);
        }
    }

    public async Task CopiarCaminho(Avalonia.Controls.TopLevel topo, string caminho)
    {
        try
        {
            IClipboard? area = topo.Clipboard;
            if (area == null)
            {
                _notificador.Avisar("Área de transferência indisponível.");
                return;
            }

            var transferencia = new DataTransfer();
            transferencia.Add(DataTransferItem.CreateText(caminho));
            await area.SetDataAsync(transferencia);
            _notificador.Avisar("Caminho copiado.");
        }
        catch (Exception falha)
        {
            _notificador.Avisar("Não foi possível copiar o caminho: " + falha.Message);
        }
    }

    /// <summary>wl-copy publica no clipboard do Wayland e fica vivo servindo o conteúdo.</summary>
    private static bool CopiarComWlCopy(byte[] png)
    {
        try
        {
            // Standard input can only be redirected when UseShellExecute is false.
            var inicio = new ProcessStartInfo
            {
                FileName = "wl-copy",
                UseShellExecute = false,
                RedirectStandardInput = true,
            };
            inicio.ArgumentList.Add("--type");
            inicio.ArgumentList.Add("image/png");

            using Process? processo = Process.Start(inicio);
            if (processo == null)
            {
                return false;
            }

            processo.StandardInput.BaseStream.Write(png, 0, png.Length);
            processo.StandardInput.BaseStream.Flush();
            // Closing standard input marks the end of the PNG data; without it, wl-copy would keep
            // waiting for more input.
            processo.StandardInput.Close();

            // If wl-copy is still running after 2000 ms, it is serving the clipboard and counts as
            // success; if it exits within that time, only exit code 0 counts. Example: exit code 1
            // after 50 ms gives false, so the file fallback runs.
            return !processo.WaitForExit(2000) || processo.ExitCode == 0;
        }
        catch
        {
            // For example, when wl-copy is not installed, Process.Start throws, and this returns
            // false so the fallback runs.
            return false;
        }
    }
}
