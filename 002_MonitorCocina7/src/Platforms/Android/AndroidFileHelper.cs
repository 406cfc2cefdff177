/*
 * Writes a byte array as a text/plain file in the public Downloads folder and reports where it
 * went. On API 29 and later it inserts a MediaStore entry and returns only its content Uri. On
 * older versions it writes to the Downloads directory directly and returns both the path and a
 * file Uri. A (null, null) result means nothing was created; exceptions on the MediaStore path are
 * not caught here.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Net;

namespace MonitorCocina7.Platforms.Android
{
    public static class AndroidFileHelper
    {
        public static (string path, global::Android.Net.Uri? uri) SaveToDownloads(string fileName, byte[] bytes)
        {
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                var resolver = global::Android.App.Application.Context.ContentResolver;

                var values = new ContentValues();
                values.Put(MediaStore.IMediaColumns.DisplayName, fileName);
                values.Put(MediaStore.IMediaColumns.MimeType, "text/plain");
                // IsPending keeps the entry pending while the bytes are written; the flag is
                // cleared only after the stream has been closed.
                values.Put(MediaStore.IMediaColumns.IsPending, 1);
                values.Put(MediaStore.IMediaColumns.RelativePath, global::Android.OS.Environment.DirectoryDownloads);

                var collection = MediaStore.Downloads.ExternalContentUri;
                var uri = resolver.Insert(collection, values);
                if (uri is null)
                    return (null, null);

                using (var stream = resolver.OpenOutputStream(uri, "w"))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }

                var done = new ContentValues();
                done.Put(MediaStore.IMediaColumns.IsPending, 0);
                resolver.Update(uri, done, null, null);

                return (null, uri);
            }

            try
            {
                var downloads = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads);
                downloads?.Mkdirs();

                var file = new Java.IO.File(downloads, fileName);
                // FileMode.Create truncates any existing file with the same name.
                using var fs = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);
                fs.Write(bytes, 0, bytes.Length);

                return (file.AbsolutePath, global::Android.Net.Uri.FromFile(file));
            }
            catch
            {
                return (null, null);
            }
        }
    }
}
