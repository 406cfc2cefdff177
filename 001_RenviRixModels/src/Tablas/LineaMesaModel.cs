/*
 * Settable holder with no logic. Strings start as string.Empty, except Cocina, which starts as ten
 * '0' characters like FacturaModel.Cocina. Fecha starts as null.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class LineaMesaModel
    {
        public int NrTienda { get; set; }
        public int NrMesa { get; set; }
        public double Articulo1 { get; set; }
        public short Grupo { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public double Cantidad { get; set; }
        public double Precio { get; set; }
        public int Linea { get; set; }
        public int TipoIva { get; set; }
        public string Cocina { get; set; } = "0000000000";
        public int Cocina1 { get; set; }
        public string TipoLinea { get; set; } = string.Empty;
        public DateTime? Fecha { get; set; }
        public double Articulo2 { get; set; }
        public double Importe { get; set; }
        public double ImporteIva { get; set; }
        public short TipoPrecio { get; set; }
        public double Peso { get; set; }
        /// <summary>
        /// Cajero and Persona are shorts here but ints in FacturaModel. Copying from there needs
        /// explicit casts, and values above 32767 wrap.
        /// </summary>
        public short Cajero { get; set; }
        public short Persona { get; set; }
        public short Anulacion { get; set; }
        public int NuGrupoCocina { get; set; }
        public string Serie { get; set; } = string.Empty;
        /// <summary>
        /// NrTarjeta is a double, here and in MesaModel. Whole values are exact only up to
        /// 9,007,199,254,740,992.
        /// </summary>
        public double NrTarjeta { get; set; }
        public int TamaVenta { get; set; }
        public double UndEspera { get; set; }
        public double Descuento { get; set; }
        public int TipMenu { get; set; }
        public double CodMenu { get; set; }
        public int NumeroP { get; set; }
        public int GrupoAso { get; set; }
        public int ExtraAso { get; set; }
    }
}
