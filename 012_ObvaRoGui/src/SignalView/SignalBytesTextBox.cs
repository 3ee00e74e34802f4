/*
 * Single-line rich text editor that shows IR signal data as space-separated numbers, each an index
 * into the signal's length table, and parses edits back into bytes. FromSignal turns one part of a
 * packet into text. Setting Text raises TextChanged, which runs ParseInput, and the toggle-mode
 * and length-count setters also re-run it. ParseInput highlights each rejected token in yellow and
 * colours the whole box tomato on any error. It publishes SignalData, ToggleData and the
 * SignalDataChanged event only when the input is valid or empty. In toggle mode a token such as
 * [3/4] marks a toggle bit whose two alternative values are 3 and 4.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalView
{
    public class SignalBytesTextBox : RichTextBox
    {
        /// <summary>
        /// Receives the newly parsed SignalData array after a successful parse.
        /// </summary>
        public delegate void SignalDataChangedHandler(byte[] newSignalData);

        public enum SignalPart
        {
            MainSignal,
            RepeatSignal,
            KeyDown,
            KeyHold,
            KeyUp
        }

        private bool allowToggleBits;
        /// <summary>
        /// Added to token positions when showing or creating ToggleBit entries, so positions in the
        /// repeat part line up with the packet-wide numbering; FromSignal sets it before the text
        /// is written.
        /// </summary>
        private int bitOffset;
        /// <summary>
        /// Splits text into numeric tokens and any other non-space run, which is always rejected;
        /// toggle mode swaps in a pattern that also accepts [n/m].
        /// </summary>
        private Regex inputRegex = new Regex(@"(?<bit>\d+)|(?<junk>\S+)");
        /// <summary>
        /// Exclusive upper bound for every accepted value; at 0 every number is rejected.
        /// </summary>
        private int lengthValueCount;

        public SignalBytesTextBox()
        {
            TextChanged += SignalBytesEditor_TextChanged;
            Multiline = false;
            ScrollBars = RichTextBoxScrollBars.None;

            SignalData = new byte[0];
            ToggleData = new ToggleBit[0];
        }

        public bool AllowToggleBits
        {
            get { return allowToggleBits; }
            set
            {
                if (allowToggleBits != value)
                {
                    allowToggleBits = value;

                    if (allowToggleBits)
                    {
                        // The toggle alternative comes first because otherwise \S+ would take
                        // "[3/4]" as one junk token.
                        inputRegex = new Regex(@"(?<toggle>\[(?<toggle1>\d+)/(?<toggle2>\d+)\])|(?<bit>\d+)|(?<junk>\S+)");
                    }
                    else
                    {
                        inputRegex = new Regex(@"(?<bit>\d+)|(?<junk>\S+)");
                    }

                    // Re-parse the current text under the new pattern so the highlighting and
                    // published data follow the mode.
                    ParseInput();
                }
            }
        }

        /// <summary>
        /// Modulated signals show MainSignal or RepeatSignal with toggle markers and stay editable;
        /// keyboard signals show KeyDown, KeyHold or KeyUp read-only with toggle mode off, and any
        /// other SignalPart falls through to KeyUp.
        /// </summary>
        public void FromSignal(IRPacket signal, SignalPart signalPart)
        {
            if (signal is ModulatedSignal)
            {
                var modSig = signal as ModulatedSignal;

                AllowToggleBits = true;
                bool isRepeatSignal = signalPart == SignalPart.RepeatSignal;

                // Example: a main signal of 5 values puts the repeat's first value at position 6,
                // so a ToggleBit with bitNo 6 is shown there. It must be set before the text is
                // written, since both the rendering and the parse it triggers read it.
                bitOffset = isRepeatSignal && (modSig.MainSignal != null) ? modSig.MainSignal.Length + 1 : 0;
                FromSignal(isRepeatSignal ? modSig.RepeatSignal : modSig.MainSignal, modSig.ToggleData);

                ReadOnly = false;
            }

            // A packet that is both ModulatedSignal and IKeyboardSignal runs both branches; this
            // one runs last, replacing the text and making the box read-only.
            if (signal is IKeyboardSignal)
            {
                var keySig = signal as IKeyboardSignal;

                AllowToggleBits = false;
                ReadOnly = true;

                if (signalPart == SignalPart.KeyDown) { FromSignal(keySig.KeyDownSignal); return; }
                if (signalPart == SignalPart.KeyHold) { FromSignal(keySig.KeyHoldSignal); return; }
                FromSignal(keySig.KeyUpSignal);
            }
        }

        /// <summary>
        /// A null array yields empty text; assigning Text at the end triggers ParseInput through
        /// TextChanged.
        /// </summary>
        private void FromSignal(byte[] signalData, ToggleBit[] toggleData = null)
        {
            var bob = new StringBuilder();

            if (signalData != null)
            {
                for (int i = 0; i < signalData.Length; i++)
                {
                    // A value whose packet-wide position has a ToggleBit is written as [len1/len2]
                    // instead of its own byte.
                    if ((toggleData != null) && toggleData.Any(t => t.bitNo == i + bitOffset))
                    {
                        ToggleBit toggle = toggleData.First(t => t.bitNo == i + bitOffset);

                        bob.Append('[');
                        bob.Append(toggle.len1);
                        bob.Append('/');
                        bob.Append(toggle.len2);
                        bob.Append("] ");
                    }
                    else
                    {
                        bob.Append(signalData[i]);
                        bob.Append(' ');
                    }
                }
            }

            Text = bob.ToString();
        }

        /// <summary>
        /// Last successfully parsed values; they start empty and keep their previous contents while
        /// the text has errors.
        /// </summary>
        public byte[] SignalData { get; private set; }
        public ToggleBit[] ToggleData { get; private set; }

        public int LengthValueCount
        {
            get { return lengthValueCount; }
            set
            {
                if (lengthValueCount != value)
                {
                    lengthValueCount = value;
                    ParseInput();
                }
            }
        }

        public event SignalDataChangedHandler SignalDataChanged;

        private void SignalBytesEditor_TextChanged(object sender, EventArgs e)
        {
            ParseInput();
        }

        private void ParseInput()
        {
            // Clear all earlier yellow highlights before re-marking, then put the caret back with
            // no selection.
            int oldSelection = SelectionStart;
            SelectAll();
            SelectionBackColor = Color.Transparent;
            SelectionStart = oldSelection;
            SelectionLength = 0;

            MatchCollection matches = inputRegex.Matches(Text);

            var parsedSigData = new List<byte>();
            var parsedToggleData = new List<ToggleBit>();
            bool error = false;
            // Position of the current token; it counts every match, rejected ones included, and
            // gives each toggle its position once bitOffset is added.
            int signalLen = 0;

            foreach (Match m in matches)
            {
                int index = m.Index;
                int length = m.Length;

                bool badData = true;

                if (m.Groups["bit"].Success)
                {
                    byte bitLen;
                    // byte.TryParse rejects anything above 255, and the value must also be below
                    // LengthValueCount.
                    if (byte.TryParse(m.Value, out bitLen) && (bitLen < LengthValueCount))
                    {
                        parsedSigData.Add(bitLen);
                        badData = false;
                    }
                }
                else if (m.Groups["toggle"].Success)
                {
                    byte bitLen1;
                    byte bitLen2;

                    bool isBitLen1Ok = byte.TryParse(m.Groups["toggle1"].Value, out bitLen1) && (bitLen1 < LengthValueCount);
                    bool isBitLen2Ok = byte.TryParse(m.Groups["toggle2"].Value, out bitLen2) && (bitLen2 < LengthValueCount);

                    // When only one half of a toggle is bad, the highlight narrows to that number;
                    // if both are bad the whole bracket is highlighted.
                    if (isBitLen2Ok && !isBitLen1Ok)
                    {
                        index = m.Groups["toggle1"].Index;
                        length = m.Groups["toggle1"].Length;
                    }

                    if (isBitLen1Ok && !isBitLen2Ok)
                    {
                        index = m.Groups["toggle2"].Index;
                        length = m.Groups["toggle2"].Length;
                    }

                    if (isBitLen1Ok & isBitLen2Ok)
                    {
                        // The first length stands in the byte data and both go into the ToggleBit.
                        // Example with LengthValueCount 4: "[1/2]" adds 1 and ToggleBit(signalLen
                        // + bitOffset, 1, 2).
                        parsedSigData.Add(bitLen1);
                        parsedToggleData.Add(new ToggleBit(signalLen + bitOffset, bitLen1, bitLen2));

                        badData = false;
                    }
                }

                error |= badData;
                signalLen++;

                //Flag bad data
                if (badData)
                {
                    // Select the bad token to colour it, then restore the caret and reset the
                    // insertion colour so new typing is not yellow.
                    oldSelection = SelectionStart;
                    SelectionStart = index;
                    SelectionLength = length;
                    SelectionBackColor = Color.Yellow;
                    SelectionStart = oldSelection;
                    SelectionLength = 0;
                    SelectionBackColor = Color.Transparent;
                }
            }

            // A valid signal has an odd number of values, and an even count, zero included, is an
            // error. Example: "1 0 1" passes, "1 0" fails.
            if ((parsedSigData.Count % 2) == 0)
            {
                error = true;
            }

            BackColor = error ? Color.Tomato : Color.White;

            // Empty text is still published as empty arrays, even though its zero count coloured
            // the box as an error.
            if (!error || string.IsNullOrEmpty(Text))
            {
                SignalData = parsedSigData.ToArray();
                ToggleData = parsedToggleData.ToArray();

                if (SignalDataChanged != null)
                {
                    SignalDataChanged(SignalData);
                }
            }
        }
    }
}
