using System;
using System.IO;

namespace ObvaRo.AvDeviceDb.Decode
{
    /// <summary>
    /// Writes a timestamped line per entry to Output while Enabled.
    /// </summary>
    public class DecoderLog
    {
        public bool Enabled { get; set; }
        public TextWriter Output { get; set; }

        public void Write(DateTime timestamp, string text)
        {
            if (!Enabled || Output == null)
                return;
            Output.WriteLine($"[{timestamp:HH:mm:ss.fff}] {text}");
            Output.Flush();
        }
    }
}
