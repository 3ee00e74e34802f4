/*
 * Builds a borderless, skinned remote-control window from embedded image resources and turns
 * clicks on its picture buttons into named actions. RCButton loads three images for the up, hover
 * and pressed states, swaps them on mouse events, and raises DoingAction on a left press. Remote
 * loads its background and buttons by resource name under ImageResourceRoot, so that property must
 * be set before LoadBackgroundImageFromResources or AddButton. Every button's DoingAction goes to
 * one handler, which can blink a red indicator and raises ButtonAction with the button's action
 * name. The window can be dragged with the left button, snaps to working-area edges within five
 * pixels, and hides when its drawn cross or Close menu item is clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace ObvaRo.Gui.RemoteControl
{
    /// <summary>
    /// Carries the pressed button's action name to ButtonAction listeners; the name is fixed at
    /// construction and read-only afterwards.
    /// </summary>
    public class ButtonActionEventArgs
    {
        protected string actionName;  // Name of button pressed

        public ButtonActionEventArgs(string initActionName)
        {
            actionName = initActionName;
        }

        public string ActionName
        {
            get { return actionName; }
        }
    }


    // RC Button.  Expects three images - for normal, mouse over, and pressed.
    public class RCButton : PictureBox   
    {
        /// <summary>
        /// All three images are read from manifest resources of the entry assembly, so a missing
        /// name throws during construction.
        /// </summary>
        protected Image mouseUpImage, mouseOverImage, mouseDownImage;
        protected string actionName;
        public event EventHandler DoingAction;
        protected System.Threading.Timer timer;
        protected TimerCallback timerDelegate;
        protected int initRepeatDelay = 2000;
        protected int repeatDelay = 1000;
        /// <summary>
        /// True from a completed left press until ButtonUp runs; while it is false ButtonUp does
        /// nothing, so a release without a press leaves the image alone.
        /// </summary>
        protected bool buttonDown;

        public RCButton(Point position, string upImageFileName, string overImageFileName, string downImageFileName, 
                        string initActionName)
        {
            this.BackColor = Color.Transparent;
            Location = position;
            TabStop = false;

            actionName = initActionName;
            
            mouseUpImage = LoadImage(upImageFileName);
            mouseOverImage = LoadImage(overImageFileName);
            mouseDownImage = LoadImage(downImageFileName);
            
            // The control takes the hover image's size, and the up and pressed images are shown in
            // that same box.
            Size = mouseOverImage.Size;

            this.MouseEnter += new EventHandler(RCButton_MouseEnter);
            this.MouseLeave += new EventHandler(RCButton_MouseLeave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RCButton_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RCButton_MouseUp);

            timerDelegate = new TimerCallback(DoAction);

            // Must set up after mouse event handlers
            this.Image = mouseUpImage;
        }
        
        /// <summary>
        /// Looks up the full manifest resource name in the entry assembly;
        /// GetManifestResourceStream returns null for an unknown name, which is turned into an
        /// exception naming the resource.
        /// </summary>
        protected static Image LoadImage(string imageResName)
        {
            Stream imageStream = Assembly.GetEntryAssembly().GetManifestResourceStream(imageResName);

            if (imageStream == null)
            {
                throw new Exception("Image resource: " + imageResName + " does not exist in resource.");
            }
            
            return new Bitmap(imageStream);
        }

        public string Action
        {
            get { return actionName; }
        }

        // Call the action on mouse down + when timer goes off
        protected void DoAction(object state)
        {
            // The signature matches TimerCallback, so the same method serves the direct call on
            // mouse down; subscribers receive null EventArgs.
            if (DoingAction != null)
            {
                DoingAction(this, null);
            }
        }

        // Stop any repeat timer once the mouse is released
        protected void ButtonUp()
        {
            if (buttonDown)
            {
                // The hover image is restored rather than the up image because the pointer is
                // normally still over the button on release.
                this.Image = mouseOverImage;

                if (timer != null)
                {
                    timer.Dispose();
                    // Nulling the field after disposing lets later checks see that no timer is
                    // running.
                    timer = null;
                }
                
                buttonDown = false;
            }
        }

        #region Events

        private void RCButton_MouseEnter(object sender, EventArgs e)
        {
            this.Image = mouseOverImage;
        }

        private void RCButton_MouseLeave(object sender, EventArgs e)
        {
            this.Image = mouseUpImage;
        }

        private void RCButton_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Only the left button presses the button; right and middle presses do nothing
                // here.
                if (e.Button == MouseButtons.Left)
                {
                    this.Image = mouseDownImage;
                    // Marks the button for repaint so the pressed image is shown.
                    Invalidate();

                    DoAction(null);

                    buttonDown = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a subscriber is shown in a modal dialog instead of leaving
                // the mouse handler.
                ButtonUp();

                new ExceptionMessageBox(ex).ShowDialog();
            }
        }

        private void RCButton_MouseUp(object sender, MouseEventArgs e)
        {
            ButtonUp();
        }

        #endregion
    }

    /// <summary>
    /// A borderless form whose white pixels are made transparent through TransparencyKey, so white
    /// areas of the background image show the desktop behind.
    /// </summary>
    public class Remote : Form
    {
        /// <summary>
        /// Distance in pixels from the working-area edge within which a dragged window snaps flush
        /// to that edge.
        /// </summary>
        public const int screenEdgeSnap = 5;

        /// <summary>
        /// Largest X and Y the window may reach before snapping to the far edge, recomputed on each
        /// left press.
        /// </summary>
        protected Size rcPosBounds = new Size(0, 0);
        protected bool dragging;
        /// <summary>
        /// Where the left press landed inside the form, in client coordinates, so the drag keeps
        /// that point under the cursor.
        /// </summary>
        protected Point offsetInRC;
        /// <summary>
        /// Recorded for every mouse button; the click handler tests it against the exit cross.
        /// </summary>
        protected Point mouseDnPos;
        protected Rectangle workingScreenSize;
        protected Point xTopLeft, xBotLeft, xTopRight, xBotRight;
        protected Rectangle xRect;
        protected bool haveX;

        protected bool drawIRIndicator;
        protected SolidBrush redBrush = new SolidBrush(Color.DarkRed);
        protected Rectangle irFlashBounds;
        protected bool haveIRBlinkBounds;
        protected Pen whitePen = new Pen(Color.LightGray, 2);
        protected int signalOutCount;
        /// <summary>
        /// Milliseconds the red indicator stays lit after a button action.
        /// </summary>
        protected long blinkPeriod = 250;
        protected System.Threading.Timer blinkTimer;
        protected TimerCallback timerDelegate;

        protected string imResourceRoot;

        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem closeCMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoneCMenuItem;

        private System.Windows.Forms.ToolTip closeToolTip;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public delegate void ButtonActionEventHandler(object sender, ButtonActionEventArgs e);

        public event ButtonActionEventHandler ButtonAction;

        public Remote()
        {
            InitializeComponent();

            // The tooltip starts inactive and is switched on only while the pointer is over the
            // exit cross.
            closeToolTip.SetToolTip(this, "Close Remote");
            closeToolTip.Active = false;

            // For blinking an 'IR sent' indicator
            this.timerDelegate = new TimerCallback(BlinkOff);
        }


        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu and tooltip and wires the form's mouse handlers; the 198 by 424
        /// client size is replaced when a background image is loaded.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = 
                new System.Resources.ResourceManager(typeof(Remote));
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.closeCMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoneCMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolTip = new System.Windows.Forms.ToolTip(this.components);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
            this.closeCMenuItem,
            this.zoneCMenuItem});
            // 
            // closeCMenuItem
            // 
            this.closeCMenuItem.Text = "Close";
            this.closeCMenuItem.Click += new System.EventHandler(this.closeCMenuItem_Click);
            // 
            // zoneCMenuItem
            // 
            this.zoneCMenuItem.Text = "Select Zone";
            // 
            // closeToolTip
            // 
            this.closeToolTip.AutoPopDelay = 8000;
            this.closeToolTip.InitialDelay = 100;
            this.closeToolTip.ReshowDelay = 100;
            // 
            // Remote
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(198, 424);
            this.ContextMenuStrip = this.contextMenu;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RemoteControl";
            this.Text = "RemoteControl";
            this.TransparencyKey = System.Drawing.Color.White;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RemoteControl_MouseDown);
            this.Click += new System.EventHandler(this.RemoteControl_Click);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RemoteControl_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RemoteControl_MouseMove);

        }

        /// <summary>
        /// Prefix joined with a dot in front of every image name this form and its buttons load.
        /// </summary>
        public string ImageResourceRoot
        {
            get { return imResourceRoot; }
            set { imResourceRoot = value; }
        }

        /// <summary>
        /// Sizing the form to the image makes the image the whole window; with TransparencyKey set
        /// to white, white pixels become see-through.
        /// </summary>
        public void LoadBackgroundImageFromResources(string bgImageName)
        {
            string imagename = imResourceRoot + "." + bgImageName;

            Stream imageStream = Assembly.GetEntryAssembly().GetManifestResourceStream(imagename);

            if (imageStream == null)
            {
                throw new Exception("Image resource: " + imagename + " does not exist in resources.");
            }

            BackgroundImage = new Bitmap(imageStream);

            Size = BackgroundImage.Size;
        }

        // Add a button with standard image files for the buttons
        public void AddButton(int posX, int posY, string fNameRoot, string actionName)
        {
            string upIm, onIm, depIm;

            // For root "Res" and fNameRoot "play", the up image resolves to "Res.play_up.png",
            // with matching _over and _down names.
            upIm = this.ImageResourceRoot + "." + fNameRoot + "_up.png";
            onIm = this.ImageResourceRoot + "." + fNameRoot + "_over.png";
            depIm = this.ImageResourceRoot + "." + fNameRoot + "_down.png";

            RCButton rcb = new RCButton(new Point(posX, posY), upIm, onIm, depIm, actionName);
            rcb.DoingAction += new EventHandler(rcb_DoingAction);
            // Adding it to Controls places the button at (posX, posY) in the form's client
            // coordinates.
            this.Controls.Add(rcb);
        }

        /// <summary>
        /// Stores the corners of a square of side xSize at pos for the cross drawn in OnPaint, plus
        /// the square for hit tests; for pos (170, 5) and size 20 the lines run from (170,5) to
        /// (190,25) and from (190,5) to (170,25).
        /// </summary>
        public void SetExitCross(Point pos, int xSize)
        {
            int xLeft = pos.X, xTop = pos.Y;
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);

            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));

            haveX = true;
        }


        public void SetBlinkBounds(Rectangle bounds)
        {
            irFlashBounds = bounds;
            haveIRBlinkBounds = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread when blinkTimer fires; it clears the flag and invalidates
        /// only the indicator area so the next paint leaves it out.
        /// </summary>
        protected void BlinkOff(object state)
        {
            drawIRIndicator = false;
            Invalidate(irFlashBounds);
        }


        /// <summary>
        /// Draws over the background the red indicator ellipse while drawIRIndicator is set and,
        /// once SetExitCross has run, the two light-gray diagonals of the exit cross.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (drawIRIndicator)
            {
                e.Graphics.FillEllipse(redBrush, irFlashBounds);
            }

            if (haveX)
            {
                e.Graphics.DrawLine(whitePen, xTopLeft, xBotRight);
                e.Graphics.DrawLine(whitePen, xTopRight, xBotLeft);
            }
        }


        #region Events

        /// <summary>
        /// Every button press records its point for the click handler; only the left button starts
        /// a drag.
        /// </summary>
        private void RemoteControl_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDnPos = new Point(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                dragging = true;

                offsetInRC = new Point(e.X, e.Y);

                // To avoid moving beyond full screen bounds
                workingScreenSize = Screen.GetWorkingArea(this);

                // For a working area 1920 wide and a form 198 wide the limit is 1920 - 5 - 198 =
                // 1717; dragging past X 1717 moves the form to 1722, flush with the right edge.
                rcPosBounds.Width = workingScreenSize.Width - screenEdgeSnap - Size.Width;
                rcPosBounds.Height = workingScreenSize.Height - screenEdgeSnap - Size.Height;
            }
        }

        private void RemoteControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // e is in client coordinates, so the current location minus the press offset plus
                // e gives the new screen position; location 100, offset 20 and e.X 30 yield 110.
                int posX = Location.X - offsetInRC.X + e.X;
                int posY = Location.Y - offsetInRC.Y + e.Y;

                // Within five pixels of the left or top edge the form snaps to 0.
                if (posX < screenEdgeSnap)
                    posX = 0;

                if (posX > rcPosBounds.Width)
                    posX = workingScreenSize.Width - Size.Width;

                if (posY < screenEdgeSnap)
                    posY = 0;

                if (posY > rcPosBounds.Height)
                    posY = workingScreenSize.Height - Size.Height;

                Location = new Point(posX, posY);
            }
            else
            {
                // When not dragging, the close tooltip is active only inside the cross square;
                // xRect stays empty until SetExitCross runs, so no point matches before then.
                if (xRect.Contains(new Point(e.X, e.Y)))
                {
                    closeToolTip.Active = true;
                }
                else
                {
                    closeToolTip.Active = false;
                }
            }
        }

        private void RemoteControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing any button ends a drag.
            dragging = false;
        }

        // Event handler for every button.
        private void rcb_DoingAction(object sender, EventArgs e)
        {
            // Blink an 'IR sent' indicator?
            if (haveIRBlinkBounds)
            {
                drawIRIndicator = true;
                Invalidate(irFlashBounds);
                // Each action starts a new one-shot timer that fires once after blinkPeriod,
                // because the period argument is Timeout.Infinite.
                blinkTimer = new System.Threading.Timer(timerDelegate, null, blinkPeriod, Timeout.Infinite);
            }

            // Pass the button's action name on to listeners
            if (sender is RCButton)
            {
                // Only RCButton senders forward an action name, and each press raises ButtonAction
                // with a new event args object.
                string actionName = ((RCButton)sender).Action;
                signalOutCount = 0;

                if (ButtonAction != null)
                {
                    ButtonActionEventArgs buttonAction = new ButtonActionEventArgs(actionName);
                    ButtonAction(this, buttonAction);
                }
            }
        }

        private void closeCMenuItem_Click(object sender, EventArgs e)
        {
            // Hides rather than closes, so the form and its buttons remain and can be shown again.
            Hide();
        }

        private void RemoteControl_Click(object sender, EventArgs e)
        {
            if (haveX ) 
            {
                // Click follows MouseDown, so mouseDnPos holds where the press began; the form
                // hides only when that point lies inside the cross square.
                if (xRect.Contains(mouseDnPos))
                {
                    Hide();
                }
            }
        }

        #endregion


    }



}
