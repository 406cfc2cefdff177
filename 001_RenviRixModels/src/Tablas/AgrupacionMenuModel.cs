/*
 * Plain mutable holder for one int and two strings, both starting as string.Empty.
 */
namespace RenviRix.Models.Tablas
{
    public class AgrupacionMenuModel
    {
        public int Clave { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Imagen { get; set; } = string.Empty;
    }
}
