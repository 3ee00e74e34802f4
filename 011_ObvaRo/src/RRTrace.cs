/*
 * Gathers the trace category labels and the static TraceSwitch objects that gate diagnostic output
 * across the SDK. Callers test a switch level, such as sdkTraceSwitch.TraceError, in
 * Trace.WriteLineIf and pass one of the category strings as the message category, as
 * CheckAndConvertSerialNumber in DeviceInfo does with "RR_SDK".
 */
#region --- Usings ---

using System.Diagnostics;

#endregion

namespace ObvaRo {
    public class RRTrace {
        /// <summary>
        /// Matches the literal category DeviceInfo passes when it logs an invalid serial number.
        /// </summary>
        public const string rrSDKTraceCategory = "RR_SDK";

        public const string networkTraceCategory = "NETWORK";
        public const string rr4TraceCategory = "OBVARO4";
        public const string protocolTraceCategory = "PROTOCOL";
        public const string connStateTraceCategory = "CONN-STATE";

        public const string usbTraceCategory = "USB";

        public const string asyncOutputTraceCategory = "ASYNC-OP";
        public const string regAccessTraceCategory = "REG";
        public const string macroTraceCategory = "MACROS";

        public const string moduleTraceCategory = "MODULE";
        public const string tiRf4ceTraceCategory = "TIRF4CE";

        public const string btTraceCategory = "BLUETOOTH";

        public const string picoTraceCategory = "RR-PICO";


        /// <summary>
        /// Each switch starts at TraceLevel.Off, passed as the default value string, so every
        /// TraceError, TraceWarning and similar check is false until configuration or code raises
        /// the switch level.
        /// </summary>
        public static TraceSwitch sdkTraceSwitch = new TraceSwitch(rrSDKTraceCategory, "ObvaRo SDK", TraceLevel.Off.ToString());

        /// <summary>
        /// Switch settings are looked up by display names such as "Network", while the category
        /// strings such as "NETWORK" only label written lines. The SDK and USB switches are the
        /// only ones whose names equal their categories.
        /// </summary>
        public static TraceSwitch networkTraceSwitch = new TraceSwitch("Network", "Traces network comms", TraceLevel.Off.ToString());
        public static TraceSwitch rr4TraceSwitch = new TraceSwitch("ObvaRo4", "ObvaRo4 Operation", TraceLevel.Off.ToString());
        public static TraceSwitch protocolTraceSwitch = new TraceSwitch("Protocol", "Traces protocal handling", TraceLevel.Off.ToString());
        public static TraceSwitch connStateTraceSwitch = new TraceSwitch("ConnState", "Device connection state", TraceLevel.Off.ToString());

        public static TraceSwitch usbTraceSwitch = new TraceSwitch("USB", "Traces USB comms", TraceLevel.Off.ToString());
        public static TraceSwitch asyncOutputTraceSwitch = new TraceSwitch("Async OP", "Trace for the async output manager", TraceLevel.Off.ToString());
        public static TraceSwitch regAccessTraceSwitch = new TraceSwitch("Reg", "Trace for registry access", TraceLevel.Off.ToString());
        public static TraceSwitch macroTraceSwitch = new TraceSwitch("Macros", "Traces macro actions", TraceLevel.Off.ToString());

        public static TraceSwitch moduleTraceSwitch = new TraceSwitch("Module", "Trace for module boards", TraceLevel.Off.ToString());
        public static TraceSwitch rf4ceTraceSwitch = new TraceSwitch("RF4CE", "Trace for RF4CE code", TraceLevel.Off.ToString());

        public static TraceSwitch btTraceSwitch = new TraceSwitch("Bluetooth", "Trace for Bluetooth code", TraceLevel.Off.ToString());

        public static TraceSwitch picoTraceSwitch = new TraceSwitch("RR-Pico", "Trace for RR Pico", TraceLevel.Off.ToString());

        public static TraceSwitch rrMuxTraceSwitch = new TraceSwitch("RR_Mux", "RR Multiplexer", TraceLevel.Off.ToString());
    }
}
