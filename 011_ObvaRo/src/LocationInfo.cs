#region --- Using directives ---

using System;
using System.Globalization;
using ObvaRo.Util;
using ObvaRo.Config;
using System.Xml.Serialization;

#endregion

namespace ObvaRo {
    /// <summary>
    /// This defines a generic "destination" for comms.
    /// This is a base class from which other specialised classes are derived.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ObvaRo3.ObvaRo3LocationInfo))]
    [XmlInclude(typeof(ObvaRo4.StreamIO.XPort.ObvaRo4XPortLocationInfo))]
    [XmlInclude(typeof(ObvaRo4.StreamIO.XS.ObvaRo4XSLocationInfo))]
    [XmlInclude(typeof(ObvaRo4.StreamIO.X.ObvaRoXIpLocationInfo))]
    [XmlInclude(typeof(ObvaRo4.StreamIO.X.ObvaRoXUsbLocationInfo))]
    [XmlInclude(typeof(ObvaRo4.Usb.ObvaRoPico.ObvaRoPicoLocationInfo))]
    [XmlInclude(typeof(DefaultLocationInfo))]
    public abstract class LocationInfo {
        /// <summary>
        /// Evaluated once, when the type is first used, so a process still running after midnight
        /// keeps handing out the earlier day as the default last-seen date.
        /// </summary>
        public static string defaultDate = System.DateTime.Today.ToString("yyyy-MM-dd");

        #region --- ObvaroType (enum) ---

        /// <summary>
        /// The ObvaRo device types.
        /// </summary>
        [Flags]
        public enum ObvaRoType {
            Unknown = 0x00000000,
            Default = 0x0001,
            ObvaRo2 = 0x0002,     // ObvaRo2/2+                  
            ObvaRo3 = 0x0004,     // ObvaRo 3/3_II 
            ObvaRo4 = 0x0008,     // ObvaRo 4/IIPs               
            ModAdaptor = 0x0010,     // Is an adaptor attached to a target device
            ObvaRoX = 0x0020,     // ObvaRo-X (IP or USB)
            /// <summary>
            /// Includes the USB bit (0x0100 | 0x0040), so IsUSB is true for a Pico and GetBaseType
            /// leaves only 0x0040.
            /// </summary>
            ObvaRoPico = 0x0140,     // ObvaRoPico device
            /// <summary>
            /// The USB bit plus 0x0080. IsBlueRat needs both bits, so a Pico (0x0140) does not
            /// count as a BlueRat.
            /// </summary>
            BlueRat = 0x0180,     // BT im-dongle / module
            //connection type
            USB = 0x0100,     // USB
            IP = 0x0200,     // IP
            //output module available
            ObvaRo4Output = 0x0400,
            Remote = 0x0800,     // reached through a multiplexer
            MaskForTypes = USB | IP | ObvaRo4Output | Remote,
            //generations
            MK_II = 0x1000,     // MkII   
            MK_III = 0x2000,     // MkIII  
            MK_IV = 0x4000,     // MkIV   (ObvaRo4 & ModAdaptor)               

            // Composite defs
            ObvaRo3_USB = ObvaRo3 | USB,
            ObvaRo3_II_USB = ObvaRo3 | USB | MK_II,
            ObvaRo4_IP = ObvaRo4 | IP,
            ObvaRo4_II_IP = ObvaRo4 | IP | MK_II,
            ObvaRo4_III_IP = ObvaRo4 | IP | MK_III,
            ObvaRo4_IV_IP = ObvaRo4 | IP | MK_IV,
            ModAdaptorUSB = USB | ModAdaptor,
            ObvaRoX_USB = USB | ObvaRoX,
            ObvaRoX_IP = IP | ObvaRoX,
            /// <summary>
            /// Covers only the low 16 bits.
            /// </summary>
            All = 0xFFFF
        }
        #endregion


        #region --- ObvaRo helper functions ---

        public static bool IsObvaRo3(ObvaRoType rrt) {
            return (rrt & ObvaRoType.ObvaRo3) == ObvaRoType.ObvaRo3;
        }
        public static bool IsObvaRo4(ObvaRoType rrt) {
            return (rrt & ObvaRoType.ObvaRo4) == ObvaRoType.ObvaRo4;
        }
        public static bool IsObvaRoX(ObvaRoType rrt) {
            return (rrt & ObvaRoType.ObvaRoX) == ObvaRoType.ObvaRoX;
        }
        public static bool IsObvaRoPico(ObvaRoType rrt) {
            return (rrt & ObvaRoType.ObvaRoPico) == ObvaRoType.ObvaRoPico;
        }
        public static bool IsBlueRat(ObvaRoType rrt) {
            return (rrt & ObvaRoType.BlueRat) == ObvaRoType.BlueRat;
        }
        public static bool IsUSB(ObvaRoType rrt) {
            return (rrt & ObvaRoType.USB) == ObvaRoType.USB;
        }
        public static bool IsIP(ObvaRoType rrt) {
            return (rrt & ObvaRoType.IP) == ObvaRoType.IP;
        }
        public static bool IsRemote(ObvaRoType rrt) {
            return (rrt & ObvaRoType.Remote) == ObvaRoType.Remote;
        }
        public static bool IsObvaRoX_USB(ObvaRoType rrt) {
            // True whenever IP is absent, so an ObvaRoX value with neither connection bit counts
            // as USB here and also as IP in IsObvaRoX_IP.
            return (IsObvaRoX(rrt) & IsUSB(rrt)) || (IsObvaRoX(rrt) & !IsIP(rrt));  // USB flag wasnt explicitly set before repurposing this flag
        }
        public static bool IsObvaRoX_IP(ObvaRoType rrt) {
            return (IsObvaRoX(rrt) & IsIP(rrt)) || (IsObvaRoX(rrt) & !IsUSB(rrt));  // IP flag wasnt explicitly set before repurposing this flag
        }
        /// <summary>
        /// True only when no generation bit is set, so a plain ObvaRo4_IP counts as Mk I.
        /// </summary>
        public static bool IsMKI(ObvaRoType rrt) {
            return ((rrt & ObvaRoType.MK_II) != ObvaRoType.MK_II) && ((rrt & ObvaRoType.MK_III) != ObvaRoType.MK_III) && ((rrt & ObvaRoType.MK_IV) != ObvaRoType.MK_IV);
        }
        public static bool IsMKII(ObvaRoType rrt) {
            return (rrt & ObvaRoType.MK_II) == ObvaRoType.MK_II;
        }
        public static bool IsMKIII(ObvaRoType rrt) {
            return (rrt & ObvaRoType.MK_III) == ObvaRoType.MK_III;
        }
        public static bool IsMKIV(ObvaRoType rrt) {
            return (rrt & ObvaRoType.MK_IV) == ObvaRoType.MK_IV;
        }
        /// <summary>
        /// Any one of the three bits is enough, so MK_IV on its own, without ObvaRo4, counts as a
        /// module host.
        /// </summary>
        public static bool IsModuleHost(ObvaRoType rrt) {
            return ((rrt & ObvaRoType.MK_IV) == ObvaRoType.MK_IV) || ((rrt & ObvaRoType.ObvaRoX) == ObvaRoType.ObvaRoX) || ((rrt & ObvaRoType.ModAdaptor) == ObvaRoType.ModAdaptor);
        }
        public static bool IsModAdaptor(ObvaRoType rrt) {
            return (rrt & ObvaRoType.ModAdaptor) == ObvaRoType.ModAdaptor;
        }
        [XmlIgnore]
        public bool IsFactoryMode { get; set; }
        /// <summary>
        /// For example, ObvaRo4_IV_IP (0x4208) gives ObvaRo4 (0x0008). ObvaRoPico (0x0140) gives
        /// 0x0040, which has no name of its own, so ToString shows "64".
        /// </summary>
        public static ObvaRoType GetBaseType(ObvaRoType rrt) {
            return rrt & (ObvaRoType)0x00FF;  // Mask off top byte, just leaving type
        }
        #endregion

        #region --- Config KeyNames ---
        public const string defaultLocationName = "LocationName";
        public const string defaultName = "No name";
        public const string defaultLocationDescription = "LocationDescription";
        public const string defaultDescription = "No desc";
        public const string defaultLastRegistered = "LastRegistered";

        protected const string nameKeyName = "LocationName";
        protected const string descKeyName = "LocationDescription";
        protected const string lastSeenKeyName = "LastRegistered";
        #endregion

        protected string name = defaultName;
        /// <summary>
        /// Skipped by both serializers, so it comes back only from configuration in LoadState.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected string description = defaultDescription;
        protected string lastSeen = defaultDate;

        public event EventHandler NameChanged;

        #region -- configuration objects --
        [NonSerialized]
        protected ConfigValue nameRk;
        [NonSerialized]
        protected ConfigValue descRk;
        [NonSerialized]
        protected ConfigValue lastSeenRk;
        #endregion


        /// <summary>
        /// Returns an object uniquely identifying this location.
        /// </summary>
        public abstract string GetUniqueKey();
        public abstract IObvaRo GetObvaRo();


        /// <summary>
        /// Constructor.
        /// </summary>
        protected LocationInfo() {
            RRType = ObvaRoType.Unknown;
        }

        #region --- Configuration utility methods ---
        /// <summary>
        /// When the key is null no configuration value is bound, and the property setters then
        /// change only the fields.
        /// </summary>
        protected void LoadState() {
            // Cant continue without a key identifier
            if (GetUniqueKey() == null) {
                return;
            }
            // Built before the fields are overwritten below, so it uses the current name field.
            string locName = GetInitName();

            // Confiugration must always exist (CreateOrGet...)
            nameRk = Configuration.Provider.GetOrCreateValue(this.LocationKey, nameKeyName, locName);
            descRk = Configuration.Provider.GetOrCreateValue(this.LocationKey, descKeyName, description);
            lastSeenRk = Configuration.Provider.GetOrCreateValue(this.LocationKey, lastSeenKeyName, lastSeen);

            // Update the stored date if it is older than the current one
            string dateFormat = "yyyy-MM-dd";
            // Both dates are cut to whole days, so only the calendar day is compared.
            // Convert.ToDateTime uses the current culture and throws FormatException on text it
            // cannot parse.
            DateTime currentDate = Convert.ToDateTime(lastSeen);
            DateTime current = DateTime.ParseExact(currentDate.ToString(dateFormat), dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            DateTime stored = DateTime.ParseExact(Convert.ToDateTime(lastSeenRk.Value).ToString(dateFormat), dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            // Only a newer date is written, so an older in-memory date never replaces the stored
            // one.
            if (DateTime.Compare(stored, current) < 0) {
                LastSeen = lastSeen;
                lastSeenRk = Configuration.Provider.GetOrCreateValue(this.LocationKey, lastSeenKeyName, lastSeen);
            }

            // Runs after the date update, so the fields take the stored values, including a newer
            // date written just above.
            name = (string)nameRk.Value;
            description = (string)descRk.Value;
            lastSeen = (string)lastSeenRk.Value;
        }

        public virtual string GetInitName() {
            // With the default name this gives "No name " followed by the unique key.
            return name + " " + this.GetUniqueKey();
        }

        // This is the configuration key we use eg "IP\192.168.1.1"
        protected string LocationKey {
            get {
                // Generation and connection bits are dropped. An ObvaRo4_II_IP and an
                // ObvaRo4_IV_IP with the same unique key therefore share one set of settings
                // under "ObvaRo4\<key>".
                return GetBaseType(RRType).ToString() + "\\" + GetUniqueKey();
            }
        }
        #endregion 

        #region --- Utility functions ---
        /// <summary>
        /// The description
        /// </summary>
        public virtual string Description {
            get { return description; }
            set {
                description = value;
                // Writes through only after LoadState has bound the value; before that the change
                // stays in this object.
                if (descRk != null) {
                    descRk.Value = description;
                }
            }
        }

        /// <summary>
        /// The name of the location.
        /// </summary>
        public virtual string Name {
            get { return name; }
            set {
                name = value;
                if (nameRk != null) {
                    nameRk.Value = name;
                }
            }
        }

        /// <summary>
        /// The date the location was last seen.
        /// </summary>
        public virtual string LastSeen {
            get { return lastSeen; }
            set {
                lastSeen = value;
                if (lastSeenRk != null) {
                    lastSeenRk.Value = lastSeen;
                }
            }
        }


        public override bool Equals(object o) {
            LocationInfo li = o as LocationInfo;
            // A null or non-LocationInfo argument gives false before li.Name is read. A null Name
            // on the other object throws NullReferenceException.
            if (li?.RRType == RRType && li.Name.Equals(Name)) { // This handles null for us - look only at type and name here?
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            // Reads the name field while Equals reads the virtual Name, so the two agree only
            // while Name returns that field. Renaming also changes the hash of an object already
            // held in a hashed collection.
            return name.GetHashCode();
        }

        /// <summary>
        /// The type of destination.
        /// Indicates RR-USB, RR3, etc etc..
        /// </summary>
        public virtual ObvaRoType RRType {
            set;
            get;
        }
        /// <summary>
        /// Return a description of the product - ObvaRo4, MKII etc.
        /// </summary>
        public string ProductName {
            get {
                // MK_IV is tested first, so when several generation bits are set the highest one
                // wins.
                if (IsObvaRo4(RRType)) {
                    if (IsMKIV(RRType)) {
                        return "irNetBox-IV";
                    } else if (IsMKIII(RRType)) {
                        return "irNetBox-III";
                    } else if (IsMKII(RRType)) {
                        return "irNetBox-II";
                    } else return "irNetBox";
                } else if (IsObvaRoX(RRType)) {
                    if (IsIP(RRType)) {
                        return "ObvaRo-X IP";
                    } else if (IsUSB(RRType)) {
                        return "ObvaRo-X USB";
                    }
                }
                // ObvaRoX with neither connection bit, and every other type, falls back to the
                // enum name, e.g. "ObvaRo3_USB".
                return RRType.ToString();
            }
        }
        public static string ObvaRoTypeToProductName(ObvaRoType obvaroType) {
            // For example, ObvaRo4_II_IP becomes "irNetBox-II", ObvaRoX_USB becomes "ObvaRo-X
            // USB", and ObvaRo3_II_USB becomes "ObvaRo3-II".
            string productName = obvaroType.ToString().Replace("_", "-");
            if (IsObvaRo4(obvaroType)) {
                return productName.Replace("ObvaRo4", "irNetBox").Replace("-IP", "");
            } else if (IsObvaRoX(obvaroType)) {
                return productName.Replace("ObvaRoX", "ObvaRo-X").Replace("-IP", " IP").Replace("-USB", " USB");
            } else if (IsObvaRo3(obvaroType)) {
                return productName.Replace("-USB", "");
            } else {
                return productName;
            }
        }
        #endregion
        
        public override string ToString() {
            // Uses the name field directly, not the virtual Name.
            return "[" + ProductName + "] " + name;
        }
    }
}
