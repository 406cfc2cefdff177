/*
 * Renders a settings page through a hand-written render tree. It edits a private copy of the
 * monitor configuration, loaded when the page starts, plus a separate monitor number. Tab buttons
 * set seccion, and each render draws only the card that matches it: colors, thresholds, sound or
 * monitor. Edits change modelo in place through binders, stepper buttons and radio groups, and
 * nothing leaves the page until Guardar normalizes the thresholds, saves through the configuration
 * service and pushes a fresh clone and the monitor number into global state. The sound mode and
 * the sound source are coupled: every mode other than "sonido" forces the TTS source and remembers
 * the previous source in _fuenteAntesDeTTS for when "sonido" is chosen again.
 */
using System.Globalization;
using System.Linq.Expressions;
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace MonitorCocina7.Components.Pages;


#pragma warning disable CA1416
/// <summary>
/// Reached at /configuracion; Cerrar returns to "/" without touching the saved configuration.
/// </summary>
[Route("/configuracion")]
public class Configuracion : ComponentBase
{
    /// <summary>
    /// Holds the last non-TTS source seen while a TTS mode was active, so switching back to
    /// "sonido" can restore it. Only the ModoSonidoBind setter and OnInitializedAsync write it, and
    /// they never store TTS here.
    /// </summary>
    private FuenteSonido _fuenteAntesDeTTS;

    /// <summary>
    /// Wraps modelo.ModoSonido so that a radio choice also fixes modelo.Fuente. The sound radio
    /// group binds through this property and not the model field, so the coupling runs on every
    /// click.
    /// </summary>
    private string ModoSonidoBind
    {
        // Reads straight from the model, so the radio group shows whatever mode the loaded or
        // reset configuration holds.
        get => modelo.ModoSonido;
        // With value "mesa" and Fuente SistemaElegir, the setter saves SistemaElegir and sets
        // Fuente to TTS. Choosing "sonido" afterwards sets Fuente back to SistemaElegir.
        set
        {
            modelo.ModoSonido = value;

            // Any value except "sonido" takes the else branch, so "mesa", "mesa_pedido" and any
            // unexpected string all end up on the TTS source.
            if (value == "sonido")
            {
                // Restaurar la fuente que estaba antes de elegir TTS
                if (modelo.Fuente == FuenteSonido.TTS)
                    modelo.Fuente = (_fuenteAntesDeTTS == FuenteSonido.TTS)
                        ? FuenteSonido.SistemaPredeterminado
                        : _fuenteAntesDeTTS;
            }
            else
            {
                // Guardar la fuente anterior para poder volverla a sugerir
                if (modelo.Fuente != FuenteSonido.TTS)
                    _fuenteAntesDeTTS = modelo.Fuente;

                // This is set after the previous source is saved; reversing the two steps would
                // store TTS as the value to restore.
                modelo.Fuente = FuenteSonido.TTS;
            }

            // Forzar actualización visual y de selección activa
            StateHasChanged();
        }
    }



    /// <summary>
    /// Supplies the list of system sounds for the picker and plays the test sound for ProbarSonido.
    /// </summary>
    [Inject] private ISoundService SoundService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// Shared state used for the monitor number, the published configuration and user
    /// notifications.
    /// </summary>
    [Inject] private IEstadoGlobalService EstadoGlobal { get; set; } = default!;

    /// <summary>
    /// Starts on the colors tab. Any value other than the four tab keys leaves the content section
    /// empty.
    /// </summary>
    private string seccion = "colores";                      // Sección por defecto
    /// <summary>
    /// Replaced with a clone in OnInitializedAsync and Restablecer. The page never edits the object
    /// returned by the service.
    /// </summary>
    private ConfiguracionMonitorDTO modelo = new();          // Modelo base
    /// <summary>
    /// Stays empty until OnInitializedAsync awaits the sound service. A render before that shows
    /// the system-sound select with only its placeholder option.
    /// </summary>
    private IReadOnlyList<(string Uri, string Nombre)> _sonidosSistema = Array.Empty<(string, string)>();
    /// <summary>
    /// Kept apart from modelo because it is saved through EstadoGlobal.GuardarNumeroMonitor and not
    /// with the rest of the configuration.
    /// </summary>
    private int numeroMonitor = 1; // 1..10


    /// <summary>
    /// Loads, saves and resets the configuration DTO that this page edits.
    /// </summary>
    [Inject] private IConfiguracionService ConfiguracionService { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals, as the render-tree diff needs. Each section sits in its
    /// own region with a distinct sequence, so switching tabs replaces the card and does not patch
    /// one card into another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Static markup, so it goes in as raw HTML with no per-render diffing of its parts.
        builder.AddMarkupContent(0, "<h1 class=\"cfg-title\">⚙\uFE0F Configuración del Monitor</h1>");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "cfg-layout");

        // Navegación lateral
        builder.OpenElement(3, "nav");
        builder.AddAttribute(4, "class", "cfg-nav");
        // Each tab builds its class as "cfg-tab " plus "active" only for the current section; the
        // other tabs keep a trailing space with no extra class.
        AddTab(builder, 5, "cfg-tab " + (seccion == "colores" ? "active" : ""), "colores", "🎨 Colores");
        AddTab(builder, 6, "cfg-tab " + (seccion == "umbrales" ? "active" : ""), "umbrales", "⏱\uFE0F Umbrales");
        AddTab(builder, 7, "cfg-tab " + (seccion == "sonidos" ? "active" : ""), "sonidos", "🔊 Sonidos");
        AddTab(builder, 8, "cfg-tab " + (seccion == "monitor" ? "active" : ""), "monitor", "🖥\uFE0F Monitor");
        builder.CloseElement();

        // Contenido de la sección activa
        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "cfg-content");
        // Exactly one branch runs per render. Its helper numbers its own frames from 0 inside the
        // region, so the four helpers can reuse the same small sequence numbers.
        if (seccion == "colores")
        {
            builder.OpenRegion(11);
            RenderColores(builder);
            builder.CloseRegion();
        }
        else if (seccion == "umbrales")
        {
            builder.OpenRegion(12);
            RenderUmbrales(builder);
            builder.CloseRegion();
        }
        else if (seccion == "sonidos")
        {
            builder.OpenRegion(13);
            RenderSonidos(builder);
            builder.CloseRegion();
        }
        else if (seccion == "monitor")
        {
            builder.OpenRegion(14);
            RenderMonitor(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Barra de acciones
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "action-bar");
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "btn ghost");
        // Handlers are created with this as receiver, so the component re-renders after each click
        // without an explicit StateHasChanged.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Restablecer));
        builder.AddContent(20, "Restablecer");
        builder.CloseElement();
        builder.AddMarkupContent(21, "<div class=\"spacer\"></div>");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "btn primary");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Guardar));
        builder.AddContent(25, "Guardar");
        builder.CloseElement();
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "class", "btn danger");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cerrar));
        builder.AddContent(29, "Cerrar");
        builder.CloseElement();
        builder.CloseElement();

        // The style block is written as markup on every render, after the action bar.
        builder.AddMarkupContent(30, Estilos);
    }

    /// <summary>
    /// Edits the four state colors through AddColorField. ColorNormal is not edited here but is
    /// still carried through Clonar.
    /// </summary>
    private void RenderColores(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2, "<h2>🎨 Colores</h2>\r\n");
        builder.AddMarkupContent(3, "<p class=\"help\">Configuración de los colores para los intervalos de tiempos desde la entrada del pedido. Puede configurar los intervalos en la pestaña \"Umbrales\".</p>\r\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "grid");
        // Each field gets a getter and setter lambda over modelo, so the input always reads the
        // current object even after Restablecer swaps modelo.
        AddColorField(builder, 6, "Nuevo Pedido", () => modelo.ColorVerde, v => modelo.ColorVerde = v);
        AddColorField(builder, 7, "Tiempo Medio", () => modelo.ColorAmarillo, v => modelo.ColorAmarillo = v);
        AddColorField(builder, 8, "Tiempo Superado", () => modelo.ColorRojo, v => modelo.ColorRojo = v);
        AddColorField(builder, 9, "Procesando", () => modelo.ColorProcesando, v => modelo.ColorProcesando = v);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Edits the two minute thresholds. The buttons enforce 0 ≤ verde ≤ amarillo through Step;
    /// typed values are only normalized by Guardar.
    /// </summary>
    private void RenderUmbrales(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2, "<h2>⏱\uFE0F Umbrales</h2>\r\n");
        builder.AddMarkupContent(3, "<p class=\"help\">Configuración de los valores de los tiempos considerados como bueno, al límite y fuera de tiempo.</p>\r\n");

        // The green lower bound is 0 for both the buttons and the input's min hint.
        AddStepperRow(builder, 4, "Tiempo considerado como pedido nuevo (≤ min)",
            modelo.UmbralVerdeMin, v => modelo.UmbralVerdeMin = v,
            () => Step(() => modelo.UmbralVerdeMin, v => modelo.UmbralVerdeMin = v, -1, 0),
            () => Step(() => modelo.UmbralVerdeMin, v => modelo.UmbralVerdeMin = v, 1, 0),
            "0");

        // The lambdas read modelo.UmbralVerdeMin when clicked, not when rendered, so the yellow
        // floor follows the green value. With verde 8 and amarillo 8, pressing − on yellow keeps
        // it at 8.
        AddStepperRow(builder, 5, "Tiempo considerado como pedido al límite de tiempo (≤ min)",
            modelo.UmbralAmarilloMin, v => modelo.UmbralAmarilloMin = v,
            () => Step(() => modelo.UmbralAmarilloMin, v => modelo.UmbralAmarilloMin = v, -1, modelo.UmbralVerdeMin),
            () => Step(() => modelo.UmbralAmarilloMin, v => modelo.UmbralAmarilloMin = v, 1, modelo.UmbralVerdeMin),
            modelo.UmbralVerdeMin);

        // Anything above the yellow threshold counts as exceeded, which is why there is no third
        // stepper.
        builder.AddMarkupContent(6, "<p class=\"note\">Todo lo que exceda de estos umbrales es tiempo superado.</p>");
        builder.CloseElement();
    }

    /// <summary>
    /// The upper radio group picks the notification mode. Source options, pickers and test buttons
    /// appear only in "sonido" mode; every other mode shows a single TTS test button.
    /// </summary>
    private void RenderSonidos(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2, "<h2>🔊 Sonidos</h2>\r\n");
        builder.AddMarkupContent(3, "<p class=\"help\">Selecciona cómo quieres que el monitor notifique los pedidos.</p>\r\n");

        // Value, callback and expression all go through ModoSonidoBind, so a change runs the
        // setter's source swap before the page re-renders.
        AddRadioGroup(builder, 4, "modoSonido", ModoSonidoBind, v => ModoSonidoBind = v, () => ModoSonidoBind,
            ("sonido", " Sonido al recibir pedido"),
            ("mesa", " Cantar solo número de mesa"),
            ("mesa_pedido", " Cantar número de mesa y pedido"));

        builder.AddMarkupContent(5, "<hr style=\"opacity:.3;margin:12px 0\">");

        // This branch reads the model field directly. The setter has already run, so Fuente is a
        // non-TTS source whenever the mode is "sonido" after a switch.
        if (modelo.ModoSonido == "sonido")
        {
            // TTS is not offered as a source option because the mode group controls it.
            AddRadioGroup(builder, 6, "fuenteSonido", modelo.Fuente, v => modelo.Fuente = v, () => modelo.Fuente,
                (FuenteSonido.SistemaPredeterminado, " Sistema predeterminado"),
                (FuenteSonido.SistemaElegir, " Elegir sonido del sistema"),
                (FuenteSonido.ArchivoPersonalizado, " Archivo personalizado"));

            // Only the selected source gets extra controls; each block has its own sequence range
            // (7–19, 20–27, 28–30).
            if (modelo.Fuente == FuenteSonido.SistemaElegir)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "style", "margin-top:10px;display:flex;gap:8px;align-items:center;");
                builder.OpenElement(9, "select");
                builder.AddAttribute(10, "style", "min-height:44px;flex:1;");
                // Handled by OnElegirSonidoSistema and not a binder, so the value goes to the
                // field for the running platform.
                builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnElegirSonidoSistema));
                builder.OpenElement(12, "option");
                // The placeholder has an empty value, so choosing it stores an empty string as the
                // system sound.
                builder.AddAttribute(13, "value");
                builder.AddContent(14, "-- Selecciona un sonido --");
                builder.CloseElement();
                // Repeating sequence numbers 15–18 inside a loop is allowed; each pass emits the
                // same frame shape.
                foreach (var (uri, nombre) in _sonidosSistema)
                {
                    // On Android the option is compared with AndroidSystemSoundUri, on every other
                    // platform with WindowsSystemSound, and the match becomes the selected option.
                    var seleccionado = uri == (OperatingSystem.IsAndroid() ? modelo.AndroidSystemSoundUri : modelo.WindowsSystemSound);
                    builder.OpenElement(15, "option");
                    builder.AddAttribute(16, "value", uri);
                    builder.AddAttribute(17, "selected", seleccionado);
                    builder.AddContent(18, nombre);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The test plays whatever is in modelo now, so an unsaved choice can be heard
                // before saving.
                AddBoton(builder, 19, "Probar", ProbarSonido);
                builder.CloseElement();
            }
            else if (modelo.Fuente == FuenteSonido.ArchivoPersonalizado)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "style", "margin-top:10px;display:flex;gap:8px;align-items:center;");
                builder.OpenElement(22, "input");
                builder.AddAttribute(23, "style", "flex:1;");
                // The path can't be typed; it changes only through ElegirArchivoAsync.
                builder.AddAttribute(24, "readonly");
                builder.AddAttribute(25, "value", modelo.CustomSoundPath);
                builder.CloseElement();
                AddBoton(builder, 26, "Elegir archivo", ElegirArchivoAsync);
                // Disabled while CustomSoundPath is null, empty or whitespace, since there is no
                // file to play.
                AddBoton(builder, 27, "Probar", ProbarSonido, string.IsNullOrWhiteSpace(modelo.CustomSoundPath));
                builder.CloseElement();
            }
            else if (modelo.Fuente == FuenteSonido.SistemaPredeterminado)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "style", "margin-top:10px;");
                AddBoton(builder, 30, "Probar predeterminado", ProbarSonido);
                builder.CloseElement();
            }
        }
        else
        {
            // Reached for every mode except "sonido", matching the setter's TTS rule.
            builder.AddMarkupContent(31, "<div class=\"note\">Se usará TTS automáticamente para anunciar la mesa/pedido.</div>");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "style", "margin-top:10px;");
            AddBoton(builder, 34, "Probar TTS", ProbarSonido);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the monitor number stepper and echoes the current value underneath.
    /// </summary>
    private void RenderMonitor(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2, "<h2>🖥\uFE0F Monitor</h2>\r\n");
        builder.AddMarkupContent(3, "<p class=\"help\">Configura el número de monitor (1 a 10). Se usa para filtrar los pedidos que recibe este equipo.</p>\r\n");

        // The buttons use StepMonitor, which clamps to 1..10. The min and max here are only input
        // hints, so a typed number is kept as typed.
        AddStepperRow(builder, 4, "Número de monitor",
            numeroMonitor, v => numeroMonitor = v,
            () => StepMonitor(-1),
            () => StepMonitor(1),
            "1", "10");

        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "note");
        builder.AddContent(7, "Actual: ");
        builder.OpenElement(8, "b");
        // Shows the field as of this render, so it follows button presses and typed values after
        // each re-render.
        builder.AddContent(9, numeroMonitor);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the button in a region so its internal sequence numbers (0–3) don't collide with the
    /// caller's. The lambda captures destino, so each tab selects its own section.
    /// </summary>
    private void AddTab(RenderTreeBuilder builder, int seq, string cssClass, string destino, string texto)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Seleccionar(destino)));
        builder.AddContent(3, texto);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a label with a color input bound by get and set. The binder writes the picked string
    /// through set on change.
    /// </summary>
    private void AddColorField(RenderTreeBuilder builder, int seq, string etiqueta, Func<string> get, Action<string> set)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "color-field");
        builder.OpenElement(2, "span");
        builder.AddContent(3, etiqueta);
        builder.CloseElement();
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "color");
        // FormatValue turns the stored string into the attribute value; a null color gives the
        // input no value attribute.
        builder.AddAttribute(6, "value", BindConverter.FormatValue(get()));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, set, get()));
        // Tells the renderer that the change event updates "value", so the diff keeps the
        // browser's value and the model in step.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared by the thresholds and the monitor number. valor is a snapshot for this render;
    /// changes go through set (typing) or the restar and sumar actions (buttons).
    /// </summary>
    private void AddStepperRow(RenderTreeBuilder builder, int seq, string etiqueta, int valor, Action<int> set,
        Action restar, Action sumar, object min, object? max = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "umbral-row");
        builder.OpenElement(2, "span");
        builder.AddContent(3, etiqueta);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "stepper");

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, restar));
        builder.AddContent(8, "−");
        builder.CloseElement();

        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "type", "number");
        builder.AddAttribute(11, "inputmode", "numeric");
        // min and max are hints for the browser only. A typed value goes straight to set with no
        // clamping. The stepper buttons apply the bounds at once, and Guardar when saving.
        builder.AddAttribute(12, "min", min);
        if (max is not null)
            builder.AddAttribute(13, "max", max);
        // The value is formatted and parsed with the invariant culture, so number input works the
        // same whatever the device's regional settings.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(valor, CultureInfo.InvariantCulture));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, set, valor, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, sumar));
        builder.AddContent(18, "＋");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps InputRadioGroup&lt;T&gt; with one InputRadio&lt;T&gt; per option. Value, ValueChanged
    /// and ValueExpression are passed together, which is the usual bound-input pattern for these
    /// components.
    /// </summary>
    private void AddRadioGroup<T>(RenderTreeBuilder builder, int seq, string nombre, T valor, Action<T> set,
        Expression<Func<T>> expresion, params (T Valor, string Texto)[] opciones)
    {
        builder.OpenRegion(seq);
        builder.OpenComponent<InputRadioGroup<T>>(0);
        builder.AddAttribute(1, "Name", nombre);
        builder.AddAttribute(2, "class", "radio-group");
        builder.AddAttribute(3, "Value", valor);
        // ValueChanged calls set with the chosen option's value, which for the mode group runs the
        // ModoSonidoBind setter.
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<T>(this, set));
        builder.AddAttribute(5, "ValueExpression", expresion);
        // The child fragment reuses sequences 7–10 for every option, as loops may.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(child =>
        {
            foreach (var (valorOpcion, texto) in opciones)
            {
                child.OpenElement(7, "label");
                child.OpenComponent<InputRadio<T>>(8);
                child.AddAttribute(9, "Value", valorOpcion);
                child.CloseComponent();
                child.AddContent(10, texto);
                child.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds a region-wrapped button. Blazor leaves out a false boolean attribute, so disabled
    /// appears only when deshabilitado is true.
    /// </summary>
    private void AddBoton(RenderTreeBuilder builder, int seq, string texto, Func<Task> accion, bool deshabilitado = false)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddAttribute(3, "disabled", deshabilitado);
        builder.AddContent(4, texto);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once per page visit. It clones the stored configuration, clamps the monitor number,
    /// aligns the source with the mode, then loads the system sounds.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Cloning keeps edits on this page off the service's object until Guardar or Restablecer.
        modelo = Clonar(ConfiguracionService.Cargar());

        // A stored number outside 1..10 is pulled to the nearest end, so 0 shows as 1 and 14 as
        // 10.
        numeroMonitor = Math.Clamp(EstadoGlobal.ObtenerNumeroMonitor(1), 1, 10);

        // Si no es "sonido" (es TTS o cualquier otro), asegúrate de guardar la fuente previa
        if (modelo.ModoSonido != "sonido")
        {
            // Runs the same rule as the ModoSonidoBind setter for a configuration stored in a TTS
            // mode. In "sonido" mode with a TTS source, Fuente becomes the field's current value,
            // which on a new page is the enum's default.
            if (modelo.Fuente != FuenteSonido.TTS)
                _fuenteAntesDeTTS = modelo.Fuente;

            modelo.Fuente = FuenteSonido.TTS;
        }
        else
        {
            // Si por algún motivo está en TTS por sesiones previas, restaura la fuente previa
            if (modelo.Fuente == FuenteSonido.TTS)
                modelo.Fuente = _fuenteAntesDeTTS;
        }


        // Awaited last, so the first render can happen before the list arrives; it re-renders once
        // initialization completes.
        _sonidosSistema = await SoundService.GetSystemSoundsAsync(); 
    }

    /// <summary>
    /// Setting the field is enough, because the tab's event callback re-renders the page
    /// afterwards.
    /// </summary>
    private void Seleccionar(string s) => seccion = s;

    /// <summary>
    /// Moves one threshold by delta without going below min, then raises yellow to green if needed.
    /// With verde 10 and amarillo 10, + on green gives verde 11 and lifts amarillo to 11.
    /// </summary>
    private void Step(Func<int> get, Action<int> set, int delta, int min = 0)
    {
        var next = Math.Max(min, get() + delta);
        set(next);

        // Reglas para mantener el orden: Verde >= 0, Amarillo >= Verde
        if (modelo.UmbralAmarilloMin < modelo.UmbralVerdeMin)
            modelo.UmbralAmarilloMin = modelo.UmbralVerdeMin;

        // Requests a render from inside the handler; the event callback also renders once it
        // returns.
        StateHasChanged();
    }

    /// <summary>
    /// Plays a test notification with the current, possibly unsaved, model. Exceptions become an
    /// error notification instead of reaching the renderer.
    /// </summary>
    private async Task ProbarSonido()
    {
        try
        {
            await SoundService.PlayNewOrderAsync(5, 23, modelo); // prueba con 23 de mesa
        }
        catch (Exception ex) { EstadoGlobal.Notificar("⚠\uFE0F Error al probar el sonido: " + ex.Message, "error"); }
    }

    /// <summary>
    /// Lets the user pick an MP3 or WAV, copies it into app storage and points CustomSoundPath at
    /// the copy. Cancel leaves the model unchanged, and any failure is reported through Notificar.
    /// </summary>
    private async Task ElegirArchivoAsync()
    {
        try
        {
            // The file filter is given per platform: MIME types on Android, extensions on Windows,
            // type identifiers on iOS.
            var customTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android,   new[] { "audio/mpeg", "audio/wav" } },
                { DevicePlatform.WinUI,     new[] { ".mp3", ".wav" } },
                { DevicePlatform.iOS,       new[] { "public.mp3", "public.wav" } },
            });

            var res = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Elige un sonido (WAV/MP3)",
                FileTypes = customTypes
            });
            // A null result means the picker was dismissed, so the method returns without touching
            // the model or notifying.
            if (res is null) return;

            // En Android la ruta suele ser efímera; mejor copiar a AppDataDirectory
            var target = Path.Combine(FileSystem.AppDataDirectory, res.FileName);
            // Both streams are declared with using var, so they are disposed when the try block
            // ends, after the copy finishes.
            using var src = await res.OpenReadAsync();
            // FileMode.Create overwrites an earlier copy with the same file name, so picking it
            // again replaces the stored file.
            using var dst = File.Open(target, FileMode.Create, FileAccess.Write, FileShare.None);
            await src.CopyToAsync(dst);

            // The path is set only after the copy succeeds, so a failed copy leaves the previous
            // path in place.
            modelo.CustomSoundPath = target;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            EstadoGlobal.Notificar("No se pudo elegir el archivo: " + ex.Message, "error");
        }
    }

    /// <summary>
    /// Stores the chosen option's value in the field for the running platform. On other platforms
    /// the choice is not stored.
    /// </summary>
    private void OnElegirSonidoSistema(ChangeEventArgs e)
    {
        // A missing event or value becomes an empty string, the same as the placeholder option.
        var uri = e?.Value?.ToString() ?? "";
        if (OperatingSystem.IsAndroid())
            modelo.AndroidSystemSoundUri = uri;     // ej: content://media/internal/audio/media/49?title=Atom.wav&canonical=1
        else if (OperatingSystem.IsWindows())
            modelo.WindowsSystemSound = uri;        // ej: SystemSounds.Hand.Play()
    }


    /// <summary>
    /// Normalizes before anything leaves the page, so the saved configuration and the published
    /// clone always keep 0 ≤ verde ≤ amarillo.
    /// </summary>
    private void Guardar()
    {
        NormalizarUmbrales();
        // Saves the working object itself; the next line publishes a separate clone so global
        // state doesn't share modelo with this page.
        ConfiguracionService!.Guardar(modelo);
        EstadoGlobal.EstablecerConfigColores(Clonar(modelo));  // <- actualiza estado y notifica
        // The monitor number is saved as held, apart from the configuration DTO.
        EstadoGlobal.GuardarNumeroMonitor(numeroMonitor);
        EstadoGlobal.Notificar("💾 Configuración guardada", "success");
    }

    /// <summary>
    /// Replaces the working copy with the service's defaults and publishes a clone at once.
    /// numeroMonitor and _fuenteAntesDeTTS are left unchanged.
    /// </summary>
    private void Restablecer()
    {
        // Usa los valores por defecto definidos en el DTO
        modelo = Clonar(ConfiguracionService!.Restablecer());

        // Refleja el cambio en el estado global para que todo el monitor lo use
        EstadoGlobal.EstablecerConfigColores(Clonar(modelo));
        // The reset is already applied to global state when this notice appears, even without
        // pressing Guardar.
        EstadoGlobal.Notificar("↩\uFE0F Valores por defecto restaurados", "info");
    }

    /// <summary>
    /// Unsaved edits in modelo are dropped, since the next visit clones the stored configuration
    /// again.
    /// </summary>
    private void Cerrar()
    {
        // Vuelve al monitor sin guardar
        NavigationManager.NavigateTo("/", forceLoad: false, replace: false);
    }

    // ==== Helpers ====
    private void NormalizarUmbrales()
    {
        // Las mismas reglas que Step: Verde >= 0, Amarillo >= Verde
        modelo.UmbralVerdeMin = Math.Max(0, modelo.UmbralVerdeMin);
        // Example: verde −2 and amarillo 5 become 0 and 5; verde 12 and amarillo 7 become 12 and
        // 12.
        modelo.UmbralAmarilloMin = Math.Max(modelo.UmbralVerdeMin, modelo.UmbralAmarilloMin);
    }

    /// <summary>
    /// Property-by-property copy into a new DTO; a property not listed here is not carried into the
    /// copy.
    /// </summary>
    private static ConfiguracionMonitorDTO Clonar(ConfiguracionMonitorDTO src) => new()
    {
        ColorNormal = src.ColorNormal,
        ColorVerde = src.ColorVerde,
        ColorAmarillo = src.ColorAmarillo,
        ColorRojo = src.ColorRojo,
        ColorProcesando = src.ColorProcesando,
        UmbralVerdeMin = src.UmbralVerdeMin,
        UmbralAmarilloMin = src.UmbralAmarilloMin,
        ModoSonido = src.ModoSonido,
        Fuente = src.Fuente,
        AndroidSystemSoundUri = src.AndroidSystemSoundUri,
        WindowsSystemSound = src.WindowsSystemSound,
        CustomSoundPath = src.CustomSoundPath
    };

    /// <summary>
    /// Used only by the monitor stepper buttons. From 10, +1 stays at 10; from 1, −1 stays at 1.
    /// </summary>
    private void StepMonitor(int delta)
    {
        numeroMonitor = Math.Clamp(numeroMonitor + delta, 1, 10);
        // Requests a render so the stepper input and the "Actual" line show the clamped value.
        StateHasChanged(); // para refrescar el texto si usas numeroMonitor en el markup
    }

    /// <summary>
    /// A raw string literal with the page's CSS, emitted as markup at the end of each render so the
    /// page needs no separate stylesheet.
    /// </summary>
    private const string Estilos = """
        <style>
            /* Layout general */
            .cfg-title {
                margin: 12px 16px 8px;
                font-size: 1.6rem;
            }

            .cfg-layout {
                display: grid;
                grid-template-columns: 240px 1fr;
                gap: 16px;
                padding: 0 16px 96px;
            }

            /* Navegación lateral (preparado para crecer) */
            .cfg-nav {
                display: flex;
                flex-direction: column;
                gap: 8px;
            }

            .cfg-tab {
                padding: 14px 16px;
                border-radius: 12px;
                border: 1px solid #444;
                background: #222;
                color: #eee;
                font-size: 1.05rem;
                text-align: left;
            }

                .cfg-tab.active, .cfg-tab:active {
                    outline: 2px solid #888;
                }

            /* Contenido/secciones */
            .cfg-content {
                display: grid;
                gap: 16px;
            }

            .card {
                background: #2b2b2b;
                color: #f4f4f4;
                border-radius: 14px;
                padding: 16px;
                border: 1px solid #3a3a3a;
            }

                .card h2 {
                    margin: 0 0 12px;
                    font-size: 1.25rem;
                }

            /* Grid responsive de campos */
            .grid {
                display: grid;
                gap: 12px;
                grid-template-columns: repeat(auto-fit, minmax(220px, 1fr));
            }

            .color-field {
                display: grid;
                grid-template-columns: 1fr auto auto;
                gap: 8px;
                align-items: center;
                padding: 10px;
                border-radius: 10px;
                border: 1px solid #3a3a3a;
                background: #1f1f1f;
            }

                .color-field span:first-child {
                    font-size: 1.05rem;
                }

                .color-field input[type=color] {
                    width: 64px;
                    height: 44px;
                    border: none;
                    border-radius: 8px;
                    background: transparent;
                }

            .chip {
                width: 44px;
                height: 44px;
                border-radius: 8px;
                border: 1px solid #555;
            }

            .help {
                opacity: .8;
                margin: 0 0 12px;
            }

            .note {
                opacity: .75;
                margin-top: 8px;
            }

            /* Umbrales con stepper táctil */
            .umbral-row {
                display: grid;
                grid-template-columns: 1fr auto;
                gap: 12px;
                align-items: center;
                padding: 10px;
                border: 1px solid #3a3a3a;
                border-radius: 10px;
                background: #1f1f1f;
            }

            .stepper {
                display: grid;
                grid-template-columns: 64px 120px 64px;
                gap: 8px;
                align-items: center;
            }

                .stepper button {
                    min-height: 48px;
                    font-size: 1.4rem;
                    border-radius: 10px;
                    border: 1px solid #4a4a4a;
                    background: #303030;
                    color: #eee;
                }

                .stepper input[type=number] {
                    min-height: 48px;
                    font-size: 1.2rem;
                    text-align: center;
                    border-radius: 10px;
                    border: 1px solid #4a4a4a;
                    background: #111;
                    color: #eee;
                }

            /* Barra de acciones fija (táctil) */
            .action-bar {
                position: fixed;
                left: 0;
                right: 0;
                bottom: 0;
                display: flex;
                align-items: center;
                gap: 12px;
                padding: 12px 16px;
                background: rgba(20,20,20,.95);
                border-top: 1px solid #333;
            }

            .spacer {
                flex: 1;
            }

            .btn {
                min-height: 56px;
                padding: 0 18px;
                font-size: 1.1rem;
                border-radius: 12px;
                border: 1px solid #4a4a4a;
                background: #2f2f2f;
                color: #eee;
            }

                .btn.primary {
                    background: #0d6efd;
                    border-color: #0b5ed7;
                }

                .btn.ghost {
                    background: transparent;
                }

                .btn:active {
                    transform: translateY(1px);
                }

                .btn.danger {
                    background: #dc3545; /* Rojo Bootstrap */
                    border-color: #bb2d3b;
                    color: white;
                }

                    .btn.danger:active {
                        background: #b02a37;
                    }

            .radio-group {
                display: flex;
                flex-direction: column;
                gap: 12px;
                padding: 12px;
            }

                .radio-group label {
                    display: flex;
                    align-items: center;
                    gap: 8px;
                    font-size: 1.1rem;
                    cursor: pointer;
                }

                .radio-group input[type=radio] {
                    width: 20px;
                    height: 20px;
                }

        </style>
        """;
}
#pragma warning restore CA1416
