using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RenviRix.Models.DTOs;
using Microsoft.Maui.Storage;
using MonitorCocina7.Utils;

namespace MonitorCocina7.Services;

/// <summary>
/// Estado global del monitor.
/// - Persiste estado de vistas/filtros/orden por dispositivo.
/// - Expone ObtenerModoSonido() para TTS de Mesa y Mesa+Pedido.
/// - Reintentos genéricos y notificaciones.
/// </summary>
public class EstadoGlobalService : IEstadoGlobalService
{
    // ===== Claves Preferences (por dispositivo)
    const string KEY_VISTA_IZQ = "ui.vista.izquierda";
    const string KEY_VISTA_DER = "ui.vista.derecha";
    const string KEY_VISTA_ELAB = "ui.vista.elaboracion";
    const string KEY_SORT_IZQ = "ui.sort.izquierda";
    const string KEY_SORT_DER = "ui.sort.derecha";
    const string KEY_MESAS_FILTRO = "ui.mesas.filtro";
    const string KEY_TURNO_FECHA = "ui.turno.fecha"; // yyyy-MM-dd
    const string KEY_COMANDAS = "ui.comandas.activa";

    // ===== Notificaciones (UI toasts)
    public event Action<string, string>? OnNotificar;

    // ===== evento de cambio de tema
    public event Action? OnThemeChanged;

    public void Notificar(string mensaje, string tipo = "info")
    {
        OnNotificar?.Invoke(mensaje, tipo);
    }

    // ===== Métodos de configuración de colores y temas
    public void EstablecerConfigColores(ConfiguracionMonitorDTO cfg)
    {
        ConfigColores = cfg ?? new ConfiguracionMonitorDTO();
        OnThemeChanged?.Invoke();
    }

    public ConfiguracionMonitorDTO ObtenerConfigColores() => ConfigColores;

    public string ObtenerModoSonido() => ConfigColores.ModoSonido;

    // ===== Reintentos genéricos
    public async Task<OperacionResultado<T>> EjecutarConReintentoAsync<T>(
        Func<Task<OperacionResultado<T>>> operacion,
        int maxIntentos = 3,
        int retrasoMs = 1500,
        string? mensajeFinalError = null)
            => await ReintentoHelper.EjecutarConReintentoAsync(operacion, Notificar, maxIntentos, retrasoMs, mensajeFinalError);

    // ===== Polling / cola
    public event Action<IReadOnlyList<MonitorCocinaDTO>>? OnPedidosActualizados;

    public event Action<IReadOnlyList<MonitorCocinaDTO>>? OnNuevosPedidos;

    public event Action<int>? OnNuevosPedidosCount;

    public event Action<IReadOnlyList<(int nrPedido, int mesaAntes, int mesaAhora)>>? OnCambiosMesa;

    public DateTime? LastCursorUtc { get; set; }

    /// <summary>
    /// Aplica snapshot completo (asignación masiva) al cache idempotente y lanza eventos solo por items verdaderamente nuevos
    /// (o cambios de mesa).
    /// </summary>
    public void AplicarSnapshot(List<MonitorCocinaDTO> snapshot)
    {
        // A null snapshot counts as an empty one, so the cache is emptied and listeners still get
        // an empty view.
        if (snapshot == null) snapshot = new List<MonitorCocinaDTO>();

        var nuevosParaAviso = new List<MonitorCocinaDTO>();
        var cambiosMesa = new List<(int, int, int)>();

        // Events are raised after the lock is released, so handlers can call back into this
        // service without deadlocking.
        lock (_lock)
        {
            // Keys seen in this snapshot; anything cached but not seen is removed below, so the
            // snapshot is the whole truth.
            var visto = new HashSet<(int, int)>();

            foreach (var p in snapshot)
            {
                var key = (p.NrPedido, p.Linea);
                visto.Add(key);

                // A line already cached is never re-announced, whatever its state now; only table
                // moves are reported.
                if (_idx.TryGetValue(key, out var anterior))
                {
                    // Cambio relevante? -> actualizar idx y registrar cambio de mesa
                    if (anterior.NrMesa != p.NrMesa)
                        cambiosMesa.Add((p.NrPedido, anterior.NrMesa, p.NrMesa));

                    // A table change alone also makes HaCambiado true, so the cached copy follows
                    // the new table.
                    if (HaCambiado(anterior, p))
                        _idx[key] = p;
                }
                else
                {
                    // Nuevo en cache: añadir y, si cumple criterio de alta, incluir en avisos de anuncio
                    _idx[key] = p;
                    if (EsAltaParaAviso(p))
                        nuevosParaAviso.Add(p);
                }
            }

            // Eliminar los que ya no vienen en el snapshot (borrado local)
            foreach (var key in _idx.Keys.ToList())
            {
                // Duplicates in the snapshot collapse to one key; the last occurrence wins, and
                // only the first can be announced.
                if (!visto.Contains(key))
                    _idx.TryRemove(key, out _);
            }
        }

        // Proyección ordenada para eventos y refresco UI
        var vista = ProyectarOrdenacion();
        // The view is built outside the lock, so a concurrent apply may already show in it.
        OnPedidosActualizados?.Invoke(vista);

        // Anuncios sin duplicar: solo items que NO estaban en el idx
        if (nuevosParaAviso.Count > 0)
        {
            OnNuevosPedidos?.Invoke(nuevosParaAviso);
            OnNuevosPedidosCount?.Invoke(nuevosParaAviso.Count);
        }

        if (cambiosMesa.Count > 0)
        {
            // One entry per line, so an order of three lines moved together gives three entries
            // with the same order and tables.
            OnCambiosMesa?.Invoke(cambiosMesa);
        }
    }

    /// <summary>
    /// Aplica cambios incrementales (upsert + deletes) sobre el estado idempotente.
    /// </summary>
    public void AplicarCambiosIncrementales(List<MonitorCocinaDTO> nuevos, List<MonitorCocinaDTO> actualizados, List<(int NrPedido, int Linea)> eliminados)
    {
        var nuevosParaAviso = new List<MonitorCocinaDTO>();

        lock (_lock)
        {
            // NUEVOS
            if (nuevos != null)
            {
                foreach (var p in nuevos)
                {
                    var key = (p.NrPedido, p.Linea);
                    // An existing key is left as is here, even if its data differs; only
                    // "actualizados" overwrite.
                    if (!_idx.ContainsKey(key))
                    {
                        _idx[key] = p;
                        if (EsAltaParaAviso(p))
                            nuevosParaAviso.Add(p);
                    }
                }
            }

            // MODIFICADOS
            if (actualizados != null)
            {
                foreach (var p in actualizados)
                {
                    var key = (p.NrPedido, p.Linea);
                    // Upsert without announcing: a line first seen through this list never raises
                    // OnNuevosPedidos.
                    _idx[key] = p; // upsert
                }
            }

            // ELIMINADOS
            if (eliminados != null)
            {
                foreach (var key in eliminados)
                {
                    // Deletes run last, so a key in both a new or updated list and the delete list
                    // ends up removed.
                    _idx.TryRemove(key, out _);
                }
            }
        }

        // Proyección y eventos
        var vista = ProyectarOrdenacion();
        OnPedidosActualizados?.Invoke(vista);

        if (nuevosParaAviso.Count > 0)
        {
            OnNuevosPedidos?.Invoke(nuevosParaAviso);
            OnNuevosPedidosCount?.Invoke(nuevosParaAviso.Count);
        }
    }

    /// <summary>
    /// Obtiene la vista actual ordenada de líneas.
    /// </summary>
    public IReadOnlyList<MonitorCocinaDTO> ObtenerVistaActual() => ProyectarOrdenacion();

    // ===== Helpers de idempotencia / detección de cambio

    private readonly object _lock = new();

    // Índice idempotente por (NrPedido, Linea)
    private readonly ConcurrentDictionary<(int, int), MonitorCocinaDTO> _idx = new();

    /// <summary>
    /// NrPedido is part of the key, so that check never differs between two entries of the same
    /// key.
    /// </summary>
    private static bool HaCambiado(MonitorCocinaDTO a, MonitorCocinaDTO b)
        => a.Estado != b.Estado
        || a.Cantidad != b.Cantidad
        || a.Nombre != b.Nombre
        || a.CodigoProducto != b.CodigoProducto
        || a.Grupo != b.Grupo
        || a.NrMesa != b.NrMesa
        || a.NrPedido != b.NrPedido;

    private static bool EsAltaParaAviso(MonitorCocinaDTO p)
    {
        // Altas que se anuncian: estados "Nueva", "Procesando", "CONT." o "Sigue" (sin distinguir mayúsculas)
        var est = p.Estado?.Trim();

        // Trimmed, case-insensitive; a null state matches none and is cached silently.
        return string.Equals(est, "Nueva", StringComparison.OrdinalIgnoreCase)
            || string.Equals(est, "Procesando", StringComparison.OrdinalIgnoreCase)
            || string.Equals(est, "CONT.", StringComparison.OrdinalIgnoreCase)
            || string.Equals(est, "Sigue", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Order: Grupo, then product code, then order, then line; with order plus line unique, the
    /// order is fully stable.
    /// </summary>
    private List<MonitorCocinaDTO> ProyectarOrdenacion()
        => _idx.Values
              .OrderBy(p => p.Grupo)
              .ThenBy(p => p.CodigoProducto)
              .ThenBy(p => p.NrPedido)
              .ThenBy(p => p.Linea)
              .ToList();

    // ===== Estado UI persistente por dispositivo
    public int LastVistaIzquierda
    {
        // Defaults fall within the setter ranges; a stored value is returned as is and is not
        // clamped again.
        get => Preferences.Get(KEY_VISTA_IZQ, 1);
        set => Preferences.Set(KEY_VISTA_IZQ, Math.Clamp(value, 1, 4));
    }

    public int LastVistaDerecha
    {
        get => Preferences.Get(KEY_VISTA_DER, 1);
        set => Preferences.Set(KEY_VISTA_DER, Math.Clamp(value, 1, 5));
    }

    public int LastVistaElaboracion
    {
        get => Preferences.Get(KEY_VISTA_ELAB, 1);
        // Any value other than 2 is stored as 1.
        set => Preferences.Set(KEY_VISTA_ELAB, (value == 2) ? 2 : 1);
    }

    public string LastSortIzquierda
    {
        get => Preferences.Get(KEY_SORT_IZQ, "Ascendente");
        // Not checked against the two known values; any non-blank text is kept.
        set => Preferences.Set(KEY_SORT_IZQ, string.IsNullOrWhiteSpace(value) ? "Ascendente" : value);
    }

    public string LastSortDerecha
    {
        get => Preferences.Get(KEY_SORT_DER, "Ascendente");
        set => Preferences.Set(KEY_SORT_DER, string.IsNullOrWhiteSpace(value) ? "Ascendente" : value);
    }

    public string LastMesasFiltro
    {
        get => Preferences.Get(KEY_MESAS_FILTRO, "Ocupadas");
        set
        {
            // Comparison is exact and case-sensitive; "completo" is saved as "Ocupadas".
            var filtro = (value == "Completo") ? "Completo" : "Ocupadas";
            Preferences.Set(KEY_MESAS_FILTRO, filtro);
        }
    }

    public DateTime? LastFechaTurnoCompleto
    {
        get
        {
            var s = Preferences.Get(KEY_TURNO_FECHA, string.Empty);
            // Parsed with the current culture; saved as yyyy-MM-dd, so 2024-03-05 comes back as
            // midnight of that day.
            if (DateTime.TryParse(s, out var d))
                return d.Date;
            return null;
        }
        set
        {
            if (value.HasValue)
                Preferences.Set(KEY_TURNO_FECHA, value.Value.ToString("yyyy-MM-dd"));
            else
                Preferences.Remove(KEY_TURNO_FECHA);
        }
    }

    public bool LastComandasActiva
    {
        // A missing key means true, so a fresh install or ResetUiState starts with active
        // comandas.
        get => Preferences.ContainsKey(KEY_COMANDAS) ? Preferences.Get(KEY_COMANDAS, false) : true;
        set => Preferences.Set(KEY_COMANDAS, value);
    }

    public void ResetUiState()
    {
        Preferences.Remove(KEY_VISTA_IZQ);
        Preferences.Remove(KEY_VISTA_DER);
        Preferences.Remove(KEY_VISTA_ELAB);
        Preferences.Remove(KEY_SORT_IZQ);
        Preferences.Remove(KEY_SORT_DER);
        Preferences.Remove(KEY_MESAS_FILTRO);
        Preferences.Remove(KEY_TURNO_FECHA);
        Preferences.Remove(KEY_COMANDAS);
    }

    // ===== Identidad del dispositivo (persistencia)
    const string KEY_NUM_MONITOR = "monitor.numero";
    const string KEY_COD_LOCAL = "monitor.codlocal";
    // Licencia activada vs demo
    const string KEY_LICENCIA_ACTIVADA = "licencia.activada";

    public bool ExisteNumeroMonitor()
        => Preferences.ContainsKey(KEY_NUM_MONITOR);

    public int ObtenerNumeroMonitor(int defecto = 1)
    {
        var n = Preferences.Get(KEY_NUM_MONITOR, defecto);
        // Saneamos por si alguna vez se guardó 0/negativo/fuera de rango
        if (n < 1 || n > 10) n = defecto;
        return n;
    }

    public void GuardarNumeroMonitor(int numero)
    {
        // Saneamos a 1..10
        numero = Math.Clamp(numero, 1, 10);
        Preferences.Set(KEY_NUM_MONITOR, numero);
    }

    public bool ExisteCodLocal()
        => Preferences.ContainsKey(KEY_COD_LOCAL);

    public int ObtenerCodLocal(int defecto = 0)
    {
        // Si no existe la clave, devolvemos defecto (0 = no informado)
        return Preferences.Get(KEY_COD_LOCAL, defecto);
    }

    public void GuardarCodLocal(int codLocal)
    {
        // Removing the key makes ExisteCodLocal false again, instead of keeping a 0.
        if (codLocal <= 0)
        {
            // Si viene 0 o menor, borramos la clave para no dejar basura
            Preferences.Remove(KEY_COD_LOCAL);
            return;
        }

        Preferences.Set(KEY_COD_LOCAL, codLocal);
    }

    // Estado licencia
    public bool LicenciaActivada { get; private set; } = Preferences.Get(KEY_LICENCIA_ACTIVADA, false);
    public bool EsDemo => !LicenciaActivada;

    public void EstablecerLicencia(bool activada)
    {
        LicenciaActivada = activada;
        Preferences.Set(KEY_LICENCIA_ACTIVADA, activada);
    }

    public ConfiguracionMonitorDTO ConfigColores { get; private set; } = new ConfiguracionMonitorDTO();
}
