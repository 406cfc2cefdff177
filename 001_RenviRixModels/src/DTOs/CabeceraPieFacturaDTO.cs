namespace RenviRix.Models.DTOs;

/// <summary>
/// Configuración de cabecera y pie de página para la impresión de facturas
/// </summary>
public class CabeceraPieFacturaDTO
{
    /// <summary>
    /// Líneas de cabecera de la factura (máximo 5 líneas)
    /// </summary>
    public string Cabecera1 { get; set; } = "";
    /// <summary>
    /// Header lines start empty rather than null, so unused lines need no null check before
    /// printing.
    /// </summary>
    public string Cabecera2 { get; set; } = "";
    public string Cabecera3 { get; set; } = "";
    public string Cabecera4 { get; set; } = "";
    public string Cabecera5 { get; set; } = "";
    
    /// <summary>
    /// Líneas de pie de página de la factura (máximo 12 líneas)
    /// </summary>
    public string Pie1 { get; set; } = "";
    /// <summary>
    /// Footer lines start empty like the header lines. TamañosPie below holds one size per footer
    /// line, twelve in all.
    /// </summary>
    public string Pie2 { get; set; } = "";
    public string Pie3 { get; set; } = "";
    public string Pie4 { get; set; } = "";
    public string Pie5 { get; set; } = "";
    public string Pie6 { get; set; } = "";
    public string Pie7 { get; set; } = "";
    public string Pie8 { get; set; } = "";
    public string Pie9 { get; set; } = "";
    public string Pie10 { get; set; } = "";
    public string Pie11 { get; set; } = "";
    public string Pie12 { get; set; } = "";
    
    /// <summary>
    /// Tamaño de impresión para cada línea de cabecera
    /// </summary>
    public int[] TamañosCabecera { get; set; } = new int[5];
    
    /// <summary>
    /// Tamaño de impresión para cada línea de pie
    /// </summary>
    public int[] TamañosPie { get; set; } = new int[12];
}
