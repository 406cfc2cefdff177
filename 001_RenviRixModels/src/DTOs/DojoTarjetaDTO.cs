namespace RenviRix.Models.DTOs;

/// <summary>
/// Información de tarjetas Dojo disponibles para pagos con tarjeta
/// </summary>
public class DojoTarjetaDTO
{
    /// <summary>
    /// Clave única de la tarjeta
    /// </summary>
    public int Clave { get; set; }
    
    /// <summary>
    /// Descripción de la tarjeta (nombre del tipo de pago)
    /// </summary>
    public string Descripcion { get; set; } = "";
}
