/*
 * Reads the GNOME Mutter display layout over the session D-Bus and turns each logical monitor into
 * a pixel rectangle. `Ler` connects and calls `GetCurrentState` synchronously. For each logical
 * monitor it takes the first connector, finds the physical monitor with that connector and picks
 * its mode, and returns an empty list on any failure or when there is no session bus. `NoComposto`
 * then scales a monitor's logical position and mode size into framebuffer pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Tmds.DBus;

namespace PinguPrint.Editor;

internal static class Monitores
{
    private const string Servico = "org.gnome.Mutter.DisplayConfig";
    private const string Caminho = "/org/gnome/Mutter/DisplayConfig";

    internal static IReadOnlyList<MonitorLogico> Ler()
    {
        var barramento = Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS");
        // Without a session bus address there is nothing to query, so the result is an empty list.
        if (string.IsNullOrEmpty(barramento)) return [];
        try
        {
            using var conexao = new Connection(barramento);
            conexao.ConnectAsync().GetAwaiter().GetResult();
            var proxy = conexao.CreateProxy<IDisplayConfig>(Servico, new ObjectPath(Caminho));
            var estado = proxy.GetCurrentStateAsync().GetAwaiter().GetResult();
            var monitores = new List<MonitorLogico>();
            foreach (var logico in estado.Item3)
            {
                // Only the first connector of each logical monitor is used. An empty connector
                // normally matches nothing, and the default tuple then fails the check below.
                var conector = logico.Item6.Length > 0 ? logico.Item6[0].Item1 : "";
                var fisico = estado.Item2.FirstOrDefault(monitor => monitor.Item1.Item1 == conector);
                // Physical monitors that were not found or list no modes are skipped, which also
                // guarantees `ModoAtual` a non-empty array.
                if (fisico.Item2 == null || fisico.Item2.Length == 0) continue;
                var modo = ModoAtual(fisico.Item2);
                monitores.Add(new MonitorLogico(conector, logico.Item1, logico.Item2, logico.Item3,
                                                modo.Largura, modo.Altura, logico.Item5));
            }
            return monitores;
        }
        catch (Exception)
        {
            // Connection or call failures give an empty list instead of an exception.
            return [];
        }
    }

    internal static PixelRect NoComposto(MonitorLogico monitor, double escalaDoFramebuffer)
    {
        var x = Arredondar(monitor.XLogico * escalaDoFramebuffer);
        var y = Arredondar(monitor.YLogico * escalaDoFramebuffer);
        // Physical size is divided by the monitor scale and multiplied by the framebuffer scale.
        // For example, 3840 px at scale 2 gives 1920 with factor 1, and 3840 with factor 2.
        var largura = Arredondar(monitor.LarguraFisica * escalaDoFramebuffer / monitor.Escala);
        var altura = Arredondar(monitor.AlturaFisica * escalaDoFramebuffer / monitor.Escala);
        return new PixelRect(x, y, largura, altura);
    }

    private static int Arredondar(double valor) =>
        (int)Math.Round(valor, MidpointRounding.AwayFromZero);

    // O modo atual; na falta dele, o preferido; por fim, o primeiro.
    private static (string Id, int Largura, int Altura, double Escala, double Refresco, double[] Suportadas,
        IDictionary<string, object> Propriedades) ModoAtual(
        (string, int, int, double, double, double[], IDictionary<string, object>)[] modos)
    {
        var atual = modos.FirstOrDefault(modo =>
            modo.Item7.TryGetValue("is-current", out var valor) && valor is bool eAtual && eAtual);
        // A default tuple has a null Id, which marks that no mode matched.
        if (atual.Item1 != null) return atual;
        var preferido = modos.FirstOrDefault(modo =>
            modo.Item7.TryGetValue("is-preferred", out var valor) && valor is bool ePreferido && ePreferido);
        return preferido.Item1 != null ? preferido : modos[0];
    }
}
