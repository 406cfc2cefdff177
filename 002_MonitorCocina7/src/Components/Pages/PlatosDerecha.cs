/*
 * Renders the kitchen monitor's finished dishes as a six-column table. Only dishes whose Estado is
 * "Elaborado" are shown, grouped by table and order number and sorted by parsed time, ascending or
 * descending according to OrdenSeleccionado. After a first load in OnInitializedAsync, a
 * background loop reloads the list about once a second. It marshals each load and re-render
 * through InvokeAsync so the shared fields are written on the renderer's context. Each row's
 * button opens a confirmation dialog, and confirming sends the "Sigue" state to the server.
 * DisposeAsync cancels the shared token and the timer to end the loop.
 */
using RenviRix.Models.DTOs;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MonitorCocina7.Components.Pages
{
    /// <summary>
    /// Implements IAsyncDisposable so the renderer calls DisposeAsync when the component is
    /// removed, which is what stops the polling loop.
    /// </summary>
    public class PlatosDerecha : ComponentBase, IAsyncDisposable
    {
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        /// <summary>
        /// Only the exact string "Descendente" selects descending order in ObtenerPedidosAgrupados;
        /// any other value, including different casing, sorts ascending.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";

        /// <summary>
        /// Replaced as a whole on each successful load and read on every render through
        /// ObtenerPedidosAgrupados.
        /// </summary>
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Rendered in the single full-width cell whenever datosCargados is false, so this initial
        /// text is what shows before the first load completes.
        /// </summary>
        private string error = "Pedidos Cargados";
        /// <summary>
        /// Shared by the polling loop and Task.Run in OnInitializedAsync and cancelled in
        /// DisposeAsync; after disposal its token must not be used again.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private bool datosCargados = false;

        // Confirmación
        private bool mostrarDialogoConfirmacion = false;
        /// <summary>
        /// Holds the dish between the button click and the dialog's answer; RespuestaConfirmacion
        /// clears it whatever the answer.
        /// </summary>
        private MonitorCocinaDTO? pedidoPendiente = null;

        /// <summary>
        /// Falls back to a generic question if the dialog renders while no dish is pending.
        /// </summary>
        private string MensajeConfirmacion =>
            pedidoPendiente == null
                ? "¿Deseas marcar este producto como pendiente?"
                : $"¿Deseas marcar el producto \"{pedidoPendiente.Nombre}\" como pendiente?";

        /// <summary>
        /// Stays null if the component is disposed before the first load finishes, which is why
        /// DisposeAsync uses a null-conditional dispose.
        /// </summary>
        private PeriodicTimer? _pollTimer;

        // === Render ===
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Recomputed on every render from the current pedidos, so a local Estado change or a
            // new poll result shows up at the next render.
            var grupos = ObtenerPedidosAgrupados();

            builder.OpenElement(0, "div");
            // When the theme is not dark the class is "tabla-wrapper " with a trailing space;
            // "is-dark" switches on the dark block at the end of EstilosCss.
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : null));
            // This id is the target of the JS call in OnAfterRenderAsync and the prefix of every
            // selector in EstilosCss.
            builder.AddAttribute(2, "id", "mc-derecha-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            // Six col elements match the six cells per row and the colspan of 6 used by the status
            // and empty-list rows.
            builder.AddMarkupContent(5, "<colgroup><col class=\"col-unidades\">\r\n            <col class=\"col-nombre\">\r\n            <col class=\"col-cliente\">\r\n            <col class=\"col-mesa\">\r\n            <col class=\"col-hora\">\r\n            <col class=\"col-acciones\"></colgroup>");

            // Three outcomes: failed or not yet loaded shows the error text, loaded with groups
            // shows rows, and loaded but empty shows the no-orders message.
            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "6");
                builder.AddContent(9, error);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (grupos.Any())
            {
                // Groups are flattened into plain rows; the group shows only through the table
                // column repeated on each row.
                foreach (var grupo in grupos)
                {
                    foreach (var pedido in grupo.Productos)
                    {
                        // Every row reuses the same sequence numbers and no key is set, so the
                        // diff matches rows by position between renders.
                        builder.OpenElement(10, "tr");

                        builder.OpenElement(11, "td");
                        builder.AddAttribute(12, "class", "unidadesTbDr");
                        builder.AddContent(13, "x ");
                        builder.AddContent(14, pedido.Cantidad);
                        builder.CloseElement();
                        builder.AddMarkupContent(15, "\r\n                        ");

                        builder.OpenElement(16, "td");
                        builder.AddAttribute(17, "class", "nombreProductoTbDr");
                        builder.AddContent(18, pedido.Nombre);
                        builder.CloseElement();
                        builder.AddMarkupContent(19, "\r\n                        ");

                        builder.OpenElement(20, "td");
                        builder.AddAttribute(21, "class", "cliente");
                        builder.AddContent(22, pedido.NombreCajero);
                        builder.CloseElement();
                        builder.AddMarkupContent(23, "\r\n                        ");

                        builder.OpenElement(24, "td");
                        builder.AddAttribute(25, "class", "mesa");
                        // Table 0 is shown as "Barra"; table 5 shows as "Mesa : 5".
                        builder.AddContent(26, grupo.Mesa == 0 ? "Barra" : $"Mesa : {grupo.Mesa}");
                        builder.CloseElement();
                        builder.AddMarkupContent(27, "\r\n                        ");

                        builder.OpenElement(28, "td");
                        builder.AddAttribute(29, "class", "tiempoPedidoTbDr");
                        // Shows the raw Hora string, not the value ParseHora used for sorting.
                        builder.AddContent(30, pedido.Hora);
                        builder.CloseElement();
                        builder.AddMarkupContent(31, "\r\n                        ");

                        builder.OpenElement(32, "td");
                        builder.AddAttribute(33, "class", "td-acciones");
                        builder.OpenElement(34, "button");
                        builder.AddAttribute(35, "class", "btn-icon");
                        builder.AddAttribute(36, "title", "Marcar como pendiente");
                        // foreach gives each iteration its own pedido variable, so each button's
                        // lambda captures its own dish.
                        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarMarcarComoPendiente(pedido)));
                        // Keeps the click from reaching the wrapper and other ancestor elements.
                        builder.AddEventStopPropagationAttribute(38, "onclick", true);
                        builder.AddMarkupContent(39, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\" fill=\"currentColor\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M12 8a.5.5 0 0 1-.5.5H5.707l2.147 2.146a.5.5 0 0 1-.708.708l-3-3a.5.5 0 0 1 0-.708l3-3a.5.5 0 1 1 .708.708L5.707 7.5H11.5A.5.5 0 0 1 12 8\"></path></svg>");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(40, "<tr><td colspan=\"6\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();

            // VisibleChanged lets the dialog close itself by clearing the flag without touching
            // pedidoPendiente; OnConfirmado routes the answer to RespuestaConfirmacion.
            if (mostrarDialogoConfirmacion)
            {
                builder.OpenComponent<DialogConfirmacion>(41);
                builder.AddComponentParameter(42, "Visible", true);
                builder.AddComponentParameter(43, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool valor) => { mostrarDialogoConfirmacion = valor; }));
                builder.AddComponentParameter(44, "Titulo", "Confirmar acción");
                builder.AddComponentParameter(45, "Mensaje", MensajeConfirmacion);
                builder.AddComponentParameter(46, "OnConfirmado", EventCallback.Factory.Create<bool>(this, RespuestaConfirmacion));
                builder.CloseComponent();
            }

            // The style block is emitted inside the component markup on every render.
            builder.AddMarkupContent(47, EstilosCss);
        }

        protected override async Task OnInitializedAsync()
        {
            await CargarPedidosAsync();
            // DisposeAsync already ran during the first load, so a timer created now would never
            // be disposed and the loop would start on a disposed token.
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // Temporizador: re-hidrata cada segundo
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            // Passing the token to Task.Run means the loop never starts if cancellation came
            // first. Cancellation surfaces as OperationCanceledException and disposal as
            // ObjectDisposedException, and both are swallowed so the loop ends quietly.
            _ = Task.Run(async () =>
            {
                try
                {
                    // PeriodicTimer does not queue missed ticks. If a load with retries takes
                    // several seconds, the next wait returns at once rather than running several
                    // loads back to back, so only one load from this loop is in flight at a time.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        // This runs off the Blazor sync context, so the load is marshalled through
                        // InvokeAsync too, and pedidos, error and datosCargados are written on the
                        // renderer's context.
                        await InvokeAsync(CargarPedidosAsync);   // consulta al WS
                        // CargarPedidosAsync does not request a render itself, and timer-driven
                        // changes trigger none, so this explicit call is what updates the table.
                        await InvokeAsync(StateHasChanged);      // refresca UI en el hilo UI
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // firstRender is not checked, so this call repeats after every render, including the
            // one after each poll.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-derecha-wrapper");
        }

        private async Task CargarPedidosAsync()
        {
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            // With maxIntentos 3 and retrasoMs 1500, a failing server can keep this await pending
            // for several seconds, and the polling loop waits for it before its next tick.
            var resultado = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            if (resultado.Success)
            {
                // A successful result with a null value becomes an empty list, which renders the
                // "No hay pedidos disponibles." row.
                pedidos = resultado.Valor ?? new();
                datosCargados = true;
                error = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            }
            else
            {
                // On failure the table shows the error message instead of rows. The previous
                // pedidos list is kept but is not rendered while datosCargados is false.
                datosCargados = false;
                error = resultado.MensajeError;
            }
        }

        // === Confirmación para marcar como pendiente ===
        private void ConfirmarMarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            // The button's event callback triggers a re-render, which picks up the flag and opens
            // the dialog.
            pedidoPendiente = pedido;
            mostrarDialogoConfirmacion = true;
        }

        /// <summary>
        /// The server call is awaited before the flag is cleared, so the dialog stays open until
        /// the server answers.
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

        // === Acciones ===
        private async Task MarcarComoPendiente(MonitorCocinaDTO pedido)
        {
            try
            {
                // The server is updated first, and the local Estado changes only when the call
                // returns true. Once the dish is "Sigue", the Elaborado filter drops it from the
                // next render, and the next poll replaces the list from the server anyway.
                if (!await MonitorService.CambiarEstadoPedidoAsync(pedido, "Sigue"))
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }
                pedido.Estado = "Sigue";
            }
            catch (Exception ex)
            {
                // A failure is logged and shown to staff; the dish stays in the list.
                Console.WriteLine("❌ Error al marcar como pendiente: " + ex.Message);
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }

        // ================== Agrupación y parse ==================
        private IEnumerable<(
            int Mesa,
            int Pedido,
            TimeOnly HoraGrupo,
            List<MonitorCocinaDTO> Productos
        )> ObtenerPedidosAgrupados()
        {
            // Null entries and null Estado are excluded; Estado is trimmed and compared
            // case-insensitively, so " elaborado " passes.
            var agrupados = pedidos
                .Where(p => p != null && p.Estado?.Trim().Equals("Elaborado", StringComparison.OrdinalIgnoreCase) == true)
                .GroupBy(p => new { p.NrMesa, p.NrPedido })
                .Select(g =>
                {
                    // NrMesa and NrPedido are the same for every dish in a group, so within a
                    // group the order is effectively time, then Linea.
                    var lista = OrdenSeleccionado == "Descendente"
                        ? g.OrderByDescending(x => ParseHora(x.Hora))
                           .ThenByDescending(x => x.NrMesa)
                           .ThenByDescending(x => x.NrPedido)
                           .ThenByDescending(x => x.Linea)
                           .ToList()
                        : g.OrderBy(x => ParseHora(x.Hora))
                           .ThenBy(x => x.NrMesa)
                           .ThenBy(x => x.NrPedido)
                           .ThenBy(x => x.Linea)
                           .ToList();

                    // After sorting, the first dish gives the group's time: the earliest when
                    // ascending, the latest when descending. GroupBy yields no empty groups, so
                    // the MaxValue branch is only a guard.
                    var horaGrupo = lista.Count > 0 ? ParseHora(lista[0].Hora) : TimeOnly.MaxValue;
                    return (
                        Mesa: g.Key.NrMesa,
                        Pedido: g.Key.NrPedido,
                        HoraGrupo: horaGrupo,
                        Productos: lista
                    );
                });

            // Ascending example: groups whose times are 12:05 and 12:01 come out 12:01 first, and
            // equal times fall back to table, then order. ToList evaluates the grouping once per
            // render.
            return OrdenSeleccionado == "Descendente"
                ? agrupados.OrderByDescending(g => g.HoraGrupo).ThenByDescending(g => g.Mesa).ThenByDescending(g => g.Pedido).ToList()
                : agrupados.OrderBy(g => g.HoraGrupo).ThenBy(g => g.Mesa).ThenBy(g => g.Pedido).ToList();

        }

        private static TimeOnly ParseHora(string? hora)
        {
            // Missing or unparsable times become MaxValue, so those dishes sort last when
            // ascending and first when descending.
            if (string.IsNullOrWhiteSpace(hora)) return TimeOnly.MaxValue;
            hora = hora.Trim();

            // "9:05" matches "H:mm" and parses as 09:05; strings with seconds match the first two
            // formats.
            string[] formatos = { "HH:mm:ss", "H:mm:ss", "HH:mm", "H:mm" };
            if (TimeOnly.TryParseExact(hora, formatos, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var t))
                return t;
            // This fallback uses the current culture, unlike the exact formats above.
            if (TimeOnly.TryParse(hora, out t))
                return t;

            return TimeOnly.MaxValue;
        }

        // IAsyncDisposable
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Cancel ends the loop's wait, and disposing the timer ends any wait still
                // pending. Exceptions here are ignored, so the token source is still disposed in
                // finally.
                _cts.Cancel();
                _pollTimer?.Dispose();
            }
            catch { /* ignore */ }
            finally
            {
                _cts.Dispose();
            }
            // Nothing is awaited; this only satisfies the ValueTask signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Every selector is prefixed with the wrapper id, so these rules reach only this
        /// component's table. The base widths add up: 10% + 34% + (22% − 60px) + 18% + 16% + 60px =
        /// 100%.
        /// </summary>
        private const string EstilosCss = @"<style>
    /* ===== Wrapper con scroll/drag ===== */
    #mc-derecha-wrapper {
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
    }

        #mc-derecha-wrapper.dragging {
            cursor: grabbing;
        }

        /* ===== Tabla base ===== */
        #mc-derecha-wrapper .tablaIzquierda {
            width: 100%;
            border-collapse: collapse;
            table-layout: fixed;
        }

            #mc-derecha-wrapper .tablaIzquierda td {
                height: 30px;
                padding: 15px 6px;
                line-height: 1.0;
                text-align: left;
                color: #000; /* claro */
                background: transparent;
                border: none;
                overflow: hidden;
                text-overflow: ellipsis;
                white-space: nowrap;
            }

            /* Colgroup — 6 columnas */
            #mc-derecha-wrapper .tablaIzquierda col.col-unidades {
                width: 10%;
            }

            #mc-derecha-wrapper .tablaIzquierda col.col-nombre {
                width: 34%;
            }

            #mc-derecha-wrapper .tablaIzquierda col.col-cliente {
                width: calc(22% - 60px);
            }

            #mc-derecha-wrapper .tablaIzquierda col.col-mesa {
                width: 18%;
            }

            #mc-derecha-wrapper .tablaIzquierda col.col-hora {
                width: 16%;
            }

            #mc-derecha-wrapper .tablaIzquierda col.col-acciones {
                width: 60px;
            }

            /* Alineaciones específicas */
            #mc-derecha-wrapper .tablaIzquierda td.unidadesTbDr {
                text-align: right;
            }

            #mc-derecha-wrapper .tablaIzquierda .td-acciones {
                text-align: right;
                padding-right: 4px;
                padding-left: 0;
            }

        /* Botón consistente */
        #mc-derecha-wrapper .btn-icon {
            width: 40px;
            height: 40px;
            display: inline-flex;
            align-items: center;
            justify-content: center;
            border-radius: 6px;
            border: 1px solid rgba(0,0,0,.28);
            background: #e9e9e9;
            color: #000;
            line-height: 0;
            padding: 0;
            box-shadow: 0 1px 0 rgba(0,0,0,.08);
            cursor: pointer;
        }

            #mc-derecha-wrapper .btn-icon:hover {
                filter: brightness(.96);
            }

            #mc-derecha-wrapper .btn-icon svg {
                width: 22px;
                height: 22px;
                display: block;
                fill: currentColor;
            }

    /* ---------- Responsive ---------- */
    @media (max-width:840px) {
        #mc-derecha-wrapper .tablaIzquierda col.col-nombre

    {
        width: 32%;
    }

    #mc-derecha-wrapper .tablaIzquierda col.col-cliente {
        width: calc(20% - 60px);
    }

    }
    @media (max-width:600px) {
        #mc-derecha-wrapper .tablaIzquierda col.col-acciones

    {
        width: 52px;
    }

    #mc-derecha-wrapper .btn-icon {
        width: 32px;
        height: 32px;
    }

        #mc-derecha-wrapper .btn-icon svg {
            width: 18px;
            height: 18px;
        }

    }

    /* ===========================================================
       MODO OSCURO local (activar con .is-dark en el wrapper)
       =========================================================== */
    #mc-derecha-wrapper.is-dark .tablaIzquierda td {
        color: #ffffff; /* fuente siempre blanca */
        background: transparent;
        border-color: #2a2a2a;
    }
    /* Separadores sutiles en oscuro */
    #mc-derecha-wrapper.is-dark .tablaIzquierda tr + tr td {
        box-shadow: inset 0 1px 0 rgba(255,255,255,.05);
    }

    /* Botón en oscuro */
    #mc-derecha-wrapper.is-dark .btn-icon {
        background: rgba(255,255,255,.10);
        border: 1px solid rgba(255,255,255,.24);
        color: #f0f0f0;
        box-shadow: none;
    }

        #mc-derecha-wrapper.is-dark .btn-icon:hover {
            filter: none;
            background: rgba(255,255,255,.16);
        }
</style>";
    }
}
