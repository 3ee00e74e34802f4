using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Message box with fixed button sets, an embedded icon and an optional "don't show again"
    /// check box that callers read through HideMsgCheckBox.
    /// </summary>
    public class CustomMessageBox : Form
    {
        /// <summary>
        /// Enum defining the set of available buttons
        /// </summary>
        public enum Buttons
        {
            OK,
            OKCancel,
            YesNo,
            YesNoCancel
        }


        /// <summary>
        /// Enum defining the set of available icons.
        /// </summary>
        public enum Icon
        {
            Information,
            Error,
            Question,
            Warning
        }


        private IContainer components;
        internal PictureBox icon;
        internal System.Windows.Forms.Label labelText;
        internal Button btnOK;
        internal Button btnCancel;
        internal Button btnNo;
        internal Button btnYes;
        internal Panel panel;
        public CheckBox HideMsgCheckBox;

        /// <summary>
        /// Constructor to create the message box form with default properties.
        /// </summary>
        public CustomMessageBox()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Displays the custom message box wit default properties in the center of the screen.
        /// It is a non-blocking call and leaves any owner window free to accept user input.
        /// </summary>
        /// <param name="text">The text to display in the message box</param>
        /// <param name="title">The text to show in the title bar</param>
        /// <param name="buttons">The set of buttons to display. Default is OK button</param>
        /// <param name="icon">The icon to display. Default is Information icon</param>
        public static CustomMessageBox Show(string text, string title, Buttons buttons = Buttons.OK, Icon icon = Icon.Information, bool hideMsgOptionVisible = false)
        {
            var cmb = CreateDialog(text, title, buttons, icon, hideMsgOptionVisible);
            cmb.StartPosition = FormStartPosition.CenterScreen;
            // A modeless form is not closed by a button's DialogResult, so each button needs an explicit
            // Close handler.
            cmb.btnOK.Click += (_, __) => cmb.Close();
            cmb.btnCancel.Click += (_, __) => cmb.Close();
            cmb.btnNo.Click += (_, __) => cmb.Close();
            cmb.btnYes.Click += (_, __) => cmb.Close();
            // Returns at once; the caller keeps the form to read HideMsgCheckBox or to close it.
            cmb.Show();
            return cmb;
        }


        /// <summary>
        /// Displays the custom message box wit default properties at the center of the parent window.
        /// It is a blocking call.
        /// </summary>
        /// <param name="text">The text to display in the message box</param>
        /// <param name="title">The text to show in the title bar</param>
        /// <param name="buttons">The set of buttons to be displayed. Default is OK button</param>
        /// <param name="icon">The icon to display. Default is Information icon</param>
        /// <param name="hideMsgOptionVisible">This boo indicates if the don't show this message again option should be visible.</param>
        public static DialogResult ShowDialog(string text, string title, Buttons buttons = Buttons.OK, Icon icon = Icon.Information, bool hideMsgOptionVisible = false)
        {
            var cmb = CreateDialog(text, title, buttons, icon, hideMsgOptionVisible);
            cmb.StartPosition = FormStartPosition.CenterParent;

            // Closing with Escape or the title bar gives Cancel, since CancelButton is btnCancel.
            return cmb.ShowDialog();
        }
        
        /// <summary>
        /// Displays the custom message box wit default properties at the center of the parent window.
        /// It is a blocking call.
        /// </summary>
        /// <param name="owner">The owner window</param>
        /// <param name="text">The text to display in the message box</param>
        /// <param name="title">The text to show in the title bar</param>
        /// <param name="buttons">The set of buttons to be displayed. Default is OK button</param>
        /// <param name="icon">The icon to display. Default is Information icon</param>
        /// <param name="hideMsgOptionVisible">This boo indicates if the don't show this message again option should be visible.</param>
        public static DialogResult ShowDialog(object owner, string text, string title, Buttons buttons = Buttons.OK, Icon icon = Icon.Information, bool hideMsgOptionVisible = false)
        {
            var cmb = CreateDialog(text, title, buttons, icon, hideMsgOptionVisible);
            
            // Having the Message box in the center of the screen on multiscreens might lead to huge gap.
            cmb.StartPosition = FormStartPosition.CenterParent;
            // A WPF Window is not a Form, so ownership is set through the native handle; reading
            // cmb.Handle creates the dialog's window before it is shown.
            if (owner is Window ownerWin)
            {
                // WPF app
                var helper = new WindowInteropHelper(ownerWin);

                // SetWindowLong with GWL_HWNDPARENT makes the WPF window the owner of the dialog.
                SetWindowLong(new HandleRef(cmb, cmb.Handle), (-8), helper.Handle.ToInt32());
            }
            else if (owner is Form ownerForm)
            {
                // WinForms app
                cmb.Owner = ownerForm;
            }
            
            // For an owner that is neither a Window nor a Form, no owner is set.
            return cmb.ShowDialog();
        }

        /// <summary>
        /// Sets the DLL import on SetWindowLong
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        
        
        /// <summary>
        /// Internal method to prepare the message box.
        /// </summary>
        /// <param name="text">The text to display in the message box</param>
        /// <param name="title">The text to show in the title bar</param>
        /// <param name="buttons">The set of buttons to be displayed</param>
        /// <param name="icon">The icon to display</param>
        /// <param name="hideMsgOptionVisible">This boo indicates if the don't show this message again option should be visible.</param>
        public static CustomMessageBox CreateDialog(string text, string title, Buttons buttons, Icon icon, bool hideMsgOptionVisible)
        {
            // The nested initializers set properties on the label and picture box the constructor
            // already created.
            var cmb = new CustomMessageBox {Text = title, labelText = {Text = text}, icon = {Image = GetIcon(icon)}};
            // Without the check box, the panel loses the 30 px row it occupies (80 to 50 high).
            // SetFormProperties later derives the form height from the panel, so shrinking the
            // panel is the change that counts.
            if (!hideMsgOptionVisible)
            {
                cmb.Size = new System.Drawing.Size(cmb.Size.Width, cmb.Size.Height - 30);
                cmb.panel.Size = new System.Drawing.Size(cmb.panel.Size.Width, cmb.panel.Size.Height - 30);
                cmb.HideMsgCheckBox.Visible = false;
            }
                
            // Order matters: SetFormProperties sets panel.Width, and button placement is measured
            // from it.
            SetFormProperties(cmb);
            SetButtonProperties(cmb, buttons);

            return cmb;
        }


        /// <summary>
        /// Sets the message box properties based on sub components.
        /// </summary>
        /// <param name="cmb">The message box object</param>
        private static void SetFormProperties(CustomMessageBox cmb)
        {
            // Mirrors the label's left offset onto the right side. For example, X=75 and width 200
            // give 2*(75+100)=350. The minimum is 300, and MaximumSize caps the label at 294, so
            // the width is at most 444.
            int width = 2 * (cmb.labelText.Location.X + cmb.labelText.Width / 2);
            if (width < 300)
            {
                width = 300;
            }

            // Vertical mirror with integer division. For example, Y=45 and height 15 give
            // 2*(45+7)=104, so the form is 104+80=184 high, or 154 without the check box.
            int panelStart = 2 * (cmb.labelText.Location.Y + cmb.labelText.Height/2);

            int height = panelStart + cmb.panel.Height;

            cmb.ClientSize = new System.Drawing.Size(width, height);
            cmb.panel.Location = new System.Drawing.Point(0, panelStart);
            // The panel spans the whole client width, so buttons placed from its right edge line
            // up with the form's edge.
            cmb.panel.Width = cmb.ClientSize.Width;
        }


        /// <summary>
        /// Sets the position and visibility of all buttons with respect to the parent message box.
        /// </summary>
        private static void SetButtonProperties(CustomMessageBox cmb, Buttons buttons)
        {
            // Each button takes its width plus a 15 px gap, filling from the right. With a 300 px
            // panel and 75 px buttons, the rightmost button sits at 210 and the next at 120.
            int diff = cmb.btnOK.Width + 15;
            int yPoint = cmb.btnOK.Location.Y;

            // Buttons a case does not hide keep the designer's visibility. A value outside the
            // enum leaves all four visible at their designer positions.
            switch (buttons)
            {
                case Buttons.OK:
                    cmb.btnNo.Visible = cmb.btnYes.Visible = cmb.btnCancel.Visible = false;
                    cmb.btnOK.Location = new System.Drawing.Point(cmb.panel.Width - diff, yPoint);
                    break;

                case Buttons.OKCancel:
                    cmb.btnNo.Visible = cmb.btnYes.Visible = false;
                    cmb.btnCancel.Location = new System.Drawing.Point(cmb.panel.Width - diff, yPoint);
                    cmb.btnOK.Location = new System.Drawing.Point(cmb.btnCancel.Location.X - diff, yPoint);
                    break;

                case Buttons.YesNo:
                    cmb.btnOK.Visible = cmb.btnCancel.Visible = false;
                    cmb.btnNo.Location = new System.Drawing.Point(cmb.panel.Width - diff, yPoint);
                    cmb.btnYes.Location = new System.Drawing.Point(cmb.btnNo.Location.X - diff, yPoint);
                    break;

                case Buttons.YesNoCancel:
                    cmb.btnOK.Visible = false;
                    cmb.btnCancel.Location = new System.Drawing.Point(cmb.panel.Width - diff, yPoint);
                    cmb.btnNo.Location = new System.Drawing.Point(cmb.btnCancel.Location.X - diff, yPoint);
                    cmb.btnYes.Location = new System.Drawing.Point(cmb.btnNo.Location.X - diff, yPoint);
                    break;
            }
        }


        /// <summary>
        /// Method to return the image based on the icon represented
        /// </summary>
        /// <param name="icon">The enum value of the icon that should be displayed</param>
        /// <returns>The icon to be displayed</returns>
        public static System.Drawing.Image GetIcon(Icon icon)
        {
            System.Drawing.Image img = null;
            // Icon.Warning maps to "ObvaRo.Gui.Icons.warning.png"; the embedded resource name
            // must match exactly. If it doesn't, null is returned and the picture box stays empty.
            string imageName = "ObvaRo.Gui.Icons." + icon.ToString().ToLower() + ".png";
            
            // The stream is left open because an Image made by FromStream needs its stream for as
            // long as the image lives.
            Stream imgStream = typeof(CustomMessageBox).Assembly.GetManifestResourceStream(imageName);
            if ( imgStream != null )
            {
                img = System.Drawing.Image.FromStream(imgStream);
            }
            if (img == null) return img;
            // Images over 32 px in either dimension throw; the picture box is only 34x33.
            if ((img.Height < 0 || img.Height > 32))
            {
                throw new Exception("Invalid image height. Valid height ranges from 0 to 32.");
            }

            if ((img.Width < 0 || img.Width > 32))
            {
                throw new Exception("Invalid image width. Valid width ranges from 0 to 32.");
            }

            return img;
        }

        /// <summary>
        /// Default dispose method
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            labelText = new System.Windows.Forms.Label();
            icon = new System.Windows.Forms.PictureBox();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            btnNo = new System.Windows.Forms.Button();
            btnYes = new System.Windows.Forms.Button();
            panel = new System.Windows.Forms.Panel();
            HideMsgCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)icon).BeginInit();
            panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelText
            // 
            labelText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            labelText.AutoSize = true;
            labelText.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelText.Location = new System.Drawing.Point(75, 45);
            labelText.MaximumSize = new System.Drawing.Size(294, 0);
            labelText.Name = "labelText";
            labelText.Size = new System.Drawing.Size(0, 15);
            labelText.TabIndex = 0;
            // 
            // icon
            // 
            icon.ErrorImage = null;
            icon.InitialImage = null;
            icon.Location = new System.Drawing.Point(36, 43);
            icon.Name = "icon";
            icon.Size = new System.Drawing.Size(34, 33);
            icon.TabIndex = 0;
            icon.TabStop = false;
            // 
            // btnOK
            // 
            btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(220, 13);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(301, 13);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            btnNo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            btnNo.Location = new System.Drawing.Point(58, 13);
            btnNo.Name = "btnNo";
            btnNo.Size = new System.Drawing.Size(75, 23);
            btnNo.TabIndex = 2;
            btnNo.Text = "No";
            btnNo.UseVisualStyleBackColor = true;
            // 
            // btnYes
            // 
            btnYes.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            btnYes.Location = new System.Drawing.Point(139, 13);
            btnYes.Name = "btnYes";
            btnYes.Size = new System.Drawing.Size(75, 23);
            btnYes.TabIndex = 1;
            btnYes.Text = "Yes";
            btnYes.UseVisualStyleBackColor = true;
            // 
            // panel
            // 
            panel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            panel.BackColor = System.Drawing.SystemColors.ControlLight;
            panel.Controls.Add(HideMsgCheckBox);
            panel.Controls.Add(btnNo);
            panel.Controls.Add(btnYes);
            panel.Controls.Add(btnCancel);
            panel.Controls.Add(btnOK);
            panel.Location = new System.Drawing.Point(0, 112);
            panel.Name = "panel";
            panel.Size = new System.Drawing.Size(395, 80);
            panel.TabIndex = 7;
            // 
            // HideMsgCheckBox
            // 
            HideMsgCheckBox.AutoSize = true;
            HideMsgCheckBox.Location = new System.Drawing.Point(22, 50);
            HideMsgCheckBox.Name = "HideMsgCheckBox";
            HideMsgCheckBox.Size = new System.Drawing.Size(172, 17);
            HideMsgCheckBox.TabIndex = 4;
            HideMsgCheckBox.Text = "Don\'t show this message again";
            HideMsgCheckBox.UseVisualStyleBackColor = true;
            // 
            // CustomMessageBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(395, 193);
            Controls.Add(panel);
            Controls.Add(icon);
            Controls.Add(labelText);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CustomMessageBox";
            Padding = new System.Windows.Forms.Padding(15);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)icon).EndInit();
            panel.ResumeLayout(false);
            panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
