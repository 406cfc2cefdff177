/*
 * Drives MainLayout's startup and its dialogs in bunit against the stub order server, which runs
 * as a real process, with each test on a fresh device folder. Tests either leave the device
 * unconfigured so the server dialog opens first, or save the URL, monitor and local beforehand
 * with Configurar or GuardarConfiguracionAsync. They then type into the dialogs, click, and wait
 * for markup, notices or the AppCloserPrueba flag. A restart is a second BunitContext on the same
 * device folder, which reads back whatever the first one saved.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;

namespace MonitorCocina7.Tests;

/// <summary>El arranque de MainLayout y sus diálogos, contra el servidor de pedidos sustituto.</summary>
public class ArranqueTests : PruebaConDispositivo
{
    /// <summary>
    /// Upper bound for the waits below. Each wait returns as soon as its assertion passes, so the
    /// value only matters when the server process or the app's requests are slow.
    /// </summary>
    private static readonly TimeSpan Espera = TimeSpan.FromSeconds(15);

    /// <summary>
    /// The body is a marker paragraph with id cuerpo, so a test can tell whether the layout got
    /// past its dialogs (WaitForElement finds it) or kept the body hidden (FindAll is empty).
    /// </summary>
    private static IRenderedComponent<MainLayout> RenderLayout(BunitContext ctx)
        => ctx.Render<MainLayout>(ps => ps.Add(p => p.Body, (RenderFragment)(b => b.AddMarkupContent(0, "<p id=\"cuerpo\">monitor</p>"))));

    private static void GuardarServidor(IRenderedComponent<MainLayout> cut, string ip, string puerto)
    {
        cut.Find("#ipServidor").Change(ip);
        cut.Find("#puertoServidor").Change(puerto);
        cut.Find(".modal-buttons-inline .btn-app-primary").Click();
    }

    [Fact]
    public void DialogoServidor_rechaza_ip_vacia_puerto_no_numerico_y_servidor_inalcanzable()
    {
        // Renders the dialog alone, without MainLayout, so each click only runs the dialog's own
        // checks.
        using var ctx = ContextoApp();
        var avisos = new List<string>();
        // Collects every message sent through OnNotificar, in order, for the comparison at the
        // end.
        ctx.Services.GetRequiredService<IEstadoGlobalService>().OnNotificar += (m, _) => avisos.Add(m);
        var cut = ctx.Render<DialogConfiguracionServidor>();

        // First submit: an empty IP is expected to give "Introduce IP y puerto.".
        cut.Find("#ipServidor").Change("");
        cut.Find(".btn-app-primary").Click();
        cut.Find("#ipServidor").Change("127.0.0.1");
        // Second submit: a valid IP with a non-numeric port is expected to fail the numeric check.
        cut.Find("#puertoServidor").Change("abc");
        cut.Find(".btn-app-primary").Click();
        // Third submit: PuertoLibre returns a port that was just released and has no listener, so
        // the connection attempt fails.
        cut.Find("#puertoServidor").Change(ServidorPedidosPrueba.PuertoLibre().ToString());
        cut.Find(".btn-app-primary").Click();

        // This is a wait rather than a plain assert because the third notice only appears after
        // the connection attempt fails asynchronously. The whole list is compared, so both the
        // order and the count of notices matter.
        cut.WaitForAssertion(() => Assert.Equal(
            new[] { "Introduce IP y puerto.", "El puerto debe ser numérico.", "No se pudo conectar con el servidor." }, avisos), Espera);
        // None of the rejected attempts may leave the device configured.
        Assert.False(ctx.Services.GetRequiredService<IConfiguracionService>().EstaConfigurado);
    }

    [Fact]
    public void Primer_arranque_pide_el_servidor_y_al_guardarlo_sigue_al_monitor()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        var cut = RenderLayout(ctx);

        // With nothing saved, the server dialog is the first thing the layout shows.
        cut.WaitForElement("#ipServidor", Espera);
        GuardarServidor(cut, "127.0.0.1", new Uri(servidor.Url).Port.ToString());

        // A reachable server moves the layout on to the monitor-selection dialog. The saved URL
        // keeps the trailing slash of servidor.Url.
        cut.WaitForAssertion(() => Assert.Contains("Selecciona el número de monitor", cut.Markup), Espera);
        Assert.Equal(servidor.Url, ctx.Services.GetRequiredService<IConfiguracionService>().UrlServidor);
    }

    [Fact]
    public void Primer_arranque_con_un_servidor_anterior_a_1_0_37_muestra_el_aviso_de_version_al_guardarlo()
    {
        // The stub answers api/version with "1.0.30", below the 1.0.37 quoted in the expected
        // message.
        using var servidor = new ServidorPedidosPrueba(version: "1.0.30");
        using var ctx = ContextoApp();
        var cut = RenderLayout(ctx);

        cut.WaitForElement("#ipServidor", Espera);
        GuardarServidor(cut, "127.0.0.1", new Uri(servidor.Url).Port.ToString());

        cut.WaitForAssertion(() => Assert.Contains("modal-confirmacion mostrar", cut.Markup), Espera);
        Assert.Contains("inferior a la requerida (1.0.37)", cut.Find(".modal-mensaje").TextContent);
        // The version notice stops startup before the monitor-selection dialog.
        Assert.DoesNotContain("Selecciona el número de monitor", cut.Markup);
    }

    [Fact]
    public void Tras_arrancar_con_el_servidor_caido_acepta_otro_servidor()
    {
        using var servidor = new ServidorPedidosPrueba();
        // A throwaway context saves a URL whose port has no listener and is then disposed. The
        // next context on the same device folder starts with that unreachable server already
        // configured.
        using (var antes = ContextoApp())
            antes.Services.GetRequiredService<IConfiguracionService>()
                 .GuardarConfiguracionAsync($"http://127.0.0.1:{ServidorPedidosPrueba.PuertoLibre()}/").Wait();

        using var ctx = ContextoApp();
        var cut = RenderLayout(ctx);
        // Even with a URL saved, an unreachable server brings the server dialog back.
        cut.WaitForElement("#ipServidor", Espera);
        GuardarServidor(cut, "127.0.0.1", new Uri(servidor.Url).Port.ToString());

        cut.WaitForAssertion(() => Assert.Contains("Selecciona el número de monitor", cut.Markup), Espera);
    }

    [Fact]
    public void Cancelar_el_dialogo_del_servidor_cierra_la_app()
    {
        var closer = new AppCloserPrueba();
        using var ctx = ContextoApp(closer);
        var cut = RenderLayout(ctx);

        cut.WaitForElement("#ipServidor", Espera);
        // The danger button cancels the dialog. AppCloserPrueba records the CloseApp call instead
        // of ending the process.
        cut.Find(".btn-app-danger").Click();

        Assert.True(closer.Cerrada);
    }

    [Fact]
    public void Servidor_anterior_a_1_0_37_muestra_el_aviso_de_version_y_Aceptar_cierra_la_app()
    {
        using var servidor = new ServidorPedidosPrueba(version: "1.0.30");
        var closer = new AppCloserPrueba();
        using var ctx = ContextoApp(closer);
        // The device is already configured, so the layout skips the dialogs and goes straight to
        // the version check.
        Configurar(ctx, servidor);
        var cut = RenderLayout(ctx);

        cut.WaitForAssertion(() => Assert.Contains("modal-confirmacion mostrar", cut.Markup), Espera);
        Assert.Contains("inferior a la requerida (1.0.37)", cut.Find(".modal-mensaje").TextContent);
        // Accepting the version notice is expected to close the app.
        cut.Find(".modal-confirmacion .btn-confirmar").Click();

        Assert.True(closer.Cerrada);
        // The body was never shown.
        Assert.Empty(cut.FindAll("#cuerpo"));
    }

    [Fact]
    public void Dialogo_de_monitor_lista_los_locales_guarda_la_eleccion_y_el_siguiente_arranque_va_al_monitor()
    {
        using var servidor = new ServidorPedidosPrueba();
        using (var ctx = ContextoApp())
        {
            // Only the URL is saved and no monitor or local, so the monitor-selection dialog
            // appears.
            ctx.Services.GetRequiredService<IConfiguracionService>().GuardarConfiguracionAsync(servidor.Url).Wait();
            var cut = RenderLayout(ctx);

            cut.WaitForElement("#select-local", Espera);
            // The names come from the stub's data file, which is created from
            // pedidos-ejemplo.json.
            Assert.Equal(new[] { "Restaurante Centro", "Terraza Puerto" }, cut.FindAll("#select-local option").Select(o => o.TextContent));
            // The local code "2" and monitor number "3" reappear after the restart as the pair (3,
            // 2).
            cut.Find("#select-local").Change("2");
            cut.Find("#select-monitor").Change("3");
            cut.Find(".btn-app-primary").Click();
            cut.WaitForElement("#cuerpo", Espera);
            // The DEMO snackbar shows that the licence check ran once the dialog closed.
            cut.WaitForAssertion(() => Assert.Contains("modo DEMO", cut.Find(".snackbar").TextContent)); // licencia comprobada
        }

        // A restart on the same device folder must read back the monitor and local chosen above.
        using var reinicio = ContextoApp();
        var estado = reinicio.Services.GetRequiredService<IEstadoGlobalService>();
        Assert.Equal((3, 2), (estado.ObtenerNumeroMonitor(), estado.ObtenerCodLocal()));
        var tras = RenderLayout(reinicio);
        tras.WaitForElement("#cuerpo", Espera);
        Assert.DoesNotContain("Selecciona el número de monitor", tras.Markup);
    }

    [Fact]
    public void Dialogo_de_monitor_muestra_el_error_si_el_servidor_no_da_los_locales()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        // The stub reads its data file on every request, so truncated JSON makes its
        // deserialization throw and the locales request fails.
        File.WriteAllText(servidor.Datos, "{"); // datos del servidor ilegibles: responde con un error

        var cut = ctx.Render<DialogSeleccionMonitor>();

        cut.WaitForAssertion(() => Assert.Contains("Error cargando locales: Error del servidor", cut.Markup), Espera);
        // When the locales fail to load, no accept button is rendered.
        Assert.Empty(cut.FindAll(".btn-app-primary"));
    }

    [Fact]
    public void Sin_activacion_arranca_en_modo_demo_con_aviso()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var cut = RenderLayout(ctx);

        cut.WaitForElement("#cuerpo", Espera);
        cut.WaitForAssertion(() => Assert.Contains("modo DEMO", cut.Find(".snackbar").TextContent));
        // With no saved activation, the global state is flagged as demo.
        Assert.True(ctx.Services.GetRequiredService<IEstadoGlobalService>().EsDemo);
    }
}
