/*
 * The result shape paired with OcuparMesaConReservaDTO: three bool flags plus reserva detail
 * fields, all starting false, zero or empty.
 */
namespace RenviRix.Models.DTOs
{
    public class OcuparMesaConReservaResultadoDTO
    {
        public bool MesaOcupada {  get; set; } 

        public bool TeniaReserva { get; set; } 

        public bool ReservaEliminada { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from a line number of 0.
        /// </summary>
        public int? NrLineaReserva { get; set; }

        public int ComensalesReserva { get; set; }

        public double AnticipoReserva { get; set; }

        public double ArticuloReserva { get; set; }

        public double CodigoClienteReserva {  get; set; }

        public string ClienteManualReserva { get; set; } = string.Empty;

        public string ServicioManualReserva { get; set; } = string.Empty;

        public string ObservacionesReserva { get; set; } = string.Empty;

    }
}
