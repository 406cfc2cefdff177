/*
 * Settable data holder with no behavior. Most strings start as string.Empty, but Cocina starts
 * with a fixed non-empty value. The two DateTime? and two TimeSpan? properties start as null, and
 * numbers start at zero. Nothing here keeps Importe, Unidad, Precio or the tax fields consistent
 * with each other, so any such rule belongs to the code that fills an instance.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class FacturaModel
    {
        /// <summary>
        /// NrTick, NrTickAnul, NroTickDto and NroPedidoOnLine are doubles. Whole values are exact
        /// only up to 9,007,199,254,740,992; above that, neighbouring integers collapse into the
        /// same stored value.
        /// </summary>
        public double NrTick { get; set; }
        public int NrMesa { get; set; }
        public DateTime? Fecha { get; set; }
        public string NrSerie { get; set; } = string.Empty;
        public int Cajero { get; set; }
        public string Tipo { get; set; } = string.Empty;
        /// <summary>
        /// Hora and HoraCobro are TimeSpan? values held apart from Fecha. Combining either with a
        /// date needs both it and Fecha to have values.
        /// </summary>
        public TimeSpan? Hora { get; set; }
        public TimeSpan? HoraCobro { get; set; }
        public double Articulo { get; set; }
        public double Articulo2 { get; set; }
        public double Unidad { get; set; }
        public double Precio { get; set; }
        public double Importe { get; set; }
        public double Descuento { get; set; }
        public int Cobro { get; set; }
        public string TipCab { get; set; } = string.Empty;
        public short Entrega { get; set; }
        public int Departamento { get; set; }
        public int Cliente { get; set; }
        public int NrLinea { get; set; }
        public string TICTPR { get; set; } = string.Empty;
        public short Cerrado { get; set; }
        public int TipoIva { get; set; }
        public double ImporteIva { get; set; }
        public int TipoPrecio { get; set; }
        public double Peso { get; set; }
        public string Linea { get; set; } = string.Empty;
        public short Marcado { get; set; }
        public DateTime? FecRecogida { get; set; }
        public int NrArqueo { get; set; }
        public int NrFamilia { get; set; }
        public double ToFamilia { get; set; }
        /// <summary>
        /// Cocina starts as ten '0' characters rather than empty, the same starting value as
        /// LineaMesaModel.Cocina. A new instance therefore already holds a ten-character string
        /// here.
        /// </summary>
        public string Cocina { get; set; } = "0000000000";
        public double ValorCambio { get; set; }
        public int NumeroP { get; set; }
        public double ImporteRecargo { get; set; }
        public int Facturado { get; set; }
        public int PasadoGo { get; set; }
        public int Cocina1 { get; set; }
        public double Entregado { get; set; }
        public double Cambio { get; set; }
        public int NrTienda { get; set; }
        public int NrTPV { get; set; }
        public short Reeditado { get; set; }
        public string NrSerieAnul { get; set; } = string.Empty;
        public double NrTickAnul { get; set; }
        public double NroTickDto { get; set; }
        public int Persona { get; set; }
        public int TamaVenta { get; set; }
        public string TipoMesa { get; set; } = string.Empty;
        public double UndEspera { get; set; }
        /// <summary>
        /// Idioma is an int here but a byte in MesaModel. An unchecked cast of 300 into that byte
        /// stores 44.
        /// </summary>
        public int Idioma { get; set; }
        public int Comensales { get; set; }
        public int NrSalon { get; set; }
        public double Propina { get; set; }
        public int TipMenu { get; set; }
        public double CodMenu { get; set; }
        public string IdVF { get; set; } = string.Empty;
        public string QrVF { get; set; } = string.Empty;
        public int PedidoCocina { get; set; }
        public double NroPedidoOnLine { get; set; }

        public short TicAbo { get; set; }
    }
}
