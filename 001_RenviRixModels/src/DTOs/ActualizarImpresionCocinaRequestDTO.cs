/*
 * Holds a Local and NrTPV pair plus a Cadena string that starts empty.
 */
namespace RenviRix.Models.DTOs
{
    public class ActualizarImpresionCocinaRequestDTO
    {
        public int Local { get; set; }
        public int NrTPV { get; set; }
        public string Cadena { get; set; } = "";
    }
}
