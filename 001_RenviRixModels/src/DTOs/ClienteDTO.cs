/*
 * A mutable property bag with no behavior; strings start empty and numbers start at zero.
 */
namespace RenviRix.Models.DTOs
{
    public class ClienteDTO
    {
        /// <summary>
        /// Declared double, like FacturaDTO.Cliente, and it assigns implicitly to the nullable
        /// MesaDTO.Cliente.
        /// </summary>
        public double Cliente { get; set; }

        public string Dni { get; set; } = string.Empty;

        public string Nombre { get; set; } = string.Empty;

        public string Domicilio { get; set; } = string.Empty;

        public string Poblacion { get; set; } = string.Empty;

        public string Provincia { get; set; } = string.Empty;

        public string Telefono { get; set; } = string.Empty;

        /// <summary>
        /// Held as an int, so a code written with a leading zero, such as 08001, is stored as 8001.
        /// </summary>
        public int CodPostal { get; set; }

        public short NivPrecio { get; set; }

        public double Descuento { get; set; }
    }
}
