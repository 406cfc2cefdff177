/*
 * One element of the PedidoDTO lists held by PedidoRequest, FacturaDTO and
 * AjustesPreciosRequestDTO: codes, Cantidad, prices, grouping fields and flags, with no behavior.
 */
namespace RenviRix.Models.DTOs
{
    public class PedidoDTO
    {
        /// <summary>
        /// NrTienda defaults to 1 and Tipo to "P", so a line built without setting them still
        /// carries those values.
        /// </summary>
        public int NrTienda { get; set; } = 1;

        public int NrMesa { get; set; }

        public string Nombre { get; set; } = string.Empty;

        public string Tipo { get; set; } = "P";

        /// <summary>
        /// Declared double, matching ProductoDTO.Codigo, so a product code copies across without a
        /// cast.
        /// </summary>
        public double CodigoProducto { get; set; }

        public double Cantidad { get; set; }

        public double PrecioUnitario { get; set; }

        /// <summary>
        /// Stored, not computed: nothing here derives it from Cantidad times PrecioUnitario, so
        /// with Cantidad 2 and PrecioUnitario 1.5, ImporteLinea stays 0 until it is assigned 3.
        /// </summary>
        public double ImporteLinea { get; set; }

        public int Camarero { get; set; }

        public int Linea { get; set; }

        public int Tamano { get; set; }

        public int PrecioNivel { get; set; }

        public int TipMenu { get; set; }

        public double CodigoMenuPadre { get; set; }

        /// <summary>
        /// Declared int here but short in ProductoDTO, so copying from the DTO widens implicitly.
        /// </summary>
        public int Peso { get; set; }

        public short TipoIVA { get; set; }

        public short LimiteDia { get; set; }

        public int Grupo { get; set; }

        public short GrupoCocina { get; set; }

        public int GrupoAsociado { get; set; }

        public bool EsAsociado { get; set; }

        public double Articulo2 { get; set; }

        public short NoImprimirFactura { get; set; }

        public string Cocina { get; set; } = "0000000000";

        public double PrecioReal { get; set; }

        public short ProductoInvitado { get; set; }

        public double Descuento { get; set; }

        public bool LineaNegativa { get; set; }

        public int LineaOriginal { get; set; }

        public bool ReemplazoPendiente { get; set; }

        public string TipoDevolucion { get; set; } = string.Empty;

        public string MotivoAnulacion { get; set; } = string.Empty;

        public bool Servido { get; set; }

        public short Separa { get; set; }

        public bool PuedeSerAsociado { get; set; }

        public double Propina { get; set; }

        public short EsperaCocina { get; set; }
    }
}
