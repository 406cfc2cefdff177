using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Parámetros para recuperar los datos del último pedido registrado en una mesa.
/// </summary>
public class UltimoPedidoRequestDTO
{
    /// <summary>
    /// Starts as a new instance, so it is never null on a fresh request.
    /// </summary>
    public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();
    public int NrMesa { get; set; }
}
