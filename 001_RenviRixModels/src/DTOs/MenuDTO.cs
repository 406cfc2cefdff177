/*
 * Describes one element of a ProductoDTO Menus list: names, int and double codes, Precio to
 * Precio3, TipoIVA, GrupoCocina and Cocina.
 */
namespace RenviRix.Models.DTOs
{
    public class MenuDTO
    {
        public string TipoEscan { get; set; } = string.Empty;

        public string NombreProductoMenu { get; set; } = string.Empty;

        public string NombreGrupoMenu { get; set; } = string.Empty;

        public int Cantidad { get; set; }

        /// <summary>
        /// CodigoMenu is double while CodigoProductoMenu and CodigoGrupoMenu are int;
        /// PedidoDTO.CodigoMenuPadre is double as well.
        /// </summary>
        public double CodigoMenu { get; set; }

        public int CodigoProductoMenu { get; set; }

        public int Grupo { get; set; }

        public int NrLinea { get; set; }

        public int CodigoGrupoMenu { get; set; }

        public double Precio { get; set; }

        public double Precio1 { get; set; }

        public double Precio2 { get; set; }

        public double Precio3 { get; set; }

        public short TipoIVA { get; set; }

        public short GrupoCocina { get; set; }

        /// <summary>
        /// Defaults to ten '0' characters, the same default that PedidoDTO and ProductoDTO use.
        /// </summary>
        public string Cocina { get; set; } = "0000000000";
    }
}
