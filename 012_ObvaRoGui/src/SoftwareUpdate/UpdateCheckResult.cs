/*
 * Carries the outcome of one update search to the dialogs: the version found, the download and
 * change-history details, the auto-update setting and any exception. The dialogs read these
 * values, and UpdateErrorMessageBox writes to the setting.
 */
using System;
using ObvaRo.Config;

namespace ObvaRo.Gui.SoftwareUpdate
{
    public class UpdateCheckResult
    {
        public string AppNameFull { get; set; }
        public string AssemblyTitle { get; set; }
        public bool UpdateAvailable { get; set; }
        public bool UpdateDownloaded { get; set; }
        public bool IsAutoSearch { get; set; }
        public bool DisableAutoUpdate { get; set; }
        public Version LatestVersion { get; set; }
        public ConfigValue UpdateRegKey { get; set; }
        public string DownloadFile { get; set; }
        public string ChangeHistoryUrl { get; set; }
        public Exception Exception { get; set; }
    }
}
