/*
 * Handles device licensing: it derives a 16-character device fingerprint from the Android ID and a
 * random seed kept in Preferences, checks user-entered activation keys against a SHA-1 of a fixed
 * message layout, stores the activation as an encrypted JSON file in the app's no-backup folder,
 * and later verifies or removes it. ExisteActivacionAsync accepts a stored file only when its
 * fingerprint equals the current one and its SHA-256 signature recomputes. DesinstalarAsync chains
 * the steps: verify, load, write an uninstall key text file, delete the activation, then rotate
 * the seed, which changes every later fingerprint.
 */
using System.Security.Cryptography;
using System.Text;
using RenviRix.Models.DTOs;
using Microsoft.Maui.Storage; // Preferences
using MonitorCocina7.Diagnostics;
using MonitorCocina7.Platforms.Android;


namespace MonitorCocina7.Services;

public class RegistroService : IRegistroService
{
    // ===== Config =====
    private const string _cssLegacy = "LICENSE_SALT_PLACEHOLDER";
    /// <summary>
    /// Preferences key for the seed mixed into the fingerprint; GetOrCreateSeed creates it once and
    /// RotateSeed replaces it, changing the fingerprint returned afterwards.
    /// </summary>
    private const string SeedPrefKey = "HUE_LIFETIME_SEED";

    // ===========================================
    // 🬆 HUELLA
    // ===========================================
    public async Task<string> ObtenerHuellaAsync()
    {
        // A null Android ID becomes an empty string; the value is trimmed and upper-cased. Nothing
        // is awaited, so the task completes synchronously.
        var androidId = Android.Provider.Settings.Secure.GetString(
                            Android.App.Application.Context.ContentResolver,
                            Android.Provider.Settings.Secure.AndroidId) ?? "";
        return androidId.Trim().ToUpper();
    }

    /// <summary>
    /// Hashes ANDROIDID-SEED (upper-cased) with SHA-1, renders 40 upper-case hex digits and keeps
    /// the first 16, i.e. the first 8 hash bytes. Failures are logged and rethrown.
    /// </summary>
    public async Task<string> ObtenerHuellaCompat16Async()
    {
        try
        {
            var androidId = await ObtenerHuellaAsync();
            var seed = GetOrCreateSeed();

            // Without an Android ID a fresh GUID stands in, so each call then returns a different
            // fingerprint.
            if (string.IsNullOrWhiteSpace(androidId))
                androidId = Guid.NewGuid().ToString("N");

            var raw = (androidId + "-" + seed).ToUpperInvariant();

            using var sha1 = SHA1.Create();
            var h = sha1.ComputeHash(Encoding.UTF8.GetBytes(raw));
            var hex = SoloHex(BitConverter.ToString(h).Replace("-", "")).ToUpperInvariant();

            return hex.Substring(0, 16);
        }
        catch (Exception ex)
        {
            LocalLog.Error(nameof(ObtenerHuellaCompat16Async), ex);
            throw;
        }
    }

    /// <summary>
    /// Recomputes the expected activation key and compares it with the user's input; a null serial
    /// or one not exactly 10 characters after trimming is rejected before any hashing.
    /// </summary>
    public bool ValidarClave(string nroSerie10, string huella16, string tipoActivacion, string claveUsuario, bool reactivacion = false)
    {
        if (string.IsNullOrWhiteSpace(nroSerie10) || nroSerie10.Trim().Length != 10)
            return false;

        var serie = nroSerie10.Trim().ToUpper();
        var huella = (huella16 ?? "").Trim().ToUpper();
        // The fingerprint is fixed at 20 characters: a 16-character value gets four trailing
        // spaces, a longer one is cut.
        huella = huella.PadRight(20).Substring(0, 20);

        // An activation type that is not exactly four characters (checked untrimmed) falls back to
        // 0000.
        if (string.IsNullOrWhiteSpace(tipoActivacion) || tipoActivacion.Length != 4)
            tipoActivacion = "0000";

        var prefijo = reactivacion ? $"(re{tipoActivacion})" : $"(nu{tipoActivacion})";
        // Doubled braces are literal, so the hashed text is the (reXXXX) or (nuXXXX) prefix
        // followed by a braced block holding the padded fingerprint in parentheses, the serial in
        // brackets and the constant between hyphens.
        var mensaje = $"{prefijo}{{({huella})[{serie}]-{_cssLegacy}-}}";

        var esperado = ComputeSha1Hex(mensaje).ToUpperInvariant();
        // Non-hex characters in the user's key are discarded, so ab12-cd34 compares as AB12CD34; a
        // null key becomes empty and cannot match a 40-digit hash.
        var recibido = SoloHex(claveUsuario);

        return string.Equals(recibido, esperado, StringComparison.OrdinalIgnoreCase);
    }


    // ===========================================
    // 🬆 GUARDAR .DRV (cifrado)
    // ===========================================
    public async Task GuardarActivacionAsync(string nroSerie10, string huella16, string claveUsuario, string plataforma)
    {
        // Writes act_{serie}_{plataforma}.drv in NoBackupFilesDir, replacing any file of that
        // name; any failure is logged with serial and platform and rethrown.
        try
        {
            const string tag = nameof(GuardarActivacionAsync);

            LocalLog.Info(tag,
                $"Inicio guardado activación. Serie={nroSerie10}, Plataforma={plataforma}, HuellaLen={(huella16 ?? string.Empty).Length}");

            // ==== RUTA OCULTA (NO ENTRA EN BACKUP DE GOOGLE) ====
            var folder = Android.App.Application.Context.NoBackupFilesDir?.AbsolutePath;
            if (folder == null)
                throw new InvalidOperationException("NoBackupFilesDir no está disponible.");

            Directory.CreateDirectory(folder);
            
            var drv = Path.Combine(folder, $"act_{nroSerie10}_{plataforma}.drv");

            // The signature binds fingerprint, serial and platform; ExisteActivacionAsync
            // recomputes it from the stored fingerprint and the requested serial and platform, so
            // the payload fails under any other serial or platform.
            var firmaBase = $"{huella16}|{nroSerie10}|{plataforma}|{_cssLegacy}";
            var firma = SHA256Hex(firmaBase);

            var payloadObj = new ActivacionPayload
            {
                NroSerie = nroSerie10,
                Huella = huella16,
                Clave = claveUsuario,
                Plataforma = plataforma,
                Fecha = DateTime.UtcNow.ToString("O"),
                Version = 2,
                Firma = firma
            };

            var json = System.Text.Json.JsonSerializer.Serialize(payloadObj);

            var bytes = Encoding.UTF8.GetBytes(json);

            // The JSON is stored only in the form returned by AndroidCrypto.Encrypt;
            // TryLeerPayloadSeguro reverses it with AndroidCrypto.Decrypt.
            var cifrado = AndroidCrypto.Encrypt(bytes);

            await File.WriteAllBytesAsync(drv, cifrado);

            LocalLog.Info(tag, $"Activación guardada en {drv}");
        }
        catch (Exception ex)
        {
            LocalLog.Error(
                nameof(GuardarActivacionAsync),
                ex,
                $"Fallo guardando activación. Serie={nroSerie10}, Plataforma={plataforma}");
            throw;
        }
    }

    // ===========================================
    // 🬆 EXISTE ACTIVACIÓN (.drv===offline ok)
    // ===========================================
    public bool ExisteActivacion(string nroSerie10, string plataforma)
    {
        // This synchronous check looks in LocalApplicationData, not NoBackupFilesDir, and needs
        // all three at once: the .drv, a matching reg_ .ocx file and the ACT_ preference flag set
        // to 1.
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        var drv = Path.Combine(local, $"act_{nroSerie10}_{plataforma}.drv");
        var lic = Path.Combine(local, $"reg_{nroSerie10}_{plataforma}.ocx");

        var flag = Preferences.Get($"ACT_{nroSerie10}_{plataforma}", "0");

        return File.Exists(drv) && File.Exists(lic) && flag == "1";
    }

    // ===========================
    // DESINSTALACIÓN
    // ===========================
    public string GenerarClaveDesinstalacionFull(string nroSerie10, string huella16)
    {
        // Same serial and fingerprint normalisation as ValidarClave; an invalid serial yields an
        // empty string, which DesinstalarAsync treats as failure.
        if (string.IsNullOrWhiteSpace(nroSerie10) || nroSerie10.Trim().Length != 10)
            return string.Empty;

        var serie = nroSerie10.Trim().ToUpper();
        var huella = (huella16 ?? "").Trim().ToUpper();
        huella = huella.PadRight(20).Substring(0, 20);

        // Each part carries a D tag, so the hashed text differs from the activation message; the
        // key is the first 16 upper-case hex digits of its SHA-1.
        string mensaje = $"{{(D{huella})[D{serie}]-D{_cssLegacy}-}}";

        var full = ComputeSha1Hex(mensaje).ToUpperInvariant();
        return full.Substring(0, 16);
    }

    public async Task<(bool ok, string rutaTxtGenerado, string mensaje)> DesinstalarAsync(
        string nroSerie10,
        string huella16,
        string plataforma)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(nroSerie10) || nroSerie10.Trim().Length != 10)
                return (false, "", "Nº de serie inválido.");

            // ✅ Gate real en disco (si está registrado en preferencias pero no existe el archivo → NO)
            if (!await ExisteActivacionAsync(nroSerie10.Trim().ToUpperInvariant(), plataforma))
                return (false, "", "No existe una activación instalada para ese Nº de serie y plataforma.");

            // ✅ Cargar activación SOLO de esta serie (y plataforma)
            if (!TryCargarActivacionDesdeDisco(
                    nroSerieParam: nroSerie10,
                    plataforma: plataforma,
                    payload: out var act,
                    drvPath: out var actDrvPath,
                    ocxPath: out var actOcxPath,
                    strictMatch: true))
            {
                return (false, "", "No se ha encontrado la activación exacta en este dispositivo.");
            }

            var serieRegistrada = (act.NroSerie ?? "").Trim().ToUpperInvariant();
            var seriePedida = (nroSerie10 ?? "").Trim().ToUpperInvariant();

            if (serieRegistrada != seriePedida)
                return (false, "", $"El Nº de serie no coincide. Registrado: {serieRegistrada} · Introducido: {seriePedida}");

            // Huella esperada: la del payload; si viniera vacía, no se compara
            var huellaRegistrada = (act.Huella ?? "").Trim().ToUpperInvariant();
            var huellaPedida = (huella16 ?? "").Trim().ToUpperInvariant();

            // A blank stored fingerprint skips this comparison; otherwise the caller's value must
            // match it after trimming and upper-casing.
            if (!string.IsNullOrWhiteSpace(huellaRegistrada) && huellaRegistrada != huellaPedida)
                return (false, "", "La huella indicada no coincide con la registrada en este equipo.");

            // ✅ Generar clave para ESTA serie
            var clave = GenerarClaveDesinstalacionFull(serieRegistrada, huellaRegistrada);
            if (string.IsNullOrWhiteSpace(clave))
                return (false, "", "No fue posible generar la clave de desinstalación.");

            // ✅ Carpeta de salida
            var carpetaApp = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MonitorCocina7");
            Directory.CreateDirectory(carpetaApp);

            // ✅ Nombre por serie
            var nombreArchivo = $"{serieRegistrada}_ClaveDesInstalacion.txt";
            var rutaTxt = Path.Combine(carpetaApp, nombreArchivo);

            var sb = new StringBuilder();
            sb.AppendLine("*DATOS DESINSTALACION MONITOR COCINA 7*");
            sb.AppendLine();
            sb.AppendLine($"FECHA                : {DateTime.Now:yyyy-MM-dd}");
            sb.AppendLine($"NUMERO DE SERIE      : {serieRegistrada}");
            sb.AppendLine($"HUELLA DIGITAL       : {huellaRegistrada}");
            sb.AppendLine($"CLAVE DESINSTALACION : {clave}");

            // ✅ Guardar siempre en carpeta app (fallback)
            var bytes = Encoding.UTF8.GetBytes(sb.ToString());
            // Written to the app folder first, overwriting an earlier file for the same serial;
            // this is the path the method returns.
            await File.WriteAllBytesAsync(rutaTxt, bytes);

            // ✅ Copia opcional en Descargas
            string rutaDescargas = null;
            // Only a non-blank first element of the Downloads result is kept, and only for the
            // message text.
            var (publicPath, _) = AndroidFileHelper.SaveToDownloads(nombreArchivo, bytes);
            if (!string.IsNullOrWhiteSpace(publicPath))
                rutaDescargas = publicPath;

            // ✅ BORRAR SOLO los archivos de ESTA serie (y plataforma)
            QuitarActivacionLocal(serieRegistrada, plataforma, actDrvPath, actOcxPath);

            // A new seed changes ObtenerHuellaCompat16Async's output, so a .drv written for the
            // old fingerprint no longer passes ExisteActivacionAsync.
            RotateSeed();

            var msg = new StringBuilder();
            msg.AppendLine("Desinstalación completada.");
            if (!string.IsNullOrWhiteSpace(rutaDescargas))
                msg.AppendLine($"Archivo en Descargas: {rutaDescargas}");
            else
                msg.AppendLine($"Archivo guardado en: Descargas (Downloads)");
            msg.AppendLine($"Nombre de archivo: {nombreArchivo}");

            return (true, rutaTxt, msg.ToString().Trim());
        }
        catch (Exception ex)
        {
            return (false, "", "Error desinstalando: " + ex.Message);
        }
    }
    
    
    /// <summary>
    /// Each delete sits in its own try with errors swallowed, so one failure blocks neither the
    /// other nor the flag removal. File.Exists returns false for a null path, so absent paths are
    /// skipped.
    /// </summary>
    private void QuitarActivacionLocal(string nroSerie10, string plataforma, string? actDrv, string? actOcx)
    {
        // 1) Intento borrar el archivo EXACTO que hemos usado como fuente (si lo tenemos)
        try
        {
            if (File.Exists(actDrv))
                File.Delete(actDrv);
        }
        catch { }

        try
        {
            // Si el .ocx venía “pareja”, también lo borro por seguridad
            if (!string.IsNullOrWhiteSpace(actOcx) && File.Exists(actOcx))
                File.Delete(actOcx);
        }
        catch { }

        // 2) Quitar flag por serie+plataforma (CLAVE para no borrar activación de otra serie)
        Preferences.Remove($"ACT_{nroSerie10}_{plataforma}");
    }
    
    
    

    // ===========================
    // HELPERS INTERNOS
    // ===========================
    private static string SoloHex(string s)
    {
        // Keeps only 0-9, A-F and a-f, upper-cased; ab-12 cd becomes AB12CD, and null or blank
        // input gives an empty string.
        if (string.IsNullOrWhiteSpace(s))
            return string.Empty;

        var sb = new StringBuilder(s.Length);
        foreach (var ch in s)
        {
            bool isDigit = ch >= '0' && ch <= '9';
            bool isAF = (ch >= 'A' && ch <= 'F');
            bool isaf = (ch >= 'a' && ch <= 'f');

            if (isDigit || isAF || isaf)
                sb.Append(char.ToUpperInvariant(ch));
        }
        return sb.ToString();
    }

    /// <summary>
    /// SHA-1 of the UTF-8 text as 40 lower-case hex digits; callers upper-case it.
    /// </summary>
    private static string ComputeSha1Hex(string input)
    {
        var bytes = Encoding.UTF8.GetBytes(input);
        using var sha1 = SHA1.Create();
        var hash = sha1.ComputeHash(bytes);

        var sb = new StringBuilder(hash.Length * 2);
        foreach (var b in hash)
            sb.Append(b.ToString("x2"));

        return sb.ToString();
    }

    private static string SHA256Hex(string input)
    {
        using var sha = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(input);
        var hash = sha.ComputeHash(bytes);

        var sb = new StringBuilder(hash.Length * 2);
        foreach (var b in hash)
            sb.Append(b.ToString("x2"));

        return sb.ToString().ToUpperInvariant();
    }

    private string GetOrCreateSeed()
    {
        var seed = Preferences.Get(SeedPrefKey, string.Empty);
        // A blank stored value counts as missing; the new 32-digit GUID is saved so later calls
        // return the same seed.
        if (string.IsNullOrWhiteSpace(seed))
        {
            seed = Guid.NewGuid().ToString("N");
            Preferences.Set(SeedPrefKey, seed);
        }
        return seed;
    }

    private void RotateSeed()
    {
        var seed = Guid.NewGuid().ToString("N");
        Preferences.Set(SeedPrefKey, seed);
    }
    
    
    // ===============================================
    // Carga SOLO la activación válida para ESTA serie
    // Busca en NoBackupFilesDir (Android Context)
    // ===============================================
    private bool TryCargarActivacionDesdeDisco(
        string nroSerieParam,
        string plataforma,
        out ActivacionPayload payload,
        out string drvPath,
        out string ocxPath,
        bool strictMatch = true)
    {
        // Outputs are reset first, so every false return leaves the paths null.
        payload = null!;
        drvPath = null;
        ocxPath = null;

        if (string.IsNullOrWhiteSpace(nroSerieParam))
            return false;

        // ✅ Rutas OCULTAS
        var folder = Android.App.Application.Context.NoBackupFilesDir.AbsolutePath;

        // ✅ Nombre EXACTO que estás usando en GuardarActivacionAsync
        var actDrvPath = Path.Combine(folder, $"act_{nroSerieParam}_{plataforma}.drv");

        // Only the exact act_ file for this serial and platform is considered; nothing else in the
        // folder is scanned.
        if (!File.Exists(actDrvPath))
            return false;

        // ✅ Leer + descifrar
        if (TryLeerPayloadSeguro(
                drvPath: actDrvPath,
                nroSerie10: nroSerieParam,
                plataforma: plataforma,
                payload: out var p))
        {
            payload = p;
            drvPath = actDrvPath;
            return true;
        }

        return false;
    }

    // ===============================================
    // Lee el DRV, lo descifra y devuelve Payload
    // (válido si trae Nº de serie)
    // ===============================================
    private bool TryLeerPayloadSeguro(
        string drvPath,
        string nroSerie10,
        string plataforma,
        out ActivacionPayload payload)
    {
        // Reads, decrypts and deserializes the .drv; any exception, including failed decryption or
        // bad JSON, returns false, and a payload without a serial is rejected as well.
        payload = new ActivacionPayload();

        try
        {
            // Cargar binario y desencriptar
            byte[] cifrado = File.ReadAllBytes(drvPath);
            byte[] bytes = AndroidCrypto.Decrypt(cifrado);

            string json = Encoding.UTF8.GetString(bytes);
            payload = System.Text.Json.JsonSerializer.Deserialize<ActivacionPayload>(json)
                      ?? new ActivacionPayload();

            return !string.IsNullOrWhiteSpace(payload.NroSerie);
        }
        catch
        {
            return false;
        }
    }
    
    // =====
    // Existe activación
    // =====
    public async Task<bool> ExisteActivacionAsync(string nroSerie10, string plataforma)
    {
        try
        {
            // 1) Siempre partimos de .drv en NoBackupFilesDir
            var folder = Android.App.Application.Context.NoBackupFilesDir?.AbsolutePath;
            if (folder == null)
                throw new InvalidOperationException("NoBackupFilesDir no está disponible.");

            var drv = Path.Combine(folder, $"act_{nroSerie10}_{plataforma}.drv");
            if (!File.Exists(drv))
                return false;

            // 2) Leer payload
            if (!TryLeerPayloadSeguro(
                    drvPath: drv,
                    nroSerie10: nroSerie10,
                    plataforma: plataforma,
                    payload: out var act))
            {
                LocalLog.Info(nameof(ExisteActivacionAsync),
                    $"No se pudo leer activación. Serie={nroSerie10}, Plataforma={plataforma}, Archivo={drv}");
                return false;
            }

            // 3) La huella guardada debe coincidir con la actual.
            //    Si no coincide, se informa y la activación no es válida.
            var huellaActual = (await ObtenerHuellaCompat16Async()).Trim().ToUpperInvariant();
            var huellaGuardada = (act.Huella ?? "").Trim().ToUpperInvariant();

            if (huellaActual != huellaGuardada)
            {
                LocalLog.Info(
                    nameof(ExisteActivacionAsync),
                    $"Huella distinta. Serie={nroSerie10}, Plataforma={plataforma}, Actual={huellaActual}, Guardada={huellaGuardada}");
                return false;
            }

            // 4) Firma interna
            if (string.IsNullOrWhiteSpace(act.Firma))
                return false;

            // Recomputed from the stored fingerprint plus the requested serial and platform, then
            // compared case-insensitively with the stored signature; a payload without Firma was
            // already rejected above.
            var firmaBase = $"{act.Huella}|{nroSerie10}|{plataforma}|{_cssLegacy}";
            var firmaBien = SHA256Hex(firmaBase);

            if (!firmaBien.Equals(act.Firma, StringComparison.OrdinalIgnoreCase))
            {
                LocalLog.Info(
                    nameof(ExisteActivacionAsync),
                    $"Firma inválida. Serie={nroSerie10}, Plataforma={plataforma}");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            LocalLog.Error(
                nameof(ExisteActivacionAsync),
                ex,
                $"Fallo comprobando activación. Serie={nroSerie10}, Plataforma={plataforma}");
            return false;
        }
    }

    // ===========================
    // Modelo JSON del .drv
    // ===========================
    private sealed class ActivacionPayload
    {
        /// <summary>
        /// Serialized with default System.Text.Json options, so these property names are the JSON
        /// keys; Version and Firma are nullable and read as null when absent.
        /// </summary>
        public string NroSerie { get; set; } = default!;
        public string Huella { get; set; } = default!;
        public string Clave { get; set; } = default!;
        public string Plataforma { get; set; } = default!;
        public string Fecha { get; set; } = default!;

        // metadatos opcionales de seguridad
        public int? Version { get; set; }
        public string? Firma { get; set; }
    }
}
