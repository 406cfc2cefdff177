// Sustituto de MAUI Essentials y de MAUI Controls para el dispositivo: lo que el dispositivo y la
// app informan, el hilo principal, el portapapeles, compartir, la voz (una línea en la salida
// estándar en lugar del altavoz) y Application.Current, que aquí es null (no hay objeto MAUI).
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme
    {
        Light = 1,
        Dark = 2
    }

    public static class AppInfo
    {
        private static AssemblyName? App => Assembly.GetEntryAssembly()?.GetName();

        public static string VersionString => App?.Version?.ToString(3) ?? "1.0.0";
        public static string BuildString => App?.Version?.Revision.ToString() ?? "0";
        public static string PackageName => App?.Name ?? "MonitorCocina7";
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public static class Platform
    {
        /// <summary>No hay Activity: la app no corre dentro de Android.</summary>
        public static global::Android.App.Activity? CurrentActivity => null;

        public static global::Android.Content.Context AppContext => global::Android.App.Application.Context;
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public static class Clipboard
    {
        private static string? _texto;

        public static Task SetTextAsync(string? text)
        {
            _texto = text;
            return Task.CompletedTask;
        }

        public static Task<string?> GetTextAsync() => Task.FromResult(_texto);
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string? Title { get; set; }
        public ShareFile? File { get; set; }
    }

    public interface IShare
    {
        Task RequestAsync(ShareFileRequest request);
    }

    public static class Share
    {
        public static IShare Default { get; } = new CompartirSalida();

        /// <summary>Compartir: una línea en la salida estándar con el archivo compartido.</summary>
        private sealed class CompartirSalida : IShare
        {
            public Task RequestAsync(ShareFileRequest request)
            {
                Console.WriteLine($"📤 Compartido: {request.Title} → {request.File?.FullPath}");
                return Task.CompletedTask;
            }
        }
    }
}

namespace Microsoft.Maui.Controls
{
    using Microsoft.Maui.ApplicationModel;

    public class Application
    {
        /// <summary>Sin aplicación MAUI: siempre null.</summary>
        public static Application? Current => null;

        public AppTheme PlatformAppTheme => AppTheme.Light;
        public AppTheme UserAppTheme { get; set; }
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Nombre)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform WinUI { get; } = new("WinUI");
        public static DevicePlatform iOS { get; } = new("iOS");

        public override string ToString() => Nombre;
    }

    public enum DeviceType
    {
        Virtual = 2
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Model => "Tableta simulada";
        public static string Manufacturer => "stubs/Plataforma";
        public static string VersionString => "14";
    }
}

namespace Microsoft.Maui.Media
{
    public interface ITextToSpeech
    {
        Task SpeakAsync(string text);
    }

    public static class TextToSpeech
    {
        public static ITextToSpeech Default { get; } = new VozSalida();

        /// <summary>La voz: una línea en la salida estándar con lo que se dice.</summary>
        private sealed class VozSalida : ITextToSpeech
        {
            public Task SpeakAsync(string text)
            {
                Console.WriteLine($"🗣 Voz: {text}");
                return Task.CompletedTask;
            }
        }
    }
}
