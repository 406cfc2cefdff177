namespace MonitorCocina7.Services;

/// <summary>
/// Device fingerprint, key validation and storage of the licence activation.
/// </summary>
public interface IRegistroService
{
    Task<string> ObtenerHuellaAsync();

    /// <summary>
    /// A 16-character fingerprint variant matching the huella16 parameters.
    /// </summary>
    Task<string> ObtenerHuellaCompat16Async();

    /// <summary>
    /// Valida si la clave introducida es correcta.
    /// </summary>
    /// <param name="nroSerie10">Número de serie.</param>
    /// <param name="huella16">Huella obtenida internamente, NO la introducida por el usuario.</param>
    /// <param name="tipoActivacion">Tipo de activación.</param>
    /// <param name="claveUsuario">Clave introducida por el usuario.</param>
    /// <param name="reactivacion">Si es true es una reactivación de un monitor.</param>
    /// <returns></returns>
    bool ValidarClave(
        string nroSerie10,
        string huella16,
        string tipoActivacion,
        string claveUsuario,
        bool reactivacion = false);

    Task GuardarActivacionAsync(
        string nroSerie10,
        string huella16,
        string claveUsuario,
        string plataforma);

    Task<bool> ExisteActivacionAsync(
        string nroSerie10,
        string plataforma);

    /// <summary>
    /// Builds the uninstall key from the serial number and the fingerprint.
    /// </summary>
    string GenerarClaveDesinstalacionFull(string nroSerie10, string huella16);

    /// <summary>
    /// Intenta desactivar el monitor para permitir reinstalación.
    /// </summary>
    Task<(bool ok, string rutaTxtGenerado, string mensaje)> DesinstalarAsync(
        string nroSerie10,
        string huella16,
        string plataforma
    );
}
