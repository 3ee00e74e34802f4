/*
 * Identifies a remote unit reached through a multiplexer by host name and port. The "name:port"
 * key serves as the URI, the hash and the basis of equality, and GetObvaRo passes this record to
 * ObvaRoMultiplexer for a client. The IP address is left out of XML serialization, so only the URI
 * carries the location.
 */
using System;
using System.Net;
using System.Diagnostics;
using ObvaRo.ObvaRo3;
using System.Xml.Serialization;

namespace ObvaRo.Remoting
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObvaRo3MuxLocationInfo : ObvaRo3LocationInfo, ObvaRoMuxLocationInfo
    {
        protected String remoteName;
        protected int port;
        [XmlIgnore]
        protected IPAddress ipAddress;

        public ObvaRo3MuxLocationInfo(String initRemoteName, IPAddress initIPAddress, int initPort, ObvaRoType rrType)
        {
            Trace.Assert(IsRemote(rrType), "Incorrect ObvaRoType passed to constructor.");
            this.remoteName = initRemoteName;
            this.port = initPort;
            this.ipAddress = initIPAddress;
            this.RRType = rrType;

            LoadState();
        }

        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires.
        /// </summary>
        public ObvaRo3MuxLocationInfo() { }

        public String RemoteName
        {
            get { return remoteName; }
        }
        public int Port
        {
            get { return port; }
        }
        public String URI
        {
            get { return GetUniqueKey(); }
            // Splits at the first colon, so "host1:5000" gives name "host1" and port 5000 and then
            // reloads state. A value with no colon, or one starting with a colon, changes nothing.
            // Int32.Parse throws on a non-numeric port.
            set
            {
                int delim = value.IndexOf(':');
                if (delim > 0)
                {
                    remoteName = value.Substring(0, delim);
                    port = Int32.Parse(value.Substring(delim+1));
                    LoadState();
                }
            }
        }
        [XmlIgnore]
        public IPAddress IPAddress
        {
            get { return ipAddress; }
        }
        
        public override IObvaRo GetObvaRo()
        {
            return ObvaRoMultiplexer.GetRRMuxClientInstance(this);
        }

        public override String GetUniqueKey()
        {
            return remoteName + ":" + port;
        }

        /// <summary>
        /// Requires the exact same runtime type, then compares only name and port, ignoring the IP
        /// address. This matches the hash, which is taken from the same "name:port" key.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ObvaRoMuxLocationInfo other = obj as ObvaRoMuxLocationInfo;
            if (other.RemoteName.Equals(remoteName) && other.Port == port)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.GetUniqueKey().GetHashCode();
        }
    }
}
