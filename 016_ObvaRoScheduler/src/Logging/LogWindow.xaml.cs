/*
 * Shows live log output in a window: the constructor wraps the window's rich text box in a log
 * target and registers it with the shared log manager, and closing the window unregisters it.
 */
using System;
using System.Windows;

namespace ObvaRo.Scheduler.Logging {
    public partial class LogWindow {
        private readonly SchedulerLogManager schedulerLogManager;
        private readonly WpfRichTextBoxTarget rtfBoxLogTarget;

        public LogWindow(SchedulerLogManager schedulerLogManager) {
            this.schedulerLogManager = schedulerLogManager;
            InitializeComponent();
            // logTextBox only exists after InitializeComponent has run, so the target can only be
            // created after that call.
            rtfBoxLogTarget = new WpfRichTextBoxTarget(logTextBox);
            schedulerLogManager.StartWindowLogging(rtfBoxLogTarget);
        }

        private void WindowClosed(object sender, EventArgs e) {
            schedulerLogManager.StopWindowLogging();
        }
    }
}
