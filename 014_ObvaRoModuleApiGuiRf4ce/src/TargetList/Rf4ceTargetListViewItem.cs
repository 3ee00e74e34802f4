/*
 * Builds one row of a target-to-pairing list view from a database target record, an optional
 * pairing record and the module serial number. The constructor adds one empty cell per Columns
 * value and then fills them in SetGui. When DisplayTarget is false, the target cells stay blank
 * and a branch arrow shows the row belongs under the row above. The properties can be set, but the
 * cells update only when SetGui is called again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.ModuleApi.Db.Model;

namespace ObvaRo.ModuleApiGui.Rf4ce.TargetList {
    public class Rf4ceTargetListViewItem : ListViewItem {
        private bool shade;

        public Rf4ceTargetListViewItem(DbTargetInfo targetInfo, DbPairInfo pairInfo, int moduleSerialNumber, bool displayTarget=true) {
            TargetInfo = targetInfo;
            PairInfo = pairInfo;
            ModuleSerialNumber = moduleSerialNumber;
            DisplayTarget = displayTarget;

            for (int i = 0; i < Enum.GetValues(typeof(Columns)).Length; i++) {
                SubItems.Add("");
            }

            SetGui();
        }

        public void SetGui() {
            if (DisplayTarget) {
                SubItems[(int)Columns.TargetAddress].Text = TargetInfo.Address;
                SubItems[(int)Columns.TargetName].Text = TargetInfo.Name;
                SubItems[(int)Columns.TargetDesc].Text = TargetInfo.Description;
            }
               
            // SetGui only writes cells and never clears them, so a row refreshed after PairInfo
            // becomes null keeps any pairing text it already showed.
            if (PairInfo != null) {
                SubItems[(int) Columns.Map].Text = DisplayTarget ? "───>" : " └─>";
                SubItems[(int) Columns.PairState].Text = PairInfo.Rf4ceIsPaired ? "Paired" : "Not Paired";
                SubItems[(int) Columns.ModuleNum].Text = ModuleSerialNumber.ToString();

                // An Index of -1 leaves the PairIndex cell empty.
                if (PairInfo.Index != -1)
                    SubItems[(int) Columns.PairIndex].Text = PairInfo.Index.ToString();

                SubItems[(int) Columns.ConfigName].Text = PairInfo.ConfigName;
            }
        }

        public bool DisplayTarget { get; set; }

        public DbTargetInfo TargetInfo { get; set; }

        public DbPairInfo PairInfo { get; set; }

        public int ModuleSerialNumber { get; set; }

        public bool Shade {
            get => shade;
            set {
                shade = value;
                BackColor = shade ? Color.FromArgb(230, 230, 230) : Color.White;
            }
        }

        public enum Columns {
            TargetAddress,
            TargetName,
            TargetDesc,
            Map,
            PairState,
            ModuleNum,
            PairIndex,
            ConfigName
        }
    }
}
