/*
 * Edits an OptionValues instance: the constructor copies each setting into its control, and only
 * OK writes the four values back, so Cancel changes nothing. The filename box and browse button
 * are enabled only while decoder logging is checked.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.SignalDBUtil.Options
{
    public partial class OptionsDialog : Form
    {
        private readonly OptionValues options;
        
        public OptionsDialog(OptionValues options)
        {
            this.InitializeComponent();
            this.options = options;

            this.openLastFileCheckBox.Checked = options.LoadLastFile;
            this.logDecoderOutputCheckBox.Checked = options.LogDecoderOutput;
            this.decoderLogFileTextBox.Text = options.DecoderOutputLogFile;
            this.irNetBoxSearchCheckBox.Checked = options.IncludeIrNetBoxInSearch;
            // Setting Checked to false on a new box raises no CheckedChanged, so this call is
            // needed to apply the enabled state in that case.
            this.SetDecoderFilenameInputState();
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            this.options.LoadLastFile = this.openLastFileCheckBox.Checked;
            this.options.LogDecoderOutput = this.logDecoderOutputCheckBox.Checked;
            // The filename is saved even when logging is unchecked, so a path entered earlier is
            // kept.
            this.options.DecoderOutputLogFile = this.decoderLogFileTextBox.Text;
            this.options.IncludeIrNetBoxInSearch = this.irNetBoxSearchCheckBox.Checked;
        }

        private void LogDecoderOutputCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.SetDecoderFilenameInputState();
        }

        private void SetDecoderFilenameInputState()
        {
            this.decoderLogFileTextBox.Enabled = logDecoderOutputCheckBox.Checked;
            this.fileBrowseButton.Enabled = logDecoderOutputCheckBox.Checked;
        }

        private void FileBrowseButtonClick(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog
                {
                    CheckFileExists = false,
                    Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
                    FileName = "DecodeOutput.txt",
                    RestoreDirectory = true
                };
            // Only an OK choice fills the box, and the path reaches the settings only when the
            // dialog's own OK is pressed.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.decoderLogFileTextBox.Text = dlg.FileName;
            }
        }
    }
}
