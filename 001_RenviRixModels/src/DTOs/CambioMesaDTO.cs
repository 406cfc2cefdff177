/*
 * Carries MesaOrigen, MesaDestino, Camarero and two flags; localyTpv is lower-cased, unlike
 * sibling DTOs, and starts null.
 */
namespace RenviRix.Models.DTOs
{
    public class CambioMesaDTO
    {
        public int MesaDestino { get; set; }

        public int MesaOrigen { get; set; }

        public LocalyTpvDTO localyTpv { get; set; }

        public int Camarero { get; set; }

        public bool TieneVeriFactu { get; set; }

        public bool TieneMonitor { get; set; }
    }
}
