using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Parámetros para enviar un mensaje de texto libre a la cocina
/// (sin datos de mesa ni artículos).
/// </summary>
public class MensajeCocinaDTO
{
    /// <summary>
    /// Identificador del local y TPV que realiza la petición
    /// </summary>
    public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();

    /// <summary>
    /// Mensaje libre para la cocina
    /// </summary>
    public string Mensaje { get; set; } = string.Empty;

    /// <summary>
    /// Clave del Cajero
    /// </summary>
    public int Cajero { get; set; }
}
