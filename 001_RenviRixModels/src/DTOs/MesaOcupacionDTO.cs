using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Parámetros para consultar el estado de ocupación de una mesa
/// </summary>
public class MesaOcupacionDTO
{
    /// <summary>
    /// Starts as a new instance, so a request built without it still holds a non-null value.
    /// </summary>
    public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();
    public int NrMesa { get; set; }
}
