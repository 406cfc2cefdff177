/*
 * Identifies a Local and NrTPV, both defaulting to 1; Identificador starts null.
 */
namespace RenviRix.Models.DTOs
{
    public class LocalyTpvDTO
    {
        public int Local { get; set; } = 1;

        public int NrTPV { get; set; } = 1;

        public string Identificador { get; set; }
    }
}
