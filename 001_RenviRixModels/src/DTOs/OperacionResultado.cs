/*
 * Reports success or failure with an error message; the generic form also carries a returned
 * value.
 */
namespace RenviRix.Models.DTOs;

public class OperacionResultado
{
    public bool Success { get; set; }
    public string MensajeError { get; set; } = string.Empty;

    public static OperacionResultado Ok() => new() { Success = true };
    public static OperacionResultado Fail(string mensaje) => new() { Success = false, MensajeError = mensaje };
}

public class OperacionResultado<T>
{
    public bool Success { get; set; }
    public string MensajeError { get; set; } = string.Empty;
    public T? Valor { get; set; }

    /// <summary>
    /// Fail leaves Valor at default(T), so check Success before reading it. Ok leaves MensajeError
    /// empty.
    /// </summary>
    public static OperacionResultado<T> Ok(T valor) => new() { Success = true, Valor = valor };
    public static OperacionResultado<T> Fail(string mensaje) => new() { Success = false, MensajeError = mensaje };
}
