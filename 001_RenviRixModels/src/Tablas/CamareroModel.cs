/*
 * Holds one set of values as public get/set properties with no methods, so each value is whatever
 * a caller last assigned. Every string starts as string.Empty, numbers and flags start at zero or
 * false, and FechaAlta starts as null. A string only becomes null if a caller assigns null to it.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class CamareroModel
    {
        /// <summary>
        /// Cajero is an int, matching FacturaModel.Cajero but not LineaMesaModel.Cajero, which is a
        /// short. Copying a value from here into that field needs an explicit cast, and values
        /// above 32767 wrap.
        /// </summary>
        public int Cajero { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public int NrOperacion { get; set; }
        public double PtOperacion { get; set; }
        public int NrOperacionEf { get; set; }
        public double PtOperacionEf { get; set; }
        public int NrOperacionDv { get; set; }
        public double PtOperacionDv { get; set; }
        public string Boton { get; set; } = string.Empty;
        public int NrOperacionPd { get; set; }
        public double PtOperacionPd { get; set; }
        public int NrCajon { get; set; }
        public string PPaso { get; set; } = string.Empty;
        public int Estado { get; set; }
        public double Comision { get; set; }
        public string Permisos { get; set; } = string.Empty;
        public string ClaTarjeta { get; set; } = string.Empty;
        public int CODTienda { get; set; }
        public string Imagen { get; set; } = string.Empty;
        public string EMail { get; set; } = string.Empty;
        /// <summary>
        /// Seguridad is a byte, so it holds only 0 to 255. An unchecked cast of an int 300 into it
        /// stores 44.
        /// </summary>
        public byte Seguridad { get; set; }
        public int Huella { get; set; }
        public string NrTpv { get; set; } = string.Empty;
        public DateTime? FechaAlta { get; set; }
        public double Cambio { get; set; }
        public short TiPrecio { get; set; }
        public string NAfiliacion { get; set; } = string.Empty;
        public bool Marcado { get; set; }
        public string PPaso2 { get; set; } = string.Empty;
        public string Llave { get; set; } = string.Empty;
        public string FotoCajero { get; set; } = string.Empty;
        public string Maquinas { get; set; } = string.Empty;
        public bool PasadoTpv { get; set; }
        public double ColLetra { get; set; }
        public string Dni { get; set; } = string.Empty;
    }
}
