/*
 * A property bag with no behavior: every string starts empty rather than null and every number
 * starts at zero.
 */
namespace RenviRix.Models.DTOs
{
    public class CamareroDTO
    {
        public int Cajero { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Boton { get; set; } = string.Empty;
        public int Huella { get; set; }
        /// <summary>
        /// Declared short, the same type as NivPrecio in ClienteDTO, MesaDTO and SalonDTO, so
        /// values copy across without a cast.
        /// </summary>
        public short NivPrecio { get; set; }

        public string Permisos { get; set; } = string.Empty;

        public string FotoCajero { get; set; } = string.Empty;
    }

}
