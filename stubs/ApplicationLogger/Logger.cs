// Stand-in for the ApplicationLogger library that pilot_agent imports and no package registry
// serves. It holds only the members that pilot_agent calls and hands the writing on to log4net.
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace ApplicationLogger
{
    /// <summary>
    /// Severity of a trace line. Info and Error are the same levels as INFO and ERROR.
    /// </summary>
    public enum LogLevel
    {
        INFO,
        WARN,
        ERROR,
        Info = INFO,
        Error = ERROR
    }

    /// <summary>
    /// Writes trace lines to a size-rolling file FilePath\LogFileName once ActivateOptions has run.
    /// The Enable flags are kept for the callers that set them.
    /// </summary>
    public static class Logger
    {
        public static bool EnableCOMMSLOG;
        public static bool EnableDBLOG;
        public static bool EnableGENERALLOG;
        public static bool EnableTELEPHONYLOG;
        public static bool EnableERRORLOG;
        public static bool EnableSECURELOG;

        public static string FilePath = string.Empty;
        public static string LogFileName = "trace";
        /// <summary>
        /// Size of one file in KB before it rolls over.
        /// </summary>
        public static int LogFileSize = 1000;
        public static int NoOfLogFiles = 10;

        private static readonly ILog log = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Backups are named LogFileName.log.1, .2 and so on, so every file starts with LogFileName.
        /// </summary>
        public static void ActivateOptions()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();

            RollingFileAppender appender = new RollingFileAppender();
            appender.File = Path.Combine(FilePath, LogFileName + ".log");
            appender.AppendToFile = true;
            appender.RollingStyle = RollingFileAppender.RollingMode.Size;
            appender.MaximumFileSize = LogFileSize + "KB";
            appender.MaxSizeRollBackups = NoOfLogFiles;
            appender.StaticLogFileName = true;
            appender.Layout = layout;
            appender.ActivateOptions();

            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly), appender);
        }

        public static void WriteLog(string message, LogLevel level)
        {
            if (level == LogLevel.ERROR)
                log.Error(message);
            else if (level == LogLevel.WARN)
                log.Warn(message);
            else
                log.Info(message);
        }

        public static void WriteException(Exception exception)
        {
            log.Error(exception.Message, exception);
        }
    }
}
