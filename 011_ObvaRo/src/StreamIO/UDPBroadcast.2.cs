/*
 * Hands one payload to a BroadcastThread for each local IPv4 address, runs each one on its own
 * background thread, and returns the datagrams collected in retData. Broadcast resolves the host's
 * addresses, starts the threads with a reference back to this object, joins each thread with a
 * bounded wait, and copies the list out. AddReturnedDatagram appends under a lock on the list so
 * that several threads can add at once.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace ObvaRo.StreamIO
{
    public class UDPBroadcast
    {
        public struct ReturnedDatagram
        {
            public byte[] data;
            public IPAddress ipAddress;
        }

        /// <summary>
        /// Created anew on each Broadcast call, so results from earlier calls are dropped.
        /// </summary>
        protected ArrayList retData;

        public UDPBroadcast()
        {
        }

        public ReturnedDatagram[] Broadcast(byte[] data, int destPort, int waitTime)
        {
            IPAddress[] localAddressList = TryGetLocalAddressList();
            // Returns null when the host name cannot be resolved, which differs from an empty
            // array when no replies arrived.
            if (localAddressList == null)
                return null;
            retData = new ArrayList();
            ArrayList v4Addrs = new ArrayList();
            foreach (IPAddress a in localAddressList)
            {
                if (a.AddressFamily == AddressFamily.InterNetwork)
                    v4Addrs.Add(a);
            }
            Thread[] threadArray = new Thread[v4Addrs.Count];
            for (int i = 0; i < v4Addrs.Count; i++)
            {
                BroadcastThread broadcastThread = new BroadcastThread((IPAddress) v4Addrs[i], data, destPort,
                                                                      waitTime, this);                
                threadArray[i] = new Thread(broadcastThread.DoBroadcast) {IsBackground = true, Name = "NIC broadcast thread"};
                threadArray[i].Start();
            }
            foreach (Thread t in threadArray)
                t.Join(waitTime * 5);
            return (ReturnedDatagram[]) retData.ToArray(typeof(ReturnedDatagram));
        }

        private IPAddress[] TryGetLocalAddressList()
        {
            try
            {
                String strHostName = Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
                return ipEntry.AddressList;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Locks on retData, so Broadcast must have created the list before any datagram is added.
        /// </summary>
        public void AddReturnedDatagram(ReturnedDatagram rd)
        {
            lock (retData)
            { retData.Add(rd); }
        }
    }
}
