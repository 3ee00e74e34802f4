/*
 * Builds one row of a module-to-target list view from a database module record and an optional
 * RF4CE target. The constructor stores its inputs, adds one empty cell per Columns value, then
 * calls SetGui to fill them, so cell positions follow the enum order. When DisplayModule is false,
 * the module cells stay empty and a branch arrow is drawn instead, which lets several targets sit
 * under one module row. Shade sets the row's background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;

namespace ObvaRo.ModuleApiGui.Rf4ce.Rf4ceModuleInfo {
    public class ModuleListViewItem : ListViewItem {
        private bool shade;

        public ModuleListViewItem(DbModuleInfo moduleInfo, RF4CETargetInfo targetInfo, bool shade, bool displayModule = true) {
            ModuleInfo = moduleInfo;
            TargetInfo = targetInfo;
            Shade = shade;
            DisplayModule = displayModule;

            // Every Columns index must exist before SetGui writes cells by index. Index 0 is the
            // item's own text, which holds SerialNumber.
            for (int i = 0; i < Enum.GetValues(typeof(Columns)).Length; i++) {
                SubItems.Add("");
            }

            SetGui();
        }

        public void SetGui() {
            if (DisplayModule) {
                SubItems[(int) Columns.SerialNumber].Text = ModuleInfo.SerialNumber.ToString();

                if (ModuleInfo.Host == null) {
                    SubItems[(int) Columns.HostName].Text = "N/A";
                }
                else {
                    SubItems[(int) Columns.HostName].Text = ModuleInfo.Host.Name;
                    // The stored host type number is cast to the enum, so ToString gives the
                    // member name, or the bare number if it matches no member.
                    SubItems[(int) Columns.HostType].Text = ((LocationInfo.ObvaRoType) ModuleInfo.Host.ObvaRoType).ToString();
                }
            }

            if (TargetInfo != null) {
                SubItems[(int) Columns.Map].Text = DisplayModule ? "───>" : " └─>";
                SubItems[(int) Columns.PairState].Text = TargetInfo.IsPaired ? "Paired" : "Not paired";
                SubItems[(int) Columns.TargetAddress].Text = TargetInfo.Address.ToString();
                SubItems[(int) Columns.TargetName].Text = TargetInfo.Name;
                if (TargetInfo.Index != -1)
                    SubItems[(int) Columns.Index].Text = TargetInfo.Index.ToString();
            }
        }

        public bool DisplayModule { get; }

        public DbModuleInfo ModuleInfo { get; }

        public RF4CETargetInfo TargetInfo { get; }

        public bool Shade {
            get => shade;
            set {
                shade = value;
                BackColor = shade ? Color.FromArgb(230, 230, 230) : Color.White;
            }
        }

        public enum Columns {
            SerialNumber,
            HostName,
            HostType,
            Map,
            PairState,
            TargetAddress,
            TargetName,
            Index
        }
    }
}
