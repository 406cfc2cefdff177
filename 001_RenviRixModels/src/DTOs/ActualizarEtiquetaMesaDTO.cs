/*
 * Groups a LocalyTpvDTO, a double NrMesa and an Etiqueta string; LocalyTpv starts null.
 */
using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs
{
    public class ActualizarEtiquetaMesaDTO
    {
        public LocalyTpvDTO LocalyTpv { get; set; }

        public double NrMesa { get; set; }

        public string Etiqueta { get; set; } = string.Empty;
    }
}
