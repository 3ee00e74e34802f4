using System;
using ObvaRo.WCF.Server;

namespace ObvaRo.Remoting
{
    public partial class ObvaRoMultiplexer
    {
        /// <summary>
        /// This multiplexer's lookup reply: the same block the WCF multiplexer sends.
        /// </summary>
        internal byte[] UDPDataBlock
        {
            get { return UDPWCFMuxLookupListener.CreateUDPDataBlock(localPort, Environment.MachineName, actualRRLocInfo.RRType); }
        }
    }
}
