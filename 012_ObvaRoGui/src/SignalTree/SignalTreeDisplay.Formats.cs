using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.Gui.SignalTree
{
    /// <summary>
    /// Device import and export in the formats of other IR tools. The text formats hold one signal
    /// a line (name, a tab, then the signal data); the device takes its name from the file name.
    /// </summary>
    public partial class SignalTreeDisplay
    {
        private const string TEXT_FILE_FILTER = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

        /// <summary>
        /// Imports a device from ObvaRo4 network box signal data, as ExportDeviceToRR4 writes it: each signal
        /// as the data block the device is sent ("max. lengths" then the block in hex).
        /// </summary>
        public void ImportDeviceFromRr4TxtFile()
        {
            var fileName = AskForFile(new OpenFileDialog(), TEXT_FILE_FILTER, null);
            if (fileName == null) return;
            var device = new AVDevice(Path.GetFileNameWithoutExtension(fileName), AVDevice.AVDeviceType.OTHER);
            int lineNo = 0;
            foreach (var line in File.ReadAllLines(fileName))
            {
                lineNo++;
                if (line.Trim().Length == 0) continue;
                var match = Regex.Match(line, @"^([^\t]+)\t(\d+) ([0-9A-Fa-f]+)$");
                if (!match.Success)
                    throw new InvalidDataException("Line " + lineNo + " of " + fileName + " is no ObvaRo4 network box signal data.");
                var signal = ObvaRo4XPort.DataBlockToModulatedSignal(match.Groups[3].Value, int.Parse(match.Groups[2].Value));
                AddImportedSignal(device, match.Groups[1].Value, signal);
            }
            AddDevice(device);
        }

        /// <summary>
        /// Imports an IRTrans remote (.rem): the [TIMING] entries give the pulse/space pairs, carrier
        /// (kHz), repeat count and repeat pause (ms) of the [COMMANDS] that name them; a command's
        /// data selects pair 1 for the start bit S and pair d+1 for digit d. [RAW] commands list
        /// their pulses and spaces (us) themselves.
        /// </summary>
        public void ImportDeviceFromIrTransRemFile()
        {
            var fileName = AskForFile(new OpenFileDialog(), "IRTrans remote files (*.rem)|*.rem|All files (*.*)|*.*", null);
            if (fileName == null) return;
            var text = File.ReadAllText(fileName);
            var name = Regex.Match(text, @"\[NAME\]([^\r\n]+)");
            if (!name.Success || !text.Contains("[COMMANDS]"))
                throw new InvalidDataException(fileName + " is no IRTrans remote file.");
            var device = new AVDevice(name.Groups[1].Value.Trim(), AVDevice.AVDeviceType.OTHER);
            var timings = new Dictionary<string, string>();
            foreach (Match t in Regex.Matches(text, @"^\s*\[(\d+)\]\[N\](.*)$", RegexOptions.Multiline))
                timings[t.Groups[1].Value] = t.Groups[2].Value;
            var commands = text.Substring(text.IndexOf("[COMMANDS]", StringComparison.Ordinal) + 10);
            foreach (Match c in Regex.Matches(commands, @"^\s*\[([^\]]+)\](.*)$", RegexOptions.Multiline))
            {
                var cmd = c.Groups[2].Value.Trim();
                var raw = Regex.Match(cmd, @"^\[RAW\]\d+\[FREQ\](\d+)\[D\]([\d ]+)$");
                var timed = Regex.Match(cmd, @"^\[T\](\d+)\[D\]([S\d]+)$");
                double freq;
                int repeats = 0;
                double pause;
                List<double> durations;
                if (raw.Success)
                {
                    freq = double.Parse(raw.Groups[1].Value) * 1000;
                    durations = raw.Groups[2].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(us => double.Parse(us) / 1000).ToList();
                    pause = durations.Count % 2 == 0 ? durations.Last() : 0;
                }
                else if (timed.Success && timings.TryGetValue(timed.Groups[1].Value, out var timing))
                {
                    var pairs = Regex.Matches(timing, @"\[(\d+)\](\d+) (\d+)").Cast<Match>()
                        .ToDictionary(p => int.Parse(p.Groups[1].Value), p => new[] { double.Parse(p.Groups[2].Value) / 1000, double.Parse(p.Groups[3].Value) / 1000 });
                    freq = double.Parse(TimingValue(timing, "FREQ", "38")) * 1000;
                    repeats = int.Parse(TimingValue(timing, "RC", "1")) - 1;
                    durations = timed.Groups[2].Value.SelectMany(d => pairs[d == 'S' ? 1 : d - '0' + 1]).ToList();
                    pause = double.Parse(TimingValue(timing, "RP", "0"));
                    if (pause == 0) pause = durations.Last();
                }
                else
                    throw new InvalidDataException("The command [" + c.Groups[1].Value + "] of " + fileName + " cannot be read.");
                if (durations.Count % 2 == 0) durations.RemoveAt(durations.Count - 1);
                var lengths = durations.Distinct().ToArray();
                var signal = new ModulatedSignal
                {
                    ModulationFreq = freq, Lengths = lengths, IntraSigPause = pause, NoRepeats = Math.Max(0, repeats),
                    SigData = new byte[0]
                };
                signal.MainSignal = durations.Select(d => (byte)Array.IndexOf(lengths, d)).ToArray();
                if (signal.NoRepeats > 0) signal.RepeatSignal = signal.MainSignal;
                AddImportedSignal(device, c.Groups[1].Value, signal);
            }
            AddDevice(device);
        }

        /// <summary>
        /// Exports the device as ObvaRo4 network box signal data: the data block each signal is sent to the
        /// device as, so that ImportDeviceFromRr4TxtFile reads it back.
        /// </summary>
        public void ExportDeviceToRR4(AVDeviceTreeNode node)
        {
            var fileName = AskForFile(new SaveFileDialog(), TEXT_FILE_FILTER, node.AVDevice.Name + ".txt");
            if (fileName == null) return;
            // An instance without location never connects; it only converts.
            var xPort = ObvaRo4XPort.GetInstance((ObvaRo4XPortLocationInfo)null);
            File.WriteAllLines(fileName, ModulatedSignals(node.AVDevice)
                .Select(s => s.Key + "\t" + xPort.ModulatedSignalToDataBlock(s.Value, ObvaRo4XPort.DEFAULT_LENGTH_ARRAY_SIZE)));
        }

        public void ExportDeviceToPronto(AVDeviceTreeNode node)
        {
            var fileName = AskForFile(new SaveFileDialog(), TEXT_FILE_FILTER, node.AVDevice.Name + ".txt");
            if (fileName == null) return;
            File.WriteAllLines(fileName, ModulatedSignals(node.AVDevice)
                .Select(s => s.Key + "\t" + ProntoDataEntryDialog.ToProntoCode(s.Value)));
        }

        /// <summary>
        /// Writes the device as a LIRC remote of raw codes (us), in the background.
        /// </summary>
        public Task BeginExportDeviceToLirc(AVDeviceTreeNode node)
        {
            return BeginExport(node, ".conf", "LIRC files (*.conf)|*.conf|All files (*.*)|*.*", (device, signals) =>
            {
                var first = signals.Values.FirstOrDefault() ?? new ModulatedSignal();
                var text = new StringBuilder();
                text.AppendLine("begin remote").AppendLine("  name  " + device.Name.Replace(' ', '_'))
                    .AppendLine("  flags RAW_CODES").AppendLine("  eps            30").AppendLine("  aeps          100")
                    .AppendLine("  frequency    " + Math.Round(first.ModulationFreq).ToString(CultureInfo.InvariantCulture))
                    .AppendLine("  gap          " + Microseconds(first.IntraSigPause)).AppendLine("  begin raw_codes");
                foreach (var s in signals)
                {
                    text.AppendLine("    name " + s.Key.Replace(' ', '_'))
                        .AppendLine("      " + string.Join(" ", s.Value.MainSignal.Select(i => Microseconds(s.Value.Lengths[i]))));
                }
                return text.AppendLine("  end raw_codes").AppendLine("end remote").ToString();
            });
        }

        /// <summary>
        /// Writes the device as the pulse/space text a Linux IR output tool (ir-ctl) sends: one
        /// block a signal, its name as a comment, then carrier, pulses and spaces (us), in the
        /// background.
        /// </summary>
        public Task BeginExportDeviceToIrOutput(AVDeviceTreeNode node)
        {
            return BeginExport(node, ".txt", TEXT_FILE_FILTER, (device, signals) => string.Join(Environment.NewLine, signals.Select(s =>
                "# " + s.Key + Environment.NewLine + "carrier " + Math.Round(s.Value.ModulationFreq).ToString(CultureInfo.InvariantCulture) +
                Environment.NewLine + string.Concat(s.Value.MainSignal.Select((l, i) =>
                    (i % 2 == 0 ? "pulse " : "space ") + Microseconds(s.Value.Lengths[l]) + Environment.NewLine)))));
        }

        /// <summary>
        /// Asks for the file here; writes it on a worker thread, and shows a failure in an
        /// ExceptionMessageBox as the menu handlers do.
        /// </summary>
        private Task BeginExport(AVDeviceTreeNode node, string extension, string filter,
            Func<AVDevice, Dictionary<string, ModulatedSignal>, string> format)
        {
            var fileName = AskForFile(new SaveFileDialog(), filter, node.AVDevice.Name + extension);
            if (fileName == null) return Task.CompletedTask;
            var device = node.AVDevice;
            var signals = ModulatedSignals(device);
            var write = Task.Run(() => File.WriteAllText(fileName, format(device, signals)));
            write.ContinueWith(t =>
                new ExceptionMessageBox("Error exporting device " + device.Name + ": " + t.Exception.InnerException.Message,
                    t.Exception.InnerException) { Icon = Icon }.ShowDialog(),
                default, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            return write;
        }

        /// <summary>
        /// The device's signals by name; the two halves of a double signal as NAME-1 and NAME-2. A signal that holds no
        /// data (a button the wizard left unlearned) is skipped.
        /// </summary>
        private static Dictionary<string, ModulatedSignal> ModulatedSignals(AVDevice device)
        {
            var signals = new Dictionary<string, ModulatedSignal>();
            foreach (var sig in device.Signals)
            {
                if (!sig.HasData()) continue;
                if (sig is DoubleSignal dbl)
                {
                    signals[sig.Name + "-1"] = (ModulatedSignal)dbl.Signal1;
                    signals[sig.Name + "-2"] = (ModulatedSignal)dbl.Signal2;
                }
                else if (sig is ModulatedSignal mod)
                    signals[sig.Name] = mod;
            }
            return signals;
        }

        private static void AddImportedSignal(AVDevice device, string name, ModulatedSignal signal)
        {
            signal.Name = name;
            signal.UID = Guid.NewGuid().ToByteArray();
            device.AddSignal(signal, false);
        }

        private static string TimingValue(string timing, string name, string defaultValue)
        {
            var m = Regex.Match(timing, @"\[" + name + @"\](\d+)");
            return m.Success ? m.Groups[1].Value : defaultValue;
        }

        private static string Microseconds(double ms)
        {
            return Math.Round(ms * 1000).ToString(CultureInfo.InvariantCulture);
        }
    }
}
