/*
 * Drives a licence activation and removal page that builds its markup by hand in BuildRenderTree.
 * On start it reads the saved serial from Preferences, fetches a 16-character device fingerprint
 * from RegistroService and asks the service whether an activation exists; the answer sets
 * `registrada`, which switches the form between activation mode (key field and activate button)
 * and removal mode (uninstall button). Activation checks lengths, validates the key through the
 * service, saves it, stores the serial under NRO_SERIE_MONITOR and reloads the home page. Removal
 * runs through two DialogConfirmacion instances, confirmation then success, and the success dialog
 * closes the app. Every outcome is reported through Notificar into the Mensaje/EsOk banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using MonitorCocina7.Components.Layout;
using MonitorCocina7.Services;
using MonitorCocina7.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Pages
{
    [Route("/registro")]
    public class Registro : ComponentBase
    {
        /// <summary>
        /// Used only when the success dialog is accepted, to close the application.
        /// </summary>
        [Inject] private IAppCloser AppCloser { get; set; } = default!;

        /// <summary>
        /// Supplies the fingerprint, key validation, activation storage, the activation check and
        /// licence removal.
        /// </summary>
        [Inject] private IRegistroService RegistroService { get; set; } = default!;
        /// <summary>
        /// Navigation always uses a forced reload, so the target page is rebuilt from scratch and
        /// rereads stored state.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; } = default!;

        // Estado persistente
        private string? SerieRegistrada { get; set; } = Preferences.Get("NRO_SERIE_MONITOR", "");

        // Formulario
        private string? NroSerieInput { get; set; } = "";
        /// <summary>
        /// Filled by RefrescarHuella, trimmed and upper-cased; it is empty when the service returns
        /// null or throws, and every action needs exactly 16 characters here.
        /// </summary>
        private string Huella16 { get; set; } = "";
        /// <summary>
        /// Bound only while the licence is not registered; it is passed to ValidarClave as typed,
        /// with no trimming or space removal in this class.
        /// </summary>
        private string ClaveUsuario { get; set; } = "";
        /// <summary>
        /// The banner is rendered only when this holds non-whitespace text; actions clear it first
        /// so an old message does not linger.
        /// </summary>
        private string Mensaje { get; set; } = "";
        /// <summary>
        /// Chooses the banner colours: green when true, red when false.
        /// </summary>
        private bool EsOk { get; set; } = false;
        /// <summary>
        /// Set from the service check at start-up, set to true after activation and to false after
        /// removal; it drives the header legend, the key field, the action button and the footer
        /// text.
        /// </summary>
        private bool registrada { get; set; } = false;

        /// <summary>
        /// Texts and visibility flags for the two dialogs; each flag is also written back through
        /// the dialog's VisibleChanged callback.
        /// </summary>
        private string tituloDialogoDesinstalar = "Confirmar desinstalación";
        private string mensajeDialogoDesinstalar = "";
        private string tituloDialogoExito = "Desinstalación completada";
        private string mensajeDialogoExito = "";
        private bool mostrarDialogoDesinstalar;
        private bool mostrarDialogoExito;

        // Texto plataforma (para header derecho)
        private string PlataformaTexto
        {
            // Shown in the header's right zone; Plataforma() returns the upper-case form used for
            // the service and the logs.
            get => "Android";
        }

        /// <summary>
        /// These inline styles are concatenated into both markup strings and style attributes, so
        /// they must stay valid CSS with no double quotes.
        /// </summary>
        private const string EstiloEntrada = "height:36px; border:1px solid #d4d4d8; border-radius:10px; padding:0 10px;";
        private const string EstiloEtiqueta = "display:block; font-weight:700; margin-bottom:6px;";

        /// <summary>
        /// Sequence numbers are fixed per source position, as render-tree diffing expects; each
        /// conditional block keeps its own numbers, so toggling `registrada` does not shift the
        /// numbers of the elements after it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");

            // Cabecera
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cabeza");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "cabezaArriba");
            builder.AddMarkupContent(6, "<div class=\"zona-izquierda\"><span class=\"titulo-app\">🗝️ Registro Monitor Cocina</span></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "zona-centro");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "legend");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "legend-item");
            builder.AddMarkupContent(13, "<span class=\"legend-dot\" style=\"background:#2e7d32\"></span>");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "legend-text");
            // The legend reads "Licencia ACTIVA" only when registered; otherwise it lists the
            // required inputs.
            builder.AddContent(16, registrada ? "Licencia ACTIVA" : "Requerido: Nº Serie (10), Clave");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "zona-derecha");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "titulo-app");
            builder.AddContent(21, PlataformaTexto);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The serial row needs both flags: a stored serial alone is not enough if the service
            // did not confirm the activation.
            if (registrada && !string.IsNullOrWhiteSpace(SerieRegistrada))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "cabezaAbajo");
                builder.AddAttribute(24, "style", "padding:6px 12px; display:flex; justify-content:center;");
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "titulo-app");
                builder.AddAttribute(27, "style", "font-weight:700;");
                builder.AddMarkupContent(28, "📎 Nº de serie: ");
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "style", "letter-spacing:1px");
                builder.AddContent(31, SerieRegistrada);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the header element opened with class "cabeza".
            builder.CloseElement();

            // Cuerpo
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "principal");
            builder.AddAttribute(34, "style", "display:flex; align-items:center; justify-content:center;");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "style",
                "width:min(680px, 92vw); background:#fff; border:1px solid #d4d4d8; border-radius:12px; " +
                "box-shadow:0 6px 22px rgba(0,0,0,.15); padding:18px;");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "toolbar");
            builder.AddAttribute(39, "style", "padding:0 0 8px 0;");
            builder.OpenElement(40, "h2");
            builder.AddAttribute(41, "class", "toolbar-title");
            builder.AddContent(42, registrada ? "Estado: Registrada" : "Estado: Sin Registrar");
            builder.CloseElement();
            builder.AddMarkupContent(43, "<div class=\"toolbar-spacer\"></div>");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "action-btn");
            // Returns home with a forced reload and discards anything typed on this page.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IrAInicio));
            builder.AddMarkupContent(47, "⬅️ <span class=\"btn-text\">Volver</span>");
            builder.CloseElement();
            builder.CloseElement();

            // Huella
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "style", "margin-top:6px;");
            builder.AddMarkupContent(50, "<label style=\"" + EstiloEtiqueta + "\">Huella del dispositivo (16 dígitos)</label>");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "style", "display:flex; gap:8px; align-items:center;");
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "class", "form-control");
            builder.AddAttribute(55, "style", "flex:1; " + EstiloEntrada);
            builder.AddAttribute(56, "value", Huella16);
            // The fingerprint cannot be edited; the copy button is the only way to take it out.
            builder.AddAttribute(57, "readonly");
            builder.CloseElement();
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "action-btn");
            // Copies the fingerprint to the clipboard and does nothing when it is empty.
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopiarHuella));
            builder.AddMarkupContent(61, "📋 <span class=\"btn-text\">Copiar</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62,
                "<small style=\"display:block; margin-top:6px; color:#555;\">" +
                "Copia esta huella (16 dígitos) pulsando el botón copiar y envíala junto al numero de serie del programa " +
                "(envíado en el correo de la factura) a soporte@empresa.example. " +
                "Le responderemos a la mayor brevedad posible con la clave de activación.</small>");
            builder.CloseElement();

            // Nº de serie
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "style", "margin-top:16px;");
            builder.AddMarkupContent(65, "<label style=\"" + EstiloEtiqueta + "\">Nº de serie de la aplicación (10 dígitos)</label>");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "class", "form-control");
            builder.AddAttribute(68, "style", "width:100%; " + EstiloEntrada);
            builder.AddAttribute(69, "maxlength", "10");
            // The serial field uses manual two-way binding: the value is formatted in, and
            // onchange stores the text and then normalises it, so the shown value is always the
            // normalised one.
            builder.AddAttribute(70, "value", BindConverter.FormatValue(NroSerieInput));
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (string? valor) =>
            {
                NroSerieInput = valor;
                // Example: " ab12cd34ef99 " is trimmed, upper-cased to "AB12CD34EF99" and cut to
                // "AB12CD34EF".
                NormalizarSerieInput();
            }, NroSerieInput));
            // Tells the renderer that the element updates "value" itself, so diffing keeps the
            // normalised text in sync with the input.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Clave (solo sin registrar)
            if (!registrada)
            {
                // The key field exists only before registration; after removal it comes back empty
                // because ClaveUsuario is cleared.
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "style", "margin-top:16px;");
                builder.AddMarkupContent(74, "<label style=\"" + EstiloEtiqueta + "\">Clave de activación</label>");
                builder.OpenElement(75, "input");
                builder.AddAttribute(76, "class", "form-control");
                builder.AddAttribute(77, "style", "width:100%; " + EstiloEntrada);
                builder.AddAttribute(78, "placeholder", "Pega aquí la clave generada (admite espacios)");
                builder.AddAttribute(79, "value", BindConverter.FormatValue(ClaveUsuario));
                // Only the raw text is stored; it is checked only when the activate button is
                // pressed.
                builder.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, (string? valor) => { ClaveUsuario = valor!; }, ClaveUsuario));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(81, "<small style=\"display:block; margin-top:6px; color:#555;\">Acepta la clave en bloques de 4 o sin espacios. </small>");
                builder.CloseElement();
            }

            // Acciones
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "toolbar");
            builder.AddAttribute(84, "style", "justify-content:flex-end; padding:12px 0 0 0;");
            builder.AddMarkupContent(85, "<div class=\"toolbar-spacer\"></div>");

            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "class", "action-btn");
            // Log sharing is offered in both states, including when initialisation failed.
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompartirLog));
            builder.AddMarkupContent(89, "🪵 <span class=\"btn-text\">Enviar log</span>");
            builder.CloseElement();

            // Registered pages offer removal; unregistered pages offer activation.
            if (registrada)
            {
                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "class", "action-btn");
                // The button stays disabled until the serial field holds exactly 10 characters
                // after normalisation.
                builder.AddAttribute(92, "disabled", !registrada || string.IsNullOrWhiteSpace(NroSerieInput) || NroSerieInput.Length != 10);
                builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SolicitarConfirmacionDesinstalar));
                builder.AddMarkupContent(94, "🧹 <span class=\"btn-text\">Desinstalar licencia</span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(95, "button");
                builder.AddAttribute(96, "class", "action-btn");
                // Activation runs all of its checks inside ValidarYGuardar, so this button is
                // never disabled.
                builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidarYGuardar));
                builder.AddMarkupContent(98, "✅ <span class=\"btn-text\">Validar y Activar</span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Shows the latest Notificar text, styled by EsOk.
            if (!string.IsNullOrWhiteSpace(Mensaje))
            {
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "style",
                    "margin-top:12px; padding:10px 12px; border-radius:10px; font-weight:700; " +
                    (EsOk
                        ? "background:#e9f7ef; color:#1e4620; border:1px solid #b7e1c0;"
                        : "background:#fdecea; color:#611a15; border:1px solid #f5c6cb;"));
                builder.AddContent(101, Mensaje);
                builder.CloseElement();
            }

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "menu-version");
            builder.AddAttribute(104, "style", "margin-top:14px;");
            // The footer text follows the same flag as the status heading.
            builder.AddContent(105, registrada
                ? "La licencia está activa. Puedes desinstalarla si necesitas transferirla a otro dispositivo."
                : "Licencia sin activar. Siga las instrucciones de instalación mencionadas en la parte superior.");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Diálogo de confirmación de desinstalación
            builder.OpenComponent<DialogConfirmacion>(106);
            builder.AddComponentParameter(107, "Titulo", tituloDialogoDesinstalar);
            builder.AddComponentParameter(108, "Mensaje", mensajeDialogoDesinstalar);
            builder.AddComponentParameter(109, "TextoAceptar", "Desinstalar");
            builder.AddComponentParameter(110, "TextoCancelar", "Cancelar");
            builder.AddComponentParameter(111, "MostrarCancelar", true);
            builder.AddComponentParameter(112, "Visible", mostrarDialogoDesinstalar);
            builder.AddComponentParameter(113, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool v) => { mostrarDialogoDesinstalar = v; }));
            builder.AddComponentParameter(114, "OnConfirmado", EventCallback.Factory.Create<bool>(this, OnConfirmarDesinstalacion));
            builder.CloseComponent();

            // Diálogo de desinstalación completada
            builder.OpenComponent<DialogConfirmacion>(115);
            builder.AddComponentParameter(116, "Titulo", tituloDialogoExito);
            builder.AddComponentParameter(117, "Mensaje", mensajeDialogoExito);
            builder.AddComponentParameter(118, "TextoAceptar", "Cerrar aplicación");
            builder.AddComponentParameter(119, "MostrarCancelar", false);
            builder.AddComponentParameter(120, "Visible", mostrarDialogoExito);
            builder.AddComponentParameter(121, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool v) => { mostrarDialogoExito = v; }));
            builder.AddComponentParameter(122, "OnConfirmado", EventCallback.Factory.Create<bool>(this, OnConfirmarExito));
            builder.CloseComponent();

            // Closes the outer container opened at the start of the render tree.
            builder.CloseElement();
        }

        /// <summary>
        /// The fingerprint is loaded first. If RefrescarHuella throws, the rethrown exception lands
        /// in the catch below, `registrada` keeps its default of false and an error banner is
        /// shown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The stored serial is read by the property initialiser, so it is available here
                // before any service call.
                LocalLog.Info("Registro", "Inicializando pantalla. Plataforma=" + Plataforma() + ", SerieGuardada=" + SerieRegistrada);
                await RefrescarHuella();
                // Estado registrado
                var registradaLocal = !string.IsNullOrWhiteSpace(SerieRegistrada) &&
                                      await RegistroService.ExisteActivacionAsync(SerieRegistrada, Plataforma());
                registrada = registradaLocal;
                LocalLog.Info("Registro", $"Pantalla inicializada. Registrada={registrada}, Huella={Huella16}");
            }
            catch (Exception ex)
            {
                LocalLog.Error("Registro.OnInitializedAsync", ex);
                // The banner appears in the first render after initialisation, because Notificar
                // only sets fields.
                Notificar("No se pudo inicializar el registro. Revisa el archivo error.log.", false);
            }
        }

        // Forzar mayúsculas en el nº de serie
        private void NormalizarSerieInput()
        {
            // Null becomes empty, then the text is trimmed, upper-cased and cut to 10 characters,
            // so the field can never hold more than 10.
            NroSerieInput = (NroSerieInput ?? string.Empty).Trim().ToUpper();
            if (NroSerieInput.Length > 10)
                NroSerieInput = NroSerieInput.Substring(0, 10);
        }

        /// <summary>
        /// A null result becomes an empty string. A failure is logged, the field is cleared and the
        /// exception is rethrown so the caller decides how to report it.
        /// </summary>
        private async Task RefrescarHuella()
        {
            try
            {
                var h = await RegistroService.ObtenerHuellaCompat16Async();
                Huella16 = h?.Trim().ToUpper() ?? "";
            }
            catch (Exception ex)
            {
                LocalLog.Error("Registro.RefrescarHuella", ex);
                Huella16 = "";
                throw;
            }
        }

        private async Task CopiarHuella()
        {
            // With no fingerprint the method returns without any message.
            if (string.IsNullOrWhiteSpace(Huella16))
                return;

            try
            {
                await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(Huella16);
                Notificar("Huella copiada al portapapeles.", true);
            }
            catch (Exception ex)
            {
                LocalLog.Error("Registro.CopiarHuella", ex, "Huella=" + Huella16);
                Notificar("No se pudo copiar la huella. Revisa el archivo error.log.", false);
            }
        }

        /// <summary>
        /// The checks run in order (serial length 10, fingerprint length 16, key present), and the
        /// first one that fails sets the banner and returns. Only after the service accepts the key
        /// are the activation saved, the serial persisted and the page state switched to
        /// registered.
        /// </summary>
        private async Task ValidarYGuardar()
        {
            try
            {
                Mensaje = string.Empty;
                const string source = "Registro.ValidarYGuardar";

                LocalLog.Info(source, $"Inicio validación. Serie={NroSerieInput}, Plataforma={Plataforma()}, Huella={Huella16}");

                if (string.IsNullOrWhiteSpace(NroSerieInput) || NroSerieInput.Length != 10)
                {
                    Notificar("El Nº de serie debe tener 10 caracteres.", false); return;
                }
                if (string.IsNullOrWhiteSpace(Huella16) || Huella16.Length != 16)
                {
                    Notificar("La huella debe tener exactamente 16 caracteres.", false); return;
                }
                if (string.IsNullOrWhiteSpace(ClaveUsuario))
                {
                    Notificar("Introduce la clave de activación.", false); return;
                }

                // A fixed fourth value is passed to ValidarClave, and the final argument is false.
                var octeto6Demo = "0000";

                if (!RegistroService.ValidarClave(NroSerieInput, Huella16, octeto6Demo, ClaveUsuario, false))
                {
                    // Only the key length is logged, not the key itself.
                    LocalLog.Info(source, $"Clave inválida. Serie={NroSerieInput}, Huella={Huella16}, ClaveLen={ClaveUsuario?.Length ?? 0}");
                    Notificar("❌ Clave inválida. Verifica Nº de serie, huella y clave.", false);
                    return;
                }

                // If saving throws, the catch runs before Preferences is written, so the device
                // stays unregistered.
                await RegistroService.GuardarActivacionAsync(NroSerieInput, Huella16, ClaveUsuario, Plataforma());

                Preferences.Set("NRO_SERIE_MONITOR", NroSerieInput);
                // Keeps the in-memory serial equal to the persisted one, so the header row can
                // show it before the reload.
                SerieRegistrada = NroSerieInput;

                Notificar("✅ Activación guardada correctamente.", true);

                registrada = true;

                // Renders the success banner now; without this call, the delay below would run
                // before the banner is shown.
                StateHasChanged();
                LocalLog.Info(source, "Activación completada. Serie=" + NroSerieInput + ", Plataforma=" + Plataforma());
                // Waits 600 ms so the message stays visible, then reloads home.
                await Task.Delay(600);
                IrAInicio();
            }
            catch (Exception ex)
            {
                const string source = "Registro.ValidarYGuardar";
                LocalLog.Error(source, ex,
                    $"Fallo activando licencia. Serie={NroSerieInput}, Plataforma={Plataforma()}, Log={LocalLog.GetLogFilePath()}");
                // The banner shows only the log file name, while the full path is written to the
                // log.
                Notificar("No se pudo guardar la activación. Revisa el archivo " + System.IO.Path.GetFileName(LocalLog.GetLogFilePath()) + ".", false);
            }
        }

        /// <summary>
        /// Refuses with a message when the log file does not exist yet; otherwise it opens the
        /// system share sheet. The success text only says the picker opened, not that the file was
        /// sent.
        /// </summary>
        private async Task CompartirLog()
        {
            try
            {
                var logPath = LocalLog.GetLogFilePath();
                if (!System.IO.File.Exists(logPath))
                {
                    Notificar("Todavía no existe el archivo error.log en este dispositivo.", false);
                    return;
                }

                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Log de Monitor Cocina 7",
                    File = new ShareFile(logPath)
                });

                Notificar("Se abrió el selector para compartir " + System.IO.Path.GetFileName(logPath) + ".", true);
            }
            catch (Exception ex)
            {
                LocalLog.Error("Registro.CompartirLog", ex);
                Notificar("No se pudo compartir el archivo error.log.", false);
            }
        }

        private async Task Desinstalar()
        {
            Mensaje = string.Empty;

            //----- Validaciones de entrada -----
            if (string.IsNullOrWhiteSpace(NroSerieInput) || NroSerieInput.Length != 10)
            {
                Notificar("Escribe el Nº de serie (10) para confirmar la desinstalación.", false);
                return;
            }

            //----- Normalizar
            var serieTecleada = NroSerieInput.Trim().ToUpperInvariant();
            var serieActiva = (SerieRegistrada ?? "").Trim().ToUpperInvariant();

            // Comprobar coincidencia con la serie activa
            if (!string.Equals(serieActiva, serieTecleada, StringComparison.Ordinal))
            {
                Notificar($"El Nº de serie tecleado no coincide con la licencia activa ({serieActiva}).", false);
                return;
            }

            if (string.IsNullOrWhiteSpace(Huella16) || Huella16.Length != 16)
            {
                Notificar("Huella inválida para desinstalar.", false);
                return;
            }

            var (ok, rutaFinalUsada, msg) = await RegistroService.DesinstalarAsync(serieTecleada, Huella16, Plataforma());

            if (!ok)
            {
                Notificar("❌ " + (msg ?? "Error desinstalando la licencia."), false);
                return;
            }
            Preferences.Remove("NRO_SERIE_MONITOR");
            SerieRegistrada = "";
            NroSerieInput = "";
            ClaveUsuario = "";

            Notificar("✅ Desinstalación completada. Archivo guardado en Descargas (Downloads).", true);

            registrada = false;
            await Task.Delay(1000);
            IrAInicio();
        }

        /// <summary>
        /// Checks the stored serial, then the typed serial (both trimmed and upper-cased
        /// invariantly, exactly 10 characters), then their ordinal equality. Example: stored
        /// "AB12CD34EF" and typed " ab12cd34ef " both become "AB12CD34EF", so the dialog opens.
        /// Nothing is removed here; this only fills the dialog text and shows it.
        /// </summary>
        private void SolicitarConfirmacionDesinstalar()
        {
            Mensaje = string.Empty;
            var serieActiva = (SerieRegistrada ?? "").Trim().ToUpperInvariant();
            var serieTecleada = (NroSerieInput ?? "").Trim().ToUpperInvariant();

            if (string.IsNullOrWhiteSpace(serieActiva) || serieActiva.Length != 10)
            {
                Notificar("No hay una licencia activa válida para desinstalar.", false);
                return;
            }

            if (string.IsNullOrWhiteSpace(serieTecleada) || serieTecleada.Length != 10)
            {
                Notificar("Escribe el Nº de serie (10) para confirmar la desinstalación.", false);
                return;
            }

            if (!string.Equals(serieActiva, serieTecleada, StringComparison.Ordinal))
            {
                Notificar($"El Nº de serie tecleado no coincide con la licencia activa ({serieActiva}).", false);
                return;
            }

            // The preview text is fixed and does not depend on the serial.
            var rutaDestinoPreview = CalcularRutaDesinstalacionPreview(serieActiva);

            mensajeDialogoDesinstalar =
                $"Vas a desinstalar la licencia del Nº de serie:\n\n" +
                $"    {serieActiva}\n\n" +
                $"Se generará un archivo con la clave de desinstalación en:\n{rutaDestinoPreview}\n\n" +
                $"¿Deseas continuar?";
            mostrarDialogoDesinstalar = true;
        }

        /// <summary>
        /// The dialog is hidden whether or not the user accepted. The serial comparison is repeated
        /// because the field can change while the dialog is open. Stored and local state are
        /// cleared as soon as the service reports success and before sharing, so a failed share
        /// does not undo the removal.
        /// </summary>
        private async Task OnConfirmarDesinstalacion(bool aceptado)
        {
            mostrarDialogoDesinstalar = false;
            if (!aceptado)
                return;

            var serieActiva = (SerieRegistrada ?? "").Trim().ToUpperInvariant();
            var serieTecleada = (NroSerieInput ?? "").Trim().ToUpperInvariant();

            if (!string.Equals(serieActiva, serieTecleada, StringComparison.Ordinal))
            {
                Notificar("El Nº de serie ya no coincide; cancelo la operación.", false);
                return;
            }

            if (string.IsNullOrWhiteSpace(Huella16) || Huella16.Length != 16)
            {
                Notificar("Huella inválida para desinstalar.", false);
                return;
            }

            // The stored serial is sent to the service, not the typed one; the equality check
            // above makes them the same.
            var (ok, rutaFinalUsada, msg) = await RegistroService.DesinstalarAsync(serieActiva, Huella16, Plataforma());
            if (!ok)
            {
                Notificar("❌ " + (msg ?? "Error desinstalando la licencia."), false);
                return;
            }

            Preferences.Remove("NRO_SERIE_MONITOR");
            SerieRegistrada = "";
            NroSerieInput = "";
            ClaveUsuario = "";
            registrada = false;

            try
            {
                // Shares a copy placed in the app cache directory under the same file name;
                // overwrite set to true replaces a copy left there earlier.
                var srcToShare = System.IO.Path.Combine(FileSystem.CacheDirectory, System.IO.Path.GetFileName(rutaFinalUsada));
                System.IO.File.Copy(rutaFinalUsada, srcToShare, true);

                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Clave de desinstalación Monitor Cocina 7",
                    File = new ShareFile(srcToShare)
                });
            }
            catch
            {
                // Si falla el share, mantenemos el mensaje de éxito y la ruta.
            }

            // The service's message comes first; if it is null, string concatenation treats it as
            // empty.
            mensajeDialogoExito = msg + "\n\nSe abrió el selector para compartir el archivo.";
            mensajeDialogoExito += "\n\nPulsa \"Cerrar aplicación\" para salir.";
            mostrarDialogoExito = true;
            // Marshals the re-render through the component's dispatcher after the awaited share.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns the same folder description for any serial.
        /// </summary>
        private string CalcularRutaDesinstalacionPreview(string serie)
        {
            return "Carpeta Descargas (Downloads)";
        }

        /// <summary>
        /// Hides the dialog, and only an accepted result closes the app.
        /// </summary>
        private async Task OnConfirmarExito(bool aceptado)
        {
            mostrarDialogoExito = false;
            if (!aceptado)
                return;

            AppCloser.CloseApp();
        }

        // === Utilidades ===

        private void IrAInicio()
        {
            // forceLoad true performs a full reload instead of in-app navigation.
            Nav.NavigateTo("/", true);
        }

        /// <summary>
        /// A fixed platform code sent to the service for every check, save and removal, and written
        /// into the logs.
        /// </summary>
        private string Plataforma()
        {
            return "ANDROID";
        }

        /// <summary>
        /// Only sets the fields; the banner appears on the component's next render, which Blazor
        /// runs after an event handler finishes.
        /// </summary>
        private void Notificar(string texto, bool ok)
        {
            Mensaje = texto;
            EsOk = ok;
        }
    }
}
