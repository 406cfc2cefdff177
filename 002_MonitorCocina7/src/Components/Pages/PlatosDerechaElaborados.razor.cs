/*
 * Shows kitchen monitor orders and lets the user mark one as pending ("Sigue") after a
 * confirmation dialog. With no FechaFiltro it loads once during initialization and then polls
 * every second from a background loop, running each load on the renderer; with a date it loads
 * that day's snapshot instead, without polling. CargarPedidosAsync is the only load path and is
 * shared by initialization, date changes and polling. A version counter lets only the newest load
 * write the list and status text. DisposeAsync disposes the timer and cancels the shared token
 * source, which ends the polling loop.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Components.Pages
{
    public partial class PlatosDerechaElaborados : ComponentBase, IAsyncDisposable
    {
        [Inject] private IThemeService ThemeService { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = null!;
        [Inject] private IMonitorService MonitorService { get; set; } = null!;

        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";

        // null = en vivo; con fecha = snapshot de ese día
        [Parameter] public DateTime? FechaFiltro { get; set; }

        /// <summary>
        /// The dialog text names the product only while a confirmation is pending; otherwise it
        /// falls back to a generic question.
        /// </summary>
        private string MensajeConfirmacion => pedidoPendiente == null
            ? "¿Deseas marcar este producto como pendiente?"
            : $"¿Deseas marcar el producto \"{pedidoPendiente.Nombre}\" como pendiente?";

        private static readonly HashSet<string> EstadosValidos = new(StringComparer.OrdinalIgnoreCase)
        { "Nueva", "Sigue", "CONT.", "Elaborado", "Procesando", "Finalizado" };

        private List<MonitorCocinaDTO> pedidos = new();
        private string ordenAnterior;
        /// <summary>
        /// Doubles as the status line, holding either the last refresh time or the failure message
        /// from the retry helper.
        /// </summary>
        private string error = "Cargando pedidos...";
        private bool datosCargados = false;

        private bool mostrarDialogoConfirmacion = false;
        private MonitorCocinaDTO? pedidoPendiente;

        // === auto-refresco ===
        private PeriodicTimer? _pollTimer;
        private readonly CancellationTokenSource _cts = new();
        private DateTime? _fechaAnterior;
        private bool _enVivoActual;
        /// <summary>
        /// Each load takes the next number from this counter. A load that is no longer the newest
        /// when its fetch returns drops its result; for example, if a poll starts load 5 and a date
        /// change starts load 6, a late load 5 sees 5 != 6 and returns.
        /// </summary>
        private long _cargaVersion;

        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync(FechaFiltro);      // refresco inicial
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga
            DecidirYArrancarModo(FechaFiltro);       // sin fecha → en vivo; con fecha → snapshot
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // firstRender is not checked, so the script helper runs after every render, not just
            // the first.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-porproducto-wrapper");
        }

        protected override async Task OnParametersSetAsync()
        {
            // ordenAnterior starts null, so the first parameter pass always posts the
            // notification.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🍽️ Orden por producto en {OrdenSeleccionado}", "info");
            }

            DateTime? fechaPedida = FechaFiltro?.Date;                    // null = en vivo
            // On the first pass _fechaAnterior is null, so live mode (null) matches and nothing
            // reloads. A date does not match, so that date gets a second load right after the one
            // in OnInitializedAsync.
            if (_fechaAnterior?.Date != fechaPedida)                      // ← cambió → re-decidir
            {
                _fechaAnterior = FechaFiltro?.Date;
                DecidirYArrancarModo(FechaFiltro);
                await CargarPedidosAsync(FechaFiltro);                    // snapshot inmediato (en vivo ya salió en OnInitializedAsync)
            }
        }

        private void DecidirYArrancarModo(DateTime? fecha)
        {
            // Disposing the old timer makes its pending WaitForNextTickAsync return false, which
            // ends the previous loop before a new one starts.
            _pollTimer?.Dispose();
            _pollTimer = null;

            _enVivoActual = fecha == null;                              // en vivo = sin filtro (vista directa)
            if (_enVivoActual)
            {
                _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
                var timerLocal = _pollTimer;                              // ← captura explícita ANTES del Task.Run
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The loop ends when the token is cancelled, which throws and is caught
                        // below, or when the timer is disposed and the wait returns false.
                        while (timerLocal != null && await timerLocal.WaitForNextTickAsync(_cts.Token))
                        {
                            // A failing tick is logged and polling carries on; only cancellation
                            // or disposal stops the loop.
                            // En el hilo del renderizador; un tic que llega justo al cambiar de modo no carga
                            try { await InvokeAsync(() => timerLocal == _pollTimer ? CargarPedidosAsync(null) : Task.CompletedTask); }
                            catch (OperationCanceledException) { return; }
                            catch (ObjectDisposedException) { return; }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"[Polling] Iteración fallida: {ex.Message}");
                                // sigue intentando en el próximo tick
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (ObjectDisposedException) { }
                }, _cts.Token);
            }
            // con fecha explícita → snapshot único desde OnParametersSetAsync; sin polling
        }

        private async Task CargarPedidosAsync(DateTime? fechaSnapshot)    // DateTime? preservado end-to-end
        {
            // Interlocked gives each concurrent call its own number, even when a poll tick and a
            // parameter change overlap.
            var miVersion = Interlocked.Increment(ref _cargaVersion);
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor, fechaSnapshot),
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos.");

            // A newer load has started, so this result would overwrite fresher data and is
            // discarded.
            if (miVersion != _cargaVersion) return;

            if (resultado.Success)
            {
                // A successful call with no payload shows an empty list, not stale orders.
                pedidos = resultado.Valor ?? new();
                datosCargados = true;
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // Clearing datosCargados on failure means the view no longer treats the previous
                // list as current.
                datosCargados = false;
                error = resultado.MensajeError;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only records the target and opens the dialog; the change happens in
        /// RespuestaConfirmacion.
        /// </summary>
        void ConfirmarMarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            pedidoPendiente = pedido;
            mostrarDialogoConfirmacion = true;
        }

        private async Task RespuestaConfirmacion(bool confirmado)
        {
            if (confirmado && pedidoPendiente != null)
            {
                await MarcarComoPendiente(pedidoPendiente);
            }
            // The pending item and the dialog flag are cleared whether or not the user confirmed.
            pedidoPendiente = null;
            mostrarDialogoConfirmacion = false;
        }

        async Task MarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            try
            {
                // The local state changes only after the server reports success; a false result or
                // an exception leaves the item as it was and raises a notification.
                if (!await MonitorService.CambiarEstadoPedidoAsync(pedido, "Sigue"))
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }
                // The DTO is updated in place so the UI shows the new state before the next load;
                // in live mode the next poll replaces the list anyway.
                pedido.Estado = "Sigue";
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al marcar como elaborado: " + ex.Message);
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        /// <summary>
        /// Disposes the timer before cancelling, so a waiting tick ends either way. Failures during
        /// cancel are ignored, and the token source is always disposed in the finally block.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                _pollTimer?.Dispose();
                _cts.Cancel();
            }
            catch { }
            finally
            {
                _cts.Dispose();
            }
            await Task.CompletedTask;
        }
    }
}
