// Stand-in for a board in a module slot of the network box (IV) that the device stand-in plays (--mk4): the box hands
// it the module messages of its slot (SEND_MODULE_MSG) and sends its answers back as RED_BUS_IN messages, laid out as
// ModuleResponse reads them. Each board prints one line for each message it gets.
using System;
using System.Linq;
using System.Text;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Module;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

namespace ObvaRo.DeviceStandIn
{
    internal abstract class ModuleBoard
    {
        protected readonly int slot;
        private readonly int serial;

        protected ModuleBoard(int slot, int boxSerial)
        {
            this.slot = slot;
            // Eight decimal digits, as the boards report their serial number: the box's, then the slot.
            serial = boxSerial % 10000000 * 10 + slot;
        }

        protected abstract ModuleType Type { get; }

        /// <summary>
        /// As ModuleFactory reads it: the type in the high nibble, the slot in the low one.
        /// </summary>
        public byte RegistrationByte => (byte)(((int)Type << 4) | slot);

        public virtual void Reset()
        {
            Print("reset");
        }

        /// <summary>
        /// A native message is FF FF, the native command and its data; anything else is the board's own frame.
        /// </summary>
        public void Receive(byte[] message, Action<byte[]> send)
        {
            if (message.Length < 3 || message[0] != 0xFF || message[1] != 0xFF)
            {
                Frame(message, send);
                return;
            }
            var command = (NativeMessageType)message[2];
            Print("native " + command);
            byte[] data;
            switch (command)
            {
                case NativeMessageType.READ_SERIAL_NUMBER:
                    data = new byte[] { 0x12, 0x03 }.Concat(Encoding.Unicode.GetBytes(serial.ToString("D8"))).ToArray();
                    break;
                case NativeMessageType.READ_FIRMWARE_VERSION:
                    data = Encoding.UTF8.GetBytes(Type + " board stand-in 1.0");
                    break;
                default:
                    data = new byte[0];
                    break;
            }
            // Native status 1 is success.
            Reply(send, false, new byte[] { 0xFF, 0xFF, 1 }.Concat(data).ToArray());
        }

        protected abstract void Frame(byte[] message, Action<byte[]> send);

        /// <summary>
        /// [slot][status: success, the high nibble set for a message the board sends of its own accord][data].
        /// </summary>
        protected void Reply(Action<byte[]> send, bool isAsync, byte[] data,
            ModuleResponse.StatusEnum status = ModuleResponse.StatusEnum.Success)
        {
            send(Program.Legacy(MsgType.RED_BUS_IN, new[] { (byte)slot, (byte)((byte)status | (isAsync ? 0x10 : 0)) }.Concat(data).ToArray()));
        }

        protected void Print(string text)
        {
            Console.WriteLine($"Module {slot} ({Type}): {text}");
        }
    }
}
