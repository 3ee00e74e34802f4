using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObvaRo.IR
{
    /// <summary>
    /// A signal given as Pronto hex words: type (0000 modulated, 0100 unmodulated), carrier word
    /// (one carrier period is word × 0.241246 us), number of burst pairs sent once, number of
    /// burst pairs repeated, then the pairs (pulse, gap) counted in carrier periods. The last gap
    /// of the first sequence becomes IntraSigPause, that of the repeated one RepeatPause.
    /// </summary>
    [Serializable]
    public class ProntoModulatedSignal : ModulatedSignal
    {
        private const double PRONTO_CLOCK_US = 0.241246;

        public ProntoModulatedSignal()
        {
        }

        /// <exception cref="InvalidSignalDataException">The text is not a Pronto code of these types.</exception>
        public ProntoModulatedSignal(string prontoHex)
        {
            int[] words;
            try
            {
                words = prontoHex.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => int.Parse(w, NumberStyles.HexNumber)).ToArray();
            }
            catch (Exception e)
            {
                throw new InvalidSignalDataException("Pronto data must be hex words separated by spaces.", e);
            }
            if (words.Length < 4 || (words[0] != 0x0000 && words[0] != 0x0100) || words[1] == 0 || words[2] + words[3] == 0
                || words.Length != 4 + 2 * (words[2] + words[3]))
            {
                throw new InvalidSignalDataException("This is not a Pronto code of a learned signal (type 0000 or 0100).");
            }

            double periodMs = words[1] * PRONTO_CLOCK_US / 1000.0;
            ModulationFreq = words[0] == 0x0100 ? 0 : 1000.0 / periodMs;
            List<double> lengths = new List<double>();
            byte[] ToIndexes(int start, int count) => words.Skip(start).Take(count).Select(w =>
            {
                if (!lengths.Contains(w * periodMs)) lengths.Add(w * periodMs);
                return (byte)lengths.IndexOf(w * periodMs);
            }).ToArray();

            int onceLen = 2 * words[2], repeatLen = 2 * words[3];
            byte[] once = ToIndexes(4, onceLen - 1);
            byte[] repeat = ToIndexes(4 + onceLen, repeatLen - 1);
            IntraSigPause = (onceLen > 0 ? words[3 + onceLen] : words[3 + onceLen + repeatLen]) * periodMs;
            RepeatPause = repeatLen > 0 ? words[3 + onceLen + repeatLen] * periodMs : 0;
            Lengths = lengths.ToArray();
            MainSignal = onceLen > 0 ? once : repeat;
            RepeatSignal = repeat;
            NoRepeats = repeatLen > 0 ? 1 : 0;
            UID = Guid.NewGuid().ToByteArray();
        }
    }
}
