// Sustituto del altavoz y de los tonos de Android (Android.Media): los sonidos de notificación son
// los archivos de audio de la subcarpeta "Notifications" del dispositivo; sonar escribe una línea
// en la salida estándar con lo que suena. MediaPlayer falla como Android si el archivo no existe.
using Android.Database;
using Plataforma;

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public class Ringtone
    {
        private readonly string _titulo;

        internal Ringtone(string titulo) => _titulo = titulo;

        public string GetTitle(Android.Content.Context? context) => _titulo;

        public void Play() => Console.WriteLine($"🔔 Suena: {_titulo}");
    }

    public class RingtoneManager
    {
        private const string UriPredeterminado = "content://settings/system/notification_sound";

        private static readonly string[] Extensiones = { ".mp3", ".wav", ".ogg", ".m4a" };

        private readonly List<string> _sonidos = new();

        public RingtoneManager(Android.Content.Context? context) { }

        public void SetType(RingtoneType type)
        {
            _sonidos.Clear();
            if (type == RingtoneType.Notification)
                _sonidos.AddRange(SonidosNotificacion());
        }

        public ICursor Cursor => new CursorLista(_sonidos.Count);

        public Android.Net.Uri? GetRingtoneUri(int position)
            => position >= 0 && position < _sonidos.Count ? Android.Net.Uri.FromFile(new Java.IO.File(_sonidos[position])) : null;

        public Ringtone? GetRingtone(int position)
            => position >= 0 && position < _sonidos.Count ? new Ringtone(Path.GetFileNameWithoutExtension(_sonidos[position])) : null;

        /// <summary>El tono de un archivo que no existe no suena: null.</summary>
        public static Ringtone? GetRingtone(Android.Content.Context? context, Android.Net.Uri? uri)
        {
            if (uri is null) return null;
            if (uri.ToString() == UriPredeterminado)
                return new Ringtone(SonidosNotificacion().Select(Path.GetFileNameWithoutExtension).FirstOrDefault() ?? "Predeterminado");

            var ruta = uri.RutaLocal;
            return ruta is not null && File.Exists(ruta) ? new Ringtone(Path.GetFileNameWithoutExtension(ruta)) : null;
        }

        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse(UriPredeterminado);

        private static IEnumerable<string> SonidosNotificacion()
            => Directory.GetFiles(Dispositivo.Subcarpeta("Notifications"))
                        .Where(f => Extensiones.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .Order(StringComparer.Ordinal);

        private sealed class CursorLista : ICursor
        {
            private readonly int _total;

            public CursorLista(int total) => _total = total;

            public int Position { get; private set; } = -1;

            public bool MoveToFirst()
            {
                Position = 0;
                return _total > 0;
            }

            public bool MoveToNext()
            {
                if (Position < _total) Position++;
                return Position < _total;
            }
        }
    }

    public class MediaPlayer
    {
        private string? _ruta;
        private bool _preparado;

        /// <summary>Al acabar de sonar; aquí el sonido es una línea, así que acaba en cuanto empieza.</summary>
        public event EventHandler? Completion;

        public void SetDataSource(string path)
        {
            var ruta = Android.Net.Uri.Parse(path).RutaLocal ?? path;
            if (!File.Exists(ruta))
                throw new IOException($"setDataSource failed: {path}");
            _ruta = ruta;
        }

        public void Prepare()
        {
            if (_ruta is null) throw new InvalidOperationException("MediaPlayer sin origen de datos.");
            _preparado = true;
        }

        public void Start()
        {
            if (!_preparado) throw new InvalidOperationException("MediaPlayer no preparado.");
            Console.WriteLine($"🔔 Suena: {Path.GetFileNameWithoutExtension(_ruta)} ({_ruta})");
            // Raised before Start returns, on the caller's thread. Android raises completion
            // later, when playback ends.
            Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// After Release this stub still accepts SetDataSource, Prepare and Start again. Android
        /// throws IllegalStateException for any call on a released player.
        /// </summary>
        public void Release() => _preparado = false;
    }
}
