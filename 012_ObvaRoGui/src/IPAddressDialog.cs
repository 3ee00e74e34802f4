/*
 * Modal prompt that returns a trimmed IP address string. OK has no DialogResult of its own: its
 * click handler sets DialogResult.OK, which closes the dialog, only when IPAddress.TryParse
 * accepts the text. Otherwise a warning is shown and the dialog stays open. Cancel and Escape
 * close it with DialogResult.Cancel.
 */
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Asks for the IP address of a network device; OK closes it only on a valid address.
    /// </summary>
    public class IPAddressDialog : Form
    {
        private readonly TextBox addressTextBox = new TextBox { Location = new Point(90, 14), Width = 160 };

        public IPAddressDialog(Icon icon)
        {
            Icon = icon;
            Text = "Add Device by IP Address";
            ClientSize = new Size(264, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            var okButton = new Button { Text = "OK", Location = new Point(94, 46) };
            var cancelButton = new Button { Text = "Cancel", Location = new Point(175, 46), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "IP Address:", Location = new Point(12, 17), AutoSize = true },
                addressTextBox, okButton, cancelButton });
            // Enter also reaches this handler through AcceptButton, so the same check applies to
            // keyboard confirmation.
            okButton.Click += (s, e) =>
            {
                if (IPAddress.TryParse(IPAddressString, out _))
                    DialogResult = DialogResult.OK;
                else
                    CustomMessageBox.ShowDialog("Not a valid IP address: " + IPAddressString, Text, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            };
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Trimmed so that surrounding spaces neither fail the parse nor reach the caller.
        /// </summary>
        public string IPAddressString => addressTextBox.Text.Trim();
    }
}
