/*
 * Lets the user choose a monitor number and a local, prefilled from values held by the global
 * state service. At startup it clamps the saved monitor number into Min..Max and loads the
 * locales, then picks a starting local from them. Accept, by button or Enter, passes both choices
 * to the parent through OnAceptar. Cancel, or Escape, closes the whole application.
 */
using RenviRix.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MonitorCocina7.Services;

namespace MonitorCocina7.Components.Layout
{
    public partial class DialogSeleccionMonitor
    {
        /// <summary>
        /// The monitor number currently chosen; at startup it is clamped, so with Max 9 a saved
        /// value of 12 becomes 9.
        /// </summary>
        private int Seleccionado;
        private int LocalSeleccionado;

        [Parameter] public EventCallback<(int NumeroMonitor, int Local)> OnAceptar { get; set; }
        [Parameter] public EventCallback OnCancelar { get; set; }

        [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; } = default!;
        [Inject] private IMonitorService MonitorService { get; set; } = default!;
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        [Inject] private IAppCloser AppCloser { get; set; } = default!;

        [Parameter] public int Min { get; set; } = 1;
        [Parameter] public int Max { get; set; } = 9;

        // === Locales ===
        private List<LocalDTO> locales = new();
        /// <summary>
        /// Starts true so the view can show a loading state until initialization ends, whatever the
        /// outcome.
        /// </summary>
        private bool cargandoLocales = true;
        private string? errorLocales;

        // al abrir el diálogo
        protected override async Task OnInitializedAsync()
        {
            // 1) Sugerir el último monitor guardado
            Seleccionado = Math.Clamp(EstadoGlobalService.ObtenerNumeroMonitor(Min), Min, Max);

            // 2) Cargar locales y sugerir último local guardado
            try
            {

                var locRes = await MonitorService.ObtenerLocalesAsync();
                if (locRes.Success)
                {
                    // A null list of values is treated as empty.
                    locales = locRes.Valor?.ToList() ?? new();

                    if (locales.Count == 0)
                    {
                        // With no locales returned, local 1 is used as the fallback.
                        LocalSeleccionado = 1;
                    }
                    else if (locales.Count == 1)
                    {
                        LocalSeleccionado = locales[0].CodLocal;
                    }
                    else
                    {
                        var previo = EstadoGlobalService.ObtenerCodLocal(0);
                        // A saved code of 0 counts as none stored, and a saved code missing from
                        // the list is ignored; e.g. saved 3 with locales 5 and 7 gives 5.
                        LocalSeleccionado = (previo != 0 && locales.Any(x => x.CodLocal == previo))
                            ? previo
                            : (locales.FirstOrDefault()?.CodLocal ?? 0);
                    }
                }
                else
                {
                    // On failure the local choice keeps its default of 0 and only the error text
                    // is set.
                    errorLocales = $"Error cargando locales: {locRes.MensajeError}";
                }
            }
            catch (Exception ex)
            {
                errorLocales = $"Error cargando locales: {ex.Message}";
            }
            finally
            {
                // Runs after success, failure or exception, so loading always ends.
                cargandoLocales = false;
            }
        }

        private async Task Aceptar()
        {
            await OnAceptar.InvokeAsync((Seleccionado, LocalSeleccionado));
        }

        private Task Cancelar()
        {
            // Cancelling shuts the application down rather than just closing the dialog.
            AppCloser.CloseApp();
            return Task.CompletedTask;
        }

        private async Task HandleKey(KeyboardEventArgs e)
        {
            // Only Enter and Escape are acted on; other keys do nothing.
            if (e.Key == "Enter")
                await Aceptar();
            else if (e.Key == "Escape")
                await Cancelar();
        }
    }
}
