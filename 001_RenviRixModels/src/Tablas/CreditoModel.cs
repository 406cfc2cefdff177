/*
 * Holds one set of values as settable properties with no logic. The DateTime? and TimeSpan? fields
 * start as null, and the strings start as string.Empty.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class CreditoModel
    {
        public double NrTick { get; set; }
        /// <summary>
        /// NrMesa is a short here but an int in FacturaModel and MesaModel. An unchecked cast of
        /// 40000 into this field stores -25536.
        /// </summary>
        public short NrMesa { get; set; }
        public DateTime? Fecha { get; set; }
        public double Importe { get; set; }
        public string NrSerie { get; set; } = string.Empty;
        public int Cliente { get; set; }
        /// <summary>
        /// Hora is a TimeSpan? kept apart from Fecha. Building a single DateTime means
        /// Fecha.Value.Date plus Hora.Value, and that needs both to be non-null.
        /// </summary>
        public TimeSpan? Hora { get; set; }
        public DateTime? FecCobro { get; set; }
        public double ImpCobro { get; set; }
        public int NrTienda { get; set; }
        public int NrTPV { get; set; }
        public int NrArqueo { get; set; }
        public string Estado { get; set; } = string.Empty;
        public int Ahora { get; set; }
        public short CerradoCon { get; set; }
        public short CerradoCob { get; set; }
        public int NrArqueoCob { get; set; }
        public int NrTiendaCobro { get; set; }
        public int NrTPVCobro { get; set; }
        public string Concedido { get; set; } = string.Empty;
        public string Cobrado { get; set; } = string.Empty;
        public string TipoNFC { get; set; } = string.Empty;
        public int TipoCob { get; set; }
        public int ClaveCob { get; set; }
    }
}
