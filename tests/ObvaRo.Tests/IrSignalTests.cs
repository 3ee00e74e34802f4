/*
 * Tests for IR signal objects. They cover saving and reloading signals as XML, JSON and binary
 * files, reading XML that uses an older type name, building a toggle signal from two presses,
 * rejecting presses that are not the same signal, the alternation of double and toggle signals
 * through a signal data cache on an offline network device, parsing Pronto codes, and rebuilding
 * XMP1 parameters from four packets. Press and Nec build the test signals, and AssertSameSignal
 * compares them field by field, going into both halves of a double signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaRo.IR;
using ObvaRo.IR.Protocols;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.Util.Serialization;
using Xunit;

namespace ObvaRo.Tests
{
    public class IrSignalTests
    {
        // NEC-like lengths: 0.56 ms burst and short gap, 1.69 ms long gap, 9 ms header.
        static ModulatedSignal Press(double[] lengths, byte[] main, double freq = 38000, int repeats = 1, byte[] repeat = null)
        {
            // MainSignal and RepeatSignal bytes are indices into Lengths, so with Nec the default
            // repeat { 2, 0, 0 } means 9 ms, 0.56 ms, 0.56 ms.
            return new ModulatedSignal
            {
                Name = "Power", UID = Guid.NewGuid().ToByteArray(), ModulationFreq = freq, Lengths = lengths,
                MainSignal = main, RepeatSignal = repeat ?? new byte[] { 2, 0, 0 }, NoRepeats = repeats, IntraSigPause = 40
            };
        }

        /// <summary>
        /// The index order matters to every pattern below: 0 is the 0.56 ms burst, 1 the 1.69 ms
        /// gap and 2 the 9 ms header.
        /// </summary>
        static readonly double[] Nec = { 0.56, 1.69, 9.0 };

        static void AssertSameSignal(IRPacket expected, IRPacket actual)
        {
            // The types are compared first, so the casts below cannot fail on a type mismatch.
            Assert.Equal(expected.GetType(), actual.GetType());
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Description, actual.Description);
            Assert.Equal(expected.UID, actual.UID);
            // A double signal is checked through its two halves and then returns early, because it
            // is not cast to ModulatedSignal.
            if (expected is DoubleSignal dbl)
            {
                AssertSameSignal(dbl.Signal1, ((DoubleSignal)actual).Signal1);
                AssertSameSignal(dbl.Signal2, ((DoubleSignal)actual).Signal2);
                return;
            }
            // XMP1 parameters are checked here, and the code then falls through to the modulated
            // fields, which the cast below also reads from the XMP1 signal.
            if (expected is XMP1Signal xmp)
            {
                var x = (XMP1Signal)actual;
                Assert.Equal((xmp.RegCode, xmp.KeyData, xmp.Tag, xmp.Owner), (x.RegCode, x.KeyData, x.Tag, x.Owner));
            }
            var e = (ModulatedSignal)expected;
            var a = (ModulatedSignal)actual;
            Assert.Equal(e.ModulationFreq, a.ModulationFreq);
            Assert.Equal(e.Lengths, a.Lengths);
            Assert.Equal(e.SigData, a.SigData);
            Assert.Equal(e.NoRepeats, a.NoRepeats);
            Assert.Equal(e.IntraSigPause, a.IntraSigPause);
            Assert.Equal(e.RepeatPause, a.RepeatPause);
            Assert.Equal(e.PauseRepeatMode, a.PauseRepeatMode);
            Assert.Equal(e.PulseCycleCounts, a.PulseCycleCounts);
            Assert.Equal(e.ToggleData, a.ToggleData);
        }

        /// <summary>
        /// Each of the three formats is paired with each of the three kinds, giving nine test
        /// cases.
        /// </summary>
        public static IEnumerable<object[]> Formats() =>
            new[] { "xml", "json", "binary" }.SelectMany(f => new[] { "toggle", "double", "xmp1" }.Select(k => new object[] { f, k }));

        [Theory]
        [MemberData(nameof(Formats))]
        public void SignalWrittenToFileReadsBackEqual(string format, string kind)
        {
            var press1 = Press(Nec, new byte[] { 2, 0, 0, 1, 0, 0, 0 });
            var toggleSig = (ModulatedSignal)ModulatedSignal.CreateToggleSignal(press1, Press(Nec, new byte[] { 2, 0, 0, 1, 0, 1, 0 }));
            toggleSig.Description = "power on/off";
            // These optional fields are set away from their defaults so that each format must
            // store them to pass.
            toggleSig.RepeatPause = 100;
            toggleSig.PauseRepeatMode = ModulatedSignal.PauseRepeatType.ConstantStart;
            toggleSig.PulseCycleCounts = new[] { 21, 0, 0, 0, 21 };
            var xmpSig = new XMP1Signal { Name = "Play", UID = press1.UID, RegCode = 0x1234, KeyData = 0x5A, Tag = 3, Owner = 0xC };
            xmpSig.CreateModSigDataFromXmpParams();
            // A signal entered as Pronto code keeps its type.
            var pronto = new ProntoModulatedSignal("0000 006D 0002 0000 0020 0040 0020 0C00") { Name = "Power", UID = press1.UID };
            // The double signal pairs the toggle signal with the Pronto signal, so one file holds
            // two different packet types.
            IRPacket sig = kind == "toggle" ? toggleSig : kind == "xmp1" ? xmpSig : new DoubleSignal(toggleSig, pronto) { Name = "Power", UID = press1.UID };

            // The finally block deletes the temporary file even when the read or an assert throws.
            string file = Path.GetTempFileName();
            try
            {
                IRPacket read;
                switch (format)
                {
                    case "xml": Serializer.IrPacketToXmlFile(sig, file); read = Serializer.IrPacketFromXmlFile(file); break;
                    case "json": Serializer.IrPacketToJsonFile(sig, file); read = Serializer.IrPacketFromJsonFile(file); break;
                    default: Serializer.IrPacketToBinaryFile(sig, file); read = Serializer.IrPacketFromBinaryFile(file); break;
                }
                AssertSameSignal(sig, read);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlWithOldSignalTypeNameReadsAsModulatedSignal()
        {
            var sig = Press(Nec, new byte[] { 2, 0, 0 });
            // The Replace puts the older type name in place of the current one. Assert.Contains
            // proves that the replace matched, because otherwise the test would pass without using
            // the older name.
            string xml = Serializer.IrPacketToXml(sig).Replace("\"ModulatedSignal\"", "\"ObvaRo3ModulatedSignal\"");
            Assert.Contains("ObvaRo3ModulatedSignal", xml);

            AssertSameSignal(sig, Serializer.IrPacketFromXml(xml));
        }

        [Fact]
        public void ToggleSignalFromTwoPressesDifferingInOneBit()
        {
            // The second press lists its lengths in another order, and its toggled gap (2.25 ms)
            // is not among the first press's lengths.
            var press1 = Press(Nec, new byte[] { 2, 0, 0, 1, 0, 0, 0 });
            var press2 = Press(new[] { 9.0, 0.56, 1.69, 2.25 }, new byte[] { 0, 1, 1, 2, 1, 3, 1 }, repeat: new byte[] { 0, 1, 1 });

            var sig = (ModulatedSignal)ModulatedSignal.CreateToggleSignal(press1, press2);

            Assert.Equal(press1.SigData, sig.SigData);
            Assert.Equal(new[] { 0.56, 1.69, 9.0, 2.25 }, sig.Lengths);
            // Mapped through their own lengths, the presses give 9, 0.56, 0.56, 1.69, 0.56, then
            // 0.56 against 2.25, then 0.56, so they differ only at position 5.
            ToggleBit bit = Assert.Single(sig.ToggleData);
            // 5 is that position, 0 is the index of 0.56 and 3 is the index of 2.25 in the merged
            // lengths.
            Assert.Equal(new ToggleBit(5, 0, 3), bit);
        }

        [Fact]
        public void ToggleSignalFromPressesOfOtherSignalsThrows()
        {
            var press = Press(Nec, new byte[] { 2, 0, 0, 1, 0, 0, 0 });

            // Same pattern at a 56 kHz carrier instead of 38 kHz.
            Assert.Throws<DifferentSignalsException>(() => ModulatedSignal.CreateToggleSignal(press, Press(Nec, press.MainSignal, freq: 56000)));
            // Only the three-byte header, so the lengths do not match.
            Assert.Throws<DifferentSignalsException>(() => ModulatedSignal.CreateToggleSignal(press, Press(Nec, new byte[] { 2, 0, 0 })));
            // Differs from the first press at every position after the header, not in one bit.
            Assert.Throws<DifferentSignalsException>(() => ModulatedSignal.CreateToggleSignal(press, Press(Nec, new byte[] { 2, 1, 1, 0, 1, 1, 1 })));
            // A second press with no repeats gives another exception type.
            Assert.Throws<NoRepeatException>(() => ModulatedSignal.CreateToggleSignal(press, Press(Nec, press.MainSignal, repeats: 0)));
        }

        // A network box that is never connected; its own marshaller makes the device data.
        class OfflineXPort : ObvaRo4XPort
        {
            public OfflineXPort() : base(null, null, null) { }

            public override DeviceInfo DeviceInformation { get; } = new ObvaRo4.StreamIO.IP.ObvaRo4IpDeviceInfo(
                new byte[6], null, DeviceInfo.MicroTypeEnum.XS1L16, LocationInfo.ObvaRoType.ObvaRo4_IV_IP);
        }

        [Fact]
        public void DoubleAndToggleSignalsAlternateFromOneOutputToTheNext()
        {
            var rr = new OfflineXPort();
            var press1 = Press(Nec, new byte[] { 2, 0, 0, 1, 0, 0, 0 });
            var press2 = Press(Nec, new byte[] { 2, 0, 0, 1, 0, 1, 0 });
            var toggleSig = ModulatedSignal.CreateToggleSignal(press1, press2);
            var dblSig = new DoubleSignal(press2, press1);
            SignalDataCache cache = SignalDataCache.CreateInstance(rr);

            // Each tuple lists the signal with the press expected on the first output and on the
            // second. A double signal starts with its first half, press2.
            foreach (var (sig, first, second) in new[] { (toggleSig, press1, press2), (dblSig, press2, press1) })
            {
                byte[] firstData = rr.SignalDataMarshaller.ToData(first), secondData = rr.SignalDataMarshaller.ToData(second);
                Assert.NotEqual(firstData, secondData);
                // Three calls give first, second, first, so the output goes back to the first
                // press after two outputs.
                Assert.Equal(new[] { firstData, secondData, firstData }, Enumerable.Range(0, 3).Select(_ => cache.GetSignalData(sig, true)));
            }

            // Each set of outputs alternates on its own, also when the device's output list gains a port.
            var portCache = new ObvaRo4SignalDataCache(rr);
            var outputs = new OutputList { new OutputPort(1, 100) };
            // portCache is a new cache, so its first output for a one-port list is the double
            // signal's first half.
            Assert.Equal(rr.SignalDataMarshaller.ToData(press2), portCache.GetSignalData(dblSig, outputs, true));
            outputs.Add(new OutputPort(2, 100));
            // After the list gains a port it counts as a new set of outputs and starts again at
            // the first half, instead of going on to press1.
            Assert.Equal(rr.SignalDataMarshaller.ToData(press2), portCache.GetSignalData(dblSig, outputs, true));
        }

        [Fact]
        public void ProntoCodeGivesItsCarrierAndLengths()
        {
            // Carrier word 0x6D: one period is 109 x 0.241246 us. Two pairs sent once, two repeated.
            var sig = new ProntoModulatedSignal("0000 006D 0002 0002 0157 00AC 0015 05E9 0157 0056 0015 0E47");
            // The period is in milliseconds, about 0.026296 ms, so 1000 / period is about 38029
            // Hz.
            double period = 109 * 0.241246 / 1000;

            Assert.Equal(1000 / period, sig.ModulationFreq, 6);
            Assert.Equal(38029, sig.ModulationFreq, 0);
            // The hex pairs are 0x157 = 343, 0xAC = 172, 0x15 = 21 and 0x56 = 86. Only distinct
            // lengths are listed, so 21 appears once and both sequences reuse index 2.
            Assert.Equal(new[] { 343 * period, 172 * period, 21 * period, 86 * period }, sig.Lengths);
            Assert.Equal(new byte[] { 0, 1, 2 }, sig.MainSignal);
            Assert.Equal(new byte[] { 0, 3, 2 }, sig.RepeatSignal);
            // The last pair of the once-sent part ends in 0x5E9 = 1513 periods. That gap becomes
            // the pause between signals rather than an entry in Lengths.
            Assert.Equal(1513 * period, sig.IntraSigPause, 9);
            Assert.Equal(1, sig.NoRepeats);

            // The header announces 2 + 2 pairs, which needs eight more words, but only two follow.
            Assert.Throws<InvalidSignalDataException>(() => new ProntoModulatedSignal("0000 006D 0002 0002 0157 00AC"));
            // The first word is 5000 rather than the 0000 that the valid code uses.
            Assert.Throws<InvalidSignalDataException>(() => new ProntoModulatedSignal("5000 0073 0000 0001 0001 0002"));
        }

        [Fact]
        public void Xmp1SignalFromFourPacketsGivesItsParameters()
        {
            var source = new XMP1Signal { RegCode = 0x1234, KeyData = 0x5A, Tag = 3, Owner = 0xC };
            source.CreateModSigDataFromXmpParams();
            // Each packet takes 17 bytes from start, so starting the second at 18 skips byte 17 of
            // each sequence.
            ModulatedSignal Packet(byte[] data, int start) =>
                new ModulatedSignal { Lengths = source.Lengths, MainSignal = data.Skip(start).Take(17).ToArray() };
            var packets = new List<ModulatedSignal>
            {
                Packet(source.MainSignal, 0), Packet(source.MainSignal, 18), Packet(source.RepeatSignal, 0), Packet(source.RepeatSignal, 18)
            };

            // The four packets are the two halves of the main sequence followed by the two halves
            // of the repeat sequence.
            XMP1Signal sig = XMP1Signal.CreateXMP1Signal(packets);

            Assert.Equal((0x1234, (byte)0x5A, (byte)3, (byte)0xC), (sig.RegCode, sig.KeyData, sig.Tag, sig.Owner));
            // Besides the parameters, the rebuilt signal data must match the source exactly.
            Assert.Equal(source.SigData, sig.SigData);
        }
    }
}
