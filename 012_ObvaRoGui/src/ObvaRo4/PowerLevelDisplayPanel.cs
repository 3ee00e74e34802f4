/*
 * Draws the power level of each IR output port on a PanelDisplay and lets the user change it with
 * the mouse and a vertical trackbar. OnIrOutputsChanged replaces PortState with the enabled
 * outputs whose power is above zero and repaints; OnPaint then rebuilds the display columns from
 * PortState through the power level dictionary and draws the port numbers underneath. Clicks and
 * trackbar moves do not set output power themselves but raise SingleIrOutputChanged with the
 * wanted OutputPort. currentPort ties these together: it names the port the trackbar edits and the
 * label drawn in the highlight brush.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.ObvaRo4;
using System.Collections.Generic;
using IROutputChangedEventArgs = ObvaRo.IROutput.IROutputChangedEventArgs;

namespace ObvaRo.Gui.ObvaRo4
{
    public class PowerLevelDisplayPanel : UserControl
    {
        public event EventHandler SingleIrOutputChanged;
        private const int powerLevelNum = 16;
        /// <summary>
        /// Splits 0–100 percent into 16 steps, so ConvertPowerToBytes maps a percent to an index
        /// from 0 to 16.
        /// </summary>
        private const double levelIncrement = 6.25;
        private bool mouseIn;
        private readonly int portDiameter;
        private readonly Font font = new Font("Ariel", 6);
        /// <summary>
        /// Holds only outputs with power above zero after OnIrOutputsChanged; a port missing from
        /// it counts as off. It is null until the first event or paint.
        /// </summary>
        public OutputList PortState;
        /// <summary>
        /// One-based port number the trackbar is bound to, or null when the trackbar is disabled.
        /// </summary>
        private int? currentPort;
        private readonly StringFormat sFormat;
        private readonly Dictionary<int, ObvaRo4_IVPowerLevelDictionary.ByteStruct> powerLevelDictionary;
        /// <summary>
        /// Last mouse position seen, so repeated move events at the same point skip the hit test.
        /// </summary>
        private int lastX, lastY;
        private System.ComponentModel.IContainer components;
        public PanelDisplay PanelDisplay;
        public TrackBar tbOpPower;
        private ToolTip opToolTip;

        public PowerLevelDisplayPanel()
        {
            sFormat = new StringFormat {Alignment = StringAlignment.Center};
            InitializeComponent();
            // Double buffering keeps the label repaint from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            SetPanelDisplayProperties();
            ResetPanelDisplay();
            // Read after SetPanelDisplayProperties sets MagFactor to 3, so each port square is 15
            // pixels wide; the designer value of 1 would give 5.
            portDiameter = PanelDisplay.MagFactor*5;
            powerLevelDictionary = ObvaRo4_IVPowerLevelDictionary.CreatePowerLevelDictionary();
            // Mouse events come from the PanelDisplay child, so their coordinates are relative to
            // it, which is why hit tests use LeftBorder and TopBorder rather than Location.
            PanelDisplay.MouseMove += DisplayPanelMouseMove;
            PanelDisplay.MouseClick += DisplayPanelMouseClick;
            PanelDisplay.MouseEnter += DisplayPanelMouseEnter;
            PanelDisplay.MouseLeave += DisplayPanelMouseLeave;
        }

        private void SetPanelDisplayProperties()
        {
            PanelDisplay.MagFactor = 3;
            PanelDisplay.DisplayOnBrush = new SolidBrush(Color.FromArgb(0, 164, 239));
        }

        private void ResetPanelDisplay()
        {
            // Fresh zeroed columns, two per port, so a port with no entry in PortState is drawn
            // empty.
            PanelDisplay.DisplayBytes = new byte[32][];
            for (var p = 0; p < PanelDisplay.DisplayBytes.Length; p++)
            {
                PanelDisplay.DisplayBytes[p] = new byte[5];
            }
        }

        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (!(e is IROutputChangedEventArgs args))
            {
                return;
            }
            // Outputs with power 0 are dropped, so they show as Off and toggle on with a left
            // click.
            PortState = new OutputList(args.EnabledIROutputs.Where(op => op.PowerLevel > 0));
            Invalidate();
        }

        protected bool IsContained(Point mousePos, int left, int width, int top, int height)
        {
            if (!mouseIn)
            {
                return false;
            }
            // Both edges are inclusive, so the hit area is one pixel wider and taller than width
            // and height.
            return mousePos.X >= left && mousePos.X <= left + width && mousePos.Y >= top && mousePos.Y <= top + height;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With MagFactor 3, ports are 18 pixels apart and the label row sits 54 pixels below
            // the panel's top border.
            var horizontalOffset = 6 * PanelDisplay.MagFactor;
            var verticalOffset = 9 * PanelDisplay.MagFactor;
            var textOffset = PanelDisplay.Location.Y + PanelDisplay.TopBorder + 2 * verticalOffset;
            ResetPanelDisplay();
            if (PortState == null)
            {
                PortState = new OutputList();
            }
            for (int i = 0; i < PanelDisplay.PortGrid[0]; i++)
            {
                var op = PortState.FirstOrDefault(p => p.PortNumber == i + 1);
                var powerBytes = ConvertPowerToBytes(op?.PowerLevel ?? 0);
                // Port i+1 fills columns 2i and 2i+1; port 3 uses columns 4 and 5.
                PanelDisplay.DisplayBytes[(i + 1)*2 - 2] = powerBytes.HighPowerBytes;
                PanelDisplay.DisplayBytes[(i + 1)*2 - 1] = powerBytes.LowPowerBytes;
                var startX = PanelDisplay.Location.X + i * horizontalOffset;
                e.Graphics.DrawString((i + 1).ToString(), font, GetTextBrush(i + 1), startX + 7, textOffset, sFormat);
            }
            // The child control paints itself, so it is invalidated and updated at once to show
            // the new bytes.
            PanelDisplay.Invalidate();
            PanelDisplay.Update();
        }

        private Brush GetTextBrush(int port)
        {
            return port == currentPort ? PanelDisplay.DisplayOnBrush : PanelDisplay.DisplayOffBrush;
        }

        private void DisplayPanelMouseMove(object sender, MouseEventArgs e)
        {
            if(e.X == lastX && e.Y == lastY)
            {
                return;
            }

            var horizontalOffset = 6 * PanelDisplay.MagFactor;
            var verticalOffset = 9 * PanelDisplay.MagFactor;
            var portOffset = PanelDisplay.TopBorder + verticalOffset;
            // Each port column has two hit squares: one at TopBorder and one a vertical offset
            // lower.
            for (int i = 0; i < PanelDisplay.PortGrid[0]; i++)
            {
                var left = PanelDisplay.LeftBorder + i * horizontalOffset;
                if (IsContained(e.Location, left, portDiameter, PanelDisplay.TopBorder, portDiameter))
                {
                    var state = "IR Port " + (i + 1) + ": " + StateToText(i);
                    opToolTip.SetToolTip(PanelDisplay, state);
                    break;
                }
                if (IsContained(e.Location, left, portDiameter, portOffset, portDiameter))
                {
                    var state = "IR Port " + (i + 1) + ": " + StateToText(i);
                    opToolTip.SetToolTip(PanelDisplay, state);
                    break;
                }
            }

            lastX = e.X;
            lastY = e.Y;
        }

        private void DisplayPanelMouseClick(object sender, MouseEventArgs e)
        {
            var horizontalOffset = 6 * PanelDisplay.MagFactor;
            var verticalOffset = 9 * PanelDisplay.MagFactor;
            var portOffset = PanelDisplay.TopBorder + verticalOffset;
            for (int i = 0; i < PanelDisplay.PortGrid[0]; i++)
            {
                var left = PanelDisplay.LeftBorder + i * horizontalOffset;
                if (IsContained(e.Location, left, portDiameter, PanelDisplay.TopBorder, portDiameter))
                {
                    // Passes the zero-based index; SelectPowerAndSentEvent adds one to get the
                    // port number.
                    SelectPowerAndSentEvent(i, e);
                    break;
                }
                if (IsContained(e.Location, left, portDiameter, portOffset, portDiameter))
                {
                    SelectPowerAndSentEvent(i, e);
                    break;
                }
            }
        }
        
        protected void SelectPowerAndSentEvent(int output, MouseEventArgs e)
        {
            switch (e.Button)
            {
                // Left click toggles: an off port is asked for LOW power, an on port for 0, and
                // the trackbar follows the requested state.
                case MouseButtons.Left:
                    var op = PortState.FirstOrDefault( p => p.PortNumber == output + 1) ;
                    var mkIVpowerlevel = (op == null || op.PowerLevel == 0)? OutputListUtil.OutputPowerToInt(OutputPower.LOW) : 0;
                    var opnew = new OutputPort { PortNumber = output + 1, PowerLevel = mkIVpowerlevel };
                    OnSetOutputPower(opnew);
                    if (mkIVpowerlevel != 0)
                    {
                        EnableTrackbar(opnew);
                    }
                    else
                    {
                        DisableTrackbar();
                    }
                    break;
                // Right click only binds the trackbar to the port without requesting a change; an
                // absent port shows as 0.
                case MouseButtons.Right:
                    var op2 = PortState.FirstOrDefault(p => p.PortNumber == output + 1);
                    if (op2 == null)
                    {
                        op2 = new OutputPort { PortNumber = output + 1, PowerLevel = 0 };
                    }
                    EnableTrackbar(op2);
                    break;
            }
        }

        private void EnableTrackbar(OutputPort port)
        {
            currentPort = port.PortNumber;
            ChangeSliderOpPowerValue(port.PowerLevel);
            tbOpPower.Enabled = true;
            tbOpPower.Focus();
            Invalidate();
        }

        public void DisableTrackbar()
        {
            ChangeSliderOpPowerValue(0);
            tbOpPower.Enabled = false;
            currentPort = null;
            Invalidate();
        }

        private void ChangeSliderOpPowerValue(int power)
        {
            // Detaching the handler stops this programmatic change from raising
            // SingleIrOutputChanged; power must be within the trackbar's 0–100 range or setting
            // Value throws.
            tbOpPower.ValueChanged -= TbOpPowerValueChanged;
            tbOpPower.Value = power;
            tbOpPower.ValueChanged += TbOpPowerValueChanged;
        }

        private void TbOpPowerValueChanged(object sender, EventArgs e)
        {
            if (currentPort == null)
            {
                return;
            }
            var v = tbOpPower.Value;
            var op = PortState.FirstOrDefault(p => p.PortNumber == currentPort);
            // An existing entry is changed in place in PortState before the event is raised.
            if (op != null)
            {
                op.PowerLevel = v;
                OnSetOutputPower(op);
            }
            else
            {
                // Moving the trackbar to 0 on a port that is already off requests nothing.
                if (v > 0)
                {
                    var opNew = new OutputPort { PortNumber = (int) currentPort, PowerLevel = v };
                    OnSetOutputPower(opNew);
                }
            }
        }
        
        protected string StateToText(int output)
        {
            var op = PortState.FirstOrDefault(p => p.PortNumber == output + 1);
            // Takes the zero-based index, giving for example "On [25%]" or "Off".
            return op != null ? $"On [{op.PowerLevel}%]" : "Off";
        }

        protected void OnSetOutputPower(OutputPort outputPort)
        {
            SingleIrOutputChanged?.Invoke(this, new MKIVPanelOpChangedEventArgs(outputPort));
        }

        private void DisplayPanelMouseEnter(object sender, EventArgs e)
        {
            mouseIn = true;
        }

        private void DisplayPanelMouseLeave(object sender, EventArgs e)
        {
            mouseIn = false;
        }

        protected ObvaRo4_IVPowerLevelDictionary.ByteStruct ConvertPowerToBytes(int power)
        {
            if (power < 0 || power > 100)
            {
                throw new ArgumentException("The power must be between 0 and 100%.");
            }
            // Rounds up to the next step: 30 gives 4.8 and index 5, 50 gives 8, 100 gives 16 and 0
            // gives 0.
            var index = Convert.ToInt32(Math.Ceiling(power / levelIncrement));
            ObvaRo4_IVPowerLevelDictionary.ByteStruct btStruct;
            if (powerLevelDictionary.ContainsKey(index))
            {
                btStruct = powerLevelDictionary[index];
            }
            else
            {
                // Thrown when the dictionary has no entry for the computed index.
                throw new ArgumentException("Invalid power level.");
            }

            return btStruct;
        }

        public class MKIVPanelOpChangedEventArgs : EventArgs
        {
            public MKIVPanelOpChangedEventArgs(OutputPort mkIVOpPort)
            {
                MKIVOutputPort = mkIVOpPort;
            }

            public OutputPort MKIVOutputPort { get; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the constructor later replaces MagFactor and DisplayBytes, and the
        /// trackbar stays disabled until a port is chosen.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbOpPower = new NoFocusTrackBar();
            this.PanelDisplay = new ObvaRo.Gui.ObvaRo4.PanelDisplay();
            this.opToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tbOpPower)).BeginInit();
            this.SuspendLayout();
            // 
            // tbOpPower
            // 
            this.tbOpPower.Enabled = false;
            this.tbOpPower.Location = new System.Drawing.Point(320, 12);
            this.tbOpPower.Maximum = 100;
            this.tbOpPower.Name = "tbOpPower";
            this.tbOpPower.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbOpPower.Size = new System.Drawing.Size(45, 58);
            this.tbOpPower.TabIndex = 3;
            this.tbOpPower.TickFrequency = 100;
            this.tbOpPower.ValueChanged += new System.EventHandler(this.TbOpPowerValueChanged);
            // 
            // PanelDisplay
            // 
            this.PanelDisplay.DisplayBytes = new byte[32][];
            this.PanelDisplay.DisplayText = null;
            this.PanelDisplay.LeftBorder = 0;
            this.PanelDisplay.Location = new System.Drawing.Point(16, 12);
            this.PanelDisplay.MagFactor = 1;
            this.PanelDisplay.Name = "PanelDisplay";
            this.PanelDisplay.Size = new System.Drawing.Size(95, 17);
            this.PanelDisplay.TabIndex = 4;
            this.PanelDisplay.TopBorder = 0;
            // 
            // PowerLevelDisplayPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PanelDisplay);
            this.Controls.Add(this.tbOpPower);
            this.Name = "PowerLevelDisplayPanel";
            this.Size = new System.Drawing.Size(367, 85);
            ((System.ComponentModel.ISupportInitialize)(this.tbOpPower)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
