/*
 * Settable holder with no logic. All strings start as string.Empty, all numbers start at zero and
 * all flags start at false, so a new instance has no null or nullable members.
 */
namespace RenviRix.Models.Tablas
{
    public class GrupoModel
    {
        /// <summary>
        /// Grupo is a short, the same type as LineaMesaModel.Grupo, so values copy between them
        /// without a cast. Its range is -32768 to 32767.
        /// </summary>
        public short Grupo { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Boton { get; set; } = string.Empty;
        public string Imagen { get; set; } = string.Empty;
        public short GrupoSuma { get; set; }
        public int Orden { get; set; }
        public int Habitual { get; set; }
        public int Visor2005 { get; set; }
        public int Extra { get; set; }
        public bool ConSubGrupo { get; set; }
        public string I { get; set; } = string.Empty;
        public string F { get; set; } = string.Empty;
        public string A { get; set; } = string.Empty;
        public string T { get; set; } = string.Empty;
        public string Zona { get; set; } = string.Empty;
        public string AvisoCocina { get; set; } = string.Empty;
        /// <summary>
        /// GrupoMayor is a float, which keeps about seven significant digits. For example, 16777217
        /// assigned to it is stored as 16777216.
        /// </summary>
        public float GrupoMayor { get; set; }
        public string OculDias { get; set; } = string.Empty;
        public bool OcultoVenta { get; set; }
        public string FotoGrupo { get; set; } = string.Empty;
        public bool RepiRonda { get; set; }
        public int ActivaSCoEle { get; set; }
        public string Maquinas { get; set; } = string.Empty;
        public double PasadoWOO { get; set; }
        public bool PublicadoWOO { get; set; }
        public bool CambioWOO { get; set; }
        public bool PasadoTpv { get; set; }
        public double ColLetra { get; set; }
    }
}
