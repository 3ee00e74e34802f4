/*
 * Runs an update search away from the UI thread and shows the resulting dialogs on the owner
 * window's thread. DoSearchAsync reads or creates the disable-auto-update setting and runs
 * SoftwareUpdateSearch inside Task.Run. It copies the results into an UpdateCheckResult and raises
 * UpdateAvailable, also when the search failed; the one exception is an automatic search with
 * auto-update disabled, which returns without raising it. The two window constructors subscribe
 * ApplicationUpdateAvailable, which shows an error box or a DownloadDialog, and that dialog's
 * install-or-save event opens SaveOrInstallDialog. The icon-only constructor subscribes nothing,
 * so its caller has to handle the event itself.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ObvaRo.Config;


namespace ObvaRo.Gui.SoftwareUpdate
{
    /// <summary>
    /// Provides software update search functionality. 
    /// Searches remote web server for a version of the .msi installer that is newer than the current installed version. 
    /// </summary>
    public class UpdateSearch
    {
        private readonly Assembly assembly;
        private readonly string assemblyTitle;
        private readonly string appName;
        private readonly string appNameFull;
        private readonly System.Windows.Forms.Form formsParent;
        private readonly System.Drawing.Icon icon;
        // Held as object and used in a method of its own: under Mono, which has no WPF, a field of
        // the type Window keeps this class from loading at all.
        private readonly object wpfParent;
        private SoftwareUpdateSearch swUpdateSearch;

        /// <summary>
        /// This is the name of the stored setting; a value of "True" turns automatic searches off.
        /// </summary>
        public static string DisableAutoUpdateRegValueName = "DisableAutoUpdate";

        public static System.Drawing.Point UpdateSearchDialogLoc { get; set; }


        public event EventHandler<UpdateCheckResult> UpdateAvailable;

        public UpdateSearch(string appName, string appNameFull, System.Windows.Forms.Form formsParent, System.Drawing.Icon icon) : this(appName, appNameFull, icon)
        {
            this.formsParent = formsParent;
            UpdateAvailable += ApplicationUpdateAvailable;
        }

        public UpdateSearch(string appName, string appNameFull, Window wpfParent, System.Drawing.Icon icon) : this(appName, appNameFull, icon)
        {
            this.wpfParent = wpfParent;
            UpdateAvailable += ApplicationUpdateAvailable;
        }
        
        public UpdateSearch(string appName, string appNameFull, System.Drawing.Icon icon)
        {
            this.appName = appName;
            this.appNameFull = appNameFull;
            this.icon = icon; 
            assembly = Assembly.GetEntryAssembly();
            var attributes = (AssemblyTitleAttribute[])assembly?.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
            // If there is no entry assembly, the ?. operator yields null attributes and the title
            // becomes null.
            assemblyTitle = attributes != null ? attributes[0].Title : null;
        }

        public async Task DoSearchAsync(bool autoSearch)
        {
            UpdateCheckResult result = new UpdateCheckResult
            {
                AppNameFull = appNameFull,
                AssemblyTitle = assemblyTitle,
                IsAutoSearch = autoSearch
            };
            try
            {
                if (autoSearch) await Task.Delay(1500);

                // When the setting is missing it is created with "False", so automatic searches
                // are on by default.
                result.UpdateRegKey = Configuration.Provider.GetOrCreateValue(appName, DisableAutoUpdateRegValueName, (object)@"False", false);
                result.DisableAutoUpdate = result.UpdateRegKey.BooleanValue;
                // A manual search ignores the setting; only automatic searches stop here.
                if (autoSearch && result.DisableAutoUpdate) return;

                swUpdateSearch = new SoftwareUpdateSearch(assembly, appName);
                // DoSearch reports failure by returning an exception rather than throwing it.
                // Exceptions thrown elsewhere in the try are caught below and stored in the same
                // field.
                result.Exception = await Task.Run(() => swUpdateSearch.DoSearch());
                result.UpdateAvailable = swUpdateSearch.UpdateAvailable;
                result.LatestVersion = swUpdateSearch.LatestVersion;
                result.DownloadFile = swUpdateSearch.DownloadFile;
                result.ChangeHistoryUrl = swUpdateSearch.ChangeHistoryUrl;
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            // The event may be raised on whatever context the await resumed on, so the handlers
            // marshal their dialogs through Invoke.
            UpdateAvailable?.Invoke(this, result);
        }

        private void ApplicationUpdateAvailable(object sender, UpdateCheckResult result)
        {
            // Errors are shown for both manual and automatic searches, and the box can change the
            // auto-update setting.
            if (result.Exception != null)
            {
                Invoke(new Action(() =>
                {
                    UpdateErrorMessageBox.ShowDialog(result.Exception.Message, result.UpdateRegKey);
                }));
            }
            else if (result.UpdateAvailable || !result.IsAutoSearch)
            {
                DownloadDialog downloadDialog = new DownloadDialog(result) { Icon = icon };
                downloadDialog.InstallOrSaveEvent += OnInstallOrSaveEvent;
                Invoke(new Action(() =>
                {
                    downloadDialog.ShowDialog(); 
                }));
            }   
        }

        private void OnInstallOrSaveEvent(object sender, UpdateCheckResult result)
        {
            SaveOrInstallDialog saveOrInstallDialog = new SaveOrInstallDialog(result) { Icon = icon };
            Invoke(new Action(() =>
            {
                saveOrInstallDialog.ShowDialog();
            }));
        }

        private void Invoke(Action action)
        {
            // Only one parent is ever set, so exactly one path runs. With neither parent the
            // action is dropped.
            if (wpfParent != null) InvokeWpf(action);
            formsParent?.Invoke(action);
        }

        private void InvokeWpf(Action action)
        {
            ((Window)wpfParent).Dispatcher.Invoke(action);
        }
    }
}
