/*
 * Declares a decoder contract that exposes a device name and its signal names.
 */
using System.Collections.Generic;

namespace ObvaRo.AvDeviceDb.Decode
{
    public interface INamedSignalDecoder
    {
        List<string> SignalNames { get; }
        string DeviceName { get; }
    }
}
