using MonitorCocina7.Services;

namespace MonitorCocina7.Platforms.Android
{
    /// <summary>
    /// Tanca l'aplicació: finalitza les activitats i mata el procés.
    /// </summary>
    public class AppCloser : IAppCloser
    {
        public void CloseApp()
        {
            // Finishes every activity in the task before the process is killed, so no activity is
            // left on screen.
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.FinishAffinity();
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }
    }
}
