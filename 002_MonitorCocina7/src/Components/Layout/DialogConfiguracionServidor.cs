/*
 * Shows a modal where the user enters a server IP and port, tests that address against a ping
 * endpoint, and stores it as the server URL only after the test succeeds. OnInitialized prefills
 * the fields from the stored URL. The inputs write back into ip and puerto through change binders,
 * and Guardar validates, tests and saves them. While the test runs, comprobandoConexion disables
 * both buttons and replaces the save label with a spinner, and every exit from the test clears it
 * again. Results reach the user through EstadoGlobalService notifications, and a parent learns of
 * success through OnConexionCorrecta.
 */
using System.Net.Http;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Services;




namespace MonitorCocina7.Components.Layout

{

    public class DialogConfiguracionServidor : ComponentBase

    {
        [Parameter] public EventCallback OnCerrar { get; set; }

        /// <summary>
        /// Raised after the tested URL has been saved and the success notice sent; skipped when the
        /// parent binds nothing.
        /// </summary>
        [Parameter] public EventCallback OnConexionCorrecta { get; set; }

        /// <summary>
        /// Target of the cancel button, which goes through this service instead of returning
        /// control to a parent.
        /// </summary>
        [Inject] private IAppCloser AppCloser { get; set; }

        /// <summary>
        /// Read on every render; IsDark adds the is-dark class that switches on the scoped dark
        /// rules in EstilosCss.
        /// </summary>
        [Inject] private IThemeService ThemeService { get; set; }

        /// <summary>
        /// Receives every validation, failure and success message as a text plus a severity of
        /// "error" or "success".
        /// </summary>
        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; }
        /// <summary>
        /// Supplies the URL that prefills the form and stores the new one once the ping succeeds.
        /// </summary>
        [Inject] private IConfiguracionService ConfigService { get; set; }


        /// <summary>
        /// Host text exactly as typed; Guardar inserts it unchanged into the URL, so it may be an
        /// IP or any host name the Uri class accepts.
        /// </summary>
        private string ip = "";
        /// <summary>
        /// Kept as text because the binder writes raw input; Guardar checks that it is an integer
        /// only at save time. The default matches the input's placeholder.
        /// </summary>
        private string puerto = "5000";
        private string? mensaje;
        /// <summary>
        /// True only while Guardar waits on the ping and the save; it disables both buttons so a
        /// second click cannot start another test.
        /// </summary>
        private bool comprobandoConexion = false;

        /// <summary>
        /// Hand-written render tree; each sequence number is tied to its source position so the
        /// diffing can match elements between renders, which is why the two spinner branches use
        /// different numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // When IsDark is false the concatenation adds null, leaving just "modal-fondo " with
            // no dark class.
            builder.AddAttribute(1, "class", "modal-fondo " + (ThemeService.IsDark ? "is-dark" : null));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-contenido");
            builder.AddMarkupContent(4, "<h2 class=\"modal-titulo\">Configuración del Servidor</h2>\r\n\r\n        ");

            // Campo IP
            builder.OpenElement(5, "div");
            builder.AddMarkupContent(6, "<label for=\"ipServidor\">Dirección IP:</label>\r\n            ");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "id", "ipServidor");
            builder.AddAttribute(9, "class", "input-texto");
            builder.AddAttribute(10, "placeholder", "192.168.X.X");
            builder.AddAttribute(11, "value", BindConverter.FormatValue(ip));
            // Updates ip on the input's change event, not on each keystroke;
            // SetUpdatesAttributeName marks this handler as the owner of the value attribute, so
            // the next render does not overwrite what the browser shows.
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, valor => ip = valor, ip));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n\r\n        ");

            // Campo puerto
            builder.OpenElement(14, "div");
            builder.AddMarkupContent(15, "<label for=\"puertoServidor\">Puerto:</label>\r\n            ");
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "id", "puertoServidor");
            builder.AddAttribute(18, "class", "input-texto");
            builder.AddAttribute(19, "placeholder", "5000");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(puerto));
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, valor => puerto = valor, puerto));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n\r\n        ");

            // Botonera
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "modal-buttons-inline");

            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "btn-app btn-app-primary");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Guardar));
            // Disabled during the check so Guardar cannot run twice at once; the StateHasChanged
            // call in Guardar makes this take effect before the request starts.
            builder.AddAttribute(29, "disabled", comprobandoConexion);
            if (comprobandoConexion)
            {
                builder.AddMarkupContent(30, "<span class=\"spinner\"></span>");
            }
            else
            {
                builder.AddMarkupContent(31, "<span>✔ Guardar</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n\r\n            ");

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "btn-app btn-app-danger");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            // Cancel is locked during the check as well, so the user cannot leave through Cancelar
            // until the ping finishes or times out.
            builder.AddAttribute(37, "disabled", comprobandoConexion);
            builder.AddMarkupContent(38, "\r\n                ✖ Cancelar\r\n            ");
            builder.CloseElement();

            builder.CloseElement();

            // The paragraph exists only while mensaje holds text; null or empty renders nothing.
            if (!string.IsNullOrEmpty(mensaje))
            {
                builder.OpenElement(39, "p");
                builder.AddAttribute(40, "class", "mensaje-info");
                builder.AddContent(41, mensaje);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\r\n\r\n");
            // The stylesheet is emitted as raw markup after the modal on every render, so its
            // rules live and go with this component.
            builder.AddMarkupContent(43, EstilosCss);
        }

        protected override void OnInitialized()

        {


            // Si tenemos UrlServidor, extraemos ip y puerto
            if (!string.IsNullOrWhiteSpace(ConfigService.UrlServidor))
            {
                try
                {
                    var uri = new Uri(ConfigService.UrlServidor); // http://IP:puerto/
                    ip = uri.Host;
                    puerto = uri.Port.ToString();
                }
                catch
                {
                    // Si falla el parseo, dejamos los valores por defecto
                    ip = "";
                    puerto = "5000";
                }
            }

        }
        /// <summary>
        /// Runs the whole save: validate both fields, build the URL, ping it with a four-second
        /// limit, then save and announce it only on a success status. Every early return leaves the
        /// stored configuration untouched.
        /// </summary>
        private async Task Guardar()

        {
            // Whitespace-only text counts as empty, so "  " in either field stops here before
            // anything is built.
            if (string.IsNullOrWhiteSpace(ip) || string.IsNullOrWhiteSpace(puerto))

            {
                EstadoGlobalService.Notificar("Introduce IP y puerto.", "error");
                return;
            }

            // Accepts any text that parses as an int, including zero or a negative number. A value
            // the Uri constructor then rejects throws inside the try below and is reported as a
            // failed connection.
            if (!int.TryParse(puerto, out _))

            {
                EstadoGlobalService.Notificar("El puerto debe ser numérico.", "error");
                return;
            }

            var nuevaUrl = $"http://{ip}:{puerto}/";

            comprobandoConexion = true;
            // Forces a render before the first await, so the spinner and disabled buttons appear
            // while the request is pending.
            StateHasChanged();

            try

            {
                // A client used only for this test, disposed when the method leaves the try block.
                using var clientePrueba = new HttpClient { BaseAddress = new Uri(nuevaUrl) };
                // Cancels the request after four seconds; the cancellation surfaces as an
                // exception and the catch reports it like any other connection error.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
                var resp = await clientePrueba.GetAsync("api/Inicio/ping", cts.Token);
                // Any status outside the 2xx range counts as a failure; the return still passes
                // through finally, which clears the busy flag.
                if (!resp.IsSuccessStatusCode)

                {
                    EstadoGlobalService.Notificar("No se pudo conectar con el servidor.", "error");
                    return;
                }

                // Guardar en servicio global
                await ConfigService.GuardarConfiguracionAsync(nuevaUrl);

                // Reached only after the save completes, so success is announced for a stored URL,
                // not just a reachable one.
                EstadoGlobalService.Notificar("✅ Conexión correcta.", "success");


                // HasDelegate is false when the parent bound nothing, and the call is then
                // skipped.
                if (OnConexionCorrecta.HasDelegate)
                {
                    await OnConexionCorrecta.InvokeAsync();
                }
            }
            catch
            {
                // Catches everything thrown in the try, including a failed save or an exception
                // from the parent's OnConexionCorrecta handler, and reports each one as the same
                // connection failure.
                EstadoGlobalService.Notificar("No se pudo conectar con el servidor.", "error");
                return;
            }

            finally
            {
                // Runs on every path out of the try, whether success, early return or exception,
                // so the buttons are re-enabled and the rerender restores the save label.
                comprobandoConexion = false;
                StateHasChanged();
            }
        }



        /// <summary>
        /// Cancelling neither restores the fields nor notifies the parent; it calls
        /// AppCloser.CloseApp and completes synchronously.
        /// </summary>
        private Task Cancelar()

        {
            AppCloser.CloseApp();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stylesheet kept as a single string; the rules under .modal-fondo.is-dark are the ones
        /// switched on by the is-dark class that ThemeService drives.
        /// </summary>
        private const string EstilosCss = "<style>\r\n    .input-texto {\r\n        width: 100%;\r\n        padding: 0.8rem;\r\n        font-size: 1.1rem;\r\n        border: 1px solid #ccc;\r\n        border-radius: 10px;\r\n        margin-top: 0.5rem;\r\n        margin-bottom: 1.5rem;\r\n        background-color: white;\r\n        color: black;\r\n    }\r\n\r\n    /* (Se mantiene por compatibilidad si usas .dark-mode global en otros sitios) */\r\n    .dark-mode .input-texto {\r\n        background-color: #2a2a2a;\r\n        color: white;\r\n        border-color: #555;\r\n    }\r\n\r\n    .modal-titulo {\r\n        font-size: 1.5rem;\r\n        margin-bottom: 1.5rem;\r\n        text-align: center;\r\n    }\r\n\r\n    .mensaje-info {\r\n        text-align: center;\r\n        margin-top: 1rem;\r\n        color: #0077cc;\r\n        font-size: 0.95rem;\r\n    }\r\n\r\n    .dark-mode .mensaje-info {\r\n        color: #66aaff;\r\n    }\r\n\r\n    .modal-fondo {\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100vw;\r\n        height: 100vh;\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\r\n        z-index: 9999;\r\n        background-color: rgba(0,0,0,.35);\r\n    }\r\n\r\n    .modal-contenido {\r\n        background-color: white;\r\n        padding: 2rem;\r\n        border-radius: 10px;\r\n        max-width: 400px;\r\n        width: 90%;\r\n        box-shadow: 0 10px 30px rgba(0,0,0,0.3);\r\n        color: black;\r\n    }\r\n\r\n    .dark-mode .modal-contenido {\r\n        background-color: #1e1e1e;\r\n        color: white;\r\n    }\r\n\r\n    .spinner {\r\n        border: 3px solid #f3f3f3;\r\n        border-top: 3px solid #0077cc;\r\n        border-radius: 50%;\r\n        width: 16px;\r\n        height: 16px;\r\n        animation: spin 1s linear infinite;\r\n        display: inline-block;\r\n        vertical-align: middle;\r\n        margin-right: 8px;\r\n    }\r\n    @keyframes spin {\r\n        from\r\n\r\n    {\r\n        transform: rotate(0deg);\r\n    }\r\n\r\n    to {\r\n        transform: rotate(360deg);\r\n    }\r\n\r\n    }\r\n\r\n    .dark-mode .spinner {\r\n        border: 3px solid #444;\r\n        border-top: 3px solid #66aaff;\r\n    }\r\n\r\n    .demo-button {\r\n        position: absolute;\r\n        bottom: 1.2rem;\r\n        left: 1.5rem;\r\n        font-size: 0.8rem;\r\n        padding: 4px 10px;\r\n        border: none;\r\n        border-radius: 6px;\r\n        background-color: #e0e0e0;\r\n        color: #333;\r\n        cursor: pointer;\r\n        z-index: 10;\r\n        opacity: 0.8;\r\n        transition: all 0.2s ease;\r\n    }\r\n\r\n        .demo-button:hover {\r\n            background-color: #c7c7c7;\r\n            opacity: 1;\r\n        }\r\n\r\n    .dark-mode .demo-button {\r\n        background-color: #444;\r\n        color: #fff;\r\n    }\r\n\r\n        .dark-mode .demo-button:hover {\r\n            background-color: #666;\r\n        }\r\n\r\n    /* === Botonera del diálogo (full width) === */\r\n    .modal-buttons-inline {\r\n        display: grid;\r\n        grid-template-columns: 1fr 1fr;\r\n        gap: 12px;\r\n        width: 100%;\r\n        margin-top: .75rem;\r\n    }\r\n\r\n    .btn-app {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        gap: 8px;\r\n        height: 40px;\r\n        width: 100%;\r\n        padding: 0 16px;\r\n        font-weight: 600;\r\n        border: 1px solid #d4d4d8;\r\n        border-radius: 10px;\r\n        background: #fff;\r\n        color: #1f2937;\r\n        cursor: pointer;\r\n        box-shadow: 0 1px 0 rgba(0,0,0,.05);\r\n        transition: transform .06s ease, box-shadow .12s ease, background .12s ease, opacity .12s;\r\n        line-height: 40px;\r\n    }\r\n\r\n        .btn-app:hover {\r\n            transform: translateY(-1px);\r\n            box-shadow: 0 4px 10px rgba(0,0,0,.08);\r\n            background: #fafafa;\r\n        }\r\n\r\n        .btn-app:active {\r\n            transform: translateY(0);\r\n            box-shadow: 0 2px 6px rgba(0,0,0,.06) inset;\r\n        }\r\n\r\n        .btn-app:focus {\r\n            outline: none;\r\n            box-shadow: 0 0 0 3px rgba(46,125,50,.25);\r\n        }\r\n\r\n    /* Variantes */\r\n    .btn-app-primary {\r\n        background: #2e7d32;\r\n        color: #fff;\r\n        border-color: #2e7d32;\r\n    }\r\n\r\n        .btn-app-primary:hover {\r\n            background: #2a7030;\r\n        }\r\n\r\n    .btn-app-secondary {\r\n        background: #fff;\r\n        color: #1f2937;\r\n        border-color: #d4d4d8;\r\n    }\r\n\r\n    .btn-app-danger {\r\n        background: #b91c1c;\r\n        color: #fff;\r\n        border-color: #b91c1c;\r\n    }\r\n\r\n        .btn-app-danger:hover {\r\n            background: #991b1b;\r\n        }\r\n\r\n    .btn-app:disabled {\r\n        opacity: .6;\r\n        cursor: not-allowed;\r\n        transform: none;\r\n        box-shadow: none;\r\n    }\r\n\r\n    .btn-app .spinner {\r\n        width: 16px;\r\n        height: 16px;\r\n        border-width: 3px;\r\n        margin-right: 2px;\r\n    }\r\n\r\n    /* ============================\r\n           THEME DARK local con is-dark\r\n           ============================ */\r\n    .modal-fondo.is-dark .modal-contenido {\r\n        background-color: #1e1e1e;\r\n        color: #f3f4f6;\r\n        border: 1px solid #444;\r\n        box-shadow: 0 10px 30px rgba(0,0,0,0.45);\r\n    }\r\n\r\n    .modal-fondo.is-dark .input-texto {\r\n        background-color: #2a2a2a;\r\n        color: #f3f4f6;\r\n        border-color: #555;\r\n    }\r\n\r\n    .modal-fondo.is-dark .mensaje-info {\r\n        color: #66aaff;\r\n    }\r\n\r\n    .modal-fondo.is-dark .spinner {\r\n        border: 3px solid #444;\r\n        border-top: 3px solid #66aaff;\r\n    }\r\n\r\n    .modal-fondo.is-dark .demo-button {\r\n        background-color: #444;\r\n        color: #fff;\r\n    }\r\n\r\n        .modal-fondo.is-dark .demo-button:hover {\r\n            background-color: #666;\r\n        }\r\n\r\n    .modal-fondo.is-dark .btn-app {\r\n        background: #1f1f1f;\r\n        color: #f3f4f6;\r\n        border-color: #3a3a3a;\r\n    }\r\n\r\n        .modal-fondo.is-dark .btn-app:hover {\r\n            background: #262626;\r\n            box-shadow: 0 4px 10px rgba(0,0,0,.25);\r\n        }\r\n\r\n    .modal-fondo.is-dark .btn-app-primary {\r\n        background: #2e7d32;\r\n        border-color: #2e7d32;\r\n        color: #fff;\r\n    }\r\n\r\n    .modal-fondo.is-dark .btn-app-secondary {\r\n        background: #1f1f1f;\r\n        color: #f3f4f6;\r\n        border-color: #3a3a3a;\r\n    }\r\n\r\n    .modal-fondo.is-dark .btn-app-danger {\r\n        background: #b91c1c;\r\n        border-color: #b91c1c;\r\n        color: #fff;\r\n    }\r\n</style>";


    }

}
