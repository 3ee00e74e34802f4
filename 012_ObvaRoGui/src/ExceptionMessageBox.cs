/*
 * An error dialog built in code. It shows an error icon and the message at the top, the exception
 * chain's details in a scrolling box, and an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Shows an error message, with the exception's type, message and stack trace (and those of
    /// its inner exceptions) in a read-only details box below it.
    /// </summary>
    public class ExceptionMessageBox : Form
    {
        /// <summary>
        /// A null exception gives an empty message and empty details.
        /// </summary>
        public ExceptionMessageBox(Exception ex) : this(ex?.Message, ex)
        {
        }

        public ExceptionMessageBox(string msg, Exception ex)
        {
            Text = "Error";
            ClientSize = new Size(460, 260);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            var pictureBox = new PictureBox
            {
                Location = new Point(12, 12), Size = new Size(32, 32),
                Image = CustomMessageBox.GetIcon(CustomMessageBox.Icon.Error)
            };
            var msgLabel = new Label
            {
                Location = new Point(56, 12), Size = new Size(392, 48), Text = msg,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            // Anchored on all four sides, the details box is the part that grows when the form is
            // resized, while OK stays at the bottom right.
            var detailsTextBox = new TextBox
            {
                Location = new Point(12, 66), Size = new Size(436, 150), Multiline = true, ReadOnly = true,
                ScrollBars = ScrollBars.Both, WordWrap = false, Text = GetDetails(ex),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            var okButton = new Button
            {
                Location = new Point(373, 226), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            // Shown modeless (Show) the dialog has no DialogResult handling, so OK closes it.
            okButton.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { pictureBox, msgLabel, detailsTextBox, okButton });
            // Both Enter and Escape press OK.
            AcceptButton = CancelButton = okButton;
        }

        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward, adding the type
        /// name, message and stack trace for each, with a blank line between entries. A null
        /// exception gives an empty string.
        /// </summary>
        private static string GetDetails(Exception ex)
        {
            var details = "";
            for (var e = ex; e != null; e = e.InnerException)
            {
                details += e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace +
                           Environment.NewLine + Environment.NewLine;
            }
            return details;
        }
    }
}
