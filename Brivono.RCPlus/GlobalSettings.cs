/*
 * Provides one lazily created settings object for the process. Its constructor starts from the
 * current UI culture, then reads settings.ini and applies only the values that parse; a malformed
 * or unknown entry leaves that setting at its default. SaveAppSetting writes all five settings
 * back in the same key=value form, so the next start reads what was saved. Every folder property
 * resolves DataPath again on each access, so the environment variable is read each time. Each
 * property also creates its folder when missing, so callers can rely on the folder existing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Application folders and settings. Everything lives under one data folder:
    /// %LOCALAPPDATA%\Brivono\RCPlus, or the folder named by the environment variable RCPLUS_DATA.
    /// The flags, the UI culture and the server end point are kept as "key=value" lines in
    /// settings.ini in that folder, read when first used and written by SaveAppSetting.
    /// </summary>
    public class GlobalSettings
    {
        public const string DataPathVariable = "RCPLUS_DATA";
        private const string SettingsFileName = "settings.ini";

        private static GlobalSettings instance;

        public static GlobalSettings Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalSettings();
                }
                return instance;
            }
        }

        /// <summary>
        /// The program's own folder.
        /// </summary>
        public static string StartupPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        private GlobalSettings()
        {
            // Set before the file is read, so a missing file or an unusable UICulture value leaves
            // the user's current UI culture in place.
            this.CurrentUICulture = CultureInfo.CurrentUICulture;
            string fileName = Path.Combine(this.DataPath, SettingsFileName);
            if (!File.Exists(fileName))
            {
                return;
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                // The line is split at the first '='. Requiring i > 0 skips lines with no '=' and
                // lines whose key would be empty. Keys are trimmed and matched case-insensitively,
                // and a later duplicate key overwrites an earlier one. For example, "debugmode =
                // True" sets key DebugMode to "True".
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            string value;
            bool flag;
            // bool.TryParse ignores case, so it accepts the "True"/"False" text that
            // SaveAppSetting writes. Any other text leaves the flag false.
            if (values.TryGetValue("AdvancedMode", out value) && bool.TryParse(value, out flag)) this.AdvancedMode = flag;
            if (values.TryGetValue("DebugMode", out value) && bool.TryParse(value, out flag)) this.DebugMode = flag;
            if (values.TryGetValue("SkipFailedSerialPort", out value) && bool.TryParse(value, out flag)) this.SkipFailedSerialPort = flag;
            if (values.TryGetValue("UICulture", out value) && value.Length > 0)
            {
                // An unknown culture name is ignored and the current UI culture stays.
                try { this.CurrentUICulture = CultureInfo.GetCultureInfo(value); }
                catch (CultureNotFoundException) { }
            }
            if (values.TryGetValue("ServerEndPoint", out value))
            {
                // Splitting at the last colon leaves earlier colons in the host. For example,
                // "server:8080" gives host "server" and port 8080. A value with no colon, or a
                // non-numeric port, leaves ServerEndPoint null.
                int i = value.LastIndexOf(':');
                int port;
                if (i > 0 && int.TryParse(value.Substring(i + 1), out port))
                {
                    this.ServerEndPoint = new DnsEndPoint(value.Substring(0, i), port);
                }
            }
        }

        /// <summary>
        /// Writes the settings file.
        /// </summary>
        public void SaveAppSetting()
        {
            var sb = new StringBuilder();
            sb.AppendLine("AdvancedMode=" + this.AdvancedMode);
            sb.AppendLine("DebugMode=" + this.DebugMode);
            sb.AppendLine("SkipFailedSerialPort=" + this.SkipFailedSerialPort);
            sb.AppendLine("UICulture=" + this.CurrentUICulture.Name);
            // A null end point is saved with no text after '='. On reload no colon is found, so
            // ServerEndPoint stays null.
            sb.AppendLine("ServerEndPoint=" + (this.ServerEndPoint == null ? "" : this.ServerEndPoint.Host + ":" + this.ServerEndPoint.Port));
            File.WriteAllText(Path.Combine(this.DataPath, SettingsFileName), sb.ToString(), Encoding.UTF8);
        }

        public CultureInfo CurrentUICulture { get; set; }

        public bool AdvancedMode { get; set; }

        public bool DebugMode { get; set; }

        public bool SkipFailedSerialPort { get; set; }

        public DnsEndPoint ServerEndPoint { get; set; }

        /// <summary>
        /// The per-user data folder.
        /// </summary>
        private string DataPath
        {
            get
            {
                // The environment variable wins whenever it is set to a non-empty value.
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brivono", "RCPlus");
                }
                return GetFolder(path);
            }
        }

        /// <summary>
        /// Packages put here are added to the library on the next reload.
        /// </summary>
        public string AutomaticallyAddPath { get { return GetFolder(Path.Combine(this.DataPath, "Import")); } }

        public string DownloadPath { get { return GetFolder(Path.Combine(this.DataPath, "Downloads")); } }

        public string ResourceCachePath { get { return GetFolder(Path.Combine(this.DataPath, "Cache")); } }

        public string DownloadTempPath { get { return GetFolder(Path.Combine(this.DataPath, "Temp")); } }

        public string RCPlusFiles { get { return GetFolder(Path.Combine(this.DataPath, "Files")); } }

        public string MPToolFiles { get { return GetFolder(Path.Combine(this.DataPath, "MPTool")); } }

        /// <summary>
        /// The licence file of a resource on a device.
        /// </summary>
        public string GetLicenseFile(Guid deviceIsn, Guid resourceId)
        {
            // Only DataPath is created here; the Licenses folder and the per-device folder under
            // it are not. The "N" format gives 32 hex digits without hyphens.
            return Path.Combine(this.DataPath, "Licenses", deviceIsn.ToString("N").ToLower(), resourceId.ToString("N").ToLower() + ".lic");
        }

        public string GetUserDataPath(long userId)
        {
            return GetFolder(Path.Combine(this.DataPath, "Users", userId.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders, so a nested path such as
        /// Users\42 appears in one call.
        /// </summary>
        private static string GetFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
