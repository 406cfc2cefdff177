/*
 * Contract for the server URL, with async load, save and a change event, plus synchronous load,
 * save and reset of ConfiguracionMonitorDTO.
 */
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Services
{
    public interface IConfiguracionService
    {
        string UrlServidor { get; }
        bool EstaConfigurado { get; }

        Task CargarConfiguracionAsync();
        Task GuardarConfiguracionAsync(string nuevaUrl);
        event Action<string> OnUrlChanged;
        ConfiguracionMonitorDTO Cargar();
        void Guardar(ConfiguracionMonitorDTO cfg);
        ConfiguracionMonitorDTO Restablecer();
    }
}
