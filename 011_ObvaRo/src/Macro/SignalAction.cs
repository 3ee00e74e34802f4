namespace ObvaRo.Macro
{
    using System;
    using System.Threading.Tasks;

    using IR;
    using ObvaRo3;
    using ObvaRo4;
    using ObvaRo4.StreamIO.X;
    using Util;

    /// <summary>
    /// Sends one signal of a signal database (device and signal name, with the signal itself kept
    /// in the macro) to the device at IROutputLocation. Without a location the action uses
    /// DefaultObvaRo, and then, while UseFirstObvaRo is set, the first device found.
    /// </summary>
    public class SignalAction : MacroAction
    {
        public static LocationInfo DefaultObvaRo { get; set; }

        public static bool UseFirstObvaRo { get; set; }

        public string DeviceName { get; set; }

        public string SignalName { get; set; }

        public IRPacket Signal { get; set; }

        public LocationInfo IROutputLocation { get; set; }

        public override Task ExecuteAsync()
        {
            return Task.Run(() => Output(null, null, 0));
        }

        public override Task ExecuteAsync(IROutputGroup og)
        {
            return Task.Run(() => Output(og, null, 0));
        }

        public override Task ExecuteAsync(int outputNumber, int outputPower = 33)
        {
            return Task.Run(() => Output(null, outputNumber, outputPower));
        }

        protected IObvaRo GetObvaRo()
        {
            var loc = IROutputLocation ?? DefaultObvaRo;
            var rr = loc is ObvaRoXUsbLocationInfo ? ObvaRoX.GetInstance(loc) : loc?.GetObvaRo();
            if (rr == null && UseFirstObvaRo)
            {
                rr = RRUtil.GetFirstObvaRo();
            }
            if (rr == null)
            {
                throw new Exception("No ObvaRo set for signal " + SignalName + ".");
            }
            return rr;
        }

        /// <summary>
        /// Sends to the device of this action (GetObvaRo); an ObvaRo4-type device goes through OutputUtil's output under
        /// the device lock (the group's outputs, the one output given, or all outputs).
        /// </summary>
        protected void Output(IROutputGroup og, int? outputNumber, int outputPower)
        {
            if (Signal == null)
            {
                throw new Exception("Signal " + SignalName + " of device " + DeviceName + " is not known.");
            }
            var rr = GetObvaRo();
            if (!(rr is IObvaRo3 rr3))
            {
                throw new Exception("Device " + rr.LocationInformation + " cannot output IR signals.");
            }
            Log("Output signal " + DeviceName + ":" + SignalName + " on " + rr.LocationInformation);
            var rr4 = rr as IObvaRo4;
            if (rr4 == null)
            {
                if (!rr3.IsConnected) { rr3.Connect(); }
                rr3.OutputModulatedSignal(Signal);
                return;
            }
            OutputUtil.Instance.RR4SignalOutput(rr4, og, outputNumber, outputPower, Signal);
        }

        public override object Clone()
        {
            return new SignalAction { Position = Position, Pause = Pause, DeviceName = DeviceName, SignalName = SignalName, Signal = Signal, IROutputLocation = IROutputLocation };
        }
    }
}
