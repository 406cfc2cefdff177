/*
 * Shows each message raised through the global state service for a fixed time, then hides it.
 * Every new message cancels the pending hide of the previous one, so only the latest message's
 * timer can hide the banner.
 */
using Microsoft.AspNetCore.Components;

namespace MonitorCocina7.Components.Layout;

public partial class Notificacion : ComponentBase
{
    [Inject] private IEstadoGlobalService EstadoGlobalService { get; set; }

    private string Mensaje = "";
    private string TipoClase = "info";
    private readonly int Duracion = 5000;
    private bool Visible;
    private CancellationTokenSource _cts = new();

    protected override void OnInitialized()
    {
        EstadoGlobalService.OnNotificar -= Mostrar; // por si acaso
        EstadoGlobalService.OnNotificar += Mostrar;
    }

    private async void Mostrar(string mensaje, string tipo)
    {
        // cancela ocultado previo
        try { _cts.Cancel(); } catch { /* ignore */ }
        finally
        {
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }

        var token = _cts.Token;

        // The event can fire outside the component's render context, so state changes go through
        // InvokeAsync.
        await InvokeAsync(() =>
        {
            Mensaje = mensaje;
            TipoClase = (tipo ?? "info").ToLowerInvariant();
            Visible = true;
            StateHasChanged();
        });

        try
        {
            await Task.Delay(Duracion, token);
        }
        catch (TaskCanceledException)
        {
            // mostraron otra notificación; no ocultamos
            return;
        }

        // Hides only if no newer message replaced this token during the wait.
        if (token.IsCancellationRequested) return;

        await InvokeAsync(() =>
        {
            Visible = false;
            StateHasChanged();
        });
    }

    /// <summary>
    /// Unsubscribing stops the service from calling into this component after it is gone.
    /// </summary>
    public void Dispose()
    {
        EstadoGlobalService.OnNotificar -= Mostrar;
        try { _cts.Cancel(); } catch { }
        _cts.Dispose();
    }
}
