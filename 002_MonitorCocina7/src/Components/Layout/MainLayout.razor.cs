using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage;
using MonitorCocina7.Components.Theme;
using MonitorCocina7.Services;
using System.Net.Http.Json;

namespace MonitorCocina7.Components.Layout;

public partial class MainLayout: LayoutComponentBase
{
    [Inject] private HttpClient Http { get; set; } = default!;
    [Inject] private IAppCloser AppCloser { get; set; } = default!;
    [Inject] private IRegistroService RegistroService { get; set; } = default!;
    [Inject] private IMonitorService MonitorService { get; set; } = default!;
    [Inject] private IEstadoGlobalService EstadoGlobal { get; set; } = default!;
    [Inject] private IConfiguracionService ConfiguracionService { get; set; } = default!;



    // Estado de arranque
    private enum StartupState { Checking, NeedConfig, NeedMonitor, Ready, Fatal }
    private StartupState _estado = StartupState.Checking;
    private string? _fatal;


    protected override void OnInitialized()
    {
        try
        {
            // Carga SOLO los colores de Preferences (tema visual)
            var cfg = ConfiguracionService.Cargar();
            EstadoGlobal.EstablecerConfigColores(cfg);
        }
        catch (Exception ex)
        {
            _fatal = $"Error cargando tema: {ex.Message}";
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // Startup runs after the first render so the "Comprobando configuración..." screen is
        // shown while it waits.
        await ArrancarAsync();
        // ArrancarAsync only sets fields, so the layout must re-render itself to show the new
        // state.
        StateHasChanged();
    }

    private bool _mostrarModalVersion = false;
    private string _tituloModalVersion = "Versión de API incompatible";
    private string _mensajeModalVersion = string.Empty;

    /// <summary>
    /// Confirming closes the app; any other answer sends the user back to the server configuration
    /// dialog.
    /// </summary>
    private Task OnModalVersionConfirmado(bool confirmado)
    {
        if (confirmado)
        {
            // Si es tu versión de monitor la inferior, ciérralo
            AppCloser.CloseApp();
        }
        else
        {
            // Si es la API la inferior, deja la app en espera de reconfigurar
            _estado = StartupState.NeedConfig;
            StateHasChanged();
        }
        return Task.CompletedTask;
    }

    // ===========================================
    //  FUNCIÓN DE ARRANQUE
    // ===========================================
    private async Task ArrancarAsync()
    {
        try
        {
            // 1) Cargar configuración cliente (URL del servidor)
            await ConfiguracionService.CargarConfiguracionAsync();

            if (!ConfiguracionService.EstaConfigurado ||
                string.IsNullOrWhiteSpace(ConfiguracionService.UrlServidor))
            {
                _estado = StartupState.NeedConfig;
                return;
            }

            // 2) Ajustar el HttpClient a la URL correcta del API
            try
            {
                // The address is replaced only when it differs, so a matching HttpClient is left
                // as it is.
                if (Http.BaseAddress == null ||
                    Http.BaseAddress.ToString() != ConfiguracionService.UrlServidor)
                {
                    Http.BaseAddress = new Uri(ConfiguracionService.UrlServidor);
                }
            }
            catch (InvalidOperationException)
            {
                // The client already sent requests (a start run again after the configuration
                // dialog); each request still goes to the saved URL.
            }
            catch (Exception exUrl)
            {
                // The message is kept in _fatal, but the state goes to NeedConfig so the user can
                // enter a new URL.
                _fatal = $"URL de servidor inválida: {exUrl.Message}";
                _estado = StartupState.NeedConfig;
                return;
            }

            // 3) Comprobar compatibilidad de versiones
            if (await PingAsync() == false)
            {
                _estado = StartupState.NeedConfig;
                return;
            }

            var versionCheck = await MonitorService.VerificarCompatibilidadDeVersion();
            if (!versionCheck.Success)
            {
                // Texto por si versión API inferior
                _mensajeModalVersion = versionCheck.MensajeError ?? "La versión de la API es inferior a la requerida.";

                _mostrarModalVersion = true;
                // _estado stays Checking, so only the version modal is shown until the user
                // answers it.
                return;
            }

            // 4) Comprobar configuración local del monitor
            if (!EstadoGlobal.ExisteNumeroMonitor() || !EstadoGlobal.ExisteCodLocal())
            {
                _estado = StartupState.NeedMonitor;
                return;
            }

            // 5) Comprobar licencia SOLO si el monitor está correctamente configurado
            var serie = Preferences.Get("NRO_SERIE_MONITOR", "");
            var platform = "ANDROID";

            bool licenciaOK = false;

            // With no stored serial number the server is not asked, and the licence counts as not
            // valid (demo mode).
            if (!string.IsNullOrWhiteSpace(serie))
            {
                licenciaOK = await RegistroService.ExisteActivacionAsync(serie, platform);
            }

            EstadoGlobal.EstablecerLicencia(licenciaOK);

            if (!licenciaOK)
            {
                EstadoGlobal.Notificar(
                    "⚠ La aplicación está en modo DEMO. Regístrela para desbloquear todas las funciones.",
                    "error"
                );
            }

            // 6) OK → app lista
            _estado = StartupState.Ready;
        }
        catch (Exception ex)
        {
            _fatal = $"Excepción en inicio: {ex.Message}";
            // Any exception from the steps above ends on the error screen, showing the exception
            // text.
            _estado = StartupState.Fatal;
        }
    }

    // ------------------------------------------------------------
    // Comprobación rápida de conectividad con la API
    // ------------------------------------------------------------
    private async Task<bool> PingAsync()
    {
        try
        {
            if (Http.BaseAddress == null) return false;

            // The four-second limit keeps an unreachable server from holding startup or the
            // configuration dialog.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
            var resp = await Http.GetAsync("api/Inicio/ping", cts.Token);
            return resp.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    // Botón cerrar del diálogo de configuración
    private Task OnCerrarConfig()
    {
        _estado = StartupState.NeedConfig;
        return Task.CompletedTask;
    }

    // Acciones de diálogos
    private async Task OnConfigOk()
    {
        _fatal = null;
        // The start runs again: ping, version and licence checks included; an unreachable server
        // goes back to NeedConfig there.
        _estado = StartupState.Checking;
        await ArrancarAsync();
    }

    /// <summary>
    /// sel.codLocal of 0 or below leaves any code already stored unchanged.
    /// </summary>
    private Task OnMonitorOk((int monitor, int codLocal) sel)
    {
        // Siempre guardamos el número de monitor
        EstadoGlobal.GuardarNumeroMonitor(sel.monitor);

        // Solo guardamos cod_local si vino informado (>0)
        if (sel.codLocal > 0)
            EstadoGlobal.GuardarCodLocal(sel.codLocal);

        // The start runs again, so the licence is checked before the monitor is Ready.
        _estado = StartupState.Checking;
        return ArrancarAsync();
    }
    private Task OnMonitorCancel()
    {
        // Si canceló y faltan datos, le volvemos a mostrar el selector (evita entrar a medias)
        _estado = StartupState.NeedMonitor;
        return Task.CompletedTask;
    }


}
