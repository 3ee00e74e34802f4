/*
 * Resizable dialog that hosts a SignalDisplay in an auto-scrolling panel. A track bar zooms
 * horizontally by resizing the display's width, a Clear button empties it, and an OK button closes
 * the form. Resizing the display makes it redraw its packets at the new scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui.SignalView
{
    public class SignalViewerDialog : Form
    {
        private Panel panel;
        private SignalDisplay signalDisplay;
        private Button ClearButton;
        private Button okButton;
        private TrackBar hSizeTrackBar;

        private float hZoomScale;
        private int initHZoomPos;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SignalViewerDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Pixels per track bar step, taken from the designer sizes: 644 / 25 = 25.76. This
            // must run after InitializeComponent has set both values.
            hZoomScale = (float) signalDisplay.Size.Width/hSizeTrackBar.Value;
            initHZoomPos = hSizeTrackBar.Value;
        }

        public void AddIRPacket(ObvaRo.IR.IRPacket newIRPacket)
        {
            signalDisplay.AddIRPacket(newIRPacket);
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            panel = new Panel();
            signalDisplay = new SignalDisplay();
            ClearButton = new Button();
            okButton = new Button();
            hSizeTrackBar = new TrackBar();
            panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (hSizeTrackBar)).BeginInit();
            SuspendLayout();

            //panel
            //
            panel.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                            | AnchorStyles.Left)
                           | AnchorStyles.Right;
            panel.AutoScroll = true;
            panel.BackColor = SystemColors.Window;
            panel.BorderStyle = BorderStyle.Fixed3D;
            panel.Controls.Add(signalDisplay);
            panel.Location = new Point(0, 0);
            panel.Name = "panel";
            panel.Size = new Size(648, 152);
            panel.TabIndex = 0;
            //signalDisplay
            //
            signalDisplay.BackColor = SystemColors.Window;
            signalDisplay.Location = new Point(0, 0);
            signalDisplay.Name = "signalDisplay";
            signalDisplay.Size = new Size(644, 148);
            signalDisplay.TabIndex = 0;
            //
            //ClearButton
            //
            ClearButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ClearButton.Location = new Point(16, 184);
            ClearButton.Name = "ClearButton";
            ClearButton.TabIndex = 1;
            ClearButton.Text = "Clear";
            ClearButton.Click += new EventHandler(ClearButton_Click);
            //
            //okButton
            //
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(560, 184);
            okButton.Name = "okButton";
            okButton.TabIndex = 2;
            okButton.Text = "OK";
            okButton.Click += new EventHandler(okButton_Click);
            //
            //hSizeTrackBar
            //
            hSizeTrackBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            hSizeTrackBar.LargeChange = 10;
            hSizeTrackBar.Location = new Point(120, 168);
            hSizeTrackBar.Maximum = 500;
            hSizeTrackBar.Name = "hSizeTrackBar";
            hSizeTrackBar.Size = new Size(216, 45);
            hSizeTrackBar.TabIndex = 3;
            hSizeTrackBar.TickFrequency = 25;
            hSizeTrackBar.Value = 25;
            hSizeTrackBar.Scroll += new EventHandler(hSizeTrackBar_Scroll);
            //
            //SignalViewerDialog
            //
            AcceptButton = okButton;
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(648, 214);
            Controls.Add(hSizeTrackBar);
            Controls.Add(okButton);
            Controls.Add(ClearButton);
            Controls.Add(panel);
            Name = "SignalViewerDialog";
            Text = "Signal Viewer";
            panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (hSizeTrackBar)).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void hSizeTrackBar_Scroll(object sender, EventArgs e)
        {
            var hSizeScrollBar = (TrackBar) sender;
            // Width scales linearly with the step: value 50 gives about 1288 pixels, and value 0
            // is skipped, leaving the width unchanged.
            int xScale = hSizeScrollBar.Value;
            if (xScale > 0)
            {
                signalDisplay.Size = new Size((int) (hZoomScale*xScale), signalDisplay.Size.Height);
            }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            signalDisplay.ClearSignals();
            // Restore the display to the panel's size and the slider to its starting step. Setting
            // Value in code does not raise Scroll, so only the line above sets the width.
            signalDisplay.Size = panel.Size;
            hSizeTrackBar.Value = initHZoomPos;
        }
    }
}
