/*
 * Holds Clave, Descripcion, a short Propina, and a Tipo that defaults to "T".
 */
namespace RenviRix.Models.DTOs
{
    public class TarjetaDTO
    {
        public int Clave { get; set; }

        public string Tipo { get; set; } = "T";

        public string Descripcion { get; set; } = string.Empty;

        public short Propina { get; set; }
    }
}
