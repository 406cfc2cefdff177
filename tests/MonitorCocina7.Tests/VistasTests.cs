/*
 * Exercises Home and its panel views against the stub server process, which reads its data file on
 * every request. Tests change that file while a view is rendered to stand in for new orders or
 * table moves, then wait for the view, the notices or the console lines from Altavoz. A tap in a
 * view is checked by reading the resulting state back from the stub's file. Every line-level check
 * goes through the Estado helper, keyed by tienda, pedido and línea.
 */
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Components.Pages;
using MonitorCocina7.Services;
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Tests;

/// <summary>La pantalla del monitor (Home y sus vistas) contra el servidor de pedidos sustituto.</summary>
public class VistasTests : PruebaConDispositivo
{
    /// <summary>
    /// Upper bound for waits that span server requests; each wait ends as soon as its assertion
    /// passes.
    /// </summary>
    private static readonly TimeSpan Espera = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Reads one line's state from the stub's data file. Single throws if the key is missing or
    /// appears twice, so a typo fails loudly.
    /// </summary>
    private static string Estado(ServidorPedidosPrueba s, int tienda, int pedido, int linea)
        => (string)s.Lineas().Single(l => (int)l!["NrTienda"]! == tienda && (int)l["NrPedido"]! == pedido && (int)l["Linea"]! == linea)!["Estado"]!;

    /// <summary>
    /// A "Nueva" line for local 1 whose Cocina starts with '1', so the stub returns it to monitor
    /// 1. Fecha uses yyyy-MM-dd, the format the stub compares when a date is given.
    /// </summary>
    private static JsonObject LineaNueva(int pedido, int mesa, int linea = 1, string nombre = "TORTILLA") => new()
    {
        ["NrTienda"] = 1, ["NrPedido"] = pedido, ["Linea"] = linea, ["NrMesa"] = mesa, ["Nombre"] = nombre, ["Tipo"] = "P",
        ["Cantidad"] = 1, ["Grupo"] = 1, ["NombreGrupo"] = "ENTRANTES", ["Cocina"] = "1000000000",
        ["Fecha"] = DateTime.Now.ToString("yyyy-MM-dd"), ["Hora"] = DateTime.Now.ToString("HH:mm:ss"), ["Estado"] = "Nueva"
    };

    /// <summary>
    /// The stub reads the file on every request, so the next request from the app sees the added
    /// order.
    /// </summary>
    private static void NuevoPedido(ServidorPedidosPrueba s, int pedido, int mesa)
        => s.Editar(lineas => lineas.Add(LineaNueva(pedido, mesa)));

    /// <summary>
    /// Changes NrMesa on every line of the pedido, which the app should report as a table change.
    /// </summary>
    private static void MoverPedido(ServidorPedidosPrueba s, int pedido, int mesa)
        => s.Editar(lineas => { foreach (var l in lineas.Where(l => (int)l!["NrPedido"]! == pedido)) l!["NrMesa"] = mesa; });

    [Fact]
    public void Cabecera_usa_los_colores_y_el_numero_de_monitor_y_el_tema_oscuro_sobrevive_al_reinicio()
    {
        using var servidor = new ServidorPedidosPrueba();
        using (var ctx = ContextoApp())
        {
            Configurar(ctx, servidor, monitor: 3);
            // Only ColorVerde is set; the other settings keep the DTO's defaults.
            ctx.Services.GetRequiredService<IEstadoGlobalService>().EstablecerConfigColores(new ConfiguracionMonitorDTO { ColorVerde = "#00ffaa" });
            var home = ctx.Render<Home>();

            Assert.Equal("Monitor Cocina 3", home.Find(".titulo-monitor").TextContent);
            Assert.Equal("background:#00ffaa", home.Find(".legend-dot").GetAttribute("style"));
            // Pulsar finds and clicks on the renderer thread, so a refresh from polling cannot
            // replace the element between the two steps.
            home.Pulsar(c => c.Find(".theme-toggle"));
            Assert.Contains("theme-dark", home.Find(".container").ClassName);
        }

        using var reinicio = ContextoApp();
        var tema = reinicio.Services.GetRequiredService<IThemeService>();
        // A fresh context must load the dark theme saved by the toggle above.
        tema.LoadInitial();
        Assert.True(tema.IsDark);
    }

    [Fact]
    public void Mesas_muestra_el_local_y_la_cocina_en_orden_con_limite_demo_y_tocar_alterna_Procesando_y_Sigue()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var cut = ctx.Render<MesasIzquierdaPendientes>(ps => ps.Add(p => p.OrdenSeleccionado, "Descendente"));

        // Descending order puts "Barra" after the numbered tables.
        cut.WaitForAssertion(() => Assert.Equal(
            new[] { "Mesa 12", "Mesa 9", "Mesa 7", "Mesa 3", "Barra" },
            cut.FindAll(".cabecera-grupo th.nombreProducto").Select(t => t.TextContent.Trim())), Espera);
        Assert.DoesNotContain("PIZZA", cut.Markup);          // local 2
        Assert.DoesNotContain("TARTA DE QUESO", cut.Markup); // solo cocina 2
        Assert.DoesNotContain("CROQUETAS", cut.Markup);      // 3.ª línea de la mesa 3: modo demo, 2 por mesa

        // The first tap on a line sets it to Procesando on the server, and a second tap sets it to
        // Sigue.
        cut.Pulsar(c => c.FindAll("tr").First(tr => tr.TextContent.Contains("ENSALADA MIXTA")));
        cut.WaitForAssertion(() => Assert.Equal("Procesando", Estado(servidor, 1, 101, 1)), Espera);
        cut.Pulsar(c => c.FindAll("tr").First(tr => tr.TextContent.Contains("ENSALADA MIXTA")));
        cut.WaitForAssertion(() => Assert.Equal("Sigue", Estado(servidor, 1, 101, 1)), Espera);
    }

    [Fact]
    public void Pasar_la_mesa_al_siguiente_estado_pregunta_y_lleva_Procesando_a_Elaborado_y_lo_demas_a_Procesando()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var cut = ctx.Render<MesasIzquierdaPendientes>();
        cut.WaitForElement(".cabecera-grupo", Espera);

        // The header button of the Mesa 7 group asks before changing anything.
        cut.Pulsar(c => c.FindAll(".cabecera-grupo").First(x => x.TextContent.Contains("Mesa 7")).QuerySelector("button")!);
        Assert.Equal("Procesando", Estado(servidor, 1, 102, 1)); // aún sin cambiar: primero pregunta
        Assert.Contains("2 producto(s) al siguiente estado en Mesa 7", cut.Find(".modal-confirmacion.mostrar .modal-mensaje").TextContent);
        cut.Pulsar(c => c.Find(".modal-confirmacion.mostrar .btn-confirmar"));

        // Procesando goes to Elaborado, and the other line of the table goes to Procesando.
        cut.WaitForAssertion(() => Assert.Equal(("Elaborado", "Procesando"), (Estado(servidor, 1, 102, 1), Estado(servidor, 1, 102, 2))), Espera);
    }

    [Fact]
    public void Un_pedido_nuevo_se_anuncia_una_sola_vez_con_la_voz_elegida()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        // Announces by table number with text-to-speech, so each announcement is one console line
        // starting with the speech mark.
        ctx.Services.GetRequiredService<IEstadoGlobalService>()
           .EstablecerConfigColores(new ConfiguracionMonitorDTO { ModoSonido = "mesa", Fuente = FuenteSonido.TTS });
        using var altavoz = new Altavoz();
        var cut = ctx.Render<MesasIzquierdaPendientes>();
        cut.WaitForElement(".cabecera-grupo", Espera);

        NuevoPedido(servidor, 300, 15);
        cut.WaitForAssertion(() => Assert.Contains("🗣 Voz: Pedido de la mesa 15.", altavoz.Lineas()), Espera);
        // Leaves time for at least one more request, so a repeated announcement would show up in
        // the check below.
        Thread.Sleep(TimeSpan.FromSeconds(4)); // otra lectura del servidor

        Assert.Equal(new[] { "🗣 Voz: Pedido de la mesa 15." }, altavoz.Lineas().Where(l => l.StartsWith("🗣")));
    }

    [Fact]
    public void Un_cambio_de_mesa_suena_y_se_notifica()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var avisos = new List<string>();
        ctx.Services.GetRequiredService<IEstadoGlobalService>().OnNotificar += (m, _) => avisos.Add(m);
        using var altavoz = new Altavoz();
        var cut = ctx.Render<MesasIzquierdaPendientes>();
        cut.WaitForElement(".cabecera-grupo", Espera);

        // Pedido 106 moves from mesa 9 to mesa 20.
        MoverPedido(servidor, 106, 20);

        cut.WaitForAssertion(() => Assert.Contains("🔄 El pedido de la mesa 9 pasa a la mesa 20", avisos), Espera);
        Assert.Contains(altavoz.Lineas(), l => l.StartsWith("🔔 Suena"));

        // Otro pedido que pasa entre las mismas mesas también se avisa
        NuevoPedido(servidor, 301, 9);
        // Waits until the app has seen pedido 301 at mesa 9. Moving it earlier would make it first
        // appear at mesa 20, with no change to report.
        cut.WaitForAssertion(() => Assert.Contains("TORTILLA", cut.Markup), Espera);
        MoverPedido(servidor, 301, 20);
        // Both moves produce the same text, so the count must reach 2.
        cut.WaitForAssertion(() => Assert.Equal(2, avisos.Count(a => a == "🔄 El pedido de la mesa 9 pasa a la mesa 20")), Espera);
    }

    [Theory]
    [InlineData(typeof(MesasIzquierdaPendientes))]
    [InlineData(typeof(PedidosIzquierdaPendientes))]
    [InlineData(typeof(PlatosIzquierdaPendientes))]
    [InlineData(typeof(GruposIzquierdaPendientes))]
    [InlineData(typeof(Comandas))]
    public void Si_el_sonido_falla_se_avisa_del_error_y_la_vista_sigue(Type vista)
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var estado = ctx.Services.GetRequiredService<IEstadoGlobalService>();
        // El sonido propio elegido ya no está en el dispositivo
        estado.EstablecerConfigColores(new ConfiguracionMonitorDTO { Fuente = FuenteSonido.ArchivoPersonalizado, CustomSoundPath = Path.Combine(Carpeta, "borrado.mp3") });
        var avisos = new List<string>();
        estado.OnNotificar += (m, _) => avisos.Add(m);
        // Renders the component given by the theory's Type through a render fragment.
        var cut = ctx.Render(b => { b.OpenComponent(0, vista); b.CloseComponent(); });
        cut.WaitForAssertion(() => Assert.Contains("ENSALADA MIXTA", cut.Markup), Espera);

        NuevoPedido(servidor, 300, 15);
        // A new order must produce an error notice rather than stop the view.
        cut.WaitForAssertion(() => Assert.Contains(avisos, a => a.StartsWith("❌ Error al anunciar el pedido: setDataSource failed")), Espera);
        MoverPedido(servidor, 106, 20);
        cut.WaitForAssertion(() => Assert.Contains("🔄 El pedido de la mesa 9 pasa a la mesa 20", avisos), Espera);
        // After the failed order sound, the table move is still reported, along with its own sound
        // error.
        Assert.Contains(avisos, a => a.StartsWith("❌ Error al anunciar el cambio de mesa: setDataSource failed"));
    }

    [Fact]
    public void Una_vista_cerrada_durante_su_primera_carga_no_sigue_anunciando()
    {
        using var ctx = ContextoApp();
        // Resolves HttpClient before saving the URL, in the same order Configurar uses.
        ctx.Services.GetRequiredService<HttpClient>();
        ctx.Services.GetRequiredService<IConfiguracionService>().GuardarConfiguracionAsync($"http://127.0.0.1:{ServidorPedidosPrueba.PuertoLibre()}/").Wait();
        using var altavoz = new Altavoz();
        ctx.Render<MesasIzquierdaPendientes>();
        // The view is disposed while its first load is still retrying against a port with no
        // listener.
        ctx.DisposeComponentsAsync().GetAwaiter().GetResult();
        Thread.Sleep(TimeSpan.FromSeconds(5)); // la primera carga acaba tras sus tres intentos

        // Applies a snapshot directly to the service; a view that was disposed must not react to
        // it.
        ctx.Services.GetRequiredService<IEstadoGlobalService>().AplicarSnapshot(new()
        {
            new MonitorCocinaDTO { NrPedido = 300, Linea = 1, NrMesa = 15, Nombre = "TORTILLA", Tipo = "P", Cantidad = 1, Estado = "Nueva" }
        });
        Assert.DoesNotContain(altavoz.Lineas(), l => l.StartsWith("🔔"));
    }

    [Fact]
    public void Comandas_ocupa_los_dos_paneles_una_tarjeta_por_pedido_y_vuelve_a_las_vistas()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var estado = ctx.Services.GetRequiredService<IEstadoGlobalService>();
        estado.EstablecerConfigColores(new ConfiguracionMonitorDTO { ModoSonido = "mesa", Fuente = FuenteSonido.TTS });
        var avisos = new List<string>();
        estado.OnNotificar += (m, _) => avisos.Add(m);
        using var altavoz = new Altavoz();
        var home = ctx.Render<Home>();

        // In demo mode, four comanda tables and no right panel.
        home.WaitForAssertion(() => Assert.Equal(4, home.FindAll(".contenedor-tablas table").Count), Espera); // demo: 4 comandas
        Assert.Empty(home.FindAll(".principalDerecha"));
        home.Pulsar(c => c.FindAll(".contenedor-tablas tr").First(tr => tr.TextContent.Contains("CROQUETAS")));
        home.WaitForAssertion(() => Assert.Equal("Procesando", Estado(servidor, 1, 101, 3)), Espera);

        // Cambio de mesa: la línea "CAMBIO MESA" no se pinta ni se anuncia como pedido nuevo
        servidor.Editar(lineas =>
        {
            foreach (var l in lineas.Where(l => (int)l!["NrPedido"]! == 103)) l!["NrMesa"] = 14;
            lineas.Add(LineaNueva(103, 14, linea: 3, nombre: "CAMBIO MESA 12 A MESA 14"));
        });
        home.WaitForAssertion(() => Assert.Contains("🔄 El pedido de la mesa 12 pasa a la mesa 14", avisos), Espera);
        // Exactly one spoken line, for the move; the added line is not announced as a new order.
        Assert.Equal(new[] { "🗣 Voz: Atención. El pedido de la mesa 12 pasa a la mesa 14." }, altavoz.Lineas().Where(l => l.StartsWith("🗣")));
        Assert.DoesNotContain("CAMBIO MESA", home.Markup);

        home.Pulsar(c => c.Find(".comandas-wrapper .action-btn"));
        // Choosing another view from Comandas brings back the two panels.
        home.Pulsar(c => c.FindAll(".opcion-caja").First(o => o.TextContent.Contains("Pedidos Agrupados")));
        home.WaitForAssertion(() => Assert.Equal(2, home.FindAll(".principalIzquierda, .principalDerecha").Count));
        Assert.False(ctx.Services.GetRequiredService<IEstadoGlobalService>().LastComandasActiva);
    }

    [Fact]
    public void Elaborados_muestra_lo_elaborado_y_Completo_pide_la_fecha_y_muestra_ese_dia_en_todos_los_estados()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        // Two panels instead of Comandas, so the right panel exists.
        ctx.Services.GetRequiredService<IEstadoGlobalService>().LastComandasActiva = false;
        var home = ctx.Render<Home>();
        string Derecha() => home.Find(".principalDerecha .grupos").TextContent;

        home.WaitForAssertion(() => Assert.Contains("PAELLA VALENCIANA", Derecha()), Espera);
        // Before any filter is chosen, the right panel shows elaborated lines only.
        Assert.DoesNotContain("HAMBURGUESA", Derecha());

        home.Pulsar(c => c.FindAll(".principalDerecha nav.menuAscIzq button")[1]);
        home.Pulsar(c => c.FindAll(".dropdown-content button").First(b => b.TextContent == "Completo"));
        // The second quick button is expected to select yesterday.
        home.Pulsar(c => c.FindAll(".fecha-modal .quick-btn")[1]); // Ayer
        home.Pulsar(c => c.Find(".fecha-modal .btn-primario"));
        // Given a date, the stub returns every line of that day in any state, so the Finalizado
        // line from yesterday appears.
        home.WaitForAssertion(() => Assert.Contains("TARTA DE QUESO", Derecha()), Espera); // Finalizado, de ayer
        Assert.DoesNotContain("PAELLA VALENCIANA", Derecha());

        home.Pulsar(c => c.FindAll(".principalDerecha nav.menuAscIzq button")[1]);
        home.Pulsar(c => c.FindAll(".dropdown-content button").First(b => b.TextContent == "Ocupadas"));
        // Switching the filter to "Ocupadas" brings back the live elaborated line.
        home.WaitForAssertion(() => Assert.Contains("PAELLA VALENCIANA", Derecha()), Espera);
    }

    [Fact]
    public void Devolver_un_elaborado_pregunta_y_lo_deja_en_Sigue_en_el_servidor()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var cut = ctx.Render<GruposDerechaElaborados>();
        cut.WaitForAssertion(() => Assert.Contains("CALAMARES", cut.Markup), Espera);

        // The button in the CALAMARES row returns the line, after a confirmation.
        cut.Pulsar(c => c.FindAll("tr").First(tr => tr.TextContent.Contains("CALAMARES")).QuerySelector("button")!);
        cut.Pulsar(c => c.Find(".modal-confirmacion.mostrar .btn-confirmar"));

        cut.WaitForAssertion(() => Assert.Equal("Sigue", Estado(servidor, 1, 104, 2)), Espera);
    }

    [Fact]
    public void Pendientes_derecha_muestra_lo_pendiente_de_la_cocina_sin_lo_elaborado()
    {
        using var servidor = new ServidorPedidosPrueba();
        using var ctx = ContextoApp();
        Configurar(ctx, servidor);
        var cut = ctx.Render<PedidosDerechaPendientes>();

        cut.WaitForAssertion(() => Assert.Contains("MERLUZA A LA ROMANA", cut.Markup), Espera);
        Assert.DoesNotContain("PAELLA VALENCIANA", cut.Markup);
        Assert.DoesNotContain("CAMBIO MESA", cut.Markup);
    }

    [Fact]
    public void Las_vistas_orden_y_filtro_elegidos_vuelven_tras_reiniciar()
    {
        using var servidor = new ServidorPedidosPrueba();
        using (var ctx = ContextoApp())
        {
            Configurar(ctx, servidor);
            ctx.Services.GetRequiredService<IEstadoGlobalService>().LastComandasActiva = false;
            var home = ctx.Render<Home>();
            // Chooses Mesas Agrupadas for the right panel, descending order on the left, and the
            // Pendientes filter on the right.
            home.Pulsar(c => c.Find(".principalDerecha .action-btn"));
            home.Pulsar(c => c.FindAll(".opcion-caja").First(o => o.TextContent.Contains("Mesas Agrupadas")));
            home.Pulsar(c => c.Find(".principalIzquierda nav.menuAscIzq button"));
            home.Pulsar(c => c.FindAll(".dropdown-content button").First(b => b.TextContent == "Descendente"));
            home.Pulsar(c => c.FindAll(".principalDerecha nav.menuAscIzq button")[2]);
            home.Pulsar(c => c.FindAll(".dropdown-content button").First(b => b.TextContent == "Pendientes"));
        }

        using var reinicio = ContextoApp();
        var tras = reinicio.Render<Home>();
        // FindComponent throws if the component is absent, so this checks that the right panel's
        // view was restored.
        tras.FindComponent<MesasDerechaPendientes>();
        Assert.Equal("Descendente", tras.FindComponent<MesasIzquierdaPendientes>().Instance.OrdenSeleccionado);
    }

    [Fact]
    public void Una_notificacion_aparece_y_se_va_sola()
    {
        using var ctx = ContextoApp();
        var cut = ctx.Render<Notificacion>();

        // Notificar is called on the renderer thread so the component can re-render.
        cut.InvokeAsync(() => ctx.Services.GetRequiredService<IEstadoGlobalService>().Notificar("Hola cocina", "success"));

        cut.WaitForAssertion(() => Assert.Equal("snackbar success", cut.Find("div").ClassName));
        Assert.Equal("Hola cocina", cut.Find(".snackbar").TextContent);
        // The snackbar removes itself within eight seconds.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".snackbar")), TimeSpan.FromSeconds(8));
    }
}
