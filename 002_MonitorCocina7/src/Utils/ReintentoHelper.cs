/*
 * Repeats a result-returning operation until it succeeds or the attempt count runs out, then
 * reports one final error.
 */
using System;
using System.Threading.Tasks;
using RenviRix.Models.DTOs;

namespace MonitorCocina7.Utils
{
    public static class ReintentoHelper
    {
        public static async Task<OperacionResultado<T>> EjecutarConReintentoAsync<T>(
            Func<Task<OperacionResultado<T>>> operacion,
            Action<string, string>? notificar = null,
            int maxIntentos = 3,
            int retrasoMs = 1500,
            string? mensajeFinalError = null)
        {
            int intento = 0;
            string ultimoMensaje = "";

            // With the defaults the operation runs at most three times, with two 1500 ms waits
            // between them; no wait follows the last failure.
            while (intento < maxIntentos)
            {
                var resultado = await operacion();

                if (resultado.Success)
                    return resultado;

                intento++;
                ultimoMensaje = resultado.MensajeError;

                if (intento < maxIntentos)
                    await Task.Delay(retrasoMs);
            }

            // A caller's message replaces the composed one that quotes the last failure's error.
            var mensajeFinal = mensajeFinalError
                ?? $"❌ Error tras {maxIntentos} intentos: {ultimoMensaje}";

            notificar?.Invoke(mensajeFinal, "error");
            Console.WriteLine(mensajeFinal);

            return OperacionResultado<T>.Fail(mensajeFinal);
        }
    }
}
