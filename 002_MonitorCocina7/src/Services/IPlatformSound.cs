/*
 * Per-platform sound contract: list system sounds as URI/title pairs; play the default sound, a
 * configured sound, or a file.
 */
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Services
{
    public interface IPlatformSound
    {
        Task<IReadOnlyList<(string Uri, string Title)>> GetSystemSoundsAsync();

        Task PlayDefaultAsync(ConfiguracionMonitorDTO cfg);

        Task PlaySystemAsync(ConfiguracionMonitorDTO cfg);

        Task PlayFileAsync(string path);
    }
}
