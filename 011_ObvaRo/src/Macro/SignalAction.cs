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
            return Task.Run(() => Output(null, null, null, 0));
        }

        public override Task ExecuteAsync(IObvaRo rr)
        {
            return Task.Run(() => Output(rr, null, null, 0));
        }

        public override Task ExecuteAsync(IROutputGroup og)
        {
            return Task.Run(() => Output(null, og, null, 0));
        }

        public override Task ExecuteAsync(int outputNumber, int outputPower = 33)
        {
            return Task.Run(() => Output(null, null, outputNumber, outputPower));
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
        /// A null rr means the device of this action (GetObvaRo). On an ObvaRo4-type device the outputs are set under the device lock (the group's, the
        /// one output given, or all outputs) and turned off again after the send.
        /// </summary>
        protected void Output(IObvaRo rr, IROutputGroup og, int? outputNumber, int outputPower)
        {
            if (Signal == null)
            {
                throw new Exception("Signal " + SignalName + " of device " + DeviceName + " is not known.");
            }
            rr = rr ?? GetObvaRo();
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
            try
            {
                rr4.LockRR4();
                if (!rr4.IsConnected) { rr4.Connect(); }
                if (og != null)
                {
                    og.EnableOutputs(rr4);
                }
                else if (outputNumber != null)
                {
                    rr4.EnableIROutput((int)outputNumber, outputPower);
                }
                else
                {
                    rr4.SetAllIROutputsEnabled(true);
                }
                rr4.OutputModulatedSignal(Signal);
                rr4.SetAllIROutputsEnabled(false);
            }
            finally
            {
                rr4.ReleaseRR4();
            }
        }

        public override object Clone()
        {
            return new SignalAction { Position = Position, Pause = Pause, DeviceName = DeviceName, SignalName = SignalName, Signal = Signal, IROutputLocation = IROutputLocation };
        }
    }
}
