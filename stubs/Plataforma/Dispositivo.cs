// Sustituto del dispositivo: la carpeta donde el "dispositivo" guarda todo lo suyo
// (preferencias, datos de la app, claves, descargas, sonidos). La fija la variable de entorno
// MONITOR_DISPOSITIVO; sin ella, una carpeta bajo LocalApplicationData. Otra carpeta es otro dispositivo.
namespace Plataforma;

public static class Dispositivo
{
    public const string VariableCarpeta = "MONITOR_DISPOSITIVO";

    public static string Carpeta
    {
        get
        {
            var carpeta = System.Environment.GetEnvironmentVariable(VariableCarpeta);
            if (string.IsNullOrWhiteSpace(carpeta))
                carpeta = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MonitorCocina7.Dispositivo");
            Directory.CreateDirectory(carpeta);
            return Path.GetFullPath(carpeta);
        }
    }

    /// <summary>Subcarpeta del dispositivo, creada si falta.</summary>
    public static string Subcarpeta(string nombre)
    {
        var ruta = Path.Combine(Carpeta, nombre);
        Directory.CreateDirectory(ruta);
        return ruta;
    }
}
