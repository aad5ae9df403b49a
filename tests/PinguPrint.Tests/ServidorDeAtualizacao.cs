/*
 * Serves whatever string Resposta holds when each request arrives, so a test can change the reply
 * between calls. The constructor picks a free port, starts the listener on it and leaves a
 * background loop answering requests. Dispose closes the listener, and that ends the loop.
 */
using System.Net;

namespace PinguPrint.Tests;

/// <summary>Serve o arquivo de atualização (<see cref="Resposta"/>) por HTTP em 127.0.0.1, numa porta livre.</summary>
internal sealed class ServidorDeAtualizacao : IDisposable
{
    private readonly HttpListener _servidor = new();

    internal string Resposta { get; set; } = "";

    /// <summary>O endereço do arquivo.</summary>
    internal string Endereco { get; }

    internal ServidorDeAtualizacao()
    {
        // Port 0 lets the system choose a free port. The number is read and the port is released,
        // so HttpListener can bind the same number.
        var porta = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        porta.Start();
        string raiz = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}/";
        porta.Stop();
        Endereco = raiz + "latest.json";
        _servidor.Prefixes.Add(raiz);
        _servidor.Start();
        _ = Task.Run(Servir);
    }

    public void Dispose() => _servidor.Close();

    private async Task Servir()
    {
        while (_servidor.IsListening)
        {
            HttpListenerContext contexto;
            // GetContextAsync throws once the listener is closed, and the catch then ends the
            // loop.
            try { contexto = await _servidor.GetContextAsync(); }
            catch (Exception) { return; }
            contexto.Response.Close(System.Text.Encoding.UTF8.GetBytes(Resposta), false);
        }
    }
}
