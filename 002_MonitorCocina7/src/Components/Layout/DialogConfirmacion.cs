/*
 * Renders a confirmation modal that always stays in the tree and is shown or hidden by CSS
 * according to Visible, which the parent owns. Either button first reports the answer through
 * OnConfirmado, true for accept and false for cancel, and then asks the parent through
 * VisibleChanged to hide the dialog. Nothing here sets Visible itself, so the dialog closes only
 * when the parent applies the false it receives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;



namespace MonitorCocina7.Components.Layout

{

    public class DialogConfirmacion : ComponentBase

    {

        /// <summary>
        /// Receives the user's choice; with no handler bound the invoke does nothing, and the
        /// dialog still asks to close.
        /// </summary>
        [Parameter] public EventCallback<bool> OnConfirmado { get; set; }



        [Parameter] public bool Visible { get; set; }

        /// <summary>
        /// Paired with Visible so a parent can use two-way binding; this component only ever raises
        /// it with false.
        /// </summary>
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }



        [Parameter] public string Titulo { get; set; } = "Confirmación";

        [Parameter] public string Mensaje { get; set; } = "¿Estás seguro?";

        [Parameter] public string TextoAceptar { get; set; } = "Aceptar";

        [Parameter] public string TextoCancelar { get; set; } = "Cancelar";

        /// <summary>
        /// When false, the cancel button is not rendered at all, leaving accept as the only way
        /// out, and the button row gets the extra class solo-aceptar.
        /// </summary>
        [Parameter]  public bool MostrarCancelar { get; set; } = true;


        /// <summary>
        /// Sequence numbers are tied to source positions, so the conditional cancel button keeps
        /// its own numbers whether or not it appears.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Hidden dialogs stay rendered; the stylesheet sets display none on
            // modal-confirmacion, and only the mostrar class switches it to flex.
            builder.AddAttribute(1, "class", "modal-confirmacion " + (Visible ? "mostrar" : "ocultar"));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-contenido");

            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "modal-titulo");
            // AddContent writes Titulo and Mensaje as encoded text, so any markup in them shows
            // literally; the stylesheet keeps line breaks in Mensaje through pre-wrap.
            builder.AddContent(6, Titulo);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");

            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "modal-mensaje");
            builder.AddContent(10, Mensaje);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n        ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-botones " + (MostrarCancelar ? "" : "solo-aceptar"));

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn-app btn-confirmar");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Aceptar));
            builder.AddContent(17, TextoAceptar);
            builder.CloseElement();

            if (MostrarCancelar)
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "btn-app btn-cancelar");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
                builder.AddContent(21, TextoCancelar);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n\r\n\r\n\r\n");
            builder.AddMarkupContent(23, EstilosCss);
        }


        /// <summary>
        /// The order matters: the parent handles the confirmation before it is asked to hide the
        /// dialog.
        /// </summary>
        private async Task Aceptar()

        {
            await OnConfirmado.InvokeAsync(true);
            await VisibleChanged.InvokeAsync(false);
        }



        /// <summary>
        /// Mirrors Aceptar with false, so a parent can tell a cancel from an accept through the
        /// same callback.
        /// </summary>
        private async Task Cancelar()

        {
            await OnConfirmado.InvokeAsync(false);
            await VisibleChanged.InvokeAsync(false);
        }


        /// <summary>
        /// The dark variants apply only when an ancestor carries both the container and theme-dark
        /// classes; this component sets neither.
        /// </summary>
        private const string EstilosCss = "<style>\r\n    /* ====== Tus estilos tal cual ====== */\r\n    .modal-confirmacion {\r\n        position: fixed;\r\n        inset: 0;\r\n        display: none;\r\n        align-items: center;\r\n        justify-content: center;\r\n        background-color: rgba(0, 0, 0, 0.6);\r\n        z-index: 9999;\r\n    }\r\n\r\n        .modal-confirmacion.mostrar {\r\n            display: flex;\r\n        }\r\n\r\n    .modal-contenido {\r\n        background-color: #fff;\r\n        color: #222;\r\n        padding: 24px;\r\n        border-radius: 16px;\r\n        text-align: center;\r\n        max-width: 400px;\r\n        width: 90%;\r\n        box-shadow: 0 4px 12px rgba(0, 0, 0, 0.3);\r\n    }\r\n\r\n    .modal-titulo {\r\n        font-size: 1.5em;\r\n        margin-bottom: 12px;\r\n    }\r\n\r\n    .modal-mensaje {\r\n        margin-bottom: 20px;\r\n        font-size: 1.1em;\r\n        white-space: pre-wrap; /* respeta saltos de línea del string */\r\n        overflow-wrap: anywhere; /* permite cortar en cualquier punto si hace falta */\r\n        word-break: break-word; /* rompe palabras muy largas si es necesario */\r\n        text-align: left; /* opcional: mejora legibilidad en varias líneas */\r\n        max-width: 100%;\r\n    }\r\n\r\n    .modal-botones button {\r\n        margin: 0 10px;\r\n    }\r\n\r\n    .btn-app {\r\n        padding: 10px 20px;\r\n        border-radius: 8px;\r\n        font-size: 1em;\r\n        border: none;\r\n        cursor: pointer;\r\n    }\r\n\r\n    .btn-confirmar {\r\n        background-color: #28a745;\r\n        color: white;\r\n    }\r\n\r\n    .btn-cancelar {\r\n        background-color: #dc3545;\r\n        color: white;\r\n    }\r\n\r\n    .container.theme-dark .modal-contenido {\r\n        background-color: #1e1e1e;\r\n        color: #e0e0e0;\r\n        box-shadow: 0 6px 18px rgba(0,0,0,0.6);\r\n        border: 1px solid #444; /* borde sutil para separar del fondo */\r\n    }\r\n\r\n    .container.theme-dark .modal-titulo {\r\n        color: #f3f4f6;\r\n    }\r\n\r\n    .container.theme-dark .modal-mensaje {\r\n        color: #e0e0e0;\r\n    }\r\n\r\n    /* Botones: mantenemos tus colores de marca, solo mejoramos estados en dark */\r\n    .container.theme-dark .btn-app:focus {\r\n        outline: 3px solid rgba(46,125,50,.35);\r\n    }\r\n\r\n    .container.theme-dark .btn-confirmar {\r\n        background-color: #219a3b;\r\n    }\r\n\r\n        .container.theme-dark .btn-confirmar:hover {\r\n            background-color: #1c8733;\r\n        }\r\n\r\n    .container.theme-dark .btn-cancelar {\r\n        background-color: #c62828;\r\n    }\r\n\r\n        .container.theme-dark .btn-cancelar:hover {\r\n            background-color: #ab2222;\r\n        }\r\n\r\n\r\n</style>";


    }

}
