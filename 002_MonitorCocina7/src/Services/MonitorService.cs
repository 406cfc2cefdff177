/*
 * Wraps a monitor HTTP API: each public method builds a relative path, calls the injected
 * HttpClient and turns every outcome into a result value instead of throwing. A non-success status
 * becomes a failure carrying the response body, and any exception (network, parsing, version
 * format) is caught and becomes a failure with its message. Orders and locals are read as JSON and
 * the API version as plain text. CambiarEstadoPedidoAsync alone reports through a bare bool plus
 * console output. The methods share only the client, so they can be called in any order.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using RenviRix.Models.DTOs;
using RenviRix.Utils;

namespace MonitorCocina7.Services;

public class MonitorService : IMonitorService
{
    /// <summary>
    /// Relative paths below resolve against this client's BaseAddress; without one every request
    /// throws and each method ends in its catch.
    /// </summary>
    private readonly HttpClient _httpClient;

    public MonitorService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// For nrTienda 3 and numeroMonitor 2 the request goes to api/monitor/3/monitor/2, with a fecha
    /// query appended only when a date is passed.
    /// </summary>
    public async Task<OperacionResultado<List<MonitorCocinaDTO>>> ObtenerPedidosMonitorAsync(int nrTienda, int numeroMonitor, DateTime? fecha = null)
    {
        try
        {
            // URL: /api/monitor/{nrTienda}/monitor/{numeroMonitor}
            var url = $"api/monitor/{nrTienda}/monitor/{numeroMonitor}";

            if (fecha.HasValue)
            {
                // Only the date part is sent, as four-digit year, month and day joined by hyphens;
                // the time of day is dropped.
                url += $"?fecha={fecha.Value:yyyy-MM-dd}";
            }

            var response = await _httpClient.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                return OperacionResultado<List<MonitorCocinaDTO>>.Fail($"Error del servidor: {msg}");
            }

            // A JSON null body yields an empty list, so a successful result always carries a list;
            // malformed JSON throws and lands in the catch.
            var pedidos = await response.Content.ReadFromJsonAsync<List<MonitorCocinaDTO>>()
                          ?? new List<MonitorCocinaDTO>();

            return OperacionResultado<List<MonitorCocinaDTO>>.Ok(pedidos);
        }
        catch (Exception ex)
        {
            return OperacionResultado<List<MonitorCocinaDTO>>.Fail($"Error al obtener pedidos: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns true only for a 2xx status; the error body or exception message goes to the console
    /// and is not handed back to the caller.
    /// </summary>
    public async Task<bool> CambiarEstadoPedidoAsync(MonitorCocinaDTO pedido, string nuevoEstado)
    {
        try
        {
            // El API espera: Pedido + NuevoEstado
            var request = new
            {
                Pedido = pedido,
                NuevoEstado = nuevoEstado
            };

            // PostAsJsonAsync serializes with web defaults, so the body carries camel-cased pedido
            // and nuevoEstado fields.
            var response = await _httpClient.PostAsJsonAsync("api/monitor/cambiarestado", request);

            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"❌ Error CambiarEstadoPedidoAsync: {error}");
            }

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"❌ Excepción CambiarEstadoPedidoAsync: {ex.Message}");
            return false;
        }
    }
    
    public async Task<OperacionResultado> IniciarTurnoAsync(int nrTienda)
    {
        try
        {
            var url = $"api/monitor/{nrTienda}/turno/iniciar";
            var response = await _httpClient.PostAsync(url, null);

            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                return OperacionResultado.Fail($"Error del servidor: {error}");
            }

            // On a 2xx status the server's own OperacionResultado is passed through, so a
            // server-side refusal still reaches the caller as a failure; a null JSON body becomes
            // an explicit failure.
            var resultado = await response.Content.ReadFromJsonAsync<OperacionResultado>();
            return resultado ?? OperacionResultado.Fail("Respuesta vacía del servidor.");
        }
        catch (Exception ex)
        {
            return OperacionResultado.Fail($"Excepción al iniciar turno: {ex.Message}");
        }
    }
    
    public async Task<OperacionResultado> VerificarCompatibilidadDeVersion()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/version");

            if (!response.IsSuccessStatusCode)
                return OperacionResultado.Fail("No se pudo obtener la versión de la API.");

            // The version is read as raw text, not JSON; a quoted string or any other unparsable
            // value makes the Version constructor throw, which ends in the catch.
            var resultado = await response.Content.ReadAsStringAsync();

            if (String.IsNullOrWhiteSpace(resultado)) return OperacionResultado.Fail("La versión de la API es inválida.");   

            var versionApi = new Version(resultado.Trim());
            var versionMinima = new Version(AppInfo.VersionApiMinimaMonitor); // ✅ versión mínima requerida por la App

            // Version compares components numerically, so 1.10.0 passes a minimum of 1.9.0; a
            // two-part 1.2 ranks below 1.2.0 because its missing build number counts as lower.
            if (versionApi < versionMinima)
            {
                return OperacionResultado.Fail(
                    $"La versión de la API ({resultado}) es inferior a la requerida ({AppInfo.VersionApiMinimaMonitor}). Debe actualizar la versión de Maitre 7 API en el servidor.");
            }

            return OperacionResultado.Ok();
        }
        catch (Exception ex)
        {
            return OperacionResultado.Fail($"Error al verificar la versión de la API: {ex.Message}");
        }
    }

    public async Task<OperacionResultado<List<LocalDTO>>> ObtenerLocalesAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/monitor/locales");

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync();
                return OperacionResultado<List<LocalDTO>>.Fail($"Error del servidor: {msg}");
            }

            var locales = await response.Content.ReadFromJsonAsync<List<LocalDTO>>()
                                 ?? new List<LocalDTO>();

            return OperacionResultado<List<LocalDTO>>.Ok(locales);
        }
        catch (Exception ex)
        {
            return OperacionResultado<List<LocalDTO>>.Fail($"Error al obtener locales: {ex.Message}");
        }
    }

}
