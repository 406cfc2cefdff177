/*
 * Shows a kitchen-monitor panel of order lines grouped by table number. CargarPedidosAsync fetches
 * lines from MonitorService through EstadoGlobalService's retry helper and stores them in pedidos.
 * BuildRenderTree is written by hand: it filters those lines by status, groups and orders them by
 * NrMesa, and emits one header row per table plus one row per line. OnInitializedAsync runs a
 * first load and then starts a one-second polling loop on a background task, which hands each load
 * and re-render to the renderer through InvokeAsync. DisposeAsync cancels the shared
 * CancellationTokenSource, which ends that loop.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Components.Pages
{
    public partial class MesasDerechaPendientes : ComponentBase, IAsyncDisposable
    {
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;
        /// <summary>
        /// Only "Ascendente" and "Descendente" change the order. Any other value keeps the groups
        /// in the order in which GroupBy first meets each table number.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";
        /// <summary>
        /// Starts as null, so with the default parameter value the first OnParametersSet sees a
        /// difference and sends one notification.
        /// </summary>
        private string ordenAnterior;
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Holds the status text: the loading message at first, a timestamp after a successful
        /// load, or the retry helper's message after a failed one. It is rendered only when there
        /// is no table to show.
        /// </summary>
        private string error = "Cargando pedidos...";
        /// <summary>
        /// Cancelled in DisposeAsync. Its token ends the polling loop, and OnInitializedAsync
        /// checks it after the first load.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private bool datosCargados = false;
        private PeriodicTimer? _pollTimer;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Keeps non-null lines whose name contains neither table-change marker and whose
            // status is blank or matches one of four values after Trim, ignoring case. For example
            // " procesando " passes, while any status outside the four is dropped.
            var pedidosPendientes = pedidos
        ?.Where(p => p != null
                  && p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true
                  && p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true
                  && (
                      string.IsNullOrWhiteSpace(p.Estado) ||
                      p.Estado.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) ||
                      p.Estado.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) ||
                      p.Estado.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) ||
                      p.Estado.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase)
                  ));


            // 👉 Agrupar por mesa
            var agrupados = pedidosPendientes?.GroupBy(p => p.NrMesa);

            // 👉 Aplicar orden visual
            if (OrdenSeleccionado == "Ascendente")
                agrupados = agrupados?.OrderBy(g => g.Key);
            else if (OrdenSeleccionado == "Descendente")
                agrupados = agrupados?.OrderByDescending(g => g.Key);
            // In demo mode each table keeps its first two lines by Linea. The same variable feeds
            // the number shown in the warning row, so the two stay in step.
            int limiteDemo = 2;
            // Projects each group into its table number and its lines sorted by Linea. ToList
            // materializes the result, so the emptiness check and both loops use one fixed list.
            var mesasFiltradas = agrupados?
                .Select(mesa => new
                {
                    NrMesa = mesa.Key,
                    Productos = EstadoGlobalService.EsDemo
                        ? mesa.OrderBy(x => x.Linea).Take(limiteDemo).ToList()
                        : mesa.OrderBy(x => x.Linea).ToList()
                })
                .Where(m => m.Productos.Any())
                .ToList();
            // The sequence numbers are constants tied to each source position, and Blazor's
            // diffing relies on that. Rows produced inside the loops share their numbers on
            // purpose. When editing, keep each call's number unique to its position and unchanged
            // between renders.
            builder.OpenElement(0, "div");
            // When the theme is not dark, concatenating null leaves "tabla-wrapper " with a
            // trailing space. Dark colours in the style block apply only while is-dark is present.
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : null));
            builder.AddAttribute(2, "id", "mc-mesas-compact-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            // Four columns, with widths set in the style block. Every row below spans them
            // exactly: 2+2 for headers, 4 for the message rows, and four cells for each line.
            builder.AddMarkupContent(5, "<colgroup><col class=\"col-unidades\">\r\n            <col class=\"col-nombre\">\r\n            <col class=\"col-cliente\">\r\n            <col class=\"col-tiempo\"></colgroup>");
            // The status text is rendered only in the else branch. So while any table qualifies,
            // the text is not shown, including after a failed load that left the old rows in
            // pedidos.
            if (mesasFiltradas != null && mesasFiltradas.Any())
            {
                if (EstadoGlobalService.EsDemo)
                {
                    builder.OpenElement(6, "tr");
                    builder.OpenElement(7, "td");
                    builder.AddAttribute(8, "colspan", "4");
                    builder.AddAttribute(9, "class", "demo-warning");
                    builder.AddMarkupContent(10, "\r\n                        ⚠️ Modo DEMO: solo se muestran los primeros ");
                    builder.AddContent(11, limiteDemo);
                    builder.AddMarkupContent(12, " productos de cada mesa.\r\n                    ");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                foreach (var mesa in mesasFiltradas)
                {
                    // Table number 0 is labelled "Barra". Any other number, e.g. 5, gives "Mesa
                    // 5".
                    var nombreMesa = mesa.NrMesa == 0 ? "Barra" : $"Mesa {mesa.NrMesa}";
                    // The waiter shown in the header comes from the table's lowest-Linea line. It
                    // falls back to an empty string when the table has no lines or the name is
                    // null.
                    var camarero = mesa.Productos.FirstOrDefault()?.NombreCajero ?? "";
                    builder.OpenElement(13, "tr");
                    builder.AddAttribute(14, "class", "cabecera-grupo");
                    builder.OpenElement(15, "th");
                    builder.AddAttribute(16, "colspan", "2");
                    builder.AddAttribute(17, "style", "padding:8px 12px;");
                    builder.AddContent(18, nombreMesa);
                    builder.CloseElement();
                    builder.AddMarkupContent(19, "\r\n                    \r\n                    ");
                    builder.OpenElement(20, "th");
                    builder.AddAttribute(21, "colspan", "2");
                    builder.AddAttribute(22, "style", "padding:8px 12px; text-align:right;");
                    builder.AddContent(23, camarero);
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var p in mesa.Productos)
                    {
                        // The helper returns the elapsed-time text and, through its out parameter,
                        // a class name used for the row when the line is not Procesando.
                        string tiempo = MonitorHelper.CalcularTiempoTranscurrido(p.Fecha, p.Hora, out string estado);
                        // Lines whose status is Procesando get mc-procesando instead of the time
                        // class. The style rules for the time colours exclude that class with
                        // :not, so this colour wins.
                        string clase = p.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true ? "mc-procesando" : estado;
                        builder.OpenElement(24, "tr");
                        builder.AddAttribute(25, "class", clase);
                        builder.OpenElement(26, "td");
                        builder.AddAttribute(27, "class", "unidades");
                        builder.AddContent(28, "x ");
                        builder.AddContent(29, p.Cantidad);
                        builder.CloseElement();
                        builder.AddMarkupContent(30, "\r\n                        ");
                        builder.OpenElement(31, "td");
                        builder.AddAttribute(32, "class", "nombreProducto");
                        builder.AddContent(33, p.Nombre);
                        builder.CloseElement();
                        builder.AddMarkupContent(34, "\r\n                        ");
                        builder.OpenElement(35, "td");
                        builder.AddAttribute(36, "class", "cliente");
                        builder.AddContent(37, p.NombreCajero);
                        builder.CloseElement();
                        builder.AddMarkupContent(38, "\r\n                        ");
                        builder.OpenElement(39, "td");
                        builder.AddAttribute(40, "class", "tiempoPedido");
                        builder.AddContent(41, tiempo);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.OpenElement(42, "tr");
                builder.OpenElement(43, "td");
                builder.AddAttribute(44, "colspan", "4");
                builder.AddContent(45, error);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n");
            builder.AddMarkupContent(47, "<style>\r\n/* ===== Wrapper con scroll/drag ===== */\r\n#mc-mesas-compact-wrapper{\r\n  height:100%;\r\n  max-height:100%;\r\n  overflow-y:auto;\r\n  overflow-x:hidden;\r\n  overscroll-behavior:contain;\r\n  -webkit-overflow-scrolling:touch;\r\n  touch-action:pan-y;\r\n  -webkit-tap-highlight-color:transparent;\r\n  user-select:none; -webkit-user-select:none;\r\n  cursor:grab;\r\n  background:transparent;\r\n}\r\n#mc-mesas-compact-wrapper.dragging{ cursor:grabbing; }\r\n\r\n/* ===== Tabla base ===== */\r\n#mc-mesas-compact-wrapper .tablaIzquierda{\r\n  width:100%;\r\n  border-collapse:collapse;\r\n  border-spacing:0;\r\n  table-layout:fixed;\r\n}\r\n#mc-mesas-compact-wrapper .tablaIzquierda th,\r\n#mc-mesas-compact-wrapper .tablaIzquierda td{\r\n  box-sizing:border-box;\r\n  padding:12px 8px;\r\n  white-space:nowrap;\r\n  overflow:hidden;\r\n  text-overflow:ellipsis;\r\n  line-height:1.0;\r\n  text-align:left;\r\n}\r\n\r\n/* Cabecera de bloque (mesa) — modo claro */\r\n#mc-mesas-compact-wrapper .cabecera-grupo th{\r\n  color:#f5f5f5;\r\n  background:#333;\r\n  font-weight:700;\r\n}\r\n\r\n/* ===== Colgroup (4 columnas) ===== */\r\n#mc-mesas-compact-wrapper .tablaIzquierda col.col-unidades { width:12%; }\r\n#mc-mesas-compact-wrapper .tablaIzquierda col.col-nombre   { width:48%; }\r\n#mc-mesas-compact-wrapper .tablaIzquierda col.col-cliente  { width:24%; }\r\n#mc-mesas-compact-wrapper .tablaIzquierda col.col-tiempo   { width:16%; }\r\n\r\n/* Celdas — modo claro */\r\n#mc-mesas-compact-wrapper .tablaIzquierda td{\r\n  background:transparent;\r\n  color:#000;\r\n  border:none;\r\n  cursor:pointer;\r\n}\r\n#mc-mesas-compact-wrapper .tablaIzquierda td.unidades{ text-align:right; }\r\n\r\n/* (Opcional) permitir salto de línea en el camarero para evitar cortes */\r\n#mc-mesas-compact-wrapper .tablaIzquierda td.cliente{\r\n  white-space:normal; overflow:visible; text-overflow:unset;\r\n}\r\n\r\n/* ===== (Opcional) colores por estado/tiempo ===== */\r\n#mc-mesas-compact-wrapper .tablaIzquierda tr.mc-procesando td{\r\n  background-color:var(--mc-proc) !important;\r\n  color:var(--mc-proc-text,#fff) !important;\r\n}\r\n#mc-mesas-compact-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-verde td{\r\n  background-color:var(--mc-verde) !important;\r\n  color:var(--mc-verde-text,#000) !important; font-weight:600;\r\n}\r\n#mc-mesas-compact-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-amarillo td{\r\n  background-color:var(--mc-amarillo) !important;\r\n  color:var(--mc-amarillo-text,#000) !important; font-weight:600;\r\n}\r\n#mc-mesas-compact-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-rojo td{\r\n  background-color:var(--mc-rojo) !important;\r\n  color:var(--mc-rojo-text,#fff) !important; font-weight:600;\r\n}\r\n\r\n/* ---------- Responsive (Razor usa @media) ---------- */\r\n@media (max-width:840px){\r\n  #mc-mesas-compact-wrapper .tablaIzquierda col.col-nombre { width:46%; }\r\n  #mc-mesas-compact-wrapper .tablaIzquierda col.col-tiempo { width:14%; }\r\n}\r\n@media (max-width:600px){\r\n  #mc-mesas-compact-wrapper .tablaIzquierda col.col-cliente { width:28%; }\r\n  #mc-mesas-compact-wrapper .tablaIzquierda col.col-nombre  { width:44%; }\r\n}\r\n\r\n/* ===========================================================\r\n   MODO OSCURO local (solo con .is-dark en el wrapper)\r\n   =========================================================== */\r\n#mc-mesas-compact-wrapper.is-dark .tablaIzquierda td{\r\n  color:#e6e6e6;\r\n  background:transparent;\r\n  border-color:#2a2a2a;\r\n}\r\n#mc-mesas-compact-wrapper.is-dark .tablaIzquierda th{\r\n  background:#232323;\r\n  color:#eaeaea;\r\n  border-bottom:1px solid #333;\r\n}\r\n#mc-mesas-compact-wrapper.is-dark .cabecera-grupo th{\r\n  background:#111;\r\n  color:#f2f2f2;\r\n  border-bottom:1px solid #3a3a3a;\r\n}\r\n#mc-mesas-compact-wrapper.is-dark .tablaIzquierda tr + tr td{\r\n  box-shadow: inset 0 1px 0 rgba(255,255,255,.03);\r\n}\r\n</style>");
        }

        protected override async Task OnInitializedAsync()
        {
            // 1ª carga
            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // Polling cada 1 s
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            // The polling loop runs off the render thread, so the load runs through InvokeAsync on
            // the renderer's context. Each round awaits the load before waiting for the next tick,
            // so loads never overlap. A load that retries can take
            // several seconds, and PeriodicTimer then yields at most one pending tick instead of a
            // backlog.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Cancelling the token makes WaitForNextTickAsync throw
                    // OperationCanceledException, which is caught below. Disposing the timer makes
                    // it return false, which ends the loop.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        await InvokeAsync(CargarPedidosAsync);
                        // Loads started by the timer do not come from a UI event, so the component
                        // is not re-rendered on its own. Without this call, new data would stay
                        // invisible.
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { /* normal */ }
                catch (ObjectDisposedException) { /* normal */ }
            }, _cts.Token);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, not only the first, so with polling the JS function is
            // called about once a second with the wrapper selector.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-mesas-compact-wrapper");
        }

        protected override void OnParametersSet()
        {
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                // Fires only when the value differs from the last one seen, so re-setting the same
                // parameter does not repeat the notification.
                EstadoGlobalService.Notificar($"🪑 Orden por número de mesa en {OrdenSeleccionado}", "info");
            }
        }

        /// <summary>
        /// On failure, pedidos is left as it was, but the panel shows the error text until a later
        /// load succeeds.
        /// </summary>
        private async Task CargarPedidosAsync()
        {
            // Both values are read on every load, including each poll, so a change in the global
            // state takes effect on the next round.
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // Resiliencia: 3 intentos con backoff de 1.5 s
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                operacion: () => MonitorService.ObtenerPedidosMonitorAsync(
                    codLocal,
                    numeroMonitor
                ), maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            // With a null Valor on success the list becomes empty. The panel then shows the
            // timestamp message because no table qualifies.
            if (resultado.Success)
            {
                // Drops table-change lines at load time, so pedidos never holds them.
                // BuildRenderTree then applies the status filter on each render.
                pedidos = (resultado.Valor ?? new()).Where(p =>
                    p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                    p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true).ToList();

                datosCargados = true;
                // Uses local time, e.g. "Pedidos actualizados (14:05:09)".
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            }
            else
            {
                // pedidos is not cleared here, so rows from the last successful load keep being
                // rendered.
                datosCargados = false;
                error = resultado.MensajeError;
            }
        }
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Cancelling first makes the polling task leave its wait through the caught
                // OperationCanceledException before the timer and the source are disposed. The
                // catch covers the case where they are already disposed.
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { /* ya cancelado / disposed */ }
            _cts.Dispose();
            // Only satisfies the async ValueTask signature; there is nothing else to await.
            await Task.CompletedTask;
        }

    }
}
