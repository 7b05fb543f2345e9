/*
 * Sets up log4net loggers: a static debug logger named after this class, and a factory that builds
 * a separate report logger writing bare message lines to a timestamped text file. The report
 * logger gets its own rolling file appender and passes nothing to parent loggers, so report text
 * stays out of the other log outputs.
 */
namespace BuildDiff
{
    using log4net;
    using System;

    public class Log
    {

        private static readonly ILog _debugLog =
            LogManager.GetLogger
                (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static ILog DebugLog
        {
            get { return _debugLog; }
        }

        public static log4net.ILog
            CreateReportingLog(string path1, string path2)
        {
            var repository =
                log4net.LogManager.GetRepository
                    (System.Reflection.Assembly.GetEntryAssembly());
            var treeRepository = (log4net.Repository.Hierarchy.Hierarchy)repository;

            var pattern = new log4net.Layout.PatternLayout();
            // Only the message, a newline and any exception text are written, so report lines
            // carry no timestamp or level.
            pattern.ConversionPattern = @"%message%newline%exception";
            pattern.ActivateOptions();

            // The name has minute precision; with AppendToFile set, two runs started in the same
            // minute write into the same file.
            var reportingFile = 
                "ComparisonReport_"
                    + System.DateTime.Now.ToString("MM-dd-yyyy-H.mm")
                    + ".txt";

            var rollingAppender = new log4net.Appender.RollingFileAppender();
            rollingAppender.AppendToFile = true;
            rollingAppender.File = reportingFile;
            rollingAppender.Layout = pattern;
            // Composite rolling rolls on both date and size; each file is capped at 10 MB with up
            // to 10 backups kept.
            rollingAppender.MaxFileSize = 1024 * 1024 * 10;
            rollingAppender.MaxSizeRollBackups = 10;
            rollingAppender.StaticLogFileName = true;
            rollingAppender.RollingStyle =
                log4net.Appender.RollingFileAppender.RollingMode.Composite;
            rollingAppender.ActivateOptions();

            var logPath = rollingAppender.File;
            var logger =
                treeRepository.GetLogger(logPath)
                    as log4net.Repository.Hierarchy.Logger;
            logger.Additivity = false;
            logger.AddAppender(rollingAppender);

            var log =
                log4net.LogManager.GetLogger
                    (System.Reflection.Assembly.GetEntryAssembly(),
                    logPath);
            return log;
        }
        
    }
}
