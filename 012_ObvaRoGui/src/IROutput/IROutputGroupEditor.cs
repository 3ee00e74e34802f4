/*
 * Lets the user pick a device found by the last search and edit its named IR output groups:
 * create, rename, delete, and tick the outputs each group drives. Picking a device replaces the
 * group collection with one built for that device and reloads the list. Selecting a group loads
 * its outputs into the checklist. Every tick and every button action is written to the collection
 * at once, with no save step. The buttons act only after a device is chosen, and their exceptions
 * are shown in a message box.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.ObvaRo4;
using ObvaRo.Util;

namespace ObvaRo.Gui.IROutput
{
    /// <summary>
    /// Edits the named output groups of one device (ObvaRo4 or ObvaRo-X types). Each change is
    /// stored straight away in the device's output group configuration.
    /// </summary>
    public class IROutputGroupEditor : Form
    {
        protected IROutputGroupCollection groups;

        private readonly ComboBox deviceComboBox = new ComboBox { Location = new Point(12, 12), Width = 370, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListBox groupListBox = new ListBox { Location = new Point(12, 44), Size = new Size(180, 260), DisplayMember = "Name" };
        private readonly TextBox nameTextBox = new TextBox { Location = new Point(12, 310), Width = 180 };
        private readonly CheckedListBox outputListBox = new CheckedListBox { Location = new Point(204, 44), Size = new Size(178, 260), CheckOnClick = true };
        /// <summary>
        /// Level given to an output when it is ticked. Outputs already ticked keep their level when
        /// this value changes. The range is 1 to 100, so a ticked output is never set to 0.
        /// </summary>
        private readonly NumericUpDown powerUpDown = new NumericUpDown { Location = new Point(262, 310), Width = 60, Minimum = 1, Maximum = 100, Value = 33 };

        public IROutputGroupEditor(string defaultDeviceName)
        {
            Text = "IR Output Groups";
            ClientSize = new Size(394, 372);
            for (int i = 1; i <= IROutputGroup.NO_OUTPUTS; i++)
            {
                outputListBox.Items.Add("Output " + i);
            }
            Controls.AddRange(new Control[] { deviceComboBox, groupListBox, nameTextBox, outputListBox, powerUpDown,
                new Label { Text = "Power:", Location = new Point(204, 312), AutoSize = true } });
            AddButton("New", 12, 338, NewGroup);
            AddButton("Rename", 92, 338, RenameGroup);
            AddButton("Delete", 204, 338, DeleteGroup);
            // groups stays null until this fires. If no device was found, nothing is selected, so
            // it never fires and the buttons do nothing.
            deviceComboBox.SelectedIndexChanged += (s, e) => { groups = new IROutputGroupCollection((LocationInfo)deviceComboBox.SelectedItem); ShowGroups(null); };
            groupListBox.SelectedIndexChanged += (s, e) => ShowGroup();
            outputListBox.ItemCheck += OutputChecked;

            // The devices found by the last search that have output groups.
            var locs = RRUtil.FindRedRatsNoLookup(LocationInfo.ObvaRoType.ObvaRo4 | LocationInfo.ObvaRoType.ObvaRoX);
            deviceComboBox.Items.AddRange(locs);
            // With no name match this falls back to the first device, and an empty list leaves
            // nothing selected.
            deviceComboBox.SelectedItem = locs.FirstOrDefault(li => li.Name == defaultDeviceName) ?? locs.FirstOrDefault();
        }

        protected IROutputGroup SelectedGroup
        {
            get { return groupListBox.SelectedItem as IROutputGroup; }
        }

        private void AddButton(string text, int x, int y, Action click)
        {
            var button = new Button { Text = text, Location = new Point(x, y), Width = 76 };
            button.Click += (s, e) =>
            {
                try
                {
                    // Keeps every button from running before a device is chosen. An exception,
                    // such as a duplicate name on rename, is shown in a message box instead of
                    // escaping the click.
                    if (groups != null) { click(); }
                }
                catch (Exception ex)
                {
                    new ExceptionMessageBox(ex) { Icon = Icon }.ShowDialog(this);
                }
            };
            Controls.Add(button);
        }

        protected void ShowGroups(IROutputGroup select)
        {
            groupListBox.Items.Clear();
            groupListBox.Items.AddRange(groups.GetOutputGroups().OrderBy(g => g.Name).ToArray<object>());
            groupListBox.SelectedItem = select;
            ShowGroup();
        }

        protected void ShowGroup()
        {
            var group = SelectedGroup;
            nameTextBox.Text = group?.Name;
            var powers = group?.GetEnabledOutputs(true);
            // Unhooked while the ticks are loaded, so that showing a group does not write its
            // outputs back and store it.
            outputListBox.ItemCheck -= OutputChecked;
            for (int i = 0; i < IROutputGroup.NO_OUTPUTS; i++)
            {
                outputListBox.SetItemChecked(i, powers != null && powers[i] != OutputPower.OFF);
            }
            outputListBox.ItemCheck += OutputChecked;
            // Disabled when no group is selected, so OutputChecked always has a group to work on.
            outputListBox.Enabled = group != null;
        }

        private void OutputChecked(object sender, ItemCheckEventArgs e)
        {
            var group = SelectedGroup;
            // ItemCheck fires before the tick changes, hence NewValue. Items count from 0 and
            // outputs from 1, so item 2 sets output 3: to the power box value when ticked, or to 0
            // when cleared.
            group.SetOPState(e.Index + 1, e.NewValue == CheckState.Checked ? (int)powerUpDown.Value : 0, true);
            group.Store();
        }

        private void NewGroup()
        {
            // The new group gets a name not yet used in the collection, and it is stored and
            // selected at once.
            var group = new IROutputGroup(groups.RegKeyName, IROutputGroupCollection.GetUniqueNewName(groups), groups);
            groups.AddGroup(group);
            group.Store();
            ShowGroups(group);
        }

        private void RenameGroup()
        {
            var group = SelectedGroup;
            string oldName = group?.Name, newName = nameTextBox.Text.Trim();
            if (group == null || newName.Length == 0 || newName == oldName)
            {
                return;
            }
            if (groups.GetGroup(newName) != null)
            {
                throw new Exception("An IR output group with this name already exists: " + newName);
            }
            // The name changes before ReplaceGroup, which is handed the old name to find the entry
            // being replaced.
            group.Name = newName;
            groups.ReplaceGroup(oldName, group);
            ShowGroups(group);
        }

        private void DeleteGroup()
        {
            groups.DeleteGroup(SelectedGroup?.Name);
            ShowGroups(null);
        }
    }
}
