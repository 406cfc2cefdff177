/*
 * Shows the pending kitchen orders for one monitor as a table grouped by product group, and
 * reloads them from the monitor service once per second. OnInitializedAsync loads the orders once,
 * then starts a background loop that reloads them and re-renders on the renderer's context. The
 * shared pedidos list is the only data that loading and rendering exchange. On every render,
 * BuildRenderTree filters that list, sorts it, groups it and emits the rows from scratch.
 * DisposeAsync cancels the shared token, which ends the loop, and in demo mode only a few products
 * per group are shown.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Pages
{
    public class GruposDerechaPendientes : ComponentBase, IAsyncDisposable
    {

        /// <summary>
        /// Replaced as a whole by each successful load, so a render never sees a half-updated list;
        /// it starts empty, not null.
        /// </summary>
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Rendered only while datosCargados is false, so in practice only its initial loading text
        /// is ever shown.
        /// </summary>
        private string error = "Cargando pedidos...";
        /// <summary>
        /// Starts null, so the first OnParametersSet always differs from OrdenSeleccionado and
        /// sends a notification.
        /// </summary>
        private string ordenAnterior;
        /// <summary>
        /// Shared by the polling loop, the Task.Run call and the check after the first load;
        /// cancelled and disposed only in DisposeAsync.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// Set to true after the first successful load and never reset, so later failed loads keep
        /// showing the previous list instead of the loading row.
        /// </summary>
        private bool datosCargados = false;
        /// <summary>
        /// Created only after the first load finishes, so it stays null if the component is
        /// disposed before that; hence the null-conditional call in DisposeAsync.
        /// </summary>
        private PeriodicTimer _pollTimer;

        /// <summary>
        /// Pasa por parámetro si se quiere organizar por nombre de grupo de productos por orden ascendente o descendente.
        /// Ascendente será por default.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";


        /// <summary>
        /// Read on each render; IsDark adds the is-dark class to the wrapper, which switches on the
        /// dark rules in the style block below.
        /// </summary>
        [Inject] private IThemeService ThemeService { get; set; } = default!;



        /// <summary>
        /// Filtering, sorting and grouping all run on every render, including the one after each
        /// one-second poll, so they always reflect the current pedidos.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // ===== NO CAMBIAR ESTA LÓGICA: ordenado, filtrado y agrupado =====
            var listaFiltradaYOrdenada = pedidos?
                .Where(p => p is not null &&
                            (p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true) &&
                            (p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true) &&
                            (
                             (p.Estado?.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) ?? false) ||
                             (p.Estado?.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase) ?? false) ||
                             (p.Estado?.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) ?? false) ||
                             (p.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) ?? false))
                             );

            // The comparison is exact and case-sensitive; any value other than these two leaves
            // the filtered items in their loaded order.
            if (OrdenSeleccionado == "Ascendente")
                listaFiltradaYOrdenada = listaFiltradaYOrdenada?.OrderBy(p => p.NombreGrupo);

            else if (OrdenSeleccionado == "Descendente")
                listaFiltradaYOrdenada = listaFiltradaYOrdenada?.OrderByDescending(p => p.NombreGrupo);

            // Caps the products rendered per group when demo mode is on, and is also printed in
            // the demo warning row.
            const int limiteDemo = 2; //Esta reglas se usa en el modo DEMO.

            // GroupBy keeps groups in the order their first item appears, so the group order
            // follows the NombreGrupo sort above.
            var gruposConPedidosPorMesaYPedido = listaFiltradaYOrdenada?
                .GroupBy(p => p.NombreGrupo)
                .Select(grupo =>
                {
                    // The counter is captured by the inner Select and grows as ToList enumerates
                    // the table/order subgroups in turn, so the cap applies to the whole group.
                    // Example: with a limit of 2 and a first subgroup of 3 lines, Take(2) sets the
                    // counter to 2, and every later subgroup gets Take(0) and is dropped by the
                    // Where below.
                    int contadorGrupo = 0;

                    var productos = grupo
                        .GroupBy(p => new { p.NrMesa, p.NrPedido })
                        .OrderBy(g => g.Key.NrMesa)
                        .ThenBy(g => g.Key.NrPedido)
                        .Select(g =>
                        {
                            // Lines inside one table/order pair are shown in their Linea order.
                            var productosOrdenados = g.OrderBy(x => x.Linea).ToList();

                            if (EstadoGlobalService.EsDemo)
                            {
                                int restante = Math.Max(0, limiteDemo - contadorGrupo);
                                var productosDemo = productosOrdenados.Take(restante).ToList();
                                contadorGrupo += productosDemo.Count;
                                return (NrMesa: g.Key.NrMesa, NrPedido: g.Key.NrPedido, Productos: productosDemo);
                            }
                            else
                            {
                                return (NrMesa: g.Key.NrMesa, NrPedido: g.Key.NrPedido, Productos: productosOrdenados);
                            }
                        })
                        .Where(x => x.Productos.Any())
                        .ToList();

                    // Groups whose subgroups all came out empty are removed by the next Where, so
                    // no empty group header is rendered.
                    return (GrupoNombre: grupo.Key, PedidosPorMesaYPedido: productos);
                })
                .Where(gr => gr.PedidosPorMesaYPedido.Any())
                .ToList();

            // The sequence numbers are fixed literals because Blazor's diff matches elements
            // across renders by them; they must stay constant per call site.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : ""));
            // A fixed id is needed because both the style block and the JS call in
            // OnAfterRenderAsync target #mc-simple-wrapper.
            builder.AddAttribute(2, "id", "mc-simple-wrapper"); // ← clave: NO IDs dinámicos

            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");

            // The column widths set in the CSS below (col-mesa, col-unidades and so on) attach to
            // these col classes, so renaming one needs the matching rule changed too.
            builder.AddMarkupContent(5, @"<colgroup><col class=""col-mesa"">
            <col class=""col-unidades"">
            <col class=""col-nombre"">
            <col class=""col-hora"">
            <col class=""col-cliente""></colgroup>");

            // Before the first successful load, a single full-width row shows the status text.
            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "5");
                builder.AddContent(9, error);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (gruposConPedidosPorMesaYPedido is not null && gruposConPedidosPorMesaYPedido.Any())
            {
                foreach (var grupo in gruposConPedidosPorMesaYPedido)
                {
                    // In demo mode the warning row is repeated above every group header.
                    if (EstadoGlobalService.EsDemo)
                    {
                        builder.OpenElement(10, "tr");
                        builder.OpenElement(11, "td");
                        builder.AddAttribute(12, "colspan", "6");
                        builder.AddAttribute(13, "class", "demo-warning");
                        builder.AddMarkupContent(14, @"
                             ⚠️ Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(15, limiteDemo);
                        builder.AddMarkupContent(16, @" productos de cada grupo.
                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(17, "tr");
                    builder.AddAttribute(18, "class", "cabecera-grupo");
                    builder.OpenElement(19, "th");
                    builder.AddAttribute(20, "colspan", "5");
                    builder.AddContent(21, grupo.GrupoNombre);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Each product still prints its own NrMesa below, so every row is read on its
                    // own even inside its table/order subgroup.
                    foreach (var (nrMesa, nrPedido, productos) in grupo.PedidosPorMesaYPedido)
                    {
                        foreach (var producto in productos)
                        {
                            builder.OpenElement(22, "tr");
                            builder.OpenElement(23, "td");
                            builder.AddAttribute(24, "class", "mesa");
                            // A table number of 0 is shown as "Barra" instead of a table label.
                            builder.AddContent(25, producto.NrMesa == 0 ? "Barra" : $"Mesa : {producto.NrMesa}");
                            builder.CloseElement();

                            builder.AddMarkupContent(26, @"
                            ");
                            builder.OpenElement(27, "td");
                            builder.AddAttribute(28, "class", "unidades");
                            builder.AddContent(29, "x ");
                            builder.AddContent(30, producto.Cantidad);
                            builder.CloseElement();

                            builder.AddMarkupContent(31, @"
                            ");
                            builder.OpenElement(32, "td");
                            builder.AddAttribute(33, "class", "nombreProducto");
                            builder.AddContent(34, producto.Nombre);
                            builder.CloseElement();

                            builder.AddMarkupContent(35, @"
                            ");
                            builder.OpenElement(36, "td");
                            builder.AddAttribute(37, "class", "hora");
                            builder.AddContent(38, producto.Hora);
                            builder.CloseElement();

                            builder.AddMarkupContent(39, @"
                            ");
                            builder.OpenElement(40, "td");
                            builder.AddAttribute(41, "class", "cliente");
                            builder.AddContent(42, producto.NombreCajero);
                            builder.CloseElement();

                            builder.CloseElement();
                        }
                    }
                }
            }
            else
            {
                // Reached only after data has loaded when nothing survives the state and name
                // filters or the demo cap.
                builder.AddMarkupContent(43, "<tr><td colspan=\"5\">No hay pedidos para hoy.</td></tr>");
            }

            builder.CloseElement(); // </table>
            builder.CloseElement(); // </div> wrapper
            builder.AddMarkupContent(44, "\r\n\r\n");
            // The style block is re-emitted with every render; its rules are scoped under
            // #mc-simple-wrapper, so they only affect this table.
            builder.AddMarkupContent(45, @"<style>
    /* ===== Wrapper con scroll/drag ===== */
    #mc-simple-wrapper {
        height: 100%;
        max-height: 100%;
        overflow-y: auto;
        overflow-x: hidden;
        overscroll-behavior: contain;
        -webkit-overflow-scrolling: touch;
        touch-action: pan-y;
        -webkit-tap-highlight-color: transparent;
        user-select: none;
        -webkit-user-select: none;
        cursor: grab;
        background: transparent;
    }

        #mc-simple-wrapper.dragging {
            cursor: grabbing;
        }

        /* ===== Tabla base (modo claro) ===== */
        #mc-simple-wrapper .tablaIzquierda {
            width: 100%;
            border-collapse: collapse;
            border-spacing: 0;
            table-layout: fixed;
        }

            #mc-simple-wrapper .tablaIzquierda th,
            #mc-simple-wrapper .tablaIzquierda td {
                box-sizing: border-box;
                padding: 12px 8px;
                white-space: nowrap;
                overflow: hidden;
                text-overflow: ellipsis;
                line-height: 1.0;
                text-align: left;
            }

        /* Cabecera de grupo (claro) */
        #mc-simple-wrapper .cabecera-grupo th {
            color: #f5f5f5;
            background: #333;
            font-weight: 700;
            text-align: left;
        }

        /* Anchos (5 cols) */
        #mc-simple-wrapper .tablaIzquierda col.col-mesa {
            width: 20%;
        }

        #mc-simple-wrapper .tablaIzquierda col.col-unidades {
            width: 10%;
        }

        #mc-simple-wrapper .tablaIzquierda col.col-nombre {
            width: 45%;
        }

        #mc-simple-wrapper .tablaIzquierda col.col-hora {
            width: 12%;
        }

        #mc-simple-wrapper .tablaIzquierda col.col-cliente {
            width: 20%;
        }

        /* Celdas (claro) */
        #mc-simple-wrapper .tablaIzquierda td {
            color: #000;
            border: none;
            cursor: pointer;
            background: transparent;
        }

            #mc-simple-wrapper .tablaIzquierda td.unidades {
                text-align: right;
            }

            /* (Opcional) permitir salto en camarero */
            #mc-simple-wrapper .tablaIzquierda td.cliente {
                white-space: normal;
                overflow: visible;
                text-overflow: unset;
            }

    /* ---------- Responsive ---------- */
    @media (max-width:840px) {
        #mc-simple-wrapper .tablaIzquierda col.col-nombre {
            width: 42%;
        }

        #mc-simple-wrapper .tablaIzquierda col.col-hora {
            width: 10%;
        }
    }

    @media (max-width:600px) {
        #mc-simple-wrapper .tablaIzquierda col.col-nombre {
            width: 40%;
        }
    }

   /* ===========================================================
   MODO OSCURO local (se activa con .is-dark en el wrapper)
   =========================================================== */
#mc-simple-wrapper.is-dark { background: transparent; }

#mc-simple-wrapper.is-dark .tablaIzquierda td {
  color: #e6e6e6;
  background: transparent;
  border-color: #2a2a2a;
}

/* Genérica para th en oscuro */
#mc-simple-wrapper.is-dark .tablaIzquierda th {
  background: #232323;
  color: #eaeaea;
  border-bottom: 1px solid #333;
}

/* Específica para la cabecera de grupo — va DESPUÉS para ganar la cascada */
#mc-simple-wrapper.is-dark .cabecera-grupo th {
  background: #111;
  color: #f2f2f2;
  border-bottom: 1px solid #222;
}

/* Separadores sutiles entre filas en oscuro */
#mc-simple-wrapper.is-dark .tablaIzquierda tr + tr td {
  box-shadow: inset 0 1px 0 rgba(255,255,255,.03);
}

</style>");
        }
        // === Inyectados ===
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Supplies the demo flag, the local and monitor numbers, the retry wrapper and the
        /// notifications used by this component.
        /// </summary>
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// The first load is awaited before the timer exists, so polling only starts once initial
        /// data (or a final failure) is in.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync();
            // If DisposeAsync ran during the first load, no timer or loop is started.
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // Ticks cannot overlap: the loop awaits each reload and render before waiting again,
            // and a PeriodicTimer merges ticks missed during a slow reload into one.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            // The task is not awaited; cancelling _cts makes WaitForNextTickAsync throw
            // OperationCanceledException, and disposing the timer can surface
            // ObjectDisposedException, both of which just end the loop.
            _ = Task.Run(async () =>
            {
                try
                {
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        // InvokeAsync runs the reload and the render on the component's
                        // synchronization context, so pedidos is never written from the thread
                        // pool while BuildRenderTree reads it.
                        await InvokeAsync(CargarPedidosAsync);
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);
        }

        /// <summary>
        /// Runs after every render, not only the first, so the script is called again after each
        /// one-second refresh.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-simple-wrapper");
        }

        /// <summary>
        /// A notification is sent only when the selected order actually changes, not on every
        /// parameter update.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($@"🍱 Orden por grupos de productos en {OrdenSeleccionado}", "info");
            }
        }

        private async Task CargarPedidosAsync()
        {
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // The call is wrapped with 3 attempts and a 1500 ms delay; with retries, a reload can
            // outlast the one-second tick, and the loop simply waits for it.
            var res = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor), // 👈 usa Services, no .Instancia
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            // On failure nothing here changes, so the last good list and its render stay in place.
            if (res.Success)
            {
                // A null value becomes an empty list; the name filter here is the same one
                // BuildRenderTree applies again.
                pedidos = (res.Valor ?? new())
                    .Where(p =>
                        (p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true) &&
                        (p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true))
                    .ToList();
                datosCargados = true;
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            }
        }

        /// <summary>
        /// Stops the polling loop when the component is removed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Cancelling first makes the pending WaitForNextTickAsync end the loop; disposing
                // the timer afterwards stops any further ticks.
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { /* ignorar */ }
            // Kept outside the try so the token source is disposed even if cancelling or disposing
            // the timer threw.
            _cts.Dispose();

            // Aunque no sea asíncrono, dejamos la tarea para mantener compatibilidad
            await Task.CompletedTask;

        }


    }
}
