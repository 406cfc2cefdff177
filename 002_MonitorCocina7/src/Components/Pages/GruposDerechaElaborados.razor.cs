/*
 * Blazor component that shows a kitchen monitor's orders, fetched through MonitorService for the
 * local and monitor numbers kept by EstadoGlobalService. With no date filter it runs in live mode
 * and polls every second from a background loop; with a date it loads once per change of day. Each
 * load takes a version number, so only the newest one may write pedidos and mensaje. The polling
 * loop ends when its timer is replaced, and disposal cancels _cts. Marking an order as pending
 * goes through a confirmation dialog before the service call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MonitorCocina7.Services;
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MonitorCocina7.Components.Pages
{
    public partial class GruposDerechaElaborados : IAsyncDisposable
    {
        /// <summary>
        /// Only compared with ordenAnterior to announce a change of sort order; nothing here sorts
        /// pedidos with it.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";
        /// <summary>
        /// Null selects live polling; a date loads that day's orders once each time the day
        /// changes.
        /// </summary>
        [Parameter] public DateTime? FechaFiltro { get; set; } = null;

        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        private string? ordenAnterior = null;
        private bool datosCargados = false;
        private bool mostrarDialogoConfirmacion = false;
        private MonitorCocinaDTO? pedidoPendiente = null;
        private List<MonitorCocinaDTO> pedidos = new();
        private string mensaje = "Cargando pedidos...";

        /// <summary>
        /// Cancelled in DisposeAsync; its token stops the polling loop and is checked after the
        /// first load.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        private static readonly HashSet<string> EstadosValidos = new(StringComparer.OrdinalIgnoreCase)
{
    "Nueva", "Sigue", "CONT.", "Elaborado", "Procesando", "Finalizado"
};

        /// <summary>
        /// The first load finishes before polling starts, so the first tick cannot overlap the
        /// initial fetch.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync(FechaFiltro);
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga
            DecidirYArrancarModo(FechaFiltro);
        }

        protected override async Task OnParametersSetAsync()
        {
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🍱 Orden por grupos de productos en {OrdenSeleccionado}", "info");
            }

            // Compares only dates. _fechaAnterior starts null, so a null filter skips this on the
            // first pass. A filter with a value restarts the mode and loads again right after
            // initialization.
            if (_fechaAnterior?.Date != FechaFiltro?.Date)
            {
                _fechaAnterior = FechaFiltro?.Date;
                // The mode is switched before awaiting the load, so an old polling timer is gone
                // before the new date is fetched.
                DecidirYArrancarModo(FechaFiltro);
                await CargarPedidosAsync(FechaFiltro);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-pendientes-wrapper");
        }

        // ─────────────────────────────────────────────
        // Refresh mode switching
        // ─────────────────────────────────────────────
        private DateTime? _fechaAnterior;
        private PeriodicTimer? _pollTimer;
        private bool _enVivoActual;
        /// <summary>
        /// Raised once per load and read when the load finishes, to tell whether a newer load has
        /// started since.
        /// </summary>
        private long _cargaVersion = 0;

        private void DecidirYArrancarModo(DateTime? fecha)
        {
            // Disposing the old timer makes its pending WaitForNextTickAsync return false, which
            // ends the previous polling loop.
            _pollTimer?.Dispose();
            _pollTimer = null;

            _enVivoActual = !fecha.HasValue;

            if (_enVivoActual)
            {
                // ── EN VIVO: polling cada 1s, pero sin solapes ──
                _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
                // The loop keeps its own timer so that, once _pollTimer points to a newer timer,
                // its ticks stop loading.
                var timerLocal = _pollTimer; // capturamos referencia

                _ = Task.Run(async () =>
                {
                    try
                    {
                        // WaitForNextTickAsync returns false after the timer is disposed and
                        // throws on cancellation; either one leaves the loop.
                        while (timerLocal != null && await timerLocal.WaitForNextTickAsync(_cts.Token))
                        {
                            try
                            {
                                // En el hilo del renderizador; un tic que llega justo al cambiar de modo no carga
                                await InvokeAsync(() => timerLocal == _pollTimer ? CargarPedidosAsync(null) : Task.CompletedTask);
                            }
                            catch (OperationCanceledException)
                            {
                                break; // salir limpio si se canceló
                            }
                            catch (ObjectDisposedException)
                            {
                                break; // no pintes si ya estamos disposing
                            }
                            catch (Exception ex)
                            {
                                // Log y seguimos el loop: no tumbar el timer por un fallo puntual
                                Console.WriteLine($"[Polling] Iteración fallida: {ex.Message}");
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // cancelación normal: salir sin hacer nada
                    }
                    catch (ObjectDisposedException)
                    {
                        // disposing: salir sin tocar UI
                    }
                }, _cts.Token);
            }
        }

        private async Task CargarPedidosAsync(DateTime? fechaSnapshot)
        {
            // Example: a tick starts load 7, then a date change starts load 8. When load 7
            // returns, the check below sees 7 against 8 and drops its result.
            var miVersion = Interlocked.Increment(ref _cargaVersion);
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // The service call is wrapped in a delegate so the retry helper can run it again with
            // the same snapshot date. The helper returns a failure message instead of throwing.
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor, fechaSnapshot),
                3, 1500, "❌ No se pudo cargar la lista de pedidos.");

            // A stale load returns without touching pedidos, mensaje or the render.
            if (miVersion != _cargaVersion) return; // quedó obsoleta

            if (resultado.Success)
            {
                // A successful result with no list becomes an empty list, so the view never gets
                // null.
                pedidos = resultado.Valor ?? new List<MonitorCocinaDTO>();
                datosCargados = true;
                mensaje = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
                // Loads run from the polling loop too, so the re-render is requested through
                // InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // On failure the table shows the error message instead of the last success time.
                datosCargados = false;
                mensaje = resultado.MensajeError;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only stores the order and opens the dialog; nothing changes until RespuestaConfirmacion
        /// runs.
        /// </summary>
        private void ConfirmarMarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            pedidoPendiente = pedido;
            mostrarDialogoConfirmacion = true;
        }

        /// <summary>
        /// The dialog is cleared whether or not the user confirmed, and only after the update has
        /// been awaited.
        /// </summary>
        private async Task RespuestaConfirmacion(bool confirmado)
        {
            if (confirmado && pedidoPendiente != null)
            {
                await MarcarComoPendiente(pedidoPendiente);
            }

            pedidoPendiente = null;
            mostrarDialogoConfirmacion = false;
        }

        /// <summary>
        /// Falls back to a generic question when no order is stored.
        /// </summary>
        private string MensajeConfirmacion =>
            pedidoPendiente == null
                ? "¿Deseas marcar este producto como pendiente?"
                : $"¿Deseas marcar el producto \"{pedidoPendiente.Nombre}\" como pendiente?";

        private async Task MarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            try
            {
                // The local state changes only after the service call succeeds; on failure it
                // stays as it was and an error notification is shown.
                if (!await MonitorService.CambiarEstadoPedidoAsync(pedido, "Sigue"))
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }
                // The order is changed in place, and only once the server has accepted the new
                // state.
                pedido.Estado = "Sigue";
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al marcar como elaborado: " + ex.Message);
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        /// <summary>
        /// The timer is disposed first so the loop stops waiting, then the token is cancelled. The
        /// token source is disposed even if either step throws.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                _pollTimer?.Dispose();      // 1) para el periodic timer
                _cts.Cancel();              // 2) garantiza cancel
            }
            catch { /* ya cancelado o no hay timer */ }
            finally
            {
                _cts.Dispose();             // 3) libera el token source
            }

            await Task.CompletedTask;
        }
    }
}
