namespace RenviRix.Models.DTOs;

/// <summary>
/// Parámetros para obtener la lista de mesas disponibles en un local
/// </summary>
public class ObtenerMesasRequest
{
    /// <summary>
    /// Only plain identifiers are held here. SoloSalones narrows the result to salons.
    /// </summary>
    public int Local { get; set; }
    public int NrTPV { get; set; }
    public bool SoloSalones { get; set; }
}
