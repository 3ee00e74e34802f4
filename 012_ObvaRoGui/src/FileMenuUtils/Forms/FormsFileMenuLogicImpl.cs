/*
 * Carries out file-menu prompts and exits for a WinForms form. Exit either vetoes a close already
 * under way or closes the form, depending on the event args it receives. PromptForUnsavedChanges
 * turns a Yes/No/Cancel message box into true, false or null. PromptForFileLocation shows an open
 * dialog for Open and a save dialog for every other action, returning the chosen path or null.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.Gui.FileMenuUtils.Forms
{
    public class FormsFileMenuLogicImpl : IFileMenuLogicImpl
    {
        #region Private vars
        private Form form;
        #endregion
        #region Constructor
        public FormsFileMenuLogicImpl(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            this.form = form;
        }
        #endregion
        #region IFileMenuLogic implementation
        /// <summary>
        /// With FormClosingEventArgs the form is already closing, so only a refusal needs action,
        /// by setting Cancel; with any other args, really=true calls form.Close(), which raises
        /// FormClosing again.
        /// </summary>
        public void Exit(object eventArgs, bool really)
        {
            if (eventArgs is FormClosingEventArgs)
            {
                if (!really)
                {
                    (eventArgs as FormClosingEventArgs).Cancel = true;
                }
            }
            else if (really)
            {
                form.Close();
            }
        }
        public bool? PromptForUnsavedChanges(FileMenuAction action)
        {
            DialogResult result = MessageBox.Show("Do you wish to save your changes?", form.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                return true;
            }
            else if (result == DialogResult.No)
            {
                return false;
            }

            return null;
        }
        public string PromptForFileLocation(FileMenuAction action, string filter, string initialDirectory = null)
        {
            FileDialog fileDialog = action == FileMenuAction.Open ? (FileDialog)new OpenFileDialog { Title = "Load file" } : new SaveFileDialog { Title = "Save file" };
            fileDialog.Filter = filter;
            if (!String.IsNullOrEmpty(initialDirectory))
            {
                fileDialog.InitialDirectory = initialDirectory;
            }
            // Cancelling or closing the dialog gives null, the same as making no choice.
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return fileDialog.FileName;
        }
        #endregion
    }
}
