/*
 * Pairs a list of PedidoDTO lines with a LocalyTpvDTO; both start non-null, so callers can add
 * lines without creating the list first.
 */
using System.Collections.Generic;
using RenviRix.Models.DTOs;

namespace RenviRix.Models.DTOs
{
    public class AjustesPreciosRequestDTO
    {
        public List<PedidoDTO> AjustesPrecios { get; set; } = new List<PedidoDTO>();
        public LocalyTpvDTO LocalyTpv { get; set; } = new LocalyTpvDTO();
    }
}
