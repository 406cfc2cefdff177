/*
 * Records one Dojo operation against a store, terminal, table and invoice number and series, with
 * gateway identifiers and extra data as text.
 */
using System;

namespace RenviRix.Models.DTOs;

/// <summary>
/// Modelo para el registro de operaciones Dojo realizadas
/// </summary>
public class OperacionDojoDTO
{
    public int NrTienda { get; set; }
    public int NrTPV { get; set; }
    public int NrMesa { get; set; }
    public int NumeroFactura { get; set; }
    public string SerieFactura { get; set; } = string.Empty;
    public string IdentificadorRTS { get; set; } = string.Empty;
    public string CodigoAutorizacion { get; set; } = string.Empty;
    public string NumeroOperacionBanco { get; set; } = string.Empty;
    /// <summary>
    /// Set to local time at construction.
    /// </summary>
    public DateTime FechaOperacion { get; set; } = DateTime.Now;
    public string DatosExtras { get; set; } = string.Empty;
}
