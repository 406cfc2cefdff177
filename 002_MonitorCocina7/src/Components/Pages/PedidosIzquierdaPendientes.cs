/*
 * Shows the kitchen monitor's pending order lines as a hand-built table, one header row per order
 * and one row per line, and lets staff advance lines through their states. CargarPedidosAsync
 * fetches a snapshot at startup and every three seconds and hands it to EstadoGlobalService. The
 * list this component draws is replaced only in OnPedidosActualizados, which that service raises.
 * The service's OnNuevosPedidos and OnCambiosMesa events trigger spoken announcements, spaced by a
 * shared 600 ms gap and deduplicated through two sets. Clicks send state changes to
 * MonitorService, and a confirmation dialog advances a whole order at once.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Pages
{
    /// <summary>
    /// Implements IAsyncDisposable so that DisposeAsync can unsubscribe from the service events and
    /// stop the polling loop started in OnInitializedAsync.
    /// </summary>
    public class PedidosIzquierdaPendientes : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Only "Ascendente" and "Descendente" change the sort in BuildRenderTree. Any other value
        /// leaves the lines in the order the snapshot delivered them.
        /// </summary>
        [Parameter] public string OrdenSeleccionado { get; set; } = "Ascendente";
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ISoundService SoundService { get; set; } = default!;
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;

        // Datos
        private List<MonitorCocinaDTO> pedidos = new();
        /// <summary>
        /// Shown in the single table row while datosCargados is false. Once the first update
        /// arrives it is replaced by a timestamped text, which the table does not display.
        /// </summary>
        private string mensaje = "Cargando pedidos...";

        // Para confirmar “siguiente estado” del grupo
        private List<MonitorCocinaDTO> _loteAConfirmar = new();
        /// <summary>
        /// The text and the three fields below are set by ConfirmarPasarSiguienteEstadoPedido and
        /// read back by OnConfirmadoPasarSiguientePedido. They carry the chosen order from the
        /// header click to the dialog's answer.
        /// </summary>
        private string _mensajeDialogo = "¿Deseas pasar los productos al siguiente estado?";
        private bool _mostrarDialogoConfirmacion = false;
        private int _pedidoConfirm = 0;
        private int _mesaConfirm = 0;

        /// <summary>
        /// Starts as null, so the first OnParametersSet always differs from it and posts the sort
        /// notification once at startup.
        /// </summary>
        private string ordenAnterior;
        /// <summary>
        /// Set to true only in OnPedidosActualizados. If every load fails, the table keeps showing
        /// the loading message.
        /// </summary>
        private bool datosCargados = false;

        // Sonido
        private DateTime _ultimoSonidoUtc = DateTime.MinValue;
        /// <summary>
        /// The minimum time between two announcements, whether for orders or table changes. Both
        /// handlers stamp _ultimoSonidoUtc and test it through PuedeSonar.
        /// </summary>
        private static readonly TimeSpan _gap = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// Order numbers already announced. OnPedidosActualizados drops any number missing from the
        /// latest list, so a number that leaves and later returns is announced again.
        /// </summary>
        private readonly HashSet<int> _pedidosAnunciados = new();
        /// <summary>
        /// Table changes that have already been spoken, keyed by (order, old table, new table). This
        /// set is never pruned, so an order's move is announced once for the life of the component,
        /// while a different order's move between the same tables is announced too.
        /// </summary>
        private readonly HashSet<(int pedidoId, int mesaAnt, int mesaNueva)> _cambiosMesaAnunciados = new();

        // Auto-refresco
        private PeriodicTimer? _pollTimer;
        /// <summary>
        /// Cancelled in DisposeAsync. It ends the polling wait, and OnInitializedAsync checks it
        /// after the first load.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        /// <summary>
        /// Keeps only lines whose trimmed state is blank, "Nueva", "Sigue", "CONT." or
        /// "Procesando", compared without regard to case. A line set to "Elaborado" therefore
        /// disappears on the next render. The visible lines are grouped by order number and written
        /// with explicit sequence numbers. The dialog and the style block follow the table.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // —— Config de color en vivo (para umbrales)
            var cfg = EstadoGlobalService.ConfigColores;

            // —— Filtrado base
            var lista = pedidos?
                .Where(p => p is not null &&
                            (string.IsNullOrWhiteSpace(p.Estado) ||
                             p.Estado.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) ||
                             p.Estado.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase) ||
                             p.Estado.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) ||
                             p.Estado.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase)));
            // OrderBy is stable, and GroupBy keeps the order in which keys first appear. The
            // chosen sort therefore also fixes the order of the groups. For example, lines of
            // orders 12, 7, 12 in "Ascendente" give group 7 before group 12.
            if (OrdenSeleccionado == "Ascendente") lista = lista?.OrderBy(p => p.NrPedido);
            else if (OrdenSeleccionado == "Descendente") lista = lista?.OrderByDescending(p => p.NrPedido);

            int limiteDemo = 2;
            // Mesa, Cajero, Hora and Fecha come from the group's first line in list order, not
            // from the lowest Linea. Comensales is the maximum over all the order's lines,
            // including lines hidden in demo mode.
            var grupos = lista?
                .GroupBy(p => p.NrPedido)
                .Select(g =>
                {
                    // Sorting by Linea here fixes the row order within an order, whatever the
                    // order-level sort was.
                    var itemsOrden = g.OrderBy(x => x.Linea);
                    var itemsEfectivos = EstadoGlobalService.EsDemo
                        ? itemsOrden.Take(limiteDemo).ToList()
                        : itemsOrden.ToList();

                    // 👥 máximo de comensales del pedido (para mostrarlo en la cabecera del grupo)
                    var maxComensales = g.Max(x => x.NrComensales);

                    return new
                    {
                        Pedido = g.Key,
                        Productos = itemsEfectivos,
                        Mesa = g.First().NrMesa,
                        Cajero = g.First().NombreCajero,
                        Hora = g.First().Hora,
                        Fecha = g.First().Fecha,
                        Comensales = maxComensales
                    };
                })
                .Where(gr => gr.Productos.Any())
                .ToList();

            // ---------- RENDER MANUAL A PLENO RENDIMIENTO ----------
            builder.OpenElement(0, "div");
            // The "is-dark" class is switched by the CSS at the end of the markup. It is read from
            // ThemeService on each render, so a theme change takes effect on the next render.
            builder.AddAttribute(1, "class", $"tabla-wrapper {(ThemeService.IsDark ? "is-dark" : "")}");
            // This id is the root of every CSS selector in the style block and the target passed
            // to the script in OnAfterRenderAsync. All three must stay in step.
            builder.AddAttribute(2, "id", "mc-pedidos-wrapper");

            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            // The five col elements set the widths of the five cells in every row. That is why the
            // placeholder and empty rows span five columns.
            builder.AddMarkupContent(5, @"<colgroup><col class=""col-unidades"">
            <col class=""col-nombre"">
            <col class=""col-tiempo"">
            <col class=""col-extra"">
            <col class=""col-acciones""></colgroup>");

            // Before the first update only the loading row is drawn. An empty list is only
            // reported once data has actually arrived.
            if (!datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "5");
                builder.AddAttribute(9, "style", "text-align:center");
                builder.AddContent(10, mensaje);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (grupos is not null && grupos.Any())
            {
                // Each group writes an optional demo warning row, one header row, and then one row
                // per line.
                foreach (var grupo in grupos)
                {
                    if (EstadoGlobalService.EsDemo)
                    {
                        builder.OpenElement(11, "tr");
                        builder.OpenElement(12, "td");
                        builder.AddAttribute(13, "colspan", "5");
                        builder.AddAttribute(14, "class", "demo-warning");
                        builder.AddMarkupContent(15, "\r\n                            ⚠️ Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(16, limiteDemo);
                        builder.AddMarkupContent(17, " productos por pedido.\r\n                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Table number 0 is shown as "Barra". The dialog text in
                    // ConfirmarPasarSiguienteEstadoPedido uses the same rule.
                    bool esBarra = grupo.Mesa == 0;

                    // cabecera grupo
                    var productosDelPedido = grupo.Productos;

                    builder.OpenElement(18, "tr");
                    builder.AddAttribute(19, "class", "cabecera-grupo");

                    builder.OpenElement(20, "th");
                    builder.AddContent(21, "Ped: ");
                    builder.AddContent(22, grupo.Pedido);
                    builder.CloseElement();

                    builder.AddMarkupContent(23, "\r\n                    ");

                    // 👇 Primera tarjeta: Mesa X + 👥 N (insertado UNAVEZ por grupo)
                    builder.OpenElement(24, "th");
                    builder.AddContent(25, esBarra ? "Barra" : $"Mesa {grupo.Mesa}");

                    // The diners badge is left out when the largest NrComensales of the order is 0
                    // or negative.
                    if (grupo.Comensales > 0)
                    {
                        // Estilo inline con font-weight:normal para contrarrestar el heredado (bold)
                        builder.OpenElement(26, "span");
                        builder.AddAttribute(27, "style", "margin-left: 8px; font-weight:normal; font-size:12px; background:rgba(255,255,255,0.15); padding:3px 8px; border-radius:999px; display:inline-flex; align-items:center;");
                        builder.AddAttribute(28, "title", "Comensales");
                        builder.AddMarkupContent(29, @"<svg xmlns=""http://www.w3.org/2000/svg"" width=""13"" height=""13"" fill=""currentColor"" viewBox=""0 0 16 16"" style=""margin-right:4px;""><path d=""M7 14s-1 0-1-1 1-4 5-4 5 3 5 4-1 1-1 1H7Zm4-6a3 3 0 1 0 0-6 3 3 0 0 0 0 6Zm-5.784 6A2.238 2.238 0 0 1 5 13c0-1.355.68-2.75 1.936-3.72A6.325 6.325 0 0 0 5 9c-4 0-5 3-5 4s1 1 1 1h4.216ZM4.5 8a2.5 2.5 0 1 0 0-5 2.5 2.5 0 0 0 0 5Z""></path></svg>
                                ");
                        builder.AddContent(30, grupo.Comensales);
                        builder.CloseElement(); // /span
                    }

                    builder.CloseElement(); // </th>

                    builder.AddMarkupContent(31, "\r\n                    ");

                    // Resto de celdas SIN repetir comensales
                    builder.OpenElement(32, "th");
                    builder.AddContent(33, grupo.Cajero);
                    builder.CloseElement();

                    builder.AddMarkupContent(34, "\r\n                    ");

                    builder.OpenElement(35, "th");
                    builder.AddContent(36, grupo.Hora);
                    builder.CloseElement();

                    builder.AddMarkupContent(37, "\r\n                    ");
                    builder.OpenElement(38, "th");
                    builder.AddAttribute(39, "class", "th-acciones");
                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "class", "btn-icon");
                    builder.AddAttribute(42, "title", "Pasar todos los productos del pedido al siguiente estado");
                    // C# foreach gives each iteration its own variable, so each header button
                    // captures its own group's lines, order and table rather than the last
                    // group's.
                    builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        ConfirmarPasarSiguienteEstadoPedido(productosDelPedido, grupo.Pedido, grupo.Mesa)));
                    // Stops the click from bubbling to enclosing elements, mirroring the
                    // line-level Elaborado button.
                    builder.AddEventStopPropagationAttribute(44, "onclick", true);
                    // SVG "doble flecha"
                    builder.AddMarkupContent(45, @"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 16 16"" fill=""currentColor""><path fill-rule=""evenodd"" d=""M3.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L8.293 7.5 3.646 2.854a.5.5 0 0 1 0-.708z""></path>
                                <path fill-rule=""evenodd"" d=""M7.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L12.293 7.5 7.646 2.854a.5.5 0 0 1 0-.708z""></path></svg>");
                    builder.CloseElement(); // </button>
                    builder.CloseElement(); // </th>

                    builder.CloseElement(); // </tr>

                    // líneas productos
                    foreach (var pedido in grupo.Productos)
                    {
                        // Elapsed time is measured from the line's Fecha and Hora. The thresholds
                        // are read from the live colour configuration on every render, so changed
                        // thresholds apply on the next render or poll.
                        string tiempoTexto = MonitorCocina7.Utils.MonitorHelper.CalcularTiempoTranscurrido(
                            pedido.Fecha, pedido.Hora,
                            out string claseTiempo,
                            umbralVerde: cfg.UmbralVerdeMin,
                            umbralAmarillo: cfg.UmbralAmarilloMin);

                        // The comparison is trimmed and ignores case. A state of " procesando "
                        // still counts as processing.
                        bool enProcesamiento = pedido.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true ||
                                               pedido.Estado?.Trim().Equals("Elaborado", StringComparison.OrdinalIgnoreCase) == true;

                        // A line in processing always gets "mc-procesando", which replaces the
                        // time class. Its colour then stops following elapsed time, and the style
                        // block excludes that class from the time colours.
                        string claseFila = enProcesamiento ? "mc-procesando" : claseTiempo;

                        builder.OpenElement(46, "tr");
                        builder.AddAttribute(47, "class", claseFila);
                        // Clicking the row calls ActualizarEstadoAsync with no target state. That
                        // toggles between "Procesando" and "Sigue".
                        builder.AddAttribute(48, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido)));

                        builder.OpenElement(49, "td");
                        builder.AddAttribute(50, "class", "unidades");
                        builder.AddContent(51, "x ");
                        builder.AddContent(52, pedido.Cantidad);
                        builder.CloseElement();

                        builder.AddMarkupContent(53, "\r\n                        ");

                        builder.OpenElement(54, "td");
                        builder.AddAttribute(55, "class", "nombreProducto");
                        builder.AddContent(56, pedido.Nombre);
                        builder.CloseElement();

                        builder.AddMarkupContent(57, "\r\n                        ");

                        builder.OpenElement(58, "td");
                        builder.AddAttribute(59, "class", "tiempoPedido");
                        builder.AddContent(60, tiempoTexto);
                        builder.CloseElement();

                        builder.AddMarkupContent(61, "\r\n                        <td class=\"extra\"></td>\r\n                        ");

                        builder.OpenElement(62, "td");
                        builder.AddAttribute(63, "class", "btnElaborado");
                        // Lines whose Tipo is exactly "N" get no Elaborado button. The cell is
                        // still written so the column stays aligned.
                        if (pedido.Tipo != "N")
                        {
                            builder.OpenElement(64, "button");
                            builder.AddAttribute(65, "class", "btn-icon");
                            builder.AddAttribute(66, "title", "Marcar como Elaborado");
                            builder.AddAttribute(67, "onclick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido, "Elaborado")));
                            // Without this, a click on the button would also reach the row's
                            // onclick and send a second, toggling state change for the same line.
                            builder.AddEventStopPropagationAttribute(68, "onclick", true);
                            builder.AddMarkupContent(69, @"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""0 0 16 16"" fill=""currentColor""><path fill-rule=""evenodd"" d=""M4 8a.5.5 0 0 1 .5-.5h5.793L8.146 5.354a.5.5 0 1 1 .708-.708l3 3a.5.5 0 0 1 0 .708l-3 3a.5.5 0 0 1-.708-.708L10.293 8.5H4.5A.5.5 0 0 1 4 8""></path></svg>");
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                // Reached once data has loaded but no line passes the state filter.
                builder.AddMarkupContent(70, "<tr><td colspan=\"5\" style=\"text-align:center\">No hay pedidos disponibles.</td></tr>");
            }

            builder.CloseElement(); // </table>
            builder.CloseElement(); // </div>

            builder.AddMarkupContent(71, "\r\n\r\n\r\n");

            // Diálogo confirmación
            builder.OpenComponent<MonitorCocina7.Components.Layout.DialogConfirmacion>(72);
            // The dialog is always part of the tree. Its visibility comes only from
            // _mostrarDialogoConfirmacion, which this component sets and which VisibleChanged
            // updates.
            builder.AddComponentParameter(73, "Titulo", "Confirmación");
            builder.AddComponentParameter(74, "Mensaje", _mensajeDialogo);
            builder.AddComponentParameter(75, "Visible", _mostrarDialogoConfirmacion);
            // Lets the dialog close itself. The next render passes the same value back as Visible.
            builder.AddComponentParameter(76, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _mostrarDialogoConfirmacion = v));
            // The dialog passes a bool, and only true with a non-empty batch leads to any state
            // change.
            builder.AddComponentParameter(77, "OnConfirmado", EventCallback.Factory.Create<bool>(this, OnConfirmadoPasarSiguientePedido));
            builder.CloseComponent();

            builder.AddMarkupContent(78, "\r\n\r\n\r\n");

            // ---------- CSS ----------
            builder.AddMarkupContent(79, @"<style>
    /* ===== Wrapper con scroll/drag y sin selección al arrastrar ===== */
    #mc-pedidos-wrapper {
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
        background: transparent;
    }

        #mc-pedidos-wrapper.dragging {
            cursor: grabbing;
        }

        /* ===== Tabla base + layout fijo ===== */
        #mc-pedidos-wrapper .tablaIzquierda {
            width: 100%;
            border-collapse: collapse;
            border-spacing: 0;
            table-layout: fixed;
        }

            #mc-pedidos-wrapper .tablaIzquierda th,
            #mc-pedidos-wrapper .tablaIzquierda td {
                box-sizing: border-box;
                padding: 12px 8px;
                white-space: nowrap;
                overflow: hidden;
                text-overflow: ellipsis;
                line-height: 1.0;
                text-align: left;
            }

            /* Cabeceras */
            #mc-pedidos-wrapper .tablaIzquierda th {
                color: #f5f5f5;
                background: #343a40;
                font-weight: 700;
            }

            /* ===== Anchos por columna ===== */
            #mc-pedidos-wrapper .tablaIzquierda col.col-unidades {
                width: 14%;
            }

            #mc-pedidos-wrapper .tablaIzquierda col.col-nombre {
                width: 46%;
            }

            #mc-pedidos-wrapper .tablaIzquierda col.col-tiempo {
                width: 14%;
            }

            #mc-pedidos-wrapper .tablaIzquierda col.col-extra {
                width: auto;
            }

            #mc-pedidos-wrapper .tablaIzquierda col.col-acciones {
                width: 60px;
            }

            /* Alineaciones por celda */
            #mc-pedidos-wrapper .tablaIzquierda td.unidades {
                text-align: right;
            }

            #mc-pedidos-wrapper .tablaIzquierda .th-acciones,
            #mc-pedidos-wrapper .tablaIzquierda td.btnElaborado {
                text-align: right;
                padding-right: 4px;
                padding-left: 0;
            }

        #mc-pedidos-wrapper .th-acciones {
            white-space: nowrap;
            padding: 0;
        }

        /* Cabecera de grupo */
        #mc-pedidos-wrapper .cabecera-grupo th {
            background: #343a40;
            font-weight: 700;
        }

        /* ===== Botón gris consistente (cabecera + filas) ===== */
        #mc-pedidos-wrapper .btn-icon {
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

            #mc-pedidos-wrapper .btn-icon:hover {
                filter: brightness(.96);
            }

            #mc-pedidos-wrapper .btn-icon svg {
                width: 22px;
                height: 22px;
                display: block;
                fill: currentColor;
            }

        #mc-pedidos-wrapper .tablaIzquierda td.btnElaborado .btn-icon {
            border: 1px solid rgba(0,0,0,.28);
            background: #e9e9e9;
        }

        #mc-pedidos-wrapper .tablaIzquierda td.btnElaborado button {
            border: none;
            background: transparent;
        }

        /* ===== Estados/tiempos ===== */
        #mc-pedidos-wrapper .tablaIzquierda tr.mc-procesando td {
            background-color: var(--mc-proc) !important;
            color: var(--mc-proc-text,#fff) !important;
        }

        #mc-pedidos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-verde td {
            background-color: var(--mc-verde) !important;
            color: var(--mc-verde-text,#000) !important;
            font-weight: 600;
        }

        #mc-pedidos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-amarillo td {
            background-color: var(--mc-amarillo) !important;
            color: var(--mc-amarillo-text,#000) !important;
            font-weight: 600;
        }

        #mc-pedidos-wrapper .tablaIzquierda tr:not(.mc-procesando).tiempo-rojo td {
            background-color: var(--mc-rojo) !important;
            color: var(--mc-rojo-text,#fff) !important;
            font-weight: 600;
        }

    /* ===== Responsive (Razor usa @media) ===== */
    @media (max-width:840px) {
        #mc-pedidos-wrapper .tablaIzquierda col.col-nombre {
            width: 44%;
        }

        #mc-pedidos-wrapper .tablaIzquierda col.col-tiempo {
            width: 12%;
        }
    }

    @media (max-width:600px) {
        #mc-pedidos-wrapper .tablaIzquierda col.col-nombre {
            width: 40%;
        }

        #mc-pedidos-wrapper .tablaIzquierda col.col-tiempo {
            width: 12%;
        }

        #mc-pedidos-wrapper .tablaIzquierda col.col-acciones {
            width: 52px;
        }

        #mc-pedidos-wrapper .btn-icon {
            width: 32px;
            height: 32px;
        }

            #mc-pedidos-wrapper .btn-icon svg {
                width: 18px;
                height: 18px;
            }
    }

    /* Modo oscuro: fondo del componente a negro intenso */
#mc-pedidos-wrapper.is-dark {
  background: #111;
}

/* (Opcional) si también quieres la cabecera de grupo en #111 */
#mc-pedidos-wrapper.is-dark .cabecera-grupo th {
  background: #111;
}

</style>");
        }

        /// <summary>
        /// Used for the group action. "Procesando" becomes "Elaborado", and anything else becomes
        /// "Procesando", including null, blank, "Nueva", "Sigue" and "Elaborado". This differs from
        /// the row click, which toggles back to "Sigue".
        /// </summary>
        private static string CalcularSiguienteEstado(string estadoActual)
        {
            bool enProc = string.Equals(estadoActual?.Trim(), "Procesando", StringComparison.OrdinalIgnoreCase);
            return enProc ? "Elaborado" : "Procesando";
        }

        /// <summary>
        /// True once at least 600 ms have passed since the last stamped announcement. At startup it
        /// is always true, because the stamp starts at DateTime.MinValue.
        /// </summary>
        private bool PuedeSonar()
        {
            return (DateTime.UtcNow - _ultimoSonidoUtc) >= _gap;
        }

        /// <summary>
        /// The first load is awaited before the polling loop starts, so two loads never overlap at
        /// startup.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the first load, so an update raised during that load already
            // reaches pedidos and ends the loading state.
            EstadoGlobalService.OnPedidosActualizados += OnPedidosActualizados;

            await CargarPedidosAsync();
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            // These subscriptions come after the first load. Any new-order or table-change events
            // raised during that first load are not announced.
            EstadoGlobalService.OnNuevosPedidos += OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa += OnCambiosMesa;

            // Auto-refresco cada 3s con cancelación limpia
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(3));
            // The loop runs on the thread pool, so the load and any UI update go through
            // InvokeAsync, and the handlers the load raises run on the renderer context.
            // Cancelling _cts ends the wait with OperationCanceledException, which is swallowed
            // here.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Waits three seconds between the end of one load and the start of the next,
                    // because each load is awaited inside the loop. Disposing the timer makes the
                    // wait return false, which ends the loop.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        await InvokeAsync(CargarPedidosAsync); // refresca la VM (dispara OnPedidosActualizados → OnNuevosPedidosDetalle → TTS)
                        // Forces a redraw after each poll even when no update event reached
                        // pedidos, so the elapsed-time texts and colours advance.
                        await InvokeAsync(StateHasChanged); // opcional; el store a veces ya re-renderiza
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, not only the first, so the script is applied again each
            // time the table is redrawn.
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-pedidos-wrapper");
        }

        protected override void OnParametersSet()
        {
            // Only a real change of the sort parameter posts a notification. Re-rendering the
            // parent with the same value does not.
            if (ordenAnterior != OrdenSeleccionado)
            {
                ordenAnterior = OrdenSeleccionado;
                EstadoGlobalService.Notificar($"📦 Orden por número de pedido en {OrdenSeleccionado}", tipo: "info");

            }
        }

        /// <summary>
        /// Handles the service's update event and is the only place that replaces the displayed
        /// list.
        /// </summary>
        private void OnPedidosActualizados(IReadOnlyList<MonitorCocinaDTO> lista)
        {
            // Lines whose name contains "CAMBIA A MESA" or "CAMBIO MESA", ignoring case, are
            // dropped. They never appear as products, and a null name is kept.
            var filtrada = lista.Where(p =>
                !(p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) == true) &&
                !(p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) == true)
            ).ToList();

            pedidos = filtrada;
            datosCargados = true;
            // Uses local time, unlike the announcement gap, which uses UTC.
            mensaje = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";

            // Limpieza simple de cachés
            var vivos = pedidos.Select(p => p.NrPedido).ToHashSet();
            // The live set is built from the filtered list, so an order made up only of
            // table-change lines counts as gone.
            _pedidosAnunciados.RemoveWhere(id => !vivos.Contains(id));

            // Not awaited. The event may be raised off the renderer context, so the redraw is
            // marshalled through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        //esto solo se recibe cuando hay nuevos pedidos
        private async void OnNuevosPedidosDetalle(IReadOnlyList<MonitorCocinaDTO> altas)
        {
            // async void because it is an event handler. Failures inside the announcement are
            // caught below, so they become notifications instead of escaping.
            if (altas == null || altas.Count == 0) return;
            // In silent mode nothing is announced and nothing is recorded as announced. If the
            // same orders arrive again after silence is turned off, they can still be spoken.
            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            // ⚠️ Filtra basura "CAMBIA A MESA"
            var altasReales = altas
                .Where(a => a.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                           a.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true)
                .ToList();

            // An event made up only of table-change lines produces no announcement.
            if (altasReales.Count == 0) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Agrupar por pedido (el snapshot ya trae todas las líneas)
            var pedidosNuevos = altasReales
                .GroupBy(a => a.NrPedido)
                .Select(g => new
                {
                    Pedido = g.Key,
                    Lineas = g.ToList(),
                    Mesa = g.First().NrMesa
                })
                .Where(x => !_pedidosAnunciados.Contains(x.Pedido))
                .Take(3)
                .ToList();

            // At most three unannounced orders are handled per event. Each announcement is
            // awaited, and the gap is checked again before the next one.
            foreach (var p in pedidosNuevos)
            {
                // The stamp is set before the awaited call. An announcement shorter than 600 ms
                // makes the next order in the same event fail this check. That order is skipped
                // without being added to _pedidosAnunciados.
                if (PuedeSonar())
                {
                    _ultimoSonidoUtc = DateTime.UtcNow;
                    try
                    {
                        await SoundService.AnnounceOrderAsync(p.Mesa, p.Pedido, p.Lineas, cfg);
                    }
                    catch (Exception ex)
                    {
                        EstadoGlobalService.Notificar("❌ Error al anunciar el pedido: " + ex.Message, "error");
                    }
                    // The order is marked once the announcement has been tried, even if it failed.
                    _pedidosAnunciados.Add(p.Pedido);
                }
            }
        }

        // ===== EVENTOS =====

        private async void OnCambiosMesa(IReadOnlyList<(int pedidoId, int mesaAnt, int mesaNueva)> cambios)
        {
            // Also async void. The same silent-mode and gap rules as for new orders apply.
            if (cambios == null || cambios.Count == 0) return;
            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();
            // Changes are grouped by their old and new table. Only the first order of each pair is
            // announced, and the dedup key uses that order. For example, orders 5 and 9 both
            // moving from table 3 to table 4 give one announcement, keyed (5, 3, 4).
            var items = cambios
                .GroupBy(c => (c.mesaAnt, c.mesaNueva))
                .Select(g => new { MesaAnterior = g.Key.mesaAnt, MesaNueva = g.Key.mesaNueva, PedidoEjemplo = g.First().pedidoId })
                .Where(g => !_cambiosMesaAnunciados.Contains((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva)))
                .ToList();

            // Returns early when every pair has already been announced with the same example
            // order.
            if (items.Count == 0) return;

            foreach (var g in items)
            {
                // The info notification below is shown only when an announcement was attempted. A
                // change skipped by the gap shows nothing and is not recorded.
                if (PuedeSonar())
                {
                    _ultimoSonidoUtc = DateTime.UtcNow;
                    try
                    {
                        await SoundService.AnnounceMesaChangeAsync(g.MesaAnterior, g.MesaNueva, g.PedidoEjemplo, cfg);
                    }
                    catch (Exception ex)
                    {
                        EstadoGlobalService.Notificar("❌ Error al anunciar el cambio de mesa: " + ex.Message, "error");
                    }
                    // Recorded even when the announcement threw, so a failed announcement is not
                    // retried.
                    _cambiosMesaAnunciados.Add((g.PedidoEjemplo, g.MesaAnterior, g.MesaNueva));
                    EstadoGlobalService.Notificar($"🔄 El pedido de la mesa {g.MesaAnterior} pasa a la mesa {g.MesaNueva}", tipo: "info");

                }
            }
        }

        /// <summary>
        /// Called once at startup and then by the polling loop through InvokeAsync.
        /// </summary>
        private async Task CargarPedidosAsync()
        {
            // Both the local code and the monitor number fall back to 1 when the service has no
            // stored value.
            var codLocal = EstadoGlobalService.ObtenerCodLocal(defecto: 1);
            var numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(defecto: 1);

            // The retry settings and the final error text are passed through to the service. Only
            // the Success and Valor fields of its result are used here.
            var res = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            // On failure nothing is applied, so the previously drawn list stays on screen until a
            // later poll succeeds. A null Valor is applied as an empty list.
            if (res.Success)
            {
                // ✅ fuente única de verdad
                EstadoGlobalService.AplicarSnapshot(res.Valor ?? new());
                // NO toques pedidos ni datosCargados aquí; los actualiza el evento OnPedidosActualizados
            }
        }

        /// <summary>
        /// Used by the row click, the Elaborado button and the group action. Any exception,
        /// including one from the service call, becomes an error notification and leaves the line
        /// unchanged.
        /// </summary>
        private async Task ActualizarEstadoAsync(MonitorCocinaDTO pedido, string estadoDestino = null)
        {
            try
            {
                var estadoActual = pedido.Estado?.Trim() ?? "";
                // With no target, "Procesando" goes to "Sigue" and any other state goes to
                // "Procesando". For example, "Nueva" becomes "Procesando", and a second click
                // returns it to "Sigue".
                var nuevoEstado = !string.IsNullOrEmpty(estadoDestino)
                    ? estadoDestino
                    : estadoActual.Equals("Procesando", StringComparison.OrdinalIgnoreCase) ? "Sigue" : "Procesando";

                // The server is asked first. A false result leaves the line's state untouched,
                // which is what the group action counts on.
                bool ok = await MonitorService.CambiarEstadoPedidoAsync(pedido, nuevoEstado);
                if (!ok)
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", tipo: "error");
                    return;
                }

                // This changes the same object held in pedidos, so the next render already shows
                // the new state before the following snapshot arrives.
                pedido.Estado = nuevoEstado; // control UI instantáneo

                if (nuevoEstado.Equals("Procesando", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"✅ Producto '{pedido.Nombre}' **MARCADO** en proceso de elaboración", tipo: "success");
                }
                else if (nuevoEstado.Equals("Sigue", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"↩️ Producto '{pedido.Nombre}' **DESMARCADO** de elaboración", tipo: "info");
                }
                else if (nuevoEstado.Equals("Elaborado", StringComparison.OrdinalIgnoreCase))
                {
                    EstadoGlobalService.Notificar($"🍽️ Producto '{pedido.Nombre}' **ELABORADO**", tipo: "success");

                }
            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar($"❌ Error al cambiar estado: {ex.Message}", tipo: "error");
            }
        }

        /// <summary>
        /// Only prepares the dialog. Nothing is sent until the user confirms in
        /// OnConfirmadoPasarSiguientePedido.
        /// </summary>
        private void ConfirmarPasarSiguienteEstadoPedido(List<MonitorCocinaDTO> lote, int nrPedido, int nrMesa)
        {
            // Copies the group's line list, but the copy holds the same line objects. State
            // changes made through it show up in the displayed list.
            _loteAConfirmar = lote?.ToList() ?? new();
            _pedidoConfirm = nrPedido;
            _mesaConfirm = nrMesa;

            var n = _loteAConfirmar.Count;
            var zona = (nrMesa == 0) ? "Barra" : $"Mesa {nrMesa}";
            // The count is taken when the dialog opens. In demo mode it covers only the visible
            // lines, at most two.
            _mensajeDialogo = $"¿Deseas pasar los {n} producto(s) al siguiente estado en {zona} (Pedido {nrPedido})?";
            _mostrarDialogoConfirmacion = true;
        }

        /// <summary>
        /// All updates run at the same time through Task.WhenAll, with no limit on how many at
        /// once.
        /// </summary>
        private async Task OnConfirmadoPasarSiguientePedido(bool confirmado)
        {
            // The dialog is hidden first, so it closes even when the answer is no or the batch is
            // empty.
            _mostrarDialogoConfirmacion = false;
            if (!confirmado || _loteAConfirmar.Count == 0) return;

            // Los productos en Procesando pasan a Elaborado;
            // el resto pasa a Procesando
            var antes = _loteAConfirmar.Select(p => p.Estado).ToList();
            // Each line gets its own next state from its current one. An order mixing "Nueva" and
            // "Procesando" lines ends with those lines in "Procesando" and "Elaborado"
            // respectively.
            await Task.WhenAll(_loteAConfirmar.Select(p =>
                ActualizarEstadoAsync(p, CalcularSiguienteEstado(p.Estado))));
            // Compares each line's state with the value saved in antes at the same index. This
            // relies on the batch list not changing during the awaited updates.
            var hechas = _loteAConfirmar.Where((p, i) => p.Estado != antes[i]).Count();

            var zona = (_mesaConfirm == 0) ? "Barra" : $"Mesa {_mesaConfirm}";
            // The count is the number of lines the server accepted; ActualizarEstadoAsync
            // changes a line only then.
            EstadoGlobalService.Notificar($"🔁 Se actualizaron {hechas} producto(s) al siguiente estado en {zona} (Pedido {_pedidoConfirm}).", "success");

            // Emptying the batch makes a repeated confirmation for the same dialog do nothing.
            _loteAConfirmar.Clear();
        }

        /// <summary>
        /// Event handlers are detached before the poll is stopped, so a snapshot applied by a last
        /// in-flight load no longer reaches this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            EstadoGlobalService.OnPedidosActualizados -= OnPedidosActualizados;
            EstadoGlobalService.OnNuevosPedidos -= OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa -= OnCambiosMesa;

            // Cancelling ends the wait in the polling loop with OperationCanceledException, and
            // disposing the timer ends it as well. Any exception here is swallowed, and the token
            // source is disposed in every case.
            try { _cts.Cancel(); _pollTimer?.Dispose(); } catch { }
            finally { _cts.Dispose(); }
            await Task.CompletedTask;
        }
    }
}
