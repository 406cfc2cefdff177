using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Representa los datos necesarios para procesar una devolución en el sistema.
/// </summary>
public class DevolucionRequestDTO
{
    /// <summary>
    /// Both members start as new instances, so a fresh request never holds null parts.
    /// </summary>
    public PedidoDTO Pedido { get; set; } = new();
    public LocalyTpvDTO LocalyTpv { get; set; } = new();
}
