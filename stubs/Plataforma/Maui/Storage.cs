// Sustituto de MAUI Essentials (Microsoft.Maui.Storage) para el dispositivo: las preferencias se
// guardan en un JSON de la carpeta del dispositivo; los directorios son subcarpetas suyas; el
// selector de archivos devuelve el archivo que nombra MONITOR_FICHERO_ELEGIDO (o null: cancelado).
using System.Text.Json;
using Microsoft.Maui.Devices;
using Plataforma;

namespace Microsoft.Maui.Storage
{
    public interface IPreferences
    {
        bool ContainsKey(string key, string? sharedName = null);
        T Get<T>(string key, T defaultValue, string? sharedName = null);
        void Set<T>(string key, T value, string? sharedName = null);
    }

    public static class Preferences
    {
        public static IPreferences Default { get; } = new PreferencesArchivo();

        public static bool ContainsKey(string key) => Default.ContainsKey(key);
        public static void Remove(string key) => PreferencesArchivo.Quitar(key);

        public static string Get(string key, string defaultValue) => Default.Get(key, defaultValue);
        public static int Get(string key, int defaultValue) => Default.Get(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Default.Get(key, defaultValue);

        public static void Set(string key, string value) => Default.Set(key, value);
        public static void Set(string key, int value) => Default.Set(key, value);
        public static void Set(string key, bool value) => Default.Set(key, value);
    }

    /// <summary>
    /// Preferencias en "preferences.json" de la carpeta del dispositivo; se leen del archivo en
    /// cada acceso, así que otra carpeta (otro dispositivo) se ve al momento.
    /// </summary>
    internal sealed class PreferencesArchivo : IPreferences
    {
        private static readonly object _lock = new();

        private static string Ruta => Path.Combine(Dispositivo.Carpeta, "preferences.json");

        private static Dictionary<string, JsonElement> Leer()
        {
            if (!File.Exists(Ruta)) return new();
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Ruta)) ?? new();
        }

        private static void Escribir(Dictionary<string, JsonElement> valores)
            => File.WriteAllText(Ruta, JsonSerializer.Serialize(valores, new JsonSerializerOptions { WriteIndented = true }));

        /// <summary>
        /// sharedName is ignored in every method: all keys live in one file, whereas MAUI keeps a
        /// separate store per sharedName.
        /// </summary>
        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_lock) return Leer().ContainsKey(key);
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (_lock)
            {
                if (!Leer().TryGetValue(key, out var valor)) return defaultValue;
                try { return valor.Deserialize<T>() ?? defaultValue; }
                catch (JsonException) { return defaultValue; }
            }
        }

        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (_lock)
            {
                var valores = Leer();
                valores[key] = JsonSerializer.SerializeToElement(value);
                Escribir(valores);
            }
        }

        public static void Quitar(string key)
        {
            lock (_lock)
            {
                var valores = Leer();
                if (valores.Remove(key)) Escribir(valores);
            }
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Dispositivo.Subcarpeta("AppData");
        public static string CacheDirectory => Dispositivo.Subcarpeta("Cache");
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => FileTypes = fileTypes;

        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string? PickerTitle { get; set; }
        public FilePickerFileType? FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public interface IFilePicker
    {
        Task<FileResult?> PickAsync(PickOptions? options = null);
    }

    public static class FilePicker
    {
        public const string VariableFichero = "MONITOR_FICHERO_ELEGIDO";

        public static IFilePicker Default { get; } = new SelectorVariable();

        /// <summary>El "usuario" elige el archivo que nombra MONITOR_FICHERO_ELEGIDO; si no existe, cancela.</summary>
        private sealed class SelectorVariable : IFilePicker
        {
            /// <summary>
            /// Options are ignored, so the title and file type filter have no effect, unlike the
            /// MAUI picker.
            /// </summary>
            public Task<FileResult?> PickAsync(PickOptions? options = null)
            {
                var ruta = System.Environment.GetEnvironmentVariable(VariableFichero);
                return Task.FromResult(!string.IsNullOrWhiteSpace(ruta) && File.Exists(ruta)
                    ? new FileResult(Path.GetFullPath(ruta))
                    : null);
            }
        }
    }
}
