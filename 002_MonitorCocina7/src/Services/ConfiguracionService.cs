using RenviRix.Models.DTOs;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace MonitorCocina7.Services
{
    public class ConfiguracionService : IConfiguracionService
    {
        // Claves separadas para servidor + colores
        private const string ClaveColores = "MonitorCocina.Config.Colores.v1";
        private const string ClaveServidor = "ServidorAPI";

        public string UrlServidor { get; private set; } = "";
        public bool EstaConfigurado { get; private set; } = false;

        // Evento opcional que otras clases pueden escuchar
        public event Action<string>? OnUrlChanged;

        // ------------------------------------------------------------
        // CONFIG DEL SERVIDOR (URL de la API)
        // ------------------------------------------------------------

        // La carga asíncrona de la URL se hace en OnAfterRenderAsync(firstRender)
        public async Task CargarConfiguracionAsync()
        {
            // A key that is stored but blank still counts as not configured.
            if (Preferences.Default.ContainsKey(ClaveServidor))
            {
                UrlServidor = Preferences.Default.Get<string>(ClaveServidor, "");
                EstaConfigurado = !string.IsNullOrWhiteSpace(UrlServidor);
            }
            else
            {
                UrlServidor = "";
                EstaConfigurado = false;
            }

            // The method is async in signature only; reading Preferences completes synchronously.
            await Task.CompletedTask;
        }

        // Nueva URL del servidor (desde el diálogo de configuración)
        public async Task GuardarConfiguracionAsync(string nuevaUrl)
        {
            // An empty address is stored as empty, not as a lone slash, so it counts as not configured.
            UrlServidor = string.IsNullOrWhiteSpace(nuevaUrl) ? "" : nuevaUrl.Trim().TrimEnd('/') + "/";

            Preferences.Default.Set(ClaveServidor, UrlServidor);
            EstaConfigurado = !string.IsNullOrWhiteSpace(UrlServidor);

            OnUrlChanged?.Invoke(UrlServidor);

            await Task.CompletedTask;
        }

        // ------------------------------------------------------------
        // CONFIG DE COLORES
        // ------------------------------------------------------------

        public ConfiguracionMonitorDTO Cargar()
        {
            // Any missing, blank, unreadable or null JSON falls back to default colours, so the
            // theme loads without throwing here.
            string json = Preferences.Get(ClaveColores, string.Empty);

            if (string.IsNullOrWhiteSpace(json))
                return new ConfiguracionMonitorDTO();

            try
            {
                return JsonSerializer.Deserialize<ConfiguracionMonitorDTO>(json)
                       ?? new ConfiguracionMonitorDTO();
            }
            catch
            {
                return new ConfiguracionMonitorDTO();
            }
        }

        public void Guardar(ConfiguracionMonitorDTO cfg)
        {
            string json = JsonSerializer.Serialize(cfg);
            Preferences.Set(ClaveColores, json);
        }

        /// <summary>
        /// The defaults are also written to Preferences, so they are what the next Cargar reads.
        /// </summary>
        public ConfiguracionMonitorDTO Restablecer()
        {
            var nueva = new ConfiguracionMonitorDTO();
            Guardar(nueva);
            return nueva;
        }
    }
}
