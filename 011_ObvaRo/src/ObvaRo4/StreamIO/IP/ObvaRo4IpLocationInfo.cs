using System;
using System.Net;
using ObvaRo.Config;
using ObvaRo.StreamIO;
using System.Xml.Serialization;
using System.Diagnostics;

namespace ObvaRo.ObvaRo4.StreamIO.IP
{
    /// <summary>
    /// Base for network-located units. Identity is the 6-byte MAC: equality, hash and the config
    /// key all derive from it, while the IP address may change between lookups.
    /// </summary>
    public abstract class ObvaRo4IpLocationInfo : ObvaRo4LocationInfo
    {
        /// <summary>
        /// Cached hash of the MAC; computed in the MAC constructor and recomputed when MACAddress
        /// is set.
        /// </summary>
        protected int hashValue;
        protected byte[] macAddress;
        protected IPAddress ipAddress; 

        [NonSerialized]
        protected ConfigValue resolveRk;
        public const string resolveKeyName = "Resolve";

        [NonSerialized]
        protected ConfigValue ipConfigValue;
        public const string ipKeyName = "IPAddress";

        /// <summary>
        /// Parameterless constructor needed for serialization(and subclasses).
        /// </summary>
        protected ObvaRo4IpLocationInfo()
        {
        }
        protected ObvaRo4IpLocationInfo(byte[] macAddress, IPAddress ipAddress, ObvaRoType rrType, bool loadState = true)
        {
            // A null array throws NullReferenceException here before this check; any length other
            // than 6 is rejected.
            if (macAddress.Length != 6)
                throw new Exception("Invalid MAC address data.");
            this.macAddress = macAddress;
            hashValue = CalcHash(macAddress);
            this.ipAddress = ipAddress;
      
            RRType = rrType;
            Trace.Assert((IsObvaRo4(RRType) || IsObvaRoX(RRType)) && IsIP(RRType) || RRType == ObvaRoType.Unknown, "Incorrect ObvaRoType set in constructor.");

            // loadState false lets a caller build the object without touching the configuration
            // store.
            if (loadState)
                LoadState();
        }

        protected void LoadState()
        {
            base.LoadState();
            //Touch the MAC key and possibly create the subkey in the registry.
            _ = ResolveMethod;
            // In IP_ADDRESS mode the getter has just loaded the stored address into ipAddress, so
            // writing it back keeps the stored and in-memory values equal.
            if (ResolveMethod == RESOLVE.IP_ADDRESS)
                StoreIpKey();
        }

        [XmlIgnore]
        public RESOLVE ResolveMethod
        {
            get
            {
                //Create resolve method key if first access and respond with BROADCAST.
                if (resolveRk == null)
                    CreateResolveRegKey();

                RESOLVE res;
                try
                {
                    // A missing, unparsable or non-string stored value lands in the catch below
                    // and resets the mode to BROADCAST.
                    res = (RESOLVE)Enum.Parse(typeof(RESOLVE), (string)resolveRk.Value);
                    if (res == RESOLVE.IP_ADDRESS)
                    {
                        if (ipConfigValue == null)
                            CreateIpConfigValue();
                        // An empty or invalid stored address also throws here, so IP_ADDRESS mode
                        // without a usable address falls back to BROADCAST.
                        ipAddress = IPAddress.Parse(ipConfigValue.Value.ToString());
                    }
                }
                catch (Exception)
                {
                    //If something went wrong, go back to broadcast.
                    ResolveMethod = RESOLVE.BROADCAST;
                    res = RESOLVE.BROADCAST;
                }
                return res;
            }
            set
            {
                if (resolveRk == null)
                    CreateResolveRegKey();

                // Stored as the enum name, e.g. "IP_ADDRESS", which is what the getter and
                // FindDevices parse back.
                resolveRk.Value = value.ToString();
                if (value == RESOLVE.IP_ADDRESS)
                    StoreIpKey();
            }
        }

        /// <summary>
        /// Create registry entries about how to find this ObvaRo.
        /// Default to broadcast as initial search but option to use a statically assigned IP address.
        /// </summary>
        protected void CreateResolveRegKey()
        {
            resolveRk = Configuration.Provider.GetOrCreateValue(LocationKey, resolveKeyName, RESOLVE.BROADCAST.ToString());
        }
        /// <summary>
        /// Create a subkey in the registry to store the IP address and update its value if not null.
        /// </summary>
        protected void StoreIpKey()
        {
            if (ipConfigValue == null)
                CreateIpConfigValue();
            // A null address is stored as an empty string, which later makes the getter fall back
            // to BROADCAST.
            ipConfigValue.Value = ipAddress == null ? "" : ipAddress.ToString();
        }
        protected void CreateIpConfigValue()
        {
            ipConfigValue = Configuration.Provider.GetOrCreateValue(LocationKey, ipKeyName, ipAddress == null ? "" : ipAddress.ToString());
        }

        [XmlIgnore]
        public IPAddress IPAddress
        {
            get { return ipAddress; }
            private set { ipAddress = value; }
        }

        public virtual byte[] MACAddress
        {
            get { return macAddress; }
            set 
            {
                macAddress = value;
                hashValue = CalcHash(macAddress);
                // Reloads state under the new MAC's location key, since the key follows
                // GetUniqueKey.
                LoadState();
            }
        }

        public override string GetUniqueKey()
        {
            return IpUtils.MacAddrBytesToStr(macAddress);
        }

        protected static int CalcHash(byte[] ma)
        {
            // Hash of the Base64 text, so two arrays with the same bytes hash alike, matching the
            // content-based Equals.
            return Convert.ToBase64String(ma).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Exact type match is required, so two subclasses with the same MAC are never equal.
            if (obj == null || GetType() != obj.GetType())
                return false;
            ObvaRo4IpLocationInfo li = (ObvaRo4IpLocationInfo)obj;
            return IpUtils.CompareMacAddress(macAddress, li.MACAddress);
        }

        public override int GetHashCode()
        {
            return hashValue;
        }

        public enum RESOLVE
        {
            BROADCAST, IP_ADDRESS
        };
    }
}
