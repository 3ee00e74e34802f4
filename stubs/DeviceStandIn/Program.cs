// Stand-in for a device: no IR device is attached to these machines, so this console program plays one networked
// ObvaRo-X on this machine (or, with --xport, an ObvaRo4 network box of the XPort kind; with --mk4, an ObvaRo4 network
// box (IV) of the XS kind, a module host with an RF4CE board in slot 1 and a Bluetooth board in slot 2) for the device
// jobs of 013, 016 and 017.
// It answers the lookup on UDP and the messages on TCP with the framing and message codes of 011
// (ObvaRo4ProtocolHandler, ObvaRo4StreamIOImpl.MsgType), prints each IR output it is sent, and sends the signal of
// the file named by --signal when it is asked to learn one or its RC detector is turned on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObvaRo.IR;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

namespace ObvaRo.DeviceStandIn
{
    /// <summary>
    /// Serves the UDP lookup and the TCP messages over real sockets, but the state behind them
    /// lives in memory only. IR output, learning, the LED, GPIO and network settings are printed or
    /// stored and reach no hardware, unlike a device, which drives its outputs and reads its
    /// receiver.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "DeviceStandIn [--address IP] [--udp-port N] [--tcp-port N] [--xport | --mk4] [--serial N] [--signal FILE]";
        private static IPAddress address = IPAddress.Loopback;
        private static int udpPort = ObvaRo4IPStreamIO.UDP_LISTENER_PORT, tcpPort = ObvaRo4XPort.XPORT_SERIAL_COMM_PORT;
        private static bool xport, mk4;
        private static readonly Dictionary<int, ModuleBoard> boards = new Dictionary<int, ModuleBoard>();
        private static int serial = 0x12345;
        private static ModulatedSignal signal;
        private static readonly byte[] mac = { 0x00, 0x23, 0x2D, 0x5A, 0x00, 0x01 };
        private static byte[] levels, captureParams, gpio = new byte[4 * GPIO_Pins.NumPins], network = new byte[9];
        private static byte[] ledColour = { 0, 0, 100 };

        private static int Main(string[] args)
        {
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--address": address = IPAddress.Parse(args[++i]); break;
                        case "--udp-port": udpPort = int.Parse(args[++i]); break;
                        case "--tcp-port": tcpPort = int.Parse(args[++i]); break;
                        case "--xport": xport = true; break;
                        case "--mk4": mk4 = true; break;
                        case "--serial": serial = int.Parse(args[++i]); break;
                        case "--signal": signal = LoadSignal(args[++i]); break;
                        default: throw new ArgumentException("Unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message + Environment.NewLine + Usage);
                return 1;
            }
            levels = new byte[xport || mk4 ? ObvaRo4XPort.DEFAULT_LENGTH_ARRAY_SIZE : 4];
            if (mk4)
            {
                boards.Add(1, new Rf4ceBoard(1, serial));
                boards.Add(2, new BluetoothBoard(2, serial));
            }
            // Min pause 10 ms, end of signal 50 ms (in length counts), length delta 10, 16 carrier periods.
            captureParams = new[] { Counts(10), Counts(50), 10u, 16u }.SelectMany(v => BitConverter.GetBytes(v.SwapBytes())).ToArray();
            address.GetAddressBytes().CopyTo(network, 0);
            network[4] = 8;
            var udp = new UdpClient(new IPEndPoint(address, udpPort));
            var tcp = new TcpListener(address, tcpPort);
            tcp.Start();
            Console.WriteLine($"{(xport ? "ObvaRo4 network box (III) (XPort)" : mk4 ? "ObvaRo4 network box (IV) (XS)" : "ObvaRo-X")} stand-in, serial {serial:X}, on {address}: lookup UDP {udpPort}, messages TCP {tcpPort}"
                + (signal == null ? "" : $", signal {signal.Name}"));
            new Thread(() => Lookup(udp)) { IsBackground = true }.Start();
            while (true)
            {
                TcpClient client = tcp.AcceptTcpClient();
                Console.WriteLine("Connected: " + client.Client.RemoteEndPoint);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static ModulatedSignal LoadSignal(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            IRPacket packet = ext == ".json" ? Serializer.IrPacketFromJsonFile(file)
                : ext == ".xml" ? Serializer.IrPacketFromXmlFile(file) : Serializer.IrPacketFromBinaryFile(file);
            return packet as ModulatedSignal ?? throw new ArgumentException("Not a modulated signal: " + file);
        }

        private static uint Counts(double millis) => (uint)Math.Round(millis / ConvertLengthToMilliSec(1u));

        /// <summary>
        /// UDP: each command is 00 00 00 and a code; the lookup and setup record 4 get their data blocks, the GPIO and
        /// network commands are stored and answered by the code plus one.
        /// </summary>
        private static void Lookup(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] cmd = udp.Receive(ref from);
                if (cmd.Length < 4) continue;
                byte code = cmd[3];
                byte[] reply = null;
                if (code == ObvaRo4IPStreamIO.FW_INFO_CMD_BLOCK[3])
                    reply = xport ? XPortBlock() : XsBlock();
                else if (xport && code == ObvaRo4XPort.SETUP4_CMD_BLOCK[3])
                    reply = SetupRecord4();
                else if (xport && code == GPIO_Pins.GetConfigCmd)
                    reply = Ack(code).Concat(gpio).ToArray();
                else if (xport && code == GPIO_Pins.SetConfigCmd)
                {
                    Array.Copy(cmd, 4, gpio, 0, Math.Min(gpio.Length, cmd.Length - 4));
                    reply = Ack(code);
                }
                else if (xport && code == GPIO_Pins.SetStatesCmd)
                {
                    for (int pin = 0; pin < GPIO_Pins.NumPins && 4 + pin < cmd.Length; pin++) gpio[4 * pin + 3] = cmd[4 + pin];
                    reply = Ack(code);
                }
                else if (xport && code == NodeSetup.SetNetworkCmd)
                {
                    // Unlike a device, which takes on the network settings it is given, this only
                    // stores and prints them. The sockets stay bound to the address and ports
                    // given at start; only setup record 4 reports the new values.
                    Array.Copy(cmd, 4, network, 0, Math.Min(network.Length, cmd.Length - 4));
                    Console.WriteLine($"Network set: IP {new IPAddress(network.Take(4).ToArray())}, {network[4]} host bits, gateway {new IPAddress(network.Skip(5).Take(4).ToArray())}");
                    reply = Ack(code);
                }
                else if (code == NodeSetup.ResetCmd || code == XSUdpUtil.RESET_CMD_BLOCK[3])
                    Console.WriteLine("Reset");
                if (reply != null) udp.Send(reply, reply.Length, from);
            }
        }

        private static byte[] Ack(byte code) => new byte[] { 0, 0, 0, (byte)(code + 1) };

        private static byte[] XsBlock()
        {
            byte[] block = new byte[ObvaRo4IPStreamIO.XsDiscoveryBlockSize];
            block[3] = 0xF7;
            mac.CopyTo(block, 4);
            block[10] = (byte)(mk4 ? ProductDescriptor.ProductId.ObvaRo4_IV : ProductDescriptor.ProductId.ObvaRo_X);
            BitConverter.GetBytes(((uint)serial).SwapBytes()).CopyTo(block, 11);
            // The boards in the module slots: their number, then a registration byte each.
            block[15] = (byte)boards.Count;
            boards.Values.Select(b => b.RegistrationByte).ToArray().CopyTo(block, 16);
            return block;
        }

        private static byte[] XPortBlock()
        {
            byte[] block = new byte[ObvaRo4XPort.XportFirmwareBlockSize];
            block[3] = 0xF7;
            Encoding.ASCII.GetBytes(ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.X2.ToString()).CopyTo(block, 4);
            mac.CopyTo(block, 24);
            return block;
        }

        private static byte[] SetupRecord4()
        {
            byte[] record = new byte[ObvaRo4XPort.SetupRecord4Size];
            mac.CopyTo(record, 4);
            network.CopyTo(record, 12);
            byte[] id = Encoding.ASCII.GetBytes(ObvaRo4XPort.ID_STRING_MKIII);
            record[32] = (byte)id.Length;
            id.CopyTo(record, 33);
            return record;
        }

        internal static byte[] Legacy(MsgType type, params byte[] data) =>
            new[] { (byte)(data.Length >> 8), (byte)data.Length, (byte)type }.Concat(data).ToArray();

        private static byte[] Native(NativeMessageType type, params byte[] data) =>
            new[] { (byte)(data.Length + 1), (byte)((data.Length + 1) >> 8), (byte)MsgType.NATIVE_MSG_ESCAPE, (byte)type }.Concat(data).ToArray();

        /// <summary>
        /// TCP: '#', data length (big-endian), type, data; or '%', length (little-endian, counting the native type), native
        /// type, data.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            var writeLock = new object();
            void Send(byte[] frame)
            {
                lock (writeLock) stream.Write(frame, 0, frame.Length);
            }
            bool infoSent = false;
            try
            {
                byte[] header = new byte[4];
                while (Read(stream, header))
                {
                    bool legacy = header[0] == '#';
                    int length = legacy ? (header[1] << 8) | header[2] : Math.Max(0, header[1] + (header[2] << 8) - 1);
                    byte[] data = new byte[length];
                    if (!Read(stream, data)) break;
                    if (!legacy)
                    {
                        var native = (NativeMessageType)header[3];
                        // INFO text comes in chunks ended by an empty one.
                        infoSent = native == NativeMessageType.INFO && !infoSent;
                        Send(Native(native, infoSent ? Encoding.ASCII.GetBytes("ObvaRo device stand-in") : new byte[0]));
                        continue;
                    }
                    byte[] reply = Answer((MsgType)header[3], data, Send);
                    if (reply != null) Send(reply);
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("Disconnected");
        }

        private static byte[] Answer(MsgType type, byte[] data, Action<byte[]> send)
        {
            switch (type)
            {
                case MsgType.SERIAL_NO:
                    return Legacy(type, new byte[2].Concat(Encoding.Unicode.GetBytes(serial.ToString("X8"))).ToArray());
                case MsgType.DEVICE_VERSION:
                    return Legacy(type, new byte[12].Concat(new byte[] { 1, 0 }).ToArray());
                case MsgType.FIRMWARE_ID:
                    return Legacy(type, Encoding.ASCII.GetBytes("Stand-in 1.0"));
                case MsgType.RESET:
                    Console.WriteLine("Identify (LED blinks)");
                    break;
                case MsgType.GET_IR_OUTPUTS:
                    return Legacy(type, levels);
                case MsgType.SET_IR_OUTPUTS:
                    Array.Copy(data, levels, Math.Min(data.Length, levels.Length));
                    Console.WriteLine("IR outputs set: " + Ports(levels));
                    break;
                case MsgType.ASYNC_IR_OUTPUT:
                    PrintOutput(data.Skip(4).Take(levels.Length).ToArray(), data.Skip(4 + levels.Length).ToArray());
                    // ACK with the sequence big-endian and 1 (no error), then complete with it little-endian.
                    send(Legacy(MsgType.ASYNC_IR_OUTPUT_ACK, data[1], data[0], 0, 1));
                    return Legacy(MsgType.ASYNC_IR_COMPLETE, data[0], data[1]);
                case MsgType.CONTINUOUS_IR_OUTPUT:
                    PrintOutput(data.Take(levels.Length).ToArray(), data.Skip(levels.Length).ToArray());
                    break;
                case MsgType.GET_CAPTURE_PARAMS:
                    return Legacy(type, captureParams);
                case MsgType.SET_CAPTURE_PARAMS:
                    // Capture parameters are only stored and read back. Learning through
                    // IR_CAPTURE or RC_DETECTOR sends the --signal file unchanged whatever they
                    // hold, where a device measures the incoming signal with them.
                    captureParams = data;
                    Console.WriteLine("Capture parameters set: " + string.Join(", ",
                        Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt32(data, 4 * i).SwapBytes())));
                    break;
                case MsgType.IR_CAPTURE:
                    Console.WriteLine("Learning a signal");
                    // Nothing is captured. The learn request gets the --signal file's block about
                    // 300 ms later, or an empty WIDE_BAND_UPLOAD when no --signal was given,
                    // whether or not any signal reaches the device.
                    SendLater(send, Legacy(MsgType.WIDE_BAND_UPLOAD, signal == null ? new byte[0] : SignalBlock(signal)));
                    break;
                case MsgType.RC_DETECTOR:
                    Console.WriteLine("RC detector " + (data[0] != 0 ? "on" : "off"));
                    if (data[0] != 0 && signal != null)
                        SendLater(send, Legacy(MsgType.STORE_NARROW_BAND_UPLOAD, SignalBlock(signal)));
                    break;
                case MsgType.GET_LED_COLOUR:
                    return Legacy(type, ledColour);
                case MsgType.SET_LED_COLOUR:
                    ledColour = data.Take(3).ToArray();
                    break;
                case MsgType.GET_PORT_DRIVE_MODES:
                    return Legacy(type, new byte[levels.Length]);
                case MsgType.GET_NETWORK_INFO:
                    return Legacy(type, mac.Concat(address.GetAddressBytes()).ToArray());
                case MsgType.SET_GLOBAL_NAME:
                    Console.WriteLine("Name set: " + Encoding.ASCII.GetString(data));
                    break;
                case MsgType.DISPLAY_TEXT:
                    Console.WriteLine(data.Length > 1 ? "Display: " + Encoding.ASCII.GetString(data, 1, data.Length - 1) : "Display cleared");
                    break;
                case MsgType.SEND_MODULE_MSG:
                    // The board answers in RED_BUS_IN messages of its own; an empty slot reports NoModule.
                    if (boards.TryGetValue(data[0], out ModuleBoard board)) board.Receive(data.Skip(1).ToArray(), send);
                    else send(Legacy(MsgType.RED_BUS_IN, data[0], (byte)ModuleResponse.StatusEnum.NoModule));
                    return null;
                case MsgType.RESET_MODULE:
                    bool reset = boards.TryGetValue(data[0], out board);
                    board?.Reset();
                    return Legacy(type, (byte)(reset ? 1 : 0));
                case MsgType.INDICATE_MODULE_OUTPUT:
                    Console.WriteLine($"Module {data[0]} output shown");
                    break;
            }
            return Legacy(type);
        }

        /// <summary>
        /// A signal the device sends of its own accord goes after the reply to the request that started it.
        /// </summary>
        private static void SendLater(Action<byte[]> send, byte[] frame)
        {
            new Thread(() =>
            {
                Thread.Sleep(300);
                try
                {
                    send(frame);
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private static string Ports(byte[] portLevels) =>
            string.Join(", ", portLevels.Select((p, i) => (port: i + 1, power: p)).Where(p => p.power != 0).Select(p => $"{p.port}@{p.power}%"));

        /// <summary>
        /// The signal block as ObvaRo3SignalDataMarshaller writes it: header, a length table, the signal data; the table
        /// holds as many slots as the block has room for.
        /// </summary>
        private static void PrintOutput(byte[] portLevels, byte[] block)
        {
            int header = Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal));
            int sigSize = (block[12] << 8) | block[13];
            ModulatedSignal sig = ObvaRo4XPort.DataBlockToModulatedSignal(FormatConversion.ByteArrayToASCIIHex(block), (block.Length - header - sigSize) / 2);
            Console.WriteLine($"IR output on {Ports(portLevels)}: carrier {sig.ModulationFreq} Hz, lengths {string.Join(" ", sig.Lengths.Select(l => l.ToString("0.###")))} ms, "
                + $"pause {sig.IntraSigPause:0.###} ms, repeats {sig.NoRepeats}, data {BitConverter.ToString(sig.SigData)}");
        }

        /// <summary>
        /// An uploaded signal block as ObvaRo3SignalDataMarshaller reads it (lengths count at 2 MHz, the carrier as counts
        /// of 16 periods).
        /// </summary>
        private static byte[] SignalBlock(ModulatedSignal sig)
        {
            const int periods = 16;
            var head = new ObvaRo3SignalDataMarshaller.Signal
            {
                pause = Counts(sig.IntraSigPause).SwapBytes(),
                modFreqCount = ((ushort)(sig.ModulationFreq <= 0 ? 0 : Math.Round(periods / (sig.ModulationFreq * ConvertLengthToMilliSec(1u) / 1000)))).SwapBytes(),
                noPeriods = ((ushort)periods).SwapBytes(),
                maxLengths = (byte)sig.Lengths.Length,
                noLengths = (byte)sig.Lengths.Length,
                maxSigSize = ((ushort)sig.SigData.Length).SwapBytes(),
                sigSize = ((ushort)sig.SigData.Length).SwapBytes(),
                noRepeats = (byte)sig.NoRepeats
            };
            byte[] headBytes = new byte[Marshal.SizeOf(head)];
            GCHandle handle = GCHandle.Alloc(headBytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(head, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return headBytes.Concat(sig.Lengths.SelectMany(l => BitConverter.GetBytes(((ushort)Counts(l)).SwapBytes()))).Concat(sig.SigData).ToArray();
        }

        private static bool Read(NetworkStream stream, byte[] buffer)
        {
            for (int n = 0, got; n < buffer.Length; n += got)
                if ((got = stream.Read(buffer, n, buffer.Length - n)) == 0) return false;
            return true;
        }
    }
}
