/*
 * Lets the user edit AppOptions. The constructor copies each option into its widget. OK writes all
 * of them back and closes with DialogResult true. Cancel closes with false and writes nothing. The
 * enabled state of the log file widgets follows the "log to file" checkbox.
 */
using System.Windows;
using Microsoft.Win32;

namespace ObvaRo.Scheduler.Options {
    public partial class OptionsDialog {
        private readonly AppOptions options;

        public OptionsDialog(AppOptions options) {
            this.options = options;
            InitializeComponent();
            connOpenCheckBox.IsChecked = options.HoldConnectionsOpen;
            hideWhenMinCheckBox.IsChecked = options.HideWhenMin;
            logToFileCheckBox.IsChecked = options.LogToFile;
            logFilenameTextBox.Text = options.LogFilename;
            debugLogCheckBox.IsChecked = options.ShowDebugLogOutput;
            SetLogWidgetState();
        }

        /// <summary>
        /// The filename box, the browse button and the debug checkbox are enabled only while file
        /// logging is checked.
        /// </summary>
        private void SetLogWidgetState() {
            logFilenameTextBox.IsEnabled = logToFileCheckBox.IsChecked.Value;
            selectLogFileButton.IsEnabled = logToFileCheckBox.IsChecked.Value;
            debugLogCheckBox.IsEnabled = logToFileCheckBox.IsChecked.Value;
        }

        //
        // Widget event handlers
        //

        private void OkButtonClick(object sender, RoutedEventArgs e) {
            options.HideWhenMin = hideWhenMinCheckBox.IsChecked.Value;
            // This setter can raise ConnSettingChanged when the value differs from the stored one.
            options.HoldConnectionsOpen = connOpenCheckBox.IsChecked.Value;
            options.LogToFile = logToFileCheckBox.IsChecked.Value;
            // The text is stored as typed. An empty value turns back into the default path the
            // next time LogFilename is read.
            options.LogFilename = logFilenameTextBox.Text;
            options.ShowDebugLogOutput = debugLogCheckBox.IsChecked.Value;
            DialogResult = true;
            Close();
        }

        // If the user hits cancel then don't change any of the options.
        private void CancelButtonClick(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void LogToFileCheckBoxCheckChanged(object sender, RoutedEventArgs e) {
            SetLogWidgetState();
        }

        private void DebugLogCheckBoxCheckChanged(object sender, RoutedEventArgs e) {
            SetLogWidgetState();
        }

        private void SelectLogFileButtonClick(object sender, RoutedEventArgs e) {
            // CheckFileExists is false so the user can name a log file that does not exist yet.
            // Cancelling the dialog leaves the text box unchanged.
            var fileDlg = new OpenFileDialog {DefaultExt = ".log", Filter = "Log Files (*.log)|*.log|Text Files (*.txt)|*.txt", CheckFileExists = false};
            if (!fileDlg.ShowDialog().GetValueOrDefault()) return;
            logFilenameTextBox.Text = fileDlg.FileName;
        }
    }
}
