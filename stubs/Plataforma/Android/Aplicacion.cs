// Sustituto del dispositivo Android (Android.App, Android.Content, Android.Database, Android.Net,
// Android.OS, Android.Provider, Android.Util): contexto, almacenamiento en la carpeta del
// dispositivo, descargas escritas de verdad en su subcarpeta "Download", ANDROID_ID aleatorio
// creado una vez por dispositivo, y el fin del proceso.
using System.Security.Cryptography;
using Plataforma;

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public class Activity : Android.Content.Context
    {
        public void FinishAffinity() { }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Java.IO.File? NoBackupFilesDir => new(Dispositivo.Subcarpeta("NoBackup"));

        public ContentResolver ContentResolver { get; } = new();
    }

    public class ContentValues
    {
        internal Dictionary<string, object> Valores { get; } = new();

        public void Put(string key, string value) => Valores[key] = value;
        public void Put(string key, int value) => Valores[key] = value;
    }

    /// <summary>
    /// Las entradas de MediaStore son archivos de la subcarpeta de descargas del dispositivo.
    /// </summary>
    public class ContentResolver
    {
        private readonly Dictionary<string, string> _archivos = new();

        public Android.Net.Uri? Insert(Android.Net.Uri url, ContentValues values)
        {
            if (!values.Valores.TryGetValue(Android.Provider.MediaStore.IMediaColumns.DisplayName, out var nombre))
                return null;

            var relativa = values.Valores.GetValueOrDefault(Android.Provider.MediaStore.IMediaColumns.RelativePath)?.ToString()
                           ?? Android.OS.Environment.DirectoryDownloads;
            var ruta = Path.Combine(Dispositivo.Subcarpeta(relativa), nombre.ToString()!);

            lock (_archivos)
            {
                var uri = Android.Net.Uri.Parse($"{url}/{_archivos.Count + 1}");
                _archivos[uri.ToString()] = ruta;
                return uri;
            }
        }

        public Stream? OpenOutputStream(Android.Net.Uri uri, string mode)
        {
            lock (_archivos)
                return _archivos.TryGetValue(uri.ToString(), out var ruta)
                    ? new FileStream(ruta, FileMode.Create, FileAccess.Write)
                    : null;
        }

        public int Update(Android.Net.Uri uri, ContentValues values, string? where, string[]? selectionArgs)
        {
            lock (_archivos)
                return _archivos.ContainsKey(uri.ToString()) ? 1 : 0;
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int Position { get; }
        bool MoveToFirst();
        bool MoveToNext();
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _texto;

        private Uri(string texto) => _texto = texto;

        public static Uri Parse(string uriString) => new(uriString);

        public static Uri FromFile(Java.IO.File file) => new(new System.Uri(file.AbsolutePath).AbsoluteUri);

        /// <summary>Ruta local de un "file://"; null para otros esquemas.</summary>
        internal string? RutaLocal
            => System.Uri.TryCreate(_texto, UriKind.Absolute, out var u) && u.IsFile ? u.LocalPath : null;

        public override string ToString() => _texto;
    }
}

namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>Android 14.</summary>
            public static int SdkInt => 34;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File? GetExternalStoragePublicDirectory(string type)
            => new(Path.Combine(Dispositivo.Carpeta, type));
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Termina el proceso al instante, como Android.</summary>
        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public interface IMediaColumns
        {
            const string DisplayName = "_display_name";
            const string MimeType = "mime_type";
            const string IsPending = "is_pending";
            const string RelativePath = "relative_path";
        }

        public static class Downloads
        {
            public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/downloads");
        }
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly object _lock = new();

            /// <summary>
            /// ANDROID_ID: 64 bits aleatorios en hexadecimal, creados la primera vez y guardados en
            /// la carpeta del dispositivo.
            /// </summary>
            public static string? GetString(Android.Content.ContentResolver? resolver, string name)
            {
                if (name != AndroidId) return null;

                lock (_lock)
                {
                    var ruta = Path.Combine(Dispositivo.Carpeta, "android_id");
                    if (!File.Exists(ruta))
                        File.WriteAllText(ruta, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    return File.ReadAllText(ruta).Trim();
                }
            }
        }
    }
}

namespace Android.Util
{
    [Flags]
    public enum Base64Flags
    {
        NoWrap = 2
    }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input);

        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }
}
