/*
 * Turns an order's date and time strings into elapsed-time text and a CSS class that shows how
 * late the order is.
 */
using System;
using System.Linq;

namespace MonitorCocina7.Utils
{
    public static class MonitorHelper
    {
        public static string CalcularTiempoTranscurrido(
    string fecha,
    string hora,
    out string claseColor,
    int umbralVerde = 5,
    int umbralAmarillo = 10)
        {
            claseColor = "tiempo-normal";
            string horaLimpia = (hora ?? string.Empty).Trim();

            // A time with only hours and minutes gets ":59" appended. "14:30" becomes "14:30:59",
            // so at 14:42:10 the elapsed time is 11.2 minutes, which is red with the default
            // thresholds and is shown as "11 min".
            if (horaLimpia.Count(c => c == ':') == 1)
                horaLimpia += ":59";

            if (DateTime.TryParse($"{fecha} {horaLimpia}", out var fechaHoraPedido))
            {
                var diferencia = DateTime.Now - fechaHoraPedido;
                // A time in the future counts as zero elapsed, giving green and "00 min".
                if (diferencia.TotalSeconds < 0) diferencia = TimeSpan.Zero;

                double minutos = diferencia.TotalMinutes;
                if (minutos <= umbralVerde)
                    claseColor = "tiempo-verde";
                else if (minutos <= umbralAmarillo)
                    claseColor = "tiempo-amarillo";
                else
                    claseColor = "tiempo-rojo";

                // Whole days first, then the hours and minutes left over: 26 h 5 min reads "1 d 02
                // h 05 min".
                int dias = diferencia.Days;
                int horas = diferencia.Hours;
                int minutosRedondeados = diferencia.Minutes;

                if (dias > 0)
                    return $"{dias} d {horas:D2} h {minutosRedondeados:D2} min";
                if (horas > 0)
                    return $"{horas} h {minutosRedondeados:D2} min";

                return $"{minutosRedondeados:D2} min";
            }

            claseColor = "tiempo-error";
            return "Tiempo inválido";
        }
    }
}
