#region --- Using directives ---

using System;

#endregion

namespace ObvaRo {
    public partial class ProductDescriptor {
        /// <summary>
        /// The values are not contiguous. Generic is the id of a dongle with no custom firmware
        /// loaded (ProductDescriptor.FileNames.cs).
        /// </summary>
        public enum ProductId {
            Unknown = 0x00,
            ObvaRo3 = 0x0001,   // Mk-II and Mk-III are distinguished by product name
            ObvaRo4 = 0x0002,   // Mk-II and Mk-III are distinguished by product name
            UControl_III = 0x0003,
            MQ_Board = 0x0004,
            ObvaRo3_II = 0x0005,
            MCT_Audio_Board = 0x0006,
            ObvaRo4_II = 0x0007,
            ObvaRo4_III = 0x0008,
            UControl3_II = 0x0009,
            ModAdaptor = 0x000A,
            RF4CE_Module = 0x000B,
            ObvaRo4_IV = 0x000C,
            ObvaRo_X = 0x000D,
            BLE_Module = 0x000E,
            Dual_BT_Module = 0x000F,
            ObvaRoPico = 0x0010,
            Generic = 0x0011,
            DoserNextGen = 0x0012,
            BlueRat = 0x0013,

            Raw_FX1 = 0x6473,
        }

        /// <summary>
        /// Version starts at 0.0 rather than null, so ToString gives "Unknown - 0.0".
        /// </summary>
        public ProductDescriptor() {
            Pid = ProductId.Unknown;
            Version = new Version(0, 0);
        }

        public ProductDescriptor(ProductId pid, Version version) {
            Pid = pid;
            Version = version;
        }

        public ProductId Pid { get; set; }

        public Version Version { get; set; }

        public override string ToString() {
            return String.Format("{0} - {1}", Pid, Version);
        }
    }
}
