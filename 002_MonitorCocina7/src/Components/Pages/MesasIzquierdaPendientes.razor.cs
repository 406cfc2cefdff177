/*
 * Keeps a kitchen monitor's list of pending order lines up to date and speaks alerts for new
 * orders and table moves. On start it subscribes to the global state service's update event, loads
 * orders once through the monitor service with retries and hands the result to AplicarSnapshot. It
 * then subscribes to new-order and table-move events and repeats the same load every second on a
 * background loop. Incoming lists drop lines whose name marks a table change, and both kinds of
 * announcement share one 600 ms gap and sets that keep an order or a move from being spoken twice.
 * Users move a table's lines to the next state after a confirmation dialog, and DisposeAsync stops
 * polling and removes all three handlers.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Components.Pages
{
    public partial class MesasIzquierdaPendientes : ComponentBase, IAsyncDisposable
    {
        #region Parámetros e inyecciones

        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IThemeService ThemeService { get; set; }
        [Inject] private ISoundService SoundService { get; set; }
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; }
        [Inject] private IMonitorService MonitorService { get; set; }

        /// <summary>
        /// Parent-supplied sort direction; OnParametersSet raises a notification each time it
        /// differs from the last value seen.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";

        #endregion

        #region Campos y estado

        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Starts with a loading message and is replaced with an update timestamp on every update,
        /// so it carries status text as well as errors.
        /// </summary>
        private string? error = "Cargando pedidos...";
        private string? ordenAnterior;
        private bool datosCargados = false;
        /// <summary>
        /// The copied lines and the table number below are held between
        /// ConfirmarPasarSiguienteEstadoMesa opening the dialog and OnConfirmadoPasarSiguienteMesa
        /// receiving the answer.
        /// </summary>
        private List<MonitorCocinaDTO> _loteAConfirmar = new();
        private bool _mostrarDialogoConfirmacion = false;
        private string _mensajeDialogo = "¿Deseas pasar los productos al siguiente estado?";
        private int _mesaConfirm = 0;

        // --- Separación mínima entre voces ---
        private static readonly TimeSpan _gap = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// Starting at MinValue lets the first announcement always pass PuedeSonar; it is set
        /// before each announcement call, so the 600 ms gap runs from when speaking starts.
        /// </summary>
        private DateTime _ultimoSonidoUtc = DateTime.MinValue;

        // Evita repetir el mismo aviso mientras el pedido siga presente
        private readonly HashSet<int> _pedidosAnunciados = new();
        private readonly HashSet<(int pedido, int antes, int nueva)> _cambiosMesaAnunciados = new();

        // --- Polling periódico independiente ---
        private readonly CancellationTokenSource _cts = new();
        private PeriodicTimer? _pollTimer;

        #endregion

        #region Métodos de utilidad

        /// <summary>
        /// Next state for a batch move: Procesando in any case, with surrounding spaces ignored,
        /// becomes Elaborado, and anything else, including null, Sigue or Elaborado, becomes
        /// Procesando. For example " procesando " gives Elaborado.
        /// </summary>
        private static string CalcularSiguienteEstado(string? estadoActual)
        {
            if (string.Equals(estadoActual?.Trim(), "Procesando", StringComparison.OrdinalIgnoreCase))
                return "Elaborado";
            return "Procesando";
        }

        // Verifica si puede sonar algo nuevo (separación mínima)
        private bool PuedeSonar() => (DateTime.UtcNow - _ultimoSonidoUtc) >= _gap;

        #endregion

        #region ciclo de vida e integracion

        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the first load so any update that load triggers already reaches
            // this component.
            EstadoGlobalService.OnPedidosActualizados += OnPedidosActualizados;
            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // Attaching these only after the cancellation check keeps a component disposed during
            // the first load from gaining handlers that DisposeAsync has already tried to remove.
            EstadoGlobalService.OnNuevosPedidos += OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa += OnCambiosMesa;

            // One-second interval; the loop awaits each load and re-render before waiting again,
            // so passes never overlap.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            _ = Task.Run(async () =>
            {
                try
                {
                    // The loop runs on a pool thread, so the load and the re-render go through
                    // InvokeAsync, and the handlers the load raises run on the renderer context.
                    // With three attempts 1500 ms apart one pass can take several seconds; ticks
                    // that fall due meanwhile do not pile up.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        await InvokeAsync(CargarPedidosAsync);
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { /* apagado normal */ }
                catch (ObjectDisposedException) { /* apagado normal */ }
            }, _cts.Token);
        }

        // Llamar a InvokeVoidAsync después de que se renderice
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // firstRender is not checked, so this script call repeats after every render of the
            // component.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-mesas-wrapper");
        }

        protected override void OnParametersSet()
        {
            // ordenAnterior starts null, so the first parameter set with a non-null value also
            // raises the notification; after that it notifies only when the value changes.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"🪑 Orden por número de mesa en {OrdenSeleccionado}", "info");
            }
        }

        private void OnPedidosActualizados(IReadOnlyList<MonitorCocinaDTO> lista)
        {
            // Drops lines whose name contains CAMBIA A MESA or CAMBIO MESA in any case; a line
            // with a null name is kept because the null check yields false.
            var filtrados = lista
                .Where(p =>
                    !(p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) ?? false) &&
                    !(p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            pedidos = filtrados;
            datosCargados = true;
            error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";

            // Limpia el set de anunciados: si un pedido ya no está, podrá volver a sonar si reaparece
            var vivos = pedidos.Select(p => p.NrPedido).ToHashSet();
            // Only orders still present stay marked as announced, so an order that leaves and
            // comes back is announced again. The set of table moves is never pruned, so each
            // order's (before, after) move is spoken once for the life of the component.
            _pedidosAnunciados.RemoveWhere(id => !vivos.Contains(id));

            // InvokeAsync schedules the re-render on the renderer's context whichever thread
            // raised the event; the returned task is not awaited.
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This is async void because it is an event handler. An exception thrown by SoundService
        /// is caught here and shown as an error notification.
        /// </summary>
        private async void OnNuevosPedidosDetalle(IReadOnlyList<MonitorCocinaDTO> altas)
        {
            if (altas == null || altas.Count == 0) return;

            var modo = EstadoGlobalService.ObtenerModoSonido();
            // A null mode counts as not silent; only "silencio" in any case mutes the
            // announcements.
            if (modo?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            var nuevosFiltrados = altas
                .Where(a => !(a.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) ?? false) &&
                            !(a.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            if (nuevosFiltrados.Count == 0) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // One entry per order number, with its table taken from the order's first line,
            // skipping orders already announced and keeping at most the first three.
            var grupos = nuevosFiltrados
                .GroupBy(a => a.NrPedido)
                .Select(g => new { NrPedido = g.Key, Lineas = g.ToList(), Mesa = g.First().NrMesa })
                .Where(x => !_pedidosAnunciados.Contains(x.NrPedido))
                .Take(3)
                .ToList();

            foreach (var g in grupos)
            {
                // A skipped order is not added to the announced set, so it can be spoken when a
                // later event lists it again. Example: three new orders and an announcement that
                // returns after 200 ms; orders two and three fall inside the 600 ms gap and wait
                // for a later event.
                if (!PuedeSonar()) continue;

                _ultimoSonidoUtc = DateTime.UtcNow;
                try
                {
                    await SoundService.AnnounceOrderAsync(g.Mesa, g.NrPedido, g.Lineas, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el pedido: " + ex.Message, "error");
                }
                // Marked even when the announcement threw, so a failing order is not retried on
                // every later event.
                _pedidosAnunciados.Add(g.NrPedido);
            }
        }

        /// <summary>
        /// async void for the same reason as the new-order handler; errors from SoundService are
        /// caught for each move separately.
        /// </summary>
        private async void OnCambiosMesa(IReadOnlyList<(int pedido, int antes, int nueva)> cambios)
        {
            if (cambios == null || cambios.Count == 0) return;

            var modo = EstadoGlobalService.ObtenerModoSonido();
            if (modo?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Agrupa por (mesaAntes → mesaNueva)
            var grupos = cambios
                .GroupBy(c => (c.antes, c.nueva))
                .Select(g => new { MesaAnterior = g.Key.antes, MesaNueva = g.Key.nueva, PedidoEjemplo = g.First().pedido })
                .Where(g => !_cambiosMesaAnunciados.Contains((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva)))
                .ToList();

            if (grupos.Count == 0) return;

            foreach (var g in grupos)
            {
                // A move skipped by the gap is neither recorded nor notified, so it can be
                // announced in a later event.
                if (!PuedeSonar()) continue;

                _ultimoSonidoUtc = DateTime.UtcNow;
                try
                {
                    await SoundService.AnnounceMesaChangeAsync(g.MesaAnterior, g.MesaNueva, g.PedidoEjemplo, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el cambio de mesa: " + ex.Message, "error");
                }
                // Only the first order of each table pair goes into the set. Example: orders 10
                // and 11 both moving from 3 to 5 give one announcement and the key (10, 3, 5); a
                // later event with only order 11 moving from 3 to 5 is announced again.
                _cambiosMesaAnunciados.Add((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva));
                // This notification follows each announced move, even one whose announcement
                // failed.
                EstadoGlobalService.Notificar($"🔄 El pedido de la mesa {g.MesaAnterior} pasa a la mesa {g.MesaNueva}", "info");
            }
        }

        private async Task CargarPedidosAsync()
        {
            var codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            var numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // Up to three attempts 1500 ms apart; the helper receives the final error text, and
            // nothing else happens here when every attempt fails.
            var res = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos.");

            if (res.Success)
            {
                // A successful call with a null value is applied as an empty list, so every
                // success applies a snapshot.
                EstadoGlobalService.AplicarSnapshot(res.Valor ?? new List<MonitorCocinaDTO>());
            }
        }

        /// <summary>
        /// With no target, toggles Procesando to Sigue and any other state to Procesando. The
        /// line's Estado changes only after the server returns true; a false result or an exception
        /// leaves it unchanged and posts an error notification.
        /// </summary>
        private async Task ActualizarEstadoAsync(MonitorCocinaDTO pedido, string? estadoDestino = null)
        {
            try
            {
                var estadoActual = pedido.Estado?.Trim() ?? "";
                var nuevoEstado = !string.IsNullOrEmpty(estadoDestino)
                    ? estadoDestino
                    : (estadoActual.Equals("Procesando", StringComparison.OrdinalIgnoreCase) ? "Sigue" : "Procesando");

                if (!await MonitorService.CambiarEstadoPedidoAsync(pedido, nuevoEstado))
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }

                pedido.Estado = nuevoEstado;
                NotificarCambio(pedido.Nombre, estadoActual, nuevoEstado);
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        /// <summary>
        /// Picks the message from the target state, ignoring case; any state other than Procesando,
        /// Sigue or Elaborado gets a generic before → after message.
        /// </summary>
        private void NotificarCambio(string producto, string antes, string despues)
        {
            if (despues.Equals("Procesando", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar($"✅ Producto '{producto}' **MARCADO** en proceso de elaboración", "success");
            else if (despues.Equals("Sigue", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar($"↩️ Producto '{producto}' **DESMARCADO** de elaboración", "info");
            else if (despues.Equals("Elaborado", StringComparison.OrdinalIgnoreCase))
                EstadoGlobalService.Notificar($"🍽️ Producto '{producto}' **ELABORADO**", "success");
            else
                EstadoGlobalService.Notificar($"ℹ️ Estado de '{producto}': {antes} → {despues}", "info");
        }

        private void ConfirmarPasarSiguienteEstadoMesa(
            List<MonitorCocinaDTO> lote,
            int nrMesa,
            string cajero)
        {
            // The list is copied, so later changes to the caller's list do not alter what gets
            // confirmed; null becomes an empty batch.
            _loteAConfirmar = lote?.ToList() ?? new List<MonitorCocinaDTO>();
            _mesaConfirm = nrMesa;

            int total = _loteAConfirmar.Count;
            // Table number 0 is shown as Barra.
            var labelMesa = nrMesa == 0 ? "Barra" : $"Mesa {nrMesa}";

            _mensajeDialogo = $"¿Deseas pasar los {total} producto(s) al siguiente estado en {labelMesa}?";
            // Only opens the dialog; the updates run when OnConfirmadoPasarSiguienteMesa receives
            // the answer.
            _mostrarDialogoConfirmacion = true;
        }

        private async Task OnConfirmadoPasarSiguienteMesa(bool confirmado)
        {
            // The dialog closes on either answer; a refusal or an empty batch stops before any
            // server call.
            _mostrarDialogoConfirmacion = false;

            if (!confirmado || _loteAConfirmar.Count == 0)
                return;

            // The updates run concurrently. The total reported afterwards counts the lines whose
            // state changed, since ActualizarEstadoAsync changes a line only once the server accepts.
            var antes = _loteAConfirmar.Select(p => p.Estado).ToList();
            await Task.WhenAll(
                _loteAConfirmar.Select(p => ActualizarEstadoAsync(p, CalcularSiguienteEstado(p.Estado))));
            // Example: lines in Procesando, Sigue and Procesando target Elaborado, Procesando and
            // Elaborado; if the server rejects the second, its Estado stays Sigue and hechas is 2.
            var hechas = _loteAConfirmar.Where((p, i) => p.Estado != antes[i]).Count();

            var labelMesa = _mesaConfirm == 0 ? "Barra" : $"Mesa {_mesaConfirm}";
            EstadoGlobalService.Notificar(
                $"🔁 Se actualizaron {hechas} producto(s) al siguiente estado en {labelMesa}.",
                "success");

            // Emptying the batch after reporting means a repeated confirmation with no new batch
            // stops at the empty check.
            _loteAConfirmar.Clear();
        }

        // Desuscribirse y parar el poller con limpieza segura
        public async ValueTask DisposeAsync()
        {
            // Cancelling first ends the polling loop's wait, and disposing the timer makes a
            // pending wait return; the source is disposed in finally even if either step throws.
            try { _cts.Cancel(); _pollTimer?.Dispose(); } catch { }
            finally { _cts.Dispose(); }

            // Quita los handlers del servicio global
            EstadoGlobalService.OnPedidosActualizados -= OnPedidosActualizados;
            EstadoGlobalService.OnNuevosPedidos       -= OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa         -= OnCambiosMesa;
            // Keeps the method async although all of its work is synchronous.
            await Task.CompletedTask;
        }

        #endregion
    }
}
