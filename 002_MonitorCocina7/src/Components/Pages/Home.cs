/*
 * Renders the kitchen monitor's root page: a header with a state legend and a theme switch, a left
 * pane of pending items and a right pane whose content depends on the chosen view, the elaboration
 * mode and the sort and table filters. Every user choice is kept in fields here and also written
 * back to the injected state service, and OnInitialized reads those values again when the page is
 * created. The render-fragment properties read the fields at render time. Event handlers change
 * fields and hand out dialogs or dropdowns, and the next render picks the matching child component
 * through integer view keys and literal strings. Choosing key 5 on the left replaces both panes
 * with the Comandas component until that component calls back.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;

namespace MonitorCocina7.Components.Pages
{
    [Route("/")]
    public class Home : ComponentBase
    {
        /// <summary>
        /// SVG markup shared by the "Vistas" buttons of both toolbars, inserted raw with
        /// AddMarkupContent.
        /// </summary>
        private const string IconoVistas =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 16 16\" aria-hidden=\"true\">" +
            "<path fill=\"currentColor\" d=\"M2 2.5a.5.5 0 0 0-.5.5v1A.5.5 0 0 0 2 4h1a.5.5 0 0 0 .5-.5V3A.5.5 0 0 0 3 2.5zM5 3a.5.5 0 0 1 .5-.5h9a.5.5 0 0 1 0 1h-9A.5.5 0 0 1 5 3m.5 4a.5.5 0 0 0 0 1h9a.5.5 0 0 0 0-1zm0 4a.5.5 0 0 0 0 1h9a.5.5 0 0 0 0-1z\"></path></svg>";

        /// <summary>
        /// Shared state store: OnInitialized reads the last view, sort, filter and date choices
        /// from it, and each handler that changes one of them writes it back, so a new instance of
        /// this page restores them.
        /// </summary>
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IThemeService ThemeService { get; set; } = default!;

        /// <summary>
        /// The sort and filter texts are compared against literal strings elsewhere. For example,
        /// the Mesas dropdown is only drawn while selectedSortTextElaborados equals "Elaborados",
        /// and the date filter only applies while selectedSortTextMesas equals "Completo".
        /// </summary>
        string selectedSortTextIzquierda = "Ascendente";
        string selectedSortTextDerecha = "Ascendente";
        string selectedSortTextMesas = "Ocupadas";
        string selectedSortTextElaborados = "Elaborados";

        /// <summary>
        /// ToggleOnly sets one of these open flags and clears the other three, so at most one
        /// dropdown menu is drawn at a time. A selection handler clears only its own flag.
        /// </summary>
        bool isDropdownOpenIzquierda;
        bool isDropdownOpenDerecha;
        bool isDropdownOpenMesas;
        bool isDropdownOpenElaborados;

        /// <summary>
        /// Right-pane view key: 1 to 5 while vistaElaboracion is 1, and 1 to 4 in pending mode. A
        /// value outside the active switch renders the "not available" message.
        /// </summary>
        int vistaDerecha = 1;
        /// <summary>
        /// Left-pane view key from 1 to 4, matching the switch in PrincipalIzquierda. Any other
        /// value leaves the list area empty.
        /// </summary>
        int vistaIzquierda = 1;

        /// <summary>
        /// Both flags are false while the Comandas view is active and true otherwise.
        /// OnInitialized, CambiarVistaIzquierda and OnSeleccionVista keep them in step with
        /// vistaComandasActiva.
        /// </summary>
        bool vistaDerechaActiva = true;
        bool vistaIzquierdaActiva = true;
        bool vistaComandasActiva;

        /// <summary>
        /// 1 means the right pane shows elaborated items and 2 means pending ones. It picks the
        /// switch used by ObtenerVistaDerecha and the number of right-hand views offered.
        /// </summary>
        int vistaElaboracion = 1;

        /// <summary>
        /// State for the single view-selection dialog. The Mostrar methods fill the title, the
        /// options and the side, and OnSeleccionVista reads ladoSeleccionado to know which pane the
        /// chosen key belongs to.
        /// </summary>
        List<DialogSeleccionVista.OpcionVista> opcionesVistaActual = new();
        string tituloDialogoVista = string.Empty;
        string ladoSeleccionado = string.Empty;
        bool mostrarDialogoSeleccionVista = false;

        /// <summary>
        /// Day used by the "Completo" table filter. It only reaches the child views through
        /// FechaFiltroDerecha, and only while that filter is selected.
        /// </summary>
        DateTime fechaTurnoCompleto = DateTime.Today;
        bool mostrarDialogoFecha = false;

        /// <summary>
        /// Builds the page as a themed container holding the header and the main area. The dialogs
        /// are added after the container closes, as its siblings, so they render over the page
        /// whenever their flags are set. Every callback is created with this component as receiver,
        /// so Blazor re-renders the page after a handler runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container " + (ThemeService.IsDark ? "theme-dark" : "theme-light"));
            builder.AddContent(2, Cabeza);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "principal");
            // In Comandas mode the child component takes the whole main area. It receives
            // CambiarVistaIzquierda so it can bring back the two-pane layout.
            if (vistaComandasActiva)
            {
                builder.OpenComponent<Comandas>(5);
                builder.AddComponentParameter(6, "CambiarVistaIzquierda", EventCallback.Factory.Create(this, CambiarVistaIzquierda));
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(7, PrincipalIzquierda);
                builder.AddContent(8, PrincipalDerecha);
            }
            builder.CloseElement();
            builder.CloseElement();

            if (mostrarDialogoSeleccionVista)
            {
                builder.OpenComponent<DialogSeleccionVista>(9);
                builder.AddComponentParameter(10, "Titulo", tituloDialogoVista);
                builder.AddComponentParameter(11, "Opciones", opcionesVistaActual);
                builder.AddComponentParameter(12, "OnSeleccionar", EventCallback.Factory.Create<int>(this, OnSeleccionVista));
                // Cancelling only hides the dialog. The side, the options and the current views
                // stay as they were.
                builder.AddComponentParameter(13, "OnCancelar", EventCallback.Factory.Create(this, () => { mostrarDialogoSeleccionVista = false; }));
                builder.CloseComponent();
            }

            if (mostrarDialogoFecha)
            {
                builder.OpenComponent<DialogFecha>(14);
                builder.AddComponentParameter(15, "Titulo", "Fecha del turno completo");
                builder.AddComponentParameter(16, "FechaInicial", fechaTurnoCompleto);
                // The dialog starts at the stored turn date. Confirming goes through
                // OnFechaConfirmada, and only that handler switches the table filter to
                // "Completo".
                builder.AddComponentParameter(17, "OnAceptar", EventCallback.Factory.Create<DateTime>(this, OnFechaConfirmada));
                builder.AddComponentParameter(18, "OnCancelar", EventCallback.Factory.Create(this, OnFechaCancelada));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Header fragment with three zones: navigation menu and app title on the left, the colour
        /// legend in the centre, and the theme toggle with the monitor title on the right.
        /// </summary>
        private RenderFragment Cabeza => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cabeza");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cabezaArriba");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "zona-izquierda");
            builder.OpenComponent<NavMenu>(6);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "<span class=\"titulo-app\">MAÎTRE 7 Cocina</span>");
            builder.CloseElement();

            // CENTRO: Leyenda de estados
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "zona-centro");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "legend");
            // Legend colours are read from the service's colour configuration on each render, so a
            // change there shows up on the next render of this page.
            builder.AddContent(12, LegendItem("Nuevo", EstadoGlobalService.ConfigColores.ColorVerde));
            builder.AddContent(13, LegendItem("Medio", EstadoGlobalService.ConfigColores.ColorAmarillo));
            builder.AddContent(14, LegendItem("Superado", EstadoGlobalService.ConfigColores.ColorRojo));
            builder.AddContent(15, LegendItem("Procesando", EstadoGlobalService.ConfigColores.ColorProcesando));
            builder.CloseElement();
            builder.CloseElement();

            // DERECHA: Toggle + Título Monitor
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "zona-derecha");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "theme-toggle");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTheme));
            builder.AddAttribute(21, "title", "Cambiar tema");
            // The button shows the icon of the current theme, while the screen-reader text names
            // the theme a click switches to.
            if (ThemeService.IsDark)
            {
                builder.AddMarkupContent(22, "<span aria-hidden=\"true\">🌙</span>\n");
                builder.AddMarkupContent(23, "<span class=\"sr-only\">Cambiar a claro</span>");
            }
            else
            {
                builder.AddMarkupContent(24, "<span aria-hidden=\"true\">☀\uFE0F</span>\n");
                builder.AddMarkupContent(25, "<span class=\"sr-only\">Cambiar a oscuro</span>");
            }
            builder.CloseElement();

            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "titulo-monitor");
            builder.AddContent(28, "Monitor Cocina ");
            // The monitor number is fetched from the service on every header render and appended
            // to the fixed title text.
            builder.AddContent(29, EstadoGlobalService.ObtenerNumeroMonitor(1));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Left pane: a toolbar with the view button and the ascending/descending dropdown,
        /// followed by the list component chosen by vistaIzquierda, which receives the current sort
        /// text.
        /// </summary>
        private RenderFragment PrincipalIzquierda => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "principalIzquierda");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "funcionalidadesIzquierda toolbar");
            builder.AddMarkupContent(4, "<h3 class=\"toolbar-title\">Pendientes</h3>");

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "action-btn");
            builder.AddAttribute(7, "title", "Cambiar vista izquierda");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MostrarDialogoSeleccionVistaIzquierda));
            builder.AddMarkupContent(9, IconoVistas);
            builder.AddMarkupContent(10, "<span class=\"btn-text\">Vistas</span>");
            builder.CloseElement();

            builder.AddMarkupContent(11, "<div class=\"toolbar-spacer\"></div>");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "ascendienteIzquierda");
            builder.AddContent(14, RenderDropdown("Ascendente", selectedSortTextIzquierda, isDropdownOpenIzquierda, ToggleDropdownIzquierda,
                SelectSortOrderIzquierda, new List<string> { "Ascendente", "Descendente" }));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "barraMesas");
            // While Comandas is active this flag is false. The whole fragment is skipped in that
            // mode anyway, so the check only matters if the flags and vistaComandasActiva ever
            // disagree.
            if (vistaIzquierdaActiva)
            {
                switch (vistaIzquierda)
                {
                    case 1:
                        builder.OpenComponent<MesasIzquierdaPendientes>(17);
                        builder.AddComponentParameter(18, "OrdenSeleccionado", selectedSortTextIzquierda);
                        builder.CloseComponent();
                        break;
                    case 2:
                        builder.OpenComponent<PedidosIzquierdaPendientes>(19);
                        builder.AddComponentParameter(20, "OrdenSeleccionado", selectedSortTextIzquierda);
                        builder.CloseComponent();
                        break;
                    case 3:
                        builder.OpenComponent<PlatosIzquierdaPendientes>(21);
                        builder.AddComponentParameter(22, "OrdenSeleccionado", selectedSortTextIzquierda);
                        builder.CloseComponent();
                        break;
                    case 4:
                        builder.OpenComponent<GruposIzquierdaPendientes>(23);
                        builder.AddComponentParameter(24, "OrdenSeleccionado", selectedSortTextIzquierda);
                        builder.CloseComponent();
                        break;
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        };

        /// <summary>
        /// Right pane: a toolbar with the sort dropdown, the tables dropdown (elaborated mode
        /// only), the elaborated/pending dropdown and the view button, followed by the view picked
        /// by ObtenerVistaDerecha.
        /// </summary>
        private RenderFragment PrincipalDerecha => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "principalDerecha");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "funcionalidades toolbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "funcionalidadesDerecha");
            builder.AddContent(6, RenderDropdown("Ascendente", selectedSortTextDerecha, isDropdownOpenDerecha, ToggleDropdownDerecha,
                SelectSortOrderDerecha, new List<string> { "Ascendente", "Descendente" }));
            // The tables filter only exists for elaborated views, so in pending mode its dropdown
            // is hidden. The stored filter value and date are kept meanwhile.
            if (selectedSortTextElaborados == "Elaborados")
            {
                builder.AddContent(7, RenderDropdown("MesasOcupadas", selectedSortTextMesas, isDropdownOpenMesas, ToggleDropdownMesas,
                    SelectSortOrderMesas, new List<string> { "Ocupadas", "Completo" }));
            }
            builder.AddContent(8, RenderDropdown("Elaborados", selectedSortTextElaborados, isDropdownOpenElaborados, ToggleDropdownElaborados,
                SelectSortOrderElaborados, new List<string> { "Elaborados", "Pendientes" }));

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "action-btn");
            builder.AddAttribute(11, "title", "Cambiar vista derecha");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MostrarDialogoSeleccionVistaDerecha));
            builder.AddMarkupContent(13, IconoVistas);
            builder.AddMarkupContent(14, "<span class=\"btn-text\">Vistas</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "grupos");
            if (vistaDerechaActiva)
            {
                builder.AddContent(17, ObtenerVistaDerecha());
            }
            builder.CloseElement();

            builder.CloseElement();
        };

        /// <summary>
        /// Restores the last choices from the state service before the first render. A missing
        /// stored date falls back to today. The Comandas flag decides whether both panes start
        /// hidden, and the elaborated dropdown text is derived from the view mode, so any mode
        /// other than 1 shows "Pendientes".
        /// </summary>
        protected override void OnInitialized()
        {
            vistaIzquierda = EstadoGlobalService.LastVistaIzquierda;
            vistaDerecha = EstadoGlobalService.LastVistaDerecha;
            vistaElaboracion = EstadoGlobalService.LastVistaElaboracion;

            selectedSortTextIzquierda = EstadoGlobalService.LastSortIzquierda;
            selectedSortTextDerecha = EstadoGlobalService.LastSortDerecha;
            selectedSortTextMesas = EstadoGlobalService.LastMesasFiltro;
            fechaTurnoCompleto = EstadoGlobalService.LastFechaTurnoCompleto ?? DateTime.Today;

            vistaComandasActiva = EstadoGlobalService.LastComandasActiva;

            if (vistaComandasActiva)
            {
                vistaIzquierdaActiva = false;
                vistaDerechaActiva = false;
            }
            else
            {
                vistaIzquierdaActiva = true;
                vistaDerechaActiva = true;
            }

            selectedSortTextElaborados = vistaElaboracion == 1 ? "Elaborados" : "Pendientes";
        }

        /// <summary>
        /// Flips the theme in the service and re-renders. The container class and the toggle icon
        /// are both read from ThemeService.IsDark.
        /// </summary>
        private void ToggleTheme()
        {
            ThemeService.SetDark(!ThemeService.IsDark);
            StateHasChanged();
        }

        /// <summary>
        /// Steps to the next right-hand view and wraps around at the limit of the current mode. For
        /// example, in pending mode (limit 4) view 4 becomes 5, which exceeds the limit and resets
        /// to 1. In elaborated mode view 4 moves on to 5.
        /// </summary>
        private void CambiarVistaDerecha()
        {
            int maxVistas = vistaElaboracion == 1 ? 5 : 4;
            vistaDerecha++;

            if (vistaDerecha > maxVistas)
            {
                vistaDerecha = 1;
            }

            EstadoGlobalService.LastVistaDerecha = vistaDerecha;
        }

        /// <summary>
        /// Callback given to Comandas: leaves Comandas mode, persists that, and shows both panes
        /// again with the left pane reset to view 1. Only the left view is saved; the right view
        /// keeps its value.
        /// </summary>
        private void CambiarVistaIzquierda()
        {
            // Volver a vistas de izquierda normales
            vistaComandasActiva = false;
            EstadoGlobalService.LastComandasActiva = false;

            vistaIzquierda = 1; // Mesas por defecto
            vistaIzquierdaActiva = true;
            vistaDerechaActiva = true;

            EstadoGlobalService.LastVistaIzquierda = vistaIzquierda;
        }

        /// <summary>
        /// Prepares the right-hand dialog. The keys match the cases of
        /// ObtenerVistaDerechaElaborados, and key 5 is only offered in elaborated mode because the
        /// pending switch has no case 5.
        /// </summary>
        private void MostrarDialogoSeleccionVistaDerecha()
        {
            ladoSeleccionado = "derecha";
            tituloDialogoVista = "Vista derecha";
            if (vistaElaboracion == 1)
            {
                opcionesVistaActual = new List<DialogSeleccionVista.OpcionVista>
                {
                    new() { Clave = 1, Nombre = "Grupos Agrupados", Icono = "topic" },
                    new() { Clave = 2, Nombre = "Pedidos Agrupados", Icono = "confirmation_number" },
                    new() { Clave = 3, Nombre = "Mesas Agrupadas", Icono = "table_restaurant" },
                    new() { Clave = 4, Nombre = "Platos Agrupados", Icono = "restaurant" },
                    new() { Clave = 5, Nombre = "Productos Simple", Icono = "ramen_dining" }
                };
            }
            else
            {
                opcionesVistaActual = new List<DialogSeleccionVista.OpcionVista>
                {
                    new() { Clave = 1, Nombre = "Grupos Agrupados", Icono = "topic" },
                    new() { Clave = 2, Nombre = "Pedidos Agrupados", Icono = "confirmation_number" },
                    new() { Clave = 3, Nombre = "Mesas Agrupadas", Icono = "table_restaurant" },
                    new() { Clave = 4, Nombre = "Platos Agrupados", Icono = "restaurant" }
                };
            }
            mostrarDialogoSeleccionVista = true;
        }

        /// <summary>
        /// Prepares the left-hand dialog. Keys 1 to 4 match the switch in PrincipalIzquierda, and
        /// key 5 stands for Comandas, which OnSeleccionVista handles as a mode instead of a view
        /// number.
        /// </summary>
        private void MostrarDialogoSeleccionVistaIzquierda()
        {
            ladoSeleccionado = "izquierda";
            tituloDialogoVista = "Vista izquierda";
            opcionesVistaActual = new List<DialogSeleccionVista.OpcionVista>
            {
                new() { Clave = 1, Nombre = "Mesas Agrupadas", Icono = "table_restaurant" },
                new() { Clave = 2, Nombre = "Pedidos Agrupados", Icono = "confirmation_number" },
                new() { Clave = 3, Nombre = "Platos Agrupados", Icono = "restaurant" },
                new() { Clave = 4, Nombre = "Grupos Agrupados", Icono = "topic" },
                new() { Clave = 5, Nombre = "Comandas", Icono = "receipt_long" }
            };
            mostrarDialogoSeleccionVista = true;
        }

        /// <summary>
        /// Applies the dialog's choice to the side recorded when it was opened and persists it,
        /// then closes the dialog. A left-side key of 5 turns on Comandas without changing
        /// vistaIzquierda. Any other key sets the left view and shows both panes again.
        /// </summary>
        private void OnSeleccionVista(int clave)
        {
            if (ladoSeleccionado == "derecha")
            {
                vistaDerecha = clave;
                EstadoGlobalService.LastVistaDerecha = vistaDerecha;
            }
            else if (ladoSeleccionado == "izquierda")
            {
                if (clave == 5)
                {
                    vistaComandasActiva = true;
                    EstadoGlobalService.LastComandasActiva = true;

                    vistaIzquierdaActiva = false;
                    vistaDerechaActiva = false;
                }
                else
                {
                    vistaComandasActiva = false;
                    EstadoGlobalService.LastComandasActiva = false;

                    vistaIzquierda = clave;
                    EstadoGlobalService.LastVistaIzquierda = vistaIzquierda;

                    vistaIzquierdaActiva = true;
                    vistaDerechaActiva = true;
                }
            }

            mostrarDialogoSeleccionVista = false;
        }

        /// <summary>
        /// Each dropdown button toggles through ToggleOnly with a reference to its own flag.
        /// </summary>
        private void ToggleDropdownIzquierda() => ToggleOnly(ref isDropdownOpenIzquierda);
        private void ToggleDropdownDerecha() => ToggleOnly(ref isDropdownOpenDerecha);
        private void ToggleDropdownMesas() => ToggleOnly(ref isDropdownOpenMesas);
        private void ToggleDropdownElaborados() => ToggleOnly(ref isDropdownOpenElaborados);

        /// <summary>
        /// Clears all four open flags and then sets the referenced one. Because the chosen flag is
        /// set to true rather than flipped, pressing the button of an open menu leaves it open. The
        /// menu closes when an option is picked or another dropdown is opened.
        /// </summary>
        private void ToggleOnly(ref bool dropdown)
        {
            isDropdownOpenIzquierda = isDropdownOpenDerecha = isDropdownOpenMesas = isDropdownOpenElaborados = false;
            dropdown = true;
        }

        /// <summary>
        /// Stores the left sort text, closes the menu and persists the choice. The text goes
        /// unchanged to the left child component as OrdenSeleccionado.
        /// </summary>
        private void SelectSortOrderIzquierda(string sortOrder)
        {
            selectedSortTextIzquierda = sortOrder;
            isDropdownOpenIzquierda = false;
            EstadoGlobalService.LastSortIzquierda = selectedSortTextIzquierda;
        }

        /// <summary>
        /// Same steps as the left sort, for the text passed to every right-hand view.
        /// </summary>
        private void SelectSortOrderDerecha(string sortOrder)
        {
            selectedSortTextDerecha = sortOrder;
            isDropdownOpenDerecha = false;
            EstadoGlobalService.LastSortDerecha = selectedSortTextDerecha;
        }

        /// <summary>
        /// Picking "Completo" only opens the date dialog, and the filter text changes later in
        /// OnFechaConfirmada. If that dialog is cancelled, the previous filter stays. Any other
        /// option sets "Ocupadas" and clears the stored date; the local date field is kept, but
        /// FechaFiltroDerecha then yields null.
        /// </summary>
        private void SelectSortOrderMesas(string sortOrder)
        {
            isDropdownOpenMesas = false;

            if (sortOrder == "Completo")
            {
                mostrarDialogoFecha = true;
            }
            else
            {
                selectedSortTextMesas = "Ocupadas";
                EstadoGlobalService.LastMesasFiltro = selectedSortTextMesas;
                EstadoGlobalService.LastFechaTurnoCompleto = null;
            }
        }

        /// <summary>
        /// Any option other than "Elaborados" maps to mode 2. vistaDerecha is not adjusted here, so
        /// a right view of 5 falls to the pending switch's default message after switching to
        /// pending mode.
        /// </summary>
        private void SelectSortOrderElaborados(string sortOrder)
        {
            selectedSortTextElaborados = sortOrder;
            isDropdownOpenElaborados = false;

            vistaElaboracion = sortOrder == "Elaborados" ? 1 : 2;
            EstadoGlobalService.LastVistaElaboracion = vistaElaboracion;
        }

        /// <summary>
        /// Keeps only the date part of the confirmed value, selects the "Completo" filter, closes
        /// the dialog and persists both the filter and the date.
        /// </summary>
        private void OnFechaConfirmada(DateTime fecha)
        {
            fechaTurnoCompleto = fecha.Date;
            selectedSortTextMesas = "Completo";

            mostrarDialogoFecha = false;

            EstadoGlobalService.LastMesasFiltro = selectedSortTextMesas;
            EstadoGlobalService.LastFechaTurnoCompleto = fechaTurnoCompleto;

            StateHasChanged();
        }

        private void OnFechaCancelada()
        {
            mostrarDialogoFecha = false;
        }

        /// <summary>
        /// The date filter handed to the elaborated child views. It is null unless "Completo" is
        /// selected.
        /// </summary>
        private DateTime? FechaFiltroDerecha
            => selectedSortTextMesas == "Completo" ? fechaTurnoCompleto : null;

        /// <summary>
        /// Chooses the switch for the current mode. Both switches read vistaDerecha when this is
        /// called during rendering.
        /// </summary>
        private RenderFragment ObtenerVistaDerecha()
        {
            return vistaElaboracion == 1
                ? ObtenerVistaDerechaElaborados()
                : ObtenerVistaDerechaPendientes();
        }

        /// <summary>
        /// Maps the right view key to an elaborated component. Keys 1 to 4 also receive the date
        /// filter, while key 5 only receives the sort text. Any other key renders a "not available"
        /// message.
        /// </summary>
        private RenderFragment ObtenerVistaDerechaElaborados() => vistaDerecha switch
        {
            1 => builder =>
            {
                builder.OpenComponent<GruposDerechaElaborados>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.AddComponentParameter(2, "FechaFiltro", FechaFiltroDerecha);
                builder.CloseComponent();
            },
            2 => builder =>
            {
                builder.OpenComponent<PedidosDerechaElaborados>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.AddComponentParameter(2, "FechaFiltro", FechaFiltroDerecha);
                builder.CloseComponent();
            },
            3 => builder =>
            {
                builder.OpenComponent<MesasDerechaElaborados>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.AddComponentParameter(2, "FechaFiltro", FechaFiltroDerecha);
                builder.CloseComponent();
            },
            4 => builder =>
            {
                builder.OpenComponent<PlatosDerechaElaborados>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.AddComponentParameter(2, "FechaFiltro", FechaFiltroDerecha);
                builder.CloseComponent();
            },
            5 => builder =>
            {
                builder.OpenComponent<PlatosDerecha>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.CloseComponent();
            },
            _ => builder =>
            {
                builder.AddMarkupContent(0, "<div class=\"mensaje-vacio\">Vista no disponible</div>");
            }
        };

        /// <summary>
        /// Pending counterpart with four views and no date filter. Any key other than 1 to 4,
        /// including 5, renders the pending "not available" message.
        /// </summary>
        private RenderFragment ObtenerVistaDerechaPendientes() => vistaDerecha switch
        {
            1 => builder =>
            {
                builder.OpenComponent<GruposDerechaPendientes>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.CloseComponent();
            },
            2 => builder =>
            {
                builder.OpenComponent<PedidosDerechaPendientes>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.CloseComponent();
            },
            3 => builder =>
            {
                builder.OpenComponent<MesasDerechaPendientes>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.CloseComponent();
            },
            4 => builder =>
            {
                builder.OpenComponent<PlatosDerechaPendientes>(0);
                builder.AddComponentParameter(1, "OrdenSeleccionado", selectedSortTextDerecha);
                builder.CloseComponent();
            },
            _ => builder =>
            {
                builder.AddMarkupContent(0, "<div class=\"mensaje-vacio\">Vista no disponible para pendientes</div>");
            }
        };

        /// <summary>
        /// Builds one legend entry: a dot coloured through an inline background style, followed by
        /// its label. The counter starts at 0 on each call and the code has no branches, so every
        /// entry gets the same sequence numbers.
        /// </summary>
        private RenderFragment LegendItem(string label, string color) => builder =>
        {
            int seq = 0;
            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "legend-item");

            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "legend-dot");
            builder.AddAttribute(seq++, "style", "background:" + color);
            builder.CloseElement();

            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "legend-text");
            builder.AddContent(seq++, label);
            builder.CloseElement();

            builder.CloseElement();
        };

        /// <summary>
        /// Shared dropdown markup. The selected text is shown on the button, and the "open" class
        /// together with the option list is only added while isOpen is true. Every dropdown uses
        /// the same nav class, so they are told apart only by the callbacks passed in.
        /// </summary>
        private RenderFragment RenderDropdown(
            string defaultLabel,
            string selectedText,
            bool isOpen,
            Action toggle,
            Action<string> select,
            List<string> opciones) => builder =>
            {
                string openClass = isOpen ? "open" : "";
                builder.OpenElement(0, "nav");
                builder.AddAttribute(1, "class", "menuAscIzq");
                builder.OpenElement(2, "ul");
                builder.OpenElement(3, "li");
                builder.AddAttribute(4, "class", openClass);
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, toggle));
                builder.AddContent(7, selectedText);
                builder.AddMarkupContent(8, "<span class='dropdown-arrow'></span>");
                builder.CloseElement();

                if (isOpen)
                {
                    builder.OpenElement(9, "ul");
                    builder.AddAttribute(10, "class", "dropdown-content");
                    // Options are numbered from 11 upward, four per option, so a two-item list
                    // uses 11 to 18. Each lambda captures its own loop variable, so each button
                    // passes its own text to the select callback.
                    int seqOpt = 11;
                    foreach (var opcion in opciones)
                    {
                        builder.OpenElement(seqOpt++, "li");
                        builder.OpenElement(seqOpt++, "button");
                        builder.AddAttribute(seqOpt++, "onclick", EventCallback.Factory.Create(this, () => select(opcion)));
                        builder.AddContent(seqOpt++, opcion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
    }
}
