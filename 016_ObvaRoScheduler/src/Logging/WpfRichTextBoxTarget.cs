/*
 * An NLog target that appends each rendered log line to a WPF RichTextBox, coloured by level. NLog
 * calls Write, which chooses the colour, and WriteLogMessage queues the append onto the control's
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using NLog;
using NLog.Targets;
using LogLevel = NLog.LogLevel;

namespace ObvaRo.Scheduler.Logging {
    public class WpfRichTextBoxTarget : TargetWithLayout {
        private readonly System.Windows.Controls.RichTextBox logOutputRichTextBox;

        public WpfRichTextBoxTarget(System.Windows.Controls.RichTextBox logOutputRichTextBox) {
            this.logOutputRichTextBox = logOutputRichTextBox;
        }

        protected override void Write(LogEventInfo logEvent) {
            string message = Layout.Render(logEvent);
            // Trace and Debug are shown in green, Info in black, Warn in blue, and Error and Fatal
            // in red.
            if (logEvent.Level <= LogLevel.Debug) WriteLogMessage(message, Brushes.Green);
            else if (logEvent.Level <= LogLevel.Info) WriteLogMessage(message, Brushes.Black);
            else if (logEvent.Level == LogLevel.Warn) WriteLogMessage(message, Brushes.Blue);
            else if (logEvent.Level >= LogLevel.Error) WriteLogMessage(message, Brushes.Red);
        }

        protected void WriteLogMessage(string message, Brush brush) {
            // BeginInvoke queues the update on the control's UI thread, so Write can be called
            // from any thread without blocking.
            logOutputRichTextBox.Dispatcher.BeginInvoke(new Action(delegate {
                // An empty range at ContentEnd with its text set appends the message. Only that
                // new text then gets the colour and the regular weight.
                var textRange = new TextRange(logOutputRichTextBox.Document.ContentEnd, logOutputRichTextBox.Document.ContentEnd) {Text = message + "\n"};
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Regular);
            }));
        }
    }
}
