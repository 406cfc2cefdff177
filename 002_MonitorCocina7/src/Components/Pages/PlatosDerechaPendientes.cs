/*
 * Shows a kitchen monitor's pending dishes as a two-column table of total quantity and product
 * name, reloading the orders every second. Each load drops table-change entries and replaces the
 * shared `pedidos` list, `datosCargados` and the status text. Each render then keeps only four
 * states, sorts by product code, groups by code and name, and caps the list at three products in
 * demo mode. `OnInitializedAsync` awaits one load before starting the background poll, and
 * `DisposeAsync` cancels the token that ends it.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using System.Timers;

namespace MonitorCocina7.Components.Pages
{
    public class PlatosDerechaPendientes : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Only "Ascendente" and "Descendente" sort; any other value leaves rows in the order the
        /// filter yields them.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";

        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// Replaced as a whole on each successful load; a failed load keeps the previous list on
        /// screen.
        /// </summary>
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Starts null, so the first `OnParametersSet` always sends a notification.
        /// </summary>
        private string? ordenAnterior;
        /// <summary>
        /// While false, the table shows only the status text in one spanning row.
        /// </summary>
        private bool datosCargados = false;


        /// <summary>
        /// Shown only before the first successful load, since that same load sets `datosCargados`
        /// to true.
        /// </summary>
        private string error = "Pedidos Cargados";
        /// <summary>
        /// Cancelled in `DisposeAsync`, which ends the pending `WaitForNextTickAsync` and with it
        /// the poll loop.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// Created only after the first load, so a component disposed during that load never starts
        /// polling.
        /// </summary>
        private PeriodicTimer? _pollTimer;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null `Estado` never matches; trimming and case-insensitive comparison make "
            // procesando " equal to "Procesando".
            static bool EstadoEs(MonitorCocinaDTO p, string valor) =>
                p.Estado?.Trim().Equals(valor, StringComparison.OrdinalIgnoreCase) ?? false;

            // Rows in any state other than these four are hidden, as are names containing either
            // table-change phrase.
            IEnumerable<MonitorCocinaDTO>? visibles = pedidos?
                .Where(p =>
                    p != null &&
                    p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true &&
                    p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                    (EstadoEs(p, "Nueva") ||
                     EstadoEs(p, "Procesando") ||
                     EstadoEs(p, "CONT.") ||
                     EstadoEs(p, "Sigue")));

            // Sorting happens before grouping because `GroupBy` emits groups in order of first
            // appearance, so the groups come out in product-code order.
            if (OrdenSeleccionado == "Ascendente")
            {
                visibles = visibles?.OrderBy(p => p.CodigoProducto);
            }
            else if (OrdenSeleccionado == "Descendente")
            {
                visibles = visibles?.OrderByDescending(p => p.CodigoProducto);
            }

            // The same value caps the list and appears in the warning text, so the two always
            // agree.
            int limiteDemo = 3;

            // The key includes `Nombre`, so one code with two names gives two rows. Example: code
            // 10 "Pollo" with quantities 2 and 3 becomes one row showing "x 5 Pollo".
            var productos = visibles?
                .GroupBy(p => new { p.CodigoProducto, p.Nombre })
                .Select(g => new
                {
                    Producto = g.Key,
                    TotalCantidad = g.Sum(p => p.Cantidad),
                    Pedidos = g.ToList(),
                    Mesas = g.Select(p => p.NrMesa).Distinct().OrderBy(m => m).ToList()
                })
                .ToList();

            // The cap applies after grouping, so demo mode shows three products, not three orders.
            if (EstadoGlobalService.EsDemo)
            {
                productos = productos?.Take(limiteDemo).ToList();
            }

            // Sequence numbers are literals tied to source position; Blazor's diff matches frames
            // by them, so they must not be computed or reused across branches.
            builder.OpenElement(0, "div");
            // A light theme leaves only a trailing space in the class; "is-dark" switches on the
            // dark rules in the style block.
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : null));
            builder.AddAttribute(2, "id", "mc-topproductos-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            builder.AddMarkupContent(5, "<colgroup><col class=\"col-unidades\">\r\n            <col class=\"col-nombre\"></colgroup>");

            // Three outcomes: no successful load yet, at least one product, or a successful load
            // with nothing left after filtering.
            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "2");
                builder.AddContent(9, error);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (productos != null && productos.Any())
            {
                foreach (var item in productos)
                {
                    // Only before the first product row, so the demo warning shows once.
                    if (EstadoGlobalService.EsDemo && item == productos[0])
                    {
                        builder.OpenElement(10, "tr");
                        builder.OpenElement(11, "td");
                        builder.AddAttribute(12, "colspan", "2");
                        builder.AddAttribute(13, "class", "demo-warning");
                        builder.AddMarkupContent(14, "\r\n                            ⚠\uFE0F Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(15, limiteDemo);
                        builder.AddMarkupContent(16, " productos.\r\n                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Each product is one row: the summed quantity after "x ", then the name.
                    builder.OpenElement(17, "tr");
                    builder.OpenElement(18, "td");
                    builder.AddAttribute(19, "class", "unidades");
                    builder.AddContent(20, "x ");
                    builder.AddContent(21, item.TotalCantidad);
                    builder.CloseElement();
                    builder.AddMarkupContent(22, "\r\n                    ");
                    builder.OpenElement(23, "td");
                    builder.AddAttribute(24, "class", "nombreProducto");
                    builder.AddContent(25, item.Producto.Nombre);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Also reached when the service returned a null list, because the load turns that
                // into an empty one.
                builder.AddMarkupContent(26, "<tr><td colspan=\"2\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n");
            // Every rule is keyed to the wrapper id set above, so it reaches only this table; the
            // dark rules depend on the "is-dark" class.
            builder.AddMarkupContent(28, "<style>\r\n/* ===== Wrapper con scroll/drag ===== */\r\n#mc-topproductos-wrapper {\r\n  height: 100%; max-height: 100%;\r\n  overflow-y: auto; overflow-x: hidden;\r\n  overscroll-behavior: contain;\r\n  -webkit-overflow-scrolling: touch;\r\n  touch-action: pan-y;\r\n  -webkit-tap-highlight-color: transparent;\r\n  user-select: none; -webkit-user-select: none;\r\n  cursor: grab; background: transparent;\r\n}\r\n#mc-topproductos-wrapper.dragging { cursor: grabbing; }\r\n\r\n/* ===== Tabla base ===== */\r\n#mc-topproductos-wrapper .tablaIzquierda {\r\n  width: 100%;\r\n  border-collapse: collapse;\r\n  table-layout: fixed;\r\n}\r\n#mc-topproductos-wrapper .tablaIzquierda td {\r\n  padding: 12px 8px;\r\n  text-align: left;\r\n  color: black;\r\n  overflow: hidden; text-overflow: ellipsis;\r\n  white-space: nowrap;\r\n  border: none;\r\n  cursor: pointer;\r\n  background: transparent;\r\n}\r\n\r\n/* Colgroup (2 columnas) */\r\n#mc-topproductos-wrapper .tablaIzquierda col.col-unidades { width: 22%; }\r\n#mc-topproductos-wrapper .tablaIzquierda col.col-nombre   { width: 78%; }\r\n\r\n/* Estilos de celdas */\r\n#mc-topproductos-wrapper .tablaIzquierda td.unidades {\r\n  text-align: right;\r\n  font-weight: 700;\r\n}\r\n#mc-topproductos-wrapper .tablaIzquierda td.nombreProducto {\r\n  padding-left: 10px;\r\n  font-weight: 700;\r\n}\r\n\r\n/* Hover suave */\r\n#mc-topproductos-wrapper .tablaIzquierda tr:hover td {\r\n  filter: brightness(0.98);\r\n}\r\n\r\n/* ===========================================================\r\n   MODO OSCURO local\r\n   =========================================================== */\r\n#mc-topproductos-wrapper.is-dark .tablaIzquierda td {\r\n  color: #ffffff;      /* fuente siempre blanca */\r\n}\r\n#mc-topproductos-wrapper.is-dark .tablaIzquierda tr:hover td {\r\n  filter: brightness(1.1); /* ligero brillo en hover para contraste */\r\n}\r\n\r\n/* Responsive */\r\n@media (max-width: 600px) {\r\n  #mc-topproductos-wrapper .tablaIzquierda col.col-unidades { width: 26%; }\r\n  #mc-topproductos-wrapper .tablaIzquierda col.col-nombre   { width: 74%; }\r\n}\r\n</style>");
        }

        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga
            // The loop awaits each load and render before it waits for the next tick, so loads
            // never overlap even when retries outlast the one-second period.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            // The task is discarded; it ends when cancellation or disposal makes the wait throw,
            // and both exceptions are swallowed below.
            _ = Task.Run(async () =>
            {
                try
                {
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        // The poll runs off the renderer's context, so the load and the re-render
                        // must be marshalled with InvokeAsync.
                        await InvokeAsync(CargarPedidosAsync);
                        // A render has to be requested explicitly because this loop is not a
                        // Blazor event handler, which would trigger one on its own.
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);

        }

        /// <summary>
        /// `firstRender` is not checked, so the script call runs after every render, once per
        /// second while polling.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
           
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-topproductos-wrapper");
        }

        protected override void OnParametersSet()
        {
            // This notifies only on a change of sort value, so repeated parameter sets with the
            // same value stay silent.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🍽️ Orden por producto en {OrdenSeleccionado}", "info");
            }
        }

         

        private async Task CargarPedidosAsync()
        {
            var codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            var numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // Up to three attempts 1.5 s apart. If all of them fail, nothing below runs and the
            // last list stays visible.
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            if (resultado.Success)
            {
                // A null result becomes an empty list, which later renders the "no orders" row
                // instead of stale data.
                pedidos = (resultado.Valor ?? new())
                          .Where(p =>
                          p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true &&
                          p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true)
                          .ToList();
                datosCargados = true;
                // Local server time; it is never displayed, because `datosCargados` is now true.
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            }
        }

       
        // Limpieza ordenada
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Cancelling first makes the loop leave through `OperationCanceledException`
                // before the timer is torn down.
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { }
            finally
            {
                // In `finally`, so the token source is disposed even if cancelling throws.
                _cts.Dispose();
            }

            // No asynchronous work remains; this only completes the `ValueTask`.
            await Task.CompletedTask;
        }
    }
}
