/*
 * Shows one details-view row per LocationInfo that AddObvaRo receives, with that LocationInfo kept
 * in the row's Tag. Select, a double click, Close and Escape all end in Select, which sets
 * SelectedLocInfo and then DialogResult, and setting DialogResult ends a modal ShowDialog.
 * Properties opens a nested modal dialog for the highlighted row and leaves this dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui.ObvaRoList
{
    /// <summary>
    /// Lists the devices found by a search. Select (or a double click) sets SelectedLocInfo; Close leaves it null.
    /// Properties shows the details of the highlighted device.
    /// </summary>
    public class ObvaRoListDialog : Form
    {
        private readonly ListView listView = new ListView
        {
            Location = new Point(12, 12), Size = new Size(456, 180), View = View.Details, FullRowSelect = true,
            MultiSelect = false, HideSelection = false,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };

        public ObvaRoListDialog()
        {
            Text = "ObvaRo Devices Found";
            ClientSize = new Size(480, 240);
            StartPosition = FormStartPosition.CenterScreen;
            listView.Columns.Add("Name", 180);
            listView.Columns.Add("Type", 110);
            listView.Columns.Add("Key", 150);
            // Works like the Select button, so a double click hands back the highlighted row and
            // closes the dialog.
            listView.DoubleClick += (s, e) => Select(DialogResult.OK);
            Controls.Add(listView);
            AddButton("Properties", 12, ShowProperties);
            AddButton("Select", 312, () => Select(DialogResult.OK));
            // As CancelButton, Close is also clicked by Escape, so Escape clears SelectedLocInfo
            // as well.
            CancelButton = AddButton("Close", 393, () => Select(DialogResult.Cancel));
        }

        public LocationInfo SelectedLocInfo { get; private set; }

        public void AddObvaRo(LocationInfo locInfo)
        {
            // The Tag keeps the LocationInfo itself, so Highlighted can cast it back without
            // looking the row up again.
            listView.Items.Add(new ListViewItem(new[] { locInfo.Name, locInfo.ProductName, locInfo.GetUniqueKey() }) { Tag = locInfo });
        }

        /// <summary>
        /// Null when no row is selected; with MultiSelect off there is at most one selected item.
        /// </summary>
        private LocationInfo Highlighted => listView.SelectedItems.Count > 0 ? (LocationInfo)listView.SelectedItems[0].Tag : null;

        private Button AddButton(string text, int x, Action click)
        {
            var button = new Button { Text = text, Location = new Point(x, 205), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            button.Click += (s, e) => click();
            Controls.Add(button);
            return button;
        }

        private void Select(DialogResult result)
        {
            // When Select is pressed with no row highlighted, the result is still OK but
            // SelectedLocInfo stays null.
            SelectedLocInfo = result == DialogResult.OK ? Highlighted : null;
            DialogResult = result;
        }

        private void ShowProperties()
        {
            // Does nothing when no row is highlighted or the location yields no device.
            IObvaRo rr = Highlighted?.GetObvaRo();
            if (rr != null) new DevicePropsDialog(rr) { Icon = Icon }.ShowDialog(this);
        }
    }
}
