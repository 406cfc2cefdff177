/*
 * Tests for the hamburger menu, the Configuración page and the Registro page, each in a fresh
 * device folder. The menu tests click entries and check navigation, confirmation dialogs and, for
 * Iniciar Turno, the stub's data file. The Configuración tests change values through the page,
 * then save and read them back from the global state and from a new ConfiguracionService, which
 * proves they were persisted. Sound and log actions are checked through the console lines
 * collected by Altavoz. The Registro tests cover the fingerprint, the clipboard, validation
 * messages and uninstall without an activation.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Components.Pages;
using MonitorCocina7.Services;

namespace MonitorCocina7.Tests;

/// <summary>El menú, la página de Configuración y la de Registro.</summary>
public class MenuYPaginasTests : PruebaConDispositivo
{
    /// <summary>
    /// Upper bound for the waits that depend on the stub server; the waits end as soon as they
    /// pass.
    /// </summary>
    private static readonly TimeSpan Espera = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Opens the menu and clicks the first entry whose text contains opcion. Because the match is
    /// by substring, an option name must not also appear inside an earlier entry.
    /// </summary>
    private static void AbrirMenu(IRenderedComponent<NavMenu> menu, string opcion)
    {
        menu.Find(".boton-hamburguesa").Click();
        menu.FindAll(".menu-desplegable button").First(b => b.TextContent.Contains(opcion)).Click();
    }

    [Fact]
    public void Iniciar_turno_pregunta_y_finaliza_solo_las_lineas_del_local_elegido()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        // Local 2 is selected, so only lines with NrTienda 2 should be finished.
        Configurar(ctx, servidor, local: 2);
        var menu = ctx.Render<NavMenu>();

        AbrirMenu(menu, "Iniciar Turno");
        // The confirmation is shown before anything changes on the server.
        Assert.Contains("Finalizado", menu.Find(".modal-confirmacion.mostrar .modal-mensaje").TextContent);
        // Precondition: local 2 has at least one unfinished line. Without it, the check after the
        // confirmation would pass without testing anything.
        Assert.Contains(servidor.Lineas(), l => (int)l!["NrTienda"]! == 2 && (string)l["Estado"]! != "Finalizado");
        menu.Find(".modal-confirmacion.mostrar .btn-confirmar").Click();

        // Reads the stub's data file, which the stub rewrites when a turno is started.
        menu.WaitForAssertion(() => Assert.All(servidor.Lineas().Where(l => (int)l!["NrTienda"]! == 2), l => Assert.Equal("Finalizado", (string)l!["Estado"]!)), Espera);
        // Lines of local 1 keep their "Nueva" state.
        Assert.Contains(servidor.Lineas(), l => (int)l!["NrTienda"]! == 1 && (string)l["Estado"]! == "Nueva");
    }

    [Fact]
    public void El_menu_abre_Configuracion_y_Registro_y_Cerrar_pregunta_antes_de_cerrar_la_app()
    {
        var closer = new AppCloserPrueba();
        using var ctx = ContextoApp(closer);
        // bunit's NavigationManager records the target URI without loading a page.
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var menu = ctx.Render<NavMenu>();

        AbrirMenu(menu, "Configuración");
        Assert.EndsWith("/configuracion", nav.Uri);
        AbrirMenu(menu, "Registro");
        Assert.EndsWith("/registro", nav.Uri);

        // Cerrar only asks; the app must still be open here.
        AbrirMenu(menu, "Cerrar");
        Assert.False(closer.Cerrada);
        menu.Find(".modal-confirmacion.mostrar .btn-confirmar").Click();
        Assert.True(closer.Cerrada);
    }

    [Fact]
    public void Configuracion_guarda_colores_umbrales_y_monitor_y_Restablecer_vuelve_a_los_de_fabrica()
    {
        // No server is needed because everything here is device settings.
        using var ctx = ContextoApp();
        var estado = ctx.Services.GetRequiredService<IEstadoGlobalService>();
        var cut = ctx.Render<Configuracion>();

        // The first colour field is expected to be the green one, which the assertion reads as
        // ColorVerde.
        cut.Find(".color-field input").Change("#00ffaa");
        cut.FindAll(".cfg-tab").First(t => t.TextContent.Contains("Umbrales")).Click();
        // The last button of the first stepper raises the green threshold from the factory 5 to 6.
        cut.Find(".umbral-row .stepper button:last-child").Click();
        cut.FindAll(".cfg-tab").First(t => t.TextContent.Contains("Monitor")).Click();
        // On the Monitor tab, the same button raises the monitor number to 2.
        cut.Find(".umbral-row .stepper button:last-child").Click();
        cut.Find(".action-bar .btn.primary").Click();

        Assert.Equal(("#00ffaa", 6), (estado.ConfigColores.ColorVerde, estado.ConfigColores.UmbralVerdeMin));
        Assert.Equal(2, estado.ObtenerNumeroMonitor());
        // A new ConfiguracionService reads from the device folder, so this proves the colour was
        // saved to disk as well as kept in memory.
        Assert.Equal("#00ffaa", new ConfiguracionService().Cargar().ColorVerde);

        // Lo tecleado no pasa por los botones: Guardar aplica Verde >= 0 y Amarillo >= Verde
        cut.FindAll(".cfg-tab").First(t => t.TextContent.Contains("Umbrales")).Click();
        // Typed values go around the stepper limits: green 2 and yellow 1. On save, yellow is
        // raised to green, giving (2, 2).
        cut.FindAll(".umbral-row input")[0].Change("2");
        cut.FindAll(".umbral-row input")[1].Change("1");
        cut.Find(".action-bar .btn.primary").Click();
        Assert.Equal((2, 2), (estado.ConfigColores.UmbralVerdeMin, new ConfiguracionService().Cargar().UmbralAmarilloMin));
        // A negative green typed in is saved as 0.
        cut.FindAll(".umbral-row input")[0].Change("-3");
        cut.Find(".action-bar .btn.primary").Click();
        Assert.Equal(0, new ConfiguracionService().Cargar().UmbralVerdeMin);

        // The ghost button restores the factory values: "#28a745" and a green threshold of 5.
        cut.Find(".action-bar .btn.ghost").Click();
        Assert.Equal(("#28a745", 5), (estado.ConfigColores.ColorVerde, estado.ConfigColores.UmbralVerdeMin));
        Assert.Equal("#28a745", new ConfiguracionService().Cargar().ColorVerde);
    }

    [Fact]
    public void Configuracion_prueba_el_sonido_de_cada_fuente_por_el_altavoz()
    {
        // Puts a Campana.wav in Notifications under the device folder, so "Elegir sonido del
        // sistema" has an entry to list.
        var sonidos = Directory.CreateDirectory(Path.Combine(Carpeta, "Notifications")).FullName;
        File.WriteAllBytes(Path.Combine(sonidos, "Campana.wav"), new byte[] { 1, 2, 3 });
        var propio = Path.Combine(Carpeta, "mi-aviso.wav");
        File.WriteAllBytes(propio, new byte[] { 4, 5, 6 });
        // The path the "Elegir archivo" button is expected to pick up. It is cleared in the
        // finally block so later tests never see it.
        Environment.SetEnvironmentVariable("MONITOR_FICHERO_ELEGIDO", propio);
        try
        {
            // Created before the context so that it captures every console line the page writes.
            using var altavoz = new Altavoz();
            using var ctx = ContextoApp();
            var cut = ctx.Render<Configuracion>();
            cut.FindAll(".cfg-tab").First(t => t.TextContent.Contains("Sonidos")).Click();

            cut.FindAll("button").First(b => b.TextContent == "Probar predeterminado").Click();
            cut.FindAll("label").First(l => l.TextContent.Contains("Elegir sonido del sistema")).QuerySelector("input")!.Change("SistemaElegir");
            Assert.Contains("Campana", cut.Find(".cfg-content select").TextContent);
            cut.FindAll("label").First(l => l.TextContent.Contains("Archivo personalizado")).QuerySelector("input")!.Change("ArchivoPersonalizado");
            cut.FindAll("button").First(b => b.TextContent == "Elegir archivo").Click();
            // Choosing a file is async, so this waits for the read-only field to show the chosen
            // path.
            cut.WaitForAssertion(() => Assert.EndsWith("mi-aviso.wav", cut.Find(".cfg-content input[readonly]").GetAttribute("value")));
            cut.FindAll("button").First(b => b.TextContent == "Probar").Click();
            cut.FindAll("label").First(l => l.TextContent.Contains("Cantar número de mesa y pedido")).QuerySelector("input")!.Change("mesa_pedido");
            cut.FindAll("button").First(b => b.TextContent == "Probar TTS").Click();

            // The chosen file is expected to be copied into AppData under the device folder, and
            // that copy is what gets played.
            var copia = Path.Combine(Carpeta, "AppData", "mi-aviso.wav");
            Assert.True(File.Exists(copia));
            // Exactly three output lines, in this order, one for each sound test.
            Assert.Equal(new[] { "🔔 Suena: Campana", $"🔔 Suena: mi-aviso ({copia})", "🗣 Voz: Mesa 5, pedido 23" }, altavoz.Lineas());
        }
        finally
        {
            Environment.SetEnvironmentVariable("MONITOR_FICHERO_ELEGIDO", null);
        }
    }

    [Fact]
    public void Registro_muestra_la_huella_estable_la_copia_y_rechaza_serie_o_clave_erroneas()
    {
        string huella;
        using (var ctx = ContextoApp())
        {
            var cut = ctx.Render<Registro>();
            huella = cut.WaitForElement(".form-control").GetAttribute("value")!;
            // The fingerprint is 16 upper-case hex characters.
            Assert.Matches("^[0-9A-F]{16}$", huella);
            Assert.Contains("Estado: Sin Registrar", cut.Markup);
            Assert.DoesNotContain("Desinstalar licencia", cut.Markup);

            // FindAll returns elements in document order, so containers come before their
            // children; Last picks the innermost element holding the message.
            string Mensaje() => cut.FindAll("p, div").Last(e => e.TextContent.Contains("serie") || e.TextContent.Contains("lave") || e.TextContent.Contains("portapapeles")).TextContent.Trim();
            var campos = cut.FindAll(".form-control");
            cut.FindAll(".action-btn").First(b => b.TextContent.Contains("Copiar")).Click();
            // The copy button must put the exact fingerprint on the MAUI clipboard.
            Assert.Equal(huella, Clipboard.GetTextAsync().Result);
            Assert.Equal("Huella copiada al portapapeles.", Mensaje());

            // Validation order: serial length (10 characters) first, then a missing key, then a
            // key that does not verify.
            cut.FindAll(".form-control")[1].Change("ABC12");
            cut.FindAll(".action-btn").First(b => b.TextContent.Contains("Validar")).Click();
            Assert.Equal("El Nº de serie debe tener 10 caracteres.", Mensaje());
            cut.FindAll(".form-control")[1].Change("ABCDE12345");
            cut.FindAll(".action-btn").First(b => b.TextContent.Contains("Validar")).Click();
            Assert.Equal("Introduce la clave de activación.", Mensaje());
            cut.FindAll(".form-control")[2].Change("1111 2222 3333 4444 5555");
            cut.FindAll(".action-btn").First(b => b.TextContent.Contains("Validar")).Click();
            Assert.Equal("❌ Clave inválida. Verifica Nº de serie, huella y clave.", Mensaje());
        }

        using var reinicio = ContextoApp();
        // The fingerprint is the same after a restart on the same device.
        Assert.Equal(huella, reinicio.Render<Registro>().WaitForElement(".form-control").GetAttribute("value"));
    }

    [Fact]
    public void Registro_comparte_el_log_de_errores_y_sin_activacion_no_desinstala()
    {
        using var altavoz = new Altavoz();
        using var ctx = ContextoApp();
        var cut = ctx.Render<Registro>();
        cut.WaitForElement(".form-control");

        cut.FindAll(".action-btn").First(b => b.TextContent.Contains("Enviar log")).Click();
        // The shared item is expected to have this title and to point at an error.log file.
        Assert.Contains(altavoz.Lineas(), l => l.StartsWith("📤 Compartido: Log de Monitor Cocina 7 →") && l.EndsWith("error.log"));

        var registro = ctx.Services.GetRequiredService<IRegistroService>();
        // Arguments are the serial, the fingerprint and the platform. With no activation
        // installed, uninstall fails with a message and no change.
        var (ok, _, mensaje) = registro.DesinstalarAsync("ABCDE12345", "0123456789ABCDEF", "ANDROID").Result;
        Assert.False(ok);
        Assert.Equal("No existe una activación instalada para ese Nº de serie y plataforma.", mensaje);
    }
}
