/*
 * Drives the side menu: a toggle opens and closes it, and each option closes it again before
 * navigating or raising a confirmation dialog. Starting a shift and closing the app both wait for
 * that dialog's answer. A confirmed shift start calls the monitor service for the store read from
 * the global state and reports the outcome through the global notification.
 */
using Microsoft.AspNetCore.Components;
using MonitorCocina7.Services;
using System.Threading.Tasks;

namespace MonitorCocina7.Components.Layout;

public partial class NavMenu : ComponentBase
{
    [Inject] private IAppCloser AppCloser { get; set; }
    [Inject] private NavigationManager NavManager { get; set; }
    [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; }
    [Inject] private IMonitorService MonitorService { get; set; }

    private bool menuAbierto = false;
    private bool procesandoIniciarTurno = false;

    private bool mostrarDialogoConfirmacionTurno = false;
    private bool mostrarDialogoConfirmacionCerrar = false;

    private void ToggleMenu()
    {
        menuAbierto = !menuAbierto;
    }

    /// <summary>
    /// Only the two option keys below navigate; any other string just closes the menu.
    /// </summary>
    private void SeleccionarOpcion(string opcion)
    {
        menuAbierto = false;

        switch (opcion)
        {
            case "Configuracion":
                NavManager.NavigateTo("/configuracion", forceLoad: false, replace: false);
                break;

            case "Registro":
                NavManager.NavigateTo("/registro", forceLoad: false, replace: false);
                break;

            default:
                break;
        }
    }

    private void MostrarConfirmacionIniciarTurno()
    {
        menuAbierto = false;
        mostrarDialogoConfirmacionTurno = true;
    }

    private void MostrarConfirmacionCerrar()
    {
        menuAbierto = false;
        mostrarDialogoConfirmacionCerrar = true;
    }

    /// <summary>
    /// Runs with the dialog's answer; a refusal, or a click while an earlier start is still
    /// awaiting the service, returns without doing anything.
    /// </summary>
    private async Task OnConfirmacionIniciarTurno(bool confirmado)
    {
        if (!confirmado || procesandoIniciarTurno) return;

        procesandoIniciarTurno = true;
        try
        {
            // The shift starts for the chosen store, the one every view reads.
            int codLocal = EstadoGlobalService.ObtenerCodLocal(1);

            // A failed result and a thrown exception both end as an error notification, so the
            // exception never reaches the view.
            var resultado = await MonitorService.IniciarTurnoAsync(codLocal);

            if (resultado.Success)
            {
                EstadoGlobalService.Notificar("✅ Turno iniciado: pedidos marcados como Finalizado.", "success");
            }
            else
            {
                EstadoGlobalService.Notificar($"⚠️ {resultado.MensajeError}", "error");
            }
        }
        catch (Exception ex)
        {
            EstadoGlobalService.Notificar($"❌ Error al iniciar turno: {ex.Message}", "error");
        }
        finally
        {
            // Cleared in finally so that a failure or an exception still lets the next
            // confirmation through.
            procesandoIniciarTurno = false;
        }
    }


    private Task OnConfirmacionCerrar(bool confirmado)
    {
        if (confirmado)
        {
            AppCloser.CloseApp();
        }

        return Task.CompletedTask;
    }
}
