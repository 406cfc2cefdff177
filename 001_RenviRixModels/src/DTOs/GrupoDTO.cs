/*
 * A recursive node: SubGrupos holds child GrupoDTO instances, so groups form a tree of any depth.
 */
using System.Collections.Generic;

namespace RenviRix.Models.DTOs
{
    public class GrupoDTO
    {
        public short Grupo { get; set; }

        public string Nombre { get; set; } = string.Empty;

        public string Boton { get; set; } = string.Empty;

        public short ConSubGrupo { get; set; }

        public double GrupoMayor { get; set; }

        public string FotoGrupo { get; set; } = string.Empty;

        public string OculDias { get; set; } = "0000000";

        /// <summary>
        /// Starts empty, so a leaf has no children rather than null; ConSubGrupo is set separately
        /// and is not derived from this list.
        /// </summary>
        public List<GrupoDTO> SubGrupos { get; set; } = new List<GrupoDTO>();
    }
}
