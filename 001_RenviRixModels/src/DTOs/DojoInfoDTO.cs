namespace RenviRix.Models.DTOs;

/// <summary>
/// Información de configuración Dojo para procesamiento de pagos con tarjeta
/// </summary>
public class DojoInfoDTO
{
    /// <summary>
    /// Indica si Dojo está activo y configurado
    /// </summary>
    public bool DojoActivo { get; set; }
    
    /// <summary>
    /// Clave de la tarjeta Dojo configurada
    /// </summary>
    public int ClaveTarjeta { get; set; }
    
    /// <summary>
    /// Nombre descriptivo de la tarjeta
    /// </summary>
    public string NombreTarjeta { get; set; } = "";
    
    /// <summary>
    /// Ruta completa de la aplicación Dojo
    /// </summary>
    public string AppDojo { get; set; } = "";
}
