/*
 * Edits macros held in a MacroList. The left pane lists them by name; the right pane lists the
 * selected macro's steps in Position order, with controls to add signal or beep steps, reorder
 * them and set a step's pause. Signal steps need a signal database loaded from an XML file, which
 * fills the device choices and then the signal choices. Changes are made on the macro objects
 * themselves and reported through MacroAdded, MacroRemoved and DataChanged. Step edits go through
 * Renumber, which renumbers the steps, redraws them and raises DataChanged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Macro;
using ObvaRo.Util.Serialization;


namespace ObvaRo.Gui.MacroEditor
{
    /// <summary>
    /// Edits a list of macros: macros are made, renamed and deleted on the left, and the steps of
    /// the selected macro (signals of a signal database, beeps) on the right. The macros are the
    /// caller's own objects: every change is reported through the events, a rename before the
    /// macro takes its new name.
    /// </summary>
    public class MacroEditorDialog : Form
    {
        /// <summary>
        /// Starts empty; AddMacros appends to it.
        /// </summary>
        protected MacroList macroList = new MacroList();
        /// <summary>
        /// Null until OpenSignalDb loads a file. The device list stays empty until then, so the
        /// device handler below only runs once a database exists.
        /// </summary>
        protected AVDeviceDB signalDb;

        private readonly ListBox macroListBox = new ListBox { Location = new Point(12, 12), Size = new Size(190, 290), DisplayMember = "Name" };
        private readonly TextBox nameTextBox = new TextBox { Location = new Point(12, 310), Width = 190 };
        private readonly ListView actionListView = new ListView { Location = new Point(214, 12), Size = new Size(430, 200), View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private readonly ComboBox deviceComboBox = new ComboBox { Location = new Point(314, 250), Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox signalComboBox = new ComboBox { Location = new Point(484, 250), Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Pause in milliseconds, up to 3,600,000 (one hour). It reaches a step only through Apply.
        /// </summary>
        private readonly NumericUpDown pauseUpDown = new NumericUpDown { Location = new Point(294, 282), Width = 80, Maximum = 3600000 };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Location = new Point(214, 310), Size = new Size(340, 130), ToolbarVisible = false, HelpVisible = false };

        public event EventHandler<MacroEditorEventArgs> MacroAdded;
        public event EventHandler<MacroEditorEventArgs> MacroRemoved;
        public event EventHandler<MacroEditorEventArgs> DataChanged;

        public MacroEditorDialog()
        {
            Text = "Macro Editor";
            ClientSize = new Size(656, 452);
            actionListView.Columns.Add("#", 40);
            actionListView.Columns.Add("Action", 80);
            actionListView.Columns.Add("Details", 290);
            Controls.AddRange(new Control[] { macroListBox, nameTextBox, actionListView, deviceComboBox, signalComboBox, pauseUpDown, propertyGrid,
                new Label { Text = "Pause (ms):", Location = new Point(214, 284), AutoSize = true } });
            AddButton("New", 12, 338, NewMacro);
            AddButton("Rename", 92, 338, RenameMacro);
            AddButton("Delete", 12, 366, DeleteMacro);
            AddButton("Add Signal", 214, 220, AddSignal);
            AddButton("Add Beep", 294, 220, (s, e) => AddAction(new BeepAction()));
            AddButton("Remove", 374, 220, RemoveAction);
            AddButton("Up", 454, 220, (s, e) => MoveAction(-1));
            AddButton("Down", 534, 220, (s, e) => MoveAction(1));
            AddButton("Signal DB...", 214, 248, OpenSignalDb);
            AddButton("Apply", 564, 310, ApplyAction);
            macroListBox.SelectedIndexChanged += (s, e) => { nameTextBox.Text = SelectedMacro?.Name; ShowActions(); };
            actionListView.SelectedIndexChanged += (s, e) => ShowAction();
            // Choosing a device replaces the signal choices with that device's signal names.
            deviceComboBox.SelectedIndexChanged += (s, e) =>
            {
                signalComboBox.Items.Clear();
                signalComboBox.Items.AddRange(signalDb.GetAVDevice((string)deviceComboBox.SelectedItem).GetSignalNames());
            };
        }

        /// <summary>
        /// Where new signal steps send their signal; null leaves it to SignalAction.DefaultObvaRo.
        /// </summary>
        public LocationInfo DefaultIROutput { get; set; }

        public void AddMacros(ObvaRo.Macro.Macro[] macros)
        {
            // Concat builds a new array, so the list grows without changing the array the caller
            // passed in.
            macroList.Macros = macroList.Macros.Concat(macros).ToArray();
            ShowMacros(null);
        }

        protected ObvaRo.Macro.Macro SelectedMacro
        {
            get { return macroListBox.SelectedItem as ObvaRo.Macro.Macro; }
        }

        protected MacroAction SelectedAction
        {
            // MultiSelect is off, so the first selected row is the only one. The result is null
            // when no row is selected.
            get { return (actionListView.SelectedItems.Count > 0 ? actionListView.SelectedItems[0] as MacroListViewItem : null)?.Action; }
        }

        private void AddButton(string text, int x, int y, EventHandler click)
        {
            var button = new Button { Text = text, Location = new Point(x, y), Width = 76 };
            button.Click += (s, e) =>
            {
                try
                {
                    // Any exception from a handler, such as those thrown by AddSignal or
                    // OpenSignalDb, is shown in a message box and the dialog stays open.
                    click(s, e);
                }
                catch (Exception ex)
                {
                    new ExceptionMessageBox(ex) { Icon = Icon }.ShowDialog(this);
                }
            };
            Controls.Add(button);
        }

        protected void ShowMacros(ObvaRo.Macro.Macro select)
        {
            macroListBox.Items.Clear();
            macroListBox.Items.AddRange(macroList.Macros.OrderBy(m => m.Name).ToArray<object>());
            macroListBox.SelectedItem = select;
            ShowActions();
        }

        protected void ShowActions()
        {
            actionListView.Items.Clear();
            foreach (var action in SelectedMacro?.MacroActions.OrderBy(a => a.Position) ?? Enumerable.Empty<MacroAction>())
            {
                actionListView.Items.Add(action is BeepAction beep ? new BeepActionListViewItem(beep) : new MacroListViewItem(action));
            }
            ShowAction();
        }

        protected void ShowAction()
        {
            var action = SelectedAction;
            pauseUpDown.Value = action?.Pause ?? 0;
            // Only beep steps have editable properties; for any other step the grid is cleared.
            propertyGrid.SelectedObject = action is BeepAction beep ? new BeepActionProperties(beep) : null;
        }

        protected void OnDataChanged(MacroEditorEventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }

        private void NewMacro(object sender, EventArgs e)
        {
            string name = "New Macro";
            // Tries "New Macro", then "New Macro 1", "New Macro 2" and so on. If the first two are
            // taken, the new macro is "New Macro 2".
            for (int i = 1; macroList.GetMacro(name) != null; i++)
            {
                name = "New Macro " + i;
            }
            var macro = new ObvaRo.Macro.Macro { Name = name };
            macroList.AddMacro(macro);
            // Raised after the macro is in the list and before it is shown as selected.
            MacroAdded?.Invoke(this, new MacroEditorEventArgs(macro));
            ShowMacros(macro);
        }

        private void RenameMacro(object sender, EventArgs e)
        {
            var macro = SelectedMacro;
            string newName = nameTextBox.Text.Trim();
            if (macro == null || newName.Length == 0 || newName == macro.Name)
            {
                return;
            }
            // The name-change event is raised while the macro still has its old name, so listeners
            // can find it under OldName. A plain DataChanged follows once the rename is done.
            OnDataChanged(new MacroEditorNameChangeEventArgs(macro, macro.Name, newName));
            macroList.UpdateMacroRef(macro.Name, newName);
            OnDataChanged(new MacroEditorEventArgs(macro));
            ShowMacros(macro);
        }

        private void DeleteMacro(object sender, EventArgs e)
        {
            var macro = SelectedMacro;
            if (macro == null)
            {
                return;
            }
            // Listeners are told of the removal while the macro is still in the list.
            MacroRemoved?.Invoke(this, new MacroEditorEventArgs(macro));
            macroList.RemoveMacro(macro);
            ShowMacros(null);
        }

        private void OpenSignalDb(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // If the file yields no database, this throws before the assignment, so the
                // previous signalDb and its lists stay as they were.
                signalDb = Serializer.AvDeviceDbFromXmlFile(dlg.FileName).Object ?? throw new Exception("No signal database in " + dlg.FileName);
            }
            deviceComboBox.Items.Clear();
            signalComboBox.Items.Clear();
            deviceComboBox.Items.AddRange(signalDb.GetAVDeviceNames());
        }

        private void AddSignal(object sender, EventArgs e)
        {
            string device = (string)deviceComboBox.SelectedItem, signal = (string)signalComboBox.SelectedItem;
            // The signal list is filled only after a device is chosen, so a chosen signal means a
            // device is chosen too.
            if (signal == null)
            {
                throw new Exception("Please open a signal database and choose a device and a signal.");
            }
            // Each new signal step takes DefaultIROutput as it is at the moment the step is added.
            AddAction(new SignalAction { DeviceName = device, SignalName = signal, Signal = signalDb.GetIRPacket(device, signal), IROutputLocation = DefaultIROutput });
        }

        /// <summary>
        /// New steps go to the end of the selected macro.
        /// </summary>
        protected void AddAction(MacroAction action)
        {
            var macro = SelectedMacro;
            if (macro == null)
            {
                return;
            }
            // Appends after the last step: a macro with 3 steps gets the new step at position 4.
            // Renumber then selects it and raises DataChanged.
            action.Position = macro.MacroActions.Count + 1;
            macro.MacroActions.Add(action);
            Renumber(macro, action);
        }

        private void RemoveAction(object sender, EventArgs e)
        {
            var action = SelectedAction;
            if (action != null)
            {
                SelectedMacro.MacroActions.Remove(action);
                // Closes the gap: with steps 1, 2 and 3, removing step 2 leaves 1 and 2. Nothing
                // stays selected.
                Renumber(SelectedMacro, null);
            }
        }

        private void MoveAction(int by)
        {
            var action = SelectedAction;
            var macro = SelectedMacro;
            // Looks for the step just above (by -1) or just below (by 1). At either end, or with
            // no step selected, there is none and nothing moves.
            var neighbour = macro?.MacroActions.FirstOrDefault(a => a.Position == action?.Position + by);
            if (neighbour != null)
            {
                // Swaps the two positions: moving step 3 up gives the neighbour position 3 and the
                // selected step position 2.
                neighbour.Position = action.Position;
                action.Position += by;
                Renumber(macro, action);
            }
        }

        /// <summary>
        /// Keeps the steps in Position order, numbered from 1, then shows them.
        /// </summary>
        protected void Renumber(ObvaRo.Macro.Macro macro, MacroAction select)
        {
            // Sorting first turns any gaps or swaps into a plain 1..n sequence in the same order.
            macro.MacroActions = macro.MacroActions.OrderBy(a => a.Position).ToList();
            for (int i = 0; i < macro.MacroActions.Count; i++)
            {
                macro.MacroActions[i].Position = i + 1;
            }
            ShowActions();
            // ShowActions rebuilt every row, so the step to keep selected is found again by
            // reference. A null select leaves no row selected.
            foreach (MacroListViewItem item in actionListView.Items)
            {
                item.Selected = item.Action == select;
            }
            OnDataChanged(new MacroEditorEventArgs(macro));
        }

        private void ApplyAction(object sender, EventArgs e)
        {
            var action = SelectedAction;
            if (action == null)
            {
                return;
            }
            (propertyGrid.SelectedObject as IProperties)?.PushState();
            // The pause box value reaches the step only here, after the property grid object's
            // PushState. The row is then redrawn to match.
            action.Pause = (int)pauseUpDown.Value;
            ((MacroListViewItem)actionListView.SelectedItems[0]).UpdateGUI();
            OnDataChanged(new MacroEditorEventArgs(SelectedMacro));
        }
    }
}
