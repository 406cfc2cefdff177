/*
 * Sound contract keyed by table and order numbers: list system sounds, play a new-order alert,
 * announce an order's lines, and announce a table change.
 */
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Services
{
    public interface ISoundService
    {
        Task<IReadOnlyList<(string Uri, string Title)>> GetSystemSoundsAsync();

        Task PlayNewOrderAsync(int nrMesa, int nrPedido, ConfiguracionMonitorDTO cfg);

        Task AnnounceOrderAsync(int nrMesa, int nrPedido, IReadOnlyList<MonitorCocinaDTO> lineasPedido, ConfiguracionMonitorDTO cfg);

        Task AnnounceMesaChangeAsync(int mesaOrigen, int mesaDestino, int nrPedido, ConfiguracionMonitorDTO cfg);

    }
}
