using RenviRix.Models.DTOs;
using System;
using System.Collections.Generic;


/// <summary>
/// Estado global observable del monitor: pedidos, configuración, notificaciones,
/// estado de la interfaz, número de monitor, local y licencia.
/// </summary>
public interface IEstadoGlobalService
{
    /// <summary>
    /// Notifica un mensaje global (mensaje, tipo) para el popup de la UI.
    /// </summary>
    event Action<string, string>? OnNotificar;

    /// <summary>
    /// Raised when the visual theme changes.
    /// </summary>
    event Action? OnThemeChanged;

    /// <summary>
    /// Configuración de colores actual.
    /// </summary>
    ConfiguracionMonitorDTO ConfigColores { get; }

    /// <summary>Genera notificación global.</summary>
    void Notificar(string mensaje, string tipo = "info");

    /// <summary>
    /// Replaces the current color configuration that ConfigColores and ObtenerConfigColores return.
    /// </summary>
    void EstablecerConfigColores(ConfiguracionMonitorDTO cfg);

    /// <summary>
    /// Returns the configured sound mode as text.
    /// </summary>
    string ObtenerModoSonido();

    ConfiguracionMonitorDTO ObtenerConfigColores();

    // ── Reintentos con notificación global ───────────────────────────────

    /// <summary>
    /// Ejecuta una operación con reintentos automáticos.
    /// </summary>
    Task<OperacionResultado<T>> EjecutarConReintentoAsync<T>(
        Func<Task<OperacionResultado<T>>> operacion,
        int maxIntentos = 3,
        int retrasoMs = 1500,
        string mensajeFinalError = null);

    // ── Pedidos: contenedor de estado (snapshot + incrementales) ────────────

    /// <summary>Notifica cuando hay cambios en la lista de pedidos (snapshot o aplicación de cambios incrementales).</summary>
    event Action<IReadOnlyList<MonitorCocinaDTO>>? OnPedidosActualizados;

    /// <summary>Notifica solo con los nuevos pedidos (para reproducir sonido).</summary>
    event Action<IReadOnlyList<MonitorCocinaDTO>>? OnNuevosPedidos;

    /// <summary>Notifica el número de nuevos pedidos.</summary>
    event Action<int>? OnNuevosPedidosCount;

    // ── Columnas visuales: eventos para Home.razor ──────────────────────────

    /// <summary>Notifica los cambios de mesa detectados: (pedido, mesa anterior, mesa nueva).</summary>
    event Action<IReadOnlyList<(int nrPedido, int mesaAntes, int mesaAhora)>>? OnCambiosMesa;

    // ── Último cursor (para la próxima petición incremental) ────────────────

    /// <summary>Cursor UTC para la próxima petición incremental.</summary>
    DateTime? LastCursorUtc { get; set; }

    /// <summary>Aplica snapshot completo.</summary>
    void AplicarSnapshot(List<MonitorCocinaDTO> snapshot);

    /// <summary>
    /// Aplica cambios incrementales (nuevos + actualizados + eliminados) como contenedor de estado.
    /// </summary>
    void AplicarCambiosIncrementales(
        List<MonitorCocinaDTO> nuevos,
        List<MonitorCocinaDTO> actualizados,
        List<(int NrPedido, int Linea)> eliminados);

    /// <summary>Devuelve la vista actual de pedidos.</summary>
    IReadOnlyList<MonitorCocinaDTO> ObtenerVistaActual();

    /// <summary>
    /// The Last* members keep the UI's view, sort and filter choices so Home can restore them;
    /// ResetUiState clears them.
    /// </summary>
    int LastVistaIzquierda { get; set; }

    int LastVistaDerecha { get; set; }

    int LastVistaElaboracion { get; set; }

    string LastSortIzquierda { get; set; }

    string LastSortDerecha { get; set; }

    string LastMesasFiltro { get; set; }

    DateTime? LastFechaTurnoCompleto { get; set; }

    bool LastComandasActiva { get; set; }

    void ResetUiState();

    // ── Número Monitor Local ───────────────────────────────────
    bool ExisteNumeroMonitor();

    /// <summary>
    /// Returns defecto when no number is stored; ExisteNumeroMonitor tells the two cases apart.
    /// </summary>
    int ObtenerNumeroMonitor(int defecto = 1);

    void GuardarNumeroMonitor(int numero);

    // ── Número Local ───────────────────────────────────────

    bool ExisteCodLocal();

    /// <summary>
    /// Returns defecto (0 by default) when no local code is stored.
    /// </summary>
    int ObtenerCodLocal(int defecto = 0);

    void GuardarCodLocal(int codLocal);

    /// <summary>
    /// Activation state as set through EstablecerLicencia.
    /// </summary>
    bool LicenciaActivada { get; }

    bool EsDemo { get; }

    void EstablecerLicencia(bool activada);
}
