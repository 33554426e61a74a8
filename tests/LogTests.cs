/*
 * Checks the Log library's ErrorHandler in several ways: the lines it writes to the log4net file
 * that TestLogging.ReadLog reads, and the bug report file that HandleFatalException writes under
 * application data. It also covers the special handling of ObjectDisposedException, a handler
 * built without a logger, and the message of CannotConnectToDatabaseException. Every test marks
 * its text with a fresh GUID, so its assertions only match its own entries in the shared log and
 * report folder.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Log;
using Log.Exceptions;
using Xunit;

namespace Tests
{
    public class LogTests
    {
        /// <summary>
        /// The folder name uses ApplicationName, the same name TestLogging.Init passes to
        /// InitLogging.
        /// </summary>
        private static readonly string s_BugReportFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TestLogging.ApplicationName, "BugReports");

        /// <summary>
        /// Returns the contents of each report containing the text and deletes those files, so
        /// later runs don't find them again. If the folder is missing, the result is empty.
        /// </summary>
        private static string[] TakeBugReportsHolding(string text)
        {
            if (!Directory.Exists(s_BugReportFolder))
            {
                return new string[0];
            }
            var reports = Directory.GetFiles(s_BugReportFolder).Where(f => File.ReadAllText(f).Contains(text)).ToArray();
            var contents = reports.Select(File.ReadAllText).ToArray();
            foreach (var report in reports)
            {
                File.Delete(report);
            }
            return contents;
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace that names this method, which
        /// the bug report is checked for below.
        /// </summary>
        private static Exception Thrown(Exception exception)
        {
            try
            {
                throw exception;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void ErrorHandlerLogsErrorsAndInfosAndReportsFatalExceptions()
        {
            TestLogging.Init();
            var marker = Guid.NewGuid().ToString("N");

            Logger.ErrorHandler.LogException("comment " + marker, new InvalidOperationException("exception " + marker));
            Logger.ErrorHandler.LogErrorMessage("error " + marker);
            Logger.ErrorHandler.LogInfo("info " + marker);
            // The inner exception's text is expected in the report, not only the outer message.
            Logger.ErrorHandler.HandleFatalException(Thrown(new InvalidOperationException("fatal " + marker,
                                                                                          new ArgumentException("inner " + marker))));

            var log = TestLogging.ReadLog();
            Assert.Contains("Error message : comment " + marker, log);
            Assert.Contains("exception " + marker, log);
            Assert.Contains("ERROR", log);
            Assert.Contains("Error message : error " + marker, log);
            Assert.Contains("INFO", log);
            Assert.Contains("info " + marker, log);
            Assert.Contains("FATAL", log);
            Assert.Contains("FatalException: System.InvalidOperationException: fatal " + marker, log);

            // Assert.Single requires exactly one report carrying the fatal marker.
            var report = Assert.Single(TakeBugReportsHolding("fatal " + marker));
            Assert.Contains("Application: " + TestLogging.ApplicationName, report);
            // "Free" comes from LicenseTypeEnum.Free passed to InitLogging.
            Assert.Contains("License type: Free", report);
            Assert.Contains("inner " + marker, report);
            Assert.Contains(nameof(Thrown), report);
        }

        [Fact]
        public void FatalObjectDisposedExceptionIsIgnoredWithoutReport()
        {
            TestLogging.Init();
            var marker = Guid.NewGuid().ToString("N");

            // An ObjectDisposedException is logged as ignored, and no report may be written for
            // it.
            Logger.ErrorHandler.HandleFatalException(new ObjectDisposedException(marker));

            var log = TestLogging.ReadLog();
            Assert.Contains(marker, log);
            Assert.Contains("Ignored ObjectDisposedException!", log);
            Assert.Empty(TakeBugReportsHolding(marker));
        }

        [Fact]
        public void ErrorHandlerWithoutLoggerLogsNothing()
        {
            TestLogging.Init();
            var marker = Guid.NewGuid().ToString("N");
            // Built directly instead of taken from Logger, so it has no logger. Init still runs so
            // ReadLog has a file to read.
            var handler = new ErrorHandler();

            handler.LogException("comment " + marker, new Exception(marker));
            handler.LogInfo(marker, new Exception(marker));
            handler.HandleFatalException(new Exception(marker));

            Assert.DoesNotContain(marker, TestLogging.ReadLog());
            Assert.Empty(TakeBugReportsHolding(marker));
        }

        [Fact]
        public void CannotConnectToDatabaseExceptionDescribesTheConnection()
        {
            // TempFile("") is an unused path, so the "missing" directory doesn't exist.
            // FailIfMissing makes Open throw rather than create the file, leaving the connection
            // Closed.
            var file = Path.Combine(TestLogging.TempFile(""), "missing", "safe.db");
            var connection = new SQLiteConnection("Data Source=" + file + ";FailIfMissing=True");
            Assert.Throws<SQLiteException>(() => connection.Open());

            var exception = new CannotConnectToDatabaseException(connection);

            Assert.Equal(ApmErrorType.CANNOT_CONNECT_TO_DB, exception.ErrorType);
            Assert.Contains("Connection string: 'Data Source=" + file + ";FailIfMissing=True'", exception.Message);
            Assert.Contains("Connection state: '" + ConnectionState.Closed + "'", exception.Message);
            Assert.Contains("Connection timeout: '" + connection.ConnectionTimeout + "'", exception.Message);
            // The cast checks that reading Message through the base Exception type gives the same
            // text.
            Assert.Equal(exception.Message, ((Exception)exception).Message);
        }
    }
}
