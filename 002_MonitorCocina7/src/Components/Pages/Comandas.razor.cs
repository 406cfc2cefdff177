using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Components.Pages
{
    [Route("/comandas")]
    public partial class Comandas : ComponentBase, IAsyncDisposable
    {
        [Parameter] public EventCallback CambiarVistaIzquierda { get; set; }
        [Inject] private IThemeService ThemeService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ISoundService SoundService { get; set; }
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; }
        [Inject] private IMonitorService MonitorService { get; set; }

        private List<MonitorCocinaDTO> pedidos = new();
        private string error = "Pedidos Cargados";
        private bool datosCargados = false;
        private string _mensajeConfirmacion = string.Empty;
        private DateTime _ultimoSonidoUtc = DateTime.MinValue;
        private List<DialogSeleccionVista.OpcionVista> opcionesVistaActual = new();
        private string tituloDialogoVista = "Vista izquierda";
        private bool _mostrarModal;
        private int pedidoSeleccionadoId;
        private int pedidoSeleccionadoMesa;

        private readonly HashSet<int> _pedidosAnunciados = new();
        private readonly CancellationTokenSource _cts = new();
        private static readonly TimeSpan _gap = TimeSpan.FromMilliseconds(600);
        private bool mostrarDialogoSeleccionVista;
        private PeriodicTimer? _pollTimer;
        private readonly HashSet<int> _pedidosMesaCambiada = new(); // Pedidos ya detectados con cambio de mesa
        private readonly HashSet<(int Pedido, int MesaAnterior, int MesaNueva)> _cambiosMesaAnunciados = new();

        private bool PuedeSonar() => (DateTime.UtcNow - _ultimoSonidoUtc) >= _gap;

        private bool ReservarTurnoSonido()
        {
            if (!PuedeSonar()) return false;
            _ultimoSonidoUtc = DateTime.UtcNow;
            return true;
        }

        protected override async Task OnInitializedAsync()
        {
            EstadoGlobalService.OnPedidosActualizados += OnPedidosActualizados;
            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la página se cerró durante la primera carga

            // ✅ Nos suscribimos al evento detallado
            EstadoGlobalService.OnNuevosPedidos += OnNuevosPedidosDetalle;

            EstadoGlobalService.OnCambiosMesa += OnCambiosMesa;

            // Polls every 3 s in the background. Each load runs on the renderer's dispatcher, so the
            // handlers it raises never run at the same time. The loop ends through _cts when the
            // page is disposed, and WaitForNextTickAsync then throws OperationCanceledException.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(3));

            Task.Run(async () =>
            {
                try
                {
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        await InvokeAsync(CargarPedidosAsync);
                        await InvokeAsync(StateHasChanged); // para que se refresque la UI
                    }
                }
                catch (OperationCanceledException) { /* fin normal */ }
            }, _cts.Token);
        }

        /// <summary>
        /// This runs after every render. The script marks each element with __dragInit, so repeated
        /// calls do not add handlers twice.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly",
                ".tabla-wrapper, .contenedor-tablas");
        }

        /// <summary>
        /// Receives every snapshot published by AplicarSnapshot, including the ones this page
        /// triggers from CargarPedidosAsync. Lines whose name contains "CAMBIA A MESA" or "CAMBIO MESA"
        /// are dropped here and again in OnNuevosPedidosDetalle, so they are never rendered or announced.
        /// </summary>
        private void OnPedidosActualizados(IReadOnlyList<MonitorCocinaDTO> lista)
        {
            // Filtrar los "CAMBIA A MESA" y "CAMBIO MESA" siempre
            var filtrados = lista
                .Where(p => p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                            p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true)
                .ToList();

            pedidos = filtrados;
            datosCargados = true;
            error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";

            // Limpia IDs que ya no existen en la lista actual
            var vivos = pedidos.Select(p => p.NrPedido).ToHashSet();
            // Forgets announced orders that left the snapshot, so the set stays bounded. If the
            // same order number comes back later, it is announced again.
            _pedidosAnunciados.RemoveWhere(id => !vivos.Contains(id));

            // The service may raise this event off the renderer's thread, so the render is
            // dispatched through InvokeAsync rather than called directly.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This is async void because it is an event handler. An exception thrown by
        /// AnnounceOrderAsync is caught here and shown as an error notification.
        /// </summary>
        private async void OnNuevosPedidosDetalle(IReadOnlyList<MonitorCocinaDTO> altas)
        {
            if (altas is null || altas.Count == 0) return;

            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true)
                return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Excluir líneas de "CAMBIA A MESA" y "CAMBIO MESA"
            var altasFiltradas = altas
                .Where(a => a.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                            a.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true)
                .ToList();

            if (altasFiltradas.Count == 0) return;

            // agrupar por pedido y anunciar solo pedidos nuevos
            var grupos = altasFiltradas
                .GroupBy(a => a.NrPedido)
                .Select(g => new { Pedido = g.Key, Lineas = g.ToList(), Mesa = g.First().NrMesa })
                .Where(x => !_pedidosAnunciados.Contains(x.Pedido))
                .Take(3) // anti-spam
                .ToList();

            foreach (var g in grupos)
            {
                // Sounds are spaced at least 600 ms apart. A group that arrives inside that gap is
                // skipped and stays unmarked, so a later batch can still announce it. Since each
                // announcement is awaited, a long one may already be past the gap when the next
                // group is checked.
                if (!PuedeSonar()) continue;
                _ultimoSonidoUtc = DateTime.UtcNow;

                try
                {
                    await SoundService.AnnounceOrderAsync(g.Mesa, g.Pedido, g.Lineas, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el pedido: " + ex.Message, "error");
                }
                // The order is marked once its announcement has been tried, even if it failed.
                _pedidosAnunciados.Add(g.Pedido);
            }
        }

        /// <summary>
        /// Up to 3 attempts with a 1500 ms delay. On failure nothing changes and the last list
        /// stays on screen.
        /// </summary>
        private async Task CargarPedidosAsync()
        {
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            var result = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            if (result.Success)
            {
                // Actualiza el snapshot global (esto disparará el evento al resto de vistas)
                EstadoGlobalService.AplicarSnapshot(result.Valor ?? new List<MonitorCocinaDTO>());
                // NO asignes aquí a pedidos ni pongas datosCargados = true.
                // OnPedidosActualizados se encargará de rehidratar esta vista.
            }
        }

        private async Task AlternarProcesandoSigue(MonitorCocinaDTO linea)
        {
            await ActualizarEstadoAsync(linea); // alterna Procesando <-> Sigue
        }

        private async Task MarcarElaborado(MonitorCocinaDTO linea)
        {
            await ActualizarEstadoAsync(linea, estadoDestino: "Elaborado");
        }

        /// <summary>
        /// The server is written first and the line is changed locally only once it accepts. A
        /// rejected or failed change leaves the local state untouched. With no target, Procesando
        /// toggles to Sigue, and any other or empty state toggles to Procesando.
        /// </summary>
        private async Task ActualizarEstadoAsync(MonitorCocinaDTO pedido, string? estadoDestino = null)
        {
            try
            {
                var estadoActual = pedido.Estado?.Trim() ?? "";
                var nuevoEstado = !string.IsNullOrEmpty(estadoDestino)
                    ? estadoDestino
                    : (estadoActual.Equals("Procesando", StringComparison.OrdinalIgnoreCase) ? "Sigue" : "Procesando");

                // Guardar PRIMERO en servidor
                var ok = await MonitorService.CambiarEstadoPedidoAsync(pedido, nuevoEstado);
                if (!ok)
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }

                // Reflejo inmediato en la UI local
                pedido.Estado = nuevoEstado;

                // Toasts según destino
                if (nuevoEstado.Equals("Procesando", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"✅ Producto '{pedido.Nombre}' MARCADO en elaboración", "success");
                }
                else if (nuevoEstado.Equals("Sigue", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"↩️ Producto '{pedido.Nombre}' DESMARCADO de elaboración", "info");
                }
                else if (nuevoEstado.Equals("Elaborado", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"🍽️ Producto '{pedido.Nombre}' ELABORADO", "success");
                }
                else
                {
                    EstadoGlobalService.Notificar($"ℹ️ Estado de '{pedido.Nombre}': {estadoActual} → {nuevoEstado}", "info");
                }
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        private void MostrarConfirmacion(int nrPedido, int nrMesa)
        {
            pedidoSeleccionadoId = nrPedido;
            pedidoSeleccionadoMesa = nrMesa;
            _mensajeConfirmacion = $"¿Finalizar pedido #{nrPedido} " +
                        (nrMesa > 0 ? $"de la mesa {nrMesa}" : "en barra") +
                        " (marcar todo como Elaborado)?";
            _mostrarModal = true;
        }

        /// <summary>
        /// Lines are sent one at a time. ActualizarEstadoAsync reports each failed line itself, and
        /// the "finalizado" toast is shown only when every line reached Elaborado.
        /// </summary>
        private async Task OnConfirmarFinalizarPedido(bool confirmado)
        {
            if (!confirmado)
            {
                _mostrarModal = false;
                return;
            }

            try
            {
                // The filter matches on order number only, not on table number, and it includes
                // lines in any state.
                var lineasPedido = pedidos.Where(p => p.NrPedido == pedidoSeleccionadoId).ToList();

                foreach (var linea in lineasPedido)
                {
                    await ActualizarEstadoAsync(linea, "Elaborado"); // marcar todo como elaborado
                }

                if (lineasPedido.All(l => l.Estado == "Elaborado"))
                    EstadoGlobalService.Notificar($"🍽️ Pedido #{pedidoSeleccionadoId} finalizado", "success");
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al finalizar pedido: " + ex.Message, "error");
            }
            finally
            {
                _mostrarModal = false;
            }
        }

        private async Task ConfirmarFinalizarPedido()
        {
            try
            {
                var lineasPedido = pedidos.Where(p => p.NrPedido == pedidoSeleccionadoId).ToList();

                foreach (var linea in lineasPedido)
                {
                    await ActualizarEstadoAsync(linea, "Elaborado"); // marcar todo como elaborado
                }

                _mostrarModal = false;
                if (lineasPedido.All(l => l.Estado == "Elaborado"))
                    EstadoGlobalService.Notificar($"🍽️ Pedido #{pedidoSeleccionadoId} finalizado", "success");
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al finalizar pedido: " + ex.Message, "error");
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Cancelling first makes a pending WaitForNextTickAsync exit before the timer is
            // disposed. Unsubscribing stops the service from calling back into a disposed page.
            _cts.Cancel();                           // 1) detiene el sondeo periódico
            _pollTimer?.Dispose();                  // 2) deja de encolar nuevos
            EstadoGlobalService.OnPedidosActualizados -= OnPedidosActualizados;
            EstadoGlobalService.OnNuevosPedidos -= OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa -= OnCambiosMesa;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Shortens units, for example "1 día 2 horas 5 minutos" becomes "1d 2h 5m". The longer
        /// forms are replaced before the shorter ones so that "días" does not leave an "s" behind.
        /// Null or whitespace input is returned unchanged.
        /// </summary>
        private static string CompactarTiempo(string t)
        {
            if (string.IsNullOrWhiteSpace(t)) return t;

            // Aceptamos variantes equivalentes de tu helper
            var s = t.Replace("días", "d")
                     .Replace("día", "d")
                     .Replace("horas", "h")
                     .Replace("hora", "h")
                     .Replace("minutos", "m")
                     .Replace("minuto", "m")
                     .Replace("min", "m");

            // Limpia espacios dobles
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            // “1d 02h 5m” -> “1d02h5m”  (quitamos espacios antes de d/h/m)
            s = s.Replace(" d", "d").Replace(" h", "h").Replace(" m", "m");

            return s.Trim();
        }

        private void MostrarDialogoSeleccionVista()
        {
            opcionesVistaActual = new List<DialogSeleccionVista.OpcionVista>
            {
                new() { Clave = 1, Nombre = "Mesas Agrupadas",   Icono = "table_restaurant" },
                new() { Clave = 2, Nombre = "Pedidos Agrupados", Icono = "confirmation_number" },
                new() { Clave = 3, Nombre = "Platos Agrupados",  Icono = "restaurant" },
                new() { Clave = 4, Nombre = "Grupos Agrupados",  Icono = "topic" },
                new() { Clave = 5, Nombre = "Comandas",          Icono = "receipt_long" }
            };
            mostrarDialogoSeleccionVista = true;
        }

        /// <summary>
        /// Clave values 1–5 match the options built in MostrarDialogoSeleccionVista. The chosen
        /// view is stored before the parent callback runs, so the parent can read it.
        /// </summary>
        private async Task OnSeleccionVista(int clave)
        {
            // Comandas ya está montada; elegir "Comandas" es no-op
            if (clave == 5) { mostrarDialogoSeleccionVista = false; return; }

            EstadoGlobalService.LastComandasActiva = false;
            EstadoGlobalService.LastVistaIzquierda = clave; // para restaurar al volver
            mostrarDialogoSeleccionVista = false;

            if (CambiarVistaIzquierda.HasDelegate)
                await CambiarVistaIzquierda.InvokeAsync();
        }

        private async void OnCambiosMesa(IReadOnlyList<(int nrPedido, int mesaAnterior, int mesaNueva)> cambios)
        {
            if (cambios == null || cambios.Count == 0) return;

            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true)
                return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Agrupar por (MesaAnterior, MesaNueva) para no repetir mensajes
            var gruposPorMesa = cambios
                .GroupBy(c => (c.mesaAnterior, c.mesaNueva))
                .Select(g => new { MesaAnterior = g.Key.mesaAnterior, MesaNueva = g.Key.mesaNueva, PedidoEjemplo = g.First().nrPedido })
                .Where(g => !_cambiosMesaAnunciados.Contains((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva)))
                .ToList();

            if (gruposPorMesa.Count == 0) return;

            foreach (var g in gruposPorMesa)
            {
                if (!PuedeSonar()) continue;
                _ultimoSonidoUtc = DateTime.UtcNow;

                // 🔊 Anunciar cambio de mesa
                try
                {
                    await SoundService.AnnounceMesaChangeAsync(g.MesaAnterior, g.MesaNueva, g.PedidoEjemplo, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el cambio de mesa: " + ex.Message, "error");
                }

                // Marcar como anunciado
                _cambiosMesaAnunciados.Add((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva));

                // 🔔 Toast informativo
                EstadoGlobalService.Notificar($"🔄 El pedido de la mesa {g.MesaAnterior} pasa a la mesa {g.MesaNueva}", "info");
            }

            // ✅ Marcar las mesas destino para animación visual en la tarjeta
            foreach (var g in gruposPorMesa)
            {
                // Every group from this batch is added here, including groups skipped by the sound
                // gap. The set is keyed by table, not order, and is never cleared, so the blinking
                // frame stays until the page is recreated. This method does not request a render,
                // so the frame appears on the next refresh.
                _pedidosMesaCambiada.Add(g.MesaNueva); // se añade la mesa destino, así se pinta en la tarjeta correcta
            }
        }
    }
}
