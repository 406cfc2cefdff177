/*
 * Contract for server calls: a store's orders for a monitor number and optional date, order state
 * changes, LocalDTO listing, version check, shift start.
 */
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Services
{
    public interface IMonitorService
    {
        Task<OperacionResultado<List<MonitorCocinaDTO>>> ObtenerPedidosMonitorAsync(int nrTienda, int numeroMonitor, DateTime? fecha = null);
        Task<bool> CambiarEstadoPedidoAsync(MonitorCocinaDTO pedido, string nuevoEstado);
        Task<OperacionResultado<List<LocalDTO>>> ObtenerLocalesAsync();
        Task<OperacionResultado> VerificarCompatibilidadDeVersion();
        Task<OperacionResultado> IniciarTurnoAsync(int nrTienda);
    }
}
