/*
 * A Blazor modal dialog for picking a date, either with quick buttons for today and yesterday or
 * with a native date input, that reports the choice through OnAceptar or a dismissal through
 * OnCancelar. The markup is built by hand in the render tree. The working value lives in _fecha:
 * it is seeded from FechaInicial whenever parameters arrive, changed by the quick buttons and the
 * input binder, and read by Aceptar. Dark styling follows the injected theme service at render
 * time through an is-dark class that the embedded style block keys on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Layout
{
    public class DialogFecha : ComponentBase
    {
        /// <summary>
        /// Used both to format the input's value and to parse it back in the binder, so the two
        /// always agree; it is also the value format an HTML date input expects.
        /// </summary>
        private const string FormatoFecha = "yyyy-MM-dd";

        [Parameter]
        public string Titulo { get; set; } = "Selecciona una fecha";

        [Parameter]
        public DateTime FechaInicial { get; set; } = DateTime.Today;

        [Parameter]
        public EventCallback<DateTime> OnAceptar { get; set; }

        [Parameter]
        public EventCallback OnCancelar { get; set; }

        /// <summary>
        /// Read only inside BuildRenderTree, so a theme change shows only after this component
        /// re-renders.
        /// </summary>
        [Inject]
        private IThemeService ThemeService { get; set; } = default!;

        /// <summary>
        /// Working copy of the chosen date; it is never written back to FechaInicial, and the
        /// parent sees it only through OnAceptar.
        /// </summary>
        private DateTime _fecha = DateTime.Today;

        /// <summary>
        /// Sequence numbers are fixed literals that the renderer uses to diff frames, so new
        /// elements need fresh unique numbers rather than renumbering existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Fondo del modal: un clic fuera del cuadro cancela
            builder.OpenElement(0, "div");
            // When IsDark is false the null simply drops out of the concatenation, leaving only
            // the base classes.
            builder.AddAttribute(1, "class", "modal-backdrop fecha-backdrop " + (ThemeService.IsDark ? "is-dark" : null));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarSiClickFuera));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal fecha-modal");
            // Stops clicks inside the dialog from bubbling to the backdrop, so pressing a button
            // or the input does not also trigger CerrarSiClickFuera and cancel.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "fecha-titulo");
            builder.AddContent(8, Titulo);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n\r\n        ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fecha-contenido");

            // Accesos rápidos
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "fecha-quick");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "quick-btn");
            // Handlers created with this as receiver make Blazor re-render afterwards, so the
            // input immediately shows the new _fecha.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarFecha(DateTime.Today)));
            builder.AddContent(17, "Hoy");
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "quick-btn");
            // Yesterday is today minus one day, computed at click time rather than at render time.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarFecha(DateTime.Today.AddDays(-1))));
            builder.AddContent(22, "Ayer");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n            \r\n            ");

            // Selector de fecha
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "fecha-picker");
            builder.OpenElement(26, "input");
            builder.AddAttribute(27, "type", "date");
            builder.AddAttribute(28, "class", "fecha-input");
            // Invariant culture keeps the four-digit year, two-digit month and two-digit day order
            // regardless of the server's locale.
            builder.AddAttribute(29, "value", BindConverter.FormatValue(_fecha, FormatoFecha, CultureInfo.InvariantCulture));
            // The binder parses the input's string with the same format and culture and assigns
            // the result to _fecha; the current _fecha is passed as the existing value.
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime valor) => _fecha = valor, _fecha, FormatoFecha, CultureInfo.InvariantCulture));
            // Marks value as the attribute this onchange keeps in sync, so the renderer accounts
            // for the browser-side edit when diffing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Closes fecha-contenido, which holds the quick buttons and the picker.
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n\r\n        ");

            // Acciones
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "fecha-acciones");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "btn-primario");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Aceptar));
            builder.AddContent(37, "Aceptar");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n            ");
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "btn-cancelar");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            builder.AddContent(42, "Cancelar");
            builder.CloseElement();
            builder.CloseElement();

            // These two closes end the modal box and then the backdrop, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n\r\n\r\n");
            // Emits the style block as raw markup after the backdrop on every render.
            builder.AddMarkupContent(44, Estilos);
        }

        protected override void OnParametersSet()
        {
            // Runs each time the parent passes parameters, so a parent re-render resets any
            // unaccepted choice back to FechaInicial. A default DateTime is treated as unset and
            // becomes today; otherwise the time part is dropped.
            _fecha = FechaInicial == default ? DateTime.Today : FechaInicial.Date;
        }

        private void CambiarFecha(DateTime d)
        {
            // Keeps only the date part, so a time of day never reaches OnAceptar.
            _fecha = d.Date;
        }

        private async Task Aceptar()
        {
            // If no handler is bound, InvokeAsync completes without doing anything.
            await OnAceptar.InvokeAsync(_fecha.Date);
        }

        private async Task Cancelar()
        {
            await OnCancelar.InvokeAsync();
        }

        private async Task CerrarSiClickFuera()
        {
            // A click on the backdrop behaves exactly like the Cancelar button.
            await OnCancelar.InvokeAsync();
        }

        /// <summary>
        /// Dark rules are all prefixed with .fecha-backdrop.is-dark, so they take effect only when
        /// the backdrop carries the is-dark class; the light rules apply otherwise.
        /// </summary>
        private const string Estilos = @"<style>
    /* ===== Modal Fecha táctil (modo claro intacto) ===== */
    .fecha-backdrop {
        background-color: rgba(0,0,0,0.55);
        z-index: 2000;
    }

    .fecha-modal {
        width: min(680px, 92vw);
        max-width: 92vw;
        border-radius: 16px;
        padding: 24px;
        background: #fff;
        color: #222;
    }

    .fecha-titulo {
        margin: 0 0 12px 0;
        font-size: 20px;
        font-weight: 700;
        text-align: center;
    }

    .fecha-contenido {
        display: flex;
        flex-direction: column;
        gap: 16px;
    }

    .fecha-quick {
        display: flex;
        gap: 12px;
        justify-content: center;
    }

    .quick-btn {
        min-width: 120px;
        height: 48px;
        padding: 0 16px;
        border-radius: 10px;
        border: 1px solid #d4d4d8;
        background: #fff;
        font-weight: 600;
        cursor: pointer;
    }

    .fecha-picker {
        display: flex;
        justify-content: center;
    }

    .fecha-input {
        width: 100%;
        max-width: 420px;
        height: 56px;
        font-size: 20px;
        padding: 0 14px;
        border-radius: 12px;
        border: 1px solid #cfcfd6;
        background: #fff;
    }

    /* Acciones grandes */
    .fecha-acciones {
        display: flex;
        gap: 12px;
        justify-content: flex-end;
        margin-top: 16px;
    }

    .btn-primario, .btn-cancelar {
        min-width: 140px;
        height: 52px;
        padding: 0 18px;
        border-radius: 12px;
        font-weight: 700;
        cursor: pointer;
        border: 1px solid transparent;
    }

    /* Verde aceptar */
    .btn-primario {
        color: #fff;
        background: #2e7d32;
    }

    /* Rojo cancelar */
    .btn-cancelar {
        color: #fff;
        background: #c62828;
    }

    /* ======================================
       THEME DARK local (no depende del container)
       ====================================== */
    .fecha-backdrop.is-dark .fecha-modal {
        background: #1e1e1e;
        color: #e0e0e0;
        border: 1px solid #444;
        box-shadow: 0 6px 18px rgba(0,0,0,0.6);
    }

    .fecha-backdrop.is-dark .fecha-titulo {
        color: #f3f4f6;
    }

    .fecha-backdrop.is-dark .quick-btn {
        background: #2a2a2a;
        color: #e0e0e0;
        border: 1px solid #444;
    }

        .fecha-backdrop.is-dark .quick-btn:hover {
            background: #333;
        }

    .fecha-backdrop.is-dark .fecha-input {
        background: #2a2a2a;
        color: #f3f4f6;
        border: 1px solid #555;
    }
        /* Mejora el icono del datepicker en navegadores WebKit/Chromium */
        .fecha-backdrop.is-dark .fecha-input::-webkit-calendar-picker-indicator {
            filter: invert(1);
        }

    /* Botones en oscuro (manteniendo tu identidad) */
    .fecha-backdrop.is-dark .btn-primario {
        background: #219a3b;
    }

        .fecha-backdrop.is-dark .btn-primario:hover {
            background: #1c8733;
        }

    .fecha-backdrop.is-dark .btn-cancelar {
        background: #c62828;
    }

        .fecha-backdrop.is-dark .btn-cancelar:hover {
            background: #ab2222;
        }
</style>";
    }
}
