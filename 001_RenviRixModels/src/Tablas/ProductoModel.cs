/*
 * A product record with many more columns than ProductoDTO: Dia and Mes counters, numbered price
 * families (Precio, NuPrecio, PrecioP, O2x1Pre), WOO fields and many strings. It only stores
 * values: every string except Cocina starts empty, numbers start at zero, and the four DateTime?
 * fields and StockReal start null.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class ProductoModel
    {
        public string Tipo { get; set; } = string.Empty;

        public double Codigo { get; set; }

        public string Nombre { get; set; } = string.Empty;

        public short Grupo { get; set; }

        /// <summary>
        /// SecuenEspecial, IvaVenta, IvaCompras, NuevoIVA and the three Fi fields are byte, so they
        /// hold 0 to 255 and assigning an int to them needs a cast.
        /// </summary>
        public byte SecuenEspecial { get; set; }

        public double PrecioCompra { get; set; }

        /// <summary>
        /// FechaUltCompra, FechaUltVenta, FecGrabaReal and FecGrabaIni are nullable, so an unset
        /// value is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? FechaUltCompra { get; set; }

        public string Ingles { get; set; } = string.Empty;

        public string Frances { get; set; } = string.Empty;

        public string Aleman { get; set; } = string.Empty;

        public string Catalan { get; set; } = string.Empty;

        public string Boton { get; set; } = string.Empty;

        /// <summary>
        /// Declared byte here but short in ProductoDTO; byte to short widens implicitly, while
        /// short to byte needs a cast that wraps out-of-range values, e.g. 300 becomes 44 in an
        /// unchecked context.
        /// </summary>
        public byte IvaVenta { get; set; }

        public double Precio { get; set; }

        public double Precio1 { get; set; }

        public double Precio2 { get; set; }

        public double Precio3 { get; set; }

        public double Proveedor { get; set; }

        public byte IvaCompras { get; set; }

        public double Stock { get; set; }

        public double UndCaja { get; set; }

        public double BajoMinimo { get; set; }

        public double StockMaximo { get; set; }

        public double PrecioMedio { get; set; }

        public DateTime? FechaUltVenta { get; set; }

        /// <summary>
        /// The Dia and Mes counters, and the second set suffixed 2, are independent doubles;
        /// nothing here rolls daily values into monthly ones.
        /// </summary>
        public double VentaUnidDia { get; set; }

        public double PesetaDia { get; set; }

        public double VentaUnidMes { get; set; }

        public double PesetaMes { get; set; }

        public double VentaUnidDia2 { get; set; }

        public double PesetaDia2 { get; set; }

        public double VentaUnidMes2 { get; set; }

        public double PesetaMes2 { get; set; }

        public bool Listar { get; set; }

        public double Tara { get; set; }

        public bool PasadoTpv { get; set; }

        public bool Filtrado { get; set; }

        public double InventarioDia { get; set; }

        public double InventarioMes { get; set; }

        public double RendimientoDia { get; set; }

        public double RendimientoMes { get; set; }

        public double SalidasDia { get; set; }

        public double SalidasMes { get; set; }

        public double DesperdDia { get; set; }

        public double DesperdMes { get; set; }

        public double ComprasDia { get; set; }

        public double ComprasMes { get; set; }

        /// <summary>
        /// The only nullable double in the class, so StockReal can be null while Stock is never
        /// null.
        /// </summary>
        public double? StockReal { get; set; }

        public short Grupo2 { get; set; }

        public short Grupo3 { get; set; }

        public DateTime? FecGrabaReal { get; set; }

        public bool Manual { get; set; }

        public DateTime? FecGrabaIni { get; set; }

        /// <summary>
        /// NoSuma, Bolsa and EsperaCocina are bool here but short in ProductoDTO; C# allows no cast
        /// between bool and short, so copying needs a conditional such as NoSuma ? (short)1 :
        /// (short)0.
        /// </summary>
        public bool NoSuma { get; set; }

        public bool O2x1Pre { get; set; }

        public bool O2x1Pre1 { get; set; }

        public bool O2x1Pre2 { get; set; }

        public bool O2x1Pre3 { get; set; }

        public short NivTodoIn { get; set; }

        public int Orden { get; set; }

        public bool GHabitual { get; set; }

        public bool Bolsa { get; set; }

        public double UnidadesBolsa { get; set; }

        /// <summary>
        /// Defaults to ten '0' characters, like ProductoDTO.Cocina, whereas Cocina2 defaults to
        /// empty.
        /// </summary>
        public string Cocina { get; set; } = "0000000000";

        public short GrupoCocina { get; set; }

        public double EAN { get; set; }

        public bool ITalon { get; set; }

        public string Imagen { get; set; } = string.Empty;

        public string BtnColor { get; set; } = string.Empty;

        public string TipoCompra { get; set; } = string.Empty;

        public string TipoInventario { get; set; } = string.Empty;

        public string Cocina2 { get; set; } = string.Empty;

        public bool Dosificador { get; set; }

        public bool EsperaCocina { get; set; }

        public string Codigo2 { get; set; } = string.Empty;

        public bool NoPedir { get; set; }

        public string TipoMaterial { get; set; } = string.Empty;

        public string UndMedida { get; set; } = string.Empty;

        /// <summary>
        /// LimiteDia is int and UndLimite is double here, but ProductoDTO declares them short and
        /// int, so copying to the DTO needs casts, e.g. UndLimite 2.7 truncates to 2.
        /// </summary>
        public int LimiteDia { get; set; }

        public double UndLimite { get; set; }

        public double StaLimite { get; set; }

        public bool LimiteSto { get; set; }

        public double NuPrecio { get; set; }

        public double NuPrecio1 { get; set; }

        public double NuPrecio2 { get; set; }

        public double NuPrecio3 { get; set; }

        public byte FiWISR { get; set; }

        public byte FiCSVa { get; set; }

        public byte FiCSUn { get; set; }

        /// <summary>
        /// The only float in the class; mixing it with the double fields promotes it to double,
        /// which exposes binary rounding, e.g. 0.1f reads as about 0.100000001.
        /// </summary>
        public float UltDto { get; set; }

        public bool Activa0 { get; set; }

        public bool Activa1 { get; set; }

        /// <summary>
        /// Porcion1 to Porcion3 have no counterpart in ProductoDTO, which keeps the Activa and
        /// PrecioP fields of each group but not these.
        /// </summary>
        public double Porcion1 { get; set; }

        public double PrecioP1 { get; set; }

        public double PrecioP11 { get; set; }

        public double PrecioP12 { get; set; }

        public double PrecioP13 { get; set; }

        public bool Activa2 { get; set; }

        public double Porcion2 { get; set; }

        public double PrecioP2 { get; set; }

        public double PrecioP21 { get; set; }

        public double PrecioP22 { get; set; }

        public double PrecioP23 { get; set; }

        public bool Activa3 { get; set; }

        public double Porcion3 { get; set; }

        public double PrecioP3 { get; set; }

        public double PrecioP31 { get; set; }

        public double PrecioP32 { get; set; }

        public double PrecioP33 { get; set; }

        public string Chef { get; set; } = string.Empty;

        public string GrupoPro { get; set; } = string.Empty;

        public string ClFiscal { get; set; } = string.Empty;

        public string RegimenSAP { get; set; } = string.Empty;

        public byte NuevoIVA { get; set; }

        public bool ActivaACoEle { get; set; }

        /// <summary>
        /// Defaults to empty, whereas ProductoDTO.OculDias defaults to seven '0' characters, so
        /// copying as-is can turn the zero string into an empty one.
        /// </summary>
        public string OculDias { get; set; } = string.Empty;

        public double PasadoWOO { get; set; }

        public bool CambioWOO { get; set; }

        public bool PublicadoWOO { get; set; }

        public bool Sugerencia { get; set; }

        public bool Degusta { get; set; }

        public bool GHabitualFijo { get; set; }

        /// <summary>
        /// Declared short here but int in ProductoDTO, so copying to the DTO widens implicitly.
        /// </summary>
        public short GrupoAsociado { get; set; }

        public short QuitaEscandallo { get; set; }

        public string Tama0 { get; set; } = string.Empty;

        public string Tama1 { get; set; } = string.Empty;

        public string Tama2 { get; set; } = string.Empty;

        public string Tama3 { get; set; } = string.Empty;

        /// <summary>
        /// PasadoWOOp0 to PasadoWOOp3 each sit beside a CambioWOOpN flag, alongside the unsuffixed
        /// PasadoWOO and CambioWOO; nothing here keeps a pair in step.
        /// </summary>
        public double PasadoWOOp0 { get; set; }

        public bool CambioWOOp0 { get; set; }

        public double PasadoWOOp1 { get; set; }

        public bool CambioWOOp1 { get; set; }

        public double PasadoWOOp2 { get; set; }

        public bool CambioWOOp2 { get; set; }

        public double PasadoWOOp3 { get; set; }

        public bool CambioWOOp3 { get; set; }

        public string FotoPlato { get; set; } = string.Empty;

        public string ChefI { get; set; } = string.Empty;

        public string ChefF { get; set; } = string.Empty;

        public string ChefA { get; set; } = string.Empty;

        public string ChefT { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to empty, whereas ProductoDTO.Alergenos defaults to fifteen '0' characters.
        /// </summary>
        public string Alergenos { get; set; } = string.Empty;

        public string Maquinas { get; set; } = string.Empty;

        /// <summary>
        /// A double, unlike the string BtnColor.
        /// </summary>
        public double ColLetra { get; set; }
    }
}
