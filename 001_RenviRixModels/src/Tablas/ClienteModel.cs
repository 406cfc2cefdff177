/*
 * Carries one set of values as public properties with no logic, so any validation or derived value
 * has to come from the caller. Strings start as string.Empty. The three DateTime? fields,
 * FechaUltVenta, FNacimiento and VtoTarjeta, start as null. Code reading them must check HasValue
 * before using Value, because Value throws InvalidOperationException when empty.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class ClienteModel
    {
        /// <summary>
        /// Cliente is a double, while CreditoModel.Cliente and FacturaModel.Cliente are ints.
        /// Moving a value across needs an explicit cast that drops any fraction, so 12.9 becomes
        /// 12. Whole numbers stay exact in a double only up to 9,007,199,254,740,992.
        /// </summary>
        public double Cliente { get; set; }
        public string Dni { get; set; } = string.Empty;
        public string Nombre { get; set; } = string.Empty;
        public string Domicilio { get; set; } = string.Empty;
        public string Poblacion { get; set; } = string.Empty;
        public string Provincia { get; set; } = string.Empty;
        /// <summary>
        /// CodPostal is an int, so leading zeros are not kept: the text 08001 passed through
        /// int.Parse is stored as 8001.
        /// </summary>
        public int CodPostal { get; set; }
        public string Telefono { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public double Descuento1 { get; set; }
        public double Descuento2 { get; set; }
        public int Tipo { get; set; }
        public double Riesgo { get; set; }
        public DateTime? FechaUltVenta { get; set; }
        public string RecEquiv { get; set; } = string.Empty;
        public string Cuenta { get; set; } = string.Empty;
        public string FormaPago { get; set; } = string.Empty;
        public double AcCompMes { get; set; }
        public double AcCompAo { get; set; }
        public string Responsable { get; set; } = string.Empty;
        public string Notas { get; set; } = string.Empty;
        public DateTime? FNacimiento { get; set; }
        public int NrTarjeta { get; set; }
        public DateTime? VtoTarjeta { get; set; }
        public string ClavePago { get; set; } = string.Empty;
        public double UltFactura { get; set; }
        public double Contado { get; set; }
        public string EMail { get; set; } = string.Empty;
        public bool Noticias { get; set; }
        public string Domicilio1 { get; set; } = string.Empty;
        public bool FacDivisa { get; set; }
        public string Estado { get; set; } = string.Empty;
        public double PuPendientes { get; set; }
        public bool Desactiva_Impuestos { get; set; }
        /// <summary>
        /// NivPrecio is an int here but a short in MesaModel. Copying it there needs an explicit
        /// cast, and an unchecked cast of 40000 stores -25536.
        /// </summary>
        public int NivPrecio { get; set; }
        public string Zip { get; set; } = string.Empty;
        public string Pais { get; set; } = string.Empty;
        public string Imagen { get; set; } = string.Empty;
        public bool Actualiza { get; set; }
        public string UltPedido { get; set; } = string.Empty;
        public string Sexo { get; set; } = string.Empty;
        public string ECivil { get; set; } = string.Empty;
        public string Maquinas { get; set; } = string.Empty;
        public int Pasado { get; set; }
        public int Hijos { get; set; }
        public string UsRecever { get; set; } = string.Empty;
        public string Apellido1 { get; set; } = string.Empty;
        public string Apellido2 { get; set; } = string.Empty;
        public double PasadoWOO { get; set; }
        public bool CambioWOO { get; set; }
        public bool PasadoTpv { get; set; }
        public bool Transferencia { get; set; }
        public bool TipoCliente { get; set; }
    }
}
