/*
 * Shows a titled list of view options and reports the Clave of the option the user picks to the
 * parent through OnSeleccionar.
 */
using Microsoft.AspNetCore.Components;
using MonitorCocina7.Services;

namespace MonitorCocina7.Components.Layout
{
    public partial class DialogSeleccionVista
    {
        [Parameter] public string Titulo { get; set; } = "Selecciona la vista";
        [Parameter] public List<OpcionVista> Opciones { get; set; } = new();
        [Parameter] public EventCallback<int> OnSeleccionar { get; set; }
        [Parameter] public EventCallback OnCancelar { get; set; }

        [Inject] private IThemeService ThemeService { get; set; } = default!;

        /// <summary>
        /// One selectable entry: Clave is the value sent back, and Nombre and Icono are for
        /// display.
        /// </summary>
        public class OpcionVista
        {
            public int Clave { get; set; }
            public string Nombre { get; set; } = "";
            public string Icono { get; set; } = "";
        }

        private async Task SeleccionarOpcion(int clave)
        {
            await OnSeleccionar.InvokeAsync(clave);
        }
    }
}
