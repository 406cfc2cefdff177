/*
 * Carries a table's date, time of day and two amounts, Importe and ImporteIva.
 */
using System;

namespace RenviRix.Models.DTOs
{
    public class MesaEstadoDTO
    {
        public DateTime FechaDia { get; set; }
        public TimeSpan Hora { get; set; }
        public double Importe { get; set; }
        public double ImporteIva { get; set; }
    }
}
