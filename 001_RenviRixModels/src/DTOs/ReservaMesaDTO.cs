/*
 * A flat record of one reserva line for an NrTienda, NrMesa and Salon, with Personas, Anticipo,
 * Articulo and free-text fields.
 */
using System;

namespace RenviRix.Models.DTOs
{
    public class ReservaMesaDTO
    {
        public int NrLinea { get; set; }

        public int NrTienda { get; set; }

        public int NrMesa { get; set; }

        public int Salon { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset Fecha holds DateTime.MinValue rather than null;
        /// Apertura is a separate string.
        /// </summary>
        public DateTime Fecha { get; set; }

        public string Apertura { get; set; } = string.Empty;

        public int Personas { get; set; }

        public double Anticipo { get; set; }

        public double Articulo { get; set; }

        public string ClienteManual { get; set; } = string.Empty;

        public string ServicioManual { get; set; } = string.Empty;

        public string Observaciones { get; set; } = string.Empty;
    }
}
