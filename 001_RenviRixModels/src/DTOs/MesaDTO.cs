/*
 * A flat property bag for a Mesa record holding identifiers, amounts, reserva fields and labels;
 * no member is derived from another.
 */
namespace RenviRix.Models.DTOs
{
    public class MesaDTO
    {
        public int NrTienda { get; set; }

        public int NrMesa { get; set; }

        /// <summary>
        /// Hora and FechaDia are strings rather than DateTime, so their format depends on whoever
        /// fills them.
        /// </summary>
        public string Hora { get; set; } = string.Empty;

        public string FechaDia { get; set; } = string.Empty;

        public short Cubiertos { get; set; }

        public string Etiqueta { get; set; } = string.Empty;

        public double Importe { get; set; }

        public double ImporteIva { get; set; }

        public int NrFactura { get; set; }

        public int Impresa { get; set; }

        public short Camarero { get; set; }

        /// <summary>
        /// Cliente and ClienteFijo are nullable double, unlike ClienteDTO.Cliente, so assigning one
        /// to a plain double needs a null check or an explicit cast.
        /// </summary>
        public double? Cliente { get; set; }

        public string ClavePYC { get; set; } = string.Empty;

        public string TextoReserva { get; set; } = string.Empty;

        public short NivPrecio { get; set; }

        public short NrSalon { get; set; }

        public int MesTop { get; set; }

        public int MesLef { get; set; }

        public double? ClienteFijo { get; set; }

        public double Incremento { get; set; }

        public short FijaEtiqueta { get; set; }

        public int Articulo2 { get; set; }

        public bool TieneReservaHoy { get; set; }

        /// <summary>
        /// Nullable, like PersonasReserva here and OcuparMesaConReservaDTO.NrLineaReserva, so null
        /// stays distinct from zero.
        /// </summary>
        public int? NrLineaReserva { get; set; }

        /// <summary>
        /// A separate property from TextoReserva; nothing here links the two.
        /// </summary>
        public string TextoReservas { get; set; } = string.Empty;

        public int? PersonasReserva { get; set; }
    }
}
