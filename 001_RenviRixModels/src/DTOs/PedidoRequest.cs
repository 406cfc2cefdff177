/*
 * Wraps a PedidoDTO list with AgrupaoNo and LocalyTpv, which stay null until set; Comensales
 * defaults to 1.
 */
using System.Collections.Generic;

namespace RenviRix.Models.DTOs
{
    public class PedidoRequest
    {
        public List<PedidoDTO> Pedido { get; set; }

        public string AgrupaoNo { get; set; }

        public LocalyTpvDTO LocalyTpv { get; set; }

        public short Comensales { get; set; } = 1;
    }
}
