/*
 * A light Salon view; NrTienda defaults to 1, and NrSalon is int although SalonModel declares it
 * short.
 */
namespace RenviRix.Models.DTOs
{
    public class SalonDTO
    {
        public int NrTienda { get; set; } = 1;
        public int NrSalon { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public short NivPrecio { get; set; }
        public short OcultoVenta { get; set; }
    }
}
