/*
 * Main WPF window of a scheduler that keeps scheduled actions and macros in one XML state file and
 * tracks a default output device. Startup sets up options and logging, builds the device menu from
 * a hardware search, and loads the state file named on the command line or in the options. If no
 * state is loaded, it starts a new, freshly named file. Loaded and added actions are shown through
 * listViewItems. Each action's worker ActionDone event refreshes its row and rewrites the whole
 * file through SaveState. All edits, macro changes and the saved default device go through the
 * static appState, and error boxes are marshalled to the UI thread.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Win32;
using NLog;
using ObvaRo.Config;
using ObvaRo.Gui;
using ObvaRo.Gui.IROutput;
using ObvaRo.Gui.MacroEditor;
using ObvaRo.Gui.ObvaRoList;
using ObvaRo.Gui.SoftwareUpdate;
using ObvaRo.Macro;
using ObvaRo.Scheduler.Logging;
using ObvaRo.Scheduler.Options;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;
using Application = System.Windows.Forms.Application;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using Form = System.Windows.Forms.Form;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MessageBox = System.Windows.MessageBox;
using NotifyIcon = ObvaRo.WpfGui.NotifyIcon;
using ToolStripItem = System.Windows.Forms.ToolStripItem;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Window = System.Windows.Window;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace ObvaRo.Scheduler{
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
    public partial class Scheduler : Window{
        protected const string UHANDLED_ERR_MSG = "Unhandled error - please contact ObvaRo support - support@vendor.example";
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Bound as the list view's ItemsSource in the constructor, so adding or removing rows here
        /// updates the view; entries pair one-to-one with the actions in appState.
        /// </summary>
        private readonly ObservableCollection<ScheduledActionListViewData> listViewItems = new ObservableCollection<ScheduledActionListViewData>();

        protected readonly AppOptions options;

        /// <summary>
        /// Static so the static CreateWorkerInstance can hand workers the current state;
        /// ClearupAllActions, LoadState and NewState replace or empty it, and SaveState serializes
        /// it.
        /// </summary>
        protected static SchedulerState appState;

        protected MacroEditorDialog macroEditor;

        protected LocationInfo defaultLocInfo;

        /// <summary>
        /// Setting this persists the device's unique key to the configuration value and refreshes
        /// the cached defaultRr. Before defaultRrRk is assigned in the constructor, only the field
        /// changes.
        /// </summary>
        public LocationInfo DefaultLocInfo{
            get => defaultLocInfo;
            set{
                defaultLocInfo = value;
                if(defaultRrRk == null) return;
                defaultRrRk.Value = defaultLocInfo.GetUniqueKey();
                defaultRr = (string) defaultRrRk.Value;
            }
        }

        /// <summary>
        /// Cached device key from the configuration value; the literal string "null" (the value's
        /// default) means no device has been chosen.
        /// </summary>
        protected string defaultRr;
        /// <summary>
        /// Configuration value under section "Scheduler", name "DefaultObvaRo", created with "null"
        /// when absent; written through the DefaultLocInfo setter.
        /// </summary>
        protected readonly ConfigValue defaultRrRk;

        /// <summary>
        /// One menu item per device found by the last search; SelectDefaultObvaRo walks this array
        /// to set the check marks.
        /// </summary>
        protected ObvaRoWpfMenuItem[] rrMIs;

        protected bool startMinimized;

        protected IROutputGroupEditor outputGroupDlg;

        /// <summary>
        /// Set by FindRRsMenuItemClick before the search starts, and closed by FindRRs once the
        /// search returns.
        /// </summary>
        protected ObvaRoSearchDialog searchDlg;

        private readonly System.ComponentModel.IContainer components;

        /// <summary>
        /// Tray icon owned by components; its menu offers Show and Exit, and double-clicking it
        /// restores the window.
        /// </summary>
        private readonly NotifyIcon notifyIcon;
        private readonly ContextMenuStrip notifyIconContextMenu;
        private readonly ToolStripMenuItem showSchedulerCMenuItem;
        private readonly ToolStripMenuItem exitSchedulerCMenuItem;
        /// <summary>
        /// Decoded once from the application icon resource and reused for the tray icon and most
        /// dialogs.
        /// </summary>
        private readonly System.Drawing.Icon winformsIcon;


        /// <summary>
        /// Passed into every SchedulerState that LoadState or NewState creates, and subscribed to
        /// option changes about connection settings.
        /// </summary>
        private readonly Rr4ConnectionManager rr4ConnectionManager;

        private readonly SchedulerLogManager schedulerLogManager;
        /// <summary>
        /// Null while no log window is open; LogWindowClosed clears it so the next menu click
        /// builds a new one.
        /// </summary>
        private LogWindow logWindow;

        /// <summary>
        /// Created on first use by DoUpdateSearch and reused for later searches.
        /// </summary>
        private UpdateSearch updateSearch;

        /// <summary>
        /// The order of steps matters. Options must exist before logging and the connection
        /// manager. defaultRr is read before CreateRRMenuItems uses it. The connection manager
        /// exists before any load assigns it to appState. Any exception is shown in a box rather
        /// than escaping the constructor.
        /// </summary>
        public Scheduler(){
            try{
                Application.EnableVisualStyles();
                // The handlers are hooked first, so faults raised later from the dispatcher or any
                // thread end in an error box and shutdown.
                System.Windows.Application.Current.DispatcherUnhandledException += ApplicationThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

                InitializeComponent();
                CheckRegKey.DoCheck();
                // Binding happens right after InitializeComponent, so rows added by the later
                // state load appear at once.
                scheduleListView.ItemsSource = listViewItems;

                var iconStreamInfo = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/SchedulerWPF;component/App.ico", UriKind.RelativeOrAbsolute));
                winformsIcon = new System.Drawing.Icon(iconStreamInfo.Stream);


               ComponentResourceManager resources = new ComponentResourceManager(typeof(Scheduler));
                this.components = new Container();
                this.notifyIcon = new NotifyIcon(this.components);
                this.notifyIconContextMenu = new ContextMenuStrip();
                this.showSchedulerCMenuItem = new ToolStripMenuItem();
                this.exitSchedulerCMenuItem = new ToolStripMenuItem();

                this.notifyIcon.ContextMenu = this.notifyIconContextMenu;
                this.notifyIcon.Icon = winformsIcon;
                this.notifyIcon.Text = "ObvaRo Scheduler";
                this.notifyIcon.Visible = true;
                this.notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIconDoubleClick);
                
                this.notifyIconContextMenu.Items.AddRange(new ToolStripItem[] { this.showSchedulerCMenuItem, this.exitSchedulerCMenuItem});

                this.showSchedulerCMenuItem.Text = "Show Scheduler";
                this.showSchedulerCMenuItem.Click += new System.EventHandler(this.ShowSchedulerCMenuItemClick);

                this.exitSchedulerCMenuItem.Text = "Exit Scheduler";
                this.exitSchedulerCMenuItem.Click += new System.EventHandler(this.ExitSchedulerCMenuItemClick);

                options = new AppOptions();
                
                schedulerLogManager = new SchedulerLogManager(options);
                // File logging starts only when the option is set; OptionsMenuItemClick reapplies
                // both logging settings after the options dialog.
                if(options.LogToFile){
                    schedulerLogManager.StartFileLogging();
                }
                schedulerLogManager.ShowDebugLogOutput = options.ShowDebugLogOutput;

                defaultRrRk = Configuration.Provider.GetOrCreateValue("Scheduler", "DefaultObvaRo", "null", false);
                defaultRr = (string) defaultRrRk.Value;
                LocationInfo[] locationInfos = ObvaRo.Util.RRUtil.FindRedRats();
                CreateRRMenuItems(locationInfos);

                rr4ConnectionManager = new Rr4ConnectionManager(options.HoldConnectionsOpen);
                // From here on, changing connection settings in the options is forwarded to the
                // connection manager.
                options.ConnSettingChanged += rr4ConnectionManager.OptionsIrNetBoxConnSettingChanged;

                string[] args = Environment.GetCommandLineArgs();
                // args[0] is the executable path, so a file argument makes the length 2. Any files
                // after the first are reported and ignored; for example, three files opens only
                // the first.
                if(args.Length > 1){
                    if(args.Length > 2){
                        MessageBox.Show("Opening multiple files from the command line is not supported");   
                    }
                    LoadStateFromCommandLine(args[1]);
                }
                else{
                    LoadStateFromRegistry();
                }
                SetTitle();

                // true marks this as the automatic startup check, as opposed to the menu-driven
                // check in UpdateSearchMenuItemClick.
                DoUpdateSearch(true);
            }
            catch(Exception e){
                ShowExceptionBox("Error starting Scheduler", e);
            }
            finally{
                // Runs even after a failed startup, so the window always ends up with a state to
                // edit, created by NewState when none was loaded.
                try{
                    if(appState == null){
                        NewState();
                    }
                }
                catch(Exception e1){
                    ShowExceptionBox("Error on startup", e1);
                }
            }
        }

        /// <summary>
        /// Shows the error modally and then shuts the application down, for exceptions raised on
        /// any thread.
        /// </summary>
        protected void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e){
            ShowDialogExceptionBox("Unhandled error - please contact ObvaRo support - support@vendor.example: ", (Exception) e.ExceptionObject);
            CloseApplication();
        }

        /// <summary>
        /// Same handling for exceptions that reach the WPF dispatcher.
        /// </summary>
        protected void ApplicationThreadException(object sender, DispatcherUnhandledExceptionEventArgs e){
            ShowDialogExceptionBox("Unhandled error - please contact ObvaRo support - support@vendor.example: ", e.Exception);
            CloseApplication();
        }

        
        protected void DoUpdateSearch(bool autoCheck){
            if(updateSearch == null){
                updateSearch = new UpdateSearch("Scheduler", "Scheduler", this, winformsIcon);
            }
              // The search runs on the thread pool and is not awaited, so startup and the menu
              // click return immediately.
              Task.Run(async () => {
                             await updateSearch.DoSearchAsync(autoCheck);
                        });
          
        }

        /// <summary>
        /// Called by SchedulerFormClosing and the Exit menu. It disposes logging and every device
        /// handle, then hides the tray icon so it does not linger after shutdown.
        /// </summary>
        protected void CloseApplication(){
            schedulerLogManager.Dispose();
            ObvaRo.Util.RRUtil.DisposeOfAllRedRats();
            if(this.notifyIcon != null){
                this.notifyIcon.Visible = false;
            }
            System.Windows.Application.Current.Shutdown();
        }

        protected void LoadStateFromRegistry(){
            LoadState(options.StateFileName);
        }

        /// <summary>
        /// The file name is stored in the options first, so SaveState and SetTitle refer to the
        /// file given on the command line.
        /// </summary>
        protected void LoadStateFromCommandLine(string fName){
            options.StateFileName = fName;
            LoadState(fName);
        }

        /// <summary>
        /// A missing file returns before anything is cleared, leaving the current state as it was.
        /// Otherwise the current actions are torn down before parsing, so a parse failure leaves a
        /// new empty state rather than the old one.
        /// </summary>
        protected void LoadState(string fName){
            FileInfo stateFile = new FileInfo(fName);
            if(!stateFile.Exists) return;
            bool needToSave = false;
            bool hasBeenChanged = false;
            try{
                ClearupAllActions();
                try{
                    // The raw XML goes through MapOldSignalObjectsToNew before deserialization, so
                    // files with the older signal layout still load.
                    appState = GenericXmlSerializer<SchedulerState>.FromString(Serializer.MapOldSignalObjectsToNew(File.ReadAllText(fName))).Object;
                    appState.Rr4ConnectionManager = rr4ConnectionManager;
                }
                catch(System.InvalidOperationException e){
                    MessageBox.Show("The XML file has not been recognized - please make sure it contains Scheduler settings information [" + e.Message + "]", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    NewState();
                }

                if(appState != null){
                    // Duplicate names are renamed in place; a rename means the file must be
                    // rewritten.
                    needToSave = CheckActionNamesUnique(appState);
                    // Rows are added in name order; the order in appState.Actions is left
                    // unchanged.
                    var orderedActions = from action in appState.Actions orderby action.Name select action;
                    foreach(ScheduledAction action in orderedActions){
                        bool enableState = action.Enabled;
                        ScheduledActionListViewData sa = new ScheduledActionListViewData(action, this);
                        listViewItems.Add(sa);
                        // Both handlers are attached before CommitToWorker, so a run completed by
                        // the worker updates the row and saves the file.
                        action.Worker.ActionDone += sa.ActionDone;
                        action.Worker.ActionDone += WorkerOnActionDone;
                        action.CommitToWorker(false);
                        
                        // If committing to the worker changed the Enabled flag, the file no longer
                        // matches memory and is rewritten in the finally block.
                        if(action.Enabled != enableState){
                            hasBeenChanged = true;
                        }
                    }
                }
            }
            finally{
                logger.Info("Have opened Scheduler file {0}", stateFile.FullName);
                // Saving happens even when an exception is propagating, so renames made before the
                // failure still reach the file.
                if(needToSave || hasBeenChanged){
                    SaveState();
                }

                if(appState == null){
                    NewState();
                }
            }
        }

        /// <summary>
        /// Clears the view first; with no state yet there are no workers to release. Each action is
        /// removed from the state and disposed.
        /// </summary>
        private void ClearupAllActions(){
            listViewItems.Clear();
            if(appState == null) return;
            foreach(ScheduledAction scheduledAction in appState.Actions){
                appState.RemoveScheduledAction(scheduledAction);
                scheduledAction.Dispose();
            }
        }

        /// <summary>
        /// Any finished run rewrites the whole state file, so changes the worker made to the action
        /// persist.
        /// </summary>
        private void WorkerOnActionDone(Object sender, EventArgs eventArgs)
        {
            SaveState();
        }

        /// <summary>
        /// Builds an empty state saved to a file name not yet on disk, then makes that file the
        /// current one.
        /// </summary>
        protected void NewState(){
            ClearupAllActions();
            macroEditor?.Close();
            // Greedy matching means filename captures everything before the last dot and extension
            // everything after it. For example, "C:\d\actions.xml" gives "C:\d\actions" and
            // ".xml".
            Regex regex = new Regex(@"^(?<filename>.*)(_[1-9]+)*\.(?<extension>.*)");
            Match match = regex.Match(AppOptions.defaultActionFile);
            string xmlFileName = match.Result("${filename}");
            string extn = match.Result(".${extension}");

            appState = new SchedulerState(){Rr4ConnectionManager = rr4ConnectionManager};
            FileInfo fi = new FileInfo(AppOptions.defaultActionFile);
            int counter = 1;
            // Candidates are tried in turn: the default name, then name_1, name_2 and so on. If
            // actions.xml and actions_1.xml exist, the loop stops at actions_2.xml with counter 3.
            while(fi.Exists){
                fi = new FileInfo(xmlFileName + "_" + counter + extn);
                counter++;
            }
            options.StateFileName = fi.FullName;
            SaveState();
            SetTitle();
            logger.Info("Have created new Scheduler file {0}",fi.FullName);
        }

        /// <summary>
        /// Overwrites the whole file with the current appState, creating the directory first so a
        /// new path under a missing folder still saves.
        /// </summary>
        internal void SaveState(){
            FileInfo fi = new FileInfo(options.StateFileName);
            if(!fi.Directory.Exists){
                fi.Directory.Create();
            }
            XmlSerializer xs = new XmlSerializer(typeof(SchedulerState));
            // Callers that lock the same window object cannot write the file at the same time,
            // such as ActionDone callbacks arriving close together.
            lock(this){
                StreamWriter writer = new StreamWriter(fi.FullName);
                xs.Serialize(writer, appState);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Scans every later action against all earlier ones, case-insensitively, and renames the
        /// later one on a clash. For example, names "A", "a", "A" become "A", "a-1", "A-2", because
        /// "A-1" already matches "a-1". Returns true if anything was renamed.
        /// </summary>
        protected bool CheckActionNamesUnique(SchedulerState state){
            bool hasChanged = false;
            ScheduledAction[] actions = state.Actions;
            for(int i = 1; i < actions.Count(); i++){
                ScheduledAction sa = actions[i];
                for(int j = 0; j < i; j++){
                    if(sa.Name.Equals(actions[j].Name, StringComparison.InvariantCultureIgnoreCase)){
                        // The rename checks the whole state, so the new name also avoids names
                        // further down the array.
                        sa.Name = FindUniqueActionName(sa.Name, state);
                        hasChanged = true;
                        break;
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// The trimmed name is returned unchanged if no action already uses it, ignoring case.
        /// Otherwise "-1", "-2" and so on are appended until a free name is found, so "New Event"
        /// becomes "New Event-1".
        /// </summary>
        public static string FindUniqueActionName(string currentName, SchedulerState state){
            currentName = currentName.Trim();
            // Because nameRoot is greedy it captures the whole trimmed name; a name such as
            // "Task-1" that is taken yields "Task-1-1".
            Regex r = new Regex(@"(?<nameRoot>.*)([\-0-9]*)$");
            string nameRoot = r.Match(currentName).Groups["nameRoot"].Value;
            int counter = 1;
            while(state.Actions.Any(a => a.Name.Equals(currentName, StringComparison.InvariantCultureIgnoreCase))){
                currentName = $"{nameRoot}-{counter++}";
            }
            return currentName;
        }

        /// <summary>
        /// The worker is built against whatever appState is current at the time of the call.
        /// </summary>
        public static ScheduledActionWorker CreateWorkerInstance(ScheduledAction action){
            return new ScheduledActionWorker(action, appState);
        }

        protected void SetTitle(){
            // Only the file name appears in the title, not its folder.
            FileInfo fi = new FileInfo(options.StateFileName);
            Title = "ObvaRo Scheduler - " + fi.Name;
        }

        /// <summary>
        /// Runs on a thread-pool thread, started when the search dialog is shown. Existing device
        /// handles are released before the new search. UI work is marshalled back through the
        /// dispatcher.
        /// </summary>
        protected void FindRRs(){
            try{
                ObvaRo.Util.RRUtil.DisposeOfAllRedRats();
                LocationInfo[] rrs = ObvaRo.Util.RRUtil.FindRedRats();
                // BeginInvoke queues the menu rebuild on the UI thread without waiting for it.
                Dispatcher.BeginInvoke(new CreateRRMenuItemsDelegate(CreateRRMenuItems), new[]{rrs});

                ObvaRoListDialog dlg = new ObvaRoListDialog(){Icon = winformsIcon};
                foreach(LocationInfo li in rrs){
                    dlg.AddObvaRo(li);
                }
                // The search dialog belongs to another thread, so it is closed through Invoke when
                // called from a different one.
                if(searchDlg.InvokeRequired){
                    CloseDialogCallback d = searchDlg.Close;
                    searchDlg.Invoke(d, null);
                }
                else{
                    searchDlg.Close();
                }
                dlg.ShowDialog();

                // Closing the list without a choice leaves the current default device in place.
                if(dlg.SelectedLocInfo == null) return;
                Dispatcher.Invoke(new SelectDefaultObvaRoDelegate(SelectDefaultObvaRo), new object[]{dlg.SelectedLocInfo});
            }
            catch(Exception e){
                ShowExceptionBox("Error looking for ObvaRo devices.", e);
            }
        }

        /// <summary>
        /// Rebuilds the device submenu and picks the default device. A saved key is matched
        /// exactly. With no saved key, the first ObvaRoXUsbLocationInfo is used. If no device
        /// matches, nothing is selected.
        /// </summary>
        protected void CreateRRMenuItems(LocationInfo[] rrs){
            // The array is replaced, not extended, so devices missing from the latest search drop
            // out of the menu.
            rrMIs = new ObvaRoWpfMenuItem[rrs.Length];
            for(int i = 0; i < rrs.Length; i++){
                rrMIs[i] = new ObvaRoWpfMenuItem(rrs[i]){
                    IsEnabled = true, 
                    Visibility = Visibility.Visible,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                rrMIs[i].Click += ObvaRoMenuItemClick;
            }
            selObvaRoMenuItem.ItemsSource = rrMIs;

            if(rrs.Length > 0){
                if(defaultRr != null && !defaultRr.Equals("null")){
                    // SingleOrDefault yields null when no device has the saved key, and throws
                    // InvalidOperationException if two devices report the same key. With an empty
                    // list, defaultLocInfo keeps its earlier value.
                    defaultLocInfo = rrs.SingleOrDefault(rr => rr.GetUniqueKey().Equals(defaultRr));
                }
                else{
                    // Sets the field, not the property, so picking a device automatically does not
                    // overwrite the stored key until SelectDefaultObvaRo runs below.
                    defaultLocInfo = rrs.FirstOrDefault(rr => rr is ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbLocationInfo);
                }
            }
            if(DefaultLocInfo != null){
                SelectDefaultObvaRo(DefaultLocInfo);
            }
        }

        /// <summary>
        /// A null action, such as one returned by a cancelled dialog path, is ignored. Otherwise it
        /// is wired up the same way LoadState wires loaded actions, added to appState and saved.
        /// </summary>
        protected void AddScheduledAction(ScheduledAction sa){
            if(sa == null) return;
            ScheduledActionListViewData saNext = new ScheduledActionListViewData(sa, this);
            listViewItems.Add(saNext);
            sa.Worker.ActionDone += saNext.ActionDone;
            sa.Worker.ActionDone += WorkerOnActionDone;
            appState.AddScheduledAction(sa);
            SaveState();
        }

        /// <summary>
        /// Only the first selected row is edited. The dialog works on the action object itself, so
        /// after it closes only the row display and the file need refreshing.
        /// </summary>
        protected void EditScheduledAction(){
            IList items = scheduleListView.SelectedItems;
            if(items.Count <= 0) return;
            ScheduledActionListViewData saNext = items[0] as ScheduledActionListViewData;
            if(saNext == null) return;
            EditScheduledAction editSa = new EditScheduledAction(saNext.ScheduledAction,false,appState);
            bool? res = editSa.ShowDialog();
            // Only an explicit false cancels; a true or null result clears the error flag, redraws
            // and saves.
            if(res == false) return;
            saNext.InError = false;
            saNext.UpdateDisplay();
            SaveState();
        } 

        protected void DeleteScheduledAction(){
            IList items = scheduleListView.SelectedItems;
            if(items.Count <= 0) return;
            
            bool isSingle = items.Count == 1;
            MessageBoxResult dlgRes = MessageBox.Show(
                isSingle ? "Are you sure you want to delete this scheduled action?" : "Are you sure you want to delete these scheduled actions?",
                "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(dlgRes != MessageBoxResult.Yes) return;

            // The selection is copied with ToList because removing rows from listViewItems also
            // changes SelectedItems during the loop.
            foreach(ScheduledActionListViewData saNext in items.Cast<ScheduledActionListViewData>().ToList()){
                listViewItems.Remove(saNext);
                ScheduledAction sa = saNext.ScheduledAction;
                appState.RemoveScheduledAction(sa);
                // Both handlers are detached before Dispose, so the disposed worker no longer
                // holds references to the row or this window.
                sa.Worker.ActionDone -= WorkerOnActionDone;
                
                sa.Worker.ActionDone -= saNext.ActionDone;
                sa.Dispose();
            }
            SaveState();
        }

        /// <summary>
        /// Applies the flag to every selected row and passes it to CommitToWorker, then saves once
        /// for the whole batch.
        /// </summary>
        protected void SetActionEnabled(bool enable){
            IList items = scheduleListView.SelectedItems;
            if(items.Count <= 0) return;
            foreach(ScheduledActionListViewData saNext in items.Cast<ScheduledActionListViewData>().ToList()){
                saNext.ScheduledAction.Enabled = enable;
                saNext.InError = false;
                saNext.ScheduledAction.CommitToWorker(enable);
                saNext.UpdateDisplay();
            }
            SaveState();
        }

        /// <summary>
        /// Keeps a single modeless editor: the first call builds and shows it, and later calls only
        /// bring it forward.
        /// </summary>
        public void ShowMacroEditor(){
            if(macroEditor == null){
                macroEditor = new MacroEditorDialog();
                var iconStreamInfo = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/SchedulerWPF;component/App.ico", UriKind.RelativeOrAbsolute));
                macroEditor.Icon = new System.Drawing.Icon(iconStreamInfo.Stream);

                
                // The editor starts with the macros held in appState; its add, remove and change
                // events keep appState and the file in step.
                macroEditor.AddMacros(appState.Macros);
                macroEditor.MacroAdded += MacroEditorMacroAdded;
                macroEditor.MacroRemoved += MacroEditorMacroRemoved;
                macroEditor.DataChanged += MacroEditorDataChanged;
                macroEditor.Closed += MacroEditorClosed;
                
                
                macroEditor.DefaultIROutput = DefaultLocInfo;
                // This static flag stays set while the editor is open and is reset in
                // MacroEditorClosed.
                SignalAction.UseFirstObvaRo = true; 
                macroEditor.Show();
            } else{
                macroEditor.BringToFront();
            }
        }

        /// <summary>
        /// Devices are matched by unique key, not by reference, so a menu item from a new search
        /// still shows as checked. The DefaultLocInfo setter stores the key in the configuration,
        /// and the choice is pushed to the open editor and the static SignalAction default.
        /// </summary>
        protected void SelectDefaultObvaRo(LocationInfo rrli){
            foreach(ObvaRoWpfMenuItem li in rrMIs){
                li.IsChecked = li.LocationInfo.GetUniqueKey().Equals(rrli.GetUniqueKey());
            }
            DefaultLocInfo = rrli;
            if(macroEditor != null){
                macroEditor.DefaultIROutput = rrli;
            }
            SignalAction.DefaultObvaRo = rrli;
        }

        protected void ShowForm(Window form){
            if(!form.IsVisible){
                form.Show();
            }
            if(form.WindowState == WindowState.Minimized){
                form.WindowState = WindowState.Normal;
            }
            form.Activate();
            // Setting Topmost on and then off raises the window above others without leaving it
            // always on top.
            form.Topmost = true;
            form.Topmost = false;
            form.Focus();
        }

        protected delegate void CloseDialogCallback();

        protected delegate void ExceptionMessageBoxCallback(string msg, Exception ex);

        /// <summary>
        /// Off the UI thread, the non-modal box is queued with BeginInvoke and this method returns
        /// before it appears.
        /// </summary>
        public void ShowExceptionBox(string msg, Exception ex){
            if(!Dispatcher.CheckAccess()){
                ExceptionMessageBoxCallback d = DoShowExceptionBox;
                Dispatcher.BeginInvoke(d, msg, ex);
            }
            else{
                DoShowExceptionBox(msg,ex);
            }
        }

        protected void DoShowExceptionBox(string msg,Exception ex){
            new ExceptionMessageBox(msg, ex){Icon = winformsIcon, Text = "Scheduler Error"}.Show();
        }

        /// <summary>
        /// Modal on the UI thread; called from another thread it is queued with BeginInvoke and
        /// does not block the caller.
        /// </summary>
        public void ShowDialogExceptionBox(string msg, Exception ex){
            if(!Dispatcher.CheckAccess()){
                ExceptionMessageBoxCallback d = DoShowDialogExceptionBox;
                Dispatcher.BeginInvoke(d, msg, ex);
            }
            else{
                DoShowDialogExceptionBox(msg,ex);
            }
        }

        protected void DoShowDialogExceptionBox(string msg,Exception ex){
            new ExceptionMessageBox(msg, ex){Icon = winformsIcon, Text = "Scheduler Error"}.ShowDialog();
        }

        private void AddEventMenuItemClick(object sender, EventArgs e){
            try{
                // The draft name is made unique before the dialog opens; the dialog is told the
                // action is new.
                ScheduledAction sa = new ScheduledAction(){Name = FindUniqueActionName("New Event", appState)};
                EditScheduledAction dlg = new EditScheduledAction(sa,true,appState);
                // A null dialog result counts as cancel, so only an explicit true adds the action.
                bool res = dlg.ShowDialog() ?? false;
                if(res){
                    AddScheduledAction(dlg.ScheduledAction);
                }
            }
            catch(Exception ex){
                ShowExceptionBox("Error adding new event", ex);
            }
        }

        private delegate void CreateRRMenuItemsDelegate(LocationInfo[] rrs);

        private void ScheduleListViewItemActivate(object sender, EventArgs e){
            try{
                EditScheduledAction();
            }
            catch(Exception ex){
                ShowExceptionBox("Error editing event", ex);
            }
        }

        private void EditEventMenuItemClick(object sender, EventArgs e){
            try{
                EditScheduledAction();
            }
            catch(Exception ex){
                ShowExceptionBox("Error editing event", ex);
            }
        }

        private void ExitMenuItemClick(object sender, EventArgs e){
            try{
                CloseApplication();
            }
            catch(Exception ex){
                ShowExceptionBox("Error closing Scheduler", ex);
            }
        }

        private void DeleteEventMenuItemClick(object sender, EventArgs e){
            try{
                DeleteScheduledAction();
            }
            catch(Exception ex){
                ShowExceptionBox("Error deleting an event", ex);
            }
        }

        private void EnableActionMenuItemClick(Object sender, EventArgs e){
            try{
                SetActionEnabled(true);
            }
            catch(Exception ex){
                ShowExceptionBox("Error enabling action", ex);
            }
        }

        private void DisableActionMenuItemClick(Object sender, EventArgs e){
            try{
                SetActionEnabled(false);
            }
            catch(Exception ex){
                ShowExceptionBox("Error disabling action", ex);
            }
        }


        private void AboutMenuItemClick(object sender, EventArgs e){
            try{
                AboutBox dlg = new AboutBox(Assembly.GetExecutingAssembly());
                dlg.ShowDialog();
                dlg.Dispose();
            }
            catch(Exception ex){
                ShowExceptionBox("Error showing 'About' box", ex);
            }
        }

        /// <summary>
        /// The dialog starts at the current file. On OK the state file switches to the chosen path
        /// and is written. The title is refreshed either way.
        /// </summary>
        private void SaveAsMenuItemClick(Object sender, EventArgs e){
            try{
                string currentFileName = options.StateFileName;
                SaveFileDialog sd = new SaveFileDialog(){Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*", RestoreDirectory = true};
                if(currentFileName != null){
                    sd.FileName = currentFileName;
                }
                bool? res = sd.ShowDialog();
                if(res == true){
                    options.StateFileName = sd.FileName;
                    SaveState();
                    
                }
                SetTitle();
            }
            catch(Exception ex){
                ShowExceptionBox("Error saving Scheduler state", ex);
            }
        }

        private void OpenMenuItemClick(Object sender, EventArgs e){
            try{
                OpenFileDialog od = new OpenFileDialog(){Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*", RestoreDirectory = true};
                bool? res = od.ShowDialog();
                if(res == true){
                    string fileName = od.FileName;
                    // The file name is stored before loading, so SaveState calls made during
                    // LoadState write to the opened file.
                    options.StateFileName = fileName;
                    LoadState(fileName);
                }
                SetTitle();
            }
            catch(Exception ex){
                ShowExceptionBox("Error opening/loading Scheduler state", ex);
            }
        }

        private void MacroEditorMenuItemClick(Object sender, EventArgs e){
            try{
                ShowMacroEditor();
            }
            catch(Exception ex){
                ShowExceptionBox("Error opening macro editor", ex);
            }
        }

        private void MacroEditorMacroAdded(Object sender, MacroEditorEventArgs e){
            try{
                appState.AddMacro(e.Macro);
                SaveState();
            }
            catch(Exception ex){
                ShowExceptionBox("Error adding a macro", ex);
            }
        }

        private void MacroEditorMacroRemoved(Object sender, MacroEditorEventArgs e){
            try{
                appState.RemoveMacro(e.Macro);
                SaveState();
            }
            catch(Exception ex){
                ShowExceptionBox("Error removing a macro", ex);
            }
        }

        /// <summary>
        /// A rename is propagated to every reference to the macro in appState before saving; any
        /// other change is saved as it is.
        /// </summary>
        private void MacroEditorDataChanged(object sender, MacroEditorEventArgs e){
            if(e is MacroEditorNameChangeEventArgs){
                MacroEditorNameChangeEventArgs mee = (MacroEditorNameChangeEventArgs) e;
                appState.UpdateMacroNameRef(mee.OldName, mee.NewName);
            }
            SaveState();
        }

        /// <summary>
        /// Only one log window exists at a time; a later click brings the existing one forward
        /// through ShowForm.
        /// </summary>
        private void LogWindowMenuItemClick(object sender, EventArgs e){
            if(logWindow == null){
                logWindow = new LogWindow(schedulerLogManager);
                logWindow.Closed += LogWindowClosed;
            }
            ShowForm(logWindow);
        }

        private void LogWindowClosed(object sender, EventArgs e){
            logWindow = null;
        }

        private void FindRRsMenuItemClick(object sender, EventArgs e){
            try{
                searchDlg = new ObvaRoSearchDialog();
                // The search starts only after the modal dialog is shown. FindRRs closes the
                // dialog once the search returns, which ends ShowDialog.
                searchDlg.Shown += (s, a) => Task.Run(FindRRs);
                
                searchDlg.ShowDialog();
                
            }
            catch(Exception ex){
                ShowExceptionBox("Error while looking for ObvaRo hardware", ex);
            }
        }

        private void ObvaRoMenuItemClick(object sender, EventArgs e){
            try{
                // Clicks from anything other than a device menu item are ignored.
                if(!(sender is ObvaRoWpfMenuItem)) return;
                SelectDefaultObvaRo(((ObvaRoWpfMenuItem) sender).LocationInfo);
            }
            catch(Exception ex){
                ShowExceptionBox("Error selecting ObvaRo hardware", ex);
            }
        }

        /// <summary>
        /// Unsubscribes, disposes and clears the reference, so the next ShowMacroEditor builds a
        /// fresh editor.
        /// </summary>
        private void MacroEditorClosed(object sender, EventArgs e){
            try{
                macroEditor.MacroAdded -= MacroEditorMacroAdded;
                macroEditor.MacroRemoved -= MacroEditorMacroRemoved;
                macroEditor.DataChanged -= MacroEditorDataChanged;
                macroEditor.Dispose();
                macroEditor = null;
                SignalAction.UseFirstObvaRo = false;
            }
            catch(Exception ex){
                ShowExceptionBox("Error closing the macro editor", ex);
            }
        }

        /// <summary>
        /// Logging settings are reapplied from the options after the dialog closes, so file logging
        /// can be switched on or off without a restart.
        /// </summary>
        private void OptionsMenuItemClick(object sender, EventArgs e){
            try{
                OptionsDialog dlg = new OptionsDialog(options){Icon = this.Icon};
                dlg.ShowDialog();
                dlg.Close();
                if(options.LogToFile){
                    schedulerLogManager.StartFileLogging();
                }
                else{
                    schedulerLogManager.StopFileLogging();
                }
                schedulerLogManager.ShowDebugLogOutput = options.ShowDebugLogOutput;
            }
            catch(Exception ex){
                ShowExceptionBox("Error editing options", ex);
            }
        }

        private void NotifyIconDoubleClick(object sender, EventArgs e){
            try{
                ShowForm(this);
            }
            catch(Exception ex){
                ShowExceptionBox("Error showing form", ex);
            }
        }

        private void ShowSchedulerCMenuItemClick(object sender, EventArgs e){
            try{
                ShowForm(this);
            }
            catch(Exception ex){
                ShowExceptionBox("Error showing form", ex);
            }
        }

        /// <summary>
        /// Closes the window; shutdown then depends on the window's closing handling.
        /// </summary>
        private void ExitSchedulerCMenuItemClick(object sender, EventArgs e){
            try{
                this.Close();
            }
            catch(Exception ex){
                ShowExceptionBox("Error while exiting Scheduler", ex);
            }
        }

        private void NewMenuItemClick(object sender, EventArgs e){
            try{
                NewState();
            }
            catch(Exception ex){
                ShowExceptionBox("Error creating new state", ex);
            }
        }

        /// <summary>
        /// One output-group editor at a time, opened for the current default device's name, or null
        /// when no device is chosen.
        /// </summary>
        private void OpGroupMenuItemClick(object sender, EventArgs e){
            try{
                if(outputGroupDlg == null){
                    outputGroupDlg = new IROutputGroupEditor(DefaultLocInfo?.Name){Icon = winformsIcon};
                    outputGroupDlg.Closed += OutputGroupDlgClosed;
                    outputGroupDlg.Show();
                }
                else{
                    outputGroupDlg.BringToFront();
                }
            }
            catch(Exception ex){
                ShowExceptionBox("Error while editing output groups", ex);
            }
        }

        /// <summary>
        /// Disposes and clears the reference so the next menu click opens a new editor.
        /// </summary>
        private void OutputGroupDlgClosed(object sender, EventArgs e){
            outputGroupDlg.Dispose();
            outputGroupDlg = null;
        }

        private void SchedulerFormClosing(object sender, CancelEventArgs e){
            CloseApplication();
        }

        /// <summary>
        /// Unlike SetActionEnabled, this covers every row, not just the selection, and always
        /// passes false to CommitToWorker. One log entry and one save follow the loop.
        /// </summary>
        private void EnableAllActions(bool enable){
            foreach(ScheduledActionListViewData saNext in listViewItems){
                saNext.ScheduledAction.Enabled = enable;
                saNext.InError = false;
                saNext.ScheduledAction.CommitToWorker(false);
                saNext.UpdateDisplay();
            }
            logger.Info("All scheduled actions {0}.",  enable ? "enabled" : "disabled" );
            SaveState();
        }

        private void EnableAllActionsMenuItemClick(object sender, EventArgs e){
            EnableAllActions(true);
        }

        private void DisableAllActionsMenuItemClick(object sender, EventArgs e){
            EnableAllActions(false);
        }

        /// <summary>
        /// When minimised with HideWhenMin set, the window leaves the taskbar and the tray icon is
        /// the way back. Returning to Normal restores the taskbar entry; Maximized leaves it as it
        /// is.
        /// </summary>
        private void WindowStateChanged(object sender, EventArgs e){
            if(this.WindowState == WindowState.Minimized){
                if(options.HideWhenMin){
                    ShowInTaskbar = false;
                }
            }
            else if(WindowState == WindowState.Normal){
                ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// Opens the online documentation page with the system's default handler for web addresses.
        /// </summary>
        private void OnlineDocMenuItemClick(System.Object sender, System.Windows.RoutedEventArgs e){
            Process.Start("https://www.vendor.example/software/scheduler");
        }

        /// <summary>
        /// false marks a user-initiated check, unlike the automatic one at startup.
        /// </summary>
        private void UpdateSearchMenuItemClick(System.Object sender, System.Windows.RoutedEventArgs e){
            DoUpdateSearch(false);
        }

        private delegate void SelectDefaultObvaRoDelegate(LocationInfo rr);
    }
}
