/*
 * Describes one order line for the kitchen monitor: product, quantity and prices, table, order and
 * terminal numbers, kitchen routing, status and display names. Numbers and flags start at zero or
 * false. Strings start empty, except Tipo and Cocina, which have their own defaults.
 */
namespace RenviRix.Models.DTOs;

public class MonitorCocinaDTO
{
    public string Nombre { get; set; } = string.Empty;
    public string Tipo { get; set; } = "P"; // Tipo de línea: "P" = Producto
    public double CodigoProducto { get; set; }
    public double Cantidad { get; set; }
    public double PrecioUnitario { get; set; }
    public double ImporteLinea { get; set; }
    public int Linea { get; set; }
    public int PrecioNivel { get; set; }
    public double CodigoMenuPadre { get; set; }
    public int Peso { get; set; }
    public short LimiteDia { get; set; }
    public int Grupo { get; set; }
    public int GrupoAsociado { get; set; }
    public bool EsAsociado { get; set; }
    public double PrecioReal { get; set; }
    public int NrMesa { get; set; }
    public short TipoIVA { get; set; }
    public double Articulo2 { get; set; }
    public int Camarero { get; set; }
    public int Tamaño { get; set; }
    public short GrupoCocina { get; set; }
    public short NoImprimirFactura { get; set; }
    public short ProductoInvitado { get; set; }
    public double Descuento { get; set; }
    public bool LineaNegativa { get; set; }
    public int LineaOriginal { get; set; }
    public bool ReemplazoPendiente { get; set; }
    public bool Servido { get; set; }
    public short Separa { get; set; }
    public bool PuedeSerAsociado { get; set; }
    public double Propina { get; set; }
    public int NrPedido { get; set; }
    public int NrComensales { get; set; }
    /// <summary>
    /// Defaults to 1, so a line built without setting it belongs to store 1. NrTPV below does the
    /// same for terminal 1.
    /// </summary>
    public int NrTienda { get; set; } = 1; // Número de tienda
    public int NrTPV { get; set; } = 1; // Número de terminal punto de venta
    /// <summary>
    /// One character per kitchen, ten in all, every position '0' by default. The setter accepts any
    /// string, so the ten-character length holds only while callers keep it.
    /// </summary>
    public string Cocina { get; set; } = "0000000000"; // Campo de 10 caracteres para 10 cocinas, por defecto todo a '0'
    public string TipoDevolucion { get; set; } = string.Empty;
    /// <summary>
    /// Hora and Fecha stay plain strings; their formats are a convention that nothing here parses
    /// or checks.
    /// </summary>
    public string Hora { get; set; } = string.Empty; // Formato HH:mm:ss
    public string Fecha { get; set; } = string.Empty; // Formato YYYY-MM-DD
    public string Estado { get; set; } = string.Empty;
    /// <summary>
    /// Holds the value Estado had before an update, so the old and new status can be compared.
    /// </summary>
    public string EstadoOriginal { get; set; } = string.Empty; // Estado de la línea antes de actualizar
    public string NombreCajero { get; set; } = string.Empty;
    public string NombreGrupo { get; set; } = string.Empty;
}
