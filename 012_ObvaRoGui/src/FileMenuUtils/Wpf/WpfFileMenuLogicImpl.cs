/*
 * Carries out file-menu prompts and exits for a WPF window, in the same way as the WinForms
 * version. Exit either vetoes a close already under way or closes the window.
 * PromptForUnsavedChanges turns a Yes/No/Cancel box into true, false or null.
 * PromptForFileLocation shows a Microsoft.Win32 open dialog for Open and a save dialog otherwise,
 * returning the chosen path or null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ObvaRo.Gui.FileMenuUtils.Wpf
{
    public class WpfFileMenuLogicImpl : IFileMenuLogicImpl
    {
        #region Private vars
        private Window window;
        #endregion
        #region Constructor
        public WpfFileMenuLogicImpl(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            this.window = window;
        }
        #endregion
        #region IFileMenuLogic implementation
        /// <summary>
        /// CancelEventArgs means a close is already under way, so a refusal sets Cancel; otherwise
        /// really=true calls window.Close(), which raises Closing with such args.
        /// </summary>
        public void Exit(object eventArgs, bool really)
        {
            if (eventArgs is CancelEventArgs)
            {
                if (!really)
                {
                    (eventArgs as CancelEventArgs).Cancel = true;
                }
            }
            else if (really)
            {
                window.Close();
            }
        }
        public bool? PromptForUnsavedChanges(FileMenuAction action)
        {
            MessageBoxResult result = MessageBox.Show("Do you wish to save your changes?", window.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                return true;
            }
            else if (result == MessageBoxResult.No)
            {
                return false;
            }

            // Cancel, or dismissing the box without a choice, gives null.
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
            // ShowDialog returns bool?, so both false and null count as cancelled.
            if (fileDialog.ShowDialog() != true)
            {
                return null;
            }
            return fileDialog.FileName;
        }
        #endregion
    }
}
