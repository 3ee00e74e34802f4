using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Modal "please wait" dialog shown over its owner while work runs in the background. The user
    /// cannot close it; the worker closes it with Close(true) when done.
    /// </summary>
    public class ProgressBarDialog : Form
    {
        private bool closeAllowed;

        /// <param name="marquee">True when the work reports no progress: the bar just keeps moving.</param>
        public ProgressBarDialog(Form owner, string title, string text, bool marquee)
        {
            Owner = owner;
            Text = title;
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            ControlBox = false;
            Controls.Add(new Label { Location = new Point(12, 12), Size = new Size(296, 20), Text = text });
            Controls.Add(new ProgressBar
            {
                Location = new Point(12, 40), Size = new Size(296, 23),
                Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous
            });
        }

        /// <summary>
        /// Closes the dialog; with force false it stays open, as it does for the user.
        /// </summary>
        public void Close(bool force)
        {
            closeAllowed = force;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !closeAllowed;
            base.OnClosing(e);
        }
    }
}
