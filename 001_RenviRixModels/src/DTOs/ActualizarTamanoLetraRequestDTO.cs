/*
 * Holds a Local and NrTPV pair plus an int TamanoLetra, all starting at zero.
 */
namespace RenviRix.Models.DTOs
{
    public class ActualizarTamanoLetraRequestDTO
    {
        public int Local { get; set; }
        public int NrTPV { get; set; }
        public int TamanoLetra { get; set; }
    }
}
