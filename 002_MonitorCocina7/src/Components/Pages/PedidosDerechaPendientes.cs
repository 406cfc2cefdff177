/*
 * Renders a kitchen-monitor table of pending orders, grouped by order number, and refreshes it
 * every second. CargarPedidosAsync fetches order lines for the local and monitor numbers taken
 * from the global state, drops table-change lines and stores the rest in pedidos.
 * PedidosAgrupadosList then filters those lines by status, groups them and sorts them on each
 * read. BuildRenderTree draws one header row per group and one row per product. A background loop
 * started in OnInitializedAsync repeats the load through InvokeAsync until DisposeAsync cancels
 * the shared token source and disposes the timer.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Components.Pages
{
    public class PedidosDerechaPendientes : ComponentBase, IAsyncDisposable
    {
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// Any value other than exactly "Ascendente" (case-sensitive) sorts the groups by order
        /// number in descending order. A change of value raises a notification in OnParametersSet.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";

        /// <summary>
        /// The poll loop and DisposeAsync share this token source. Cancelling it ends the loop. It
        /// is also checked after the first load, so no timer starts for a view that has already
        /// closed.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private List<MonitorCocinaDTO> pedidos = new();
        private string mensaje = "Cargando pedidos...";
        /// <summary>
        /// This stays false until a load succeeds, so a failing first load keeps showing the
        /// initial text of mensaje instead of the empty-list row.
        /// </summary>
        private bool datosCargados = false;
        private string? ordenAnterior = null;

        private PeriodicTimer? _pollTimer;

        private const int limiteDemo = 2; // ← Cantidad máxima de productos por pedido en DEMO

        /// <summary>
        /// Sequence numbers are fixed per source position and reused across loop iterations, and
        /// the render diffing relies on that. When editing, keep each number tied to its position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : null));
            builder.AddAttribute(2, "id", "mc-porpedido2-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            builder.AddMarkupContent(5, "<colgroup><col class=\"col-unidades\">\r\n            <col class=\"col-nombre\">\r\n            <col class=\"col-hora\">\r\n            <col class=\"col-acciones\"></colgroup>");

            string claseTiempo = "";
            string claseProducto = "";

            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "4");
                builder.AddAttribute(9, "style", "text-align:center");
                builder.AddContent(10, mensaje);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (PedidosAgrupadosList != null && PedidosAgrupadosList.Any())
            {
                foreach (var grupo in PedidosAgrupadosList)
                {
                    // In demo mode this warning row repeats above every group, not once for the
                    // whole table.
                    if (EstadoGlobalService.EsDemo)
                    {
                        builder.OpenElement(11, "tr");
                        builder.OpenElement(12, "td");
                        builder.AddAttribute(13, "colspan", "4");
                        builder.AddAttribute(14, "class", "demo-warning");
                        builder.AddMarkupContent(15, "\r\n                            ⚠\uFE0F Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(16, limiteDemo);
                        builder.AddMarkupContent(17, " productos por pedido.\r\n                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // A table number of 0 marks a bar order, which is shown as "Barra" instead of
                    // "Mesa n".
                    bool esBarra = grupo.NrMesa == 0;
                    // Only the elapsed-time text is used here. The class returned through the out
                    // parameter is replaced with an empty string on the next line, so the header
                    // row carries just cabecera-grupo.
                    var tiempo = MonitorHelper.CalcularTiempoTranscurrido(grupo.FechaPedido, grupo.HoraPedido, out claseTiempo);
                    claseTiempo = "";

                    builder.OpenElement(18, "tr");
                    builder.AddAttribute(19, "class", "cabecera-grupo " + claseTiempo);
                    builder.OpenElement(20, "th");
                    builder.AddAttribute(21, "class", "th-pedido");
                    builder.AddContent(22, "Ped: ");
                    builder.AddContent(23, grupo.Pedido);
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\r\n                    ");
                    builder.OpenElement(25, "th");
                    builder.AddAttribute(26, "class", "th-mesa");
                    builder.AddContent(27, esBarra ? "Barra" : $"Mesa {grupo.NrMesa}");
                    builder.AddContent(28, " - ");
                    builder.AddContent(29, tiempo);
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\r\n                    ");
                    builder.OpenElement(31, "th");
                    builder.AddAttribute(32, "class", "th-cajero");
                    builder.AddContent(33, grupo.NombreCajero);
                    builder.CloseElement();
                    builder.AddMarkupContent(34, "\r\n                    ");
                    builder.OpenElement(35, "th");
                    builder.AddAttribute(36, "class", "th-hora");
                    builder.AddContent(37, grupo.HoraPedido);
                    builder.CloseElement();
                    builder.CloseElement();

                    foreach (var producto in grupo.Productos)
                    {
                        // The returned text is ignored, and the out class is set to empty right
                        // after, so each product cell gets only its base class.
                        MonitorHelper.CalcularTiempoTranscurrido(producto.Fecha, producto.Hora, out claseProducto);
                        claseProducto = "";

                        builder.OpenElement(38, "tr");
                        builder.AddAttribute(39, "class");
                        builder.OpenElement(40, "td");
                        builder.AddAttribute(41, "class", "unidades " + claseProducto);
                        builder.AddContent(42, "x ");
                        builder.AddContent(43, producto.Cantidad);
                        builder.CloseElement();
                        builder.AddMarkupContent(44, "\r\n                        ");
                        builder.OpenElement(45, "td");
                        builder.AddAttribute(46, "class", "nombreProducto " + claseProducto);
                        builder.AddContent(47, producto.Nombre);
                        builder.CloseElement();
                        builder.AddMarkupContent(48, "\r\n                        ");
                        // The hora and acciones cells are rendered empty and only take up the
                        // column widths set in the colgroup.
                        builder.OpenElement(49, "td");
                        builder.AddAttribute(50, "class", "hora " + claseProducto);
                        builder.CloseElement();
                        builder.AddMarkupContent(51, "\r\n                        ");
                        builder.OpenElement(52, "td");
                        builder.AddAttribute(53, "class", "td-acciones " + claseProducto);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(54, "<tr><td colspan=\"4\" style=\"text-align:center\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n\r\n");
            // Styles are scoped by the wrapper id, and the is-dark rules apply when the wrapper
            // gets that class from ThemeService.IsDark.
            builder.AddMarkupContent(56, "<style>\r\n/* ===== Wrapper ===== */\r\n#mc-porpedido2-wrapper {\r\n  height: 100%; max-height: 100%;\r\n  overflow-y: auto; overflow-x: hidden;\r\n  overscroll-behavior: contain;\r\n  -webkit-overflow-scrolling: touch;\r\n  touch-action: pan-y;\r\n  -webkit-tap-highlight-color: transparent;\r\n  user-select: none; -webkit-user-select: none;\r\n  cursor: grab; background: transparent;\r\n}\r\n#mc-porpedido2-wrapper.dragging { cursor: grabbing; }\r\n\r\n/* ===== Tabla base ===== */\r\n#mc-porpedido2-wrapper .tablaIzquierda {\r\n  width: 100%;\r\n  border-collapse: collapse;\r\n  table-layout: fixed;\r\n}\r\n#mc-porpedido2-wrapper .tablaIzquierda th,\r\n#mc-porpedido2-wrapper .tablaIzquierda td {\r\n  padding: 12px 8px;\r\n  text-align: left;\r\n  color: black;\r\n  overflow: hidden;\r\n  text-overflow: ellipsis;\r\n  white-space: nowrap;\r\n}\r\n\r\n/* Cabecera de grupo — modo claro */\r\n#mc-porpedido2-wrapper .cabecera-grupo th {\r\n  background-color: #111;   /* negro intenso */\r\n  color: white;\r\n  font-weight: bold;\r\n}\r\n\r\n/* Colgroup */\r\n#mc-porpedido2-wrapper .tablaIzquierda col.col-unidades { width: 20%; }\r\n#mc-porpedido2-wrapper .tablaIzquierda col.col-nombre   { width: 55%; }\r\n#mc-porpedido2-wrapper .tablaIzquierda col.col-hora     { width: 15%; }\r\n#mc-porpedido2-wrapper .tablaIzquierda col.col-acciones { width: 60px; }\r\n\r\n/* Filas */\r\n#mc-porpedido2-wrapper .tablaIzquierda td {\r\n  border: none;\r\n  cursor: pointer;\r\n}\r\n#mc-porpedido2-wrapper .tablaIzquierda tr.procesando td {\r\n  background-color: #28a745 !important;\r\n  color: white;\r\n}\r\n\r\n/* ===========================================================\r\n   MODO OSCURO local\r\n   =========================================================== */\r\n#mc-porpedido2-wrapper.is-dark .tablaIzquierda td,\r\n#mc-porpedido2-wrapper.is-dark .tablaIzquierda th {\r\n  color: #ffffff;   /* fuente siempre blanca */\r\n}\r\n#mc-porpedido2-wrapper.is-dark .cabecera-grupo th {\r\n  background: #111; /* negro intenso coherente */\r\n  border-bottom: 1px solid #222;\r\n}\r\n#mc-porpedido2-wrapper.is-dark .tablaIzquierda tr + tr td {\r\n  box-shadow: inset 0 1px 0 rgba(255,255,255,.05);\r\n}\r\n</style>");
        }

        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // The first tick comes one second after the initial load finishes. Each iteration
            // awaits its load before waiting again, so loads never overlap.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            _ = Task.Run(async () =>
            {
                try
                {
                    // WaitForNextTickAsync returns false once the timer is disposed, and throws
                    // OperationCanceledException once _cts is cancelled, or ObjectDisposedException
                    // once it is disposed. Either way the loop ends quietly after disposal.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        // The loop runs off the renderer's context via Task.Run, so the load and
                        // StateHasChanged must be marshalled through InvokeAsync.
                        await InvokeAsync(CargarPedidosAsync);
                        // This re-renders even when the load failed, which refreshes the
                        // elapsed-time text from the same data.
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs after every render, not only the first, so the helper receives the wrapper
            // selector each time the table updates, roughly once per second.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-porpedido2-wrapper");
        }

        protected override void OnParametersSet()
        {
            // ordenAnterior starts as null, so the first parameter set with a non-null order also
            // raises a notification. Later renders with the same order stay silent.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"📦 Orden por número de pedido en {OrdenSeleccionado}", "info");
            }
        }

        private async Task CargarPedidosAsync()
        {
            int codLocal = EstadoGlobalService.ObtenerCodLocal();
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor();

            // Retrying is delegated to the global service with maxIntentos 3 and retrasoMs 1500,
            // and the final error text is passed in. This method acts only when Success is true.
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            // On failure, pedidos and mensaje keep their previous values, so the table keeps
            // showing the last good data.
            if (resultado.Success)
            {
                // A null Valor becomes an empty list, which renders the "No hay pedidos" row.
                // Names that contain either table-change marker, in any case, are removed. Null
                // names pass, because the comparison with != true treats a null result as not
                // matching.
                pedidos = (resultado.Valor ?? new())
                    .Where(p =>
                        p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                        p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true
                    )
                    .ToList();

                datosCargados = true;
                mensaje = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            }
        }

        /// <summary>
        /// The value is rebuilt from pedidos on each read and evaluated lazily, so the Any() check
        /// and the foreach in BuildRenderTree each rerun the filtering and grouping. The items are
        /// anonymous objects typed as dynamic, so the property names that BuildRenderTree uses are
        /// checked only at runtime.
        /// </summary>
        private IEnumerable<dynamic>? PedidosAgrupadosList
        {
            get
            {
                // A line is kept when its Estado, trimmed and compared in any case, is blank,
                // Nueva, Sigue, CONT. or Procesando. Lines are filtered before grouping, so an
                // order with no passing line produces no group at all.
                var grupos = pedidos?
                    .Where(p =>
                        p is not null &&
                        p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true &&
                        p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                        (
                            string.IsNullOrWhiteSpace(p!.Estado) ||
                            p.Estado.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) ||
                            p.Estado.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase) ||
                            p.Estado.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) ||
                            p.Estado.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase)
                        )
                    )
                    .GroupBy(p => p.NrPedido)
                    .Select(g =>
                    {
                        // Ordenar por línea y filtrar por 2 productos si es demo
                        IEnumerable<MonitorCocinaDTO> productosOrdenados = g.OrderBy(x => x.Linea);

                        if (EstadoGlobalService.EsDemo)
                        {
                            productosOrdenados = productosOrdenados.Take(limiteDemo);
                        }

                        // The header fields come from the first line of the group in pedidos
                        // order, not from the lowest Linea, and they are taken before the demo
                        // cut.
                        var g0 = g.First();

                        return new
                        {
                            Pedido = g.Key,
                            Productos = productosOrdenados.ToList(),
                            NrMesa = g0.NrMesa,
                            NombreCajero = g0.NombreCajero,
                            HoraPedido = g0.Hora,
                            FechaPedido = g0.Fecha
                        };
                    });

                if (grupos == null)
                {
                    return null;
                }

                // Groups are ordered by the NrPedido key, using that type's default comparison.
                return OrdenSeleccionado == "Ascendente"
                    ? grupos.OrderBy(p => p.Pedido)
                    : grupos.OrderByDescending(p => p.Pedido);
            }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Cancelling before disposing the timer makes a pending WaitForNextTickAsync throw
                // OperationCanceledException, which the loop swallows. Any exception here is
                // ignored, so the finally block still disposes the token source.
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { }
            finally
            {
                _cts.Dispose();
            }
            // Nothing is awaited asynchronously here. The line only satisfies the ValueTask
            // signature.
            await Task.CompletedTask;
        }
    }
}
