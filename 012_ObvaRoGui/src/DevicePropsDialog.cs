/*
 * Builds a plain-text summary of one device, written once the dialog first appears. GetDeviceInfo
 * connects temporarily if the device is not already connected. It always writes type and location,
 * then adds USB or IP details according to the location's type, but only while a connection
 * exists. It disconnects afterwards only if it opened the connection itself, so the caller's
 * connection state is preserved. Three handled connection exceptions become a note at the end of
 * the text instead of an error.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ObvaRo.StreamIO;
using ObvaRo.Usb;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.Gui
{
    public class DevicePropsDialog : Form
    {
        private RichTextBox outputTextBox;
        private Button okButton;
        private Container components;
        /// <summary>
        /// The device is supplied by the caller; this dialog never disposes it.
        /// </summary>
        private readonly IObvaRo rr;
        
        public DevicePropsDialog(IObvaRo rr)
        {
            InitializeComponent();
            this.rr = rr;
            // Querying on Shown lets the window appear before Connect runs, which may block until
            // a timeout.
            Shown += (s, e) =>
            {
                GetDeviceInfo();
            };
        }
        
        private void GetDeviceInfo()
        {
            // Records whether a connection already existed; this decides the Disconnect call at
            // the end.
            bool wasConnected = true;
            string failReason = null;
            if (!rr.IsConnected)
            {
                try
                {
                    rr.Connect();
                }
                catch (StreamIOTimeoutException x)
                {
                    failReason = x.Message;
                }
                catch (ObvaRo4SIORemoteException x)
                {
                    failReason = x.Message;
                }
                catch (StreamIOException x)
                {
                    // Only the generic stream failure gets the hint about another application
                    // holding the device.
                    failReason = x.Message + ". Possibly in use by another application.";
                }
                // Cleared even when Connect threw, so Disconnect is still called at the end.
                wasConnected = false;
            }
            // Type and location come from location information, so they are written even without a
            // connection.
            outputTextBox.AppendText(string.Format("Short Type:\t\t{0}\n", rr.LocationInformation.RRType));
            outputTextBox.AppendText(string.Format("Location:\t\t{0}\n", rr.LocationInformation));
            // Checked again because Connect may have failed; the remaining details need a live
            // connection.
            if ( rr.IsConnected )
            {
               if ( LocationInfo.IsUSB(rr.LocationInformation.RRType) ) 
                {
                    // For USB types the device information is cast to UsbDeviceInfo; a type that
                    // is neither USB nor IP adds no further lines.
                    var usbInfo = (UsbDeviceInfo) rr.DeviceInformation;
                    outputTextBox.AppendText(string.Format("Long Type:\t\t{0}\n", usbInfo));
                    outputTextBox.AppendText(string.Format("Hardware Version:\t{0}.{1}\n", usbInfo.ProductName, usbInfo.ProductDescriptor.Version));
                    outputTextBox.AppendText("Firmware Version:\t" + rr.FirmwareVersion + "\n");
                    outputTextBox.AppendText(string.Format("Serial Number:\t\t{0}\n", usbInfo.SerialNumber));
                }
                else if (LocationInfo.IsIP(rr.LocationInformation.RRType ))
                {
                    var ipInfo = (ObvaRo4IpDeviceInfo)rr.DeviceInformation;
                    outputTextBox.AppendText(string.Format("Long Type:\t\t{0}\n", ipInfo));
                    outputTextBox.AppendText(string.Format("IP Address:\t\t{0}\n", ipInfo.IPAddress));
                    outputTextBox.AppendText("MAC Address:\t\t" + IpUtils.MacAddrBytesToStr(ipInfo.MACAddress) + "\n");
                    outputTextBox.AppendText("Firmware Version:\t" + rr.FirmwareVersion + "\n");
                    outputTextBox.AppendText(string.Format("Serial Number:\t\t{0}\n", ipInfo.SerialNumber));
                }
            }
            // Set only by the catch blocks; exception types not caught above escape the Shown
            // handler.
            if ( failReason != null )
            {
                outputTextBox.AppendText("\n\nUnable to get further device details: " + failReason);
            }
            if ( !wasConnected )
            {
                // Closes only the connection this method opened, leaving an already connected
                // device connected.
                rr.Disconnect();
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                components?.Dispose();
            }
            base.Dispose( disposing );
        }


        private void InitializeComponent()
        {
            this.outputTextBox = new System.Windows.Forms.RichTextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // outputTextBox
            // 
            this.outputTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.outputTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.outputTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.outputTextBox.Location = new System.Drawing.Point(8, 8);
            this.outputTextBox.Name = "outputTextBox";
            this.outputTextBox.Size = new System.Drawing.Size(526, 152);
            this.outputTextBox.TabIndex = 0;
            this.outputTextBox.Text = "";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(454, 168);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // DevicePropsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(542, 198);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.outputTextBox);
            this.Name = "DevicePropsDialog";
            this.Text = "Device Properties";
            this.ResumeLayout(false);

        }
    }
}
