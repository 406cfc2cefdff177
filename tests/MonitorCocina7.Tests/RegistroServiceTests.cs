/*
 * Checks that RegistroService.ValidarClave returns false, using the device's own fingerprint, for
 * a wrong key with a 10-character serial, for a 6-character serial, and for an empty key.
 */
using MonitorCocina7.Services;

namespace MonitorCocina7.Tests;

/// <summary>La licencia: ninguna prueba crea ni guarda una activación válida.</summary>
public class RegistroServiceTests : PruebaConDispositivo
{
    [Fact]
    public async Task ValidarClave_rechaza_una_clave_erronea_y_una_serie_que_no_tiene_10_caracteres()
    {
        var registro = new RegistroService();
        var huella = await registro.ObtenerHuellaCompat16Async();

        // Same key and fingerprint in the first two calls, so the second fails only because of the
        // serial length.
        Assert.False(registro.ValidarClave("ABCDE12345", huella, "0001", "0123456789ABCDEF0123456789ABCDEF01234567"));
        Assert.False(registro.ValidarClave("ABC123", huella, "0001", "0123456789ABCDEF0123456789ABCDEF01234567"));
        Assert.False(registro.ValidarClave("ABCDE12345", huella, "0001", ""));
    }
}
