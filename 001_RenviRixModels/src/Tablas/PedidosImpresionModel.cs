/*
 * A flat row that puts pedido and line fields together: NrPedido and NrLinea sit beside Cajero,
 * Salon and NrCliente fields, with strings starting empty and numbers at zero.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class PedidosImpresionModel
    {
        public int NrTienda { get; set; }

        public int NrTPV { get; set; }

        /// <summary>
        /// Fecha is a nullable DateTime while Hora and HoraEntrega are strings, so combining them
        /// needs parsing.
        /// </summary>
        public DateTime? Fecha { get; set; }

        public string Hora { get; set; } = string.Empty;

        public int NrPedido { get; set; }

        public int NrMesa { get; set; }

        public int Cajero { get; set; }

        public string Estado { get; set; } = string.Empty;

        public int NrLinea { get; set; }

        public string Etiqueta { get; set; } = string.Empty;

        public double Codigo { get; set; }

        public string Salon { get; set; } = string.Empty;

        public double Unidades { get; set; }

        public string NombreCajero { get; set; } = string.Empty;

        public short Grupo { get; set; }

        public short GrupoCocina { get; set; }

        public string Dispositivos { get; set; } = string.Empty;

        /// <summary>
        /// Declared double here but int in PedidoDTO, so copying to the DTO needs an explicit cast
        /// that truncates, e.g. 0.75 becomes 0.
        /// </summary>
        public double Peso { get; set; }

        public double CodMenu { get; set; }

        public int Impreso { get; set; }

        /// <summary>
        /// Defaults to empty, whereas FacturaDTO.TipoLinea defaults to "F".
        /// </summary>
        public string TipoLinea { get; set; } = string.Empty;

        public string Nombre { get; set; } = string.Empty;

        public double NrArqueo { get; set; }

        /// <summary>
        /// NrArqueo, NrCliente and NrTick are double rather than int; NrCliente matches the double
        /// ClienteDTO.Cliente.
        /// </summary>
        public double NrCliente { get; set; }

        public string HoraEntrega { get; set; } = string.Empty;

        public string NotaCliente { get; set; } = string.Empty;

        public int NrComensales { get; set; }

        public int PedidoCocina { get; set; }

        public double NrTick { get; set; }

        public string ModoCobro { get; set; } = string.Empty;

        public int Repetido { get; set; }
    }
}
