/*
 * Writes diagnostic entries to a single append-only text file and swallows every failure, so
 * logging never throws to its callers. Info and Error both go through Write. Write resolves the
 * folder with GetLogDirectory and builds one entry: a timestamp, level and source header, a
 * device/app context line from GetEnvironmentContext, the optional message, the optional exception
 * text and a blank separator. It then appends that entry to the file. GetLogFilePath returns the
 * same resolved path without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

namespace MonitorCocina7.Diagnostics
{
    /// <summary>
    /// Logger local append-only real:
    /// - Escribe en AppDataDirectory (Android friendly), con alternativa en LocalApplicationData.
    /// - No sobrescribe jamás.
    /// - Añade contexto del dispositivo/app en cada entrada.
    /// - No lanza excepciones hacia fuera.
    /// </summary>
    internal static class LocalLog
    {
        /// <summary>
        /// Subfolder created under whichever base directory GetLogDirectory picks; GetLogFilePath's
        /// fallback builds the same folder name by hand.
        /// </summary>
        private const string FolderName = "Monitor7Cocina";
        private const string FileName = "error.log";

        public static void Info(string source, string message)
        {
            Write("INFO", source, message, null);
        }

        /// <summary>
        /// The message is optional: when it is null or whitespace, the entry holds only the header,
        /// the context line and the exception text.
        /// </summary>
        public static void Error(string source, Exception ex, string message = null)
        {
            Write("ERROR", source, message, ex);
        }

        private static void Write(string level, string source, string? message, Exception? ex)
        {
            try
            {
                var logDir = GetLogDirectory();
                // CreateDirectory does nothing when the folder already exists, so calling it
                // before every write only matters the first time, when the folder is missing.
                Directory.CreateDirectory(logDir);

                var filePath = Path.Combine(logDir, FileName);

                var sb = new StringBuilder();
                // The timestamp is local time with no offset in the text; the TimeZone field of
                // the context line on the next line is what identifies the zone.
                sb.Append('[').Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("] ");
                sb.Append(level).Append(" [").Append(source).AppendLine("]");
                sb.AppendLine(GetEnvironmentContext());

                if (!string.IsNullOrWhiteSpace(message))
                    sb.AppendLine(message);

                if (ex is not null)
                    sb.AppendLine(ex.ToString());

                // The trailing blank line ends each entry, so consecutive appends stay visually
                // separated in the file.
                sb.AppendLine();

                // Append-only real
                File.AppendAllText(filePath, sb.ToString());
            }
            catch
            {
                // Silencio absoluto: el logger no debe romper la app
            }
        }

        /// <summary>
        /// Uses the same path logic as Write but never creates the folder, so the returned file may
        /// not exist yet; if resolving throws, it rebuilds the LocalApplicationData path directly.
        /// </summary>
        public static string GetLogFilePath()
        {
            try
            {
                return Path.Combine(GetLogDirectory(), FileName);
            }
            catch
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    FolderName,
                    FileName);
            }
        }

        private static string GetLogDirectory()
        {
            try
            {
                // Reading AppDataDirectory sits inside try: an exception or a blank value both
                // drop through to the LocalApplicationData fallback below.
                if (!string.IsNullOrWhiteSpace(FileSystem.AppDataDirectory))
                    return Path.Combine(FileSystem.AppDataDirectory, FolderName);
            }
            catch
            {
            }

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                FolderName);
        }

        /// <summary>
        /// Each field is read in its own try, so one failing property only drops that field instead
        /// of the whole line; the placeholder text appears only when every read fails.
        /// </summary>
        private static string GetEnvironmentContext()
        {
            var parts = new List<string>();

            try { parts.Add($"Platform={DeviceInfo.Platform}"); } catch { }
            try { parts.Add($"DeviceType={DeviceInfo.DeviceType}"); } catch { }
            try { parts.Add($"Model={DeviceInfo.Model}"); } catch { }
            try { parts.Add($"Manufacturer={DeviceInfo.Manufacturer}"); } catch { }
            try { parts.Add($"OS={DeviceInfo.VersionString}"); } catch { }
            try { parts.Add($"AppVersion={AppInfo.VersionString}"); } catch { }
            try { parts.Add($"Build={AppInfo.BuildString}"); } catch { }
            try { parts.Add($"Package={AppInfo.PackageName}"); } catch { }
            try { parts.Add($"Machine={Environment.MachineName}"); } catch { }
            try { parts.Add($"User={Environment.UserName}"); } catch { }
            try { parts.Add($"64BitOS={Environment.Is64BitOperatingSystem}"); } catch { }
            try { parts.Add($"Process64={Environment.Is64BitProcess}"); } catch { }
            try { parts.Add($"Culture={CultureInfo.CurrentCulture.Name}"); } catch { }
            try { parts.Add($"UICulture={CultureInfo.CurrentUICulture.Name}"); } catch { }
            try { parts.Add($"TimeZone={TimeZoneInfo.Local.Id}"); } catch { }

            return parts.Count > 0
                ? string.Join(" | ", parts)
                : "Contexto de dispositivo no disponible.";
        }
    }
}
