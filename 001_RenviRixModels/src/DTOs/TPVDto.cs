/*
 * Holds Tienda, Clave and Nombre, with the same names and types as in TPVModel.
 */
namespace RenviRix.Models.DTOs
{
    public class TPVDto
    {
        public int Tienda { get; set; }
        public int Clave { get; set; }
        public string Nombre { get; set; } = string.Empty;
    }
}
