/*
 * Settable holder with no logic. Strings start as string.Empty, Hora and FechaDia start as null,
 * and every number or flag starts at zero or false. A new instance therefore reads as blank until
 * a caller assigns values.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class MesaModel
    {
        public int NrTienda { get; set; }
        public int NrMesa { get; set; }
        public string Estado { get; set; } = string.Empty;
        /// <summary>
        /// Idioma is a byte, so it holds only 0 to 255, while FacturaModel.Idioma is an int.
        /// </summary>
        public byte Idioma { get; set; }
        public string TipoMesa { get; set; } = string.Empty;
        public short Cubiertos { get; set; }
        public double Importe { get; set; }
        public string Etiqueta { get; set; } = string.Empty;
        public string Sillas { get; set; } = string.Empty;
        public int NrFactura { get; set; }
        public int Impresa { get; set; }
        /// <summary>
        /// Camarero is a short and NrCamarero is an int, so they cover different ranges. A value
        /// above 32767 fits only in NrCamarero.
        /// </summary>
        public short Camarero { get; set; }
        public TimeSpan? Hora { get; set; }
        public int RegistroLinea { get; set; }
        public int Separacion { get; set; }
        /// <summary>
        /// Cliente is a double, as in ClienteModel, while NrCliente is an int. Casting Cliente to
        /// int truncates, so 7.5 becomes 7.
        /// </summary>
        public double Cliente { get; set; }
        public DateTime? FechaDia { get; set; }
        public int UltimaLinea { get; set; }
        public string UltimoPedido { get; set; } = string.Empty;
        public double Descuento { get; set; }
        public short NrSalon { get; set; }
        public short MesTop { get; set; }
        public short MesLef { get; set; }
        public int Comensales { get; set; }
        public double ImporteIva { get; set; }
        public int Training { get; set; }
        public string Serie { get; set; } = string.Empty;
        public string PendConfirmar { get; set; } = string.Empty;
        public short NivPrecio { get; set; }
        public int ClaveUso { get; set; }
        public int NrReimp { get; set; }
        public int Incremento { get; set; }
        public int Enlace { get; set; }
        public int FacAnula { get; set; }
        public double Propina { get; set; }
        /// <summary>
        /// Articulo2 is an int here, while FacturaModel and LineaMesaModel hold it as a double.
        /// Copying into this field needs an explicit cast that drops fractions.
        /// </summary>
        public int Articulo2 { get; set; }
        public int ComoTicket { get; set; }
        public double PropinaSAP { get; set; }
        public double NrTarjeta { get; set; }
        public int NrCamarero { get; set; }
        public int NrCliente { get; set; }
        public int Marcado { get; set; }
        public int NTurno { get; set; }
        public int CBanco { get; set; }
        public int NoComensales { get; set; }
        public bool AvisoCli { get; set; }
        public bool FijaEtiqueta { get; set; }
        public string ClavePYC { get; set; } = string.Empty;
        public string IdReservaCM { get; set; } = string.Empty;
        public string UsRecever { get; set; } = string.Empty;
        public string TiRecever { get; set; } = string.Empty;
        public string IdZone { get; set; } = string.Empty;
        public string UuidDojo { get; set; } = string.Empty;
    }
}
