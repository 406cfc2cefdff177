/*
 * Holds the result of a Dojo charge as one object: a DojoEstado status, whether payment completed,
 * amounts charged and tipped, receipt texts and the gateway's identifying fields. Strings start
 * empty rather than null, so readers can use them without null checks unless code assigns null.
 */
namespace RenviRix.Models.DTOs;

public enum DojoEstado
{
    Exito,
    FalloInicio,
    ProvisionError,
    Timeout,
    Cancelado,
    Desconocido
}

/// <summary>
/// Respuesta unificada del proceso de cobro Dojo. Contiene estado, importes y datos pasarela.
/// </summary>
public class DojoCobroResultado
{
    public DojoEstado Estado { get; set; }

    public bool PagoCompleto { get; set; }

    public double TotalCobrado { get; set; }

    public double Propina { get; set; }

    public bool SplitBill { get; set; }

    public string Detalle { get; set; } = "";

    public string ReciboCliente { get; set; } = "";

    public string ReciboComercio { get; set; } = "";

    // Datos estructurados del JSON de Dojo
    public string IdentificadorRTS { get; set; } = "";
    public string CodigoAutorizacion { get; set; } = "";
    public string NumeroOperacionBanco { get; set; } = "";
    /// <summary>
    /// Defaults to local time when the object is created, not when the operation ran. Being
    /// nullable, it can still be set to null.
    /// </summary>
    public DateTime? FechaOperacion { get; set; } = DateTime.Now;
    public string RawData { get; set; } = "";

    // Campos adicionales del JSON de Dojo
    public string CodigoResultado { get; set; } = "";
    public string DetalleResultado { get; set; } = "";
    public string IdTransaccion { get; set; } = "";
    public string TipoTarjeta { get; set; } = "";
    public string ModoEntrada { get; set; } = "";
    public string TerminalId { get; set; } = "";
    public string MerchantId { get; set; } = "";
    public string Pan { get; set; } = "";
    public string NombreTarjeta { get; set; } = "";
    public string MetodoVerificacion { get; set; } = "";
    public string MensajeError { get; set; } = "";
}
