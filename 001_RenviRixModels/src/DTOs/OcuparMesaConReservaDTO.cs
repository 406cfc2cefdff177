/*
 * Carries NrMesa, an initialized LocalyTpv, a ConfirmarReserva flag and a nullable NrLineaReserva.
 */
namespace RenviRix.Models.DTOs
{
    public class OcuparMesaConReservaDTO
    {
        public int NrMesa { get; set; }

        public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();

        public bool ConfirmarReserva { get; set; }

        public int? NrLineaReserva { get; set; }
    }
}
