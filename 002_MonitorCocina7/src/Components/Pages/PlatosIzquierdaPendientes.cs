/*
 * Renders the left column of a kitchen monitor as a hand-built Blazor table. It shows pending
 * order lines grouped by product, with per-line and per-product buttons that move lines to another
 * state on the server. CargarPedidosAsync fetches a snapshot through MonitorService with retries
 * and hands it to EstadoGlobalService.AplicarSnapshot, while the OnPedidosActualizados handler
 * stores the filtered list that BuildRenderTree groups and draws. A 3-second polling loop repeats
 * the load until DisposeAsync cancels it. New-order and table-change events trigger spoken
 * announcements that share a 600 ms gap and are deduplicated by two sets, and state changes reach
 * the server before the local line is touched.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;


namespace MonitorCocina7.Components.Pages
{
    public partial class PlatosIzquierdaPendientes : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private ISoundService SoundService { get; set; } = default!;

        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// The comparison in BuildRenderTree is exact and case-sensitive, so any value other than
        /// "Ascendente" or "Descendente" (for example "ascendente") leaves lines in the order
        /// received.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente"; // Valores posibles: Original, Ascendente, Descendente

        /// <summary>
        /// Replaced as a whole by OnPedidosActualizados and read only by BuildRenderTree; it keeps
        /// its previous contents when a load fails.
        /// </summary>
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Starts null, so the first OnParametersSet call sees a change for any non-null
        /// OrdenSeleccionado and raises one toast.
        /// </summary>
        private string ordenAnterior;

        /// <summary>
        /// Text of the single placeholder row drawn while datosCargados is false, that is, until
        /// the first list arrives.
        /// </summary>
        private string error = "Pedidos Cargados";
        private bool datosCargados;

        /// <summary>
        /// Holds a copy of the product's lines while the confirmation dialog is open, so a poll
        /// that replaces pedidos does not change which lines get updated.
        /// </summary>
        private List<MonitorCocinaDTO> _loteAConfirmar = new();
        private string _mensajeDialogo = "¿Deseas pasar los productos al siguiente estado?";
        private string _productoConfirmNombre = string.Empty;

        /// <summary>
        /// Bound to the dialog's Visible parameter; set true by the group button and false by
        /// VisibleChanged or on confirmation.
        /// </summary>
        private bool _mostrarDialogoConfirmacion = false;

        // --- Anti-solapado de audio/cola
        private readonly static TimeSpan _gap = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// Shared by both announcement handlers; MinValue makes the first PuedeSonar check pass.
        /// </summary>
        private DateTime _ultimoSonidoUtc = DateTime.MinValue;

        /// <summary>
        /// Order numbers already spoken. Ids no longer present in the latest list are pruned in
        /// OnPedidosActualizados, so an id that leaves and later returns can be announced again.
        /// </summary>
        private readonly HashSet<int> _pedidosAnunciados = new();
        /// <summary>
        /// Keyed by the example order plus both tables, as built in OnCambiosMesa, and never
        /// pruned.
        /// </summary>
        private readonly HashSet<(int pedido, int mesaAnt, int mesaNueva)> _cambiosMesaAnunciados = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Supplies the green and amber minute thresholds used to colour each line by elapsed
            // time.
            var cfg = EstadoGlobalService.ConfigColores;

            // Keeps lines whose trimmed state is Nueva, Procesando, CONT. or Sigue, ignoring case,
            // and drops nulls and Tipo "N". Lines in any other state, such as Elaborado, never
            // reach the table.
            var pedidosFiltrados = pedidos?.Where(p =>
                        p != null &&
                        // Excluir desde columna izquierda todo lo que ya está en el cajón del centro
                        !string.Equals(p.Tipo, "N", StringComparison.OrdinalIgnoreCase) &&
                        // Nuevos estados: Nueva (verde), Procesando (amarillo), CONT. (rojo)
                        (p.Estado?.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) == true ||
                         p.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true ||
                         p.Estado?.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) == true ||
                         // Compatibilidad con estados antiguos mientras se migra el servidor
                         p.Estado?.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase) == true)

                    );

            // ✅ Ordenar por producto según OrdenSeleccionado ("Original" no reordena)
            if (OrdenSeleccionado == "Ascendente")
                pedidosFiltrados = pedidosFiltrados?.OrderBy(p => p.CodigoProducto);
            else if (OrdenSeleccionado == "Descendente")
                pedidosFiltrados = pedidosFiltrados?.OrderByDescending(p => p.CodigoProducto);

            // ▼ Modo DEMO
            int demoCount = 3;
            // Groups keep the order in which each key first appears in the sorted sequence. For
            // example, with ascending sort and lines of codes 12 (x2), 5 (x1) and 12 (x1), product
            // 5 comes first and product 12 shows x 3. Lines inside a group are reordered by Linea.
            // Because Nombre is part of the key, one code with two names yields two groups.
            var productosAgrupados = pedidosFiltrados?
                .GroupBy(p => new { p.CodigoProducto, p.Nombre })
                .Select(g => new
                {
                    Producto = g.Key,
                    TotalCantidad = g.Sum(p => p.Cantidad),
                    Pedidos = g.OrderBy(x => x.Linea).ToList(),
                    Mesas = g.Select(p => p.NrMesa).Distinct().OrderBy(m => m).ToList()
                })
                .ToList();
            // Demo mode keeps only the first demoCount groups after sorting and grouping.
            if (EstadoGlobalService.EsDemo)
                productosAgrupados = productosAgrupados?.Take(demoCount).ToList();

            // ⬇️ Árbol de render a mano
            builder.OpenElement(0, "div");
            // Sequence numbers are fixed constants per source position, as Blazor's diffing
            // expects; the loops reuse the same numbers for each iteration.
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : ""));
            builder.AddAttribute(2, "id", "mc-productos-wrapper");

            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");

            // Six columns, matching the colspan of 6 used by the placeholder rows and the widths
            // set in the style block below.
            builder.AddMarkupContent(5, @"<colgroup><col class=""col-mesa"">
      <col class=""col-unidades"">
      <col class=""col-hora"">
      <col class=""col-tiempo"">
      <col class=""col-cliente"">
      <col class=""col-acciones""></colgroup>"
);

            // Before the first list arrives, only the status text is shown, even if the list later
            // turns out empty.
            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "6");
                builder.AddContent(9, error);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (productosAgrupados != null && productosAgrupados.Any())
            {
                foreach (var grupo in productosAgrupados)
                {
                    if (EstadoGlobalService.EsDemo)
                    {
                        builder.OpenElement(10, "tr");
                        builder.OpenElement(11, "td");
                        builder.AddAttribute(12, "colspan", "6");
                        builder.AddAttribute(13, "class", "demo-warning");
                        builder.AddMarkupContent(14, @"
                            ⚠️ Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(15, demoCount);
                        builder.AddMarkupContent(16, @" platos.
                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Captured by the header button's lambda, so each button confirms the lines of
                    // its own group.
                    var lineasDelProducto = grupo.Pedidos;

                    builder.OpenElement(17, "tr");
                    builder.AddAttribute(18, "class", "cabecera-grupo");
                    builder.OpenElement(19, "th");
                    builder.AddAttribute(20, "class", "unidades");
                    builder.AddContent(21, "x ");
                    // The header row puts the product's summed quantity in the first column, the
                    // name across the next four and the batch button in the last, six cells in
                    // all.
                    builder.AddContent(22, grupo.TotalCantidad);
                    builder.CloseElement();
                    builder.AddMarkupContent(23, @"
                ");
                    builder.OpenElement(24, "th");
                    builder.AddAttribute(25, "class", "nombreProducto");
                    builder.AddAttribute(26, "colspan", "4");
                    builder.AddContent(27, grupo.Producto.Nombre);
                    builder.CloseElement();
                    builder.AddMarkupContent(28, @"
                ");
                    builder.OpenElement(29, "th");
                    builder.AddAttribute(30, "class", "th-acciones");

                    builder.OpenElement(31, "button");
                    builder.AddAttribute(32, "class", "btn-icon");
                    builder.AddAttribute(33, "title", "Pasar todas las líneas de este producto al siguiente estado");
                    // Opens the confirmation dialog instead of changing state directly; the actual
                    // update happens in OnConfirmadoPasarSiguienteProducto.
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarPasarSiguienteEstadoProducto(lineasDelProducto, grupo.Producto.Nombre)));
                    builder.AddEventStopPropagationAttribute(35, "onclick", true);
                    builder.AddMarkupContent(36, @"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 16 16"" fill=""currentColor""><path fill-rule=""evenodd"" d=""M3.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L8.293 7.5 3.646 2.854a.5.5 0 0 1 0-.708z""></path>
                            <path fill-rule=""evenodd"" d=""M7.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L12.293 7.5 7.646 2.854a.5.5 0 0 1 0-.708z""></path></svg>");
                    builder.CloseElement(); // button

                    builder.CloseElement(); // th
                    builder.CloseElement(); // tr

                    foreach (var pedido in grupo.Pedidos)
                    {
                        // A line in Procesando gets the fixed mc-procesando class; any other line
                        // is coloured by waiting time. The style block gives mc-procesando
                        // priority over the tiempo-verde, tiempo-amarillo and tiempo-rojo rules
                        // through :not(.mc-procesando).
                        bool esElaborado = pedido.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true;
                        bool esEjecutando = pedido.Estado?.Trim().Equals("Elaborado", StringComparison.OrdinalIgnoreCase) == true;
                        // The return value is the text shown in the time column, and the out value
                        // is the row class, computed from the line's date and time against the two
                        // thresholds.
                        var claseEstadoTiempo = MonitorHelper.CalcularTiempoTranscurrido(pedido.Fecha, pedido.Hora, out var colorEstadoParaEsteCalcu,
                                                   cfg.UmbralVerdeMin, cfg.UmbralAmarilloMin);
                        var clasePedido = (esElaborado || esEjecutando) ? "mc-procesando" : colorEstadoParaEsteCalcu;

                        builder.OpenElement(37, "tr");
                        builder.AddAttribute(38, "class", clasePedido);
                        // Clicking the row toggles the line: Procesando becomes Sigue and anything
                        // else becomes Procesando, as decided in ActualizarEstadoAsync.
                        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido)));

                        builder.OpenElement(40, "td");
                        builder.AddAttribute(41, "class", "mesa");
                        // Table number 0 is shown as "Barra".
                        builder.AddContent(42, pedido.NrMesa == 0 ? "Barra" : $"Mesa : {pedido.NrMesa}");
                        builder.CloseElement();
                        builder.AddMarkupContent(43, @"
                    ");
                        builder.OpenElement(44, "td");
                        builder.AddAttribute(45, "class", "unidades");
                        builder.AddContent(46, "x ");
                        builder.AddContent(47, pedido.Cantidad);
                        builder.CloseElement();
                        builder.AddMarkupContent(48, @"
                    ");
                        builder.OpenElement(49, "td");
                        builder.AddAttribute(50, "class", "hora");
                        builder.AddContent(51, pedido.Hora);
                        builder.CloseElement();
                        builder.AddMarkupContent(52, @"
                    ");
                        builder.OpenElement(53, "td");
                        builder.AddAttribute(54, "class", "tiempoPedido");
                        builder.AddContent(55, claseEstadoTiempo);
                        builder.CloseElement();
                        builder.AddMarkupContent(56, @"
                    ");
                        builder.OpenElement(57, "td");
                        builder.AddAttribute(58, "class", "cliente");
                        builder.AddContent(59, pedido.NombreCajero);
                        builder.CloseElement();
                        builder.AddMarkupContent(60, @"
                    ");
                        builder.OpenElement(61, "td");
                        builder.AddAttribute(62, "class", "btnElaborado");

                        builder.OpenElement(63, "button");
                        builder.AddAttribute(64, "class", "btn-icon");
                        builder.AddAttribute(65, "title", "Marcar como Elaborado");
                        // This button skips the toggle and sends the line straight to Elaborado.
                        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido, "Elaborado")));
                        // Stops the click from also reaching the row's onclick, which would
                        // otherwise toggle the same line in a second server call.
                        builder.AddEventStopPropagationAttribute(67, "onclick", true);
                        builder.AddMarkupContent(68, @"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 16 16"" fill=""currentColor""><path fill-rule=""evenodd"" d=""M4 8a.5.5 0 0 1 .5-.5h5.793L8.146 5.354a.5.5 0 1 1 .708-.708l3 3a.5.5 0 0 1 0 .708l-3 3a.5.5 0 0 1-.708-.708L10.293 8.5H4.5A.5.5 0 0 1 4 8""></path></svg>");
                        builder.CloseElement(); // button

                        builder.CloseElement(); // td
                        builder.CloseElement(); // tr
                    }
                }
            }
            else
            {
                // Reached when data has loaded but no group survives filtering, or when demo mode
                // leaves none.
                builder.AddMarkupContent(69, "<tr><td colspan=\"6\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement(); // table
            builder.CloseElement(); // div
            builder.AddMarkupContent(70, "\r\n\r\n");

            // The dialog is always part of the tree; only its Visible parameter changes.
            builder.OpenComponent<DialogConfirmacion>(71);
            builder.AddComponentParameter(72, "Titulo", "Confirmación");
            builder.AddComponentParameter(73, "Mensaje", _mensajeDialogo);
            builder.AddComponentParameter(74, "Visible", _mostrarDialogoConfirmacion);
            // Completes two-way binding, so closing the dialog from inside updates
            // _mostrarDialogoConfirmacion here.
            builder.AddComponentParameter(75, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _mostrarDialogoConfirmacion = v));
            builder.AddComponentParameter(76, "OnConfirmado", EventCallback.Factory.Create<bool>(this, OnConfirmadoPasarSiguienteProducto));
            builder.CloseComponent();
            builder.AddMarkupContent(77, "\r\n\r\n");
            // Every rule is scoped under #mc-productos-wrapper, the same id the JS drag-scroll
            // call targets in OnAfterRenderAsync.
            builder.AddMarkupContent(78, @"<style>
/* ===== Wrapper con scroll/drag ===== */
#mc-productos-wrapper{
  height:100%;
  max-height:100%;
  overflow-y:auto;
  overflow-x:hidden;
  overscroll-behavior:contain;
  -webkit-overflow-scrolling:touch;
  touch-action:pan-y;
  -webkit-tap-highlight-color:transparent;
  user-select:none; -webkit-user-select:none;
  cursor:grab; background:transparent;
}
#mc-productos-wrapper.dragging{ cursor:grabbing; }

/* ===== Tabla base ===== */
#mc-productos-wrapper .tablaIzquierda{
  width:100%; border-collapse:collapse; border-spacing:0; table-layout:fixed;
}
#mc-productos-wrapper .tablaIzquierda th,
#mc-productos-wrapper .tablaIzquierda td{
  box-sizing:border-box; padding:12px 8px;
  white-space:nowrap; overflow:hidden; text-overflow:ellipsis;
  line-height:1.0; text-align:left;
}

/* Cabeceras */
#mc-productos-wrapper .tablaIzquierda th{
  color:#f5f5f5; background:#343a40; font-weight:700;
}

/* =====  (6 columnas) ===== */
#mc-productos-wrapper .tablaIzquierda col.col-mesa     { width:18%; }
#mc-productos-wrapper .tablaIzquierda col.col-unidades { width:10%; }
#mc-productos-wrapper .tablaIzquierda col.col-hora     { width:14%; }
#mc-productos-wrapper .tablaIzquierda col.col-tiempo   { width:14%; }
#mc-productos-wrapper .tablaIzquierda col.col-cliente  { width:auto; } /* ocupa resto */
#mc-productos-wrapper .tablaIzquierda col.col-acciones { width:60px; } /* fija */

/* Alineaciones */
#mc-productos-wrapper .tablaIzquierda td.unidades{ text-align:right; }
#mc-productos-wrapper .tablaIzquierda .th-acciones,
#mc-productos-wrapper .tablaIzquierda td.btnElaborado{
  text-align:right; padding-right:4px; padding-left:0;
}
#mc-productos-wrapper .th-acciones{ white-space:nowrap; padding:0; }

/* Cabecera de grupo */
#mc-productos-wrapper .cabecera-grupo th{ background:#343a40; font-weight:700; }

/* ===== Botón gris consistente ===== */
#mc-productos-wrapper .btn-icon{
  width:40px; height:40px;
  display:inline-flex; align-items:center; justify-content:center;
  border-radius:6px; border:1px solid rgba(0,0,0,.28);
  background:#e9e9e9; color:#000;
  line-height:0; padding:0; box-shadow:0 1px 0 rgba(0,0,0,.08);
  cursor:pointer;
}
#mc-productos-wrapper .btn-icon:hover{ filter:brightness(.96); }
#mc-productos-wrapper .btn-icon svg{ width:22px; height:22px; display:block; fill:currentColor; }
#mc-productos-wrapper .tablaIzquierda td.btnElaborado .btn-icon{
  border:1px solid rgba(0,0,0,.28); background:#e9e9e9;
}
#mc-productos-wrapper .tablaIzquierda td.btnElaborado button{
  border:none; background:transparent;
}

/* ===== Estados / tiempos ===== */
#mc-productos-wrapper .tablaIzquierda tr.mc-procesando td{
  background-color:var(--mc-proc) !important;
  color:var(--mc-proc-text,#fff) !important;
}
#mc-productos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-verde td{
  background-color:var(--mc-verde) !important; color:var(--mc-verde-text,#000) !important; font-weight:600;
}
#mc-productos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-amarillo td{
  background-color:var(--mc-amarillo) !important; color:var(--mc-amarillo-text,#000) !important; font-weight:600;
}
#mc-productos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-rojo td{
  background-color:var(--mc-rojo) !important; color:var(--mc-rojo-text,#fff) !important; font-weight:600;
}

/* ===== Responsive (Razor: @media) ===== */
@media (max-width:840px){
  #mc-productos-wrapper .tablaIzquierda col.col-mesa   { width:16%; }
  #mc-productos-wrapper .tablaIzquierda col.col-cliente{ width:20%; }
}
@media (max-width:600px){
  #mc-productos-wrapper .tablaIzquierda col.col-acciones{ width:52px; }
  #mc-productos-wrapper .btn-icon{ width:32px; height:32px; }
  #mc-productos-wrapper .btn-icon svg{ width:18px; height:18px; }
}

/* Modo oscuro: fondo del componente en negro intenso */
#mc-productos-wrapper.is-dark {
  background: #111;
}

/* (Opcional) si quieres también la cabecera de grupo en #111 */
#mc-productos-wrapper.is-dark .cabecera-grupo th {
  background: #111;
}
</style>");
        }

        /// <summary>
        /// Used only for the per-product batch. Procesando (trimmed, any case) becomes Elaborado,
        /// and every other state, including null, becomes Procesando. The result therefore always
        /// differs from the current value, which the change count in
        /// OnConfirmadoPasarSiguienteProducto relies on.
        /// </summary>
        private static string CalcularSiguienteEstado(string? estadoActual)
        {
            return string.Equals(estadoActual?.Trim(), "Procesando", StringComparison.OrdinalIgnoreCase)
                ? "Elaborado"
                : "Procesando";
        }

        /// <summary>
        /// True once at least 600 ms have passed since the last announcement started.
        /// </summary>
        private bool PuedeSonar() => (DateTime.UtcNow - _ultimoSonidoUtc) >= _gap;

        #region OnInitializedAsync

        /// <summary>
        /// OnPedidosActualizados is subscribed before the first load, so a list published during
        /// that load reaches this component. The announcement handlers are attached only after it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Estado global
            EstadoGlobalService.OnPedidosActualizados += OnPedidosActualizados;
            await CargarPedidosAsync();
            // Returning here also skips subscribing the other handlers and starting the polling
            // loop for a view already disposed.
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            EstadoGlobalService.OnNuevosPedidos += OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa += OnCambiosMesa;

            // === Polling directo ===
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(3));
            // Reloads every 3 seconds from the thread pool. The load and StateHasChanged go through
            // InvokeAsync to run on the renderer's context, and so do the handlers the load raises.
            // Cancelling _cts ends the loop through OperationCanceledException.
            _ = Task.Run(async () =>
            {
                // WaitForNextTickAsync throws OperationCanceledException once _cts is cancelled.
                // ObjectDisposedException covers the timer or token source being disposed while
                // the loop is waiting.
                try
                {
                    // PeriodicTimer does not queue missed ticks. If a load with retries takes
                    // longer than 3 seconds, the next wait returns at once rather than piling up
                    // loads.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        await InvokeAsync(CargarPedidosAsync);
                        await InvokeAsync(StateHasChanged);

                    }
                }
                catch (OperationCanceledException) { /* cancel */ }
                catch (ObjectDisposedException) { /* cancel */ }
            }, _cts.Token);
        }
        /// <summary>
        /// Only a change of OrdenSeleccionado raises a toast; re-renders with the same value stay
        /// silent.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🍽️ Orden por producto en " + OrdenSeleccionado, "info");
            }
        }

        /// <summary>
        /// Lines whose name contains "CAMBIA A MESA" or "CAMBIO MESA" are dropped here, before
        /// BuildRenderTree applies its own state filter.
        /// </summary>
        private void OnPedidosActualizados(IReadOnlyList<MonitorCocinaDTO> lista)
        {
            // Excluye las líneas de “Cambia a Mesa”
            var pedidosFiltrados = lista
                .Where(p =>
                    !(p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) == true ||
                      p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) == true))
                .ToList();

            pedidos = pedidosFiltrados;
            // From here on, the placeholder row is never shown again for this instance.
            datosCargados = true;
            error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";

            // Limpiar anunciados que ya no están
            var vivos = pedidos.Select(p => p.NrPedido).ToHashSet();
            // Keeps the announced set bounded by the order numbers in the current list.
            _pedidosAnunciados.RemoveWhere(id => !vivos.Contains(id));

            // Queues the render on the renderer's context, whichever thread raised the event.
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Declared async void to match the event's signature. Only exceptions from
        /// AnnounceOrderAsync are caught and turned into toasts.
        /// </summary>
        private async void OnNuevosPedidosDetalle(IReadOnlyList<MonitorCocinaDTO> altas)
        {
            if (altas == null || altas.Count == 0) return;
            // A null sound mode does not count as silence, so announcements go ahead.
            if ((EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) ?? false)) return;

            var altasFiltradas = altas.Where(a =>
                a.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                a.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true).ToList();

            if (altasFiltradas.Count == 0) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Agrupa por pedido y filtra ya anunciados
            var paraAvisar = altasFiltradas
                .GroupBy(a => a.NrPedido)
                .Select(g => new
                {
                    NrPedido = g.Key,
                    Lineas = g.ToList(),
                    Mesa = g.First().NrMesa
                })
                .Where(x => !_pedidosAnunciados.Contains(x.NrPedido))
                .Take(3)
                .ToList();

            // PuedeSonar is checked per order, and the timestamp is taken before the await. For
            // example, if the first announcement returns after 200 ms, the second order fails the
            // 600 ms check and is skipped without being marked, so a later event can still
            // announce it.
            foreach (var grupo in paraAvisar)
            {
                if (!PuedeSonar()) continue;
                _ultimoSonidoUtc = DateTime.UtcNow;

                try
                {
                    await SoundService.AnnounceOrderAsync(grupo.Mesa, grupo.NrPedido, grupo.Lineas, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el pedido: " + ex.Message, "error");
                }
                // Marked even when the announcement threw, so a failing order is not retried on
                // every event.
                _pedidosAnunciados.Add(grupo.NrPedido);
            }
        }
        /// <summary>
        /// One announcement per previous-to-new table pair, using the first order number in that
        /// pair as the example. Moves are never removed from the set, so each order's move is
        /// spoken at most once while this component lives.
        /// </summary>
        private async void OnCambiosMesa(IReadOnlyList<(int NrPedido, int MesaAnterior, int MesaNueva)> cambios)
        {
            if (cambios == null || cambios.Count == 0) return;
            if ((EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) ?? false)) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // 1) Agrupar por (MesaAnterior → MesaNueva)
            //    y evitar repetir anuncios de mesas ya dichas
            var agrupadosPendientes = cambios
                .GroupBy(c => new { c.MesaAnterior, c.MesaNueva }) // un anuncio por transición
                .Select(g => new { g.Key.MesaAnterior, g.Key.MesaNueva, PedidoEjemplo = g.First().NrPedido })
                .Where(g => !_cambiosMesaAnunciados.Contains((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva)))
                .ToList();
            // Si no hay nada que decir, salimos
            if (agrupadosPendientes.Count == 0) return;

            // Skipped transitions are not marked and can be announced on a later event. A later
            // batch whose group starts with a different order number has a new key and is spoken
            // again, even for the same pair of tables.
            foreach (var g in agrupadosPendientes)
            {
                if (!PuedeSonar()) continue;
                _ultimoSonidoUtc = DateTime.UtcNow;

                // Hablar solo 1 vez por Mesa Anterior→Nueva
                try
                {
                    await SoundService.AnnounceMesaChangeAsync(g.MesaAnterior, g.MesaNueva, g.PedidoEjemplo, cfg);
                }
                catch (Exception ex)
                {
                    // The toast below still runs after a failed announcement, but neither runs
                    // when PuedeSonar skips the transition.
                    EstadoGlobalService.Notificar("❌ Error al anunciar el cambio de mesa: " + ex.Message, "error");
                }

                // Marcar como “ya dicho” para no repetir
                _cambiosMesaAnunciados.Add((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva));

                // Notificación en toast del cambio de mesa
                EstadoGlobalService.Notificar($"🔄 El pedido de la mesa {g.MesaAnterior} pasa a la mesa {g.MesaNueva}", "info");
            }
        }

        /// <summary>
        /// Loads are only published through AplicarSnapshot; on failure after three attempts 1500
        /// ms apart, nothing is applied and the table keeps its last list.
        /// </summary>
        private async Task CargarPedidosAsync()
        {
            int CodLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int NumeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            var result = await EstadoGlobalService.EjecutarConReintentoAsync(() =>
                MonitorService.ObtenerPedidosMonitorAsync(CodLocal, NumeroMonitor),
                maxIntentos: 3, retrasoMs: 1500, mensajeFinalError: "❌ No se pudo cargar la lista de pedidos.");

            if (result.Success)
            {
                // A null payload is applied as an empty list rather than skipped.
                EstadoGlobalService.AplicarSnapshot(result.Valor ?? new());
            }
        }

        #endregion

        #region ActualizarEstadoAsync
        /// <summary>
        /// Never throws: server refusals and exceptions become error toasts. This lets Task.WhenAll
        /// in the batch path complete for every line.
        /// </summary>
        private async Task ActualizarEstadoAsync(MonitorCocinaDTO pedido, string? estadoDestino = null)
        {
            try
            {
                string estadoActual = pedido.Estado?.Trim() ?? "";

                // An explicit target wins; otherwise the state toggles between Procesando and
                // Sigue.
                string nuevoEstado = !string.IsNullOrEmpty(estadoDestino)
                    ? estadoDestino
                    : estadoActual.Equals("Procesando", StringComparison.OrdinalIgnoreCase) ? "Sigue"
                      : "Procesando";

                var ok = await MonitorService.CambiarEstadoPedidoAsync(pedido, nuevoEstado);
                if (!ok)
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }

                // The local line changes only after the server confirms, so the row reflects the
                // new state before the next poll replaces the list.
                pedido.Estado = nuevoEstado;
                NotificarCambio(pedido.Nombre, estadoActual, nuevoEstado);
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        /// <summary>
        /// The toast is chosen by the new state; the previous state appears only in the fallback
        /// message.
        /// </summary>
        private void NotificarCambio(string producto, string antes, string despues)
        {
            if (despues.Equals("Procesando", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar("✅ '" + producto + "' **MARCADO** en elaboración", "success");
            else if (despues.Equals("Sigue", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar("↩️ '" + producto + "' **DESMARCADO**", "info");
            else if (despues.Equals("Elaborado", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar("🍽️ '" + producto + "' **ELABORADO**", "success");
            else
                EstadoGlobalService.Notificar($"ℹ️ Estado de '{producto}': {antes} → {despues}", "info");
        }

        #endregion

        #region ConfirmacionSigiuenteEstado

        /// <summary>
        /// The list is copied, and a null lote becomes an empty batch, which the confirmation
        /// handler then ignores.
        /// </summary>
        private void ConfirmarPasarSiguienteEstadoProducto(List<MonitorCocinaDTO> lote, string nombreProducto)
        {
            _loteAConfirmar = lote?.ToList() ?? new();
            _productoConfirmNombre = nombreProducto;
            _mensajeDialogo = $"¿Deseas pasar los {_loteAConfirmar.Count} producto(s) de \"{nombreProducto}\" al siguiente estado?";
            _mostrarDialogoConfirmacion = true;
        }

        private async Task OnConfirmadoPasarSiguienteProducto(bool confirmado)
        {
            // Hidden first so the dialog closes even when the user declines or there is nothing to
            // update.
            _mostrarDialogoConfirmacion = false;
            if (!confirmado || _loteAConfirmar.Count == 0) return;

            // Disparamos los cambios en paralelo (todas las líneas del producto)
            var antes = _loteAConfirmar.Select(p => p.Estado).ToList();
            // The calls start together and interleave at their awaits. Each one changes its line's
            // Estado only on success.
            await Task.WhenAll(_loteAConfirmar.Select(p => ActualizarEstadoAsync(p, CalcularSiguienteEstado(p.Estado))));
            // Counts lines whose state changed, which equals the server successes because the next
            // state always differs. For example, with 4 lines and 1 refusal, the toast reports 3
            // lines.
            var hechas = _loteAConfirmar.Where((p, i) => p.Estado != antes[i]).Count();

            EstadoGlobalService.Notificar($"🔁 Se actualizaron {hechas} línea(s) de \"{_productoConfirmNombre}\" al siguiente estado.", "success");
            _loteAConfirmar.Clear();
            _productoConfirmNombre = string.Empty;
        }

        #endregion

        /// <summary>
        /// Runs after every render, not only the first, with the wrapper's id as selector. The page
        /// must define M7.makeDragScrollFriendly, or the call fails with a JSException.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-productos-wrapper");
        }
        private readonly CancellationTokenSource _cts = new();
        // Polling propio
        private PeriodicTimer? _pollTimer;

        /// <summary>
        /// Cancelling stops the polling loop, and any error while cancelling or disposing the timer
        /// is ignored. The token source is disposed in finally regardless.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { }
            finally { _cts.Dispose(); }

            // Detaching the handlers means events raised after disposal no longer reach this
            // instance.
            EstadoGlobalService.OnPedidosActualizados -= OnPedidosActualizados;
            EstadoGlobalService.OnNuevosPedidos -= OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa -= OnCambiosMesa;

            await Task.CompletedTask;
        }

    }
}
