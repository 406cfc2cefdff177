using Android.Media;
using RenviRix.Models.DTOs;
using MonitorCocina7.Services;

#if ANDROID
namespace MonitorCocina7.Platforms.Android
{
    public class AndroidSound : IPlatformSound
    {
        public Task<IReadOnlyList<(string Uri, string Title)>> GetSystemSoundsAsync()
        {
            var result = new List<(string, string)>();

            var manager = new RingtoneManager(Microsoft.Maui.ApplicationModel.Platform.AppContext);
            manager.SetType(RingtoneType.Notification);

            var cursor = manager.Cursor;
            if (cursor != null && cursor.MoveToFirst())
            {
                do
                {
                    var uri = manager.GetRingtoneUri(cursor.Position)?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(uri))
                    {
                        var title = manager
                            .GetRingtone(cursor.Position)?
                            .GetTitle(Microsoft.Maui.ApplicationModel.Platform.AppContext)
                            ?? "Desconocido";

                        result.Add((uri, title));
                    }
                }
                while (cursor.MoveToNext());
            }

            return Task.FromResult<IReadOnlyList<(string, string)>>(result);
        }

        public Task PlayDefaultAsync(ConfiguracionMonitorDTO cfg)
        {
            var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var ringtone = RingtoneManager.GetRingtone(
                Microsoft.Maui.ApplicationModel.Platform.AppContext,
                uri);

            ringtone?.Play();
            return Task.CompletedTask;
        }

        public Task PlaySystemAsync(ConfiguracionMonitorDTO cfg)
        {
            if (!string.IsNullOrWhiteSpace(cfg.AndroidSystemSoundUri))
            {
                var uri = global::Android.Net.Uri.Parse(cfg.AndroidSystemSoundUri);
                var ringtone = RingtoneManager.GetRingtone(
                    Microsoft.Maui.ApplicationModel.Platform.AppContext,
                    uri);

                ringtone?.Play();
            }
            else
            {
                return PlayDefaultAsync(cfg);
            }

            return Task.CompletedTask;
        }

        // The last player is kept referenced until it ends, so it is not collected mid-sound.
        private MediaPlayer? _player;

        public Task PlayFileAsync(string path)
        {
            var player = new MediaPlayer();
            _player = player;
            // Each player is released when it ends, or at once if it cannot play.
            player.Completion += (_, _) => player.Release();

            try
            {
                player.SetDataSource(path);
                player.Prepare();
                player.Start();
            }
            catch
            {
                player.Release();
                throw;
            }

            return Task.CompletedTask;
        }
    }
}
#endif
