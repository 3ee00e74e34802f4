using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace ObvaRo.SignalDbUtil
{
    partial class DecodeForm
    {
        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.outputTextBox = new RichTextBox();
            SuspendLayout();
            //
            // outputTextBox
            //
            this.outputTextBox.Anchor = ((AnchorStyles) (((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right))));
            this.outputTextBox.Location = new Point(6, 6);
            this.outputTextBox.Name = "outputTextBox";
            this.outputTextBox.Size = new Size(644, 272);
            this.outputTextBox.TabIndex = 0;
            this.outputTextBox.Text = "";
            //
            // DecodeForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(655, 284);
            this.Controls.Add(this.outputTextBox);
            this.Name = "DecodeForm";
            this.Text = "Decode Results";
            this.ResumeLayout(false);
        }
        #endregion

        private IContainer components;
        private RichTextBox outputTextBox;
    }
}
