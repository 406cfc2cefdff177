/*
 * Shows a kitchen monitor's orders as a table grouped by table number, reloads them from the
 * monitor service, and lets a user send a finished item back to pending. With no date filter it
 * runs in live mode, where a one-second PeriodicTimer loop reloads through CargarPedidosAsync and
 * its version counter discards any response overtaken by a newer load. With a date it loads once,
 * shows more states and offers no action buttons. The confirm dialog goes through
 * ConfirmarMarcarComoPendiente, then RespuestaConfirmacion, then MarcarComoPendiente. DisposeAsync
 * stops the timer and cancels the shared token that ends the polling loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;

namespace MonitorCocina7.Components.Pages
{
    public class MesasDerechaElaborados : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Five columns, matching the five cells in every order row, the 3 + 2 colspan of each
        /// group header and the colspan of 5 in the empty row; the widths come from the col-* rules
        /// in Estilos.
        /// </summary>
        private const string ColumnasMarkup =
            "<colgroup><col class=\"col-unidades\">" +
            "<col class=\"col-nombre\">" +
            "<col class=\"col-tiempo\">" +
            "<col class=\"col-cliente\">" +
            "<col class=\"col-acciones\"></colgroup>";

        private const string IconoPendienteMarkup =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\" fill=\"currentColor\" aria-hidden=\"true\">" +
            "<path fill-rule=\"evenodd\" d=\"M12 8a.5.5 0 0 1-.5.5H5.707l2.147 2.146a.5.5 0 0 1-.708.708l-3-3a.5.5 0 0 1 0-.708l3-3a.5.5 0 1 1 .708.708L5.707 7.5H11.5A.5.5 0 0 1 12 8\"></path></svg>";

        /// <summary>
        /// Every rule is scoped under the #mc-mesas-mini-wrapper id, and the dark variants apply
        /// only when BuildRenderTree adds is-dark to that wrapper.
        /// </summary>
        private const string Estilos = @"<style>
/* ===== Wrapper con scroll/drag ===== */
#mc-mesas-mini-wrapper{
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
#mc-mesas-mini-wrapper.dragging{ cursor:grabbing; }

/* ===== Tabla base ===== */
#mc-mesas-mini-wrapper .tablaIzquierda{
  width:100%;
  border-collapse:collapse;
  border-spacing:0;
  table-layout:fixed;
}
#mc-mesas-mini-wrapper .tablaIzquierda th,
#mc-mesas-mini-wrapper .tablaIzquierda td{
  box-sizing:border-box;
  padding:12px 8px;
  white-space:nowrap; overflow:hidden; text-overflow:ellipsis;
  line-height:1.0; text-align:left;
}

/* Cabecera de bloque (mesa) — modo claro */
#mc-mesas-mini-wrapper .cabecera-grupo th{
  color:#f5f5f5;
  background:#333;
  font-weight:700;
}

/* Colgroup (5 columnas) */
#mc-mesas-mini-wrapper .tablaIzquierda col.col-unidades { width:12%; }
#mc-mesas-mini-wrapper .tablaIzquierda col.col-nombre   { width:46%; }
#mc-mesas-mini-wrapper .tablaIzquierda col.col-tiempo   { width:14%; }
#mc-mesas-mini-wrapper .tablaIzquierda col.col-cliente  { width:auto; }
#mc-mesas-mini-wrapper .tablaIzquierda col.col-acciones { width:60px; }

/* Celdas — modo claro */
#mc-mesas-mini-wrapper .tablaIzquierda td{
  background:transparent; color:#000; border:none; cursor:pointer;
}
#mc-mesas-mini-wrapper .tablaIzquierda td.unidades{ text-align:right; }

/* Acciones a la derecha */
#mc-mesas-mini-wrapper .tablaIzquierda td.btnElaborado{
  text-align:right; padding-right:4px; padding-left:0;
}

/* Botón de acción — claro */
#mc-mesas-mini-wrapper .btn-icon{
  width:40px; height:40px;
  display:inline-flex; align-items:center; justify-content:center;
  border-radius:6px;
  border:1px solid rgba(0,0,0,.28);
  background:#e9e9e9; color:#000;
  line-height:0; padding:0;
  box-shadow:0 1px 0 rgba(0,0,0,.08);
  cursor:pointer;
}
#mc-mesas-mini-wrapper .btn-icon:hover{ filter:brightness(.96); }
#mc-mesas-mini-wrapper .btn-icon svg{ width:22px; height:22px; display:block; fill:currentColor; }

/* ---------- Responsive ---------- */
@media (max-width:840px){
  #mc-mesas-mini-wrapper .tablaIzquierda col.col-nombre { width:44%; }
  #mc-mesas-mini-wrapper .tablaIzquierda col.col-tiempo { width:12%; }
}
@media (max-width:600px){
  #mc-mesas-mini-wrapper .tablaIzquierda col.col-acciones{ width:52px; }
  #mc-mesas-mini-wrapper .btn-icon{ width:32px; height:32px; }
  #mc-mesas-mini-wrapper .btn-icon svg{ width:18px; height:18px; }
}

/* ===========================================================
   MODO OSCURO local (solo con .is-dark en el wrapper)
   =========================================================== */
#mc-mesas-mini-wrapper.is-dark .tablaIzquierda td{
  color:#e6e6e6; background:transparent; border-color:#2a2a2a;
}
#mc-mesas-mini-wrapper.is-dark .tablaIzquierda th{
  background:#232323; color:#eaeaea; border-bottom:1px solid #333;
}
#mc-mesas-mini-wrapper.is-dark .cabecera-grupo th{
  background:#111; color:#f2f2f2; border-bottom:1px solid #3a3a3a;
}
/* Botón en oscuro */
#mc-mesas-mini-wrapper.is-dark .btn-icon{
  background:rgba(255,255,255,.10);
  border:1px solid rgba(255,255,255,.24);
  color:#f0f0f0;
  box-shadow:none;
}
#mc-mesas-mini-wrapper.is-dark .btn-icon:hover{
  background:rgba(255,255,255,.16);
}
/* Separadores sutiles en filas */
#mc-mesas-mini-wrapper.is-dark .tablaIzquierda tr + tr td{
  box-shadow: inset 0 1px 0 rgba(255,255,255,.03);
}
</style>";

        /// <summary>
        /// Replaced as a whole by each successful load; rows are never added or removed one by one,
        /// though MarcarComoPendiente edits a row's Estado in place.
        /// </summary>
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Holds a status text rather than only errors: a timestamped success message after a load,
        /// or the service's message after a failed one.
        /// </summary>
        private string? error = "Cargando pedidos...";

        [Parameter]
        public string OrdenSeleccionado { get; set; } = "Ascendente";

        [Parameter]
        public DateTime? FechaFiltro { get; set; }

        /// <summary>
        /// Starts as null, so the first OnParametersSetAsync always counts as an order change and
        /// sends one notification.
        /// </summary>
        private string ordenAnterior;
        private bool datosCargados = false;
        private bool mostrarDialogoConfirmacion = false;
        private MonitorCocinaDTO? pedidoPendiente;

        private PeriodicTimer? _pollTimer;
        /// <summary>
        /// Shared by the polling loop and DisposeAsync; cancelling it ends any wait on the timer,
        /// and OnInitializedAsync checks it after the first load.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        [Inject]
        private IThemeService ThemeService { get; set; } = default!;

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;

        [Inject]
        private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// Compared case-insensitively against the trimmed Estado, so " elaborado " matches
        /// Elaborado; used only when a date filter is set.
        /// </summary>
        private static readonly HashSet<string> EstadosValidos = new(StringComparer.OrdinalIgnoreCase)
        {
            "Nueva", "Sigue", "CONT.", "Elaborado", "Procesando", "Finalizado"
        };

        /// <summary>
        /// Keeps only the date part, so OnParametersSetAsync reacts to a change of day and not of
        /// time.
        /// </summary>
        private DateTime? _fechaAnterior;

        // Estado del modo y versionado de cargas
        private bool _enVivoActual = false;
        /// <summary>
        /// Incremented once per load through Interlocked; a load applies its result only if the
        /// counter still equals the value it took.
        /// </summary>
        private long _cargaVersion = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Null rows are dropped first; the query stays lazy and is evaluated again by Any and
            // by the foreach below.
            var lista = pedidos?.Where(p => p is not null);

            // Historical mode keeps rows whose state is in EstadosValidos; live mode keeps rows
            // with no state or Elaborado, so a row set to "Sigue" disappears on the next render.
            if (FechaFiltro.HasValue)
            {
                lista = lista?.Where(p => !string.IsNullOrWhiteSpace(p.Estado) && EstadosValidos.Contains(p.Estado.Trim()));
            }
            else
            {
                lista = lista?.Where(p =>
                        string.IsNullOrWhiteSpace(p.Estado) ||
                        p.Estado.Trim().Equals("Elaborado", StringComparison.OrdinalIgnoreCase));
            }

            // Groups come out in first-appearance order and are sorted by table number only when
            // OrdenSeleccionado is exactly "Ascendente" or "Descendente"; any other value keeps
            // that order.
            var agrupados = lista?.GroupBy(p => p.NrMesa);

            if (OrdenSeleccionado == "Ascendente")
                agrupados = agrupados?.OrderBy(g => g.Key);
            else if (OrdenSeleccionado == "Descendente")
                agrupados = agrupados?.OrderByDescending(g => g.Key);

            // Sequence numbers are fixed per call site, as the Blazor diff needs, so the loops
            // reuse the same numbers for each group and row.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : ""));
            builder.AddAttribute(2, "id", "mc-mesas-mini-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            builder.AddMarkupContent(5, ColumnasMarkup);

            if (agrupados != null && agrupados.Any())
            {
                foreach (var grupo in agrupados)
                {
                    // Table number 0 is shown as Barra; for example key 7 gives "Mesa 7".
                    string tituloMesa = grupo.Key == 0 ? "Barra" : $"Mesa {grupo.Key}";
                    // The header shows the cashier of the group's first row, or an empty string if
                    // that name is null.
                    string nombreCajero = grupo.FirstOrDefault()?.NombreCajero ?? "";

                    builder.OpenElement(6, "tr");
                    builder.AddAttribute(7, "class", "cabecera-grupo");
                    builder.OpenElement(8, "th");
                    builder.AddAttribute(9, "colspan", "3");
                    builder.AddAttribute(10, "style", "padding:8px 12px;");
                    builder.AddContent(11, tituloMesa);
                    builder.CloseElement();
                    builder.OpenElement(12, "th");
                    builder.AddAttribute(13, "colspan", "2");
                    builder.AddAttribute(14, "style", "padding:8px 12px; text-align:right;");
                    builder.AddContent(15, nombreCajero);
                    builder.CloseElement();
                    builder.CloseElement();

                    foreach (var pedido in grupo)
                    {
                        builder.OpenElement(16, "tr");

                        builder.OpenElement(17, "td");
                        builder.AddAttribute(18, "class", "unidades");
                        builder.AddContent(19, "x ");
                        builder.AddContent(20, pedido.Cantidad);
                        builder.CloseElement();

                        builder.OpenElement(21, "td");
                        builder.AddAttribute(22, "class", "nombreProducto");
                        builder.AddContent(23, pedido.Nombre);
                        builder.CloseElement();

                        builder.OpenElement(24, "td");
                        builder.AddAttribute(25, "class", "tiempoPedido");
                        builder.AddContent(26, pedido.Hora);
                        builder.CloseElement();

                        builder.OpenElement(27, "td");
                        builder.AddAttribute(28, "class", "cliente");
                        builder.AddContent(29, pedido.NombreCajero);
                        builder.CloseElement();

                        builder.OpenElement(30, "td");
                        builder.AddAttribute(31, "class", "btnElaborado");
                        // Only live mode offers the action, so historical rows get an empty action
                        // cell.
                        if (!FechaFiltro.HasValue)
                        {
                            builder.OpenElement(32, "button");
                            builder.AddAttribute(33, "class", "btn-icon");
                            builder.AddAttribute(34, "title", "Marcar como pendiente");
                            // The lambda captures this iteration's pedido, so each button opens
                            // the dialog for its own row.
                            builder.AddAttribute(35, "onclick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarMarcarComoPendiente(pedido)));
                            // Keeps the click from bubbling up to the row and the wrapper.
                            builder.AddEventStopPropagationAttribute(36, "onclick", true);
                            builder.AddMarkupContent(37, IconoPendienteMarkup);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(38, "<tr><td colspan=\"5\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();

            // The dialog exists in the tree only while the flag is set, and VisibleChanged writes
            // the flag back when the dialog closes itself.
            if (mostrarDialogoConfirmacion)
            {
                builder.OpenComponent<DialogConfirmacion>(39);
                builder.AddComponentParameter(40, "Visible", true);
                builder.AddComponentParameter(41, "VisibleChanged",
                    EventCallback.Factory.Create<bool>(this, (bool valor) => { mostrarDialogoConfirmacion = valor; }));
                builder.AddComponentParameter(42, "Titulo", "Confirmar acción");
                builder.AddComponentParameter(43, "Mensaje", MensajeConfirmacion);
                builder.AddComponentParameter(44, "OnConfirmado",
                    EventCallback.Factory.Create<bool>(this, RespuestaConfirmacion));
                builder.CloseComponent();
            }

            // The style block is emitted after the table on every render.
            builder.AddMarkupContent(45, Estilos);
        }

        /// <summary>
        /// The first load finishes before the mode is chosen, so live polling starts only after
        /// that load.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync(FechaFiltro);
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga
            DecidirYArrancarModo(FechaFiltro);
        }

        private string MensajeConfirmacion => pedidoPendiente == null
            ? "¿Deseas marcar este producto como pendiente?"
            : $"¿Deseas marcar el producto \"{pedidoPendiente.Nombre}\" como pendiente?";

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, not only the first, passing the wrapper's id selector.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-mesas-mini-wrapper");
        }

        protected override async Task OnParametersSetAsync()
        {
            // A change of ordering only sends a notification here; the reordering itself happens
            // in BuildRenderTree.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🪑 Orden por número de mesa en {OrdenSeleccionado}");
            }

            // Compares date parts only, with null equal to null. Moving from 10:00 to 15:00 on the
            // same day reloads nothing, while clearing the filter switches back to live mode.
            if (_fechaAnterior?.Date != FechaFiltro?.Date)
            {
                _fechaAnterior = FechaFiltro?.Date;
                // The mode is switched before loading, so the old timer stops first. If a poll
                // load was already running with version N, this load takes N+1 and the older
                // result is dropped.
                DecidirYArrancarModo(FechaFiltro);
                await CargarPedidosAsync(FechaFiltro);
            }
        }

        private void DecidirYArrancarModo(DateTime? fecha)
        {
            // Detener cualquier polling previo
            _pollTimer?.Dispose();
            // Disposing a PeriodicTimer makes a pending WaitForNextTickAsync return false, which
            // ends the old loop.
            _pollTimer = null;

            // Live mode means no date: a null date both starts polling and is passed to every
            // polling load.
            _enVivoActual = fecha == null;

            if (_enVivoActual)
            {
                _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
                var timerLocal = _pollTimer; // capturamos referencia local para el loop
                // The loop runs off the render thread, so each load is run through InvokeAsync on
                // the renderer's context, where a tick that fired just before a mode change sees
                // the new timer and loads nothing. Each tick awaits the whole load before waiting
                // again, so one loop never runs two loads at once.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Ends when the timer is disposed, which returns false, or when the token
                        // is cancelled, which throws and is caught outside.
                        while (timerLocal != null && await timerLocal.WaitForNextTickAsync(_cts.Token))
                        {
                            try
                            {
                                // Forzar real en la llamada de polling
                                await InvokeAsync(() => timerLocal == _pollTimer ? CargarPedidosAsync(null) : Task.CompletedTask);
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation during a load stops polling instead of waiting for
                                // another tick.
                                break;
                            }
                            catch (ObjectDisposedException)
                            {
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is only logged, and the loop keeps waiting for
                                // the next tick.
                                Console.WriteLine($"[Polling] Iteración fallida: {ex.Message}");
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancelado por CancellationToken
                    }
                    catch (ObjectDisposedException)
                    {
                        // El timer se disposeó; terminamos limpio
                    }
                }, _cts.Token);
            }
            // Si no es en vivo, no arrancamos polling
        }

        /// <summary>
        /// Carga pedidos con versionado para evitar que respuestas viejas
        /// pisen a más nuevas.
        /// </summary>
        private async Task CargarPedidosAsync(DateTime? fechaSnapshot)
        {
            // Incrementamos versión; nuestra snapshot es la versión actual
            var miVersion = Interlocked.Increment(ref _cargaVersion);

            // Both values are read again on each load rather than kept from the first one.
            var codLocal = EstadoGlobalService.ObtenerCodLocal();
            var numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor();

            // Retries through EstadoGlobalService with at most 3 attempts, each using the date
            // captured when this load started.
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor, fechaSnapshot),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            // Solo aplica la respuesta si sigue siendo la última carga
            if (miVersion != _cargaVersion)
                return;

            // Reached only by the latest load. For example, if loads 5 and 6 overlap and 5
            // finishes last, 5 != 6 and it returns before changing any state.
            if (resultado.Success)
            {
                // A null value becomes an empty list, so the table shows its empty row.
                pedidos = resultado.Valor ?? new();
                datosCargados = true;
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
                // InvokeAsync is needed because a load can resume off the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // The previous pedidos stay in place, so the table keeps showing the last good
                // data.
                datosCargados = false;
                error = resultado.MensajeError;
                await InvokeAsync(StateHasChanged);
            }
        }

        private void ConfirmarMarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            // Only remembers the row; nothing is sent until the dialog confirms.
            pedidoPendiente = pedido;
            mostrarDialogoConfirmacion = true;
        }

        private async Task RespuestaConfirmacion(bool confirmado)
        {
            // Both cancel and confirm clear the pending row and close the dialog afterwards.
            if (confirmado && pedidoPendiente != null)
                await MarcarComoPendiente(pedidoPendiente);

            pedidoPendiente = null;
            mostrarDialogoConfirmacion = false;
        }

        /// <summary>
        /// The local state changes to "Sigue" only after the service call succeeds. Live filtering
        /// then hides the row on the next render. If the call fails, the row stays as it was and
        /// an error notification is shown.
        /// </summary>
        private async Task MarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            try
            {
                // A false result and an exception both leave Estado unchanged; only the
                // notification text differs.
                if (!await MonitorService.CambiarEstadoPedidoAsync(pedido, "Sigue"))
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }
                // The change is made on the same object held in pedidos, so it shows without a
                // reload until the next successful load replaces the whole list.
                pedido.Estado = "Sigue";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Error al marcar como elaborado: {ex.Message}");
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Disposing the timer and cancelling the token both end the polling loop. Failures
                // here are ignored so that the token source is still disposed.
                _pollTimer?.Dispose();
                _cts.Cancel();
            }
            catch { }

            _cts.Dispose();
            await Task.CompletedTask;
        }
    }
}
