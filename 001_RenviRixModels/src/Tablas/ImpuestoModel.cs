/*
 * Holds a short and two doubles, all starting at zero, with no behavior.
 */
namespace RenviRix.Models.Tablas
{
    public class ImpuestoModel
    {
        public short CodImpuesto { get; set; }
        public double Impuesto { get; set; }
        public double Recargo { get; set; }
    }
}
