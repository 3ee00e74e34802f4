/*
 * User control that draws a list of IR packets as square-wave timelines, one row per signal, into
 * an off-screen bitmap that OnPaint copies onto the control. Every add, clear or resize calls
 * DrawIRPackets. That method sets the control's height to fit the rows and finds the longest
 * packet to set a shared time-to-pixel scale. It then sends each packet to the modulated, keyboard
 * or double-signal drawing path. Those paths chain DrawPartModSignal calls, each returning the x
 * position where the next segment starts, and AddIRPacket and ClearSignals use Invoke to reach the
 * UI thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalView
{
    public class SignalDisplay : UserControl
    {
        /// <summary>
        /// Rebuilt on every DrawIRPackets call, and the previous bitmap is disposed first.
        /// </summary>
        protected Bitmap offScreenBuffer;
        protected Rectangle destRect;
        /// <summary>
        /// IRPacket objects, drawn top to bottom in insertion order.
        /// </summary>
        protected ArrayList irPackets = new ArrayList();

        protected const float SUB_PKT_BORDER = 0.05F;
        /// <summary>
        /// Leading gap before each signal, in the same time units as SignalLength.
        /// </summary>
        protected const float MOD_SIG_BORDER = 0.5F;
        /// <summary>
        /// Top margin and vertical spacing between rows, in pixels.
        /// </summary>
        protected const int V_BORDER = 5;
        protected const float PULSE_LENGTH = 0.0005f;

        /// <summary>
        /// Pixel height of a pulse, from a row's pulse level down to its baseline.
        /// </summary>
        protected int vHeight = 20;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        public SignalDisplay()
        {
            InitializeComponent();
            // Every size change, including the dialog's zoom and the height set by DrawIRPackets
            // itself, redraws the buffer.
            this.SizeChanged += this.SignalDisplaySizeChanged;
        }

        public void AddIRPacket(IRPacket newIRPacket)
        {
            // When called off the UI thread, re-run the whole method there so both the list change
            // and the drawing happen on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AddIRPacket(newIRPacket)));
                return;
            }

            irPackets.Add(newIRPacket);

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(DrawIRPackets));
            }
            else
            {
                DrawIRPackets();
            }
        }

        public void ClearSignals()
        {
            // The list is cleared on the calling thread, and only the redraw goes through Invoke.
            irPackets.Clear();

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(DrawIRPackets));
            }
            else
            {
                DrawIRPackets();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            BackColor = SystemColors.Window;
            Name = "SignalDisplay";
            Size = new Size(472, 120);
        }

        #endregion

        protected void DrawIRPackets()
        {
            int oldwidth = Size.Width;
            int width = Size.Width;
            int height = Size.Height;

            if (irPackets.Count > 0)
            {
                // Row count is one per packet, plus one for a DoubleSignal and one for a modulated
                // signal with toggle data; with no packets the height is left as is.
                int noIRSignals = 0;
                foreach (IRPacket packet in irPackets)
                {
                    noIRSignals++;
                    if (packet is DoubleSignal) noIRSignals++;
                    else if ((packet is ModulatedSignal) && (((ModulatedSignal) packet).ToggleData.Length > 0))
                        noIRSignals++;
                }
                // Example: two plain modulated packets and one DoubleSignal give 4 rows, 4 × 30 =
                // 120 pixels with vHeight 20.
                height = noIRSignals * (vHeight + 10);
                Size = new Size(width, height);
            }

            width = oldwidth;

            // Changing Size raises SizeChanged, which calls this method again; the nested call
            // arrives at the same size, so its assignment raises no further event.
            Size = new Size(width, height);

            if (offScreenBuffer != null) offScreenBuffer.Dispose();
            offScreenBuffer = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(offScreenBuffer);

            destRect = new Rectangle(0, 0, width, height);

            // All rows share one scale set by the longest packet, so signals line up in time.
            // Example: width 644 and a longest SignalLength of 99 give totalTime 100 and 6.44
            // pixels per time unit.
            double totalTime = 0;

            foreach (IRPacket irPacket in irPackets)
            {
                double irPacketTime = CalcSignalDisplayLength(irPacket);
                if (irPacketTime > totalTime) totalTime = irPacketTime;
            }

            var xScale = (float) (width/totalTime);

            // Rows start V_BORDER from the top and advance vHeight + V_BORDER each, a DoubleSignal
            // advancing twice; packets of other types leave an empty row.
            int verticalPos = V_BORDER;

            for (var signalNo = 0; signalNo < irPackets.Count; signalNo++)
            {
                if (irPackets[signalNo] is ModulatedSignal)
                {
                    // Keyboard signals are also ModulatedSignal, so this check must sit inside the
                    // modulated branch, ahead of the plain path.
                    if (irPackets[signalNo] is IKeyboardSignal)
                    {
                        DrawKeyboardModulatedSignal(g, (ModulatedSignal) irPackets[signalNo], xScale,
                                                    verticalPos);
                    }
                    else
                    {
                        DrawModulatedSignal(g, (ModulatedSignal) irPackets[signalNo], xScale, verticalPos);
                    }
                }
                else if (irPackets[signalNo] is DoubleSignal)
                {
                    var doubleSignal = (DoubleSignal) irPackets[signalNo];
                    // Both halves of a DoubleSignal are cast to ModulatedSignal and drawn on
                    // consecutive rows.
                    DrawModulatedSignal(g, (ModulatedSignal) doubleSignal.Signal1, xScale, verticalPos);
                    verticalPos += vHeight + V_BORDER;
                    DrawModulatedSignal(g, (ModulatedSignal) doubleSignal.Signal2, xScale, verticalPos);
                }

                verticalPos += vHeight + V_BORDER;
            }

            g.Dispose();

            Refresh();
        }

        protected double CalcSignalDisplayLength(IRPacket irPacket)
        {
            return (irPacket.SignalLength() + 1.0); //Add on a little for the gap at the end
        }

        /// <summary>
        /// Draws MainSignal, then NoRepeats copies of RepeatSignal, each preceded by a baseline run
        /// IntraSigPause long.
        /// </summary>
        protected void DrawModulatedSignal(Graphics g, ModulatedSignal modSig, float xScale, int vPos)
        {
            using var blackPen = new Pen(Color.Black, 1);

            // Baseline y. vPos itself is the pulse level, since screen y grows downward.
            int lineHeight = vPos + vHeight;

            float xPos = MOD_SIG_BORDER * xScale; //Draw modulated signal with initial gap.

            xPos = DrawPartModSignal(g, modSig.Lengths, modSig.MainSignal, xScale, xPos, vPos);

            for (var repNo = 0; repNo < modSig.NoRepeats; repNo++)
            {
                float newX = xPos + (float) (modSig.IntraSigPause*xScale);
                g.DrawLine(blackPen, xPos, lineHeight, newX, lineHeight);
                xPos = newX;

                xPos = DrawPartModSignal(g, modSig.Lengths, modSig.RepeatSignal, xScale, xPos, vPos);
            }
        }

        /// <summary>
        /// Same layout as DrawModulatedSignal, with KeyDown in place of the main signal and KeyHold
        /// repeated NoRepeats times; KeyUp follows a further pause only when it is non-empty.
        /// </summary>
        protected void DrawKeyboardModulatedSignal(Graphics g, ModulatedSignal modSig, float xScale, int vPos)
        {
            var keySignal = (IKeyboardSignal) modSig;

            using var blackPen = new Pen(Color.Black, 1);

            int lineHeight = vPos + vHeight;

            float xPos = MOD_SIG_BORDER*xScale; //Draw modulated signal with initial gap.

            xPos = DrawPartModSignal(g, modSig.Lengths, keySignal.KeyDownSignal, xScale, xPos, vPos);

            for (var repNo = 0; repNo < modSig.NoRepeats; repNo++)
            {
                float newX = xPos + (float) (modSig.IntraSigPause*xScale);
                g.DrawLine(blackPen, xPos, lineHeight, newX, lineHeight);
                xPos = newX;

                xPos = DrawPartModSignal(g, modSig.Lengths, keySignal.KeyHoldSignal, xScale, xPos, vPos);
            }

            if ((keySignal.KeyUpSignal != null) && (keySignal.KeyUpSignal.Length > 0))
            {
                float newX = xPos + (float) (modSig.IntraSigPause*xScale);
                g.DrawLine(blackPen, xPos, lineHeight, newX, lineHeight);
                xPos = newX;

                xPos = DrawPartModSignal(g, modSig.Lengths, keySignal.KeyUpSignal, xScale, xPos, vPos);
            }
        }

        /// <summary>
        /// Draws part of a repeated pair, or else the whole thing.
        /// </summary>
        /// <param name="g">Graphics device on which to draw.</param>
        /// <param name="lengths">Table of pulse lengths indexed by the byte data</param>
        /// <param name="data">Byte data to represent</param>
        /// <param name="xScale">How much is x time scaled by?</param>
        /// <param name="xPos">X position which we are going to start from.</param>
        /// <param name="vPos">Y position at which to draw</param>
        /// <returns>Where we ended up on x scale</returns>
        protected float DrawPartModSignal(Graphics g, double[] lengths, byte[] data, float xScale, float xPos, int vPos)
        {
            // Pulses are drawn in red, while the pauses between parts use black.
            using var blackPen = new Pen(Color.Red, 1);

            int maxHeight = vPos + vHeight;

            //Routine: Alternate between going 'up' and going 'down' .
            bool pulsePhase = true;

            // Values alternate between the pulse level at vPos and the baseline, starting at the
            // pulse level, and each is lengths[value] * xScale pixels wide. Example: data {0, 1,
            // 0}, lengths {1, 2} and xScale 10 draw high 10 px, low 20 px, high 10 px.
            for (var packetNo = 0; packetNo < data.Length; packetNo++)
            {
                float newX = xPos + (float) (lengths[data[packetNo]]*xScale);

                if (pulsePhase)
                {
                    g.DrawLine(blackPen, xPos, maxHeight, xPos, vPos); //Vertical
                    g.DrawLine(blackPen, xPos, vPos, newX, vPos); //Horizontal
                }
                else
                {
                    g.DrawLine(blackPen, xPos, vPos, xPos, maxHeight); //Vertical
                    g.DrawLine(blackPen, xPos, maxHeight, newX, maxHeight); //Horizontal
                }

                pulsePhase = !pulsePhase;
                xPos = newX;
            }

            // An odd count ends at the pulse level, so close the last pulse back down to the
            // baseline.
            if (pulsePhase == false)
            {
                g.DrawLine(blackPen, xPos, vPos, xPos, maxHeight); //Vertical
            }
            return xPos;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (offScreenBuffer != null)
            {
                // Copies the buffer at its pixel size into destRect, which DrawIRPackets set to
                // the same size.
                e.Graphics.DrawImage(offScreenBuffer, destRect, 0, 0, Size.Width, Size.Height,
                                     GraphicsUnit.Pixel);
            }
        }

        private void SignalDisplaySizeChanged(object sender, EventArgs e)
        {
            DrawIRPackets();
        }
    }
}
