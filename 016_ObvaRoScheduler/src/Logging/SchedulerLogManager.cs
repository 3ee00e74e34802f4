/*
 * Owns the process-wide NLog configuration for the scheduler. The constructor starts from an empty
 * configuration, sends System.Diagnostics trace output and macro action messages into NLog, and
 * sets the RRTrace switches to Error. File logging and window logging are then switched on and off
 * independently. Each switch adds or removes its own target and rule, and reassigns
 * LogManager.Configuration so NLog picks up the change. The debug flag records the minimum level
 * for rules created later and also toggles Debug on the rules that already exist. Dispose stops
 * both outputs and then flushes and shuts NLog down.
 */
using System;
using System.Diagnostics;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using ObvaRo.Macro;
using ObvaRo.Scheduler.Options;
using LogLevel = NLog.LogLevel;

namespace ObvaRo.Scheduler.Logging {
    public class SchedulerLogManager : IDisposable {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly AppOptions options;
        /// <summary>
        /// Renders as, for example, "[2000-01-31 14:05:09] INFO: File logging started...". The
        /// colons in the time format are escaped so the layout parser does not treat them as option
        /// separators.
        /// </summary>
        private const string logMessageLayout = @"[${date:format=yyyy-MM-dd HH\:mm\:ss}] ${level:uppercase=true}: ${message}";

        /// <summary>
        /// This is the minimum level given to rules when they are created. It is Debug while debug
        /// output is shown and Info otherwise.
        /// </summary>
        private LogLevel defaultLogLevel = LogLevel.Info;
        private LoggingRule fileLogRule;
        private TargetWithLayout fileTarget;
        private LoggingRule logWindowLoggingRule;
        private bool loggingToFile;
        private bool loggingToLogWindow;

        public SchedulerLogManager(AppOptions options) {
            this.options = options;
            // Trace and Debug output from other code reaches the configured NLog targets at Error
            // level.
            Trace.Listeners.Add(new NLog.NLogTraceListener {DefaultLogLevel = LogLevel.Error});
            RRTrace.sdkTraceSwitch.Level = TraceLevel.Error;
            RRTrace.asyncOutputTraceSwitch.Level = TraceLevel.Error;
            RRTrace.networkTraceSwitch.Level = TraceLevel.Error;
            RRTrace.protocolTraceSwitch.Level = TraceLevel.Error;
            RRTrace.usbTraceSwitch.Level = TraceLevel.Error;
            RRTrace.macroTraceSwitch.Level = TraceLevel.Error;
            // Every target and rule in use from here on is added by the Start methods.
            LogManager.Configuration = new LoggingConfiguration();
            MacroAction.MacroActionLog += (sender, s) => logger.Info(s);
        }

        /// <summary>
        /// The stop methods are guarded by flags, so Dispose works whether or not each output was
        /// ever started.
        /// </summary>
        public void Dispose() {
            StopFileLogging();
            StopWindowLogging();
            LogManager.Flush();
            LogManager.Shutdown();
        }

        /// <summary>
        /// The loop only changes rules that are already configured; rules created later take
        /// defaultLogLevel instead. For example, with file logging on at Info, setting true lets
        /// Debug events reach the file.
        /// </summary>
        public bool ShowDebugLogOutput {
            set {
                defaultLogLevel = value ? LogLevel.Debug : LogLevel.Info;
                foreach (NLog.Config.LoggingRule rule in LogManager.Configuration.LoggingRules) {
                    if (value) {
                        rule.EnableLoggingForLevel(LogLevel.Debug);
                        defaultLogLevel = LogLevel.Debug;
                    } else {
                        rule.DisableLoggingForLevel(LogLevel.Debug);
                        defaultLogLevel = LogLevel.Info;
                    }
                }
                LogManager.ReconfigExistingLoggers();
            }
        }

        public void StartFileLogging() {
            if (loggingToFile) return;
            // The target and the rule are created on the first start and reused afterwards. The
            // rule therefore keeps the minimum level that was current when it was first built.
            if (fileTarget == null) fileTarget = new FileTarget {FileName = options.LogFilename, Layout = logMessageLayout, ArchiveOldFileOnStartup = true};
            if (fileLogRule == null) fileLogRule = new LoggingRule("*", defaultLogLevel, fileTarget);
            LoggingConfiguration config = LogManager.Configuration;
            config.AddTarget("file", fileTarget);
            config.LoggingRules.Add(fileLogRule);
            LogManager.Configuration = config;
            // This is logged after the rule has been added, so the message reaches the new file
            // target.
            logger.Info("File logging started...");
            loggingToFile = true;
        }

        public void StopFileLogging() {
            if (!loggingToFile) return;
            // This is logged before the rule is removed, so the message is still written to the
            // file.
            logger.Info("File logging terminated.");
            LoggingConfiguration config = LogManager.Configuration;
            config.LoggingRules.Remove(fileLogRule);
            config.RemoveTarget("file");
            LogManager.Configuration = config;
            loggingToFile = false;
        }

        public void StartWindowLogging(TargetWithLayout logWindowTarget) {
            if (loggingToLogWindow) return;
            logWindowTarget.Layout = logMessageLayout;
            // A fresh rule is built on every start, so it picks up the current defaultLogLevel.
            logWindowLoggingRule = new LoggingRule("*", defaultLogLevel, logWindowTarget);
            LoggingConfiguration config = LogManager.Configuration;
            config.AddTarget("logWindow", logWindowTarget);
            config.LoggingRules.Add(logWindowLoggingRule);
            LogManager.Configuration = config;
            loggingToLogWindow = true;
        }

        public void StopWindowLogging() {
            if (!loggingToLogWindow) return;
            LoggingConfiguration config = LogManager.Configuration;
            config.LoggingRules.Remove(logWindowLoggingRule);
            config.RemoveTarget("logWindow");
            LogManager.Configuration = config;
            loggingToLogWindow = false;
        }
    }
}
