/*
 * A wider Salon record than SalonDTO, holding ImpControl and SinoniControl strings, sizes, minute
 * and time limits, and flags; strings start empty, numbers at zero and bools false.
 */
namespace RenviRix.Models.Tablas
{
    public class SalonModel
    {
        public int NrTienda { get; set; }

        /// <summary>
        /// Declared short here but int in SalonDTO, so copying to the DTO widens implicitly.
        /// </summary>
        public short NrSalon { get; set; }

        public string Nombre { get; set; } = string.Empty;

        public string Imagen { get; set; } = string.Empty;

        public int GifPropios { get; set; }

        public int Reduce { get; set; }

        public string ImpControl { get; set; } = string.Empty;

        /// <summary>
        /// Declared int here but short in SalonDTO.OcultoVenta, so copying to the DTO needs an
        /// explicit cast.
        /// </summary>
        public int OcultoVenta { get; set; }

        /// <summary>
        /// Declared short, the same type as SalonDTO.NivPrecio.
        /// </summary>
        public short NrPrecio { get; set; }

        /// <summary>
        /// An int here, whereas the Cocina members of ProductoModel, ProductoDTO, PedidoDTO and
        /// MenuDTO are strings of zeros.
        /// </summary>
        public int Cocina { get; set; }

        public int NoIndiComen { get; set; }

        public string ImpControlII { get; set; } = string.Empty;

        public string SinoniControl { get; set; } = string.Empty;

        public string SinoniControlII { get; set; } = string.Empty;

        public int SalaBillar { get; set; }

        public short Minutos1ra { get; set; }

        public short Minutos2da { get; set; }

        public int Aforo { get; set; }

        public string Maquinas { get; set; } = string.Empty;

        public int Ancho { get; set; }

        public int Alto { get; set; }

        public bool PoneImporte { get; set; }

        public bool SinImagenTi { get; set; }

        public bool PasadoTpv { get; set; }

        public int TiempoMaximo { get; set; }

        public string IdZone { get; set; } = string.Empty;

        public string ImpControlIII { get; set; } = string.Empty;

        public string ImpControlVI { get; set; } = string.Empty;
    }
}
