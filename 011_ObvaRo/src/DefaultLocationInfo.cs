#region --- Using directives ---

using System.Net.Sockets;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo3;
using ObvaRo.Usb;
using ObvaRo.Util;
using ObvaRo.Config;

#endregion

namespace ObvaRo {
    /// <summary>
    /// Location class for the default ObvaRo Device.
    /// </summary>
    public class DefaultLocationInfo : LocationInfo {
        /// <summary>
        /// The string name to uniquely identify us.
        /// </summary>
        public const string DEFAULT_LOC_NAME = "-DEFAULT-";

        /// <summary>
        /// The name doubles as the unique key, so renaming this location also moves its
        /// configuration key.
        /// </summary>
        public DefaultLocationInfo() {
            this.name = DEFAULT_LOC_NAME;
        }

        public override string GetUniqueKey() {
            return name;
        }

        /// <summary>
        /// Tied to no address; returns whatever RRUtil.GetFirstObvaRo returns.
        /// </summary>
        public override IObvaRo GetObvaRo() {
            return RRUtil.GetFirstObvaRo();
        }
    }
}
