/*
 * Version strings for the app and the monitor, each with its minimum required API version.
 */
namespace RenviRix.Utils;

public static class AppInfo
{
    public const string Version = "1.0.41";
    public const string VersionApiMinimaRequerida = "1.0.29";
    
    public const string VersionMonitor = "1.0.4";
    public const string VersionApiMinimaMonitor = "1.0.37";
}
