/*
 * Holds amounts, flags and a PedidoDTO Lineas list together with a LocalyTpv identity; unlike
 * several sibling DTOs, LocalyTpv and Lineas are initialized, so neither starts null.
 */
using System.Collections.Generic;

namespace RenviRix.Models.DTOs
{
    public class FacturaDTO
    {
        public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();

        public int NrMesa { get; set; }

        public int Camarero { get; set; }

        public double ImporteFactura { get; set; }

        public double CambioFactura { get; set; }

        public short TipoCobro { get; set; }

        public string NombreCobro { get; set; } = "CAJA";

        public double Entregado { get; set; }

        public int ClaveTarjeta { get; set; }

        public double Cliente { get; set; }

        public bool RepetirFactura { get; set; }

        public int NrFactura { get; set; }

        public bool ImpresoraBT { get; set; }

        public int ImpresoraFactura { get; set; } = 1;

        public bool EsDivisionMesa { get; set; }

        public bool EsDojo { get; set; }

        /// <summary>
        /// Nullable but initialized to 0, so it is null only when a caller assigns null.
        /// </summary>
        public double? Propina { get; set; } = 0;

        public bool ImprimirTextoRecibo { get; set; } = false;

        public string TextoReciboDojo { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to "F", whereas PedidosImpresionModel.TipoLinea defaults to empty.
        /// </summary>
        public string TipoLinea { get; set; } = "F";

        public bool TieneMonitor { get; set; }

        public bool TieneVerifactu { get; set; }

        /// <summary>
        /// These three nullable members start null, so null rather than zero or empty marks a value
        /// that was never set.
        /// </summary>
        public int? NrFacturaPreasignada { get; set; }

        public string? SeriePreasignada { get; set; }

        public int? MesaFicticiaVF { get; set; }

        public bool ActivadoImprimirProforma { get; set; }

        public List<PedidoDTO> Lineas { get; set; } = new List<PedidoDTO>();
    }
}
