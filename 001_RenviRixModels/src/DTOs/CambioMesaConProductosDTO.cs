using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Parámetros para mover una mesa con sus productos seleccionados.
/// </summary>
public class CambioMesaConProductosDTO
{
    /// <summary>
    /// Identificador del local y TPV que realiza la petición
    /// </summary>
    public LocalyTpvDTO localyTpv { get; set; } = null!;

    /// <summary>
    /// Número de la mesa de origen
    /// </summary>
    public int MesaOrigen { get; set; }

    /// <summary>
    /// Número de la mesa de destino
    /// </summary>
    public int MesaDestino { get; set; }

    /// <summary>
    /// Lista de productos seleccionados para mover
    /// </summary>
    public List<PedidoDTO> Productos { get; set; } = null!;
}
