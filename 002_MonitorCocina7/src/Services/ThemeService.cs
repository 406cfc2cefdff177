/*
 * Keeps a dark-mode flag in Preferences and applies it as the app's UserAppTheme. LoadInitial uses
 * the stored flag or, when none exists, the platform theme (light without a current application);
 * SetDark updates the property, stores the choice and applies it.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls; // Application, AppTheme, Application.Current
using Microsoft.Maui.Storage;

namespace MonitorCocina7.Services;

public class ThemeService : IThemeService
{
    private const string Key = "ui.theme.dark";
    public bool IsDark { get; private set; }

    public void LoadInitial()
    {
        if (Preferences.Default.ContainsKey(Key))
            IsDark = Preferences.Default.Get(Key, false);
        else
        {
            // toma el tema del sistema
            var sys = Application.Current?.PlatformAppTheme ?? AppTheme.Light;
            IsDark = sys == AppTheme.Dark;
        }
        Apply(IsDark);
    }

    public void SetDark(bool dark)
    {
        IsDark = dark;
        Preferences.Default.Set(Key, dark);
        Apply(dark);
    }

    private static void Apply(bool dark)
    {
        // Without a current Application nothing is applied, though IsDark and the stored
        // preference are already updated.
        if (Application.Current is null) return;

        // Cambia el tema de la app
        Application.Current.UserAppTheme = dark ? AppTheme.Dark : AppTheme.Light;

        MainThread.BeginInvokeOnMainThread(() =>
        {
        });
    }
}
