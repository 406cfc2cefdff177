/*
 * A flat product description with Precio to Precio3, three Activa and PrecioP groups, Tama0 to
 * Tama3 strings and a nested MenuDTO list; it has no behavior.
 */
using System.Collections.Generic;

namespace RenviRix.Models.DTOs
{
    public class ProductoDTO
    {
        public double Codigo { get; set; }

        public string Tipo { get; set; } = string.Empty;

        public string Nombre { get; set; } = string.Empty;

        public short Grupo { get; set; }

        public short Grupo2 { get; set; }

        public double Precio { get; set; }

        public double Precio1 { get; set; }

        public double Precio2 { get; set; }

        public double Precio3 { get; set; }

        public bool Activa0 { get; set; }

        public bool Activa1 { get; set; }

        public double PrecioP1 { get; set; }

        public double PrecioP11 { get; set; }

        public double PrecioP12 { get; set; }

        public double PrecioP13 { get; set; }

        public bool Activa2 { get; set; }

        public double PrecioP2 { get; set; }

        public double PrecioP21 { get; set; }

        public double PrecioP22 { get; set; }

        public double PrecioP23 { get; set; }

        public bool Activa3 { get; set; }

        public double PrecioP3 { get; set; }

        public double PrecioP31 { get; set; }

        public double PrecioP32 { get; set; }

        public double PrecioP33 { get; set; }

        public string Boton { get; set; } = string.Empty;

        public string Imagen { get; set; } = string.Empty;

        public int MaximoProductos { get; set; }

        public string Tama0 { get; set; } = string.Empty;

        public string Tama1 { get; set; } = string.Empty;

        public string Tama2 { get; set; } = string.Empty;

        public string Tama3 { get; set; } = string.Empty;

        public short Peso { get; set; }

        public short DetallaMenuFactura { get; set; }

        public short PVPManual { get; set; }

        public short LimiteDia { get; set; }

        /// <summary>
        /// Declared int here but double in ProductoModel, so copying from the model needs an
        /// explicit cast that truncates, e.g. 2.7 becomes 2.
        /// </summary>
        public int UndLimite { get; set; }

        public int GrupoAsociado { get; set; }

        /// <summary>
        /// Declared short here but byte in ProductoModel; byte widens to short implicitly, and the
        /// reverse needs a cast.
        /// </summary>
        public short IvaVenta { get; set; }

        public short GrupoCocina { get; set; }

        public short NoImprimirFactura { get; set; }

        public string Enlazar { get; set; } = "U";

        public string FotoPlato { get; set; } = string.Empty;

        /// <summary>
        /// NoSuma and Bolsa are short here but bool in ProductoModel, and C# allows no cast between
        /// bool and short, so copying needs a conditional such as b ? (short)1 : (short)0 or
        /// Convert.ToInt16.
        /// </summary>
        public short NoSuma { get; set; }

        public short Bolsa { get; set; }

        /// <summary>
        /// Defaults to seven '0' characters, whereas ProductoModel.OculDias defaults to empty, so a
        /// value copied from the model may be blank rather than zeros.
        /// </summary>
        public string OculDias { get; set; } = "0000000";

        public short EsperaCocina { get; set; }

        public string Cocina { get; set; } = "0000000000";

        /// <summary>
        /// Defaults to fifteen '0' characters, whereas ProductoModel.Alergenos defaults to empty.
        /// </summary>
        public string Alergenos { get; set; } = "000000000000000";

        /// <summary>
        /// Starts as an empty list, so a product with no menu entries has zero items instead of
        /// null.
        /// </summary>
        public List<MenuDTO> Menus { get; set; } = new List<MenuDTO>();
    }
}
