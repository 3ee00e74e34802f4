/*
 * Wraps the scheduler's persisted settings. The constructor fetches or creates one ConfigValue per
 * setting under the "Scheduler" section, each with a default value. The properties then read and
 * write through those values. Booleans default to the string "False". The two path settings fall
 * back to files under local application data and on the desktop. Only changing HoldConnectionsOpen
 * raises an event, so listeners can react to a changed connection policy.
 */
using System;
using Microsoft.Win32;
using ObvaRo.Config;

namespace ObvaRo.Scheduler.Options {
    public class AppOptions {

        /// <summary>
        /// This is raised only when HoldConnectionsOpen actually changes value.
        /// </summary>
        public event EventHandler ConnSettingChanged;

        public const string schedulerRegKeyName = "Scheduler";

        protected const string actionFileKeyName = "ActionFile";
        protected ConfigValue actionFileRK;
        /// <summary>
        /// This path is built from the LocalApplicationData folder of the current user.
        /// </summary>
        public static string defaultActionFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ObvaRo\\Scheduler\\SchedulerSettings.xml";

        protected const string hideOnMinKeyName = "HideOnMinimize";
        protected ConfigValue hideOnMinRK;

        protected const string holdConnOpenKeyName = "HoldIrNetBoxConnsOpen";
        protected ConfigValue holdConnOpenRK;

        protected const string logToFileKeyName = "LogToFile";
        protected ConfigValue logToFileRK;

        protected const string logFilenameKeyName = "LogFilename";
        protected ConfigValue logFilenameRK;
        public static string defaultLogFile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\SchedulerLog.log";

        protected const string showDebuglogOuptutKeyName = "ShowDebugLogOutput";
        protected ConfigValue showDebuglogOuptutRK;

        public AppOptions() {
            actionFileRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, actionFileKeyName, defaultActionFile);
            hideOnMinRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, hideOnMinKeyName, "False");
            holdConnOpenRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, holdConnOpenKeyName, "False");
            logToFileRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, logToFileKeyName, "False");
            logFilenameRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, logFilenameKeyName, defaultLogFile);
            showDebuglogOuptutRK = Configuration.Provider.GetOrCreateValue(schedulerRegKeyName, showDebuglogOuptutKeyName, "False");
        }

        /// <summary>
        /// Setting the current value again returns early, so ConnSettingChanged is not raised
        /// without a real change.
        /// </summary>
        public bool HoldConnectionsOpen {
            get { return holdConnOpenRK.BooleanValue; }
            set {
                if (value == HoldConnectionsOpen) return;
                holdConnOpenRK.Value = value;
                ConnSettingChanged?.Invoke(this, new EventArgs());
            }
        }

        public bool HideWhenMin {
            get { return hideOnMinRK.BooleanValue; }
            set { hideOnMinRK.Value = value; }
        }

        /// <summary>
        /// An empty stored value is replaced with the default path and written back before it is
        /// returned.
        /// </summary>
        public string StateFileName {
            get {
                if (String.IsNullOrEmpty(actionFileRK.StringValue)) actionFileRK.Value = defaultActionFile;
                return actionFileRK.StringValue;
            }
            set { actionFileRK.Value = value; }
        }

        public bool LogToFile {
            get { return logToFileRK.BooleanValue; }
            set { logToFileRK.Value = value; }
        }

        public string LogFilename {
            get {
                // As with StateFileName, an empty value is restored to the desktop default before
                // it is returned.
                if (String.IsNullOrEmpty(logFilenameRK.StringValue)) logFilenameRK.Value = defaultLogFile;
                return logFilenameRK.StringValue;
            }
            set { logFilenameRK.Value = value; }
        }

        public bool ShowDebugLogOutput {
            get { return showDebuglogOuptutRK.BooleanValue; }
            set { showDebuglogOuptutRK.Value = value; }
        }
    }
}
