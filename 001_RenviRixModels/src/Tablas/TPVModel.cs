/*
 * A full TPV record holding Tienda, Clave and Nombre plus Modelo, IP, Usuario, PassWord, the Env
 * and Rec string triples and three flags, with no behavior.
 */
namespace RenviRix.Models.Tablas
{
    public class TPVModel
    {
        /// <summary>
        /// Tienda, Clave and Nombre share names and types with TPVDto, so a TPVModel copies into
        /// one field by field and every other member is left out.
        /// </summary>
        public int Tienda { get; set; }

        public int Clave { get; set; }

        public string Nombre { get; set; } = string.Empty;

        public string Modelo { get; set; } = string.Empty;

        public string LugarEn { get; set; } = string.Empty;

        public string LugarRe { get; set; } = string.Empty;

        public string IP { get; set; } = string.Empty;

        public string Usuario { get; set; } = string.Empty;

        public string PassWord { get; set; } = string.Empty;

        public string Unidad { get; set; } = string.Empty;

        public string UsuEnv { get; set; } = string.Empty;

        public string ClaEnv { get; set; } = string.Empty;

        public string CarEnv { get; set; } = string.Empty;

        public string UsuRec { get; set; } = string.Empty;

        public string ClaRec { get; set; } = string.Empty;

        public string CarRec { get; set; } = string.Empty;

        /// <summary>
        /// RArq, Internet and GRobot start false, and every string in the class starts empty.
        /// </summary>
        public bool RArq { get; set; }

        public bool Internet { get; set; }

        public bool GRobot { get; set; }
    }


}
