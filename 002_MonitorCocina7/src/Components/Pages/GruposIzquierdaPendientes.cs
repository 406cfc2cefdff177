/*
 * Shows the kitchen lines that are still pending, grouped by product group, in a table where a tap
 * or button moves each line or a whole group to a new state on the server. Data comes in through
 * EstadoGlobalService: CargarPedidosAsync fetches the monitor's lines and passes them to
 * AplicarSnapshot, and the OnPedidosActualizados handler replaces _pedidos and repaints.
 * OnInitializedAsync subscribes that handler, runs the first load, then attaches the sound
 * handlers and starts a one-second polling loop, in that order. The new-order and table-change
 * handlers share _ultimoSonidoUtc, so any two announcements are at least 600 ms apart.
 * DisposeAsync cancels the loop and detaches every handler.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using MonitorCocina7.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Pages
{
    /// <summary>
    /// Blazor component whose markup is built by hand in BuildRenderTree. Its fields are changed by
    /// service events, by the poll loop (through InvokeAsync) and by click handlers.
    /// </summary>
    public class GruposIzquierdaPendientes : ComponentBase, IAsyncDisposable
    {
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        private IThemeService ThemeService { get; set; } = default!;

        [Inject]
        private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;

        [Inject]
        private IMonitorService MonitorService { get; set; } = default!;

        [Inject]
        private ISoundService SoundService { get; set; } = default!;

        [Parameter]
        public string OrdenSeleccionado { get; set; } = "Ascendente";

        /// <summary>
        /// Replaced as a whole list by OnPedidosActualizados after table-change lines are removed.
        /// ActualizarEstadoAsync changes the Estado of items that are already in it.
        /// </summary>
        private List<MonitorCocinaDTO> _pedidos = new();
        /// <summary>
        /// Rendered only in the single loading row, while _datosCargados is false.
        /// </summary>
        private string _estadoCarga = "Cargando pedidos...";
        /// <summary>
        /// Starts null, so the first OnParametersSet with a non-null order sends a notification.
        /// </summary>
        private string? _ordenAnterior;
        /// <summary>
        /// Copy of the group's displayed lines, taken when the dialog opens.
        /// OnConfirmadoPasarSiguienteGrupo consumes it and then clears it.
        /// </summary>
        private List<MonitorCocinaDTO> _loteAConfirmar = new();
        private string _mensajeDialogo = "¿Deseas pasar los productos al siguiente estado?";
        private string _grupoConfirm = string.Empty;
        /// <summary>
        /// Stays false until the first OnPedidosActualizados. A failed load does not set it, so the
        /// loading row stays on screen.
        /// </summary>
        private bool _datosCargados = false;

        // Sonido
        private DateTime _ultimoSonidoUtc = DateTime.MinValue;
        /// <summary>
        /// Minimum time between two announcements of either kind. An announcement that falls inside
        /// the gap is skipped but not recorded, so a later event can still play it.
        /// </summary>
        private static readonly TimeSpan _gap = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// Order numbers that have already had their arrival announced. OnPedidosActualizados
        /// prunes it to the orders still listed.
        /// </summary>
        private readonly HashSet<int> _pedidosAnunciados = new();

        /// <summary>
        /// Bound both ways to the dialog through Visible and VisibleChanged.
        /// </summary>
        private bool _mostrarDialogoConfirmacion;
        /// <summary>
        /// Cancelled in DisposeAsync. Cancelling it stops the poll loop and makes
        /// OnInitializedAsync stop after its first load.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// Created only when the component has not been disposed during the first load.
        /// </summary>
        private PeriodicTimer? _pollTimer;


        /// <summary>
        /// These are table changes already announced, one per order and table pair. The set only
        /// grows while the component lives.
        /// </summary>
        private readonly HashSet<(int nrPedido, int mesaAnterior, int mesaNueva)> _cambiosMesaAnunciados = new();


        /// <summary>
        /// The sequence numbers passed to the builder identify source positions for Blazor's
        /// diffing. Each must stay a constant literal, the same on every render, so they are never
        /// computed. Lines are kept when their trimmed Estado is Nueva, Sigue, CONT. or Procesando,
        /// in any casing. They are grouped by (Grupo, NombreGrupo), then by table and order number,
        /// then ordered by Linea.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var cfg = EstadoGlobalService.ConfigColores;
            // A null item or a null Estado fails every comparison and is left out.
            var grupos = _pedidos?
                .Where(p => p != null
                            && (p.Estado?.Trim().Equals("Nueva", StringComparison.OrdinalIgnoreCase) == true
                             || p.Estado?.Trim().Equals("Sigue", StringComparison.OrdinalIgnoreCase) == true
                             || p.Estado?.Trim().Equals("CONT.", StringComparison.OrdinalIgnoreCase) == true
                             || p.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true))
                .GroupBy(p => new { p.Grupo, p.NombreGrupo });
            // NombreGrupo breaks ties between groups that share a Grupo number.
            if (OrdenSeleccionado?.Equals("Descendente", StringComparison.OrdinalIgnoreCase) == true)
                grupos = grupos?
                    .OrderByDescending(g => g.Key.Grupo)
                    .ThenBy(g => g.Key.NombreGrupo);
            else
                grupos = grupos?
                    .OrderBy(g => g.Key.Grupo)
                    .ThenBy(g => g.Key.NombreGrupo);

            // Lines allowed per product group in demo mode. The cap counts across all tables of a
            // group, not per table.
            int limiteDemo = 2; // ajusta a tu gusto
            var gruposReducidos = grupos?
                .Select(grupo =>
                {
                    // One counter per product group. The inner Select is consumed once by ToList,
                    // so it goes through the tables in order. With a limit of 2, where table 1 has
                    // 3 lines and table 2 has 1: table 1 keeps 2, the counter reaches 2, and table
                    // 2 gets Take(0) and is dropped by the Where.
                    int contadorGrupo = 0;
                    var mesasPedidos = grupo
                        .GroupBy(p => new { p.NrMesa, p.NrPedido })
                        .OrderBy(g => g.Key.NrMesa)
                        .ThenBy(g => g.Key.NrPedido)
                        .Select(g =>
                        {
                            var lineas = g.OrderBy(x => x.Linea).ToList();
                            if (EstadoGlobalService.EsDemo)
                            {
                                // Math.Max keeps the remaining allowance from going below zero
                                // once the counter reaches the limit.
                                var disponibles = Math.Max(0, limiteDemo - contadorGrupo);
                                var limitado = lineas.Take(disponibles).ToList();
                                contadorGrupo += limitado.Count;
                                return new { g.Key.NrMesa, g.Key.NrPedido, Productos = limitado };
                            }
                            return new { g.Key.NrMesa, g.Key.NrPedido, Productos = lineas };
                        })
                        .Where(x => x.Productos.Any())
                        .ToList();
                    // Groups left with no table after the demo cap are removed by the Where that
                    // follows.
                    return new { grupo.Key.Grupo, GrupoNombre = grupo.Key.NombreGrupo, PedidosPorMesaYPedido = mesasPedidos };
                })
                .Where(gr => gr.PedidosPorMesaYPedido.Any())
                .ToList();

            builder.OpenElement(0, "div");
            // When the theme is light, the null gives the class string "tabla-wrapper " with a
            // trailing space.
            builder.AddAttribute(1, "class", "tabla-wrapper " + (ThemeService.IsDark ? "is-dark" : null));
            // The scoped style block and the JavaScript call in OnAfterRenderAsync both use this
            // id, so all three must stay the same.
            builder.AddAttribute(2, "id", "mc-grupos-wrapper");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "tablaIzquierda");
            // Six columns, matching the six cells of each line row and the colspan of 6 used by
            // the full-width rows.
            builder.AddMarkupContent(5, "<colgroup><col class=\"col-mesa\">\r\n            <col class=\"col-unidades\">\r\n            <col class=\"col-nombre\">\r\n            <col class=\"col-tiempo\">\r\n            <col class=\"col-cliente\">\r\n            <col class=\"col-acciones\"></colgroup>");
            if (!_datosCargados)
            {
                builder.OpenElement(6, "tr");
                builder.OpenElement(7, "td");
                builder.AddAttribute(8, "colspan", "6");
                builder.AddContent(9, _estadoCarga);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (gruposReducidos != null && gruposReducidos.Any())
            {
                foreach (var grupo in gruposReducidos)
                {
                    // The group button acts only on the lines shown here, so in demo mode it does
                    // not reach the lines hidden by the cap.
                    var productosDelGrupo = grupo.PedidosPorMesaYPedido.SelectMany(mp => mp.Productos).ToList();

                    // The demo notice goes above every group header, so it repeats once per group.
                    if (EstadoGlobalService.EsDemo)
                    {
                        builder.OpenElement(10, "tr");
                        builder.OpenElement(11, "td");
                        builder.AddAttribute(12, "colspan", "6");
                        builder.AddAttribute(13, "class", "demo-warning");
                        builder.AddMarkupContent(14, "\r\n                            ⚠\uFE0F Modo DEMO: solo se muestran los primeros ");
                        builder.AddContent(15, limiteDemo);
                        builder.AddMarkupContent(16, " productos de cada grupo.\r\n                        ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(17, "tr");
                    builder.AddAttribute(18, "class", "cabecera-grupo");
                    builder.OpenElement(19, "th");
                    builder.AddAttribute(20, "class", "th-nombre");
                    builder.AddAttribute(21, "colspan", "5");
                    builder.AddContent(22, grupo.GrupoNombre);
                    builder.CloseElement();
                    builder.AddMarkupContent(23, "\r\n\r\n                    \r\n                    ");
                    builder.OpenElement(24, "th");
                    builder.AddAttribute(25, "class", "th-acciones");
                    builder.OpenElement(26, "button");
                    builder.AddAttribute(27, "class", "btn-icon");
                    builder.AddAttribute(28, "title", "Pasar todos los productos del grupo al siguiente estado");
                    // Each iteration captures its own grupo and productosDelGrupo, so every header
                    // button acts on its own group.
                    builder.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ConfirmarPasarSiguienteEstadoGrupo(productosDelGrupo, grupo.GrupoNombre)));
                    builder.AddEventStopPropagationAttribute(30, "onclick", true);
                    builder.AddMarkupContent(31, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 16 16\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M3.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L8.293 7.5 3.646 2.854a.5.5 0 0 1 0-.708z\"></path>\r\n                                <path fill-rule=\"evenodd\" d=\"M7.646 1.646a.5.5 0 0 1 .708 0l5 5a.5.5 0 0 1 0 .708l-5 5a.5.5 0 1 1-.708-.708L12.293 7.5 7.646 2.854a.5.5 0 0 1 0-.708z\"></path></svg>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var mesa in grupo.PedidosPorMesaYPedido)
                    {
                        foreach (var pedido in mesa.Productos)
                        {
                            // Table number 0 is labelled "Barra" instead of a table number.
                            bool esBarra = pedido.NrMesa == 0;
                            bool enProcesoManual = pedido.Estado?.Trim().Equals("Procesando", StringComparison.OrdinalIgnoreCase) == true;
                            bool yaElaborado = pedido.Estado?.Trim().Equals("Elaborado", StringComparison.OrdinalIgnoreCase) == true;
                            string tiempoClase;

                            // Gets the text for the time cell and sets tiempoClase, the row's
                            // class, from the line's date, time and the configured green and amber
                            // thresholds. The style block colours rows whose class is one of the
                            // tiempo-* classes.
                            string clase = MonitorHelper.CalcularTiempoTranscurrido(
                                    pedido.Fecha,
                                    pedido.Hora,
                                    out tiempoClase, cfg.UmbralVerdeMin, cfg.UmbralAmarilloMin);

                            // Procesando rows take mc-procesando instead of the time class. The
                            // tiempo-* style rules exclude rows that have that class, so the
                            // processing colour wins.
                            var claseTrCelda = enProcesoManual || yaElaborado
                                ? "mc-procesando"
                                : tiempoClase;

                            builder.OpenElement(32, "tr");
                            builder.AddAttribute(33, "class", claseTrCelda);
                            // A tap on the row toggles the state: a line in Procesando goes to
                            // Sigue, and any other line goes to Procesando.
                            builder.AddAttribute(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido, null)));
                            builder.OpenElement(35, "td");
                            builder.AddAttribute(36, "class", "mesa");
                            builder.AddContent(37, esBarra ? "Barra" : $"Mesa : {pedido.NrMesa}");
                            builder.CloseElement();
                            builder.AddMarkupContent(38, "\r\n                            ");
                            builder.OpenElement(39, "td");
                            builder.AddAttribute(40, "class", "unidades");
                            builder.AddContent(41, "x ");
                            builder.AddContent(42, pedido.Cantidad);
                            builder.CloseElement();
                            builder.AddMarkupContent(43, "\r\n                            ");
                            builder.OpenElement(44, "td");
                            builder.AddAttribute(45, "class", "nombreProducto");
                            builder.AddContent(46, pedido.Nombre);
                            builder.CloseElement();
                            builder.AddMarkupContent(47, "\r\n                            ");
                            builder.OpenElement(48, "td");
                            builder.AddAttribute(49, "class", "tiempoPedido");
                            builder.AddContent(50, clase);
                            builder.CloseElement();
                            builder.AddMarkupContent(51, "\r\n                            ");
                            builder.OpenElement(52, "td");
                            builder.AddAttribute(53, "class", "cliente");
                            builder.AddContent(54, pedido.NombreCajero);
                            builder.CloseElement();
                            builder.AddMarkupContent(55, "\r\n                            ");
                            builder.OpenElement(56, "td");
                            builder.AddAttribute(57, "class", "btnElaborado");
                            // Lines whose Tipo is exactly "N", case-sensitive, get no button. A
                            // null Tipo still gets one.
                            if (pedido.Tipo != "N")
                            {
                                builder.OpenElement(58, "button");
                                builder.AddAttribute(59, "class", "btn-icon");
                                // Sends the line straight to Elaborado, whatever its current
                                // state.
                                builder.AddAttribute(60, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ActualizarEstadoAsync(pedido, "Elaborado")));
                                // Without stopPropagation, the row's own click would also run and
                                // start a second state change.
                                builder.AddEventStopPropagationAttribute(61, "onclick", true);
                                builder.AddAttribute(62, "title", "Marcar como Elaborado");
                                builder.AddMarkupContent(63, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"25\" height=\"25\" fill=\"currentColor\" class=\"bi bi-arrow-right-short\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M4 8a.5.5 0 0 1 .5-.5h5.793L8.146 5.354a.5.5 0 1 1 .708-.708l3 3a.5.5 0 0 1 0 .708l-3 3a.5.5 0 0 1-.708-.708L10.293 8.5H4.5A.5.5 0 0 1 4 8\"></path></svg>");
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(64, "<tr><td colspan=\"6\">No hay pedidos para hoy.</td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n\r\n\r\n\r\n");
            // VisibleChanged keeps _mostrarDialogoConfirmacion in step when the dialog closes
            // itself. OnConfirmado goes to the batch update.
            builder.OpenComponent<MonitorCocina7.Components.Layout.DialogConfirmacion>(66);
            builder.AddComponentParameter(67, "Titulo", "Confirmación");
            builder.AddComponentParameter(68, "Mensaje", _mensajeDialogo);
            builder.AddComponentParameter(69, "Visible", _mostrarDialogoConfirmacion);
            builder.AddComponentParameter(70, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _mostrarDialogoConfirmacion = v));
            builder.AddComponentParameter(71, "OnConfirmado", EventCallback.Factory.Create<bool>(this, OnConfirmadoPasarSiguienteGrupo));
            builder.CloseComponent();
            builder.AddMarkupContent(72, "\r\n\r\n\r\n");
            // The rules are scoped under #mc-grupos-wrapper so they win over the app's global
            // stylesheet. They are emitted on every render.
            builder.AddMarkupContent(73, @"<style>
    /* === Scope para que gane a app.css === */
    #mc-grupos-wrapper {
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

        #mc-grupos-wrapper.dragging {
            cursor: grabbing;
        }

        /* Tabla base */
        #mc-grupos-wrapper .tablaIzquierda {
            width: 100%;
            border-collapse: collapse;
            border-spacing: 0;
            table-layout: fixed;
        }

            #mc-grupos-wrapper .tablaIzquierda th,
            #mc-grupos-wrapper .tablaIzquierda td {
                box-sizing: border-box;
                padding: 12px 8px;
                white-space: nowrap;
                overflow: hidden;
                text-overflow: ellipsis;
                line-height: 1.0;
                text-align: left;
            }

            /* Cabecera */
            #mc-grupos-wrapper .tablaIzquierda th {
                color: #f5f5f5;
                background: #333;
            }

            /* Anchos por columnas */
            #mc-grupos-wrapper .tablaIzquierda col.col-mesa {
                width: 20%;
            }

            #mc-grupos-wrapper .tablaIzquierda col.col-unidades {
                width: 10%;
            }

            #mc-grupos-wrapper .tablaIzquierda col.col-nombre {
                width: 45%;
            }

            #mc-grupos-wrapper .tablaIzquierda col.col-tiempo {
                width: 12%;
            }

            #mc-grupos-wrapper .tablaIzquierda col.col-cliente {
                width: 15%;
            }

            #mc-grupos-wrapper .tablaIzquierda col.col-acciones {
                width: 60px;
            }
            /* antes 52px */

            /* Alineaciones */
            #mc-grupos-wrapper .tablaIzquierda td.unidades {
                text-align: right;
            }

            #mc-grupos-wrapper .tablaIzquierda .th-acciones,
            #mc-grupos-wrapper .tablaIzquierda td.btnElaborado {
                text-align: right;
                padding-right: 4px;
                padding-left: 0;
            }

        /* Cabecera de grupo */
        #mc-grupos-wrapper .th-nombre {
            font-weight: 700;
        }

        #mc-grupos-wrapper .th-acciones {
            white-space: nowrap;
            padding: 0;
        }

        /* Botón más grande */
        #mc-grupos-wrapper .btn-icon {
            width: 40px; /* antes 32px */
            height: 40px; /* antes 32px */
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

            #mc-grupos-wrapper .btn-icon:hover {
                filter: brightness(.96);
            }

            #mc-grupos-wrapper .btn-icon svg {
                width: 22px; /* antes 18px */
                height: 22px; /* antes 18px */
                display: block;
                fill: currentColor;
            }

        #mc-grupos-wrapper .tablaIzquierda td.btnElaborado button {
            border: none;
            background: transparent;
        }

        #mc-grupos-wrapper .tablaIzquierda td.btnElaborado .btn-icon {
            border: 1px solid rgba(0,0,0,.28);
            background: #e9e9e9;
        }

        /* Estados */
        #mc-grupos-wrapper .tablaIzquierda tr.mc-procesando td {
            background-color: var(--mc-proc) !important;
            color: var(--mc-proc-text,#fff) !important;
        }

        #mc-grupos-wrapper .tablaIzquierda tr.mc-elaborado td {
            background-color: var(--mc-elab,#198754) !important;
            color: var(--mc-elab-text,#fff) !important;
        }

        /* Colores por tiempo */
        #mc-grupos-wrapper .tablaIzquierda tr:not(.mc-procesando):not(.mc-elaborado).tiempo-normal td {
            background-color: var(--mc-normal) !important;
            color: var(--mc-normal-text,#000) !important;
            font-weight: 600;
        }

        #mc-grupos-wrapper .tablaIzquierda tr:not(.mc-procesando):not(.mc-elaborado).tiempo-verde td {
            background-color: var(--mc-verde) !important;
            color: var(--mc-verde-text,#000) !important;
            font-weight: 600;
        }

        #mc-grupos-wrapper .tablaIzquierda tr:not(.mc-procesando):not(.mc-elaborado).tiempo-amarillo td {
            background-color: var(--mc-amarillo) !important;
            color: var(--mc-amarillo-text,#000) !important;
            font-weight: 600;
        }

        #mc-grupos-wrapper .tablaIzquierda tr:not(.mc-procesando):not(.mc-elaborado).tiempo-rojo td {
            background-color: var(--mc-rojo) !important;
            color: var(--mc-rojo-text,#fff) !important;
            font-weight: 600;
        }

    /* Responsive */
    @media (max-width:1024px) {
        #mc-grupos-wrapper .tablaIzquierda col.col-nombre {
            width: 45%;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-tiempo {
            width: 12%;
        }
    }

    @media (max-width:840px) {
        #mc-grupos-wrapper .tablaIzquierda col.col-cliente {
            display: none;
        }

        #mc-grupos-wrapper .tablaIzquierda td.cliente {
            display: none;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-nombre {
            width: 55%;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-tiempo {
            width: 15%;
        }
    }

    @media (max-width:600px) {
        #mc-grupos-wrapper .tablaIzquierda col.col-tiempo {
            width: 14%;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-unidades {
            width: 12%;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-mesa {
            width: 19%;
        }

        #mc-grupos-wrapper .tablaIzquierda col.col-nombre {
            width: auto;
        }
    }

    /* Modo oscuro: fondo del componente a #111 */
    #mc-grupos-wrapper.is-dark {
        background: #111;
    }

/* (Opcional pero recomendado) Cabecera de grupo en #111 también */
    #mc-grupos-wrapper.is-dark .cabecera-grupo th {
      background: #111;
      /* si no quieres tocar color de texto, puedes quitar la siguiente línea */
      /* color: #f2f2f2; */
      /* y esta de borde, si no la necesitas */
      /* border-bottom: 1px solid #222; */
    }

</style>");
        }
        /// <summary>
        /// Used only by the group batch. Procesando (trimmed, any casing) goes to Elaborado, and
        /// anything else, null included, goes to Procesando. A single row tap goes from Procesando
        /// to Sigue instead.
        /// </summary>
        private static string CalcularSiguienteEstado(string estadoActual)
        {
            return string.Equals(estadoActual?.Trim(), "Procesando", StringComparison.OrdinalIgnoreCase)
                ? "Elaborado" : "Procesando";
        }

        /// <summary>
        /// _ultimoSonidoUtc starts at DateTime.MinValue, so the first check always passes.
        /// </summary>
        private bool PuedeSonar()
            => DateTime.UtcNow - _ultimoSonidoUtc >= _gap;



        /// <summary>
        /// The sound handlers and the timer are attached only after the first load, and only when
        /// the component has not been disposed while that load ran.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the first load, so a list that is applied during that load reaches
            // the table.
            EstadoGlobalService.OnPedidosActualizados += OnPedidosActualizados;

            await CargarPedidosAsync();
            // If the view closed during the load, DisposeAsync has already run. Subscribing now
            // would leave handlers and a loop that nothing would detach again.
            if (_cts.IsCancellationRequested) return; // la vista se cerró durante la primera carga

            EstadoGlobalService.OnNuevosPedidos += OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa += OnCambiosMesa;

            // PeriodicTimer does not queue missed ticks. A slow load, with up to three attempts
            // and 1.5 s between them, delays the next poll rather than overlapping it.
            _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(1.0));
            _ = Task.Run(async () =>
            {
                try
                {
                    // Cancelling the token throws OperationCanceledException, and disposing the
                    // timer makes the wait return false. The catches below end the loop quietly in
                    // both cases.
                    while (await _pollTimer.WaitForNextTickAsync(_cts.Token))
                    {
                        // The loop runs on a thread-pool thread, so the load and the repaint go
                        // through InvokeAsync to reach the renderer's context, and so do the
                        // handlers the load raises.
                        await InvokeAsync(CargarPedidosAsync);
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
            }, _cts.Token);
        }

        /// <summary>
        /// Drops the lines whose name contains "CAMBIA A MESA" or "CAMBIO MESA". A line with a null
        /// Nombre is kept, because the null-conditional result is not true.
        /// </summary>
        private void OnPedidosActualizados(IReadOnlyList<MonitorCocinaDTO> lista)
        {
            var filtrada = lista.Where(p =>
                p.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                p.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true
            ).ToList();

            _pedidos = filtrada;               // ← aquí se actualiza el array de la tabla
            _datosCargados = true;
            _estadoCarga = $"Pedidos actualizados ({DateTime.Now:HH:mm:ss})";
            // Pruning means an order number that leaves the list and comes back later is announced
            // again. For example, 42 is removed while absent and announced on its next arrival.
            var idsVivos = _pedidos.Select(p => p.NrPedido).ToHashSet();
            _pedidosAnunciados.RemoveWhere(id => !idsVivos.Contains(id));

            // The event may be raised off the renderer's context, so the repaint goes through
            // InvokeAsync.
            _ = InvokeAsync(StateHasChanged);      // ← fuerza el repintado del componente
        }

        /// <summary>
        /// Ignores empty lists and the "silencio" sound mode. It groups the new lines by order and
        /// takes at most three orders not yet announced. It announces them one by one, each under
        /// the shared gap. For example, if five unannounced orders arrive together, only the first
        /// three are considered on this event.
        /// </summary>
        private async void OnNuevosPedidosDetalle(IReadOnlyList<MonitorCocinaDTO> altas)
        {
            if (altas == null || altas.Count == 0) return;
            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            // Saltar líneas de cambio de mesa
            var validas = altas.Where(a => a.Nombre?.Contains("CAMBIA A MESA", StringComparison.OrdinalIgnoreCase) != true &&
                                           a.Nombre?.Contains("CAMBIO MESA", StringComparison.OrdinalIgnoreCase) != true)
                               .ToList();
            if (validas.Count == 0) return;

            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Sólo pedidos NUEVOS que no hayamos anunciado aún
            var pedidosNuevos = validas
                .GroupBy(a => a.NrPedido)
                .Select(g => new { NrPedido = g.Key, Lineas = g.ToList(), Mesa = g.First().NrMesa })
                .Where(x => !_pedidosAnunciados.Contains(x.NrPedido))
                .Take(3) 
                .ToList();

            foreach (var g in pedidosNuevos)
            {
                // Each announcement is awaited. If it takes less than 600 ms, the next order fails
                // this check and stays unrecorded, so a later event can announce it.
                if (!PuedeSonar()) continue;

                _ultimoSonidoUtc = DateTime.UtcNow;

                // Un ÚNICO anuncio por pedido
                try
                {
                    await SoundService.AnnounceOrderAsync(g.Mesa, g.NrPedido, g.Lineas, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el pedido: " + ex.Message, "error");
                }

                // The order is marked once its announcement has been tried, even if it failed.
                _pedidosAnunciados.Add(g.NrPedido);
            }
        }


        /// <summary>
        /// Runs after every render, not only the first, so the script helper is called again each
        /// time on the same wrapper id.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JS.InvokeVoidAsync("M7.makeDragScrollFriendly", "#mc-grupos-wrapper");
        }
        /// <summary>
        /// Sends a notification only when the order value differs from the last one seen.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (_ordenAnterior != OrdenSeleccionado)
            {
                _ordenAnterior = OrdenSeleccionado;

                EstadoGlobalService.Notificar($"🍱 Orden por grupos de productos en {OrdenSeleccionado}", "info");
            }
        }

        /// <summary>
        /// Up to three attempts, 1.5 s apart, with the final error message handed to the retry
        /// helper. On failure it returns without applying anything, so the table keeps its last
        /// list.
        /// </summary>
        private async Task CargarPedidosAsync()
        {
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);
            int numeroMonitor = EstadoGlobalService.ObtenerNumeroMonitor(1);

            var res = await EstadoGlobalService.EjecutarConReintentoAsync(
                () => MonitorService.ObtenerPedidosMonitorAsync(codLocal, numeroMonitor),
                maxIntentos: 3,
                retrasoMs: 1500,
                mensajeFinalError: "❌ No se pudo cargar la lista de pedidos."
            );

            if (!res.Success) { return; }

            // A null result is applied as an empty list.
            EstadoGlobalService.AplicarSnapshot(res.Valor ?? new List<MonitorCocinaDTO>());
        }


        /// <summary>
        /// The new state is worked out from estadoDestino or from the current state. The local
        /// Estado changes only after the server reports success, so a failed call leaves the row as
        /// it was. Every exception is caught and reported, so callers such as the batch's
        /// Task.WhenAll never see it throw.
        /// </summary>
        private async Task ActualizarEstadoAsync(MonitorCocinaDTO pedido, string? estadoDestino = null)
        {
            try
            {
                var estadoActual = pedido.Estado?.Trim() ?? "";

                // A non-empty estadoDestino wins, and an empty string counts as absent. With no
                // target, " procesando " trims and matches case-insensitively, giving Sigue, while
                // "Nueva" gives Procesando.
                string nuevoEstado = !string.IsNullOrEmpty(estadoDestino)
                    ? estadoDestino
                    : estadoActual.Equals("Procesando", StringComparison.OrdinalIgnoreCase)
                        ? "Sigue"
                        : "Procesando";

                var exito = await MonitorService.CambiarEstadoPedidoAsync(pedido, nuevoEstado);

                if (!exito)
                {
                    EstadoGlobalService.Notificar("❌ No se pudo actualizar el estado en servidor.", "error");
                    return;
                }

                // Changing the item in place lets the next render show the new state before the
                // next poll.
                pedido.Estado = nuevoEstado;

                // estadoActual is the trimmed previous state, used only in the fallback message.
                NotificarCambio(pedido.Nombre, estadoActual, nuevoEstado);

            }
            catch (Exception ex)
            {
                EstadoGlobalService.Notificar("❌ Error al cambiar estado: " + ex.Message, "error");
            }
        }


        /// <summary>
        /// Chooses the message by the target state, case-insensitively. Any state other than
        /// Procesando, Sigue or Elaborado gets the generic "before → after" message.
        /// </summary>
        private void NotificarCambio(string producto, string antes, string despues)
        {
            if (despues.Equals("Procesando", StringComparison.OrdinalIgnoreCase))
            {
                EstadoGlobalService.Notificar(
                    $"✅ Producto '{producto}' **MARCADO** en elaboración",
                    "success");
                return;
            }

            if (despues.Equals("Sigue", StringComparison.OrdinalIgnoreCase))
            {
                EstadoGlobalService.Notificar(
                    $"↩️ Producto '{producto}' **DESMARCADO** de elaboración",
                    "info");
                return;
            }

            if (despues.Equals("Elaborado", StringComparison.OrdinalIgnoreCase))
            {
                EstadoGlobalService.Notificar(
                    $"🍽️ Producto '{producto}' **ELABORADO**",
                    "success");
                return;
            }

            // Si cae en otro estado no previsto:
            EstadoGlobalService.Notificar(
                $"ℹ️ Estado de '{producto}': {antes} → {despues}",
                "info");
        }


        /// <summary>
        /// The list is copied, so a later replacement of _pedidos does not change which lines are
        /// confirmed. A null lote becomes an empty batch, and the dialog then reports 0 products.
        /// </summary>
        private void ConfirmarPasarSiguienteEstadoGrupo(List<MonitorCocinaDTO> lote, string nombreGrupo)
        {
            // Guarda una COPIA del lote actual del grupo
            _loteAConfirmar = lote?.ToList() ?? new List<MonitorCocinaDTO>();
            _grupoConfirm = nombreGrupo;

            var total = _loteAConfirmar.Count;
            _mensajeDialogo =
                $"¿Deseas pasar los {total} producto(s) al siguiente estado en el grupo \"{nombreGrupo}\"?";

            _mostrarDialogoConfirmacion = true;
        }


        /// <summary>
        /// The dialog is closed first in every case. A cancel or an empty batch does nothing more.
        /// </summary>
        private async Task OnConfirmadoPasarSiguienteGrupo(bool confirmado)
        {
            _mostrarDialogoConfirmacion = false;

            if (!confirmado || _loteAConfirmar.Count == 0)
                return;

            // Ejecuta los updates del lote ORIGINAL, sin recalcular por grupo
            var tasks = _loteAConfirmar.Select(p =>
            {
                var siguiente = CalcularSiguienteEstado(p.Estado);
                return ActualizarEstadoAsync(p, siguiente);
            });

            // The updates run concurrently, and each failure is reported on its own. The summary
            // below counts only the lines that succeeded, whose state ActualizarEstadoAsync changed.
            var antes = _loteAConfirmar.Select(p => p.Estado).ToList();
            await Task.WhenAll(tasks);
            // Compares each line with the state it had before, by position. For example, in a
            // batch of 3 where the server rejects one, 2 are counted, because a failed update
            // leaves Estado unchanged.
            var hechas = _loteAConfirmar.Where((p, i) => p.Estado != antes[i]).Count();

            EstadoGlobalService.Notificar(
                $"🔁 Se actualizaron {hechas} producto(s) al siguiente estado en el grupo \"{_grupoConfirm}\".",
                "success");

            // (Los recargas/polls traerán el nuevo estado desde el servidor)
            _loteAConfirmar.Clear();
            // Cleared so that a later confirmation without a new selection finds an empty batch
            // and stops.
            _grupoConfirm = string.Empty;
        }


        /// <summary>
        /// This announces at most once per (previous table, new table) pair of each order. The set
        /// is never pruned, so the same order's move is not announced again while this component
        /// lives; a different order's move between the same tables is.
        /// </summary>
        private async void OnCambiosMesa(IReadOnlyList<(int nrPedido, int mesaAnterior, int mesaNueva)> cambios)
        {
            // Ignores empty lists and the "silencio" sound mode.
            if (cambios == null || cambios.Count == 0) return;
            if (EstadoGlobalService.ObtenerModoSonido()?.Equals("silencio", StringComparison.OrdinalIgnoreCase) == true) return;

            // Changes are grouped by (previous table, new table), and only the first order number
            // of each pair is kept and checked. If orders 10 and 11 both move from table 3 to
            // table 5 in one event, only (10,3,5) is announced and recorded. A later event
            // carrying only 11 is announced again.
            var cfg = EstadoGlobalService.ObtenerConfigColores();

            // Anunciar UNA vez por (mesaAnterior → mesaNueva)
            var unicos = cambios
                .GroupBy(c => (c.mesaAnterior, c.mesaNueva))
                .Select(g => new { g.Key.mesaAnterior, g.Key.mesaNueva, ejemploNr = g.First().nrPedido })
                .Where(x => !_cambiosMesaAnunciados.Contains((x.ejemploNr, x.mesaAnterior, x.mesaNueva)))
                .ToList();

            if (unicos.Count == 0) return;

            foreach (var x in unicos)
            {
                // A pair skipped by the gap is not recorded, so a later event can announce it.
                if (!PuedeSonar()) continue; // mismo gap que usas para nuevos pedidos

                _ultimoSonidoUtc = DateTime.UtcNow;

                // Reproducción del sonido (una sola vez)
                try
                {
                    // Whatever the sound's outcome, the pair is then recorded and a text notice is
                    // sent. A failed sound is therefore not retried.
                    await SoundService.AnnounceMesaChangeAsync(x.mesaAnterior, x.mesaNueva, x.ejemploNr, cfg);
                }
                catch (Exception ex)
                {
                    EstadoGlobalService.Notificar("❌ Error al anunciar el cambio de mesa: " + ex.Message, "error");
                }

                // Marcar como anunciado
                _cambiosMesaAnunciados.Add((x.ejemploNr, x.mesaAnterior, x.mesaNueva));

                // Notificación única
                EstadoGlobalService.Notificar($"🔄 El pedido de la mesa {x.mesaAnterior} pasa a la mesa {x.mesaNueva}", "info");

            }
        }


        /// <summary>
        /// Cancels first so the poll loop ends, then disposes the timer, and any exception from
        /// either is swallowed. Then it detaches all three handlers so the service no longer calls
        /// into this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try { _cts.Cancel(); _pollTimer?.Dispose(); } catch { }
            EstadoGlobalService.OnPedidosActualizados -= OnPedidosActualizados;
            EstadoGlobalService.OnNuevosPedidos -= OnNuevosPedidosDetalle;
            EstadoGlobalService.OnCambiosMesa -= OnCambiosMesa;

            // Nothing here awaits real work; this only completes the ValueTask.
            await Task.CompletedTask;
        }



    }
}
