using RenviRix.Models.DTOs;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MonitorCocina7.Services;

/// <summary>
/// Servicio de sonido/voz para el monitor.
/// - Lee ConfiguracionMonitorDTO (Fuente, CustomSoundPath, ModoSonido).
/// - Reproduce sonido de sistema, archivo de usuario o sonido por defecto a través de IPlatformSound.
/// - Lectura por TTS con aviso y sonido de respaldo si la voz no está disponible.
/// </summary>
public class SoundService : ISoundService
{
    private readonly IPlatformSound _platform;
    private readonly IEstadoGlobalService _estado;

    // No repetir el mismo anuncio de cambio de mesa muy seguido.
    private readonly Dictionary<(int mesaOrigen, int mesaDestino), DateTime> _ultimoCambioMesaAnunciado = new();


    public SoundService(IPlatformSound platform, IEstadoGlobalService estado)
    {
        _platform = platform;
        _estado = estado;
    }

    /// <summary>
    /// Expone los sonidos nativos del sistema para la UI.
    /// </summary>
    public Task<IReadOnlyList<(string Uri, string Title)>> GetSystemSoundsAsync()
        => _platform.GetSystemSoundsAsync();

    /// <summary>
    /// Intenta leer un texto por TTS. Si falla (sin motor TTS o sin permiso),
    /// notifica al usuario y reproduce un sonido para que no se pierda el aviso.
    /// </summary>
    private async Task SafeSpeak(string texto, ConfiguracionMonitorDTO? cfg = null)
    {
        try
        {
            // Any failure, not just a missing engine, falls back to the notice and the configured
            // sound.
            await TextToSpeech.Default.SpeakAsync(texto);
        }
        catch (Exception)
        {
            _estado.Notificar(
                "⚠\uFE0F No se pudo usar la voz del dispositivo. " +
                "Instala o activa un motor TTS (por ejemplo 'Servicios de Voz de Google') " +
                "para que las comandas puedan cantarse.",
                "error");

            // Como mínimo, reproducimos el sonido configurado para que no pase inadvertido
            if (cfg != null)
            {
                try
                {
                    // Same choice as in AnnounceOrderAsync: a user file with an empty path falls
                    // through to the default sound.
                    if (!string.IsNullOrWhiteSpace(cfg.CustomSoundPath) &&
                        cfg.Fuente == FuenteSonido.ArchivoPersonalizado)
                    {
                        // Sound errors are swallowed so announcing never throws out of here.
                        await _platform.PlayFileAsync(cfg.CustomSoundPath!);
                    }
                    else if (cfg.Fuente == FuenteSonido.SistemaElegir)
                    {
                        await _platform.PlaySystemAsync(cfg);
                    }
                    else
                    {
                        await _platform.PlayDefaultAsync(cfg);
                    }
                }
                catch
                {
                    // Si tampoco se puede sonar, solo queda el mensaje anterior
                }
            }
        }
    }

    // ==== Nuevo pedido ========================================

    public async Task PlayNewOrderAsync(int nrMesa, int nrPedido, ConfiguracionMonitorDTO cfg)
    {
        switch (cfg.Fuente)
        {
            case FuenteSonido.TTS:
                // Unknown or null modes, "sonido" included, say the generic phrase.
                var frase = cfg.ModoSonido switch
                {
                    "mesa" => $"Mesa {nrMesa}",
                    "mesa_pedido" => $"Mesa {nrMesa}, pedido {nrPedido}",
                    _ => "Nuevo pedido"
                };
                await SafeSpeak(frase, cfg);
                break;

            case FuenteSonido.ArchivoPersonalizado:
                // With an empty path nothing plays, and no default sound is used either.
                if (!string.IsNullOrWhiteSpace(cfg.CustomSoundPath))
                    await _platform.PlayFileAsync(cfg.CustomSoundPath!);
                break;

            case FuenteSonido.SistemaElegir:
                await _platform.PlaySystemAsync(cfg);
                break;

            default:
                await _platform.PlayDefaultAsync(cfg);
                break;
        }
    }

    // ==== Lectura completa del pedido (“modo comanda”) ==============

    /// <summary>
    /// Narra el pedido (modo comanda): cada producto con su cantidad y, si los tiene, los nombres de sus
    /// líneas complementarias (tipo "N") entre paréntesis y separados por comas.
    /// - Solo se cantan productos; los atributos huérfanos se ignoran.
    /// - Un producto con cantidad 0 se omite.
    /// - Cantidad negativa o línea negativa: se anuncia como "anulación de {n} {nombre}".
    /// - Se cantan como máximo 12 productos.
    /// </summary>
    public async Task AnnounceOrderAsync(int nrMesa, int nrPedido, IReadOnlyList<MonitorCocinaDTO> lineasPedido, ConfiguracionMonitorDTO cfg)
    {
        // Si la fuente no es TTS, se reproduce el sonido configurado.
        if (cfg.Fuente != FuenteSonido.TTS)
        {
            // Sound-only sources ignore the lines; the user file case here falls back to the
            // default when the path is blank, unlike PlayNewOrderAsync.
            if (!string.IsNullOrWhiteSpace(cfg.CustomSoundPath) && cfg.Fuente == FuenteSonido.ArchivoPersonalizado)
                await _platform.PlayFileAsync(cfg.CustomSoundPath!);
            else if (cfg.Fuente == FuenteSonido.SistemaElegir)
                await _platform.PlaySystemAsync(cfg);
            else
                await _platform.PlayDefaultAsync(cfg);

            return;
        }

        // Cabecera del pedido
        var textoBase = cfg.ModoSonido switch
        {
            "mesa_pedido" => $"Pedido de la mesa {nrMesa}.",
            "mesa" => $"Pedido de la mesa {nrMesa}.",
            _ => $"Nuevo pedido de la mesa {nrMesa}."
        };

        // Sonido/Mesa: solo avisa la mesa; los productos no se leen.
        if (cfg.ModoSonido == "mesa" || cfg.ModoSonido == "sonido")
        {
            await SafeSpeak(textoBase, cfg);
            return;
        }

        // Line order decides which "N" lines belong to which product: each goes to the nearest
        // product before it.
        var lineasOrdenadas = lineasPedido.OrderBy(l => l.Linea).ToList();
        if (lineasOrdenadas.Count == 0)
        {
            await SafeSpeak(textoBase, cfg);
            return;
        }

        // Solo se cantan productos (tipo distinto a "N"); sus atributos van entre paréntesis
        var sb = new StringBuilder(textoBase);
        sb.Append(" Con los siguientes productos: ");

        var cultureEs = CultureInfo.GetCultureInfo("es-ES");
        int cantados = 0;

        for (int i = 0; i < lineasOrdenadas.Count && cantados < 12; i++)
        {
            var linea = lineasOrdenadas[i];
            // Only "N" lines with no product before them are skipped here; the rest are used up by
            // the inner loop.
            if (string.Equals(linea.Tipo, "N", StringComparison.OrdinalIgnoreCase))
                continue; // es un atributo huérfano, se ignora

            bool esNegativo = linea.Cantidad < 0 || linea.LineaNegativa;
            double qtyAbs = Math.Abs(linea.Cantidad);
            // A zero-quantity product is skipped, and its "N" lines, reached next by i, are then
            // skipped as orphans too.
            if (qtyAbs <= 0.0) continue;

            // Whole numbers have no decimals; for example 1.5 reads "1,5" in Spanish format, and
            // 0.25 rounds to "0,3".
            var qtyTexto = qtyAbs % 1 == 0
                ? ((int)qtyAbs).ToString(cultureEs)
                : qtyAbs.ToString("0.#", cultureEs);

            var nombre = (linea.Nombre ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(nombre)) nombre = "producto";

            // Atributos del producto: líneas tipo "N" inmediatamente después
            var atributos = new List<string>();
            int j = i + 1;
            while (j < lineasOrdenadas.Count &&
                   string.Equals(lineasOrdenadas[j].Tipo, "N", StringComparison.OrdinalIgnoreCase))
            {
                var attrib = (lineasOrdenadas[j].Nombre ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(attrib))
                    atributos.Add(attrib);
                j++;
            }

            if (esNegativo)
                sb.Append($"anulación de {qtyTexto} {nombre}");
            else
                sb.Append($"{qtyTexto} {nombre}");

            if (atributos.Count > 0)
            {
                sb.Append(" (");
                sb.Append(string.Join(", ", atributos));
                sb.Append(')');
            }

            cantados++;

            // The comma is added only when a later product has a non-zero quantity, so there is no
            // trailing comma before the final period.
            bool quedanMasProductos = false;
            for (int k = j; k < lineasOrdenadas.Count; k++)
            {
                var prox = lineasOrdenadas[k];
                if (string.Equals(prox.Tipo, "N", StringComparison.OrdinalIgnoreCase)) continue;
                if (Math.Abs(prox.Cantidad) > 0d) { quedanMasProductos = true; break; }
            }

            // At the 12th product the comma is left out, since the loop stops after it.
            if (quedanMasProductos && cantados < 12)
            {
                sb.Append(", ");
            }

            // Jumps past the attributes just used, since the loop's i++ lands on j.
            i = j - 1;
        }

        sb.Append("."); // cierre de la lectura

        await SafeSpeak(sb.ToString(), cfg);
    }

    // ==== Cambio de mesa ==============

    public async Task AnnounceMesaChangeAsync(int mesaOrigen, int mesaDestino, int nrPedido, ConfiguracionMonitorDTO cfg)
    {
        var ahora = DateTime.UtcNow;
        var clave = (mesaOrigen, mesaDestino);
        var intervaloEnfriamiento = TimeSpan.FromSeconds(5);

        // The cooldown is checked and set before playing, so a failed announcement still blocks a
        // repeat for 5 s.
        if (_ultimoCambioMesaAnunciado.TryGetValue(clave, out var ultimoAnuncio))
        {
            if (ahora - ultimoAnuncio < intervaloEnfriamiento)
                return; // ya se anunció el mismo cambio hace menos de 5 s
        }

        // Not thread-safe: concurrent calls from several threads would race on this dictionary.
        _ultimoCambioMesaAnunciado[clave] = ahora;

        // Only TTS speaks the tables; the other sources play the same sound as a new order.
        var frase = $"Atención. El pedido de la mesa {mesaOrigen} pasa a la mesa {mesaDestino}.";

        switch (cfg.Fuente)
        {
            case FuenteSonido.TTS:
                await SafeSpeak(frase, cfg);
                break;

            case FuenteSonido.ArchivoPersonalizado:
                if (!string.IsNullOrWhiteSpace(cfg.CustomSoundPath))
                    await _platform.PlayFileAsync(cfg.CustomSoundPath!);
                break;

            case FuenteSonido.SistemaElegir:
                await _platform.PlaySystemAsync(cfg);
                break;

            default:
                await _platform.PlayDefaultAsync(cfg);
                break;
        }
    }
}
