/*
 * Finds devices by sending one UDP broadcast out of each active IPv4 interface that has a gateway,
 * then collecting every reply for a fixed wait time. Broadcast starts one BroadcastTask per local
 * address on the thread pool. Each task binds a socket to its address, arms an asynchronous
 * receive, sends, and sleeps for waitTime before closing. Replies from all tasks go into the
 * shared retData list under a lock. They are copied to an array once the tasks finish or waitTime
 * * 5 milliseconds pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Util;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// This class is for sending an UDP broadcast and waiting for replies for a given wait time.
    /// </summary>
    public class UdpBroadcast
    {
        public UdpBroadcast() { }

        public struct ReturnedDatagram
        {
            public byte[] data;
            public IPAddress ipAddress;
        }

        /// <summary>
        /// Collects the replies from every task. It is recreated on each Broadcast call and guarded
        /// by locking on itself.
        /// </summary>
        protected ArrayList retData;

        public ReturnedDatagram[] Broadcast(byte[] data, int destPort, int waitTime)
        {
            IList<IPAddress> addressList = TryGetLocalAddressList();
            if (addressList == null)
            {
                return null;
            }
            retData = new ArrayList();
            ArrayList addresses = new();
            foreach (IPAddress address in addressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    addresses.Add(address);
                }
            }
            Task[] tasks = new Task[addresses.Count];
            for (int i = 0; i < addresses.Count; i++)
            {
                BroadcastTask bt = new((IPAddress)addresses[i], data, destPort, waitTime, this);

                tasks[i] = Task.Run(bt.DoBroadcast);
            }
            // With waitTime 1000 this waits at most 5000 ms. If every task ends and one of them
            // faulted, WaitAll throws an AggregateException.
            Task.WaitAll(tasks, waitTime * 5);
            // When no interface qualifies or nothing replies, the task array is empty and this
            // returns an empty array rather than null.
            return (ReturnedDatagram[])retData.ToArray(typeof(ReturnedDatagram));
        }

        private IList<IPAddress> TryGetLocalAddressList()
        {
            var addressList = new List<IPAddress>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, "Have network interface: " + ni.Name, "NETWORK");
                    IPInterfaceProperties ipProperties = ni.GetIPProperties();
                    if (ipProperties.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, string.Format("Have local IP address: {0}", ip.Address), "NETWORK");
                                if (!ip.Address.ToString().Equals("127.0.0.1"))
                                {
                                    addressList.Add(ip.Address);
                                }
                            }
                        }
                    }
                }
            }
            return addressList;
        }

        public void AddReturnedDatagram(ReturnedDatagram rd)
        {
            // Callbacks from several tasks can run on pool threads at once, so adds to the
            // ArrayList are serialized.
            lock (retData)
            {
                retData.Add(rd);
            }
        }
    }

    public class BroadcastTask
    {
        /// <summary>
        /// This is set true before the socket is closed, so the receive callback that fires on
        /// close returns without calling EndReceiveFrom.
        /// </summary>
        protected bool readComplete;

        protected IPAddress nicAddress;
        protected byte[] data;
        protected int destPort;
        protected int waitTime;
        protected UdpBroadcast parent;

        public BroadcastTask(IPAddress initNicAddress, byte[] initData, int initDestPort, int initWaitTime, UdpBroadcast initParent)
        {
            nicAddress = initNicAddress;
            data = initData;
            destPort = initDestPort;
            waitTime = initWaitTime;
            parent = initParent;
        }

        public void DoBroadcast()
        {
            Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, string.Format("Doing broadcast on NIC address: {0}", nicAddress), "NETWORK");
            readComplete = false;
            var broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, destPort);
            Socket udpSocket = null;

            try
            {
                udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                // Binding to the interface's own address with port 0 takes a free port and sends
                // the broadcast out of that interface. Replies addressed to it come back to this
                // socket.
                udpSocket.Bind(new IPEndPoint(nicAddress, 0));

                EndPoint receiveEP = new IPEndPoint(IPAddress.Any, 0);

                UdpReadState s = new() { udpSocket = udpSocket };
                // The receive is armed before sending, so a fast reply is not missed.
                udpSocket.BeginReceiveFrom(s.buffer, 0, UdpReadState.ReadBuffSize, SocketFlags.None, ref receiveEP, UDPRxCallback, s);

                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, FormatConversion.ByteArrayToHexCharacterString("OUT", data), "NETWORK " + GetConnectionDescription());
                udpSocket.SendTo(data, broadcastEndPoint);

                // The socket stays open for waitTime milliseconds while UDPRxCallback gathers
                // replies, and closing it ends the listening.
                Thread.Sleep(waitTime);
            }
            catch (Exception e)
            {
                // The wrapped exception faults the task that Broadcast started.
                throw new Exception($"Error while doing a irNetBox search UDP broadcast for NIC '{nicAddress}'", e);
            }
            finally
            {
                if (udpSocket != null)
                {
                    readComplete = true;
                    udpSocket.Close();
                }
            }
        }

        private class UdpReadState
        {
            public const int ReadBuffSize = 256;
            public readonly byte[] buffer = new byte[ReadBuffSize];
            public Socket udpSocket;
        }

        public void UDPRxCallback(IAsyncResult ar)
        {
            try
            {
                if (readComplete)
                {
                    return;
                }
                var s = (UdpReadState)ar.AsyncState;
                Socket handler = s.udpSocket;
                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);

                // Closing the socket while a receive is pending also completes it. The
                // readComplete check above catches that case, and any other error lands in the
                // catch below and is only traced.
                var rxByteCount = handler.EndReceiveFrom(ar, ref remoteEP);
                if (rxByteCount <= 0)
                {
                    return;
                }

                var rxData = new byte[rxByteCount];
                // The bytes are copied out because the same buffer is reused for the next receive.
                Array.Copy(s.buffer, 0, rxData, 0, rxByteCount);

                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, FormatConversion.ByteArrayToHexCharacterString("IN", rxData), "NETWORK " + GetConnectionDescription());

                var rd = new UdpBroadcast.ReturnedDatagram { data = rxData, ipAddress = IPAddress.Parse(((IPEndPoint)remoteEP)?.Address.ToString()) };
                parent.AddReturnedDatagram(rd);
                // Re-arms the receive so further replies within the wait time are also collected.
                handler.BeginReceiveFrom(s.buffer, 0, UdpReadState.ReadBuffSize, SocketFlags.None, ref remoteEP, UDPRxCallback, s);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, "Error when listening to the response from the UDP broadcast: " + e?.ToString(), GetConnectionDescription());
            }
        }

        public string GetConnectionDescription()
        {
            return "[UDP-Broadcast]";
        }
    }
}
