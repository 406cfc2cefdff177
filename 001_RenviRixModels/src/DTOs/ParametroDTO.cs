/*
 * Holds settings for an NrTienda and NrTPV; strings and lists start non-null, with TipoDesglose
 * defaulting to "Desglosado" and DescripcionImpuesto to "I.V.A.".
 */
using System.Collections.Generic;

namespace RenviRix.Models.DTOs
{
    public class ParametroDTO
    {
        public int NrTienda { get; set; }

        public int NrTPV { get; set; }

        public string EmpOpciones { get; set; } = string.Empty;

        public string TipoDesglose { get; set; } = "Desglosado";

        public int EmpTarifa { get; set; }

        public int MaximoMesas { get; set; }

        public int MesasSalones { get; set; }

        public int BotonEnvia { get; set; }

        public int TamanoLetra { get; set; }

        public string DescripcionImpuesto { get; set; } = "I.V.A.";

        public string EmpImpresionCocina { get; set; } = string.Empty;

        public int TipoCobroAceptado { get; set; }

        public int Usuario { get; set; }

        /// <summary>
        /// ImpresorasPedidos holds strings while ImpresorasControl holds shorts, so the two lists
        /// cannot be combined without converting elements.
        /// </summary>
        public List<string> ImpresorasPedidos { get; set; } = new List<string>();

        public List<short> ImpresorasControl { get; set; } = new List<short>();

        public bool TieneVerifactu { get; set; }
        public bool EsTbai { get; set; }

        /// <summary>
        /// Declared int here, whereas PedidoDTO.MotivoAnulacion is a string.
        /// </summary>
        public int MotivoAnulacion { get; set; }

    }
}
